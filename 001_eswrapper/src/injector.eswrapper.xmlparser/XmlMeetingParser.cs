using System.Xml;

namespace injector.eswrapper.xmlparser
{
    class XmlMeetingParser : XmlDefaultParser
    {
        public XmlMeetingParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016) : base(ItemTypesEnum.Meeting, node, ver)
        {
            m_classType = "IPM.Schedule.Meeting.Request";
        }
    }
}
