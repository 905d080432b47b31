namespace injector.eswrapper
{
    static class DefaultExtendedPropertySet
    {
        public const string Log = "0006200A-0000-0000-C000-000000000046";
        public const string Common = "00062008-0000-0000-C000-000000000046";
        public const string Note = "0006200E-0000-0000-C000-000000000046";
        public const string Appointment = "00062002-0000-0000-C000-000000000046";
        public const string Meeting = "6ED8DA90-450B-101B-98DA-00AA003F1305";
        public const string Address = "00062004-0000-0000-C000-000000000046";
        public const string Task = "00062003-0000-0000-C000-000000000046";
        public const string Sharing = "00062040-0000-0000-C000-000000000046";
        public const string InternetHeaders = "00020386-0000-0000-C000-000000000046";
        public const string PublicStrings = "";
        public const string UnifiedMessaging = "";

        public static string GetDefaultExtendedPropertySetByName(string name)
        {
            switch (name)
            {
                case "Log": return DefaultExtendedPropertySet.Log;
                case "Common": return DefaultExtendedPropertySet.Common;
                case "Note": return DefaultExtendedPropertySet.Note;
                case "Appointment": return DefaultExtendedPropertySet.Appointment;
                case "Meeting": return DefaultExtendedPropertySet.Meeting;
                case "Address": return DefaultExtendedPropertySet.Address;
                case "Task": return DefaultExtendedPropertySet.Task;
                case "Sharing": return DefaultExtendedPropertySet.Sharing;
                case "InternetHeaders": return DefaultExtendedPropertySet.InternetHeaders;
                case "PublicStrings": return DefaultExtendedPropertySet.PublicStrings;
                case "UnifiedMessaging": return DefaultExtendedPropertySet.UnifiedMessaging;
                default: return DefaultExtendedPropertySet.Common;
            }
        }
    }
}
