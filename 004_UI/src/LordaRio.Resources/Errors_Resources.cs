using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Errors
    {
        public static string DllNotFoundMessageMask
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Errors/DllNotFoundMessageMask");
            }
        }

        public static string ProductDllNotFoundMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Errors/ProductDllNotFoundMessage");
            }
        }

        public static string LimitedRightsError
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Errors/LimitedRightsError");
            }
        }

        public static string OldIeMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Errors/OldIeMessage");
            }
        }

        public static string StreamPathTooLongText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Errors/StreamPathTooLongText");
            }
        }
    }
}
