/*
 * Adds item creation and extended-property building on top of the base parser. GetItem asks the
 * factory for an item of the parser's kind and lets the derived GetProperties fill it. The three
 * CreateExtendedProperty overloads build a field path by tag, by numeric id or by name, then share
 * ExtendedProperty to shape the value by MAPI type. They report failures by returning null. Email
 * helpers turn EmailAddress elements into address objects and back, in the layout the appointment
 * parser uses for attendees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    abstract class XmlParser : BaseXmlParser, iXmlParser
    {
        public abstract ParserError GetProperties(ref ItemType item);

        /// <summary>
        /// The item is returned even when creation or parsing fails, so a caller can get null or a
        /// partly filled item; the failure appears only in the trace.
        /// </summary>
        public virtual ItemType GetItem()
        {
            var item = FactoryItemType.CreateItemType(this.m_parserType);
            if (item == null || this.GetProperties(ref item) != ParserError.OK)
            {
                Trace.WriteLine("[ESW] Can`t get specify properties. Item is null or no node in XML");
            }
            return item;
        }

        protected ExtendedPropertyType ExtendedProperty(PathToExtendedFieldType extFieldURI, MapiPropertyTypeType type, Object value)
        {
            var extProp = new ExtendedPropertyType();
            extProp.ExtendedFieldURI = extFieldURI;
            switch (type)
            {
                // Integer and binary arrays arrive as one string joined by "||", so "1||2||3"
                // becomes three values.
                case MapiPropertyTypeType.IntegerArray:
                    {
                        var valueLongBinary = new NonEmptyArrayOfPropertyValuesType();
                        valueLongBinary.Items = (value as String).Split(new string[] { "||" }, StringSplitOptions.None);
                        extProp.Item = valueLongBinary;
                    }
                    break;
                case MapiPropertyTypeType.BinaryArray:
                    {
                        var valueLongBinary = new NonEmptyArrayOfPropertyValuesType();
                        valueLongBinary.Items = (value as String).Split(new string[] { "||" }, StringSplitOptions.None);
                        extProp.Item = valueLongBinary;
                    }
                    break;
                // Accepts a ready value array and keeps its items, or a string split on single
                // spaces, so "a b" becomes two values; a plain string here must be non-null or the
                // split throws and the caller returns null.
                case MapiPropertyTypeType.StringArray:
                    {
                        var valueLongBinary = value as NonEmptyArrayOfPropertyValuesType ?? new NonEmptyArrayOfPropertyValuesType();
                        valueLongBinary.Items = valueLongBinary.Items ?? (value as String).Split(new string[] { " " }, StringSplitOptions.None);
                        extProp.Item = valueLongBinary;
                    }
                    break;
                default:
                    extProp.Item = value;
                    break;
            }
            return extProp;
        }

        /// <summary>
        /// Tags outside 0 to 0x8000 give null; otherwise the tag is stored in decimal text, so
        /// 0x0C1F becomes "3103".
        /// </summary>
        protected ExtendedPropertyType CreateExtendedProperty(int tag, MapiPropertyTypeType type, Object value)
        {
            try
            {
                if (tag < 0 || tag > 0x8000) { return null; }

                var extFieldURI = new PathToExtendedFieldType();
                /* Fields
                excluded 	PropertySetIdSpecified	boolean
                excluded 	PropertyNameSpecified	boolean
                excluded 	PropertyIdSpecified	boolean
                 */ 
                extFieldURI.PropertyTag = Convert.ToString(tag);
                extFieldURI.PropertyType = type;

                return this.ExtendedProperty(extFieldURI, type, value);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Addresses a property by set GUID and numeric id, accepted only from 0 to 0xFFFF.
        /// </summary>
        protected ExtendedPropertyType CreateExtendedProperty(string guid, int ID, MapiPropertyTypeType type, object value)
        {
            try
            {
                if (ID < 0 || ID > 0xffff) { return null; }

                var extFieldURI = new PathToExtendedFieldType();
                /* Fields
                PropertyTagSpecified	boolean
                PropertyNameSpecified	boolean
                PropertyName	string
                 */
                extFieldURI.PropertySetId = guid;
                extFieldURI.PropertyId = ID;
                // The Specified flag must be set, or the serializer leaves PropertyId out of the
                // request.
                extFieldURI.PropertyIdSpecified = true;
                extFieldURI.PropertyType = type;
                
                return this.ExtendedProperty(extFieldURI, type, value);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The by-name form has no range check; only an exception while building the value makes it
        /// return null.
        /// </summary>
        protected ExtendedPropertyType CreateExtendedProperty(string guid, string name, MapiPropertyTypeType type, object value)
        {
            try
            {
                var extFieldURI = new PathToExtendedFieldType();
                extFieldURI.PropertySetId = guid;
                extFieldURI.PropertyName = name;
                extFieldURI.PropertyType = type;

                return this.ExtendedProperty(extFieldURI, type, value);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[ERROR] ESMailboxManager.CreateExtendedProperty() {(0)}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A null array adds nothing; otherwise it is copied into a list for the list overload.
        /// </summary>
        protected void AddExtendedPropsToItem(ref ItemType item, ExtendedPropertyType[] listExtProps)
        {
            if (listExtProps == null) { return; }
            List<ExtendedPropertyType> list = new List<ExtendedPropertyType>();
            list.AddRange(listExtProps);

            this.AddExtendedPropsToItem(ref item, list);
        }

        /// <summary>
        /// New properties come first and any already on the item are appended after them; the item
        /// keeps its old value when both are empty. The passed list is changed in place.
        /// </summary>
        protected void AddExtendedPropsToItem(ref ItemType item, List<ExtendedPropertyType> listExtProps)
        {
            var i = item.ExtendedProperty;
            if (i != null)
            {
                foreach (var prop in i)
                {
                    listExtProps.Add(prop);
                }
            }

            if (listExtProps.Count > 0)
            {
                item.ExtendedProperty = listExtProps.ToArray();
            }
        }

        /// <summary>
        /// Reads Name and Address children; a missing or empty address falls back to the name, so a
        /// node with only a Name of "Sales" gets the address "Sales"; null is returned when both
        /// are empty or the node is null.
        /// </summary>
        protected EmailAddressType GetEmailAddress(XmlNode node) {
            if (node == null) {
                return null;
            }
            var email = new EmailAddressType();
            email.Name = GetNodeValueIfExist("Name", node, null);
            var emailAdress = GetNodeValueIfExist("Address", node, null);
            email.EmailAddress = (string.IsNullOrEmpty(emailAdress)) ? email.Name : emailAdress;
            if (string.IsNullOrEmpty(email.EmailAddress)) {
                return null;
            }
            return email;
        }

        /// <summary>
        /// Writes Address before Name, the children GetEmailAddress reads back; a null email gives
        /// null.
        /// </summary>
        protected XmlNode GetEmailAdressXml(EmailAddressType email) {
            if (email == null) { return null; }
            XmlNode xmlEmail = m_XmlDoc.CreateElement("EmailAddress");

            var xmlName = xmlEmail.AppendChild(m_XmlDoc.CreateElement("Address"));
            xmlName.InnerText = email.EmailAddress;
            var xmlMark = xmlEmail.AppendChild(m_XmlDoc.CreateElement("Name"));
            xmlMark.InnerText = email.Name;
            return xmlEmail;
        }

        /// <summary>
        /// Returns the static manager shared by all parsers.
        /// </summary>
        protected ESMailboxManager GetMailboxManager() {
            return (m_MailBox);
        }
    }
}
