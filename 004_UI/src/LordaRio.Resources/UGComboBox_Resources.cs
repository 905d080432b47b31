/*
 * Gives the search box its scope prefixes, prompts and cue texts, each static property reading one
 * fixed key through ProductManager.ReadResource on every access. The keys live under
 * App/Strings/SearchStrings, and the last two come from its Scope sub-branch. Nothing is cached or
 * combined here, and prefixes, postfixes and masks come back exactly as stored, with no
 * concatenation or formatting in this class.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class UGComboBox
	{
        /// <summary>
        /// Advanced and plain searches read separate prefix keys, so their wording can differ
        /// independently.
        /// </summary>
        public static string AdvancedSearchScopePrefix
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/AdvancedSearchScopePrefix");
			}
		}

		public static string SearchScopePrefix
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchScopePrefix");
			}
		}

		public static string SearchForPostfix
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchForPostfix");
			}
		}

		public static string SelectMailboxesToSearch
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectMailboxesToSearch");
			}
		}

		public static string SelectFoldersToSearch
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectFoldersToSearch");
			}
		}

		public static string SelectMailboxesForAdvancedSearch
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectMailboxesForAdvancedSearch");
			}
		}

		public static string SelectFoldersForAdvancedSearch
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectFoldersForAdvancedSearch");
			}
		}

		/// <summary>
		/// This pairs with SelectFoldersToDoAdvancedSearchFor below, and the mailbox and folder
		/// variants differ only in their key.
		/// </summary>
		public static string SelectMailboxesToDoAdvancedSearchFor
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectMailboxesToDoAdvancedSearchFor");
			}
		}

		public static string SelectFoldersToDoAdvancedSearchFor
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SelectFoldersToDoAdvancedSearchFor");
			}
		}
        

		public static string CancelSearchTooltip
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/CancelSearchTooltip"); }
		}

		public static string SearchCueText
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchCue"); }
		}

		public static string SearchHotkey
		{
			// The key leaf spells HotKey with a capital K, unlike the property name, so edit the
			// key string and not the name to change what is read.
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchHotKey"); }
		}
 
		public static string SearchCueEntireDb
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchCueEntireDb"); }
		}

		public static string SearchCueEntireFile
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchCueEntireFile"); }
		}

		public static string SearchScopeMask
		{
			// This reads from the Scope sub-branch rather than SearchStrings directly, and the
			// mask text is returned untouched.
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/Scope/SearchScopeMask"); }
		}

		public static string UserDefinedLocationsText
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/Scope/UserDefinedLocations"); }
		}
	}
}
