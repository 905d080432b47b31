/*
 * Exposes menu captions as read-only static properties, each of which passes one fixed
 * slash-separated key to ProductManager.ReadResource and returns the result unchanged. No field
 * stores anything, so every property access performs a fresh lookup, and a change in what
 * ReadResource yields for a key shows up on the next read. Keys are grouped under the FileMenu and
 * OptionsMenu paths, with two exceptions that read from the ESStrings branch instead.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    /// <summary>
    /// Changing a key string changes which resource text appears, while renaming a property only
    /// affects callers.
    /// </summary>
    public static class MenuStrings
	{
        public static string SelectMailbox
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/SelectMailbox");
			}
		}

        public static string DisconnectMailbox
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/DisconnectMailbox");
            }
        }

        public static string RefreshMailbox
        {
            get
            {
                // The key sits under ESStrings rather than MenuStrings/FileMenu, so editing the
                // menu branch of the resource tree leaves this caption unchanged.
                return ProductManager.ReadResource(@"App/Strings/ESStrings/RefreshMailbox");
            }
        }

        public static string NewMailbox
        {
            get
            {
                // Like RefreshMailbox, this reads from the ESStrings branch and not from the
                // FileMenu group its neighbours use.
                return ProductManager.ReadResource(@"App/Strings/ESStrings/NewMailbox");
            }
        }

        public static string ConnectMailbox
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/ConnectMailbox");
            }
        }

        public static string RemoveMailbox
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/RemoveMailbox");
            }
        }
        
        public static string SearchByAttachments
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/SearchByAttachments");
			}
		}
        
        public static string ExtendedSearch
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ExtendedSearch");
			}
		}

        public static string ShowProgressDialog
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowProgressDialog");
            }
        }

        /// <summary>
        /// ItemsFilter has a property with the same name that reads a different key, under
        /// UGListControl/ItemsFilter, so the two can hold different text.
        /// </summary>
        public static string ShowFilteringPanel
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowFilteringPanel");
            }
        }

        public static string ShowNotificationPanel
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowNotificationPanel");
            }
        }

        public static string ReloadFile
        {
            get
            {
                // ReloadFile is read from FileMenu even though it sits among OptionsMenu
                // properties, because the order of properties here has no effect on the key used.
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/ReloadFile");
            }
        }

        public static string ShowDeletedItems
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowDeletedItems");
            }
        }

        public static string ShowNonDeletedOnly
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowNonDeletedOnly");
            }
        }

        public static string ShowDeletedOnly
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowDeletedOnly");
            }
        }

        public static string ShowBoth
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/ShowBoth");
            }
        }

        public static string Time
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/Time");
            }
        }

        public static string TimeLocal
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/TimeLocal");
            }
        }

        public static string TimeGmt
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/TimeGmt");
            }
        }

        public static string Recent
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/Recent");
            }
        }

        /// <summary>
        /// The property name ends in Text while the key leaf is MenuRecentEmpty, so searching the
        /// resource tree for the property name will not find it.
        /// </summary>
        public static string MenuRecentEmptyText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/MenuRecentEmpty");
            }
        }

        public static string PstEncodingUnicodeText
        {
            get
            {
                // The key leaf PSTUnicode differs from the property name, and the Ansi counterpart
                // below follows the same pattern with PSTAnsi.
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/PSTUnicode");
            }
        }

        public static string PstEncodingAnsiText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/OptionsMenu/PSTAnsi");
            }
        }

        public static string SaveToServerText
        {
            get
            {
                // This reads from the FileMenu group, and the string is passed back as is, with no
                // trimming or formatting.
                return ProductManager.ReadResource(@"App/Strings/MenuStrings/FileMenu/SaveToServer");
            }
        }
    }
}
