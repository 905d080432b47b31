/*
 * Returns the restore-prefix text from ProductManager.ReadResource, looking it up again on each
 * access.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class RestorePrefixOptions
    {
        public static string RestorePrefix
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/RestorePrefixOptions/RestorePrefix");
            }
        }
    }
}
