// Stand-in for a Microsoft Exchange server: in-memory mailboxes (folder trees, items, attachments) per host name, answering TCP 443, served through ExchangeServiceBinding.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;

namespace injector.ExchangeWebServices
{
    public class StoredFolder
    {
        public string Id { get; internal set; }
        public string ParentId { get; internal set; }
        public string DisplayName { get; internal set; }
        public string FolderClass { get; internal set; }
        public List<ItemType> Items { get; private set; }
        internal bool IsDistinguished;

        internal StoredFolder()
        {
            Items = new List<ItemType>();
        }
    }

    public class Mailbox
    {
        public string Sam { get; internal set; }
        public string Smtp { get; internal set; }
        public Guid Guid { get; internal set; }
        internal readonly List<StoredFolder> Folders = new List<StoredFolder>();
        internal readonly Dictionary<DistinguishedFolderIdNameType, StoredFolder> Distinguished = new Dictionary<DistinguishedFolderIdNameType, StoredFolder>();

        public StoredFolder Folder(DistinguishedFolderIdNameType id)
        {
            return Distinguished[id];
        }

        public StoredFolder Folder(string displayName)
        {
            return Folders.Find(f => f.DisplayName == displayName);
        }

        public List<StoredFolder> Children(StoredFolder parent)
        {
            return Folders.FindAll(f => f.ParentId == parent.Id);
        }

        internal StoredFolder Add(string parentId, string name, string folderClass)
        {
            StoredFolder folder = new StoredFolder { Id = ExchangeServer.NewId(), ParentId = parentId, DisplayName = name, FolderClass = folderClass };
            Folders.Add(folder);
            return folder;
        }
    }

    public class ExchangeServer
    {
        static readonly Dictionary<string, ExchangeServer> servers = new Dictionary<string, ExchangeServer>(StringComparer.OrdinalIgnoreCase);
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public string Host { get; private set; }
        public ServerVersionInfo Version { get; private set; }
        public List<Mailbox> Mailboxes { get; private set; }
        public Dictionary<string, bool> Databases { get; private set; }
        public List<string> Impersonators { get; private set; }

        /// <summary>Starts a fresh server for the host (replacing an earlier one) and opens port 443 on the host's addresses.</summary>
        public static ExchangeServer Start(string host, int major = 15, int minor = 1, int majorBuild = 225, int minorBuild = 42)
        {
            ExchangeServer server = new ExchangeServer
            {
                Host = host,
                Version = new ServerVersionInfo { MajorVersion = major, MinorVersion = minor, MajorBuildNumber = majorBuild, MinorBuildNumber = minorBuild },
                Mailboxes = new List<Mailbox>(),
                Databases = new Dictionary<string, bool> { { "Mailbox Database 01", true } },
                Impersonators = new List<string>()
            };
            lock (servers)
            {
                servers[host] = server;
            }
            DirectoryStore.Listen(host, 443);
            return server;
        }

        public static ExchangeServer Find(string host)
        {
            lock (servers)
            {
                ExchangeServer server;
                return servers.TryGetValue(host, out server) ? server : null;
            }
        }

        /// <summary>Creates the Active Directory account and its mailbox with the default folders.</summary>
        public Mailbox AddMailbox(string sam, string password, string smtp)
        {
            Mailbox mailbox = new Mailbox { Sam = sam, Smtp = smtp, Guid = Guid.NewGuid() };
            DirectoryStore.AddUser(sam, password, smtp, mailbox.Guid);
            StoredFolder root = mailbox.Add(null, "", null);
            StoredFolder top = mailbox.Add(root.Id, "Top of Information Store", null);
            mailbox.Distinguished[DistinguishedFolderIdNameType.root] = root;
            mailbox.Distinguished[DistinguishedFolderIdNameType.msgfolderroot] = top;
            string[,] folders =
            {
                { "inbox", "Inbox", "IPF.Note" }, { "drafts", "Drafts", "IPF.Note" }, { "sentitems", "Sent Items", "IPF.Note" },
                { "deleteditems", "Deleted Items", "IPF.Note" }, { "outbox", "Outbox", "IPF.Note" }, { "calendar", "Calendar", "IPF.Appointment" },
                { "contacts", "Contacts", "IPF.Contact" }, { "tasks", "Tasks", "IPF.Task" }, { "notes", "Notes", "IPF.StickyNote" },
                { "journal", "Journal", "IPF.Journal" }
            };
            for (int i = 0; i < folders.GetLength(0); i++)
                mailbox.Distinguished[(DistinguishedFolderIdNameType)Enum.Parse(typeof(DistinguishedFolderIdNameType), folders[i, 0])] = mailbox.Add(top.Id, folders[i, 1], folders[i, 2]);
            mailbox.Add(top.Id, "Conversation Action Settings", "IPF.Configuration");
            foreach (StoredFolder folder in mailbox.Distinguished.Values)
                folder.IsDistinguished = true;
            lock (this)
            {
                Mailboxes.Add(mailbox);
            }
            return mailbox;
        }

        /// <summary>Stores an item in a folder as mail delivery or another client would.</summary>
        public ItemType Deliver(StoredFolder folder, ItemType item)
        {
            lock (this)
            {
                ItemType saved = Save(item, folder);
                folder.Items.Add(saved);
                return saved;
            }
        }

        internal static string NewId()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }

        internal static T Clone<T>(T source)
        {
            if (source == null || source is string || source.GetType().IsValueType)
                return source;
            Array array = source as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Clone(array.GetValue(i)), i);
                return (T)(object)copy;
            }
            object result = memberwiseClone.Invoke(source, null);
            foreach (PropertyInfo property in source.GetType().GetProperties())
            {
                if (property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(result, Clone(property.GetValue(source, null)), null);
            }
            return (T)result;
        }

        internal static int Tag(string tag)
        {
            return tag.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(tag.Substring(2), 16) : int.Parse(tag);
        }

        internal static bool Same(PathToExtendedFieldType a, PathToExtendedFieldType b)
        {
            if (a.PropertyTag != null || b.PropertyTag != null)
                return a.PropertyTag != null && b.PropertyTag != null && Tag(a.PropertyTag) == Tag(b.PropertyTag);
            if (!string.Equals(a.PropertySetId, b.PropertySetId, StringComparison.OrdinalIgnoreCase))
                return false;
            return a.PropertyName != null ? a.PropertyName == b.PropertyName : b.PropertyName == null && a.PropertyId == b.PropertyId;
        }

        // What the store does on CreateItem: ids, item class, computed display and time properties, attachments.
        internal ItemType Save(ItemType source, StoredFolder folder)
        {
            ItemType item = Clone(source);
            item.ItemId = new ItemIdType { Id = NewId(), ChangeKey = "CQAAABYAAAA=" };
            item.ParentFolderId = folder == null ? null : new FolderIdType { Id = folder.Id };
            item.ItemClass = item.ItemClass ?? (item is CalendarItemType ? "IPM.Appointment" : item is ContactItemType ? "IPM.Contact" : item is TaskType ? "IPM.Task" :
                item is DistributionListType ? "IPM.DistList" : item is PostItemType ? "IPM.Post" : "IPM.Note");

            List<ExtendedPropertyType> props = new List<ExtendedPropertyType>();
            foreach (ExtendedPropertyType prop in item.ExtendedProperty ?? new ExtendedPropertyType[0])
            {
                if (prop == null)
                    continue;
                if (prop.ExtendedFieldURI.PropertyTag != null)
                    prop.ExtendedFieldURI.PropertyTag = "0x" + Tag(prop.ExtendedFieldURI.PropertyTag).ToString("x");
                props.RemoveAll(p => Same(p.ExtendedFieldURI, prop.ExtendedFieldURI));
                props.Add(prop);
            }
            item.ExtendedProperty = props.ToArray();

            DateTime now = DateTime.UtcNow;
            item.DateTimeCreated = TimeProperty(props, 0x3007) ?? now;
            item.DateTimeReceived = TimeProperty(props, 0x0E06) ?? now;
            item.DateTimeCreatedSpecified = item.DateTimeReceivedSpecified = true;
            DateTime? sent = TimeProperty(props, 0x0039);
            item.DateTimeSent = sent ?? default(DateTime);
            item.DateTimeSentSpecified = sent.HasValue;

            List<AttachmentType> attachments = new List<AttachmentType>();
            foreach (AttachmentType attachment in item.Attachments ?? new AttachmentType[0])
                attachments.Add(SaveAttachment(attachment, item.ItemId.Id, attachments.Count));
            item.Attachments = attachments.Count > 0 ? attachments.ToArray() : null;
            item.HasAttachments = attachments.Count > 0;
            item.HasAttachmentsSpecified = true;

            MessageType message = item as MessageType;
            if (message != null)
            {
                message.DisplayTo = Names(message.ToRecipients);
                message.DisplayCc = Names(message.CcRecipients);
            }
            CalendarItemType appointment = item as CalendarItemType;
            if (appointment != null)
            {
                appointment.DisplayTo = Names(Array.ConvertAll(appointment.RequiredAttendees ?? new AttendeeType[0], a => a.Mailbox));
                appointment.DisplayCc = Names(Array.ConvertAll(appointment.OptionalAttendees ?? new AttendeeType[0], a => a.Mailbox));
                appointment.CalendarItemType1 = appointment.Recurrence != null ? CalendarItemTypeType.RecurringMaster : CalendarItemTypeType.Single;
                appointment.CalendarItemType1Specified = true;
            }
            ContactItemType contact = item as ContactItemType;
            if (contact != null)
            {
                ExtendedPropertyType title = props.Find(p => p.ExtendedFieldURI.PropertyTag != null && Tag(p.ExtendedFieldURI.PropertyTag) == 0x3A45);
                contact.CompleteName = new CompleteNameType
                {
                    Title = title == null ? null : title.Item as string, FirstName = contact.GivenName, MiddleName = contact.MiddleName,
                    LastName = contact.Surname, Suffix = contact.Generation, Nickname = contact.Nickname, Initials = contact.Initials,
                    FullName = string.Join(" ", Array.FindAll(new[] { contact.GivenName, contact.MiddleName, contact.Surname }, s => !string.IsNullOrEmpty(s)))
                };
            }
            TaskType task = item as TaskType;
            if (task != null && !task.StatusSpecified)
            {
                task.Status = TaskStatusType.NotStarted;
                task.StatusSpecified = true;
            }
            return item;
        }

        internal AttachmentType SaveAttachment(AttachmentType source, string itemId, int index)
        {
            AttachmentType attachment = Clone(source);
            attachment.AttachmentId = new AttachmentIdType { Id = itemId + ":" + index, RootItemId = itemId };
            ItemAttachmentType itemAttachment = attachment as ItemAttachmentType;
            if (itemAttachment != null)
                itemAttachment.Item = Save(itemAttachment.Item, null);
            FileAttachmentType file = attachment as FileAttachmentType;
            attachment.Size = file != null && file.Content != null ? file.Content.Length : 0;
            return attachment;
        }

        // What GetItem/FindItem return: the stored item with the asked extended properties and attachment references.
        internal ItemType View(ItemType stored, BasePathToElementType[] asked, bool withBody)
        {
            ItemType item = Clone(stored);
            List<ExtendedPropertyType> all = new List<ExtendedPropertyType>(stored.ExtendedProperty);
            all.Add(Property(0x0E1B, MapiPropertyTypeType.Boolean, stored.HasAttachments ? "true" : "false"));
            all.Add(Property(0x001A, MapiPropertyTypeType.String, stored.ItemClass));
            if (stored.Subject != null)
                all.Add(Property(0x0037, MapiPropertyTypeType.String, stored.Subject));
            List<ExtendedPropertyType> result = new List<ExtendedPropertyType>();
            foreach (BasePathToElementType path in asked ?? new BasePathToElementType[0])
            {
                ExtendedPropertyType found = path is PathToExtendedFieldType ? all.Find(p => Same(p.ExtendedFieldURI, (PathToExtendedFieldType)path)) : null;
                if (found != null && !result.Contains(found))
                    result.Add(Clone(found));
            }
            item.ExtendedProperty = result.Count > 0 ? result.ToArray() : null;
            if (!withBody)
                item.Body = null;
            if (item.Attachments != null)
            {
                item.Attachments = Array.ConvertAll(item.Attachments, a => a is FileAttachmentType ? (AttachmentType)new FileAttachmentType() : new ItemAttachmentType());
                for (int i = 0; i < item.Attachments.Length; i++)
                {
                    AttachmentType a = stored.Attachments[i];
                    item.Attachments[i].AttachmentId = Clone(a.AttachmentId);
                    item.Attachments[i].Name = a.Name;
                    item.Attachments[i].ContentId = a.ContentId;
                    item.Attachments[i].Size = a.Size;
                    item.Attachments[i].IsInline = a.IsInline;
                    item.Attachments[i].IsInlineSpecified = a.IsInlineSpecified;
                }
            }
            return item;
        }

        internal static ExtendedPropertyType Property(int tag, MapiPropertyTypeType type, object value)
        {
            return new ExtendedPropertyType { ExtendedFieldURI = new PathToExtendedFieldType { PropertyTag = "0x" + tag.ToString("x"), PropertyType = type }, Item = value };
        }

        static DateTime? TimeProperty(List<ExtendedPropertyType> props, int tag)
        {
            ExtendedPropertyType prop = props.Find(p => p.ExtendedFieldURI.PropertyTag != null && Tag(p.ExtendedFieldURI.PropertyTag) == tag);
            if (prop == null)
                return null;
            return DateTime.Parse((string)prop.Item, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        static string Names(EmailAddressType[] addresses)
        {
            if (addresses == null || addresses.Length == 0)
                return null;
            return string.Join("; ", Array.ConvertAll(addresses, a => a == null ? "" : a.Name ?? a.EmailAddress));
        }
    }
}
