namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Kinds of live server the destination panel connects to. Both kinds (All) is spelled several ways
    /// (the declaration order makes All the name of the value).
    /// </summary>
    public enum LiveServerMode
    {
        Both = All,
        Undefined = All,
        All = 0,
        Off = All,
        Exchange,
        Sql
    }
}
