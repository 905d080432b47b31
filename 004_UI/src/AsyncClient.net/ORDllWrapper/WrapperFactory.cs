namespace ORDllWrapper
{
    /// <summary>
    /// Gives the wrapper of a product's recovery library.
    /// </summary>
    public class WrapperFactory
    {
        public ORWrapperBase GetWrapper(string productHandle)
        {
            var wrapper = new ORWrapper();
            wrapper.SetProductSid(productHandle);
            return wrapper;
        }
    }
}
