using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Buttons
    {
        public static string Yes
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Buttons/Yes");
            }
        }

        public static string No
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Buttons/No");
            }
        }
    }
}
