using System.Collections.Generic;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// A server node of a live-server tree.
    /// </summary>
    public class ServerNode
    {
        private readonly UGTreeNode _node;

        private ServerNode(UGTreeNode node)
        {
            _node = node;
        }

        public static explicit operator ServerNode(UGTreeNode node)
        {
            return node == null ? null : new ServerNode(node);
        }

        /// <summary>
        /// The server's mailbox nodes that are expanded or (partly) checked.
        /// </summary>
        public List<UGTreeNode> GetExpandedOrCheckedMailboxes(UGTree tree, ApplicationNode application)
        {
            var result = new List<UGTreeNode>();
            foreach (UGTreeNode mailbox in _node.Nodes)
            {
                if (UGTree.NodeIsMailbox(mailbox) && (mailbox.IsExpanded || mailbox.StateImageIndex > 0))
                {
                    result.Add(mailbox);
                }
            }
            return result;
        }
    }
}
