namespace injector.eswrapper
{
    public enum ExchangeVersion
    {
        ES2007,
        ES2007SP1,
        ES2007SP2,
        ES2007SP3,
        ES2010,
        ES2010SP1,
        ES2010SP2,
        ES2010SP3,
        ES2013,
        ES2013SP1,
        ES2016
    }
}
