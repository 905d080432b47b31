namespace injector.eswrapper.xmlparser
{
    interface iXmlParser
    {
    }
}
