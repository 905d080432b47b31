/*
 * Turns server replies and tree-view events into the contents of the object tree and the
 * notifications that fill the lists, previews and page navigation. The On…Got callbacks act only
 * when the requester id matches this control's ControlOwned text. They add the node to NodeTree,
 * flag its subnodes and counts as already known, and record its id in ServersIdList or
 * TreeRootIdList. Selecting a node runs GetNodeData, which sends a fixed sequence of mPublisher
 * notifications and requests and then rebuilds the shared _selectedNodes set. Expanding a node
 * requests its sub layer at most once, and collapsing a first-level node can drop it from that
 * set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Class represents control which contains object tree
    /// </summary>
    public partial class UGTreeControl : UGContainer
    {
        /// <summary>
        /// Called when a server node got and displays it in tree
        /// </summary>
        /// <param name="server">Info about object</param>
        /// <param name="toElement">Requester id</param>
        public QueryState OnServerNodeGot(NodeInfo server, string toElement)
        {
            try
            {
                // Replies meant for another control are ignored by comparing the requester id with
                // this control's ControlOwned text. Pass is returned on every path, including
                // after a logged exception.
                if (toElement != ControlOwned.ToString())
                {
                    return QueryState.Pass;
                }
                var serverNode = NodeTree.AddElement(server, FromEs);
                // Both image indices get the same value, so the server icon stays the same whether
                // or not the node is selected.
                InvokeIfRequired(() => serverNode.ImageIndex = serverNode.SelectedImageIndex = NodeTree.ServerImageIndex);
                serverNode.ContextMenuStrip = _nodeContextMenu;
                // These three flags mark the node as fully loaded. NodeTree_AfterExpand then skips
                // GetSubLayer for it unless GotWebException is set, and GetNodeData treats its
                // counts as known.
                serverNode.NodesAsked = true;
                serverNode.ItemsCountGot = true;
                serverNode.SubnodesCountGot = true;
                // The check keeps each server id in the list once when the same server is reported
                // again.
                if (!NodeTree.ServersIdList.Contains(server.Description.Id))
                {
                    NodeTree.ServersIdList.Add(server.Description.Id);
                }
                NodeTree.AddProcessingNode(serverNode, ProcessingNodeStatus.Processing);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OnServerNodeGot Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.Pass;
        }

        /// <summary>
        /// Called when a mailbox node got and displays it in tree
        /// </summary>
        /// <param name="mailbox">Info about object</param>
        /// <param name="toElement">Requester id</param>
        public QueryState OnMailboxNodeGot(NodeInfo mailbox, string toElement)
        {
            try
            {
                if (toElement != ControlOwned.ToString())
                {
                    return QueryState.Pass;
                }
                var mailboxNode = NodeTree.AddElement(mailbox, FromEs);
                mailboxNode.ContextMenuStrip = _nodeContextMenu;
                mailboxNode.NodesAsked = true;
                mailboxNode.ItemsCountGot = true;
                mailboxNode.SubnodesCountGot = true;

                // Mailbox ids go into TreeRootIdList, not ServersIdList. NodeTree_AfterExpand
                // never requests a sub layer for an id in this list.
                if (!NodeTree.TreeRootIdList.Contains(mailbox.Description.Id))
                {
                    NodeTree.TreeRootIdList.Add(mailbox.Description.Id);
                }

                NodeTree.AddProcessingNode(mailboxNode, ProcessingNodeStatus.Processing);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OnMailboxNodeGot Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.Pass;
        }

        /// <summary>
        /// Called when new tree root got and displays it in tree
        /// </summary>
        /// <param name="root">Info about object</param>
        /// <param name="toElement">Requester id</param>
        public QueryState OnTreeRootGot(NodeInfo root, string toElement)
        {
            UGTreeNode rootNode;
            try
            {
                if (toElement != ControlOwned.ToString())
                    return QueryState.Pass;
                // The exchange version is requested before the existing-root check. The non-dialog
                // FirstPanel control therefore asks for it on every root reply, even one it then
                // drops.
                if (!IsDialogTree && ControlOwned == ControlOwned.FirstPanel)
                {
                    mPublisher.GetExchangeVersion();
                }
                // FirstPanel keeps only its first root: if a root node already exists, the new one
                // is not added. Every other control adds each root it receives.
                rootNode = NodeTree.GetRootNode();
                if (rootNode != null && ControlOwned == ControlOwned.FirstPanel)
                {
                    return QueryState.Pass;
                }
                var newRootNode = NodeTree.AddElement(root, FromEs);

                // This comparison relies on the declared order of the ControlOwned values. The
                // context menu is attached only when one of the two dll flags is set.
                if (ControlOwned >= ControlOwned.FirstPanel && (UGController.IsEdbDllInited || UGController.IsOlrDllInited))
                {
                    newRootNode.ContextMenuStrip = _nodeContextMenu;
                }

                // Setting SelectedNode raises NodeTree_AfterSelect with action Unknown, which
                // loads the root's data and skips the Destination splitter branch.
                InvokeIfRequired(() => NodeTree.SelectedNode = newRootNode);
                newRootNode.NodesAsked = true;
                newRootNode.ItemsCountGot = true;
                newRootNode.SubnodesCountGot = true;
                if (!NodeTree.TreeRootIdList.Contains(root.Description.Id))
                {
                    NodeTree.TreeRootIdList.Add(root.Description.Id);
                }

                NodeTree.AddProcessingNode(ProcessingNodeStatus.Processing);
                // A cancel asked for through SetNeedCancelOpening is carried out only once a root
                // has arrived. CancelOpening is set even if Cancel throws, and the flag is cleared
                // so the cancel runs once.
                if (_needCancelOpening)
                {
                    try
                    {
                        mPublisher.Cancel(true, false);
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.FileAndConsole, "OnTreeRootGot Cancel Error: " + ex.Message + " " + ex.StackTrace);
                    }
                    mPublisher.CancelOpening = true;
                    _needCancelOpening = false;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OnTreeRootGot Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.Pass;
        }

        /// <summary>
        /// Only records the request; OnTreeRootGot performs the cancel when the next root for this
        /// control arrives.
        /// </summary>
        private void SetNeedCancelOpening()
        {
            _needCancelOpening = true;
        }

        /// <summary>
        /// Loads data for a newly selected node. Dialog trees skip this, as does reselecting the
        /// node whose data was last loaded.
        /// </summary>
        void NodeTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (IsDialogTree)
                {
                    return;
                }
                var node = e.Node as UGTreeNode;
                // _lastLoadedDataNode is set only after the item count is known, so selecting a
                // node again before its count arrives loads it again.
                if (node == null || node.Equals(_lastLoadedDataNode))
                {
                    return;
                }
                Log(LogType.File, "Select node " + node.FullPath);
                // For Destination, a selection made by the user (action other than Unknown) first
                // asks to expand splitter panel 2. Loading stops if the workspace still reports
                // that panel as collapsed.
                if (ControlOwned == ControlOwned.Destination && e.Action != TreeViewAction.Unknown)
                {
                    var si = new SplitterInfo { Splitter = SplitterInfo.SplitterId.EsTree, PanelNum = 2, Collapsed = false };
                    mPublisher.Notify(UGCommand.SetSplitterInfo, si, "");

                    var ws = (UGWorkspace)mPublisher.Request(UGCommand.GetWorkspace, -1, "");
                    if (ws != null && ws.TreeSplitter.Panel2Collapsed)
                    {
                        return;
                    }
                }
                mPublisher.Notify(UGCommand.ClearSelectedIndices, null, ControlOwned.ToString());
                GetNodeData(node);
                if (node.ItemsCountGot)
                {
                    _lastLoadedDataNode = node;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "AfterSelect Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Get node data and display it in preview
        /// </summary>
        private void GetNodeData(UGTreeNode node)
        {
            if (node == null)
            {
                Log(LogType.File, "GetNodeData node is null");
                return;
            }
            
            Log(LogType.File, "GetNodeData " +node);
            if (node.IsFake)
            {
                Log(LogType.File, "GetNodeData returned");
                return;
            }
            // With TotalItemsCount 0 and ItemsCountGot true no GettingNodeItems is sent; a
            // positive total or an unknown count sends it.
            if (node.TotalItemsCount > 0L || !node.ItemsCountGot)
                mPublisher.Notify(UGCommand.GettingNodeItems, null, ControlOwned.ToString());

            // Only controls other than FirstPanel and Destination, outside dialogs, clear the
            // preview tab and announce the preview node by obj_id here.
            if (ControlOwned != ControlOwned.FirstPanel && ControlOwned != ControlOwned.Destination && !IsDialogTree && !node.IsFake)
            {
                mPublisher.Notify(UGCommand.ClearCtrl, "UGPreviewTab", ControlOwned.ToString());

                mPublisher.Notify(UGCommand.GettingPreviewNode, node.NodeInfo.Description.obj_id,
                                  ControlOwned.ToString());
            }

            var objId = UGTree.GetObjId(node.NodeInfo);
            // The filter is skipped when the object id equals Globals.MAX_U64.
            if (mPublisher.NeedSetFilter && objId.Id != Globals.MAX_U64)
            {
                mPublisher.SetFilter(objId.Id, node.NodeInfo.ObjectSource);
            }
            Log(LogType.File, "node.node_info.ListMode=" + node.NodeInfo.ListMode);
            if (node.NodeInfo.ListMode != ListMode.None)
            {
                // This also relies on enum order: only FirstPanel and values below it update the
                // status bar.
                if (ControlOwned <= ControlOwned.FirstPanel)
                {
                    // This reduces to "total above zero or count unknown", which gives a 0–100
                    // progress status. A known empty node gets the -1 bounds instead.
                    if (node.TotalItemsCount > 0L || (node.TotalItemsCount <= 0L && !node.ItemsCountGot))
                    {
                        var statusInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, 0, 100,
                                                          UGStatusBar.StGetItemsText, false);
                        mPublisher.SetStatus(statusInfo);
                    }
                    else
                    {
                        var statusInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, -1, -1,
                                                          UGStatusBar.StGetItemsText, false);
                        mPublisher.SetStatus(statusInfo);
                    }
                }
                mPublisher.Notify(UGCommand.SetListCurNode, node, ControlOwned.ToString());

                if (ControlOwned == ControlOwned.FirstPanel || ControlOwned == ControlOwned.Destination)
                {
                    // Items are fetched only when the loaded count differs from the total and the
                    // mode is not SqueezList. For example, 40 of 100 loaded sends a request, while
                    // 100 of 100 does not. ItemsAsked is set first because the preview check
                    // further down reads it.
                    if ((long)node.ItemsCount != node.TotalItemsCount && node.NodeInfo.ListMode != ListMode.SqueezList)
                    {
                        node.ItemsAsked = true;

                        Log(LogType.File, String.Format("Request items for node \"{0}\"",
                                                                  node.NodeInfo.Name));
                        mPublisher.GetItems(objId, node.NodeInfo.ObjectSource);
                    }
                }

                // A node whose loaded count equals its known total is reported as filled at once.
                // An empty node with a known count of 0 also counts as filled.
                if ((long)node.ItemsCount == node.TotalItemsCount && node.ItemsCountGot)
                {
                    mPublisher.Notify(UGCommand.ListFillCompleted, null, ControlOwned.ToString());
                }
            }
            else
            {
                mPublisher.Notify(UGCommand.SetListCurNode, node, ControlOwned.ToString());
            }
            // SqueezList nodes are shown page by page instead of as one list.
            if (node.NodeInfo.ListMode == ListMode.SqueezList)
            {
                // FirstPanel and lower, or any control once the SQL dll is inited, use table
                // paging. Other controls fall through to search paging.
                if (ControlOwned <= ControlOwned.FirstPanel || UGController.IsSqlDllInited)
                {
                    // Outside portion mode the list is cleared and the navigation is shown, bound
                    // to the node, reset and left disabled until a page arrives. In portion mode
                    // the navigation is hidden.
                    if (!UGController.DynamicallyLoadItemsInPortionMode(node.NodeInfo.ObjectSource))
                    {
                        mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                        mPublisher.Notify(UGCommand.ShowPageNavigation, null, ControlOwned.ToString());
                        mPublisher.Notify(UGCommand.SetPageNavigationNode, node, ControlOwned.ToString());
                        mPublisher.Notify(UGCommand.ResetPageNavigation, null, ControlOwned.ToString());
                        mPublisher.Notify(UGCommand.DisablePageNavigation, null, ControlOwned.ToString());
                    }
                    else
                    {
                        mPublisher.Notify(UGCommand.HidePageNavigation, null, ControlOwned.ToString());
                    }
                    if (HasItems(node))
                    {
                        // The first page is requested when no page was ever requested
                        // (LastRequstedPage -1). Outside portion mode every control except
                        // Destination requests it again. Otherwise the items already held are
                        // reported as complete.
                        if (node.LastRequstedPage == -1 || (!UGController.DynamicallyLoadItemsInPortionMode(node.NodeInfo.ObjectSource) && ControlOwned != ControlOwned.Destination))
                        {
                            mPublisher.GetItemsFirstPage(objId, node.NodeInfo.ObjectSource);
                        }
                        else
                        {
                            mPublisher.Notify(UGCommand.ListFillCompleted, null, ControlOwned.ToString());
                        }
                    }
                    else
                    {
                        mPublisher.Notify(UGCommand.NoItemsForPreview, null, ControlOwned.ToString());
                    }
                }
                else
                {
                    // The node with id 1 shows the search root preview; every other node requests
                    // its first search page.
                    if (node.NodeInfo.Description.Id != 1UL)
                    {
                        GetSearchItemsPage(node);
                    }
                    else
                    {
                        ShowSearchRootPreview();
                    }
                }
            }
            else
            {
                mPublisher.Notify(UGCommand.HidePageNavigation, null, ControlOwned.ToString());
            }

            // Preview requests are made only by FirstPanel, by Destination, or by any control once
            // the SQL dll is inited.
            if (ControlOwned == ControlOwned.FirstPanel || ControlOwned == ControlOwned.Destination ||
                UGController.IsSqlDllInited)
            {
                mPublisher.Notify(UGCommand.GettingPreviewNode, objId, ControlOwned.ToString());
                node.WaitForPreview = true;
                Log(LogType.File, String.Format("GetNodeData: mPublisher.GetDataNode obj={0:X}", node.NodeInfo.Description.Id));
                // RequestPreview is skipped only when items were just asked for, the total is
                // positive and the tree comes from FromEs. For example, a FromEs node with 100
                // items requested above gets no preview request here.
                if (!node.ItemsAsked || node.TotalItemsCount <= 0 || !FromEs)
                {
                    RequestPreview(node, false);
                }

                mPublisher.Notify(UGCommand.SaveTreePreview, objId, ControlOwned.ToString());

                // _needGetNode is false only for the duration of the Focus call, so any code that
                // reads it while focus changes sees false.
                _needGetNode = false;
                Focus();
                _needGetNode = true;
            }
            UpdateSqlSearchState(node);
            SetSelectedNodes(node);
            if (ControlOwned == ControlOwned.FirstPanel)
            {
                if (UGController.IsSqlDllInited)
                {
                    mPublisher.Notify(UGCommand.ClearSearchFields, null, "");
                }
            }
        }

        /// <summary>
        /// Table nodes have items only with a positive total. A search node counts as having items
        /// until a page was requested (LastRequstedPage -1), then only if it holds loaded items, so
        /// 0 loaded gives false. All other nodes return true.
        /// </summary>
        private bool HasItems(UGTreeNode node)
        {
            if (UGTree.NodeIsTable(node))
            {
                return node.TotalItemsCount > 0;
            }
            if (UGTree.NodeIsSearch(node))
            {
                if (node.LastRequstedPage == -1)
                {
                    return true;
                }
                return node.ItemsCount > 0;
            }
            return true;
        }

        /// <summary>
        /// The list and navigation are reset before the request. ViewedItemsCount starts at the
        /// total and AdditionalItemsCount at zero, then the first page is asked for with the
        /// workspace id.
        /// </summary>
        private void GetSearchItemsPage(UGTreeNode node)
        {
            mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
            mPublisher.Notify(UGCommand.SetPageNavigationNode, node, ControlOwned.ToString());
            mPublisher.Notify(UGCommand.ResetPageNavigation, null, ControlOwned.ToString());
            mPublisher.Notify(UGCommand.DisablePageNavigation, null, ControlOwned.ToString());

            node.ViewedItemsCount = node.TotalItemsCount;
            node.AdditionalItemsCount = 0;
            mPublisher.Notify(UGCommand.GetItemsFirstPage,
                              new NotifyArgs(WorkspaceId, node),
                              ControlOwned.ToString());
        }

        /// <summary>
        /// Rebuilds _selectedNodes from the active node and publishes it, only for controls at
        /// FirstPanel or above. Once the SQL dll is inited, only nodes of type 257 get past the
        /// first check.
        /// </summary>
        private void SetSelectedNodes(UGTreeNode activeNode)
        {
            if (ControlOwned >= ControlOwned.FirstPanel)
            {
                if (UGController.IsSqlDllInited && activeNode.NodeInfo.Type != 257)
                {
                    return;
                }
                // A node with its own search scope selects its SearchNodes. A user-defined scope
                // is published with SetSelectedNodesUserDefined and ends the method.
                if (activeNode.SearchNodes.Count > 0)
                {
                    _selectedNodes.Clear();
                    AddSelectedNodes(activeNode.SearchNodes);
                    if (activeNode.IsSearchScopeUserDefined)
                    {
                        // The list passed on is a new copy, so later changes to _selectedNodes do
                        // not affect what was sent.
                        mPublisher.Notify(UGCommand.SetSelectedNodesUserDefined, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)), "");
                        return;
                    }
                }
                else
                {
                    _selectedNodes.Clear();
                    // A node with id Globals.MAX_U64-2 borrows the search scope of its parent
                    // instead of selecting itself. If it has no UGTreeNode parent, the selection
                    // stays empty.
                    if (activeNode.NodeInfo.Description.Id != Globals.MAX_U64-2)
                    {
                        AddSelectedNodes(activeNode);
                    }
                    else
                    {
                        var parentNode = activeNode.Parent as UGTreeNode;
                        if (parentNode != null)
                        {
                            AddSelectedNodes(parentNode.SearchNodes);
                            if (parentNode.IsSearchScopeUserDefined)
                            {
                                mPublisher.Notify(UGCommand.SetSelectedNodesUserDefined, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)), "");
                                return;
                            }
                        }
                    }
                }
                if (ControlOwned == ControlOwned.FirstPanel)
                {
                    // In FirstPanel a node without a parent always ends with an empty selection,
                    // because a node count is never below zero.
                    if (activeNode.Parent == null)
                    {
                        if (activeNode.Nodes.Count > -1)
                        {
                            _selectedNodes.Clear();
                        }
                    }
                }
                mPublisher.Notify(UGCommand.SetSelectedNodes, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)), "");
            }
        }

        /// <summary>
        /// Read subnodes of expanded node
        /// </summary>
        protected void NodeTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (NodeTree.SkipAfterExpandEvent)
                {
                    return;
                }
                if (ControlOwned != ControlOwned.FirstPanel && ControlOwned != ControlOwned.Destination && !IsDialogTree)
                {
                    return;
                }
                var node = e.Node as UGTreeNode;
                if (node != null)
                {
                    Log(LogType.File, "Expand node " + e.Node.FullPath);
                    var objId = UGTree.GetObjId(node.NodeInfo);
                    // Root ids never get a sub layer request. Other nodes get one on their first
                    // expand, and again on a later expand if GotWebException is set.
                    if (!NodeTree.TreeRootIdList.Contains(objId.Id))
                    {
                        if (!node.NodesAsked || node.GotWebException)
                        {
                            // NodesAsked is set before the request, so expanding again while the
                            // reply is pending does not send a second request.
                            node.NodesAsked = true;
                            if (ControlOwned == ControlOwned.Destination)
                            {
                                mPublisher.Notify(UGCommand.NodeExpand, node.NodeInfo.Description.base_id,
                                                  ControlOwned.ToString());
                            }
                            // A copy of the id fields is stored, kept once in _requestedSubLayers.
                            var expandedId = new BaseId
                            {
                                Id = objId.Id,
                                RootId = objId.RootId,
                                SubId = objId.SubId,
                                Type = objId.Type
                            };
                            if (!_requestedSubLayers.Contains(expandedId))
                            {
                                _requestedSubLayers.Add(expandedId);
                            }
                            mPublisher.GetSubLayer(objId, node.NodeInfo.ObjectSource);
                        }
                    }
                    // This runs on every expand of a first-level node, even an already loaded one.
                    // With additional mailboxes on, the node joins the selection and
                    // AddAdditionalMailboxes is sent.
                    if (UGTree.IsFirstLevelNode(node))
                    {
                        var state = (bool)mPublisher.Request(UGCommand.GetAdditionalMailboxesState, null, "");
                        if (state)
                        {
                            AddSelectedNodes(node);
                            mPublisher.Notify(UGCommand.AddAdditionalMailboxes, null, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "AfterExpand Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        protected void NodeTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // The direct cast assumes every node in this tree is a UGTreeNode.
            var node = (UGTreeNode)e.Node;
            node.WasCollapsed = true;
            if (UGTree.IsFirstLevelNode(node))
            {
                var state = (bool)mPublisher.Request(UGCommand.GetAdditionalMailboxesState, null, "");
                if (state)
                {
                    // A collapsed first-level node leaves the selection only if it is not the
                    // selected node. The shrunken list is published with a false first argument.
                    if (_selectedNodes.Contains(node.NodeIntId) && !ReferenceEquals(node, NodeTree.SelectedNode))
                    {
                        _selectedNodes.Remove(node.NodeIntId);
                        mPublisher.Notify(UGCommand.SetSelectedNodes,
                                          new SetSelectedNodesParams(false, new List<UGTreeNode>(_selectedNodes)),
                                          "");
                    }
                }
            }
        }
        
        /// <summary>
        /// Null and fake nodes are ignored, and a node whose NodeIntId is already present is not
        /// added again.
        /// </summary>
        private void AddSelectedNodes(UGTreeNode node)
        {
            if (node == null || node.IsFake)
            {
                return;
            }
            if (!_selectedNodes.Contains(node.NodeIntId))
            {
                _selectedNodes.Add(node);
            }
        }

        private void AddSelectedNodes(List<UGTreeNode> nodes)
        {
            // A null or empty list adds nothing; otherwise each node goes through the single-node
            // overload and its checks.
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }
            foreach (var node in nodes)
            {
                AddSelectedNodes(node);
            }
        }

    }
}
