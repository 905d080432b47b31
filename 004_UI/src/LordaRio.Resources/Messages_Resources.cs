using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Messages
    {
        public static string AbnormalTerminationMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/AbnormalTerminationMessage");
            }
        }

        public static string ConnectionBreakText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/ConnectionBreakText");
            }
        }

        public static string DatabaseClosedByUserMsgMask
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/DatabaseClosedByUserMsgMask");
            }
        }

        public static string DatabaseLoadTimeMsgPst
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/DatabaseLoadTimeMsgPst");
            }
        }

        public static string FileClosedByUserMsgMask
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/FileClosedByUserMsgMask");
            }
        }

        public static string InjectionFailedListMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/InjectionFailedListMessage");
            }
        }

        public static string NoMoreMemoryText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/NoMoreMemoryText");
            }
        }

        public static string ParseCanceled
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/ParseCanceled");
            }
        }

        public static string ParseFileCancelled
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/ParseFileCancelled");
            }
        }

        public static string ReloadFileTip
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/ReloadFileTip");
            }
        }

        public static string SavingCanceled
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Messages/SavingCanceled");
            }
        }
    }
}
