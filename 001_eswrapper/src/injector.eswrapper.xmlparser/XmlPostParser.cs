/*
 * Fills an Exchange PostItemType from a "Post" XML element: it sets the message class, the
 * optional sender and from addresses, and the read flag. The reverse conversion, GetXml, always
 * throws.
 */
using System;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    internal class XmlPostParser : XmlParser
    {
        public XmlPostParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node as XmlNode);
            m_parserType = ItemTypesEnum.Post;
            m_parserTag = "Post";
            m_classType = "IPM.Post";
            verES = ver;
        }

        /// <summary>
        /// Returns NoNode when no node was set. The item must be a PostItemType, otherwise the "as"
        /// cast yields null and the first assignment throws.
        /// </summary>
        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;
            var postItem = item as ExchangeWebServices.PostItemType;
            postItem.ItemClass = m_classType;

            XmlNode nodeEmail = null;
            // Sender and From are each set only when their EmailAddress element exists and
            // GetEmailAddress returns non-null. Otherwise the item's property keeps its previous
            // value.
            nodeEmail = m_node.SelectSingleNode("Sender/EmailAddress") as XmlNode;
            if (nodeEmail != null)
            {
                var sender = GetEmailAddress(nodeEmail);
                if (sender != null)
                {
                    postItem.Sender = new ExchangeWebServices.SingleRecipientType();
                    postItem.Sender.Item = sender;
                }
            }
            nodeEmail = m_node.SelectSingleNode("From/EmailAddress") as XmlNode;
            if (nodeEmail != null)
            {
                var from = GetEmailAddress(nodeEmail);
                if (from != null)
                {
                    postItem.From = new ExchangeWebServices.SingleRecipientType();
                    postItem.From.Item = from;
                }
            }
            // Only the exact text "1" counts as read; any other text gives false. IsReadSpecified
            // is always set, so the flag is always sent, even when it is false.
            postItem.IsRead = (GetNodeValueIfExist("IsRead", m_node) == "1")? true:false;
            postItem.IsReadSpecified = true;
            
            return ParserError.OK;
        }

        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            throw new Exception ("No method found. XmlPostParser::GetXml()");
        }
    }
}
