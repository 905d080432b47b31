using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlDefaultParser : XmlEmailParser
    {
        public XmlDefaultParser(ItemTypesEnum id, XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016) : base(node, ver)
        {
            m_parserType = id;
            m_parserTag = id.ToString();
        }
    }
}
