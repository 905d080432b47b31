/*
 * Holds the shared state and lookup helpers that the item parsers build on: a current source node,
 * an output XmlDocument, a parser kind, tag and item class, and a target server version. A derived
 * parser gets its node through SetNode and reads child values with the XPath helpers. It maps type
 * and name strings to enums, and implements the abstract GetXml to turn an item back into XML.
 */
using System;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    abstract class BaseXmlParser
    {
        /// <summary>
        /// Source node that the derived GetProperties methods read; it stays null until SetNode is
        /// called.
        /// </summary>
        protected XmlNode m_node {get;set;}
        /// <summary>
        /// Document that owns every element the GetXml methods create, so the nodes they return
        /// belong to it.
        /// </summary>
        protected XmlDocument m_XmlDoc;
        public abstract XmlNode GetXml(ExchangeWebServices.ItemType item);
        /// <summary>
        /// Static, so one mailbox manager is shared by all parser instances.
        /// </summary>
        protected static ESMailboxManager m_MailBox;

        protected ItemTypesEnum m_parserType { get; set; }
        protected String m_parserTag { get; set; }
        protected String m_classType { get; set; }

        /// <summary>
        /// Server version that picks which fields and enum values a parser emits; derived
        /// constructors set it.
        /// </summary>
        protected ExchangeVersion verES;
        
        /// <summary>
        /// Leaves oValue untouched when the path matches nothing, so a caller that reuses one
        /// buffer must read it only after a true result.
        /// </summary>
        protected bool TryToGetNodeValue(ref string oValue, string xmlPath, XmlNode node)
        {
            XmlNode tmpNode = node.SelectSingleNode(xmlPath);
            if (tmpNode == null)
            {
                return false;
            }
            oValue = tmpNode.InnerText;
            return true;
        }

        protected string TryToGetNodeValue(string xmlPath, XmlNode node)
        {
            XmlNode tmpNode = node.SelectSingleNode(xmlPath);
            if (tmpNode == null)
            {
                return null;
            }
            return tmpNode.InnerText;
        }

        /// <summary>
        /// Returns strDef both for a null path and for a path that matches nothing; an element that
        /// exists but is empty yields the empty string.
        /// </summary>
        protected string GetNodeValueIfExist(string xmlPath, XmlNode node, string strDef = null)
        {
            if (xmlPath == null) { return strDef; }
            var tmpNode = node.SelectSingleNode(xmlPath);
            if (tmpNode == null)
            {
                return strDef;
            }
            return tmpNode.InnerText;
        }

        public void SetNode(XmlNode node) {
            this.m_node = node;
        }

        /// <summary>
        /// Resets the document to an empty Root element so later output starts fresh; it does
        /// nothing when no document is set.
        /// </summary>
        public void ClearXmlParser() {
            if (m_XmlDoc != null) {
                m_XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root/>");
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the node text, so "note" or any unlisted text
        /// gives None, as a null node does.
        /// </summary>
        protected ItemTypesEnum GetItemType(XmlNode node)
        {
            if (node == null)
            {
                return ItemTypesEnum.None;
            }
            string itemType = node.InnerText;

            switch (itemType)
            {
                case "Note": return ItemTypesEnum.Note;
                case "Task": return ItemTypesEnum.Task;
                case "Appointment": return ItemTypesEnum.Appointment;
                case "Contact": return ItemTypesEnum.Contact;
                case "File": return ItemTypesEnum.File;
                case "Item": return ItemTypesEnum.Item;
                case "Activity": return ItemTypesEnum.Activity;
                case "StickyNote": return ItemTypesEnum.StickyNote;
                case "Meeting": return ItemTypesEnum.Meeting;
                case "Post": return ItemTypesEnum.Post;
                case "DistList": return ItemTypesEnum.DistList;
                case "Report": return ItemTypesEnum.Report;
                case "Sharing": return ItemTypesEnum.Sharing;
                case "InkNotes": return ItemTypesEnum.InkNotes;
                case "NOTE.FAX": return ItemTypesEnum.NoteFax;
                default: break;
            }
            return ItemTypesEnum.None;
        }

        /// <summary>
        /// Strips a four-character prefix from the item class, so "IPM.Appointment" gives
        /// "Appointment"; a null or empty class gives null.
        /// </summary>
        protected string GetTypeOfItem(ExchangeWebServices.ItemType item) {
            var str = item.ItemClass;
            if (string.IsNullOrEmpty(str)) {
                return null;
            }
            return str.Substring(4); // len("IPM.")
        }

        /// <summary>
        /// Compares strValue with each member name by exact, case-sensitive equality; if none
        /// matches it returns the member with value 0, so "Busy" maps to Busy while "busy" maps to
        /// the zero value.
        /// </summary>
        protected T GetEnumByName<T>(string strValue)
        {
            foreach (var item in Enum.GetNames(typeof(T)))
            {
                if (strValue == item)
                {
                    return (T)Enum.Parse(typeof(T), item);
                }
            }
            return (T)Enum.ToObject(typeof(T), 0);
        }
    }
}
