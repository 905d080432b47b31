/*
 * Fills an Exchange Web Services message item from sticky-note XML and writes such an item back to
 * XML. The constructor fixes the tag, the item class and the parser type. GetProperties fills the
 * sender, the recipients and five note properties from m_node, and GetXml turns those five
 * extended properties back into child elements. Both methods pair the same property IDs with the
 * same element names.
 */
namespace injector.eswrapper.xmlparser
{
    using System;
    using System.Xml;
    using System.Collections.Generic;
    using injector.ExchangeWebServices;

    internal class XmlStickyNoteParser : XmlParser
    {
        /// <summary>
        /// A null node is allowed here, in which case GetProperties returns NoNode instead of
        /// filling the item.
        /// </summary>
        public XmlStickyNoteParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "StickyNote";
            m_classType = "IPM.StickyNote";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
            {
                return ParserError.NoNode;
            }

            // The item is handled as a message, and its ItemClass is overwritten with the
            // sticky-note class whatever it held before.
            MessageType item2 = item as MessageType;
            String strVal = null;

            item2.ItemClass = m_classType;

            // From
            XmlNode fromNode = m_node.SelectSingleNode("From/EmailAddress");
            // Only the first From/EmailAddress is used, and From is set only when GetEmailAddress
            // returns an address.
            if (fromNode != null)
            {
                EmailAddressType from = GetEmailAddress(fromNode);

                if (from != null)
                {
                    item2.From = new SingleRecipientType();
                    item2.From.Item = from;
                }
            }

            XmlNodeList nodeList = m_node.SelectNodes("ToRecipients/EmailAddress");

            if (nodeList.Count > 0)
            {
                // The array has one slot per matched EmailAddress node, in document order. With no
                // matches, ToRecipients is left untouched.
                item2.ToRecipients = new EmailAddressType[nodeList.Count];

                for (Int32 i = 0; i < nodeList.Count; ++i)
                {
                    item2.ToRecipients[i] = GetEmailAddress(nodeList[i]);
                }
            }

            List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>();

            // Each of the five optional elements becomes an integer extended property in one
            // shared property set, with its text passed through unchanged, and absent elements add
            // nothing. The pairing is 0x8B00 NoteColor, 0x8B02 NoteHeight, 0x8B04 NoteLeft, 0x8B05
            // NoteTop and 0x8B03 NoteWidth, and GetXml must keep the same pairing.
            if (TryToGetNodeValue(ref strVal, "NoteColor", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B00, MapiPropertyTypeType.Integer, strVal));
            }
            if (TryToGetNodeValue(ref strVal, "NoteHeight", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B02, MapiPropertyTypeType.Integer, strVal));
            }
            if (TryToGetNodeValue(ref strVal, "NoteLeft", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B04, MapiPropertyTypeType.Integer, strVal));
            }
            if (TryToGetNodeValue(ref strVal, "NoteTop", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B05, MapiPropertyTypeType.Integer, strVal));
            }
            if (TryToGetNodeValue(ref strVal, "NoteWidth", m_node))
            {
                extProps.Add(CreateExtendedProperty("0006200E-0000-0000-C000-000000000046", 0x8B03, MapiPropertyTypeType.Integer, strVal));
            }

            // All collected properties are attached in one call after the five checks, so the list
            // passed may be empty.
            AddExtendedPropsToItem(ref item, extProps);

            return ParserError.OK;
        }

        public override XmlNode GetXml(ItemType item)
        {
            // Only the five note properties are written, in the order colour, height, width, left,
            // top. Sender and recipients are not emitted, and a missing property simply leaves its
            // element out.
            XmlNode stickyNode = m_XmlDoc.CreateElement(m_parserTag);

            ExtendedPropertyType type = null;
            type = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B00);
            if (type != null)
            {
                XmlNode childNode = stickyNode.AppendChild(m_XmlDoc.CreateElement("NoteColor"));
                // The cast expects the property's Item to hold a string, and the same cast recurs
                // for each of the other four properties below.
                childNode.InnerText = (String)type.Item;
            }

            type = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B02);
            if (type != null)
            {
                XmlNode childNode = stickyNode.AppendChild(m_XmlDoc.CreateElement("NoteHeight"));
                childNode.InnerText = (String)type.Item;
            }

            type = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B03);
            if (type != null)
            {
                XmlNode childNode = stickyNode.AppendChild(m_XmlDoc.CreateElement("NoteWidth"));
                childNode.InnerText = (String)type.Item;
            }

            type = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B04);
            if (type != null)
            {
                XmlNode childNode = stickyNode.AppendChild(m_XmlDoc.CreateElement("NoteLeft"));
                childNode.InnerText = (String)type.Item;
            }

            type = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 0x8B05);
            if (type != null)
            {
                XmlNode childNode = stickyNode.AppendChild(m_XmlDoc.CreateElement("NoteTop"));
                childNode.InnerText = (String)type.Item;
            }

            return stickyNode;
        }
    }
}
