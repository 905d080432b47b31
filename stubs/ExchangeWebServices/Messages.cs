// Stand-in for the Exchange Web Services proxy types: the request and response messages of the operations the injector calls.
namespace injector.ExchangeWebServices
{
    public class ConnectingSIDType
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class ExchangeImpersonationType
    {
        public ConnectingSIDType ConnectingSID { get; set; }
    }

    public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }
    public enum FolderQueryTraversalType { Shallow, Deep }
    public enum ItemQueryTraversalType { Shallow, Associated }
    public enum DisposalType { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum MessageDispositionType { SaveOnly, SendOnly, SendAndSaveCopy }
    public enum IndexBasePointType { Beginning, End }

    public class FolderResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
        public BasePathToElementType[] AdditionalProperties { get; set; }
    }

    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape { get; set; }
        public BasePathToElementType[] AdditionalProperties { get; set; }
    }

    public class IndexedPageViewType
    {
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
        public int Offset { get; set; }
        public IndexBasePointType BasePoint { get; set; }
    }

    public class FindFolderType
    {
        public FolderResponseShapeType FolderShape { get; set; }
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public FolderQueryTraversalType Traversal { get; set; }
    }

    public class GetFolderType
    {
        public FolderResponseShapeType FolderShape { get; set; }
        public BaseFolderIdType[] FolderIds { get; set; }
    }

    public class CreateFolderType
    {
        public TargetFolderIdType ParentFolderId { get; set; }
        public BaseFolderType[] Folders { get; set; }
    }

    public class SetFolderFieldType
    {
        public BasePathToElementType Item { get; set; }
        public BaseFolderType Item1 { get; set; }
    }

    public class FolderChangeType
    {
        public BaseFolderIdType Item { get; set; }
        public SetFolderFieldType[] Updates { get; set; }
    }

    public class UpdateFolderType
    {
        public FolderChangeType[] FolderChanges { get; set; }
    }

    public class DeleteFolderType
    {
        public BaseFolderIdType[] FolderIds { get; set; }
        public DisposalType DeleteType { get; set; }
    }

    public class FindItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }
        public IndexedPageViewType Item { get; set; }
        public BaseFolderIdType[] ParentFolderIds { get; set; }
        public ItemQueryTraversalType Traversal { get; set; }
    }

    public class GetItemType
    {
        public ItemResponseShapeType ItemShape { get; set; }
        public BaseItemIdType[] ItemIds { get; set; }
    }

    public class NonEmptyArrayOfAllItemsType
    {
        public ItemType[] Items { get; set; }
    }

    public class CreateItemType
    {
        public TargetFolderIdType SavedItemFolderId { get; set; }
        public NonEmptyArrayOfAllItemsType Items { get; set; }
        public MessageDispositionType MessageDisposition { get; set; }
        public bool MessageDispositionSpecified { get; set; }
    }

    public class DeleteItemType
    {
        public BaseItemIdType[] ItemIds { get; set; }
        public DisposalType DeleteType { get; set; }
    }

    public class CreateAttachmentType
    {
        public ItemIdType ParentItemId { get; set; }
        public AttachmentType[] Attachments { get; set; }
    }

    public class GetAttachmentType
    {
        public RequestAttachmentIdType[] AttachmentIds { get; set; }
    }

    public class ResolveNamesType
    {
        public string UnresolvedEntry { get; set; }
        public bool ReturnFullContactData { get; set; }
    }

    public enum ResponseClassType { Success, Warning, Error }

    public enum ResponseCodeType
    {
        NoError, ErrorAccessDenied, ErrorAttachmentNotFound, ErrorDeleteDistinguishedFolder, ErrorFolderExists, ErrorFolderNotFound,
        ErrorInvalidIdMalformed, ErrorInvalidRecurrence, ErrorItemNotFound, ErrorNameResolutionNoResults, ErrorNonExistentMailbox
    }

    public class ResponseMessageType
    {
        public string MessageText { get; set; }
        public ResponseCodeType ResponseCode { get; set; }
        public ResponseClassType ResponseClass { get; set; }
    }

    public class FindFolderParentType
    {
        public BaseFolderType[] Folders { get; set; }
        public int TotalItemsInView { get; set; }
        public bool IncludesLastItemInRange { get; set; }
    }

    public class FindFolderResponseMessageType : ResponseMessageType
    {
        public FindFolderParentType RootFolder { get; set; }
    }

    public class FolderInfoResponseMessageType : ResponseMessageType
    {
        public BaseFolderType[] Folders { get; set; }
    }

    public class ArrayOfRealItemsType
    {
        public ItemType[] Items { get; set; }
    }

    public class FindItemParentType
    {
        public object Item { get; set; }
        public int IndexedPagingOffset { get; set; }
        public int TotalItemsInView { get; set; }
        public bool IncludesLastItemInRange { get; set; }
    }

    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder { get; set; }
    }

    public class ItemInfoResponseMessageType : ResponseMessageType
    {
        public ArrayOfRealItemsType Items { get; set; }
    }

    public class AttachmentInfoResponseMessageType : ResponseMessageType
    {
        public AttachmentType[] Attachments { get; set; }
    }

    public class ResolutionType
    {
        public EmailAddressType Mailbox { get; set; }
    }

    public class ArrayOfResolutionType
    {
        public ResolutionType[] Resolution { get; set; }
        public int TotalItemsInView { get; set; }
    }

    public class ResolveNamesResponseMessageType : ResponseMessageType
    {
        public ArrayOfResolutionType ResolutionSet { get; set; }
    }

    public class ArrayOfResponseMessagesType
    {
        public ResponseMessageType[] Items { get; set; }
    }

    public class BaseResponseMessageType
    {
        public ArrayOfResponseMessagesType ResponseMessages { get; set; }
    }

    public class FindFolderResponseType : BaseResponseMessageType { }
    public class GetFolderResponseType : BaseResponseMessageType { }
    public class CreateFolderResponseType : BaseResponseMessageType { }
    public class UpdateFolderResponseType : BaseResponseMessageType { }
    public class DeleteFolderResponseType : BaseResponseMessageType { }
    public class FindItemResponseType : BaseResponseMessageType { }
    public class GetItemResponseType : BaseResponseMessageType { }
    public class CreateItemResponseType : BaseResponseMessageType { }
    public class DeleteItemResponseType : BaseResponseMessageType { }
    public class CreateAttachmentResponseType : BaseResponseMessageType { }
    public class GetAttachmentResponseType : BaseResponseMessageType { }
    public class ResolveNamesResponseType : BaseResponseMessageType { }
}
