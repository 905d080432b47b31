using System.Xml;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlEmailParser : XmlParser
    {
        public XmlEmailParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Note;
            m_parserTag = "Note";
            m_classType = "IPM.Note";
            verES = ver;
        }

        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            var email = item as MessageType;
            email.ItemClass = m_classType;
            // Params
            XmlNode temp = null;

            temp = m_node.SelectSingleNode("Sender/EmailAddress");
            if (temp != null)
            {
                var sender = GetEmailAddress(temp);
                if (sender != null)
                {
                    email.Sender = new SingleRecipientType {Item = sender};
                }
            }

            temp = m_node.SelectSingleNode("From/EmailAddress");
            if (temp != null)
            {
                var from = GetEmailAddress(temp);
                if (from != null)
                {
                    email.From = new SingleRecipientType {Item = from};
                }
            }

            email.IsRead = GetNodeValueIfExist("IsRead", m_node, null) == "1" ? true : false;
            email.IsReadSpecified = true;

            XmlNodeList nl = m_node.SelectNodes("ToRecipients/EmailAddress");
            if (nl.Count > 0)
            {
                email.ToRecipients = new EmailAddressType[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    email.ToRecipients[i] = GetEmailAddress(nl[i]);
                }
            }
            nl = m_node.SelectNodes("ReplyTo/EmailAddress");
            if (nl.Count > 0)
            {
                email.ReplyTo = new EmailAddressType[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    email.ReplyTo[i] = GetEmailAddress(nl[i]);
                }
            }
            nl = m_node.SelectNodes("CcRecipients/EmailAddress");
            if (nl.Count > 0)
            {
                email.CcRecipients = new EmailAddressType[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    email.CcRecipients[i] = GetEmailAddress(nl[i]);
                }
            }
            nl = m_node.SelectNodes("BccRecipients/EmailAddress");
            if (nl.Count > 0)
            {
                email.BccRecipients = new EmailAddressType[nl.Count];
                for (int i = 0; i < nl.Count; i++)
                {
                    email.BccRecipients[i] = GetEmailAddress(nl[i]);
                }
            }

            return ParserError.OK;
        }
        public override XmlNode GetXml(ItemType item)
        {
            MessageType email = item as MessageType;

            XmlNode note = m_XmlDoc.CreateElement(m_parserTag);

            if (email.Sender != null)
            {
                XmlNode sender = note.AppendChild(m_XmlDoc.CreateElement("Sender"));
                sender.AppendChild(GetEmailAdressXml(email.Sender.Item));
            }
            if (email.BccRecipients != null && email.BccRecipients.Length > 0)
            {
                XmlNode bccRecipients = note.AppendChild(m_XmlDoc.CreateElement("BccRecipients"));
                foreach (var rec in email.BccRecipients)
                {
                    bccRecipients.AppendChild(GetEmailAdressXml(rec));
                }
            }
            if (email.CcRecipients != null && email.CcRecipients.Length > 0)
            {
                XmlNode ccRecipients = note.AppendChild(m_XmlDoc.CreateElement("CcRecipients"));
                foreach (var rec in email.CcRecipients)
                {
                    ccRecipients.AppendChild(GetEmailAdressXml(rec));
                }
            }
            if (email.From != null)
            {
                XmlNode from = note.AppendChild(m_XmlDoc.CreateElement("From"));
                from.AppendChild(GetEmailAdressXml(email.From.Item));
            }

            if (email.IsReadSpecified)
            {
                XmlNode isRead = note.AppendChild(m_XmlDoc.CreateElement("IsRead"));
                isRead.InnerText = System.Convert.ToInt32(email.IsRead).ToString();
            }

            if (email.ToRecipients != null && email.ToRecipients.Length > 0)
            {
                XmlNode toRecipients = note.AppendChild(m_XmlDoc.CreateElement("ToRecipients"));
                foreach (var rec in email.ToRecipients)
                {
                    toRecipients.AppendChild(GetEmailAdressXml(rec));
                }
            }
            if (email.ReplyTo != null && email.ReplyTo.Length > 0)
            {
                XmlNode replyTo = note.AppendChild(m_XmlDoc.CreateElement("ReplyTo"));
                foreach (var rep in email.ReplyTo)
                {
                    replyTo.AppendChild(GetEmailAdressXml(rep));
                }
            }

            return note;
        }
    }
}
