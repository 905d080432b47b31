/*
 * Supplies tooltip and label text for a page-navigation control, each static property returning
 * ProductManager.ReadResource for a fixed key under App/Strings/PageNavigationControl on every
 * read, with no caching or formatting.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
	public static class PageNavigation
	{
        public static string BtnFirstTooltip
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/BtnFirstTooltip");
			}
		}

		public static string BtnPrevTooltip
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/BtnPrevTooltip");
			}
		}

		public static string BtnNextTooltip
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/BtnNextTooltip");
			}
		}

		public static string BtnLastTooltip
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/BtnLastTooltip");
			}
		}

		public static string BtnRefreshTooltip
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/BtnRefreshTooltip");
			}
		}

		public static string MessagesPerPageText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/MessagesPerPage");
			}
		}

		public static string PageText
		{
			get
			{
				// PageText and OfText are returned as separate pieces, and this class joins
				// nothing and inserts no page numbers.
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/Page");
			}
		}

		public static string OfText
		{
			get
			{
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/Of");
			}
		}

		public static string MaxItemsOnPageTooltipMask
		{
			get
			{
				// The mask text is handed back unformatted, so any placeholders it holds are not
				// filled in here.
				return ProductManager.ReadResource(@"App/Strings/PageNavigationControl/MaxItemsOnPageTooltipMask");
			}
		}
	}
}
