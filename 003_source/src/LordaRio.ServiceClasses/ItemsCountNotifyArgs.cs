using LordaRio.UI.Controls;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// The tree got the items count of a node.
    /// </summary>
    public class ItemsCountNotifyArgs
    {
        public ItemsCountNotifyArgs(UGTreeNode node, int count)
        {
            Node = node;
            Count = count;
        }

        public UGTreeNode Node { get; private set; }

        public int Count { get; private set; }
    }
}
