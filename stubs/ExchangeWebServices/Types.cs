// Stand-in for the Exchange Web Services proxy types (wsdl.exe output of the EWS schema): the data classes the injector uses.
using System;

namespace injector.ExchangeWebServices
{
    public class ServerVersionInfo
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int MajorBuildNumber { get; set; }
        public int MinorBuildNumber { get; set; }
    }

    public abstract class BaseFolderIdType { }

    public class FolderIdType : BaseFolderIdType
    {
        public string Id { get; set; }
        public string ChangeKey { get; set; }
    }

    public enum DistinguishedFolderIdNameType { calendar, contacts, deleteditems, drafts, inbox, journal, notes, outbox, sentitems, tasks, msgfolderroot, publicfoldersroot, root }

    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public DistinguishedFolderIdNameType Id { get; set; }
        public EmailAddressType Mailbox { get; set; }
    }

    public class TargetFolderIdType
    {
        public BaseFolderIdType Item { get; set; }
    }

    public abstract class BaseItemIdType { }

    public class ItemIdType : BaseItemIdType
    {
        public string Id { get; set; }
        public string ChangeKey { get; set; }
    }

    public class RequestAttachmentIdType
    {
        public string Id { get; set; }
    }

    public class AttachmentIdType : RequestAttachmentIdType
    {
        public string RootItemId { get; set; }
    }

    public class BaseFolderType
    {
        public FolderIdType FolderId { get; set; }
        public FolderIdType ParentFolderId { get; set; }
        public string FolderClass { get; set; }
        public string DisplayName { get; set; }
        public int TotalCount { get; set; }
        public bool TotalCountSpecified { get; set; }
        public int ChildFolderCount { get; set; }
        public bool ChildFolderCountSpecified { get; set; }
        public ExtendedPropertyType[] ExtendedProperty { get; set; }
    }

    public class FolderType : BaseFolderType
    {
        public int UnreadCount { get; set; }
        public bool UnreadCountSpecified { get; set; }
    }

    public class CalendarFolderType : BaseFolderType { }
    public class ContactsFolderType : BaseFolderType { }
    public class TasksFolderType : BaseFolderType { }

    public enum BodyTypeType { HTML, Text }

    public class BodyType
    {
        public BodyTypeType BodyType1 { get; set; }
        public string Value { get; set; }
    }

    public enum ImportanceChoicesType { Low, Normal, High }
    public enum SensitivityChoicesType { Normal, Personal, Private, Confidential }
    public enum MailboxTypeType { Unknown, OneOff, Mailbox, PublicDL, PrivateDL, Contact, PublicFolder }

    public class EmailAddressType
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string RoutingType { get; set; }
        public MailboxTypeType MailboxType { get; set; }
        public bool MailboxTypeSpecified { get; set; }
    }

    public class SingleRecipientType
    {
        public EmailAddressType Item { get; set; }
    }

    public enum MapiPropertyTypeType
    {
        ApplicationTime, ApplicationTimeArray, Binary, BinaryArray, Boolean, CLSID, CLSIDArray, Currency, CurrencyArray,
        Double, DoubleArray, Error, Float, FloatArray, Integer, IntegerArray, Long, LongArray, Null, Object, ObjectArray,
        Short, ShortArray, SystemTime, SystemTimeArray, String, StringArray
    }

    public enum DistinguishedPropertySetType { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task, Sharing }

    public abstract class BasePathToElementType { }

    public enum UnindexedFieldURIType { folderDisplayName }

    public class PathToUnindexedFieldType : BasePathToElementType
    {
        public UnindexedFieldURIType FieldURI { get; set; }
    }

    public class PathToExtendedFieldType : BasePathToElementType
    {
        public DistinguishedPropertySetType DistinguishedPropertySetId { get; set; }
        public bool DistinguishedPropertySetIdSpecified { get; set; }
        public string PropertySetId { get; set; }
        public string PropertyTag { get; set; }
        public string PropertyName { get; set; }
        public int PropertyId { get; set; }
        public bool PropertyIdSpecified { get; set; }
        public MapiPropertyTypeType PropertyType { get; set; }
    }

    public class NonEmptyArrayOfPropertyValuesType
    {
        public string[] Items { get; set; }
    }

    public class ExtendedPropertyType
    {
        public PathToExtendedFieldType ExtendedFieldURI { get; set; }
        public object Item { get; set; }
    }

    public class AttachmentType
    {
        public AttachmentIdType AttachmentId { get; set; }
        public string Name { get; set; }
        public string ContentId { get; set; }
        public int Size { get; set; }
        public bool IsInline { get; set; }
        public bool IsInlineSpecified { get; set; }
    }

    public class FileAttachmentType : AttachmentType
    {
        public bool IsContactPhoto { get; set; }
        public bool IsContactPhotoSpecified { get; set; }
        public byte[] Content { get; set; }
    }

    public class ItemAttachmentType : AttachmentType
    {
        public ItemType Item { get; set; }
    }

    public class ItemType
    {
        public ItemIdType ItemId { get; set; }
        public FolderIdType ParentFolderId { get; set; }
        public string ItemClass { get; set; }
        public string Subject { get; set; }
        public SensitivityChoicesType Sensitivity { get; set; }
        public bool SensitivitySpecified { get; set; }
        public BodyType Body { get; set; }
        public AttachmentType[] Attachments { get; set; }
        public DateTime DateTimeReceived { get; set; }
        public bool DateTimeReceivedSpecified { get; set; }
        public string[] Categories { get; set; }
        public ImportanceChoicesType Importance { get; set; }
        public bool ImportanceSpecified { get; set; }
        public DateTime DateTimeSent { get; set; }
        public bool DateTimeSentSpecified { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public bool DateTimeCreatedSpecified { get; set; }
        public DateTime ReminderDueBy { get; set; }
        public bool ReminderDueBySpecified { get; set; }
        public bool ReminderIsSet { get; set; }
        public bool ReminderIsSetSpecified { get; set; }
        public string ReminderMinutesBeforeStart { get; set; }
        public string DisplayCc { get; set; }
        public string DisplayTo { get; set; }
        public bool HasAttachments { get; set; }
        public bool HasAttachmentsSpecified { get; set; }
        public ExtendedPropertyType[] ExtendedProperty { get; set; }
        public string Culture { get; set; }
        public bool IsDraft { get; set; }
        public bool IsDraftSpecified { get; set; }
    }

    public class MessageType : ItemType
    {
        public SingleRecipientType Sender { get; set; }
        public EmailAddressType[] ToRecipients { get; set; }
        public EmailAddressType[] CcRecipients { get; set; }
        public EmailAddressType[] BccRecipients { get; set; }
        public string ConversationTopic { get; set; }
        public SingleRecipientType From { get; set; }
        public bool IsRead { get; set; }
        public bool IsReadSpecified { get; set; }
        public EmailAddressType[] ReplyTo { get; set; }
    }

    public class PostItemType : ItemType
    {
        public SingleRecipientType From { get; set; }
        public SingleRecipientType Sender { get; set; }
        public bool IsRead { get; set; }
        public bool IsReadSpecified { get; set; }
    }

    public enum LegacyFreeBusyType { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    public enum CalendarItemTypeType { Single, Occurrence, Exception, RecurringMaster }
    public enum ResponseTypeType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }

    public class AttendeeType
    {
        public EmailAddressType Mailbox { get; set; }
    }

    public class TimeChangeType
    {
        public string Offset { get; set; }
        public object Item { get; set; }
        public DateTime Time { get; set; }
    }

    public class TimeZoneType
    {
        public string BaseOffset { get; set; }
        public TimeChangeType Standard { get; set; }
        public TimeChangeType Daylight { get; set; }
        public string TimeZoneName { get; set; }
    }

    public class TimeZoneDefinitionType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType : ItemType
    {
        public DateTime Start { get; set; }
        public bool StartSpecified { get; set; }
        public DateTime End { get; set; }
        public bool EndSpecified { get; set; }
        public bool IsAllDayEvent { get; set; }
        public bool IsAllDayEventSpecified { get; set; }
        public LegacyFreeBusyType LegacyFreeBusyStatus { get; set; }
        public bool LegacyFreeBusyStatusSpecified { get; set; }
        public string Location { get; set; }
        public CalendarItemTypeType CalendarItemType1 { get; set; }
        public bool CalendarItemType1Specified { get; set; }
        public ResponseTypeType MyResponseType { get; set; }
        public bool MyResponseTypeSpecified { get; set; }
        public SingleRecipientType Organizer { get; set; }
        public AttendeeType[] RequiredAttendees { get; set; }
        public AttendeeType[] OptionalAttendees { get; set; }
        public AttendeeType[] Resources { get; set; }
        public int ConferenceType { get; set; }
        public bool ConferenceTypeSpecified { get; set; }
        public bool IsOnlineMeeting { get; set; }
        public bool IsOnlineMeetingSpecified { get; set; }
        public string NetShowUrl { get; set; }
        public RecurrenceType Recurrence { get; set; }
        public TimeZoneType MeetingTimeZone { get; set; }
        public TimeZoneDefinitionType StartTimeZone { get; set; }
        public TimeZoneDefinitionType EndTimeZone { get; set; }
    }

    public enum TaskStatusType { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public class TaskType : ItemType
    {
        public int ActualWork { get; set; }
        public bool ActualWorkSpecified { get; set; }
        public string BillingInformation { get; set; }
        public int ChangeCount { get; set; }
        public bool ChangeCountSpecified { get; set; }
        public string[] Companies { get; set; }
        public DateTime CompleteDate { get; set; }
        public bool CompleteDateSpecified { get; set; }
        public string[] Contacts { get; set; }
        public DateTime DueDate { get; set; }
        public bool DueDateSpecified { get; set; }
        public bool IsTeamTask { get; set; }
        public bool IsTeamTaskSpecified { get; set; }
        public string Mileage { get; set; }
        public double PercentComplete { get; set; }
        public bool PercentCompleteSpecified { get; set; }
        public TaskRecurrenceType Recurrence { get; set; }
        public DateTime StartDate { get; set; }
        public bool StartDateSpecified { get; set; }
        public TaskStatusType Status { get; set; }
        public bool StatusSpecified { get; set; }
        public string StatusDescription { get; set; }
        public int TotalWork { get; set; }
        public bool TotalWorkSpecified { get; set; }
    }

    public class CompleteNameType
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string Initials { get; set; }
        public string FullName { get; set; }
        public string Nickname { get; set; }
        public string YomiFirstName { get; set; }
        public string YomiLastName { get; set; }
    }

    public enum EmailAddressKeyType { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKeyType { ImAddress1, ImAddress2, ImAddress3 }
    public enum PhysicalAddressKeyType { Home, Business, Other }
    public enum PhysicalAddressIndexType { None, Home, Business, Other }

    public enum PhoneNumberKeyType
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    public enum FileAsMappingType
    {
        None, LastCommaFirst, FirstSpaceLast, Company, LastCommaFirstCompany, CompanyLastFirst, LastFirst, LastFirstCompany,
        CompanyLastCommaFirst, LastFirstSuffix, LastSpaceFirstCompany, CompanyLastSpaceFirst, LastSpaceFirst, DisplayName,
        FirstName, LastFirstMiddleSuffix, LastName, Empty
    }

    public class EmailAddressDictionaryEntryType
    {
        public EmailAddressKeyType Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ImAddressDictionaryEntryType
    {
        public ImAddressKeyType Key { get; set; }
        public string Value { get; set; }
    }

    public class PhoneNumberDictionaryEntryType
    {
        public PhoneNumberKeyType Key { get; set; }
        public string Value { get; set; }
    }

    public class PhysicalAddressDictionaryEntryType
    {
        public PhysicalAddressKeyType Key { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public class ContactItemType : ItemType
    {
        public string FileAs { get; set; }
        public FileAsMappingType FileAsMapping { get; set; }
        public bool FileAsMappingSpecified { get; set; }
        public string GivenName { get; set; }
        public string Initials { get; set; }
        public string MiddleName { get; set; }
        public string Nickname { get; set; }
        public CompleteNameType CompleteName { get; set; }
        public string CompanyName { get; set; }
        public EmailAddressDictionaryEntryType[] EmailAddresses { get; set; }
        public PhysicalAddressDictionaryEntryType[] PhysicalAddresses { get; set; }
        public PhoneNumberDictionaryEntryType[] PhoneNumbers { get; set; }
        public string AssistantName { get; set; }
        public DateTime Birthday { get; set; }
        public bool BirthdaySpecified { get; set; }
        public string BusinessHomePage { get; set; }
        public string[] Children { get; set; }
        public string[] Companies { get; set; }
        public string Department { get; set; }
        public string Generation { get; set; }
        public ImAddressDictionaryEntryType[] ImAddresses { get; set; }
        public string JobTitle { get; set; }
        public string Manager { get; set; }
        public string OfficeLocation { get; set; }
        public PhysicalAddressIndexType PostalAddressIndex { get; set; }
        public bool PostalAddressIndexSpecified { get; set; }
        public string Profession { get; set; }
        public string SpouseName { get; set; }
        public string Surname { get; set; }
        public DateTime WeddingAnniversary { get; set; }
        public bool WeddingAnniversarySpecified { get; set; }
    }

    public enum MemberStatusType { Unrecognized, Normal, Demoted }

    public class MemberType
    {
        public EmailAddressType Mailbox { get; set; }
        public MemberStatusType Status { get; set; }
        public bool StatusSpecified { get; set; }
        public string Key { get; set; }
    }

    public class DistributionListType : ItemType
    {
        public string DisplayName { get; set; }
        public MemberType[] Members { get; set; }
    }

    public enum DayOfWeekType { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }
    public enum DayOfWeekIndexType { First, Second, Third, Fourth, Last }
    public enum MonthNamesType { January, February, March, April, May, June, July, August, September, October, November, December }

    public abstract class RecurrencePatternBaseType { }

    public abstract class IntervalRecurrencePatternBaseType : RecurrencePatternBaseType
    {
        public int Interval { get; set; }
    }

    public class RelativeYearlyRecurrencePatternType : RecurrencePatternBaseType
    {
        public string DaysOfWeek { get; set; }
        public DayOfWeekIndexType DayOfWeekIndex { get; set; }
        public MonthNamesType Month { get; set; }
    }

    public class AbsoluteYearlyRecurrencePatternType : RecurrencePatternBaseType
    {
        public int DayOfMonth { get; set; }
        public MonthNamesType Month { get; set; }
    }

    public class RelativeMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType
    {
        public DayOfWeekType DaysOfWeek { get; set; }
        public DayOfWeekIndexType DayOfWeekIndex { get; set; }
    }

    public class AbsoluteMonthlyRecurrencePatternType : IntervalRecurrencePatternBaseType
    {
        public int DayOfMonth { get; set; }
    }

    public class WeeklyRecurrencePatternType : IntervalRecurrencePatternBaseType
    {
        public string DaysOfWeek { get; set; }
    }

    public class DailyRecurrencePatternType : IntervalRecurrencePatternBaseType { }
    public abstract class RegeneratingPatternBaseType : IntervalRecurrencePatternBaseType { }
    public class DailyRegeneratingPatternType : RegeneratingPatternBaseType { }
    public class WeeklyRegeneratingPatternType : RegeneratingPatternBaseType { }
    public class MonthlyRegeneratingPatternType : RegeneratingPatternBaseType { }
    public class YearlyRegeneratingPatternType : RegeneratingPatternBaseType { }

    public abstract class RecurrenceRangeBaseType
    {
        public DateTime StartDate { get; set; }
    }

    public class NoEndRecurrenceRangeType : RecurrenceRangeBaseType { }

    public class EndDateRecurrenceRangeType : RecurrenceRangeBaseType
    {
        public DateTime EndDate { get; set; }
    }

    public class NumberedRecurrenceRangeType : RecurrenceRangeBaseType
    {
        public int NumberOfOccurrences { get; set; }
    }

    public class RecurrenceType
    {
        public RecurrencePatternBaseType Item { get; set; }
        public RecurrenceRangeBaseType Item1 { get; set; }
    }

    public class TaskRecurrenceType
    {
        public RecurrencePatternBaseType Item { get; set; }
        public RecurrenceRangeBaseType Item1 { get; set; }
    }
}
