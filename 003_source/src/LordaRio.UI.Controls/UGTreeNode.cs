using System.Collections.Generic;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Node of the tree: the engine's node description and what the tree knows about its children and items.
    /// </summary>
    public class UGTreeNode : TreeNode
    {
        private bool _isFake;

        public UGTreeNode(string text, NodeInfo nodeInfo)
            : base(text)
        {
            Name = text;
            NodeInfo = nodeInfo;
            LastRequstedPage = -1;
            SearchNodes = new List<UGTreeNode>();
            KeysXml = new SqlSearchController.KeysXml();
        }

        public NodeInfo NodeInfo { get; set; }

        public ControlOwned ControlOwned { get; set; }

        /// <summary>
        /// Id of the node (the key of the tree's node cache).
        /// </summary>
        public BaseId NodeId
        {
            get { return NodeInfo.Description.obj_id; }
        }

        public int NodeIntId
        {
            get { return NodeInfo.Description.obj_id.IntKey; }
        }

        public BaseId ParentNodeId
        {
            get { return NodeInfo.Description.Parent; }
        }

        public UGTreeNode CurrentTreeNode
        {
            get { return this; }
        }

        /// <summary>
        /// Placeholder node (the "processing" child shown until the real children come).
        /// </summary>
        public bool IsFake
        {
            get { return _isFake || (NodeInfo != null && NodeInfo.Description.Id == UGTree.FakeElem); }
            set { _isFake = value; }
        }

        public long TotalItemsCount { get; set; }
        public int TotalNodesCount { get; set; }
        public int ItemsCount { get; set; }
        public long CheckedItemsCount { get; set; }
        public long ViewedItemsCount { get; set; }
        public int AdditionalItemsCount { get; set; }
        public int StateBeforeUnknown { get; set; }
        public int LastRequstedPage { get; set; }

        public bool NodesAsked { get; set; }
        public bool ItemsAsked { get; set; }
        public bool AllNodesGot { get; set; }
        public bool SubnodesCountGot { get; set; }
        public bool ItemsCountGot { get; set; }
        public bool OneItemGot { get; set; }
        public bool GotWebException { get; set; }
        public bool WaitForPreview { get; set; }
        public bool HasPreview { get; set; }
        public bool HasNextPage { get; set; }
        public bool WasCollapsed { get; set; }

        public string GuidXml { get; set; }

        /// <summary>
        /// Nodes the search of this search root runs in.
        /// </summary>
        public List<UGTreeNode> SearchNodes { get; private set; }
        public bool IsSearchScopeUserDefined { get; set; }

        public SqlSearchController.KeysXml KeysXml { get; set; }
        public string SqlScript
        {
            get { return NodeInfo.PreviewText; }
        }
        public bool KeysXmlRequested { get; set; }

        public bool HasItems
        {
            get { return TotalItemsCount > 0; }
        }

        public string FullPathNoRoot
        {
            get
            {
                var path = Text;
                var separator = TreeView != null ? TreeView.PathSeparator : "\\";
                for (var parent = Parent; parent != null && parent.Parent != null; parent = parent.Parent)
                {
                    path = parent.Text + separator + path;
                }
                return path;
            }
        }

        public bool HasItemsIncludeSubnodes()
        {
            if (TotalItemsCount > 0 || (TotalNodesCount > 0 && !AllNodesGot))
            {
                return true;
            }
            foreach (TreeNode child in Nodes)
            {
                var node = child as UGTreeNode;
                if (node != null && !node.IsFake && node.HasItemsIncludeSubnodes())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the item in the node's item list; false when it is there already.
        /// </summary>
        public bool AddItemInfo(ItemInfo item)
        {
            var key = new IdSubId(item.Description.Id, item.Description.SubId);
            lock (NodeInfo.Items)
            {
                if (NodeInfo.Items.ContainsKey(key))
                {
                    return false;
                }
                NodeInfo.Items.Add(key, item);
            }
            ItemsCount++;
            return true;
        }

        public bool EqualsId(BaseId id)
        {
            var own = NodeInfo.Description.obj_id;
            return id != null && own.Id == id.Id && own.SubId == id.SubId && own.RootId == id.RootId;
        }

        public bool EqualsId(UGTreeNode node)
        {
            return node != null && EqualsId(node.NodeInfo.Description.obj_id);
        }

        /// <summary>
        /// The nearest node up the tree (this one too when includeSelf) of the given type.
        /// </summary>
        public TreeNode FindParentTypedNode(ObjectType type, bool includeSelf)
        {
            var node = includeSelf ? this : Parent as UGTreeNode;
            while (node != null)
            {
                if (node.NodeInfo != null && node.NodeInfo.Description.obj_id.Type == (uint)type)
                {
                    return node;
                }
                node = node.Parent as UGTreeNode;
            }
            return null;
        }

        public void Select()
        {
            if (TreeView != null)
            {
                TreeView.SelectedNode = this;
            }
        }
    }
}
