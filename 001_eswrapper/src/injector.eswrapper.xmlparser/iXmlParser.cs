using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    interface iXmlParser
    {
        ItemType GetItem();
        ParserError GetProperties(ref ItemType item);
        XmlNode GetXml(ItemType item);
    }
}
