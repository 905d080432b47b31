using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using injector.ExchangeWebServices;
using injector.eswrapper.xmlparser;

namespace injector.eswrapper
{
    /// <summary>
    /// One mailbox of an Exchange server reached through Exchange Web Services
    /// </summary>
    public class ESMailboxManager
    {
        public class FolderCreateEventArgs : EventArgs
        {
            public string ParentID { get; set; }
            public string ID { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
        }

        public event EventHandler<FolderCreateEventArgs> OnFolderCreateInMailbox;

        private const int PidTagStoreRecordKey = 0x0FFA;
        private static bool isThrowMailboxMismatchException;

        private readonly ExchangeServiceBinding binding;
        private readonly bool isPublicFolder;
        private readonly Dictionary<string, string> pathTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string connectionFolderId;
        private ExchangeVersion verES = ExchangeVersion.ES2016;

        public ESMailboxManager(string host, string userDomain, string userName, string password, string smtp, bool bDefaultCredential, bool bIsPublicFolder)
        {
            Domain = host;
            UserDomain = userDomain;
            UserName = userName;
            Password = password;
            Smtp = string.IsNullOrEmpty(smtp) ? null : smtp;
            isPublicFolder = bIsPublicFolder;

            binding = new ExchangeServiceBinding { Url = "https://" + host + "/EWS/Exchange.asmx" };
            if (bDefaultCredential)
                binding.UseDefaultCredentials = true;
            else
                binding.Credentials = new NetworkCredential(userName, password, userDomain);

            if (Smtp != null)
                binding.ExchangeImpersonation = new ExchangeImpersonationType { ConnectingSID = new ConnectingSIDType { PrimarySmtpAddress = Smtp } };
        }

        public string Domain { get; private set; }
        public string UserDomain { get; set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Smtp { get; private set; }
        public string MailboxGUID { get; private set; }
        public ServerVersionInfo FullServerVersionInfo { get; private set; }

        public string ServerVersion
        {
            get { return FullServerVersionInfo == null ? null : ESWUtils.GetESProductName(FullServerVersionInfo); }
        }

        public static void SetIsThrowMailboxMismatchExceptionFlag(bool flag)
        {
            isThrowMailboxMismatchException = flag;
        }

        public static bool IsSystemFolder(BaseFolderType folder)
        {
            string folderClass = folder.FolderClass;
            return string.IsNullOrEmpty(folderClass) || folderClass.StartsWith("IPF.Configuration") || folderClass.StartsWith("IPF.Contact.");
        }

        //*** Connection ***
        public string GetConnectionFolderId()
        {
            DistinguishedFolderIdType root = new DistinguishedFolderIdType { Id = isPublicFolder ? DistinguishedFolderIdNameType.publicfoldersroot : DistinguishedFolderIdNameType.msgfolderroot };
            BaseFolderType folder = GetFolder(root, new PathToExtendedFieldType { PropertyTag = "0x" + PidTagStoreRecordKey.ToString("x"), PropertyType = MapiPropertyTypeType.Binary });
            if (folder == null)
                return null;

            FullServerVersionInfo = binding.ServerVersionInfoValue;
            verES = ESWUtils.GetExchangeVersion(FullServerVersionInfo);

            ExtendedPropertyType recordKey = ESWUtils.GetExtendedPropertyByID(folder.ExtendedProperty, PidTagStoreRecordKey);
            if (recordKey != null)
                MailboxGUID = new Guid(Convert.FromBase64String((string)recordKey.Item)).ToString();

            connectionFolderId = folder.FolderId.Id;
            return connectionFolderId;
        }

        public string GetPrimarySMTP()
        {
            if (Smtp != null)
                return Smtp;
            try
            {
                ResolveNamesResponseMessageType response = (ResolveNamesResponseMessageType)binding.ResolveNames(new ResolveNamesType { UnresolvedEntry = UserName }).ResponseMessages.Items[0];
                if (response.ResponseClass == ResponseClassType.Error)
                    return null;
                return response.ResolutionSet.Resolution[0].Mailbox.EmailAddress;
            }
            catch (Exception error)
            {
                Logger.WriteError(error);
                return null;
            }
        }

        public string GetEmailAddress()
        {
            return GetPrimarySMTP() ?? UserName + "@" + Domain;
        }

        public bool IsOriginal(string inXML)
        {
            Guid xmlGuid;
            string guid = new XmlItemParser(inXML, this, verES).GetMailboxGUID();
            return MailboxGUID != null && Guid.TryParse(guid, out xmlGuid) && xmlGuid == new Guid(MailboxGUID);
        }

        //*** Folders ***
        public bool TryToGetPublicFolder(ref BaseFolderType folder)
        {
            if (isPublicFolder)
                return false;
            try
            {
                folder = GetFolder(new DistinguishedFolderIdType { Id = DistinguishedFolderIdNameType.publicfoldersroot });
                return folder != null;
            }
            catch (Exception error)
            {
                Logger.WriteError(error);
                return false;
            }
        }

        public List<BaseFolderType> GetSubFoldersList(string folderId)
        {
            FindFolderType request = new FindFolderType
            {
                FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
                ParentFolderIds = new BaseFolderIdType[] { new FolderIdType { Id = folderId } },
                Traversal = FolderQueryTraversalType.Shallow
            };
            ResponseMessageType response = binding.FindFolder(request).ResponseMessages.Items[0];
            if (response.ResponseClass == ResponseClassType.Error)
            {
                Logger.WriteLine("FindFolder: " + response.MessageText);
                return null;
            }
            return new List<BaseFolderType>(((FindFolderResponseMessageType)response).RootFolder.Folders ?? new BaseFolderType[0]);
        }

        public void UpdateSubFoldersCnt(ref List<EntityInfo> entities)
        {
            foreach (EntityInfo entity in entities)
            {
                if (entity.itemCnt >= 0 && entity.folderCnt >= 0)
                    continue;
                BaseFolderType folder = GetFolder(new FolderIdType { Id = entity.ID.EWSid });
                if (folder == null)
                    continue;
                entity.itemCnt = folder.TotalCount;
                entity.folderCnt = folder.ChildFolderCount;
            }
        }

        public string CreateFolder(string parentId, ref string folderName, string folderClass)
        {
            string baseName = folderName;
            for (int copy = 1; ; copy++)
            {
                CreateFolderType request = new CreateFolderType
                {
                    ParentFolderId = new TargetFolderIdType { Item = new FolderIdType { Id = parentId } },
                    Folders = new BaseFolderType[] { new FolderType { DisplayName = folderName, FolderClass = folderClass } }
                };
                ResponseMessageType response = binding.CreateFolder(request).ResponseMessages.Items[0];
                if (response.ResponseCode == ResponseCodeType.ErrorFolderExists)
                {
                    folderName = string.Format("{0} ({1})", baseName, copy);
                    continue;
                }
                if (response.ResponseClass == ResponseClassType.Error)
                    throw new EswCreateFolderException(response.MessageText);
                return ((FolderInfoResponseMessageType)response).Folders[0].FolderId.Id;
            }
        }

        public bool RenameFolder(string folderId, string newName)
        {
            UpdateFolderType request = new UpdateFolderType
            {
                FolderChanges = new[]
                {
                    new FolderChangeType
                    {
                        Item = new FolderIdType { Id = folderId },
                        Updates = new[] { new SetFolderFieldType { Item = new PathToUnindexedFieldType { FieldURI = UnindexedFieldURIType.folderDisplayName }, Item1 = new FolderType { DisplayName = newName } } }
                    }
                }
            };
            return Succeeded(binding.UpdateFolder(request));
        }

        public bool DeleteFolder(string folderId)
        {
            return Succeeded(binding.DeleteFolder(new DeleteFolderType { DeleteType = DisposalType.HardDelete, FolderIds = new BaseFolderIdType[] { new FolderIdType { Id = folderId } } }));
        }

        /// <summary>
        /// Finds or creates the folder path of the item (ItemPath) under the mailbox root and returns the folder id
        /// </summary>
        public string CreateItemPath(string inXML)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(inXML);
            XmlNode pathNode = doc.SelectSingleNode("//Item/ItemPath");
            string folderId = connectionFolderId ?? GetConnectionFolderId();
            if (pathNode == null || string.IsNullOrEmpty(pathNode.InnerText))
                return folderId;

            string folderClass = GetFolderClass(doc.SelectSingleNode("//Item/ItemType"));
            lock (pathTable)
            {
                string path = "";
                foreach (string name in pathNode.InnerText.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += "/" + name;
                    string knownId;
                    if (pathTable.TryGetValue(path, out knownId))
                    {
                        folderId = knownId;
                        continue;
                    }

                    BaseFolderType existing = (GetSubFoldersList(folderId) ?? new List<BaseFolderType>()).Find(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
                    if (existing != null)
                    {
                        folderId = existing.FolderId.Id;
                    }
                    else
                    {
                        string parentId = folderId;
                        string folderName = name;
                        folderId = CreateFolder(parentId, ref folderName, folderClass);
                        if (OnFolderCreateInMailbox != null)
                            OnFolderCreateInMailbox(this, new FolderCreateEventArgs { ParentID = parentId, ID = folderId, Name = folderName, Type = folderClass });
                    }
                    pathTable[path] = folderId;
                }
            }
            return folderId;
        }

        //*** Items ***
        public List<ItemType> FindItems(string folderId, int maxCount, int offset)
        {
            FindItemResponseMessageType response = FindItemsPage(folderId, DefaultShapeNamesType.Default, maxCount, offset);
            ItemType[] items = ((ArrayOfRealItemsType)response.RootFolder.Item).Items;
            return items == null || items.Length == 0 ? null : new List<ItemType>(items);
        }

        public int GetItemsCntHard(string folderId)
        {
            return FindItemsPage(folderId, DefaultShapeNamesType.IdOnly, 1, 0).RootFolder.TotalItemsInView;
        }

        public ItemType GetItem(string itemId)
        {
            GetItemType request = new GetItemType
            {
                ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.AllProperties, AdditionalProperties = GetPropertyPaths(KnownExtendedProperties.Instance().Definitions) },
                ItemIds = new BaseItemIdType[] { new ItemIdType { Id = itemId } }
            };
            ItemInfoResponseMessageType response = (ItemInfoResponseMessageType)Check(binding.GetItem(request));
            ItemType item = response.Items.Items[0];
            item.ExtendedProperty = item.ExtendedProperty ?? new ExtendedPropertyType[0];
            return item;
        }

        public ItemType CreateNewItem(string inXML, string folderId, bool bCheckSid, bool bReadCreatedItem)
        {
            XmlItemParser parser = new XmlItemParser(inXML, this, verES);
            if (bCheckSid && isThrowMailboxMismatchException && !IsOriginal(inXML))
                throw new EswMailboxMismatchException("The item belongs to another mailbox");

            ItemType item = parser.GetItem();
            AttachmentType[] attachments = item.Attachments;
            item.Attachments = null;

            CreateItemType request = new CreateItemType
            {
                SavedItemFolderId = new TargetFolderIdType { Item = new FolderIdType { Id = folderId } },
                Items = new NonEmptyArrayOfAllItemsType { Items = new[] { item } },
                MessageDisposition = MessageDispositionType.SaveOnly,
                MessageDispositionSpecified = true
            };
            ResponseMessageType response = binding.CreateItem(request).ResponseMessages.Items[0];
            if (response.ResponseClass == ResponseClassType.Error)
                throw new EswCreateItemException(response.ResponseCode + ": " + response.MessageText);
            item.ItemId = ((ItemInfoResponseMessageType)response).Items.Items[0].ItemId;

            if (attachments != null)
            {
                CreateAttachmentResponseType created = binding.CreateAttachment(new CreateAttachmentType { ParentItemId = item.ItemId, Attachments = attachments });
                foreach (ResponseMessageType message in created.ResponseMessages.Items)
                {
                    if (message.ResponseClass == ResponseClassType.Error)
                        throw new EswCreateItemException(message.ResponseCode + ": " + message.MessageText);
                }
            }

            return bReadCreatedItem ? GetItem(item.ItemId.Id) : item;
        }

        public bool DeleteItem(string itemId)
        {
            return Succeeded(binding.DeleteItem(new DeleteItemType { DeleteType = DisposalType.HardDelete, ItemIds = new BaseItemIdType[] { new ItemIdType { Id = itemId } } }));
        }

        public string CreateItemXml(string itemId)
        {
            return new XmlCreator().CreateXml(GetItem(itemId), this);
        }

        //*** Attachments ***
        public List<AttachmentType> FindAttachments(ItemType item)
        {
            if (item.Attachments == null)
                return null;
            List<AttachmentType> result = new List<AttachmentType>();
            foreach (AttachmentType attachment in item.Attachments)
            {
                AttachmentType full = GetAttachment(attachment.AttachmentId);
                if (full != null)
                    result.Add(full);
            }
            return result;
        }

        public AttachmentType GetAttachment(AttachmentIdType attachmentId)
        {
            GetAttachmentResponseType response = binding.GetAttachment(new GetAttachmentType { AttachmentIds = new RequestAttachmentIdType[] { attachmentId } });
            return ((AttachmentInfoResponseMessageType)Check(response)).Attachments[0];
        }

        public byte[] GetAttachmentContent(AttachmentType attachment)
        {
            FileAttachmentType file = attachment as FileAttachmentType;
            if (file != null)
                return file.Content;
            ItemType item = ((ItemAttachmentType)attachment).Item;
            return Encoding.UTF8.GetBytes(item == null ? "" : item.Body != null ? item.Body.Value ?? "" : item.Subject ?? "");
        }

        //*** Helpers ***
        private BaseFolderType GetFolder(BaseFolderIdType id, params BasePathToElementType[] additionalProperties)
        {
            GetFolderType request = new GetFolderType
            {
                FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default, AdditionalProperties = additionalProperties },
                FolderIds = new[] { id }
            };
            ResponseMessageType response = binding.GetFolder(request).ResponseMessages.Items[0];
            if (response.ResponseClass == ResponseClassType.Error)
            {
                Logger.WriteLine("GetFolder: " + response.MessageText);
                return null;
            }
            return ((FolderInfoResponseMessageType)response).Folders[0];
        }

        private FindItemResponseMessageType FindItemsPage(string folderId, DefaultShapeNamesType shape, int maxCount, int offset)
        {
            List<ExtendedPropertyDefinition> listProperties = new List<ExtendedPropertyDefinition>
            {
                new ExtendedPropertyDefinition(null, (int)MapiProperty.PidTagHasAttachments, MapiPropertyTypeType.Boolean),
                new ExtendedPropertyDefinition(null, (int)MapiProperty.PidTagSenderName, MapiPropertyTypeType.String)
            };
            FindItemType request = new FindItemType
            {
                ItemShape = new ItemResponseShapeType { BaseShape = shape, AdditionalProperties = GetPropertyPaths(listProperties) },
                Item = new IndexedPageViewType { MaxEntriesReturned = maxCount, MaxEntriesReturnedSpecified = true, Offset = offset, BasePoint = IndexBasePointType.Beginning },
                ParentFolderIds = new BaseFolderIdType[] { new FolderIdType { Id = folderId } },
                Traversal = ItemQueryTraversalType.Shallow
            };
            return (FindItemResponseMessageType)Check(binding.FindItem(request));
        }

        private static BasePathToElementType[] GetPropertyPaths(List<ExtendedPropertyDefinition> definitions)
        {
            return definitions.ConvertAll<BasePathToElementType>(d => d.PropertySetId == null
                ? new PathToExtendedFieldType { PropertyTag = "0x" + d.Id.ToString("x"), PropertyType = d.Type }
                : new PathToExtendedFieldType { PropertySetId = d.PropertySetId, PropertyId = d.Id, PropertyIdSpecified = true, PropertyType = d.Type }).ToArray();
        }

        private static string GetFolderClass(XmlNode itemType)
        {
            switch (itemType == null ? "" : itemType.InnerText)
            {
                case "Appointment":
                case "Meeting":
                    return "IPF.Appointment";
                case "Contact":
                case "DistList":
                    return "IPF.Contact";
                case "Task":
                    return "IPF.Task";
                case "StickyNote":
                    return "IPF.StickyNote";
                case "Activity":
                    return "IPF.Journal";
                default:
                    return "IPF.Note";
            }
        }

        private static ResponseMessageType Check(BaseResponseMessageType response)
        {
            ResponseMessageType message = response.ResponseMessages.Items[0];
            if (message.ResponseClass == ResponseClassType.Error)
                throw new EswException(message.ResponseCode + ": " + message.MessageText);
            return message;
        }

        private static bool Succeeded(BaseResponseMessageType response)
        {
            ResponseMessageType message = response.ResponseMessages.Items[0];
            if (message.ResponseClass == ResponseClassType.Error)
            {
                Logger.WriteLine(message.ResponseCode + ": " + message.MessageText);
                return false;
            }
            return true;
        }
    }
}
