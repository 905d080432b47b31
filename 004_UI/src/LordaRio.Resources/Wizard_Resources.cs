using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class Wizard
    {
        public static string Activate
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Activate");
            }
        }

        public static string Deactivate
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Deactivate");
            }
        }

        public static string Done
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Done");
            }
        }

        public static string Finish
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Finish");
            }
        }

        public static string Next
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Next");
            }
        }

        public static string Start
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/Wizard/Start");
            }
        }
    }
}
