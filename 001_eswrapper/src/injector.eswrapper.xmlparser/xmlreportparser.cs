/*
 * Handles report items under the same XmlParser contract as the journal parser. GetProperties
 * stamps the REPORT item class, copies the sender and recipients from the node, and attaches an
 * empty extended-property list. GetXml returns a bare Activity element with no children. A missing
 * node makes GetProperties return NoNode before the item is touched.
 */
using System.Diagnostics;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    internal class XmlReportParser : XmlParser
    {
        #region methods
        public XmlReportParser(XmlNode node = null,ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType=ItemTypesEnum.Report;
            m_parserTag="Report";
            m_classType="REPORT";
            verES = ver;
        }
        
        // fill the item properties from xml node
        public override ParserError GetProperties(ref ItemType item)
        {
            if(m_node==null)return ParserError.NoNode;

            MessageType msg = item as MessageType;

            msg.ItemClass=m_classType;
            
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
          
            
            // Each ToRecipients/EmailAddress element yields one recipient slot in document order;
            // when none match, ToRecipients is left unchanged.
            XmlNodeList lstAdd = m_node.SelectNodes("ToRecipients/EmailAddress");
            if(lstAdd.Count!=0)
            {
                msg.ToRecipients=new EmailAddressType[lstAdd.Count];
                for(int i =0;i<lstAdd.Count;i++)
                {
                    msg.ToRecipients[i]=GetEmailAddress(lstAdd[i]);
                }
            }

            // Reports map no extended properties, so AddExtendedPropsToItem always receives an
            // empty list here.
            List <ExtendedPropertyType> extp = new List<injector.ExchangeWebServices.ExtendedPropertyType>();
            
            AddExtendedPropsToItem(ref item,extp);
            return ParserError.OK;        
        }

        // build xml node from the given item
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode root = m_XmlDoc.CreateElement("Activity");
            return root;
        }
        #endregion
    }
    
}
