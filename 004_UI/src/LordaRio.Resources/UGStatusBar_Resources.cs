/*
 * Supplies status-bar and progress texts, each static property returning
 * ProductManager.ReadResource for a fixed key on every access. The Cnt masks come from
 * StatusBarSelectedItemsMasks, and the others come from UGProgressDialog, ProgressDialogStatuses,
 * DatabaseMailboxesAndFoldersPreview, ESStrings and SqlStrings. Masks are returned unformatted,
 * and this class fills in no counts.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class UGStatusBar
	{
        public static string ReadyText
		{
			get
			{
				// This reads from the UGProgressDialog branch even though it belongs to the status
				// bar class.
				return ProductManager.ReadResource(@"App/Strings/UGProgressDialog/ReadyText");
			}
		}

        public static string StGetFileText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/ProgressDialogStatuses/StGetFile");
            }
        }

        public static string StGetItemsText
        {
            get
            {
                // This reads from DatabaseMailboxesAndFoldersPreview, not from
                // ProgressDialogStatuses like its neighbours.
                return ProductManager.ReadResource(@"App/Strings/DatabaseMailboxesAndFoldersPreview/StGetItems");
            }
        }
		
        public static string StCloseEngText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/ProgressDialogStatuses/StCloseEng");
            }
        }

		/// <summary>
		/// The Cnt masks give each combination of mailboxes, folders and items its own key, seven
		/// in all from CntMailboxes through CntItems, so the wording for each combination can
		/// differ.
		/// </summary>
		public static string CntMailboxesMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntMailboxes");
			}
		}

		public static string CntMailboxesFoldersItemsMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntMailboxesFoldersItems");
			}
		}

		public static string CntMailboxesFoldersMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntMailboxesFolders");
			}
		}
		
		public static string CntMailboxesItemsMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntMailboxesItems");
			}
		}
		
		public static string CntFoldersItemsMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntFoldersItems");
			}
		}

		public static string CntFoldersMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntFolders");
			}
		}
		
		public static string CntItemsMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntItems");
			}
		}

		/// <summary>
		/// Pst variants exist here only for folder and item combinations, with no Pst mask that
		/// includes a mailbox count.
		/// </summary>
		public static string CntFoldersItemsPstMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntFoldersItemsPst");
			}
		}

		public static string CntFoldersPstMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntFoldersPst");
			}
		}

		public static string CntItemsPstMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntItemsPst");
			}
		}

		/// <summary>
		/// The three Drsql properties lack the Mask suffix but read from the same masks branch as
		/// those above.
		/// </summary>
		public static string CntObjectsRowsDrsql
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntObjectsRowsDrsql");
			}
		}

		public static string CntObjectsDrsql
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntObjectsDrsql");
			}
		}

		public static string CntRowsDrsql
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/StatusBarSelectedItemsMasks/CntRowsDrsql");
			}
		}

        public static string Initializing
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/ProgressDialogStatuses/Initializing");
            }
        }

        public static string InjectionEsStatusMask
        {
            get 
            {
                // The two injection masks share the leaf name InjectionStatusMask and differ only
                // in the ESStrings or SqlStrings branch, so each must keep its full path.
                return ProductManager.ReadResource(@"App/Strings/ESStrings/InjectionStatusMask"); 
            }
        }

        public static string InjectionSqlStatusMask
        {
            get { return ProductManager.ReadResource(@"App/Strings/SqlStrings/InjectionStatusMask"); }
        }
    }
}
