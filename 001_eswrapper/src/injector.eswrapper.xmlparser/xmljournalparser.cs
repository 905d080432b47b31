/*
 * Converts between an XML element and an Exchange Web Services message item in both directions.
 * GetProperties reads child elements of the node given to the constructor. It turns them into
 * extended properties, a sender and recipients on a MessageType, then passes the collected
 * properties to AddExtendedPropsToItem. GetXml reads several of those properties back by numeric
 * ID and builds an element tree from them. Without a node, GetProperties returns NoNode before
 * touching the item.
 */
using System;
using System.Diagnostics;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    internal class XmlJournalParser : XmlParser
    {
        #region methods
        /// <summary>
        /// Both arguments are optional; m_classType set here becomes the ItemClass of every item
        /// GetProperties fills.
        /// </summary>
        public XmlJournalParser(XmlNode node=null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType=ItemTypesEnum.Note;
            m_parserTag="Activity";
            m_classType="IPM.Activity";
            verES = ver;
        }
        
        // fill the item properties from xml node
        public override ParserError GetProperties(ref ItemType item)
        {
            if(m_node==null)return ParserError.NoNode;

            MessageType msg = item as MessageType;
            String sValue = null;
            msg.ItemClass=m_classType;
            // dt keeps DateTime's default unless DateTimeStart is found, and the Duration block
            // computes the end time from it, so the start must be read before the duration.
            DateTime dt = new DateTime();

            List <ExtendedPropertyType> extp = new List<injector.ExchangeWebServices.ExtendedPropertyType>();
            // Category
            if(TryToGetNodeValue(ref sValue, "EntryType",m_node))
            {
                // The EntryType text is stored twice, under two property IDs in the same property
                // set, both as plain strings.
                extp.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046",34560,MapiPropertyTypeType.String, sValue));
                extp.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046",34578,MapiPropertyTypeType.String, sValue));
            }
            //Start_time
            if(TryToGetNodeValue(ref sValue, "DateTimeStart",m_node))
            {
                // The de-DE culture reads numeric dates in day.month.year order with 24-hour time;
                // text that does not parse throws FormatException out of this method.
                dt = DateTime.Parse(sValue,new CultureInfo("de-DE", false));
                extp.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046",34566,MapiPropertyTypeType.SystemTime, dt.ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }
            //Duration
            if(TryToGetNodeValue(ref sValue, "Duration",m_node))
            {
                // Duration is treated as whole minutes: it is stored as-is, and Convert.ToInt32
                // gives the end-time offset, e.g. a start of 10:00 with Duration 90 gives 11:30;
                // non-numeric text throws here.
                extp.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046",34567,MapiPropertyTypeType.Integer, sValue));
                extp.Add(CreateExtendedProperty("0006200A-0000-0000-C000-000000000046",34568,MapiPropertyTypeType.SystemTime, dt.AddMinutes(Convert.ToInt32(sValue)).ToString("yyyy-MM-ddTHH:mm:ssZ")));
            }

            // Each Companies/Company element becomes one string of a StringArray property in
            // another property set, in document order; with no matches the property is left out.
            XmlNodeList lstAttendees = m_node.SelectNodes("Companies/Company");
            if(lstAttendees!=null&&lstAttendees.Count>0)
            {
                NonEmptyArrayOfPropertyValuesType prp = new NonEmptyArrayOfPropertyValuesType();
                prp.Items=new String[lstAttendees.Count];
                prp.Items[0]=lstAttendees[0].InnerText;
                for(int i =1;i<lstAttendees.Count;i++)
                    prp.Items[i]=lstAttendees[i].InnerText;
                extp.Add(CreateExtendedProperty("00062008-0000-0000-C000-000000000046",34105,MapiPropertyTypeType.StringArray,prp));
            }

            XmlNode nAddress = m_node.SelectSingleNode("From/EmailAddress");
            if(nAddress!=null)
            {
                EmailAddressType mb = GetEmailAddress(nAddress);
                if(mb!=null)
                {
                    msg.From=new SingleRecipientType();
                    msg.From.Item=mb;
                }
            }
          
            
            // The array keeps one slot per matched element, holding whatever GetEmailAddress
            // returns for it.
            XmlNodeList lstAdd = m_node.SelectNodes("ToRecipients/EmailAddress");
            if(lstAdd.Count>0)
            {
                msg.ToRecipients=new EmailAddressType[lstAdd.Count];
                for(int i =0;i<lstAdd.Count;i++)
                {
                    msg.ToRecipients[i]=GetEmailAddress(lstAdd[i]);
                }
            }

            AddExtendedPropsToItem(ref item,extp);
            return ParserError.OK;        
        }

        // build xml node from the given item
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode root = m_XmlDoc.CreateElement("Activity");
            ExtendedPropertyType epType = null;
                        
            
            // Each lookup by ID is independent, so a missing property only skips its element; Item
            // is cast to string, so the stored text becomes the element text.
            epType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty,34560);
            if(epType!=null)
            {
                XmlNode eType = root.AppendChild(m_XmlDoc.CreateElement("EntryType"));
                eType.InnerText=(string)epType.Item;
            }
            epType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty,34566);
            if(epType!=null)
            {
                XmlNode eType = root.AppendChild(m_XmlDoc.CreateElement("DateTimeStart"));
                eType.InnerText=(string)epType.Item;
            }
            epType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty,34567);
            if(epType!=null)
            {
                XmlNode eType = root.AppendChild(m_XmlDoc.CreateElement("Duration"));
                eType.InnerText=(string)epType.Item;
            }
            // GetProperties never sets this ID, so IconIdx appears only when the item already
            // carried it; the second EntryType ID, sender and recipients are not written back.
            epType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty,4224);
            if(epType!=null)
            {
                XmlNode eType = root.AppendChild(m_XmlDoc.CreateElement("IconIdx"));
                eType.InnerText=(string)epType.Item;
            }
            epType = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty,34105);
            if(epType!=null)
            {
                XmlNode comps = root.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach(string n in ((NonEmptyArrayOfPropertyValuesType)epType.Item).Items)
                {
                    XmlNode comp = comps.AppendChild(m_XmlDoc.CreateElement("Company"));
                    comp.InnerText=n;
                }
            }
            return root;
        }
        #endregion
    }
    
}
