using System.Collections.Generic;
using injector.ExchangeWebServices;

namespace injector.eswrapper
{
    /// <summary>Names of the common MAPI properties ([MS-OXPROPS]) shown in the item property table.</summary>
    public class KnownExtendedProperties
    {
        private static KnownExtendedProperties instance;

        private readonly Dictionary<string, KnownExtendedPropertyInfo> table = new Dictionary<string, KnownExtendedPropertyInfo>();

        internal List<ExtendedPropertyDefinition> Definitions { get; private set; }

        public static KnownExtendedProperties Instance()
        {
            return instance ?? (instance = new KnownExtendedProperties());
        }

        private KnownExtendedProperties()
        {
            Definitions = new List<ExtendedPropertyDefinition>();

            Add(null, 0x0010, MapiPropertyTypeType.SystemTime, "PidTagDeliverTime", "PR_DELIVER_TIME", "Message Time Properties", "[MS-OXOMSG]");
            Add(null, 0x0017, MapiPropertyTypeType.Integer, "PidTagImportance", "PR_IMPORTANCE", "General Message Properties", "[MS-OXCMSG]");
            Add(null, 0x001A, MapiPropertyTypeType.String, "PidTagMessageClass", "PR_MESSAGE_CLASS", "Common", "[MS-OXCMSG]");
            Add(null, 0x0032, MapiPropertyTypeType.SystemTime, "PidTagReportTime", "PR_REPORT_TIME", "Email", "[MS-OXOMSG]");
            Add(null, 0x0036, MapiPropertyTypeType.Integer, "PidTagSensitivity", "PR_SENSITIVITY", "General Message Properties", "[MS-OXCMSG]");
            Add(null, 0x0037, MapiPropertyTypeType.String, "PidTagSubject", "PR_SUBJECT", "General Message Properties", "[MS-OXCMSG]");
            Add(null, 0x0039, MapiPropertyTypeType.SystemTime, "PidTagClientSubmitTime", "PR_CLIENT_SUBMIT_TIME", "Message Time Properties", "[MS-OXOMSG]");
            Add(null, 0x0042, MapiPropertyTypeType.String, "PidTagSentRepresentingName", "PR_SENT_REPRESENTING_NAME", "Address Properties", "[MS-OXOMSG]");
            Add(null, 0x0048, MapiPropertyTypeType.SystemTime, "PidTagProviderSubmitTime", "PR_PROVIDER_SUBMIT_TIME", "Message Time Properties", "[MS-OXOMSG]");
            Add(null, 0x004E, MapiPropertyTypeType.SystemTime, "PidTagOriginalSubmitTime", "PR_ORIGINAL_SUBMIT_TIME", "Email", "[MS-OXOMSG]");
            Add(null, 0x0055, MapiPropertyTypeType.SystemTime, "PidTagOriginalDeliveryTime", "PR_ORIGINAL_DELIVERY_TIME", "Email", "[MS-OXOMSG]");
            Add(null, 0x0C1A, MapiPropertyTypeType.String, "PidTagSenderName", "PR_SENDER_NAME", "Address Properties", "[MS-OXOMSG]");
            Add(null, 0x0C1F, MapiPropertyTypeType.String, "PidTagSenderEmailAddress", "PR_SENDER_EMAIL_ADDRESS", "Address Properties", "[MS-OXOMSG]");
            Add(null, 0x0E06, MapiPropertyTypeType.SystemTime, "PidTagMessageDeliveryTime", "PR_MESSAGE_DELIVERY_TIME", "Message Time Properties", "[MS-OXOMSG]");
            Add(null, 0x0E07, MapiPropertyTypeType.Integer, "PidTagMessageFlags", "PR_MESSAGE_FLAGS", "General Message Properties", "[MS-OXCMSG]");
            Add(null, 0x0E1B, MapiPropertyTypeType.Boolean, "PidTagHasAttachments", "PR_HASATTACH", "Message Attachment Properties", "[MS-OXCMSG]");
            Add(null, 0x0E1F, MapiPropertyTypeType.Boolean, "PidTagRtfInSync", "PR_RTF_IN_SYNC", "Email", "[MS-OXCMSG]");
            Add(null, 0x1009, MapiPropertyTypeType.Binary, "PidTagRtfCompressed", "PR_RTF_COMPRESSED", "Email", "[MS-OXCMSG]");
            Add(null, 0x1080, MapiPropertyTypeType.Integer, "PidTagIconIndex", "PR_ICON_INDEX", "General Message Properties", "[MS-OXOMSG]");
            Add(null, 0x3007, MapiPropertyTypeType.SystemTime, "PidTagCreationTime", "PR_CREATION_TIME", "Message Time Properties", "[MS-OXCMSG]");
            Add(null, 0x3A45, MapiPropertyTypeType.String, "PidTagDisplayNamePrefix", "PR_DISPLAY_NAME_PREFIX", "Address Properties", "[MS-OXOCNTC]");

            Add(DefaultExtendedPropertySet.Appointment, 0x8205, MapiPropertyTypeType.Integer, "PidLidBusyStatus", "dispidBusyStatus", "Calendar", "[MS-OXOCAL]");
            Add(DefaultExtendedPropertySet.Appointment, 0x8208, MapiPropertyTypeType.String, "PidLidLocation", "dispidLocation", "Calendar", "[MS-OXOCAL]");
            Add(DefaultExtendedPropertySet.Appointment, 0x820D, MapiPropertyTypeType.SystemTime, "PidLidAppointmentStartWhole", "dispidApptStartWhole", "Calendar", "[MS-OXOCAL]");
            Add(DefaultExtendedPropertySet.Appointment, 0x820E, MapiPropertyTypeType.SystemTime, "PidLidAppointmentEndWhole", "dispidApptEndWhole", "Calendar", "[MS-OXOCAL]");
            Add(DefaultExtendedPropertySet.Appointment, 0x8218, MapiPropertyTypeType.Integer, "PidLidResponseStatus", "dispidResponseStatus", "Meetings", "[MS-OXOCAL]");
            Add(DefaultExtendedPropertySet.Common, 0x8539, MapiPropertyTypeType.StringArray, "PidLidCompanies", "dispidCompanies", "General Message Properties", "[MS-OXCMSG]");
            Add(DefaultExtendedPropertySet.Log, 0x8700, MapiPropertyTypeType.String, "PidLidLogType", "dispidLogType", "Journal", "[MS-OXOJRNL]");
            Add(DefaultExtendedPropertySet.Log, 0x8706, MapiPropertyTypeType.SystemTime, "PidLidLogStart", "dispidLogStart", "Journal", "[MS-OXOJRNL]");
            Add(DefaultExtendedPropertySet.Log, 0x8707, MapiPropertyTypeType.Integer, "PidLidLogDuration", "dispidLogDuration", "Journal", "[MS-OXOJRNL]");
            Add(DefaultExtendedPropertySet.Log, 0x8708, MapiPropertyTypeType.SystemTime, "PidLidLogEnd", "dispidLogEnd", "Journal", "[MS-OXOJRNL]");
            Add(DefaultExtendedPropertySet.Log, 0x8712, MapiPropertyTypeType.String, "PidLidLogTypeDesc", "dispidLogTypeDesc", "Journal", "[MS-OXOJRNL]");
            Add(DefaultExtendedPropertySet.Note, 0x8B00, MapiPropertyTypeType.Integer, "PidLidNoteColor", "dispidNoteColor", "Sticky Notes", "[MS-OXONOTE]");
        }

        private void Add(string propertySetId, int id, MapiPropertyTypeType type, string canonicalName, string alternateNames, string area, string references)
        {
            Definitions.Add(new ExtendedPropertyDefinition(propertySetId, id, type));
            table[Key(propertySetId, id)] = new KnownExtendedPropertyInfo(canonicalName, alternateNames, area, references);
        }

        private static string Key(string propertySetId, int id)
        {
            return (propertySetId ?? "").ToUpperInvariant() + ":" + id;
        }

        public KnownExtendedPropertyInfo? GetKnownExtendedPropertyInfo(ExtendedPropertyDefinition definition)
        {
            KnownExtendedPropertyInfo info;
            if (table.TryGetValue(Key(definition.PropertySetId, definition.Id), out info))
                return info;
            return null;
        }
    }
}
