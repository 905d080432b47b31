/*
 * Provides tree-control captions and node labels, each static property returning
 * ProductManager.ReadResource for its key on every read. Most keys sit under
 * App/Strings/UGTreeControl, but three come from other branches: DialogForms, CommandLine/Testing
 * and SearchStrings/Messages.
 */
using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class UGTreeControl
    {
        /// <summary>
        /// The mailbox and folder search captions are separate keys.
        /// </summary>
        public static string SearchInMailboxText
        {
            get { return ProductManager.ReadResource(@"App/Strings/UGTreeControl/SearchInMailbox"); }
        }

        public static string SearchInFolderText
        {
            get { return ProductManager.ReadResource(@"App/Strings/UGTreeControl/SearchInFolder"); }
        }

        public static string CollapseAllMailboxesText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/CollapseAllMailboxes");
            }
        }

        public static string CollapseAllFoldersText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/CollapseAllFolders");
            }
        }

        public static string ClearAllSelectionsText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/ClearAllSelections");
            }
        }

        public static string NodeCanceledText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/NodeCanceled");
            }
        }

        public static string ProcessingText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/Processing");
            }
        }

        public static string NdrText
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/UGTreeControl/Ndr");
            }
        }

        public static string NoMoreMemoryTextLight
        {
            // This is taken from the DialogForms branch, and the Light suffix belongs to the key
            // leaf as well as to the property name.
            get { return ProductManager.ReadResource(@"App/Strings/DialogForms/NoMoreMemoryLight"); }
        }

        public static string ConnectionBreakNodeText
        {
            get
            {
                // The key is under CommandLine/Testing rather than UGTreeControl, so moving or
                // renaming that branch changes what this node shows.
                return ProductManager.ReadResource(@"App/Strings/CommandLine/Testing/ConnectionBreakNode");
            }
        }

        public static string NoSearchResultsNodeText
        {
            // This reads from SearchStrings/Messages, the same branch used by several
            // UGSearchControl messages.
            get { return ProductManager.ReadResource(@"App/Strings/SearchStrings/Messages/NoSearchResultsNode"); }
        }
    }
}
