/*
 * Converts attachments between an XML description and the Exchange Web Services attachment
 * objects, in both directions. GetAttachment reads the node given to the constructor and picks a
 * file or item attachment by its AttachmentType child. It then fills in the shared Name, ContentId
 * and IsInline fields, and hands nested items to XmlItemParser with the same Exchange version.
 * GetXml goes the other way: it fetches each attachment of an item by id from the mailbox and
 * writes file content as base64 inside a CDATA section.
 */
using System;
using System.Xml;
using injector.ExchangeWebServices;
using System.IO;
using System.Xml.Serialization;

namespace injector.eswrapper.xmlparser
{
    class XmlAttachmentParser : BaseXmlParser
    {
        /// <summary>
        /// The version defaults to ES2016 and later decides which optional fields GetAttachment and
        /// GetFileAttachment apply.
        /// </summary>
        public XmlAttachmentParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserTag = "Attachment";
            m_parserType = ItemTypesEnum.None;
            verES = ver;
        }

        public ExchangeWebServices.AttachmentType GetAttachment()
        {
            ItemTypesEnum attachmentType = GetItemType(m_node.SelectSingleNode(@"AttachmentType"));
            
            ExchangeWebServices.AttachmentType attachment = null;
            // Any type other than File or Item leaves attachment null, and it is returned without
            // Name or ContentId being set.
            switch (attachmentType)
            {
                case ItemTypesEnum.File:
                    {
                        attachment = GetFileAttachment(m_node.SelectSingleNode(@"File"), verES);
                        break;
                    }

                case ItemTypesEnum.Item:
                    {
                        attachment = GetItemAttachment(m_node.SelectSingleNode(@"Item"));
                        break;
                    }
            }

            if (attachment != null)
            {
                attachment.Name = GetNodeValueIfExist(@"Name", m_node);
                attachment.ContentId = GetNodeValueIfExist(@"ContentId", m_node);
                string isInline = "";
                // IsInline is applied only when the version's enum value is above 3. Any text
                // other than "0", such as "1" or "true", sets it to true.
                if (TryToGetNodeValue(ref isInline, @"IsInline", m_node) == true && (int)verES > 3)
                {
                    attachment.IsInline = (isInline == "0")? false : true;
                    attachment.IsInlineSpecified = true;
                }

            }

            return attachment;
        }

        public override XmlNode GetXml(ItemType item)
        {
            if (item.Attachments == null)
                return null;

            XmlNode attachments = m_XmlDoc.CreateElement(@"Attachments");

            foreach (AttachmentType attachment in item.Attachments)
            {
                XmlNode attach = attachments.AppendChild(m_XmlDoc.CreateElement(@"Attachment"));
                // name
                XmlNode nodeName = attach.AppendChild(m_XmlDoc.CreateElement(@"Name"));
                nodeName.InnerText = attachment.Name;
                
                // isInline
                XmlNode isInline = attach.AppendChild(m_XmlDoc.CreateElement(@"IsInline"));
                // Written as "1" or "0", which GetAttachment reads back as true and false.
                isInline.InnerText = attachment.IsInline == true ? "1" : "0";

                // contetnId
                XmlNode contentId = attach.AppendChild(m_XmlDoc.CreateElement(@"ContentId"));
                contentId.InnerText = attachment.ContentId;

                // type
                XmlNode type = attach.AppendChild(m_XmlDoc.CreateElement(@"AttachmentType"));

                // File content and the nested item come from the attachment fetched by its
                // AttachmentId, not from the entry in item.Attachments.
                ExchangeWebServices.AttachmentType realAttch = m_MailBox.GetAttachment(attachment.AttachmentId);

                if (realAttch as ExchangeWebServices.FileAttachmentType != null)
                {
                    type.InnerText = (ItemTypesEnum.File).ToString();
                    XmlNode file = attach.AppendChild(m_XmlDoc.CreateElement(@"File")); // file type created
                    // attach byte[] as CData
                    XmlNode data = file.AppendChild(m_XmlDoc.CreateElement(@"Data"));
                    XmlCDataSection attData = m_XmlDoc.CreateCDataSection(Convert.ToBase64String(
                         (realAttch as ExchangeWebServices.FileAttachmentType).Content));
                    data.AppendChild(attData);
                }
                else
                {
                    type.InnerText = (ItemTypesEnum.Item).ToString();
                    XmlItemParser itemparser = new XmlItemParser((XmlNode)null);
                    attach.AppendChild(itemparser.GetXml((realAttch as ExchangeWebServices.ItemAttachmentType).Item));
                }
            }

            return attachments;
        }

        private FileAttachmentType GetFileAttachment(XmlNode node, ExchangeVersion verES)
        {
            if (node == null)
                return null;

            FileAttachmentType file = new FileAttachmentType();
            // Atta file

            string filePath = "";
            // A FilePath child takes priority, and its file is read from disk. Only without it is
            // the Data child decoded from base64, which is the form GetXml writes.
            if (TryToGetNodeValue(ref filePath, @"FilePath", node) == true)
            {
                file.Content = File.ReadAllBytes(filePath);
            }
            else
            {
                file.Content = Convert.FromBase64String(GetNodeValueIfExist(@"Data", node));
            }

            // Makes sure callers get a non-null Content, using a single zero byte as a
            // placeholder.
            if (file.Content == null)
            {
                file.Content = new byte[1];
                file.Content[0] = 0;
            }

            // Contact Photo?
            string isConPhoto = "";
            // The value goes through Convert.ToInt32, so "0" gives false, any other integer gives
            // true, and non-numeric text throws FormatException. Like IsInline, it is skipped when
            // the version's enum value is 3 or less.
            if (TryToGetNodeValue(ref isConPhoto, @"IsContactPhoto", node) == true && (int)verES > 3)
            {
                bool res = Convert.ToBoolean(Convert.ToInt32(isConPhoto));
                file.IsContactPhoto = res;
                file.IsContactPhotoSpecified = true;
            }

            return file;
        }

        private ItemAttachmentType GetItemAttachment(XmlNode node)
        {
            if (node == null)
                return null;

            // The nested item is parsed with this parser's version, so its version-gated fields
            // follow the same rule.
            ItemAttachmentType ItemAttach = new ItemAttachmentType();
            // Atta item
            XmlItemParser parserItem = new XmlItemParser(node, verES);
            ItemAttach.Item = parserItem.GetItem();

            return ItemAttach;
        }
    }
}
