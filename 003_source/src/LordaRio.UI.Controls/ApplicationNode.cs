namespace LordaRio.UI.Controls
{
    /// <summary>
    /// The top node of a live-server tree, over its server nodes.
    /// </summary>
    public class ApplicationNode
    {
        private ApplicationNode()
        {
        }

        public static explicit operator ApplicationNode(UGTreeNode node)
        {
            return node == null ? null : new ApplicationNode();
        }
    }
}
