using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Dialogs
    {
        public static string Ok
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/Ok");
            }
        }

        public static string Cancel
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/Cancel");
            }
        }

        public static string DeletedItemsDialogText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/DeletedItemsDialogText");
            }
        }

        public static string DemoLimitMessageCaption
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/DemoLimitMessageCaption");
            }
        }

        public static string DemoLimitMessageText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/DemoLimitMessageText");
            }
        }

        public static string ExitFormCaption
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/ExitFormCaption");
            }
        }

        public static string ExitFormText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/ExitFormText");
            }
        }

        public static string FileOpenCancelConfirmBody
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/FileOpenCancelConfirmBody");
            }
        }

        public static string FileOpenCancelConfirmBodyPst
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/FileOpenCancelConfirmBodyPst");
            }
        }

        public static string IconMissingMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/IconMissingMessage");
            }
        }

        public static string NdrFormPst
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/NdrFormPst");
            }
        }

        public static string NdrFormText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Dialogs/NdrFormText");
            }
        }
    }
}
