/*
 * Maps an item type to a new parser built on the child element of the given node named for that
 * type and bound to the given version. If that child element is missing, SelectSingleNode returns
 * null and the parser receives a null node.
 */
using System.Xml;
using System.Diagnostics;
namespace injector.eswrapper.xmlparser
{
    class XmlParserFactory
    {
        public static XmlParser CreateXmlParser(ItemTypesEnum id, XmlNode parentNode, ExchangeVersion version)
        {
            switch (id)
            {
                case ItemTypesEnum.Appointment:
                    return new XmlAppointmentParser(parentNode.SelectSingleNode("Appointment"), version);
                case ItemTypesEnum.Contact:
                    return new XmlContactParser(parentNode.SelectSingleNode("Contact"), version);
                // Note items use the email parser, reading a Note element.
                case ItemTypesEnum.Note:
                    return new XmlEmailParser(parentNode.SelectSingleNode("Note"), version);
                // The Item type reads the CommonProps child, not an element named Item.
                case ItemTypesEnum.Item: 
                    return new XmlItemParser(parentNode.SelectSingleNode("CommonProps"), version);
                case ItemTypesEnum.Task:
                    return new XmlTaskParser(parentNode.SelectSingleNode("Task"), version);
                case ItemTypesEnum.Activity:
                    return new XmlJournalParser(parentNode.SelectSingleNode("Activity"), version);
                case ItemTypesEnum.StickyNote:
                    return new XmlStickyNoteParser(parentNode.SelectSingleNode("StickyNote"), version);
                case ItemTypesEnum.Meeting:
                    return new XmlMeetingParser(parentNode.SelectSingleNode("Meeting"), version);
                case ItemTypesEnum.Post:
                    return new XmlPostParser(parentNode.SelectSingleNode("Post"), version);
                case ItemTypesEnum.DistList:
                    return new XmlDistListParser(parentNode.SelectSingleNode("DistList"), version);
                case ItemTypesEnum.Report:
                    return new XmlReportParser(parentNode.SelectSingleNode("Report"), version);
                case ItemTypesEnum.Sharing:
                    return new XmlSharingParser(parentNode.SelectSingleNode("Sharing"), version);
                default:
                    // Any other type uses the enum value's name as the element name and also
                    // passes the id to XmlDefaultParser.
                    return new XmlDefaultParser(id, parentNode.SelectSingleNode(id.ToString()), version);
            }
        }
    }
}
