using System.Collections.ObjectModel;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// The tree nodes a search or an action runs on, by their integer id.
    /// </summary>
    public class SelectedNodesMap : KeyedCollection<int, UGTreeNode>
    {
        protected override int GetKeyForItem(UGTreeNode item)
        {
            return item.NodeIntId;
        }
    }
}
