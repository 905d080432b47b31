using System;
using System.Diagnostics;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Class for create xmlDoc from Exchange XmlItems
    /// </summary>
    internal class XmlCreator : BaseXmlParser
    {
#region Main methods

        /// <summary>
        /// Create xml for item
        /// </summary>
        /// <param name="item">item to convert</param>
        /// <param name="mailbox">mailbox contains the item</param>
        /// <returns>xml string for item</returns>
        public string CreateXml(ExchangeWebServices.ItemType item, ESMailboxManager mailbox)
        {
            string xmlOutput = "";
            try
            {
                m_MailBox = mailbox;
                m_XmlDoc = new XmlDocument();

                // create tree
                XmlItemParser xmlParser = new XmlItemParser(null, ExchangeVersion.ES2016);

                // create declaration
                XmlNode xmlDeclaration = m_XmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                m_XmlDoc.AppendChild(xmlDeclaration);

                m_XmlDoc.AppendChild(xmlParser.GetXml(item));

                xmlOutput = m_XmlDoc.OuterXml;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                throw new EswException(e.Message, e);
            }
            return xmlOutput;
        }

        /// <summary>
        /// Not Use
        /// </summary>
        /// <param name="item">Not Use</param>
        /// <returns>null</returns>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            return null;
        }

#endregion //Main methods
    }
}
