using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using Microsoft.API;
using MyVisualStyleApp;
using NodeSorter = LordaRio.UI.UserControls.UGTreeControl.NodeSorter;
using System.Collections;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Tree control.
    /// </summary>
    public class UGTree : TreeView
    {
        /// <summary>
        /// Gets or sets owned control.
        /// </summary>
        public ControlOwned ControlOwned { get; set; }

        /// <summary>
        /// True for not main tree.
        /// </summary>
        public bool DialogTree { get; set; }

        /// <summary>
        /// Gets or sets node to be edited.
        /// </summary>
        public UGTreeNode EditedNode { get; set; }

        /// <summary>
        /// Shows wether es is choosen or not.
        /// </summary>
        public bool FromES { get; set; }

        /// <summary>
        /// True when items for the node are differently tracked.
        /// </summary>
        public bool LightMode { get; set; }

        /// <summary>
        /// True when guids have already been requested for the root node.
        /// </summary>
        public bool RootGuidRequested { get; set; }

        /// <summary>
        /// Process node id.
        /// </summary>
        public const ulong Process = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// Fake element id.
        /// </summary>
        public const ulong FakeElem = 0xFFFFFFFFFFFFFFFE;

        /// <summary>
        /// Id of the node with no search results.
        /// </summary>
        public const ulong NoSearchResults = 0xFFFFFFFFFFFFFFFD;

        /// <summary>
        /// Special node id.
        /// </summary>
        public const ulong Root = 1;

        /// <summary>
        /// Offset of node icons in the image list.
        /// </summary>
        public static int ImageOffset;

        /// <summary>
        /// HideCheckBox uses TVIF_STATE and TVIS_STATEIMAGEMASK to build a TVITEM that changes only
        /// the state-image bits of one item, and TVM_SETITEM is the message that applies it.
        /// </summary>
        private const Int32 TVIF_STATE = 8;
        private const Int32 TVIS_STATEIMAGEMASK = 0xF000;
        private const Int32 TV_FIRST = 0x1100;
        private const Int32 TVM_SETITEM = TV_FIRST + 63;
        /// <summary>
        /// Guards only the step in AddSubCount that tests for an empty child list and adds a
        /// placeholder, so two threads reporting a count for the same childless node do not both
        /// add one.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Cache of the tree nodes by their keys.
        /// </summary>
        public readonly NodeMap NodeCache = new NodeMap();

        /// <summary>
        /// Number of checked folders.
        /// </summary>
        public int CheckedFoldersCount { get; private set; }
        /// <summary>
        /// Number of checked grid items.
        /// </summary>
        public int CheckedItemsCount { get; set; }
        /// <summary>
        /// Number of checked mailboxes.
        /// </summary>
        public int CheckedMailboxesCount { get; private set; }
        /// <summary>
        /// Number of checked nodes.
        /// </summary>
        public int CheckedNodesCount { get; private set; }
        /// <summary>
        /// Sum of object counts for checked nodes, used when UGController.IsSqlDllInited is set.
        /// AddSubCount, FillCheckedElementsList and AddDrSqlSearchNode add to it, and
        /// ClearCheckedCount resets it.
        /// </summary>
        public int CheckObjectsCount { get; private set; }

        /// <summary>
        /// Counter of unknown state mailboxes.
        /// </summary>
        public int ThirdStateMailboxesCount { get; private set; }

        /// <summary>
        /// Stores old state of node with 'Unknown' status.
        /// </summary>
        public readonly Dictionary<UGTreeNode, int> OriginalNodesChecks = new Dictionary<UGTreeNode, int>();

        public bool StopHookMouseWheel { get; set; }

        /// <summary>
        /// Enables node check box processing.
        /// </summary>
        public bool EnableCheckBoxProcessing { get; set; }

        /// <summary>
        /// True to remember checks.
        /// </summary>
        public bool RememberChecks = true;

        /// <summary>
        /// List of tree roots ids.
        /// </summary>
        public readonly List<ulong> TreeRootIdList = new List<ulong>();

        /// <summary>
        /// List of servers ids.
        /// </summary>
        public readonly List<ulong> ServersIdList = new List<ulong>();
        private bool _isThemeOpened;

        /// <summary>
        /// Operation progress node.
        /// </summary>
        private UGTreeNode _rootProcessingNode;

        /// <summary>
        /// Handle to the "Button" theme data. CreateStateImageList opens it at most once and reuses
        /// it on later calls; zero means nothing has been opened yet.
        /// </summary>
        private IntPtr _themePtr = IntPtr.Zero;

        /// <summary>
        /// Mouse message handlers controller.
        /// </summary>
        private UGController mPublisher;

        /// <summary>
        /// Node where mouse key has been down last time.
        /// </summary>
        public TreeNode MouseDownNode;

        /// <summary>
        /// Node whose check state was changed last time.
        /// </summary>
        private TreeNode _lastChangedNode;

        /// <summary>
        /// SetNextState, SetNodeState and UnselectExportedNode lock on this, so one check change,
        /// with its child and ancestor updates, finishes before another starts.
        /// </summary>
        public readonly object LockCheckObj = new object();

        /// <summary>
        /// AddItemsCount takes this lock around its text update when its lockNodes argument is
        /// true.
        /// </summary>
        public readonly object NodesLockObj = new object();

        public int ServerImageIndex;

        /// <summary>
        /// The node with expand and check buttons.
        /// </summary>
        public UGTreeNode RootNode;

        /// <summary>
        /// Restrict tree node processing at select event.
        /// </summary>
        public bool SkipAfterExpandEvent;

        /// <summary>
        /// True while invokes have to wait for the handle to be created.
        /// </summary>
        public bool WaitHandle { get; set; }

        /// <summary>
        /// The styles and draw mode set here work together with the WM_ERASEBKGND skip in WndProc
        /// and the text drawing in OnDrawNode.
        /// </summary>
        public UGTree()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // With OwnerDrawText, OnDrawNode paints the text of every node, while the native
            // control still draws lines, icons and state images.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            // Nodes inserted later are ordered by NodeSorter, and ControlAdd sorts multi-node
            // batches with the same comparer before AddRange.
            TreeViewNodeSorter = new NodeSorter();
            Sorted = true;
        }

        /// <summary>
        /// Every message is tagged with the tree's ControlOwned value, for example
        /// "[UGTree][Source]...", so entries from several trees can be told apart.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGTree][{0}]{1}", ControlOwned, text), false);
        }

        /// <summary>
        /// Avoids deadlock on InvokeRequired when child window is created.
        /// </summary>
        private void Invoke(EmptyDel del)
        {
            // Only on a non-UI thread does the call spin while WaitHandle is true; OnHandleCreated
            // clears the flag. A marshalled call made before the window exists therefore waits for
            // the handle, and base.Invoke then runs del on the UI thread and blocks until it
            // returns.
            if (InvokeRequired)
                while (WaitHandle) ;
            base.Invoke(del);
        }

        /// <summary>
        /// Avoids deadlock on InvokeRequired when child window is created.
        /// </summary>
        private void Invoke(MethodInvoker del)
        {
            // Same waiting rule as the EmptyDel overload, for the MethodInvoker delegates that
            // most callers pass.
            if (InvokeRequired)
                while (WaitHandle) ;
            base.Invoke(del);
        }

        /// <summary>
        /// Avoids deadlock on InvokeRequired when tree control is inside child window.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            try
            {
                // WaitHandle is cleared before anything that can throw, so threads spinning in the
                // Invoke wrappers are released even if the style change fails.
                WaitHandle = false;
                // The extended style is read, OR-ed with one extra bit and written back, so the
                // window's other extended bits keep their values.
                var value = Win32.GetWindowLong(Handle, (-20)); // GWL_EX_STYLE
                value |= 0x02000000; // WS_EX_COMPOSITED 
                Win32.SetWindowLong(Handle, (-20), value);
            }
            catch (Exception ex)
            {
                // A failure is only logged; base.OnHandleCreated below still runs.
                Log(LogType.Error, "OnHandleCreated Error: " + ex.Message + " " + ex.StackTrace);
            }
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Returns the node with expand and check buttons.
        /// </summary>
        public UGTreeNode GetRootNode()
        {
            // Only the top-level collection is scanned, and nodes there have no parent, so the
            // result is the first top node, or null when the tree is empty.
            foreach (UGTreeNode node in Nodes)
            {
                if (node.Parent == null)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Most notification paths call mPublisher without a null check, so the controller has to
        /// be set before nodes are added or checks change.
        /// </summary>
        public void SetController(UGController controller)
        {
            mPublisher = controller;
        }

        /// <summary>
        /// Disabling drops StateImageList and hides the box on the top node and its direct children
        /// only; deeper nodes are not touched. Check-changing methods return early while
        /// EnableCheckBoxProcessing is false or StateImageList is null.
        /// </summary>
        public void EnableCheckboxes(bool enable)
        {
            if (!enable)
            {
                StateImageList = null;
                var root = GetRootNode();
                if (root != null)
                {
                    HideCheckBox(root);
                    foreach (UGTreeNode node in root.Nodes)
                    {
                        HideCheckBox(node);
                    }
                }
            }
            else
            {
                // set checkboxes
                CreateStateImageList();
            }
            EnableCheckBoxProcessing = enable;
        }

        /// <summary>
        /// Wraps the list overload and returns its first node, or null when that overload returns
        /// null or an empty list.
        /// </summary>
        public UGTreeNode AddElement(NodeInfo node, bool fromEs = false)
        {
            List<UGTreeNode> list = AddElement(new List<NodeInfo> { node }, fromEs);
            return list == null || list.Count == 0 ? null : list[0];
        }

        /// <summary>
        /// The whole batch goes under the parent of its first element. A single node whose Parent
        /// equals an empty ObjId becomes a top-level node and RootNode. Nodes already cached are
        /// skipped in a batch, or returned as they are when sent alone. The result is null for an
        /// empty list or when the parent is not in NodeCache.
        /// </summary>
        public List<UGTreeNode> AddElement(List<NodeInfo> nodes, bool fromEs = false)
        {
            var controlAddList = new List<UGTreeNode>();
            if (nodes == null || nodes.Count == 0)
            {
                return null;
            }

            // The parent is looked up by cache key, so it must already have been registered by an
            // earlier ControlAdd or AddDrSqlSearchNode.
            var parentNode = FindNode(nodes[0].Description.Parent);
            if (parentNode == null)
            {
                // A missing parent is accepted only in the single top-level case, which is handled
                // further down.
                if (!(nodes.Count == 1 && nodes[0].Description.Parent == new ObjId()))
                {
                    Log(LogType.Error, "The parent node is not found: " + nodes[0].Name);
                    return null;
                }
            }

            foreach (var nodeInfo in nodes)
            {
                var node = new UGTreeNode(nodeInfo.Name, nodeInfo);
                if (!fromEs)
                {
                    // Unless the node comes from the ES path, it starts with the unchecked image
                    // (0).
                    node.StateImageIndex = 0;
                }
                // Duplicate check against the cache by obj_id, so calling again for a known node
                // does not insert a second copy.
                var tmpNode = FindNode(nodeInfo.Description.obj_id);
                if (tmpNode != null)
                {
                    if (nodes.Count != 1)
                    {
                        continue;
                    }
                    return new List<UGTreeNode> { tmpNode };
                }
                // In the top-level case the node is inserted with a null parent and also becomes
                // RootNode.
                if (nodes.Count == 1 && nodes[0].Description.Parent == new ObjId())
                {
                    controlAddList.Add(node);
                    ControlAdd(null, controlAddList, false);
                    RootNode = node;
                    return controlAddList;
                }
                // parentNode is non-null here because the top-level case has already returned; the
                // new node copies the parent's Checked flag.
                node.Checked = parentNode.Checked;
                // When a Process-id node arrives for a parent whose only child exists already,
                // that child takes the new node's icon, name, text, NoFolderNode flag and obj_id
                // in place, and the parent is marked AllNodesGot. The new node is returned but
                // never put into the tree.
                if (node.NodeInfo.Description.Id == Process && parentNode.Nodes.Count == 1)
                {
                    MethodInvoker del = () =>
                        {
                            parentNode.Nodes[0].ImageIndex = node.NodeInfo.IconId + ImageOffset;
                            parentNode.Nodes[0].SelectedImageIndex = node.NodeInfo.IconId + ImageOffset;
                            ((UGTreeNode)parentNode.Nodes[0]).NodeInfo.Name = node.NodeInfo.Name;
                            parentNode.Nodes[0].Text = node.Text;
                            parentNode.AllNodesGot = true;
                            ((UGTreeNode)parentNode.Nodes[0]).NodeInfo.NoFolderNode = node.NodeInfo.NoFolderNode;
                            ((UGTreeNode)parentNode.Nodes[0]).NodeInfo.Description.obj_id = (ObjId)node.NodeInfo.Description;
                        };
                    if (InvokeRequired)
                        Invoke(del);
                    else
                        del();
                    controlAddList.Add(node);
                    return controlAddList;
                }
                controlAddList.Add(node);
            }
            // The remaining nodes are inserted in one ControlAdd call, and then any FakeElem
            // placeholder left under the parent is queued for removal.
            ControlAdd(parentNode, controlAddList, false);
            RemoveFakeNode(parentNode);
            return controlAddList;
        }

        /// <summary>
        /// Only direct children are searched, because useRecursion is false. Removal is queued with
        /// BeginInvoke, so it runs later on the UI thread and the caller does not wait.
        /// </summary>
        private void RemoveFakeNode(UGTreeNode parent)
        {
            var fake = CreateObjId(FakeElem);
            var fakeNode = FindNode(fake, parent.Nodes, false);
            if (fakeNode != null)
            {
                BeginInvoke((MethodInvoker)fakeNode.Remove);
            }
        }

        /// <summary>
        /// Nodes with a negative ObjectsCount are skipped. For CountType Nodes, ObjectsCount is
        /// taken as the subnode count and the item count as 0; for CountType Objects it is the
        /// reverse. For example, Objects with ObjectsCount 12 gives AddSubCount(node, 0, true) and
        /// then AddItemsCount(node, 12, false), which sets the text to "Name (12)". Other count
        /// types are left untouched.
        /// </summary>
        public void AddCounters(List<UGTreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.NodeInfo.ObjectsCount < 0) continue;
                if (node.NodeInfo.CountType == SubView.Nodes)
                {
                    AddSubCount(node, node.NodeInfo.ObjectsCount, true);
                    AddItemsCount(node, 0, false);
                    continue;
                }
                if (node.NodeInfo.CountType == SubView.Objects)
                {
                    AddSubCount(node, 0, true);
                    AddItemsCount(node, node.NodeInfo.ObjectsCount, false);
                }
            }
        }

        /// <summary>
        /// Resolves the node by cache key; an id not in NodeCache is ignored.
        /// </summary>
        public void AddSubCount(BaseId obj, int count, bool isSubnodesCount)
        {
            var node = FindNode(obj);
            if (node == null)
            {
                return;
            }
            AddSubCount(node, count, isSubnodesCount);
        }

        /// <summary>
        /// When isSubnodesCount is set, the count becomes TotalNodesCount, AllNodesGot is updated,
        /// a placeholder child is added or removed, and SubnodesCountGot is set. Then, if the
        /// node's CountType matches the kind of count, its text is rewritten as "Name (count)".
        /// </summary>
        public void AddSubCount(UGTreeNode node, int count, bool isSubnodesCount)
        {
            if (isSubnodesCount)
            {
                int prevCount = node.TotalNodesCount;
                node.TotalNodesCount = count;
                if (node.NodeInfo.CountType != SubView.Unknown)
                {
                    // AllNodesGot follows whether the loaded children match the total. A total of
                    // 3 with 3 children gives true, a total of 3 with 1 child gives false, and a
                    // total of 0 leaves the flag unchanged.
                    if (node.TotalNodesCount == node.Nodes.Count && node.TotalNodesCount > 0)
                    {
                        node.AllNodesGot = true;
                    }
                    else if (node.TotalNodesCount > 0)
                    {
                        node.AllNodesGot = false;
                    }
                    // For a checked first-level node in SQL mode, a positive count that differs
                    // from the previous one is added to CheckObjectsCount and the counters are
                    // published. The whole count is added, not the difference from prevCount.
                    if (node.StateImageIndex == 1 && UGController.IsSqlDllInited && IsFirstLevelNode(node) && count > 0 && prevCount != count)
                    {
                        CheckObjectsCount += count;
                        var args = ConstructCheckedElementsCnt();
                        MethodInvoker del = () => mPublisher.Notify(UGCommand.FillCheckedElementsCount, args, "");
                        if (InvokeRequired)
                        {
                            Invoke(del);
                        }
                        else
                        {
                            del();
                        }
                    }
                }
                // A node that reports children but has none loaded gets a "processing" child with
                // the FakeElem id, which gives it an expand button until real children arrive.
                lock (_lockObj)
                {
                    if (count > 0 && node.Nodes.Count == 0)
                    {
                        var tmp = CreateFakeNodeInfo(node.NodeInfo.Description.obj_id);
                        var proc = new UGTreeNode(Resources.UGTreeControl.ProcessingText, tmp);
                        MethodInvoker del = () => node.Nodes.Add(proc);
                        if (InvokeRequired)
                        {
                            Invoke(del);
                        }
                        else
                        {
                            del();
                        }
                    }
                }
                // A zero count removes any such placeholder child.
                if (count == 0)
                    RemoveFakeNode(node);
                node.SubnodesCountGot = true;
            }
            if (node.NodeInfo.CountType != SubView.Unknown)
            {
                // Objects-type nodes show item counts in their text, so a subnode report leaves
                // their text alone.
                if (isSubnodesCount && node.NodeInfo.CountType == SubView.Objects)
                {
                    return;
                }
                string name = node.NodeInfo.Name;
                string text = AddNodeCounter(name, count);
                bool isSelected = false;
                // IsSelected is read on the UI thread; this Invoke runs on every path, not only
                // when InvokeRequired.
                Invoke((MethodInvoker)(() => isSelected = node.IsSelected));
                // A selected node that has both viewed and additional items gets "Name
                // (viewed+additional)", for example "Name (1,200+35)" under an en-US culture.
                // OnDrawNode then paints the "+35" part in green.
                if (node.AdditionalItemsCount > 0 && node.ViewedItemsCount > 0)
                {
                    if (isSelected)
                    {
                        text = String.Format("{0} ({1}+{2})", node.Name, node.ViewedItemsCount.ToString("N0", CultureInfo.CurrentCulture), node.AdditionalItemsCount.ToString("N0", CultureInfo.CurrentCulture));
                    }
                }

                // The text changes only when the kind of count matches CountType: subnode counts
                // for Nodes, item counts for Objects.
                if ((isSubnodesCount && node.NodeInfo.CountType == SubView.Nodes) || (!isSubnodesCount && node.NodeInfo.CountType == SubView.Objects))
                {
                    ModifyNodeText(node, text);
                }
            }
        }

        /// <summary>
        /// For Objects nodes the text is updated through AddSubCount, under NodesLockObj unless
        /// lockNodes is false. When CountType is known, the total is stored, ItemsCountGot is
        /// published, and ListFillCompleted follows once every item of the selected node in a main
        /// tree is loaded. ItemsCountGot is set in every case.
        /// </summary>
        public void AddItemsCount(UGTreeNode node, int count, bool lockNodes = true)
        {
            if (node.NodeInfo.CountType == SubView.Objects)
            {
                if (lockNodes)
                {
                    lock (NodesLockObj)
                    {
                        AddSubCount(node, count, false);
                    }
                }
                else
                {
                    AddSubCount(node, count, false);
                }
            }
            // Only owners with a positive enum value enable page refresh, and only when the node
            // is selected and has additional items.
            if ((int)ControlOwned > 0)
            {
                MethodInvoker del = () =>
                    {
                        if (node.IsSelected && node.AdditionalItemsCount > 0)
                        {
                            mPublisher.Notify(UGCommand.EnablePageRefresh, true, ControlOwned.ToString());
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            if (node.NodeInfo.CountType != SubView.Unknown)
            {
                node.TotalItemsCount = count;
                mPublisher.Notify(UGCommand.ItemsCountGot, new ItemsCountNotifyArgs(node, count), ControlOwned.ToString());
                // GetSelectedNode marshals to the UI thread. A total of 0 never signals
                // completion.
                if (node.TotalItemsCount == node.ItemsCount && node == GetSelectedNode() && !DialogTree && node.TotalItemsCount > 0)
                {
                    mPublisher.Notify(UGCommand.ListFillCompleted, null, ControlOwned.ToString());
                }
                // Outside LightMode, a checked node counts all of its items as checked.
                if (node.StateImageIndex == 1 && !LightMode)
                {
                    node.CheckedItemsCount = node.TotalItemsCount;
                }
            }
            node.ItemsCountGot = true;
        }

        /// <summary>
        /// For example, ("Name", 1234) gives "Name (1,234)" under an en-US culture; the group
        /// separator follows CurrentCulture.
        /// </summary>
        public static string AddNodeCounter(string text, int count)
        {
            return text + string.Format(" ({0})", count.ToString("N0", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Every placeholder gets the FakeElem id and takes its Parent from par.Parent; ControlAdd
        /// compares against such an id so that placeholders keep their own icon.
        /// </summary>
        public NodeInfo CreateFakeNodeInfo(ObjId par)
        {
            var fake = CreateObjId(FakeElem);
            var fakeNode = new NodeInfo
            {
                Description = {obj_id = fake, Parent = par.Parent}
            };
            return fakeNode;
        }

        public UGTreeNode AddProcessingNode(ProcessingNodeStatus status)
        {
            return AddProcessingNode(RootNode, status);
        }

        /// <summary>
        /// Builds a status node with the Process id whose text depends on status. It uses image 0
        /// while in progress and image 1 otherwise, is marked IsFake, is added under rootNode and
        /// stored as _rootProcessingNode, and then rootNode is expanded. The result is null when
        /// rootNode is null.
        /// </summary>
        public UGTreeNode AddProcessingNode(UGTreeNode rootNode, ProcessingNodeStatus status)
        {
            if (rootNode != null)
            {
                var objId = CreateObjId(Process);
                var node = new NodeInfo { Description = { obj_id = objId } };
                UGTreeNode tmpNode;
                switch (status)
                {
                    case ProcessingNodeStatus.InProgress:
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.ProcessingText, node);
                        break;
                    case ProcessingNodeStatus.Ndr:
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.NdrText, node);
                        break;
                    case ProcessingNodeStatus.NoMoreMemory:
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.NoMoreMemoryTextLight, node);
                        break;
                    case ProcessingNodeStatus.ConnectionBreak:
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.ConnectionBreakNodeText, node);
                        break;
                    case ProcessingNodeStatus.NoSearchResults:
                        // The no-results message appears only under an empty root; if any child
                        // exists, nothing is added and null is returned.
                        if (rootNode.Nodes.Count > 0)
                        {
                            return null;
                        }
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.NoSearchResultsNodeText, node);
                        break;
                    default:
                        tmpNode = new UGTreeNode(Resources.UGTreeControl.NodeCanceledText, node);
                        break;
                }
                if (status == ProcessingNodeStatus.InProgress)
                {
                    tmpNode.ImageIndex = 0;
                    tmpNode.SelectedImageIndex = 0;
                }
                else
                {
                    tmpNode.ImageIndex = 1;
                    tmpNode.SelectedImageIndex = 1;
                }
                // IsFake lets SetChildStates and GetChildList skip this node, and lets ControlAdd
                // insert it even when NeedStopActions is set.
                tmpNode.IsFake = true;
                ControlAdd(rootNode, tmpNode, true);
                _rootProcessingNode = tmpNode;

                // The expand is wrapped in BeginUpdate/EndUpdate and always goes through Invoke,
                // whatever the calling thread.
                Invoke((EmptyDel)(() =>
                    {
                        BeginUpdate();
                        rootNode.Expand();
                        EndUpdate();
                    }));

                return tmpNode;
            }
            return null;
        }

        /// <summary>
        /// Clears RootNode's children only when its single child is a FakeElem, Process or
        /// NoSearchResults node whose text is not the NDR text, and not while a Source tree is
        /// stopping. Clear removes every child, which here is that one node.
        /// </summary>
        public void DeleteProcessingNode()
        {
            if (RootNode != null && RootNode.Nodes.Count == 1 && RootNode.Nodes[0].Text != Resources.UGTreeControl.NdrText
                && (((UGTreeNode)RootNode.Nodes[0]).NodeInfo.Description.Id == FakeElem || ((UGTreeNode)RootNode.Nodes[0]).NodeInfo.Description.Id == Process || ((UGTreeNode)RootNode.Nodes[0]).NodeInfo.Description.Id == NoSearchResults)
                && (!mPublisher.NeedStopActions || ControlOwned != ControlOwned.Source))
            {
                Invoke((MethodInvoker)(() => RootNode.Nodes.Clear()));
            }
        }

        /// <summary>
        /// Applies the same rules to the node remembered by AddProcessingNode, but only when it is
        /// currently a child of parent.
        /// </summary>
        private void DeleteRootProcessingNode(UGTreeNode parent)
        {
            if (parent != null && _rootProcessingNode != null && parent.Nodes.Count > 0 && parent.Nodes.Contains(_rootProcessingNode) && _rootProcessingNode.Text != Resources.UGTreeControl.NdrText && (_rootProcessingNode.NodeInfo.Description.Id == FakeElem
                || _rootProcessingNode.NodeInfo.Description.Id == Process
                || _rootProcessingNode.NodeInfo.Description.Id == NoSearchResults) && (!mPublisher.NeedStopActions || ControlOwned != ControlOwned.Source))
            {
                Invoke((MethodInvoker)(() => _rootProcessingNode.Remove()));
            }
        }

        /// <summary>
        /// Only Id is set; every other field of the ObjId keeps its default.
        /// </summary>
        public ObjId CreateObjId(ulong id)
        {
            var numbObjId = new ObjId { Id = id };
            return numbObjId;
        }

        private void ControlAdd(UGTreeNode parent, UGTreeNode node, bool process)
        {
            ControlAdd(parent, new List<UGTreeNode> { node }, process);
        }

        /// <summary>
        /// Works in three phases. On the calling thread each node gets its icon, a "..." suffix and
        /// a cache entry. On the UI thread the nodes are inserted, and parent flags, counters and
        /// check states are updated. Back on the calling thread, GUIDs are requested and the
        /// parent's total may be raised.
        /// </summary>
        public void ControlAdd(UGTreeNode parent, List<UGTreeNode> nodes, bool process)
        {
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }

            foreach (var node in nodes)
            {
                // When a stop is requested, the method returns at the first non-fake node; nodes
                // before it are already cached, but none of the batch is inserted.
                if ((int)ControlOwned >= 0 && mPublisher.NeedStopActions && !node.IsFake)
                {
                    return;
                }
                if (node.NodeInfo.Description.obj_id.Id != CreateObjId(Process).Id && node.NodeInfo.Description.obj_id != CreateFakeNodeInfo(node.NodeInfo.Description.obj_id).Description.obj_id)
                {
                    // IconId 0 or above is shifted by ImageOffset into the image list. IconId -10
                    // takes the last image in ImageList, and any other negative id keeps the
                    // default image.
                    if (node.NodeInfo.IconId >= 0)
                    {
                        node.ImageIndex = node.NodeInfo.IconId + ImageOffset;
                        node.SelectedImageIndex = node.ImageIndex;
                    }
                    else if (node.NodeInfo.IconId == -10)
                    {
                        node.ImageIndex = ImageList.Images.Count - 1;  // dimmed icon
                        node.SelectedImageIndex = node.ImageIndex;
                    }
                }
                // An unknown count (-1) on a node with a known CountType appends "..." once, so
                // "Name" becomes "Name..."; the EndsWith test keeps repeated adds from stacking
                // the suffix.
                if (node.NodeInfo.ObjectsCount == -1 && node.NodeInfo.CountType != SubView.Unknown &&
                    !node.Text.EndsWith("..."))
                {
                    node.Text += "...";
                }
                // The first node registered for a NodeId stays in the cache, and later nodes with
                // the same id are not added.
                if (!NodeCache.Contains(node.NodeId))
                {
                    NodeCache.Add(node);
                }
            }

            MethodInvoker del = () =>
                {
                    try
                    {
                        // Before inserting under a root node, or under a mailbox in the
                        // Destination tree, the status node from AddProcessingNode is removed.
                        if (NodeIsRoot(parent) || (ControlOwned == ControlOwned.Destination && NodeIsMailbox(parent)))
                        {
                            DeleteRootProcessingNode(parent);
                        }
                        // The horizontal scroll position is saved here and restored after
                        // insertion and counter updates, so adding nodes does not shift the view
                        // sideways.
                        var hscroll = Win32.GetScrollPos(Handle, Orientation.Horizontal);
                        if (parent == null)
                        {
                            Nodes.Add(nodes[0]);
                        }
                        else if (nodes.Count == 1)
                        {
                            parent.Nodes.Add(nodes[0]);
                        }
                        else
                        {
                            // A multi-node batch is sorted in place with NodeSorter before
                            // AddRange. This also reorders the caller's list, which the loops
                            // below then follow.
                            nodes.Sort(new NodeSorter());
                            parent.Nodes.AddRange(nodes.ToArray());
                        }
                        // Children other than placeholders are compared with TotalNodesCount;
                        // placeholders flagged NoFolderNode count as real children. For example, a
                        // total of 4 with 5 children, one of them a placeholder, gives 4 = 4 and
                        // marks the parent AllNodesGot. The Destination tree is then re-sorted.
                        if (parent != null && parent.Nodes.Count - FakeNodesCount(parent) == parent.TotalNodesCount && !process)
                        {
                            parent.AllNodesGot = true;
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                SortTree();
                            }
                        }
                        // Counters are applied only after the nodes are attached, because
                        // ModifyNodeText may remove a node from its parent and add it back.
                        AddCounters(nodes);
                        Win32.SetScrollPos(Handle, Orientation.Horizontal, hscroll, true);
                        foreach (var node in nodes)
                        {
                            // In an EDB Source tree, children of the node with Id 1 get a
                            // placeholder child, so they show an expand button before their
                            // contents are requested.
                            if (ControlOwned == ControlOwned.Source && node.NodeInfo.Description.Id != Process &&
                                node.NodeInfo.Description.Id != 1 && parent != null &&
                                parent.NodeInfo.Description.Id == 1 && UGController.IsEdbDllInited)
                            {
                                var proc = new UGTreeNode(Resources.UGTreeControl.ProcessingText,
                                                          CreateFakeNodeInfo(node.NodeInfo.Description.obj_id));
                                node.Nodes.Add(proc);
                            }
                            // Each real child follows its parent. A checked parent makes it
                            // checked, a mixed parent gives it the parent's StateBeforeUnknown,
                            // and an unchecked parent leaves it as it was.
                            if (parent != null && node.NodeInfo.Description.base_id.Id != FakeElem)
                            {
                                int parentState = parent.StateImageIndex;
                                if (parentState == 1)
                                {
                                    node.StateImageIndex = 1;
                                }
                                else if (parentState == 2)
                                {
                                    node.StateImageIndex = parent.StateBeforeUnknown;
                                }
                                // Each newly checked mailbox, or each checked child of a root node
                                // when EDB is not in use, raises a counter and publishes the
                                // counters for that node separately.
                                if (node.StateImageIndex == 1)
                                {
                                    if (NodeIsMailbox(node))
                                    {
                                        CheckedMailboxesCount++;
                                        mPublisher.Notify(UGCommand.FillCheckedElementsCount, ConstructCheckedElementsCnt(), "");
                                    }
                                    else if (NodeIsRoot(parent) && !UGController.IsEdbDllInited)
                                    {
                                        CheckedFoldersCount++;
                                        mPublisher.Notify(UGCommand.FillCheckedElementsCount, ConstructCheckedElementsCnt(), "");
                                    }
                                }
                            }
                        }
                        // When a checked parent receives children in the owner-0 tree and the
                        // active tab is Source, the controller is told that checks exist.
                        if (parent != null && parent.StateImageIndex == 1 && RememberChecks && (int)ControlOwned == 0)
                        {
                            var livingTab = mPublisher.Request(UGCommand.GetActivePageControlOwned, null, "");
                            if ((ControlOwned)livingTab == ControlOwned.Source)
                            {
                                mPublisher.Notify(UGCommand.CheckStateInform, true, "");
                            }
                        }
                        // A first node whose id is in TreeRootIdList is expanded right after
                        // insertion.
                        if (TreeRootIdList.Contains(nodes[0].NodeInfo.Description.Id))
                        {
                            nodes[0].Expand();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the UI delegate are logged and swallowed, so the GUID
                        // request and total update below still run.
                        Log(LogType.Error, "ControlAdd error inside delegate 'add'. " + ex.Message + "  " + ex.StackTrace);
                    }
                };
            if (InvokeRequired)
            {
                Invoke(del);
            }
            else
            {
                del();
            }
            
            // In the main EDB tree each added mailbox requests its GUIDs. The first time this
            // happens RootNode is requested as well, and RootGuidRequested stops that from
            // repeating.
            if (NodeIsMailbox(nodes[0]) && UGController.IsEdbDllInited && (int)ControlOwned == 0 && !DialogTree && nodes[0].NodeInfo.Description.Id != Process && nodes[0].NodeInfo.Description.Id != FakeElem)
            {
                foreach (var node in nodes)
                {
                    if (RootGuidRequested)
                    {
                        mPublisher.RequestGuidsByRoot(node);
                    }
                    else
                    {
                        mPublisher.RequestGuidsByRoot(RootNode);
                        mPublisher.RequestGuidsByRoot(node);
                        RootGuidRequested = true;
                    }
                }
            }
            // A top node with an Unknown CountType gets no reported total, so TotalNodesCount
            // grows with what is added: +3 for a batch of three, and nothing for a lone Process or
            // FakeElem node.
            if (parent != null && parent.NodeInfo.CountType == SubView.Unknown && parent.Parent == null)
            {
                if (nodes.Count == 1)
                {
                    if (nodes[0].NodeInfo.Description.Id != FakeElem && nodes[0].NodeInfo.Description.Id != Process)
                    {
                        parent.TotalNodesCount++;
                    }
                }
                else
                {
                    parent.TotalNodesCount += nodes.Count;
                }
            }
        }

        /// <summary>
        /// Counts direct children with the FakeElem or Process id, except those flagged
        /// NoFolderNode; a null node gives 0.
        /// </summary>
        private int FakeNodesCount(UGTreeNode node)
        {
            if (node == null)
            {
                return 0;
            }
            int count = 0;
            foreach (var item in node.Nodes)
            {
                var child = item as UGTreeNode;
                if (child != null && (child.NodeInfo.Description.obj_id.Id == FakeElem || child.NodeInfo.Description.obj_id.Id == Process))
                {
                    if (!child.NodeInfo.NoFolderNode) count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Runs on the UI thread and does nothing when the text is already equal. If the node or
        /// one of its descendants is selected, or the owner value is positive, the text is replaced
        /// in place. Otherwise the node is removed and added again under its parent, so Sorted
        /// places it by its new text, and a top-level node keeps its old text. Errors are logged
        /// and rethrown.
        /// </summary>
        private void ModifyNodeText(UGTreeNode node, string text)
        {
            EmptyDel del = () =>
                {
                    try
                    {
                        if (String.Equals(node.Text, text, StringComparison.CurrentCulture))
                        {
                            return;
                        }
                        bool expandNodeCounter = false;
                        if (node.IsSelected)
                        {
                            expandNodeCounter = true;
                        }
                        else if (IsChildNodeSelected(node))
                        {
                            expandNodeCounter = true;
                        }
                        if (expandNodeCounter || ControlOwned > 0)
                        {
                            node.Text = text;
                        }
                        else
                        {
                            var parent = node.Parent;
                            if (parent != null)
                            {
                                node.Remove();
                                node.Text = text;
                                parent.Nodes.Add(node);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.Error, "ModifyNodeText error: " + ex.Message + "; " + ex.StackTrace);
                        throw;
                    }
                };
            // Nothing changes when no controller is set or when a Source tree is stopping.
            if (mPublisher != null)
            {
                if (!mPublisher.NeedStopActions || ControlOwned != ControlOwned.Source)
                {
                    if (InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del();
                    }
                }
            }
        }

        /// <summary>
        /// Searches all descendants depth-first. Every child is cast to UGTreeNode, so a child of
        /// another type throws.
        /// </summary>
        private bool IsChildNodeSelected(UGTreeNode parent)
        {
            foreach (var child in parent.Nodes)
            {
                var node = (UGTreeNode)child;
                if (node.IsSelected)
                {
                    return true;
                }
                var result = IsChildNodeSelected(node);
                if (result)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Constant-time lookup by cache key, so only nodes registered through ControlAdd or
        /// AddDrSqlSearchNode can be found.
        /// </summary>
        public UGTreeNode FindNode(BaseId nodeId)
        {
            var key = nodeId.Key;
            if (NodeCache.Contains(key))
            {
                return NodeCache[key];
            }
            return null;
        }

        /// <summary>
        /// Linear scan of the cache that compares only obj_id.Id, so when several roots share an
        /// Id, the first match in the cache's order is returned.
        /// </summary>
        public UGTreeNode FindNode(ulong nodeId)
        {
            foreach (UGTreeNode node in NodeCache)
            {
                if (node.NodeInfo.Description.obj_id.Id == nodeId)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the live tree depth-first in pre-order and matches Id, RootId and SubId of base_id
        /// rather than using the cache.
        /// </summary>
        public UGTreeNode FindNode(BaseId nodeId, TreeNodeCollection nodes, bool useRecursion = true)
        {
            foreach (UGTreeNode node in nodes)
            {
                if (node.NodeInfo.Description.base_id.Id == nodeId.Id && node.NodeInfo.Description.base_id.RootId == nodeId.RootId && node.NodeInfo.Description.base_id.SubId == nodeId.SubId)
                {
                    return node;
                }
                if (useRecursion)
                {
                    var tmpNode = FindNode(nodeId, node.Nodes);
                    if (tmpNode != null)
                    {
                        return tmpNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cached node whose key equals the key of id.Parent, or null.
        /// </summary>
        public UGTreeNode FindParentNodeById(ObjId id)
        {
            var key = id.Parent.Key;
            if (NodeCache.Contains(key))
            {
                return NodeCache[key];
            }
            return null;
        }

        public static ObjId GetObjId(NodeInfo node)
        {
            return node.Description.obj_id;
        }

        /// <summary>
        /// Sets check box hidden.
        /// </summary>
        public void HideCheckBox(UGTreeNode node)
        {
            // Setting state 0 under the state-image mask removes the state image, and with it the
            // checkbox, for this one item. The struct is copied to unmanaged memory because the
            // message takes a pointer, and the finally block frees it even when the send throws; a
            // disposed control is not sent the message.
            var tvItem = new TVITEM
            {
                hItem = node.Handle,
                mask = TVIF_STATE,
                stateMask = TVIS_STATEIMAGEMASK,
                state = 0
            };
            var ptrItem = Marshal.AllocHGlobal(Marshal.SizeOf(tvItem));
            try
            {
                Marshal.StructureToPtr(tvItem, ptrItem, false);
                if (!IsDisposed)
                {
                    Win32.SendMessage(Handle, TVM_SETITEM, IntPtr.Zero, ptrItem);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptrItem);
            }
        }

        /// <summary>
        /// The non-themed branch adds the unchecked, checked and mixed images at indices 0, 1 and
        /// 2, which is the meaning StateImageIndex has throughout this class; the themed branch
        /// draws three images into the same slots. Both branches use 16x16, 32-bit images.
        /// </summary>
        public void CreateStateImageList()
        {
            if (Application.RenderWithVisualStyles)
            {
                // If no theme can be opened, the method returns without setting StateImageList.
                // While that list is still null, the check-changing methods return early.
                if (NativeMethods.IsThemeActive() == 1 && _themePtr == IntPtr.Zero)
                {
                    _themePtr = NativeMethods.OpenThemeData(Handle, "Button");
                }
                if (_themePtr == IntPtr.Zero)
                {
                    return;
                }
                StateImageList = new ImageList
                    {
                        ColorDepth = ColorDepth.Depth32Bit,
                        ImageSize = new Size(16, 16),
                        TransparentColor = Color.Transparent
                    };
                var checkImage = new Bitmap(StateImageList.ImageSize.Width, StateImageList.ImageSize.Height);
                using (var gfx = Graphics.FromImage(checkImage))
                {
                    var rect1 = new Rectangle(0, 0, checkImage.Width, checkImage.Height);
                    var rectToDraw = new RECT(rect1);
                    StateImageList.Images.Clear();

                    // The HDC is taken and released around each native draw, because the Graphics
                    // cannot be used while its HDC is held; each state is drawn onto checkImage
                    // and then added.
                    IntPtr handle = gfx.GetHdc();
                    // Блок состояний чекбокса
                    NativeMethods.DrawThemeBackground(_themePtr, handle, 3, 1, ref rectToDraw, ref rectToDraw);
                    gfx.ReleaseHdc(handle);
                    StateImageList.Images.Add(checkImage);

                    handle = gfx.GetHdc();
                    NativeMethods.DrawThemeBackground(_themePtr, handle, 3, 5, ref rectToDraw, ref rectToDraw);
                    gfx.ReleaseHdc(handle);
                    StateImageList.Images.Add(checkImage);

                    handle = gfx.GetHdc();
                    NativeMethods.DrawThemeBackground(_themePtr, handle, 3, 9, ref rectToDraw, ref rectToDraw);
                    gfx.ReleaseHdc(handle);
                    StateImageList.Images.Add(checkImage);
                }
                _isThemeOpened = true;
            }
            else
            {
                StateImageList = new ImageList
                    {
                        ColorDepth = ColorDepth.Depth32Bit,
                        ImageSize = new Size(16, 16),
                        TransparentColor = Color.Transparent
                    };
                StateImageList.Images.Add(Images.CheckboxUnchecked);
                StateImageList.Images.Add(Images.CheckboxChecked);
                StateImageList.Images.Add(Images.CheckboxMixed);
            }
        }

        /// <summary>
        /// Skips background erasing.
        /// </summary>
        protected override void WndProc(ref Message messg)
        {
            // WM_ERASEBKGND is dropped without calling base, so the background is not erased
            // before the buffered paint. Exceptions from base processing are logged and not
            // rethrown.
            try
            {
                const int WM_ERASEBKGND = 0x14;
                if (messg.Msg == WM_ERASEBKGND)
                {
                    return;
                }
                base.WndProc(ref messg);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "WndProc error. " + ex.Message + "  " + ex.StackTrace);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The pressed node is stored so that OnMouseClick can ignore a click whose press and
            // release land on different nodes.
            MouseDownNode = GetNodeAt(e.Location);
            base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // process only if the click is on the item checkbox
            try
            {
                // Base handling runs first; trees marked FromES then skip all check handling.
                base.OnMouseClick(e);
                if (FromES)
                {
                    return;
                }

                // The hit test uses the current cursor position, converted to client coordinates,
                // rather than e.Location.
                var hitTestInfo = new TV_HITTESTINFO
                                      {
                                          pt = PointToClient(MousePosition)
                                      };
                TreeNode hitNode = GetNodeAt(hitTestInfo.pt);
                if (hitNode != MouseDownNode)
                {
                    return;
                }

                // This message fills hitTestInfo.flags, which the next condition tests.
                Win32.SendMessage(Handle, (TreeViewMessages.TV_FIRST + 17), 0, ref hitTestInfo);
                // A click on the state image toggles the check. In dialog trees, a left click on
                // the node icon toggles it too.
                if ((hitTestInfo.flags & TreeViewHitTestInfoFlags.OnItemStateImage) == TreeViewHitTestInfoFlags.OnItemStateImage || (((hitTestInfo.flags & TreeViewHitTestInfoFlags.OnItemIcon) == TreeViewHitTestInfoFlags.OnItemIcon) && DialogTree && e.Button == MouseButtons.Left))
                {
                    if (hitNode != null && mPublisher != null)
                    {
                        Log(LogType.Debug, String.Format("Check changed: {0}", hitNode.FullPath));
                        SetNextState(hitNode);
                        // Shift-click extends the change from the last changed node;
                        // _lastChangedNode then becomes the anchor for the next shift-click.
                        if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                        {
                            SetStateForShiftNodes(hitNode);
                        }
                        _lastChangedNode = hitNode;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// First unchecks the first top node, which unchecks the whole tree through SetChildStates,
        /// then checks every sibling from the clicked node to the anchor by Index. For example,
        /// with the anchor at Index 2 and a click at Index 5, nodes 5, 4, 3 and 2 are checked by
        /// walking PrevNode. Index is a position among siblings, and the walk stops at the end of
        /// the collection.
        /// </summary>
        private void SetStateForShiftNodes(TreeNode node)
        {
            if (_lastChangedNode != null)
            {
                SetNodeState(node.TreeView.Nodes[0], false);
                TreeNode tNode;
                if (node.Index <= _lastChangedNode.Index)
                {
                    tNode = node;
                    while (tNode.Index <= _lastChangedNode.Index)
                    {
                        SetNodeState(tNode, true);
                        tNode = tNode.NextNode;
                        if (tNode == null)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    tNode = node;
                    while (tNode.Index >= _lastChangedNode.Index)
                    {
                        SetNodeState(tNode, true);
                        tNode = tNode.PrevNode;
                        if (tNode == null)
                        {
                            return;
                        }
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Space toggles the selected node, and SetNextState returns at once when nothing is
            // selected. Tab reaches this handler only because IsInputKey accepts it.
            base.OnKeyDown(e);
            try
            {
                if (e.KeyCode == Keys.Space)
                {
                    SetNextState(SelectedNode);
                }
                else if (e.KeyCode == Keys.Tab && mPublisher != null)
                {
                    // In the main Destination tree, Tab toggles the list panel while the ES item
                    // list is visible, and otherwise moves focus to the tree of the active tab.
                    if (ControlOwned == ControlOwned.Destination && !DialogTree)
                    {
                        var isListVisible = (bool)mPublisher.Request(UGCommand.IsEsItemListVisible, null, "");
                        if (isListVisible)
                        {
                            var collapsed = (bool)mPublisher.Request(UGCommand.ListViewPanelCollapsed, null, ControlOwned.ToString());
                            mPublisher.Notify(collapsed ? UGCommand.ListViewPanelExpand : UGCommand.ListViewPanelCollapse, null, ControlOwned.ToString());
                            return;
                        }
                        var ownedTab = (ControlOwned)mPublisher.Request(UGCommand.GetActivePageControlOwned, null, "");
                        mPublisher.Notify(UGCommand.FocusTree, null, ownedTab.ToString());
                        return;
                    }
                    if (!DialogTree)
                    {
                        var collapsed = (bool)mPublisher.Request(UGCommand.ListViewPanelCollapsed, null, ControlOwned.ToString());
                        mPublisher.Notify(collapsed ? UGCommand.ListViewPanelExpand : UGCommand.ListViewPanelCollapse, null, ControlOwned.ToString());
                        return;
                    }
                    // In dialog trees, Tab moves focus to the form's second control, if the form
                    // has one.
                    var activeForm = FindForm();
                    if (activeForm != null)
                    {
                        if (activeForm.Controls.Count > 1)
                        {
                            activeForm.Controls[1].Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnKeyDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recursive accumulator for the checked elements; SetParentState calls ClearCheckedCount
        /// before the top-level call. A checked node adds its id to rec.Items and its counts, and
        /// is not descended into, because its whole subtree is covered. A mixed node adds its item
        /// counts and then visits its children, and an unchecked node adds nothing.
        /// </summary>
        public void FillCheckedElementsList(Recover rec, UGTreeNode node, bool save = false)
        {
            if (node.StateImageIndex == 1)
            {
                rec.Items.Add(node.NodeInfo.Description.obj_id);
                ++CheckedNodesCount;
                // Without SQL, a checked mailbox or folder counts as one. A checked root adds its
                // mailbox children under EDB, or its TotalNodesCount as folders otherwise.
                if (!UGController.IsSqlDllInited)
                {
                    if (NodeIsMailbox(node))
                    {
                        CheckedMailboxesCount++;
                    }
                    else if (NodeIsFolder(node))
                    {
                        CheckedFoldersCount++;
                    }
                    else if (NodeIsRoot(node))
                    {
                        if (UGController.IsEdbDllInited)
                        {
                            CheckedMailboxesCount += GetMailboxesCount(node);
                        }
                        else
                        {
                            CheckedFoldersCount += node.TotalNodesCount;
                        }
                    }
                }
                else
                {
                    // In the SQL Source tree, the top node adds the TotalNodesCount of each child,
                    // a first-level node adds its own TotalNodesCount, and deeper nodes add one
                    // each. Other SQL owners add every descendant's id through
                    // CalculateSqlSearchTab.
                    if (ControlOwned == ControlOwned.Source)
                    {
                        if (node.Parent == null)
                        {
                            foreach (UGTreeNode child in node.Nodes)
                            {
                                CheckObjectsCount += child.TotalNodesCount;
                            }
                        }
                        else
                        {
                            if (IsFirstLevelNode(node))
                            {
                                CheckObjectsCount += node.TotalNodesCount;
                            }
                            else
                            {
                                CheckObjectsCount++;
                            }
                        }
                    }
                    else
                    {
                        CalculateSqlSearchTab(rec, node);
                    }
                }
            }
            else if (node.StateImageIndex == 2)
            {
                if (NodeIsMailbox(node))
                {
                    ThirdStateMailboxesCount++;
                }
                // A mixed node that was checked earlier, has no loaded items and counts all of
                // them as checked is handled from its totals. With save, the node is queued and
                // its items are requested through the controller with the filter reset; without
                // save, its CheckedItemsCount is added directly.
                if (AllNotRequestedItemsCheckInUnknownNodeState(node))
                {
                    if (save)
                    {
                        mPublisher.RequestItemsNodesList.Add(node);
                        mPublisher.NeedSetFilter = false;
                        mPublisher.SetFilter(0, node.NodeInfo.ObjectSource);
                        mPublisher.GetItems(node.NodeInfo.Description.obj_id, ObjectSourcesTypes.All);
                    }
                    else
                    {
                        CheckedItemsCount += (int)node.CheckedItemsCount;
                    }
                }
                else
                {
                    // A formerly checked node in the SQL Source tree counts its items as total
                    // minus the unchecked ones and records the exclusions. Otherwise the checked
                    // item ids are appended to rec.Items.
                    if (UGController.IsSqlDllInited && ControlOwned == ControlOwned.Source && node.StateBeforeUnknown == 1)
                    {
                        CheckedItemsCount += CalculateUnknownCheckItemsCount(node, rec.ExcludeItems);
                    }
                    else
                    {
                        CheckedItemsCount += CalculateCheckItemsCount(node, rec.Items);
                    }

                }
                foreach (var child in node.Nodes)
                {
                    var childNode = (UGTreeNode)child;
                    FillCheckedElementsList(rec, childNode, save);
                }
            }
        }

        /// <summary>
        /// Returns 0 at once when the node has no checked items. The Source tree appends the ids
        /// from GetCheckedItemsList. Other trees start from the id list and add each item checked
        /// in the controller's search map that is not yet in it. For example, 3 ids plus 4 checked
        /// map entries, 2 of them already listed, gives 5.
        /// </summary>
        private int CalculateCheckItemsCount(UGTreeNode node, List<ObjId> ids)
        {
            var count = 0;
            if (node.CheckedItemsCount == 0)
            {
                return count;
            }
            if (ControlOwned == ControlOwned.Source)
            {
                var checkedItemsList = UserControls.UGTreeControl.GetCheckedItemsList(node, ControlOwned, mPublisher);
                ids.AddRange(checkedItemsList);
                count = checkedItemsList.Count;
            }
            else
            {
                var checkedItemsIdsList = UserControls.UGTreeControl.GetCheckedItemsIdsList(node, ControlOwned, mPublisher);
                count = checkedItemsIdsList.Count;
                if (mPublisher != null)
                {
                    var nodes = (Dictionary<DataId, Dictionary<ObjId, bool>>)mPublisher.Request(UGCommand.GetSearchNodesCheckList, null, ControlOwned.ToString());
                    if (nodes == null)
                    {
                        return count;
                    }
                    // The map is shared with the controller, so it is locked while it is read.
                    lock (nodes)
                    {
                        var key = new DataId
                        {
                            Id = node.NodeInfo.Description.obj_id.Id,
                            SubId = node.NodeInfo.Description.obj_id.SubId,
                            RootId = node.NodeInfo.Description.obj_id.RootId
                        };
                        if (nodes.ContainsKey(key))
                        {
                            var nodeItems = nodes[key];
                            foreach (var itemId in nodeItems.Keys)
                            {
                                if (nodeItems[itemId] && !checkedItemsIdsList.Contains(UGController.ConstructItemIdFromObjId(itemId)))
                                {
                                    count++;
                                    ids.Add(itemId);
                                    checkedItemsIdsList.Add(UGController.ConstructItemIdFromObjId(itemId));
                                }
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// For example, a TotalItemsCount of 50 with 3 loaded items unchecked returns 47 and
        /// appends those 3 ids to excludeList. A negative total is treated as 0 before the
        /// subtraction.
        /// </summary>
        private int CalculateUnknownCheckItemsCount(UGTreeNode node, List<ObjId> excludeList)
        {
            var uncheckedItemsList = new List<ObjId>();
            lock (node.NodeInfo.Items)
            {
                foreach (var item in node.NodeInfo.Items.Values)
                {
                    if (!item.Checked)
                    {
                        uncheckedItemsList.Add(item.Description.obj_id);
                    }
                }
            }
            excludeList.AddRange(uncheckedItemsList);
            return Math.Max((int)node.TotalItemsCount, 0) - uncheckedItemsList.Count;
        }

        /// <summary>
        /// Adds every descendant's id in pre-order and returns how many were added.
        /// </summary>
        private int CalculateSqlSearchTab(Recover rec, UGTreeNode node)
        {
            var count = 0;
            foreach (UGTreeNode child in node.Nodes)
            {
                rec.Items.Add(child.NodeInfo.Description.obj_id);
                count++;
                count += CalculateSqlSearchTab(rec, child);
            }
            return count;
        }

        /// <summary>
        /// Recomputes the state of the sender's parent, or of the sender itself when
        /// setThisNodeState is set, from its children and item counts, reports it, and recurses
        /// upward. When the climb reaches a node with no parent and RememberChecks is set, no state
        /// is changed; the counters are rebuilt for the whole tree and published instead.
        /// </summary>
        public void SetParentState(UGTreeNode sender, bool setThisNodeState = false)
        {
            if (sender == null)
            {
                return;
            }
            // A top node whose state is not unchecked gets its counters rebuilt by
            // FillCheckedElementsList; CheckStateInform reports whether any check exists.
            if (RememberChecks && sender.Parent == null)
            {
                if (sender.StateImageIndex > 0)
                {
                    if ((int)ControlOwned >= 0)
                    {
                        mPublisher.Notify(UGCommand.CheckStateInform, true, "");
                    }
                    ClearCheckedCount();
                    var rec = new Recover();
                    FillCheckedElementsList(rec, sender);
                }
                else
                {
                    ClearCheckedCount();
                    if ((int)ControlOwned >= 0)
                    {
                        mPublisher.Notify(UGCommand.CheckStateInform, false, "");
                    }
                }
                var args = ConstructCheckedElementsCnt();
                mPublisher.Notify(UGCommand.FillCheckedElementsCount, args, "");
                return;
            }
            var parent = !setThisNodeState ? sender.Parent as UGTreeNode : sender;
            if (parent == null)
            {
                return;
            }

            // allChildsChecked turns false on any child in state 0 or 2, and oneChildChecked turns
            // true on any child that is not 0. For example, children in states 1, 1 and 2 give
            // false and true, and no children give true and false.
            var allChildsChecked = true;
            var oneChildChecked = false;
            foreach (TreeNode child in parent.Nodes)
            {
                if (child.StateImageIndex == 0 || child.StateImageIndex == 2)
                {
                    allChildsChecked = false;
                }
                if (child.StateImageIndex != 0)
                {
                    oneChildChecked = true;
                }
            }

            // For a node without child nodes whose item count is known, the items decide, and the
            // state is applied at once. For example, 10 of 10 checked gives 1, 4 of 10 gives 2,
            // and 0 gives 0.
            if (parent.Nodes.Count == 0 && parent.ItemsCountGot)
            {
                if (parent.CheckedItemsCount == parent.TotalItemsCount)
                {
                    allChildsChecked = true;
                    oneChildChecked = false;
                    MethodInvoker del = () =>
                        {
                            parent.StateImageIndex = 1;
                        };
                    if (InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del();
                    }
                }
                else if (parent.CheckedItemsCount > 0 && parent.CheckedItemsCount < parent.TotalItemsCount)
                {
                    oneChildChecked = true;
                    allChildsChecked = false;
                    MethodInvoker del = () =>
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        };
                    if (InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del();
                    }
                }
                else
                {
                    oneChildChecked = false;
                    allChildsChecked = false;
                    MethodInvoker del = () =>
                        {
                            parent.StateImageIndex = 0;
                        };
                    if (InvokeRequired)
                    {
                        Invoke(del);
                    }
                    else
                    {
                        del();
                    }
                }
            }
            // A lone FakeElem child means the children are not loaded yet, so it counts as neither
            // checked nor unchecked.
            if (parent.Nodes.Count == 1)
            {
                var node = parent.Nodes[0] as UGTreeNode;
                if (node != null && node.NodeInfo.Description.obj_id.Id == FakeElem)
                {
                    allChildsChecked = false;
                    oneChildChecked = false;
                }
            }
            // A top node takes its state from the two flags alone, without reporting to the
            // controller. The recursive call then runs the counter rebuild above.
            if (parent.Parent == null)
            {
                MethodInvoker del = () =>
                    {
                        if (allChildsChecked)
                        {
                            parent.StateImageIndex = 1;
                        }
                        else if (oneChildChecked)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                        else
                        {
                            parent.StateImageIndex = 0;
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
                SetParentState(parent);
                return;
            }

            // The node becomes unchecked when no child is checked and no item is checked; a
            // CheckedItemsCount of -1 also counts as none.
            if ((!allChildsChecked || parent.TotalNodesCount == 0) && !oneChildChecked
                && (parent.CheckedItemsCount == 0 || parent.CheckedItemsCount == -1))
            {
                MethodInvoker del = () =>
                    {
                        parent.StateImageIndex = 0;
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            else if (allChildsChecked || !parent.AllNodesGot)
            {
                MethodInvoker del = () =>
                    {
                        if (parent.CheckedItemsCount == parent.TotalItemsCount || (parent.TotalItemsCount == -1 && parent.ItemsCountGot))
                        {
                            if (parent.AllNodesGot)
                            {
                                parent.StateImageIndex = 1;
                            }
                            else
                            {
                                parent.StateBeforeUnknown = parent.StateImageIndex;
                                parent.StateImageIndex = 2;
                            }
                        }
                        else
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                        if (!allChildsChecked && parent.ItemsCount != parent.TotalItemsCount)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            else
            {
                // Otherwise the node is mixed when some child or some item is checked, and
                // unchecked when none is.
                MethodInvoker del = () =>
                    {
                        if (oneChildChecked || parent.CheckedItemsCount > 0)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                        else
                        {
                            parent.StateImageIndex = 0;
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            // The new state is reported first; a mixed state is dropped by SendNodeCheckState
            // because its flag is off. The recursion then moves one level up.
            SendNodeCheckState(parent, parent.StateImageIndex);
            SetParentState(parent);
        }

        /// <summary>
        /// LightMode version of SetParentState. It has the same child and item rules, but no leaf
        /// item case, no FakeElem rule, no counter rebuild at the top and no controller report; the
        /// recursion stops at the first node without a parent.
        /// </summary>
        private void SetParentStateLight(UGTreeNode sender)
        {
            if (sender == null)
            {
                return;
            }
            var parent = sender.Parent as UGTreeNode;
            if (parent == null)
            {
                return;
            }
            var allChildsChecked = true;
            var oneChildChecked = false;
            foreach (TreeNode child in parent.Nodes)
            {
                if (child.StateImageIndex == 0 || child.StateImageIndex == 2)
                {
                    allChildsChecked = false;
                }
                if (child.StateImageIndex != 0)
                {
                    oneChildChecked = true;
                }
            }

            if (allChildsChecked || !parent.AllNodesGot)
            {
                MethodInvoker del = () =>
                    {
                        if (parent.CheckedItemsCount == parent.TotalItemsCount || (parent.TotalItemsCount == -1 && parent.ItemsCountGot))
                        {
                            if (parent.AllNodesGot)
                            {
                                parent.StateImageIndex = 1;
                            }
                            else
                            {
                                parent.StateBeforeUnknown = parent.StateImageIndex;
                                parent.StateImageIndex = 2;
                            }
                        }
                        else
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                        if (!allChildsChecked && parent.ItemsCount != parent.TotalItemsCount)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            else
            {
                MethodInvoker del = () =>
                    {
                        if (oneChildChecked || parent.CheckedItemsCount > 0)
                        {
                            parent.StateBeforeUnknown = parent.StateImageIndex;
                            parent.StateImageIndex = 2;
                        }
                        else
                        {
                            parent.StateImageIndex = 0;
                        }
                    };
                if (InvokeRequired)
                {
                    Invoke(del);
                }
                else
                {
                    del();
                }
            }
            SetParentStateLight(parent);
        }

        /// <summary>
        /// Sets checkState on every descendant. Fake nodes and their subtrees are skipped. A node
        /// with StateImageIndex -1 keeps that value, but its descendants are still updated.
        /// </summary>
        private void SetChildStates(TreeNode parent, int checkState)
        {
            foreach (var child in parent.Nodes)
            {
                var node = child as UGTreeNode;
                if (node != null)
                {
                    if (node.IsFake)
                    {
                        continue;
                    }
                    if (node.StateImageIndex != -1)
                    {
                        node.StateImageIndex = checkState;
                    }
                    SetChildStates(node, checkState);
                }
            }
        }

        /// <summary>
        /// Clears the check on node without touching its children. Nothing happens if the node is
        /// already unchecked, or is mixed and was unchecked before. The node becomes mixed with
        /// StateBeforeUnknown 0 when any direct child is still checked or mixed, and unchecked
        /// otherwise. Mixed is reported too, because useUnknownState is true.
        /// </summary>
        public void UnselectExportedNode(UGTreeNode node)
        {
            lock (LockCheckObj)
            {
                if (!EnableCheckBoxProcessing || StateImageList == null || node == null || node.StateImageIndex == 0 || (node.StateImageIndex == 2 && node.StateBeforeUnknown == 0))
                {
                    return;
                }
                var hasChecked = false;
                foreach (TreeNode item in node.Nodes)
                {
                    if (item.StateImageIndex > 0)
                    {
                        hasChecked = true;
                        break;
                    }
                }
                var oldState = node.StateImageIndex;
                var newState = 0;
                if (hasChecked)
                {
                    node.StateImageIndex = 2;
                    node.StateBeforeUnknown = 0;
                    newState = 2;
                }
                else
                {
                    node.StateImageIndex = 0;
                }
                if ((int)ControlOwned > 0 && !UGController.IsSqlDllInited)
                {
                    SetStateForSearchNode(node, oldState, newState);
                }
                SendNodeCheckState(node, newState, true);
                SetParentState(node);
            }
        }

        /// <summary>
        /// Toggles the node: 0 becomes 1, and 1 or 2 becomes 0, so clicking a mixed box clears it.
        /// The search-node counts, the children, the controller report and the ancestors are then
        /// updated in that order.
        /// </summary>
        public void SetNextState(TreeNode node)
        {
            lock (LockCheckObj)
            {
                if (!EnableCheckBoxProcessing || StateImageList == null || node == null)
                {
                    return;
                }
                var oldState = node.StateImageIndex;
                var newState = 1;
                if (oldState != 0)
                {
                    newState = 0;
                }
                node.StateImageIndex = newState;
                if ((int) ControlOwned > 0 && !UGController.IsSqlDllInited)
                {
                    SetStateForSearchNode(node, oldState, newState);
                }
                SetChildStates(node, newState);
                if (!LightMode)
                {
                    SendNodeCheckState((UGTreeNode) node, newState);
                }
                if (!LightMode)
                {
                    SetParentState(node as UGTreeNode, false);
                }
                else
                {
                    SetParentStateLight(node as UGTreeNode);
                }
            }
        }

        /// <summary>
        /// Sets an explicit state and does nothing when it is unchanged; setting a mixed node to
        /// checked moves it from 2 to 1.
        /// </summary>
        public void SetNodeState(TreeNode node, bool isChecked)
        {
            lock (LockCheckObj)
            {
                if (!EnableCheckBoxProcessing || StateImageList == null || node == null)
                {
                    return;
                }
                int oldState = node.StateImageIndex;
                int newState = isChecked ? 1 : 0;
                if (oldState != newState)
                {
                    node.StateImageIndex = newState;
                    if ((int)ControlOwned > 0 && !UGController.IsSqlDllInited)
                    {
                        SetStateForSearchNode(node, oldState, newState);
                    }
                    SetChildStates(node, newState);
                    if (!LightMode)
                    {
                        SendNodeCheckState((UGTreeNode)node, newState);
                    }
                    if (!LightMode)
                    {
                        SetParentState(node as UGTreeNode, false);
                    }
                    else
                    {
                        SetParentStateLight(node as UGTreeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the change in checked item count to every ancestor. From unchecked or checked,
        /// the node's TotalItemsCount is added or removed. From mixed, checking adds only the
        /// unchecked rest, and unchecking removes CheckedItemsCount. For example, a total of 20
        /// with 5 checked, going from mixed to checked, adds 15 to each ancestor.
        /// </summary>
        private void SetStateForSearchNode(TreeNode node, int oldState, int newState)
        {
            var parent = (UGTreeNode)node.Parent;
            var tNode = (UGTreeNode)node;

            while (parent != null)
            {
                if (oldState != 2)
                {
                    if (newState == 1)
                    {
                        parent.CheckedItemsCount += tNode.TotalItemsCount;
                    }
                    if (newState == 0)
                    {
                        parent.CheckedItemsCount -= tNode.TotalItemsCount;
                    }
                }
                else
                {
                    if (newState == 1)
                    {
                        parent.CheckedItemsCount += tNode.TotalItemsCount - tNode.CheckedItemsCount;
                    }
                    if (newState == 0)
                    {
                        parent.CheckedItemsCount -= tNode.CheckedItemsCount;
                    }
                }
                parent = (UGTreeNode)parent.Parent;
            }
        }

        /// <summary>
        /// Nothing is sent when checks are not remembered, when the state is mixed without
        /// useUnknownState, or when the node is null. The node and all its non-fake descendants get
        /// CheckedItemsCount set to the total, or to 0. Each loaded item whose Checked value
        /// differs is flipped and listed; one NodeCheckChanged then carries every node.
        /// </summary>
        private void SendNodeCheckState(UGTreeNode parentNode, int state, bool useUnknownState = false)
        {
            if (!RememberChecks || (state == 2 && !useUnknownState) || parentNode == null)
            {
                return;
            }
            // A mixed state sent with useUnknownState is treated as unchecked for counts and
            // items.
            bool check = state == 1;
            var nodeList = new List<UGTreeNode> { parentNode };
            nodeList.AddRange(GetChildList(parentNode));

            var checkList = new List<NodeCheckChangedEnum>();
            foreach (var node in nodeList)
            {
                if (check)
                {
                    node.NodeInfo.UnselectItems.Clear();
                    node.CheckedItemsCount = node.TotalItemsCount;
                }
                else
                {
                    node.CheckedItemsCount = 0;
                }
                var items = new Dictionary<DataId, ObjId>();
                lock (node.NodeInfo.Items)
                {
                    foreach (var itemId in node.NodeInfo.Items.Keys)
                    {
                        var itemInfo = node.NodeInfo.Items[itemId];
                        if (!check.Equals(itemInfo.Checked))
                        {
                            itemInfo.Checked = check;
                            items.Add(itemInfo.Description.Key, itemInfo.Description.obj_id);
                        }
                    }
                }
                var nodeCheck = new NodeCheckChangedEnum
                {
                    ObjId = node,
                    State = state,
                    ChangedItems = items
                };
                checkList.Add(nodeCheck);
            }
            mPublisher.Notify(UGCommand.NodeCheckChanged, checkList, ControlOwned.ToString());
        }

        /// <summary>
        /// Gets check box state of the node.
        /// </summary>
        public int GetCheck(UGTreeNode node)
        {
            // Returns 1 only when both counts are positive and equal, so a node with 0 of 0 items
            // gives 0.
            if (node != null && node.CheckedItemsCount == node.TotalItemsCount && node.CheckedItemsCount > 0 && node.TotalItemsCount > 0)
            {
                return 1;
            }
            return 0;
        }

        public int GetStateImageIndex(UGTreeNode node)
        {
            return node != null ? node.StateImageIndex : 0;
        }

        /// <summary>
        /// Setting null first makes the next assignment a real change even when node is already
        /// selected.
        /// </summary>
        public void SelectNode(UGTreeNode node, bool resetSelection = true)
        {
            if (resetSelection)
            {
                SelectedNode = null;
            }
            SelectedNode = node;
        }

        /// <summary>
        /// Every node that has children has its expanded state saved before RecreateHandle and
        /// reapplied after it; the node is then selected. Nothing happens when nodeId is not in the
        /// cache.
        /// </summary>
        public void SelectNode(BaseId nodeId)
        {
            var node = FindNode(nodeId);
            if (node != null)
            {
                var state = GetTreeState(Nodes);
                RecreateHandle();
                RestoreTreeState(Nodes, state);
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Records IsExpanded for each node that has children, at any depth, keyed by the node
        /// object.
        /// </summary>
        private Dictionary<TreeNode, bool> GetTreeState(TreeNodeCollection nodes)
        {
            var state = new Dictionary<TreeNode, bool>();
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Nodes.Count > 0)
                {
                    state.Add(nodes[i], nodes[i].IsExpanded);
                    foreach (var item in GetTreeState(nodes[i].Nodes))
                    {
                        state.Add(item.Key, item.Value);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Nodes missing from treeState keep their current state, but their children are still
        /// visited.
        /// </summary>
        private void RestoreTreeState(TreeNodeCollection nodes, Dictionary<TreeNode, bool> treeState)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Nodes.Count > 0)
                {
                    if (treeState.ContainsKey(nodes[i]))
                    {
                        if (treeState[nodes[i]])
                        {
                            nodes[i].Expand();
                        }
                        else
                        {
                            nodes[i].Collapse();
                        }
                    }
                    RestoreTreeState(nodes[i].Nodes, treeState);
                }
            }
        }

        /// <summary>
        /// Always reads SelectedNode through the Invoke wrapper, so it can be called from any
        /// thread.
        /// </summary>
        public UGTreeNode GetSelectedNode()
        {
            UGTreeNode res = null;
            MethodInvoker del = () => res = (UGTreeNode)SelectedNode;
            Invoke(del);
            return res;
        }

        /// <summary>
        /// Clears loaded items and ItemsCount on the node and all its descendants, while the tree
        /// structure and NodeCache stay as they are.
        /// </summary>
        public void ClearAllNodesCache(UGTreeNode rootNode)
        {
            if (rootNode != null && rootNode.NodeInfo != null)
            {
                if (rootNode.NodeInfo.Items.Count > 0)
                {
                    rootNode.NodeInfo.Items.Clear();
                    rootNode.ItemsCount = 0;
                }
                if (rootNode.Nodes.Count > 0)
                {
                    foreach (var item in rootNode.Nodes)
                    {
                        var node = item as UGTreeNode;
                        ClearAllNodesCache(node);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the parent's Checked flag from hItem's siblings and the parent's loaded
        /// items. bUntickAll stays true only when every one of them counts as checked, and bTickAny
        /// becomes true when any does. Unless bFromList is set, hItem counts with its Checked value
        /// inverted. For example, sibling A checked and hItem B unchecked give parent.Checked =
        /// true. Otherwise the parent becomes mixed, and SetParentState then runs.
        /// </summary>
        public void SetTreeCheckBoxes(UGTreeNode hItem, bool nRoot, bool bFromList)
        {
            if (hItem != null)
            {
                if (nRoot && hItem.Parent != null)
                {
                    var bUntickAll = true;
                    var bTickAny = false;
                    foreach (UGTreeNode item in hItem.Parent.Nodes)
                    {
                        if (bFromList)
                        {
                            if (!item.Checked)
                            {
                                bUntickAll = false;
                            }
                            if (item.Checked)
                            {
                                bTickAny = true;
                            }

                        }
                        else
                        {
                            if (!item.Checked && hItem != item || item.Checked && hItem == item)
                            {
                                bUntickAll = false;
                            }
                            if (!item.Checked && hItem == item || item.Checked && hItem != item)
                            {
                                bTickAny = true;
                            }
                        }
                    }
                    if (hItem.Parent != null)
                    {
                        var parentInfo = ((UGTreeNode)hItem.Parent).NodeInfo;
                        if (parentInfo != null)
                        {
                            lock (parentInfo.Items)
                            {
                                foreach (var item in parentInfo.Items.Values)
                                {
                                    if (item.Checked)
                                    {
                                        bTickAny = true;

                                    }
                                    else bUntickAll = false;
                                }
                            }
                        }
                        if (!bTickAny || bUntickAll)
                            hItem.Parent.Checked = bUntickAll;
                        else
                        {
                            ((UGTreeNode)hItem.Parent).StateBeforeUnknown = hItem.Parent.StateImageIndex;
                            hItem.Parent.StateImageIndex = 2;
                        }
                        SetParentState(hItem);
                    }
                }
            }
        }

        /// <summary>
        /// Allows to use Tab key for tree navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            try
            {
                var node = (UGTreeNode)e.Node;
                // Invisible nodes, nodes being edited and EditedNode are not drawn by this
                // handler.
                if (!node.IsVisible || node.IsEditing || (EditedNode != null && EditedNode == node))
                {
                    return;
                }
                // Focused nodes, and nodes whose BackColor is Highlight, get the highlight fill; a
                // selected node in an unfocused tree gets ControlDark.
                var highlight = (e.State & TreeNodeStates.Focused) != 0 || node.BackColor == SystemColors.Highlight;
                var unfocusedSelected = !highlight && (e.State & TreeNodeStates.Selected) != 0 && !Focused;
                var text = node.Text;
                var textPart1 = String.Empty;
                var textPart2 = String.Empty;
                // The text is split only for real nodes whose Text is longer than their name. For
                // example, "Name (1,200+35)" gives "Name", a gray "(1,200", a green "+35" and then
                // a separately drawn gray ")".
                if (node.Text.Length > node.NodeInfo.Name.Length && node.NodeInfo.Description.Id != FakeElem && node.NodeInfo.Description.Id != Process && node.NodeInfo.Description.Id != NoSearchResults)
                {
                    var name = node.NodeInfo.Name;
                    text = node.Text.Substring(0, name.Length);
                    textPart1 = node.Text.Substring(name.Length);
                    textPart1 = textPart1.TrimStart(' ');
                    if (textPart1.IndexOf('+') != -1)
                    {
                        textPart2 = textPart1.Substring(textPart1.IndexOf('+'));
                        textPart2 = textPart2.TrimEnd(')');
                        textPart1 = textPart1.Substring(0, textPart1.IndexOf('+'));
                    }
                }
                var rectangle = e.Bounds;
                var textSize = TextRenderer.MeasureText(text, e.Node.TreeView.Font);
                // The background width is the sum of the measured parts, so the fill covers the
                // counter as well as the name.
                rectangle.Width = textSize.Width + TextRenderer.MeasureText(textPart1, e.Node.TreeView.Font).Width;
                if (!string.IsNullOrEmpty(textPart2))
                {
                    rectangle.Width += TextRenderer.MeasureText(textPart2, e.Node.TreeView.Font).Width;
                }
                if (highlight)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, rectangle);
                }
                else if (unfocusedSelected)
                {
                    e.Graphics.FillRectangle(SystemBrushes.ControlDark, rectangle);
                }
                var transperentForeColor = e.Node.TreeView.ForeColor;
                var grayForeColor = SystemColors.GrayText;
                var darkGreenForeColor = Color.DarkGreen;
                if (highlight || unfocusedSelected)
                {
                    transperentForeColor = SystemColors.HighlightText;
                    grayForeColor = SystemColors.HighlightText;
                    if (!unfocusedSelected)
                    {
                        darkGreenForeColor = Color.LightGreen;
                    }
                }
                TextRenderer.DrawText(e.Graphics, text, e.Node.TreeView.Font, e.Bounds.Location, transperentForeColor,
                                      TextFormatFlags.NoPrefix);
                if (!string.IsNullOrEmpty(textPart1))
                {
                    var tmpPoint = e.Bounds.Location;
                    // The -3 and -6 shifts pull each part left against the one drawn before it.
                    tmpPoint.X += TextRenderer.MeasureText(text, e.Node.TreeView.Font,
                                                           new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPrefix)
                        .Width - 3;
                    TextRenderer.DrawText(e.Graphics, textPart1, e.Node.TreeView.Font, tmpPoint, grayForeColor);
                    if (!string.IsNullOrEmpty(textPart2))
                    {
                        tmpPoint.X += TextRenderer.MeasureText(textPart1, e.Node.TreeView.Font).Width - 6;
                        TextRenderer.DrawText(e.Graphics, textPart2, e.Node.TreeView.Font, tmpPoint, darkGreenForeColor);
                        tmpPoint.X += TextRenderer.MeasureText(textPart2, e.Node.TreeView.Font).Width - 6;
                        TextRenderer.DrawText(e.Graphics, ")", e.Node.TreeView.Font, tmpPoint, grayForeColor);
                    }
                }
            }
            catch
            {
                // Any drawing error falls back to the default drawing for this node.
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// True when the parent's Id is 1, the Root constant; top nodes and null give false.
        /// </summary>
        public static bool IsFirstLevelNode(UGTreeNode node)
        {
            if (node == null || node.Parent == null)
            {
                return false;
            }
            var parent = (UGTreeNode)node.Parent;
            return parent.NodeInfo.Description.Id == 1;
        }

        /// <summary>
        /// This check and the type checks that follow compare obj_id.Type with a NodeType value and
        /// give false for null.
        /// </summary>
        public static bool NodeIsMailbox(UGTreeNode node)
        {
            if (node != null && node.NodeInfo.Description.obj_id.Type == (uint)NodeType.Mailbox)
            {
                return true;
            }
            return false;
        }

        public static bool NodeIsFolder(UGTreeNode node)
        {
            if (node != null && node.NodeInfo.Description.obj_id.Type == (uint)NodeType.Folder)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Server status comes only from membership of the node's Id in ServersIdList, not from its
        /// type.
        /// </summary>
        public bool NodeIsServer(UGTreeNode node)
        {
            if (ServersIdList.Contains(node.NodeInfo.Description.Id))
            {
                return true;
            }
            return false;
        }

        public static bool NodeIsRoot(UGTreeNode node)
        {
            if (node != null && node.NodeInfo.Description.obj_id.Type == (uint)NodeType.Root)
            {
                return true;
            }
            return false;
        }

        public static bool NodeIsTable(UGTreeNode node)
        {
            if (node != null && node.NodeInfo.Description.obj_id.Type == (uint)NodeType.SqlTable)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether node is search node.
        /// </summary>
        public static bool NodeIsSearch(UGTreeNode node)
        {
            return NodeIsSearch(node.NodeInfo);
        }

        /// <summary>
        /// Checks whether node is search node.
        /// </summary>
        public static bool NodeIsSearch(NodeInfo node)
        {
            if (node != null && node.Description.obj_id.Type == (uint)NodeType.SqlSearchTab)
            {
                return true;
            }
            return false;
        }

        public static bool NodeIsTableOrSearch(UGTreeNode node)
        {
            if (node == null)
                return false;
            return NodeIsTable(node) || NodeIsSearch(node);
        }

        /// <summary>
        /// True for a mixed node that was checked before, has no loaded items, has a positive total
        /// with every item counted as checked, and has an injection list whose size differs from
        /// that total. For example, a total of 30, 30 checked, 0 loaded and 0 injected gives true.
        /// </summary>
        public static bool AllNotRequestedItemsCheckInUnknownNodeState(UGTreeNode node)
        {
            if (node.ItemsCount == 0 && node.StateImageIndex == 2 && node.StateBeforeUnknown == 1 && node.TotalItemsCount > 0 && node.NodeInfo.InjectionItemsList.Count != node.TotalItemsCount && node.CheckedItemsCount == node.TotalItemsCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts mailbox nodes among the direct children only.
        /// </summary>
        private int GetMailboxesCount(UGTreeNode node)
        {
            var count = 0;
            foreach (UGTreeNode item in node.Nodes)
            {
                if (NodeIsMailbox(item))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Clear all checked counters.
        /// </summary>
        public void ClearCheckedCount()
        {
            // The six counters reset here are exactly the six that ConstructCheckedElementsCnt
            // copies.
            CheckedItemsCount = 0;
            CheckedNodesCount = 0;
            CheckedFoldersCount = 0;
            CheckedMailboxesCount = 0;
            ThirdStateMailboxesCount = 0;
            CheckObjectsCount = 0;
        }

        /// <summary>
        /// Returns a snapshot of the counters at the time of the call; later changes do not reach
        /// it.
        /// </summary>
        public CheckedElementsCnt ConstructCheckedElementsCnt()
        {
            var res = new CheckedElementsCnt
                          {
                              CheckedNodes = CheckedNodesCount,
                              CheckedItemes = CheckedItemsCount,
                              CheckedMailboxes = CheckedMailboxesCount,
                              CheckedFolders = CheckedFoldersCount,
                              ThirdstateMailboxes = ThirdStateMailboxesCount,
                              CheckObjects = CheckObjectsCount
                          };
            return res;
        }

        /// <summary>
        /// Checks if any mailbox node of the tree is expanded.
        /// </summary>
        public bool ContainsCollapsedMailboxes()
        {
            // Only the children of the first top node are checked, and the result is true at the
            // first expanded one.
            if (Nodes.Count > 0)
            {
                foreach (TreeNode child in Nodes[0].Nodes)
                {
                    if (child.IsExpanded)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists all descendants in pre-order, skipping fake nodes together with their subtrees.
        /// </summary>
        private static IEnumerable<UGTreeNode> GetChildList(UGTreeNode parentNode)
        {
            var res = new List<UGTreeNode>();
            foreach (UGTreeNode child in parentNode.Nodes)
            {
                if (!child.IsFake)
                {
                    res.Add(child);
                    res.AddRange(GetChildList(child));
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null when there is no parent and rootNode is false, and returns the existing
        /// node when the id is already cached. The node gets the icon found under its image key,
        /// which is -1 when the key is missing. It always starts checked, but CheckObjectsCount
        /// grows only when the parent is checked.
        /// </summary>
        public UGTreeNode AddDrSqlSearchNode(UGTreeNode parentNode, NodeInfo node, bool rootNode = false, bool selectNode = true)
        {
            if (parentNode == null && !rootNode)
            {
                Log(LogType.Error, "AddDrSqlSearchNode error: can't find parent node.");
                return null;
            }
            var newNode = new UGTreeNode(node.Name, node)
                              {
                                  StateImageIndex = 0
                              };

            var sameNode = FindNode(node.Description.obj_id);
            if (sameNode != null)
            {
                Log(LogType.Error, "AddDrSqlSearchNode error: node already exists.");
                return sameNode;
            }

            // With rootNode true, short-circuiting avoids reading parentNode, which may be null.
            newNode.Checked = !rootNode && parentNode.Checked;
            newNode.ImageIndex = newNode.SelectedImageIndex = ImageList.Images.IndexOfKey("Options/Customization/Icons/Tree/TableSearch");
            newNode.SubnodesCountGot = true;
            newNode.TotalNodesCount = 0;
            newNode.StateImageIndex = 1;
            if (!NodeCache.Contains(newNode.NodeId))
            {
                NodeCache.Add(newNode);
            }
            MethodInvoker del = () =>
                {
                    if (parentNode != null)
                    {
                        parentNode.Nodes.Add(newNode);
                    }
                    else
                    {
                        Nodes.Add(newNode);
                    }
                    if (parentNode != null)
                    {
                        // SkipAfterExpandEvent is raised only while the parent expands and the new
                        // node is selected.
                        SkipAfterExpandEvent = true;
                        parentNode.Expand();
                        if (selectNode)
                        {
                            SelectedNode = newNode;
                        }
                        SkipAfterExpandEvent = false;
                        // The parent's total goes up by one for each search node added here, and
                        // the parent is marked fully loaded.
                        ++parentNode.TotalNodesCount;
                        parentNode.AllNodesGot = true;
                    }
                    if (parentNode != null && parentNode.StateImageIndex == 1)
                    {
                        newNode.StateImageIndex = 1;
                        ++CheckObjectsCount;
                        mPublisher.Notify(UGCommand.FillCheckedElementsCount, ConstructCheckedElementsCnt(), "");
                    }
                };
            if (InvokeRequired)
            {
                Invoke(del);
            }
            else
            {
                del();
            }
            return newNode;
        }

        /// <summary>
        /// The server nodes of the tree.
        /// </summary>
        public IEnumerable<UGTreeNode> ServersList
        {
            // Lazy sequence: each enumeration resolves the ids through the linear FindNode(ulong)
            // and skips ids that are not cached.
            get
            {
                foreach (var id in ServersIdList)
                {
                    var node = FindNode(id);
                    if (node != null)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// The node of the given type and id: among all nodes, or among the top nodes only.
        /// </summary>
        public UGTreeNode FindTypedNode(ObjectType type, BaseId id, bool recursive)
        {
            // Recursive search goes over every cached node at any depth, instead of walking the
            // tree; otherwise only top-level nodes are checked.
            IEnumerable nodes = recursive ? (IEnumerable)NodeCache : Nodes;
            foreach (UGTreeNode node in nodes)
            {
                if (node.NodeInfo.Description.obj_id.Type == (uint)type && node.EqualsId(id))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the node an injection (or a search) created under its parent in this tree, or at the top when it has
        /// none; the node of that id already in the tree is returned as it is.
        /// </summary>
        public UGTreeNode AddExchangeMailboxTreeNode(InjectionNodeStruct ins)
        {
            // Returns null when a SourceNode is given but not found in this tree. A CreatedNode
            // that already sits in a TreeView is copied into a new UGTreeNode with the same text
            // and NodeInfo, because a WinForms node can belong to only one tree. The first node
            // added at the top becomes RootNode.
            var existing = FindNode(ins.CreatedNode.NodeId);
            if (existing != null)
            {
                return existing;
            }
            UGTreeNode parent = null;
            if (ins.SourceNode != null)
            {
                parent = FindNode(ins.SourceNode.NodeId);
                if (parent == null)
                {
                    return null;
                }
            }
            var node = ins.CreatedNode.TreeView == null ? ins.CreatedNode : new UGTreeNode(ins.CreatedNode.Text, ins.CreatedNode.NodeInfo);
            ControlAdd(parent, node, false);
            if (parent == null && RootNode == null)
            {
                RootNode = node;
            }
            return node;
        }

        /// <summary>
        /// The vertical scroll position and TopNode are saved and restored around Sort, and
        /// SkipAfterExpandEvent is raised while it runs.
        /// </summary>
        public void SortTree()
        {
            var vPos = Win32.GetScrollPos(Handle, Orientation.Vertical);
            var topNode = TopNode;
            SkipAfterExpandEvent = true;
            Sort();
            SkipAfterExpandEvent = false;
            TopNode = topNode;
            Win32.SetScrollPos(Handle, Orientation.Vertical, vPos, false);
        }

        /// <summary>
        /// Avoid IDE to delete the method.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // UGTree
            // 
            LineColor = Color.Black;
            ResumeLayout(false);

        }

        /// <summary>
        /// Parameterless delegate taken by the Invoke overload and used by AddProcessingNode and
        /// ModifyNodeText.
        /// </summary>
        public delegate void EmptyDel();
    }
}
