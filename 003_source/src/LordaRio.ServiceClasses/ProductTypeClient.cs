namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Product whose display name a message names.
    /// </summary>
    public enum ProductTypeClient
    {
        ExchangeServer
    }
}
