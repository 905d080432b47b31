using System.Xml;

namespace injector.eswrapper.xmlparser
{
    class XmlSharingParser : XmlDefaultParser
    {
        public XmlSharingParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016) : base(ItemTypesEnum.Sharing, node, ver)
        {
            m_classType = "IPM.Sharing";
        }
    }
}
