namespace injector.eswrapper.xmlparser
{
    public enum ParserError
    {
        OK,
        NoNode
    }
}
