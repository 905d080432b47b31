// Stand-in for the EWS SOAP client (ExchangeServiceBinding): each call authenticates and runs the operation on the in-memory ExchangeServer of the Url's host.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;

namespace injector.ExchangeWebServices
{
    public class ExchangeServiceBinding
    {
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ExchangeImpersonationType ExchangeImpersonation { get; set; }
        public ServerVersionInfo ServerVersionInfoValue { get; set; }

        ExchangeServer server;
        Mailbox mailbox;

        public FindFolderResponseType FindFolder(FindFolderType request)
        {
            return Run<FindFolderResponseType, BaseFolderIdType>(request.ParentFolderIds, id =>
            {
                StoredFolder parent = Folder(id);
                List<BaseFolderType> folders = new List<BaseFolderType>();
                foreach (StoredFolder child in mailbox.Children(parent))
                    folders.Add(View(child, request.FolderShape));
                return new FindFolderResponseMessageType { RootFolder = new FindFolderParentType { Folders = folders.ToArray(), TotalItemsInView = folders.Count, IncludesLastItemInRange = true } };
            });
        }

        public GetFolderResponseType GetFolder(GetFolderType request)
        {
            return Run<GetFolderResponseType, BaseFolderIdType>(request.FolderIds, id => new FolderInfoResponseMessageType { Folders = new[] { View(Folder(id), request.FolderShape) } });
        }

        public CreateFolderResponseType CreateFolder(CreateFolderType request)
        {
            StoredFolder parent = null;
            return Run<CreateFolderResponseType, BaseFolderType>(request.Folders, folder =>
            {
                parent = parent ?? Folder(request.ParentFolderId.Item);
                CheckName(parent, folder.DisplayName);
                StoredFolder created = mailbox.Add(parent.Id, folder.DisplayName, folder.FolderClass ?? "IPF.Note");
                return new FolderInfoResponseMessageType { Folders = new[] { View(created, null) } };
            });
        }

        public UpdateFolderResponseType UpdateFolder(UpdateFolderType request)
        {
            return Run<UpdateFolderResponseType, FolderChangeType>(request.FolderChanges, change =>
            {
                StoredFolder folder = Folder(change.Item);
                foreach (SetFolderFieldType update in change.Updates)
                {
                    PathToUnindexedFieldType field = update.Item as PathToUnindexedFieldType;
                    if (field != null && field.FieldURI == UnindexedFieldURIType.folderDisplayName && folder.DisplayName != update.Item1.DisplayName)
                    {
                        CheckName(mailbox.Folders.Find(f => f.Id == folder.ParentId), update.Item1.DisplayName);
                        folder.DisplayName = update.Item1.DisplayName;
                    }
                }
                return new FolderInfoResponseMessageType { Folders = new[] { View(folder, null) } };
            });
        }

        public DeleteFolderResponseType DeleteFolder(DeleteFolderType request)
        {
            return Run<DeleteFolderResponseType, BaseFolderIdType>(request.FolderIds, id =>
            {
                StoredFolder folder = Folder(id);
                if (folder.IsDistinguished)
                    throw Error(ResponseCodeType.ErrorDeleteDistinguishedFolder, "Distinguished folders cannot be deleted.");
                Remove(folder);
                return new ResponseMessageType();
            });
        }

        public FindItemResponseType FindItem(FindItemType request)
        {
            return Run<FindItemResponseType, BaseFolderIdType>(request.ParentFolderIds, id =>
            {
                List<ItemType> all = Folder(id).Items;
                int offset = request.Item == null ? 0 : request.Item.Offset;
                int count = Math.Max(0, Math.Min(request.Item != null && request.Item.MaxEntriesReturnedSpecified ? request.Item.MaxEntriesReturned : int.MaxValue, all.Count - offset));
                List<ItemType> page = new List<ItemType>();
                foreach (ItemType item in all.GetRange(Math.Min(offset, all.Count), count))
                    page.Add(server.View(item, request.ItemShape.AdditionalProperties, false));
                return new FindItemResponseMessageType
                {
                    RootFolder = new FindItemParentType
                    {
                        Item = new ArrayOfRealItemsType { Items = page.ToArray() }, TotalItemsInView = all.Count,
                        IndexedPagingOffset = offset + count, IncludesLastItemInRange = offset + count >= all.Count
                    }
                };
            });
        }

        public GetItemResponseType GetItem(GetItemType request)
        {
            return Run<GetItemResponseType, BaseItemIdType>(request.ItemIds, id =>
                new ItemInfoResponseMessageType { Items = new ArrayOfRealItemsType { Items = new[] { server.View(Item(id), request.ItemShape.AdditionalProperties, true) } } });
        }

        public CreateItemResponseType CreateItem(CreateItemType request)
        {
            StoredFolder folder = null;
            return Run<CreateItemResponseType, ItemType>(request.Items.Items, item =>
            {
                folder = folder ?? Folder(request.SavedItemFolderId.Item);
                RecurrenceType recurrence = item is CalendarItemType ? ((CalendarItemType)item).Recurrence : null;
                TaskRecurrenceType taskRecurrence = item is TaskType ? ((TaskType)item).Recurrence : null;
                if ((recurrence != null && (recurrence.Item == null || recurrence.Item1 == null)) || (taskRecurrence != null && (taskRecurrence.Item == null || taskRecurrence.Item1 == null)))
                    throw Error(ResponseCodeType.ErrorInvalidRecurrence, "The recurrence pattern is invalid.");
                ItemType saved = server.Deliver(folder, item);
                ItemType created = (ItemType)Activator.CreateInstance(saved.GetType());
                created.ItemId = ExchangeServer.Clone(saved.ItemId);
                return new ItemInfoResponseMessageType { Items = new ArrayOfRealItemsType { Items = new[] { created } } };
            });
        }

        public DeleteItemResponseType DeleteItem(DeleteItemType request)
        {
            return Run<DeleteItemResponseType, BaseItemIdType>(request.ItemIds, id =>
            {
                ItemType item = Item(id);
                mailbox.Folders.Find(f => f.Items.Contains(item)).Items.Remove(item);
                return new ResponseMessageType();
            });
        }

        public CreateAttachmentResponseType CreateAttachment(CreateAttachmentType request)
        {
            ItemType item = null;
            return Run<CreateAttachmentResponseType, AttachmentType>(request.Attachments, attachment =>
            {
                item = item ?? Item(request.ParentItemId);
                List<AttachmentType> list = new List<AttachmentType>(item.Attachments ?? new AttachmentType[0]);
                AttachmentType saved = server.SaveAttachment(attachment, item.ItemId.Id, list.Count);
                list.Add(saved);
                item.Attachments = list.ToArray();
                item.HasAttachments = true;
                AttachmentType created = (AttachmentType)Activator.CreateInstance(saved.GetType());
                created.AttachmentId = ExchangeServer.Clone(saved.AttachmentId);
                return new AttachmentInfoResponseMessageType { Attachments = new[] { created } };
            });
        }

        public GetAttachmentResponseType GetAttachment(GetAttachmentType request)
        {
            return Run<GetAttachmentResponseType, RequestAttachmentIdType>(request.AttachmentIds, id =>
            {
                string itemId = id.Id.Substring(0, id.Id.LastIndexOf(':'));
                ItemType item = Item(new ItemIdType { Id = itemId });
                AttachmentType found = Array.Find(item.Attachments ?? new AttachmentType[0], a => a.AttachmentId.Id == id.Id);
                if (found == null)
                    throw Error(ResponseCodeType.ErrorAttachmentNotFound, "The attachment could not be found.");
                return new AttachmentInfoResponseMessageType { Attachments = new[] { ExchangeServer.Clone(found) } };
            });
        }

        public ResolveNamesResponseType ResolveNames(ResolveNamesType request)
        {
            return Run<ResolveNamesResponseType, string>(new[] { request.UnresolvedEntry }, entry =>
            {
                List<ResolutionType> found = new List<ResolutionType>();
                foreach (Mailbox box in server.Mailboxes)
                {
                    if (box.Smtp.StartsWith(entry, StringComparison.OrdinalIgnoreCase) || box.Sam.Equals(entry, StringComparison.OrdinalIgnoreCase))
                        found.Add(new ResolutionType { Mailbox = new EmailAddressType { Name = box.Sam, EmailAddress = box.Smtp, RoutingType = "SMTP", MailboxType = MailboxTypeType.Mailbox, MailboxTypeSpecified = true } });
                }
                if (found.Count == 0)
                    throw Error(ResponseCodeType.ErrorNameResolutionNoResults, "No results were found.");
                return new ResolveNamesResponseMessageType { ResolutionSet = new ArrayOfResolutionType { Resolution = found.ToArray(), TotalItemsInView = found.Count } };
            });
        }

        // Authentication (HTTP 401 as SoapHttpClientProtocol reports it), impersonation and one response message per request entry.
        TResponse Run<TResponse, TEntry>(TEntry[] entries, Func<TEntry, ResponseMessageType> operation) where TResponse : BaseResponseMessageType, new()
        {
            Uri uri = new Uri(Url);
            server = ExchangeServer.Find(uri.Host);
            if (server == null)
                throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
            string user = Environment.UserName;
            NetworkCredential credential = UseDefaultCredentials || Credentials == null ? null : Credentials.GetCredential(uri, "Basic");
            bool valid = credential == null ? UseDefaultCredentials && DirectoryStore.IsDomain(Environment.UserDomainName) : DirectoryStore.CheckCredentials(credential.UserName, credential.Password, credential.Domain);
            if (!valid)
                throw new WebException("The request failed with HTTP status 401: Unauthorized.", null, WebExceptionStatus.ProtocolError, null);
            if (credential != null)
                user = credential.UserName.Split('@')[0];
            lock (server)
            {
                mailbox = server.Mailboxes.Find(m => m.Sam.Equals(user, StringComparison.OrdinalIgnoreCase) || m.Smtp.Equals(credential == null ? user : credential.UserName, StringComparison.OrdinalIgnoreCase));
                if (ExchangeImpersonation != null && ExchangeImpersonation.ConnectingSID != null)
                {
                    if (!server.Impersonators.Exists(u => u.Equals(mailbox == null ? user : mailbox.Sam, StringComparison.OrdinalIgnoreCase)))
                        throw new SoapException("The account does not have permission to impersonate the requested user.", new XmlQualifiedName("ErrorImpersonateUserDenied"));
                    mailbox = server.Mailboxes.Find(m => m.Smtp.Equals(ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase));
                    if (mailbox == null)
                        throw new SoapException("The impersonation principal name is invalid.", new XmlQualifiedName("ErrorImpersonationFailed"));
                }
                ServerVersionInfoValue = ExchangeServer.Clone(server.Version);
                List<ResponseMessageType> messages = new List<ResponseMessageType>();
                foreach (TEntry entry in entries)
                {
                    try
                    {
                        if (mailbox == null && !(entry is string))
                            throw Error(ResponseCodeType.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it.");
                        messages.Add(operation(entry));
                    }
                    catch (EwsError error)
                    {
                        messages.Add(new ResponseMessageType { ResponseClass = ResponseClassType.Error, ResponseCode = error.Code, MessageText = error.Message });
                    }
                }
                return new TResponse { ResponseMessages = new ArrayOfResponseMessagesType { Items = messages.ToArray() } };
            }
        }

        class EwsError : Exception
        {
            public readonly ResponseCodeType Code;

            public EwsError(ResponseCodeType code, string message) : base(message)
            {
                Code = code;
            }
        }

        static EwsError Error(ResponseCodeType code, string message)
        {
            return new EwsError(code, message);
        }

        StoredFolder Folder(BaseFolderIdType id)
        {
            StoredFolder folder = null;
            if (id is DistinguishedFolderIdType)
                mailbox.Distinguished.TryGetValue(((DistinguishedFolderIdType)id).Id, out folder);
            else if (id is FolderIdType)
                folder = mailbox.Folders.Find(f => f.Id == ((FolderIdType)id).Id);
            if (folder == null)
                throw Error(ResponseCodeType.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            return folder;
        }

        ItemType Item(BaseItemIdType id)
        {
            foreach (StoredFolder folder in mailbox.Folders)
            {
                ItemType item = folder.Items.Find(i => i.ItemId.Id == ((ItemIdType)id).Id);
                if (item != null)
                    return item;
            }
            throw Error(ResponseCodeType.ErrorItemNotFound, "The specified object was not found in the store.");
        }

        void CheckName(StoredFolder parent, string name)
        {
            if (mailbox.Children(parent).Exists(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw Error(ResponseCodeType.ErrorFolderExists, "A folder with the specified name already exists.");
        }

        void Remove(StoredFolder folder)
        {
            foreach (StoredFolder child in mailbox.Children(folder))
                Remove(child);
            mailbox.Folders.Remove(folder);
        }

        BaseFolderType View(StoredFolder folder, FolderResponseShapeType shape)
        {
            string folderClass = folder.FolderClass ?? "";
            BaseFolderType view = folderClass.StartsWith("IPF.Appointment") ? new CalendarFolderType() : folderClass.StartsWith("IPF.Contact") ? new ContactsFolderType() :
                folderClass.StartsWith("IPF.Task") ? (BaseFolderType)new TasksFolderType() : new FolderType();
            view.FolderId = new FolderIdType { Id = folder.Id, ChangeKey = "AQAAABYAAAA=" };
            view.ParentFolderId = folder.ParentId == null ? null : new FolderIdType { Id = folder.ParentId };
            view.DisplayName = folder.DisplayName;
            view.FolderClass = folder.FolderClass;
            view.TotalCount = folder.Items.Count;
            view.ChildFolderCount = mailbox.Children(folder).Count;
            view.TotalCountSpecified = view.ChildFolderCountSpecified = true;
            List<ExtendedPropertyType> props = new List<ExtendedPropertyType>();
            foreach (BasePathToElementType path in shape == null || shape.AdditionalProperties == null ? new BasePathToElementType[0] : shape.AdditionalProperties)
            {
                PathToExtendedFieldType field = path as PathToExtendedFieldType;
                if (field != null && field.PropertyTag != null && ExchangeServer.Tag(field.PropertyTag) == 0x0FFA)
                    props.Add(ExchangeServer.Property(0x0FFA, MapiPropertyTypeType.Binary, Convert.ToBase64String(mailbox.Guid.ToByteArray())));
            }
            view.ExtendedProperty = props.Count > 0 ? props.ToArray() : null;
            return view;
        }
    }
}
