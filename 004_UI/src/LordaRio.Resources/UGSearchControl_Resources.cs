/*
 * Collects the search control's button captions, status lines, message masks and validation
 * messages, each as a static property returning ProductManager.ReadResource for a fixed key on
 * every access. The keys span several SearchStrings sub-branches (SearchStatuses, Scope, Messages
 * and SearchTabCaption), and one reads from UGListControl. No result is cached, combined or
 * formatted here, so masks come back with whatever placeholders the resource holds.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class UGSearchControl
	{
        public static string SearchDateBeforeText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchDateBefore");
			}
		}

		public static string SearchDateAfterText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchDateAfter");
			}
		}

		public static string CancelSearchButtonText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/CancelSearchButton");
			}
		}

		public static string SearchCompleteNoMatchStatusText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchStatuses/SearchCompleteNoMatchStatus");
			}
		}

    	/// <summary>
    	/// Plain and advanced searches read separate no-match and complete-status keys, which lets
    	/// each wording differ.
    	/// </summary>
    	public static string AdvancedSearchCompleteNoMatchStatusText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchStatuses/AdvancedSearchCompleteNoMatchStatus");
			}
		}
		
		public static string SearchCompleteStatusMask
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchStatuses/SearchCompleteStatusMask");
			}
		}
        
		public static string AdvancedSearchCompleteStatusMask
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchStatuses/AdvancedSearchCompleteStatusMask");
			}
		}

        /// <summary>
        /// This is stored under Scope rather than SearchStatuses, next to SearchingText below.
        /// </summary>
        public static string SearchStatusScopeMask
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/SearchStrings/Scope/SearchStatusScopeMask");
			}
		}

		public static string SearchingText
		{
			get
			{
                return ProductManager.ReadResource(@"App/Strings/SearchStrings/Scope/Searching");
			}
		}

		public static string SearchCompletedMessageMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/SearchCompletedMessageMask");
			}
		}

		public static string SearchCancelledMessageMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/SearchCancelledMessageMask");
			}
		}

		public static string FoundCountMask
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/FoundCountMask");
			}
		}

		public static string SearchInQueueText
		{
			get
			{
				// This reads from the SearchTabCaption branch, as does Search below.
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchTabCaption/SearchInQueueText");
			}
		}

		public static string SearchInLabelText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchInLabel");
			}
		}

		public static string HasWordsEqualsNotHasWords
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/HasWordsEqualsNotHasWords");
			}
		}

		public static string Search
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchTabCaption/Search");
			}
		}

		/// <summary>
		/// The key leaf carries a Warning suffix that the property name drops.
		/// </summary>
		public static string SearchWithoutParameters
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/SearchWithoutParametersWarning"); }
		}

		public static string ClearAll
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/SearchStrings/ClearAllButton");
			}
		}


		public static string AdditionalMailboxesCheckboxText
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/AdditionalMailboxesCheckboxText"); }
		}

        /// <summary>
        /// Each database-oriented text has a Pst counterpart that reads a separate key, and
        /// EntireDbTextPst below reads EntireFile rather than an EntireDB variant.
        /// </summary>
        public static string AdditionalMailboxesCheckboxTextPst
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/AdditionalMailboxesCheckboxTextPst"); }
		}


		public static string EntireDbText
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/EntireDB"); }
		}

        public static string EntireDbTextPst
        {
            get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/EntireFile"); }
        }

		/// <summary>
		/// This reads from the Scope sub-branch, unlike the date-related messages, which live under
		/// Messages.
		/// </summary>
		public static string InvalidQueryMessage
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/Scope/InvalidQuery"); }
		}

		/// <summary>
		/// The property mentions a date format, but the key leaf is InvalidDateRangeSubmitted,
		/// which is distinct from the InvalidDateRange key read below, so changing one text leaves
		/// the other as it was.
		/// </summary>
		public static string InvalidDateFormatText
		{
			get	{ return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/InvalidDateRangeSubmitted"); }
		}

		/// <summary>
		/// This returns the start-search button caption, and StartSearchTooltip below reads a
		/// separate key for its tooltip.
		/// </summary>
		public static string BStartSearchText
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/StartSearchButton"); }
		}

		public static string InvalidDateRange
		{
			get	{ return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/InvalidDateRange"); }
		}

		public static string StartSearchTooltip
		{
			get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/StartSearchTooltip"); }
		}

        public static string LocationColumnText
        {
            // This is the only key in the class outside SearchStrings: it reads from
            // UGListControl, so editing the search branch does not affect this column caption.
            get { return ProductManager.ReadResource(@"App/Strings/UGListControl/LocationColumn"); }
        }
	}
}
