using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class OpenFileDialog
    {
        public static string Title
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/OpenFileDialog/Title");
            }
        }
    }
}
