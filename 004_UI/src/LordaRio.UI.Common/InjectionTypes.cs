namespace LordaRio.UI.Common
{
    /// <summary>
    /// Kind of live server the recovered data is injected into.
    /// </summary>
    public enum InjectionTypes
    {
        EsWrapper = 0,
        ESE = EsWrapper,
        Exchange = EsWrapper,
        Mailboxes = EsWrapper,
        eSeminar = EsWrapper,
        OpenInjection = EsWrapper,
        SqlWrapper = 1,
        Sql = SqlWrapper,
        SqlLive = SqlWrapper,
        SQLServer = SqlWrapper,
        SqlServer2005 = SqlWrapper
    }
}
