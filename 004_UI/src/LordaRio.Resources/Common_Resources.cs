using System.Globalization;
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Common
    {
        public static string CompanyName
        {
            get
            {
                return ProductManager.ReadResource(@"Common/CompanyName");
            }
        }

        public static string WarningDialogTitle
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/WarningDialogTitle");
            }
        }

        public static string HelpStartPage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/HelpStartPage");
            }
        }

        public static string EsNotResponding
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/EsNotResponding");
            }
        }

        public static string HtmlPreviewStyle
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/HtmlPreviewStyle");
            }
        }

        public static string NodePreviewStyle
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/NodePreviewStyle");
            }
        }

        public static string LoadTime
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Common/LoadTime");
            }
        }

        public static float FontSize
        {
            get
            {
                float size;
                return float.TryParse(ProductManager.ReadResource(@"App/Strings/Common/FontSize"), NumberStyles.Float, CultureInfo.InvariantCulture, out size) ? size : 8.25f;
            }
        }
    }
}
