using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class About
    {
        public static string OkButtonText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/About/OkButtonText");
            }
        }

        public static string EmailLabelText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/About/EmailLabelText");
            }
        }

        public static string Diagnostics
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/About/Diagnostics");
            }
        }

        public static string FileFilter
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/About/FileFilter");
            }
        }
    }
}
