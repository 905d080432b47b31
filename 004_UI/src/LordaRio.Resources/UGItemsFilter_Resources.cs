/*
 * Provides filter-panel labels for a list control, each static property fetching a key under
 * App/Strings/UGListControl/ItemsFilter from ProductManager.ReadResource on each read. Only Where
 * alters the looked-up text, by appending a single space.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class ItemsFilter
    {
        public static string SelectFilteredItems
        {
            get 
            {
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/SelectFilteredItems"); 
            }
        }

        public static string FilterOn
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/FilterOn");
            }
        }

        public static string FilterOff
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/FilterOff");
            }
        }

        public static string FilterByColumns
        {
            get 
            { 
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/FilterByColumns"); 
            }
        }

        public static string FilterText
        {
            get 
            { 
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/FilterText"); 
            }
        }

        public static string Where
        {
            get
            {
                // The space is added after the lookup, so text placed right after this label is
                // kept apart from it. For example, a stored value of "Where" comes back as "Where
                // ", and a stored value that already ends in a space comes back with two.
                return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/Where") + " ";
            }
        }


        public static string All
        {
			get
			{
				return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/All");
			}
		}

		/// <summary>
		/// The Show and Hide texts for the filtering and search panels are separate keys, so each
		/// state can be worded independently.
		/// </summary>
		public static string ShowFilteringPanel
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/ShowFilteringPanel");
			}
		}

		public static string HideFilteringPanel
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/HideFilteringPanel");
			}
		}

		public static string ShowSearchPanel
		{	
			get
			{
				return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/ShowSearchPanel");
			}
		}

		public static string HideSearchPanel
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/UGListControl/ItemsFilter/HideSearchPanel");
			}
		}
	}
}
