using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class FolderBrowser
    {
        public static string DialogTitle
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/FolderBrowser/DialogTitle");
            }
        }

        public static string SelectDestinationFolder
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/FolderBrowser/SelectDestinationFolder");
            }
        }

        public static string SelectFolder
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/FolderBrowser/SelectFolder");
            }
        }
    }
}
