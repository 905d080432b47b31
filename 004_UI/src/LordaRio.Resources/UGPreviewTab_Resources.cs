using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class UGPreviewTab
    {
        public static string PreviewTabCaption
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGPreviewTab/PreviewTabCaption");
            }
        }
    }
}
