/*
 * Handles drag-and-drop onto nodes, right-click menus and focus-driven preview requests for the
 * object tree, and wires the tree to the publisher's asynchronous callbacks, which deliver nodes,
 * counts, items, pages and previews. Each callback carries a target string that is compared with
 * ControlOwned.ToString(), so a tree instance acts only on data addressed to it. Nodes or item
 * counts that arrive before the tree can place them are parked in _listMissNodes and
 * _listMissCntNodes, and OnGetNodes replays them once a matching node has been added.
 * InitDelegates subscribes the callbacks, and the Disposed handler removes this tree's search
 * entries, clears the selection and unsubscribes through DeInitDelegates. Every callback here that
 * returns a QueryState returns Cancelled, and most handlers log exceptions to file instead of
 * letting them propagate.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using AsyncClient;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Контрол дерева объектов.
    /// </summary>
    public partial class UGTreeControl : UGContainer
    {
        #region Public Members

        /// <summary>
        /// Создание, обработка Drag and Drop выбранной узла дерева.
        /// </summary>
        private void DoDropInNode(UGTreeNode tn, IDataObject data)
        {
            // A drop is refused unless the publisher is in ST_STARTED or IsInjection is already
            // set. The user then gets an error message through an AddMessage notification built
            // from a resource string.
            if ((mPublisher.CurrentState != State.ST_STARTED) && (!mPublisher.IsInjection))
            {
                string msg = ProductManager.ReadResource("App/Strings/ESStrings/OperationIsNotAvailable");
                mPublisher.Notify(UGCommand.AddMessage,
                    new NotificationMessage(NotificationMessage.MessageTypes.Error, msg, ""), "");
                return;
            }

            // The state check runs before the null check, so dropping onto empty space while the
            // publisher is busy still shows the error.
            if (tn == null)
            {
                return;
            }

            // Two payload formats are accepted: a DragDropItemsStruct holding a set of items with
            // their mailbox, or a whole UGTreeNode dragged from a tree.
            if (data.GetDataPresent(typeof (DragDropItemsStruct)))
            {
                // Items dropped onto a tree-root node are ignored. Control leaves the method
                // without starting anything, because the else branch for node payloads is not
                // taken.
                if (!NodeTree.TreeRootIdList.Contains(tn.NodeInfo.Description.Id))
                {
                    DragDropItemsStruct source = (DragDropItemsStruct) data.GetData(typeof (DragDropItemsStruct));
                    // The drop goes ahead only when CheckOriginalMailboxFromNode accepts the
                    // source mailbox for the target node's obj_id. Otherwise the method returns
                    // without any message.
                    bool isOriginalMailbox = mPublisher.CheckOriginalMailboxFromNode(source.Mailbox,
                        tn.NodeInfo.Description.obj_id);
                    if (!isOriginalMailbox)
                    {
                        return;
                    }
                    // TotalMsgCount is reset to 0 before StartItemsInjection is called with the
                    // target node and the dragged item list.
                    mPublisher.TotalMsgCount = 0;
                    mPublisher.StartItemsInjection(tn, source.ItemsList, ControlOwned.Unknown, true);
                    return;
                }
            }
            else
            {
                // A whole node was dragged. It is checked against the target in the same way as
                // items, but the injection itself runs on a separate thread.
                if (data.GetDataPresent(typeof (UGTreeNode)))
                {
                    UGTreeNode node = (UGTreeNode) data.GetData(typeof (UGTreeNode));
                        // Node from which start Injection

                    bool isOriginalMailbox = mPublisher.CheckOriginalMailboxFromNode(node, tn.NodeInfo.Description.obj_id);
                    if (!isOriginalMailbox)
                    {
                        return;
                    }

                    {
                        // The struct passes the dragged node as SourceNode, the drop target as
                        // CreatedNode, and sets DragAndDrop to true for StartInjection.
                        InjectionNodeStruct injectionStruct = new InjectionNodeStruct
                        {
                            DragAndDrop = true,
                            SourceNode = node,
                            CreatedNode = tn
                        };
                        // StartInjection runs on its own named thread, so the drop handler returns
                        // without waiting for the injection to finish.
                        Thread thread =
                            new Thread(new ParameterizedThreadStart(mPublisher.StartInjection))
                            {
                                Name = "UGTreeControl.StartInjection"
                            };
                        // The apartment state must be set before Start; the runtime rejects a
                        // change once the thread is running.
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start(injectionStruct);
                    }
                }
            }
        }

        #endregion

        #region VerticalTree Delegates

        /// <summary>
        /// Создание, обработка, открытие, закрытие контекстного меню.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_MouseUp(object sender, MouseEventArgs e)
        {
            // Every error raised while building or showing a menu is caught and written to the
            // file log, so a failed right-click never escapes the event handler.
            try
            {
                // Only the right button opens menus. Other buttons fall straight through to the
                // end.
                if (e.Button == MouseButtons.Right)
                {
                    // GetNodeAt returns null when the click lands on empty space. Both branches
                    // below rely on that null.
                    UGTreeNode selnode = (UGTreeNode) NodeTree.GetNodeAt(e.X, e.Y);

                    // The Destination tree has its own InjectionContextMenu, whose item visibility
                    // is worked out here group by group.
                    if (ControlOwned == ControlOwned.Destination)
                    {
                        if (selnode != null)
                        {
                            // The clicked node is remembered in _lastContextMenuNode. The
                            // empty-space branch below sets the same field to the root node.
                            _lastContextMenuNode = selnode;
                            {
                                bool anyEnabled = false;
                                // The menu is considered only when the node's subnode count has
                                // already arrived or the node is a tree root. Otherwise nothing is
                                // shown for it.
                                if (_lastContextMenuNode.SubnodesCountGot ||
                                    (NodeTree.TreeRootIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id)))
                                {
                                    {
                                        // Refresh, disconnect and new mailbox are offered only on
                                        // tree roots and server nodes.
                                        if (NodeTree.TreeRootIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id) ||
                                            NodeTree.ServersIdList.Contains(_lastContextMenuNode.NodeInfo.Description.Id))
                                        {
                                            anyEnabled = true;
                                            refreshToolStripMenuItem.Visible = true;
                                            disconnectToolStripMenuItem.Visible = true;
                                            // New mailbox also depends on
                                            // ProductManager.CreateNewMailboxEnabled. This value
                                            // is overwritten a few lines below.
                                            newMailboxToolStripMenuItem.Visible = ProductManager.CreateNewMailboxEnabled;
                                        }
                                        else
                                        {
                                            refreshToolStripMenuItem.Visible = false;
                                            disconnectToolStripMenuItem.Visible = false;
                                            newMailboxToolStripMenuItem.Visible = false;
                                        }
                                    }

                                    {
                                        // Rename and delete appear only for folders that
                                        // CanRenameAndRemove finds among the objects created for
                                        // the node's mailbox.
                                        if (CanRenameAndRemove(selnode))
                                        {
                                            anyEnabled = true;
                                            deleteFolderToolStripMenuItem.Visible = true;
                                            renameFolderToolStripMenuItem.Visible = true;
                                        }
                                        else
                                        {
                                            deleteFolderToolStripMenuItem.Visible = false;
                                            renameFolderToolStripMenuItem.Visible = false;
                                        }
                                    }

                                    {
                                        // A node counts as a mailbox here when its ObjectSource is
                                        // defined and its Id is not in ServersIdList.
                                        bool isMailBox = selnode.NodeInfo.ObjectSource != ObjectSourcesTypes.Undefined &&
                                                         (!NodeTree.ServersIdList.Contains(
                                                             _lastContextMenuNode.NodeInfo.Description.Id));

                                        createFolderToolStripMenuItem.Visible = isMailBox;
                                        // This replaces the new-mailbox visibility set earlier.
                                        // For example, a server node with a defined source gets
                                        // isMailBox false, so it shows new mailbox when that is
                                        // enabled. A folder below it gets isMailBox true, so it
                                        // shows create folder and hides new mailbox.
                                        newMailboxToolStripMenuItem.Visible = selnode.NodeInfo.ObjectSource !=
                                                                                  ObjectSourcesTypes.Undefined &&
                                                                              ProductManager.CreateNewMailboxEnabled &&
                                                                              !isMailBox;
                                        anyEnabled = (isMailBox || anyEnabled);
                                    }

                                    // The menu opens only if at least one group applied. Item
                                    // visibility has been updated either way, so hidden menus
                                    // still carry the new flags.
                                    if (anyEnabled)
                                    {
                                        NodeTree.SelectedNode = _lastContextMenuNode;
                                        InjectionContextMenu.Show(NodeTree, e.Location);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A right-click on empty space opens the root's menu only when exactly
                            // one root exists. Folder items are hidden, and _lastContextMenuNode
                            // becomes that root.
                            if (NodeTree.TreeRootIdList.Count == 1)
                            {
                                refreshToolStripMenuItem.Visible = true;
                                disconnectToolStripMenuItem.Visible = true;
                                newMailboxToolStripMenuItem.Visible = ProductManager.CreateNewMailboxEnabled;
                                deleteFolderToolStripMenuItem.Visible = false;
                                renameFolderToolStripMenuItem.Visible = false;
                                createFolderToolStripMenuItem.Visible = false;
                                _lastContextMenuNode = NodeTree.GetRootNode();
                                InjectionContextMenu.Show(NodeTree, e.Location);
                            }
                        }
                    }

                    // This check runs after the Destination branch and does not depend on it. It
                    // shows _nodeContextMenu when ControlOwned is non-negative, IsEdbDllInited is
                    // set, the tree has nodes and the publisher is not parsing.
                    if ((ControlOwned >= 0) && (UGController.IsEdbDllInited) && (NodeTree.Nodes.Count > 0) &&
                        (mPublisher.CurrentState != State.ST_PARSING))
                    {
                        // With no node under the cursor, item visibility is reset through
                        // SetContextMenuItemsVisibility(null) before the menu opens.
                        if (selnode == null)
                        {
                            SetContextMenuItemsVisibility(null);
                        }
                        _nodeContextMenu.Show(NodeTree, e.Location);
                    }
                    else
                    {
                        // Otherwise a node was clicked and either the SQL library is initialised
                        // for a non-negative ControlOwned or the node's ObjectSource is Undefined.
                        if (selnode != null &&
                            (((ControlOwned >= 0) && UGController.IsSqlDllInited) ||
                             selnode.NodeInfo.ObjectSource == ObjectSourcesTypes.Undefined))
                        {
                            // Only table and search nodes get drSqlContextMenu, and the clicked
                            // node becomes the selection first.
                            if (UGTree.NodeIsTable(selnode) || UGTree.NodeIsSearch(selnode))
                            {
                                _lastContextMenuNode = selnode;
                                NodeTree.SelectedNode = _lastContextMenuNode;
                                drSqlContextMenu.Show(NodeTree, e.Location);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.File, @"MouseUp Error: " + ex.Message + @" " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keep only original mailboxes without search mailboxes.
        /// </summary>
        private bool CanRenameAndRemove(UGTreeNode node)
        {
            // The node's mailbox id is looked up, and true is returned only when the publisher has
            // a created-objects list for that mailbox that contains this node's obj_id. A mailbox
            // with no list gives false.
            ObjId objId = mPublisher.GetMailboxIdFromNode(node);
            if (mPublisher.CreatedObjectsIdsList.ContainsKey(objId))
            {
                if (mPublisher.CreatedObjectsIdsList[objId].Contains(node.NodeInfo.Description.obj_id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// При получении фокуса дереву, если куда-то выделен узел, заполнить списки Предварительного
        /// просмотра
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeTree_GotFocus(object sender, EventArgs e)
        {
            try
            {
                // Dialog trees do no focus-driven work at all.
                if (IsDialogTree)
                {
                    return;
                }
                Log(LogType.FileAndService, string.Format(@"GotFocus. IsSearchDialog={0}", IsSearchInTree));
                {
                    // A focused Destination tree with zero connected mailboxes sends a FocusTree
                    // notification that names the ControlOwned of the active page.
                    if ((ControlOwned == ControlOwned.Destination) &&
                        (((int) mPublisher.Request(UGCommand.GetsConnectedMailboxesCount, null, "") == 0)))
                    {
                        {
                            // Current Source Tree
                            ControlOwned selectControlOwned =
                                (ControlOwned) mPublisher.Request(UGCommand.GetActivePageControlOwned, null, "");
                            mPublisher.Notify(UGCommand.FocusTree, null, selectControlOwned.ToString());
                        }
                    }

                    // Preview work needs _needGetNode set and _suspendNodePreview clear. The early
                    // returns below can only happen when the flag is already false, so every pass
                    // leaves _suspendNodePreview false and a suspension covers a single focus
                    // event.
                    if ((_needGetNode) && (!_suspendNodePreview) && (mPublisher != null))
                    {
                        UGTreeNode selnode = (UGTreeNode) NodeTree.SelectedNode;

                        if (selnode != null)
                        {
                            // Nodes marked IsFake get no preview and no selection update.
                            if (selnode.IsFake)
                            {
                                return;
                            }

                            #region Устанавливаем высоту панели предварительного просмотра при необходимости

                            // A node with items but no preview collapses panel 2 of the preview
                            // splitter. The Destination tree uses the EsPreview splitter id
                            // instead. HasPreview is set by OnDataPreviewGot once a preview with
                            // views has arrived.
                            if ((selnode.HasItems) && (!selnode.HasPreview))
                            {
                                SplitterInfo splitterInfo = new SplitterInfo
                                {
                                    Splitter = SplitterInfo.SplitterId.Preview,
                                    PanelNum = 2,
                                    Collapsed = true
                                };
                                if (ControlOwned == ControlOwned.Destination)
                                {
                                    splitterInfo.Splitter = SplitterInfo.SplitterId.EsPreview;
                                }

                                mPublisher.Notify(UGCommand.SetSplitterInfo,
                                    splitterInfo,
                                    ControlOwned.ToString());
                            }

                            #endregion

                            // The selection is recorded before either preview path starts.
                            SetSelectedNodes(selnode);
                            // When ControlOwned is above zero and the SQL library is not
                            // initialised, the preview tab is cleared and the node announced, and
                            // the method returns without requesting a preview.
                            if ((ControlOwned > 0) && (!UGController.IsSqlDllInited))
                            {
                                {
                                    mPublisher.Notify(UGCommand.ClearCtrl,
                                        "UGPreviewTab",
                                        ControlOwned.ToString());

                                    mPublisher.Notify(UGCommand.GettingPreviewNode,
                                        selnode.NodeInfo.Description.obj_id,
                                        ControlOwned.ToString());

                                    // A tree that is neither Source nor Destination gets the
                                    // search-root preview when its selected node has Id 1 and no
                                    // viewed items yet.
                                    if ((ControlOwned != ControlOwned.Source)
                                        && (ControlOwned != ControlOwned.Destination)
                                        && (!IsDialogTree)
                                        && (selnode.NodeInfo.Description.Id == 1UL)
                                        // Поиск копий/EsResults
                                        && (selnode.ViewedItemsCount == 0))
                                    {
                                        ShowSearchRootPreview();
                                    }
                                }
                                return;
                            }
                            else
                            {
                                {
                                    // A filter is applied when the publisher asks for one, except
                                    // for nodes whose Id is ulong.MaxValue.
                                    if (mPublisher.NeedSetFilter && selnode.NodeInfo.Description.Id != ulong.MaxValue)
                                    {
                                        mPublisher.SetFilter(selnode.NodeInfo.Description.obj_id.Id,
                                            selnode.NodeInfo.ObjectSource);
                                    }
                                    {
                                        // WaitForPreview is set before the notifications and the
                                        // preview request go out.
                                        selnode.WaitForPreview = true;
                                        {
                                            ObjId preObj = selnode.NodeInfo.Description.obj_id;
                                            {
                                                // The sequence is: announce the node being
                                                // previewed, ask listeners to refresh, then request
                                                // the preview itself with RequestPreview(selnode,
                                                // true).
                                                mPublisher.Notify(UGCommand.GettingPreviewNode,
                                                    preObj,
                                                    ControlOwned.ToString());

                                                mPublisher.Notify(UGCommand.NeedRefreshPreview,
                                                    null,
                                                    ControlOwned.ToString());

                                                RequestPreview(selnode, true);

                                                // The tree preview is shown only when the selected
                                                // node's object id equals _lastDisplayedTreeView and
                                                // NeedShowPreview agrees for that node.
                                                if (UGTree.GetObjId(((UGTreeNode) NodeTree.SelectedNode).NodeInfo) ==
                                                    _lastDisplayedTreeView &&
                                                    NeedShowPreview((UGTreeNode) NodeTree.SelectedNode))
                                                {
                                                    mPublisher.Notify(UGCommand.SetTreePreview,
                                                        null,
                                                        ControlOwned.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    _suspendNodePreview = false;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.File, @"NodeTree_GotFocus Error: " + ex.Message + @" " + ex.StackTrace);
            }
        }

        private void UGTreeControl_Disposed(object sender, EventArgs e)
        {
            // Search entries are removed while the node cache is still intact. The selection is
            // then cleared, and the publisher callbacks are unsubscribed last.
            RemoveSearchNodes();
            _selectedNodes.Clear();
            DeInitDelegates();
        }

        private void RemoveSearchNodes()
        {
            // Each cached node's Id and SubId form the key into the publisher's SqlSearchList.
            foreach (UGTreeNode search in NodeTree.NodeCache)
            {
                IdSubId searchId = new IdSubId(search.NodeInfo.Description.Id, search.NodeInfo.Description.SubId);
                if (mPublisher.SqlSearchList.ContainsKey(searchId))
                {
                    // An entry is removed only when it is this very node, so entries held under
                    // the same key by another tree stay in place.
                    if (Equals(mPublisher.SqlSearchList[searchId], search))
                    {
                        mPublisher.SqlSearchList.Remove(searchId);
                    }
                }
            }
        }

        protected override void InitDelegates()
        {
            // These first handlers are subscribed for every kind of tree. The rest depend on
            // ControlOwned, and DeInitDelegates must test the same conditions to detach them.
            mPublisher.NodesGot += OnGetNodes;
            mPublisher.TreeRootGot += OnTreeRootGot;
            mPublisher.ServerNodeGot += OnServerNodeGot;

            mPublisher.MailboxNodeGot += OnMailboxNodeGot;
            mPublisher.SubCntGot += OnSubCntGot;
            mPublisher.CancelFinished += OnCancelFinished;
            mPublisher.AfterGetHierarchy += AfterGetHierarchy;

            mPublisher.ItemGot += OnItemGot;

            if ((ControlOwned == ControlOwned.Source) || (ControlOwned == ControlOwned.Destination))
            {
                // Item-count callbacks are subscribed only by Source and Destination trees.
                mPublisher.ItemsCntGot += OnItemsCntGot;
            }

            if (ControlOwned > 0)
            {
                mPublisher.RealtimeIndexEnded += OnRealtimeIndexEnded;
            }

            mPublisher.DataPreviewGot += OnDataPreviewGot;
            if (ControlOwned == ControlOwned.Source ||
                ControlOwned == ControlOwned.Destination ||
                (ControlOwned > 0 && UGController.IsSqlDllInited))
            {
                // Page callbacks are subscribed by Source and Destination trees, or by other
                // non-negative trees once the SQL library is initialised.
                mPublisher.ItemPageRead += OnItemPageRead;
            }

            if (ControlOwned != ControlOwned.Destination)
            {
                // Every tree except Destination listens for GotParams.
                mPublisher.GotParams += mPublisher_GotParams;
            }
        }

        protected void DeInitDelegates()
        {
            try
            {
                // Removing a handler that was never added leaves a C# event unchanged. That is why
                // ItemPageRead can be detached below without repeating its subscription condition.
                mPublisher.NodesGot -= OnGetNodes;
                mPublisher.TreeRootGot -= OnTreeRootGot;
                mPublisher.ServerNodeGot -= OnServerNodeGot;
                mPublisher.MailboxNodeGot -= OnMailboxNodeGot;
                mPublisher.SubCntGot -= OnSubCntGot;
                mPublisher.CancelFinished -= OnCancelFinished;
                mPublisher.AfterGetHierarchy -= AfterGetHierarchy;
                mPublisher.ItemGot -= OnItemGot;
                if ((ControlOwned == ControlOwned.Source) || (ControlOwned == ControlOwned.Destination))
                {
                    mPublisher.ItemsCntGot -= OnItemsCntGot;
                }

                if (ControlOwned > 0)
                {
                    mPublisher.RealtimeIndexEnded -= OnRealtimeIndexEnded;
                }

                mPublisher.DataPreviewGot -= OnDataPreviewGot;
                // ReSharper disable DelegateSubtraction
                mPublisher.ItemPageRead -= OnItemPageRead;
                if (ControlOwned != ControlOwned.Destination)
                {
                    mPublisher.GotParams -= mPublisher_GotParams;
                }
                // ReSharper restore DelegateSubtraction
            }
            catch (Exception e)
            {
                // A failure while unsubscribing is logged so disposal can continue.
                Log(LogType.File, @"DeInitDelegates Error: " + e.Message + @" " + e.StackTrace);
            }
        }

        private QueryState OnItemPageRead(ItemPage page, string toElement)
        {
            try
            {
                // Pages addressed to another tree are ignored.
                if (toElement != ControlOwned.ToString())
                {
                    // ReSharper disable once HeuristicUnreachableCode
                    return QueryState.Cancelled;
                }
                // Paging state is kept only for sources that the controller loads in portion mode.
                // The node records the page number, cast to int, and whether a next page exists.
                if (UGController.DynamicallyLoadItemsInPortionMode(page.ObjectSource))
                {
                    UGTreeNode existToBeSetPreview = NodeTree.FindNode(page.Id);
                    if (existToBeSetPreview != null)
                    {
                        existToBeSetPreview.LastRequstedPage = (int) page.PageNum;
                        existToBeSetPreview.HasNextPage = page.HaveNext;
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnItemPageRead Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;    
        }

        private QueryState OnDataPreviewGot(ObjId obj, DataInfo data, bool isNode, string toElement)
        {
            try
            {
                if (ControlOwned.ToString() != toElement || IsDialogTree)
                {
                    // ReSharper disable once HeuristicUnreachableCode
                    return QueryState.Cancelled;
                }
                // Only node previews are tracked. HasPreview is set when the preview has at least
                // one view, and nothing here ever clears it.
                if (isNode)
                {
                    UGTreeNode existToBeSetPreview = NodeTree.FindNode(obj);
                    if (existToBeSetPreview != null)
                    {
                        if (data.Views.Count > 0)
                        {
                            existToBeSetPreview.HasPreview = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnDataPreviewGot Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;
        }

        private QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            // The task's SearchId is compared with the integer value of ControlOwned. Both
            // outcomes return Cancelled without touching the tree.
            if (task.SearchId != (int) ControlOwned)
            {
                // ReSharper disable HeuristicUnreachableCode
                return QueryState.Cancelled;
                // ReSharper restore HeuristicUnreachableCode
            }
            return QueryState.Cancelled;
        }

        private QueryState OnItemGot(ItemInfo inf, string toElement)
        {
            try
            {
                if (ControlOwned.ToString() != toElement || IsDialogTree)
                {
                    // ReSharper disable once HeuristicUnreachableCode
                    return QueryState.Cancelled;
                }
                // The item is attached to its parent node. Items whose parent is not in the tree,
                // or whose content is not loaded, are dropped.
                UGTreeNode node = NodeTree.FindNode(inf.Description.obj_id.Parent);

                {
                    if (node != null && inf.Description.DataState != DataState.ContentNotLoaded)
                    {
                        node.OneItemGot = true;
                        // unknownUncheck is true when the node shows state image 2 with a previous
                        // state of 1 and this item is not in the node's UnselectItems.
                        bool unknownUncheck = node.StateImageIndex == 2
                                              && node.StateBeforeUnknown == 1
                                              && !node.NodeInfo.UnselectItems.Contains(inf.Description.obj_id);
                        bool added;
                        // LockCheckObj covers check-state changes and the node's item list
                        // together, so concurrent item callbacks cannot interleave them.
                        lock (NodeTree.LockCheckObj)
                        {
                            // The item is pre-checked when the node shows state image 1 or
                            // unknownUncheck holds.
                            if (node.StateImageIndex == 1
                                || unknownUncheck)
                            {
                                inf.Checked = true;
                            }
                            added = node.AddItemInfo(inf);
                            // On a non-dialog Source tree, CheckDelayedExportToPst runs when the
                            // stored item count equals TotalItemsCount. With 10 expected items
                            // this happens when the tenth is stored.
                            if (node.NodeInfo.Items.Count == node.TotalItemsCount &&
                                ControlOwned == ControlOwned.Source && !IsDialogTree)
                            {
                                CheckDelayedExportToPst();
                            }
                            // In Part list mode the item takes its checked flag from the stored
                            // entry with the same Id and SubId, replacing the pre-check made
                            // above.
                            if (node.NodeInfo.ListMode == ListMode.Part) 
                            {
                                IdSubId id = new IdSubId
                                    {Id = inf.Description.Id, SubId = inf.Description.SubId};
                                if (node.NodeInfo.Items.ContainsKey(id))
                                {
                                    inf.Checked = node.NodeInfo.Items[id].Checked;
                                }
                            }
                        }
                        // The list control gets the item when it was newly added, and in Part mode
                        // even when it was already present.
                        if (added || node.NodeInfo.ListMode == ListMode.Part)
                        {
                            mPublisher.Notify(UGCommand.AddItemInListControl,
                                inf, ControlOwned.ToString());
                        }
                        // A failure while updating the checked counter is logged under its own tag
                        // instead of the outer handler's.
                        try
                        {
                            if (added)
                            {
                                // The checked counter grows only for newly added items checked
                                // through unknownUncheck that are not already in
                                // InjectionItemsList. The rebuilt totals are then broadcast with
                                // an empty target.
                                if (unknownUncheck && !node.NodeInfo.InjectionItemsList.Contains(inf.Description.obj_id))
                                {
                                    NodeTree.CheckedItemsCount++;
                                    CheckedElementsCnt cnt = NodeTree.ConstructCheckedElementsCnt();
                                    mPublisher.Notify(UGCommand.FillCheckedElementsCount, cnt, "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(LogType.File, @"OnItemGot_FillCheckedElementsCount_error " + ex.Message + @"  " + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnItemGot Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;
        }

        public void OnCancelFinished(bool stopParse, bool stopRecover)
        {
            try
            {
                // Only a live Source tree reacts, and only when parsing was stopped.
                if ((ControlOwned == ControlOwned.Source) && (!IsDisposed))
                {
                    if (stopParse)
                    {
                        UGTreeNode root = NodeTree.GetRootNode();
                        if (root != null)
                        {
                            // The root's children are cleared, a Canceled processing node is
                            // added, the root is selected and checkboxes are disabled. The
                            // delegate logs any failure and rethrows it.
                            EmptyDel clearRoot = delegate
                            {
                                try
                                {
                                    root.Nodes.Clear();
                                    NodeTree.AddProcessingNode(ProcessingNodeStatus.Canceled);
                                    NodeTree.SelectNode(root, true);
                                    mPublisher.Notify(UGCommand.EnableTreeCheckBoxes, false, ControlOwned.ToString());
                                }
                                catch (Exception ex)
                                {
                                    mPublisher.Log(LogType.File,
                                        @"OnCancelFinished error inside delegate. stopParse=true; " + ex.Message +
                                        Environment.NewLine + ex.StackTrace);
                                    throw;
                                }
                            };
                            // Tree changes must happen on the UI thread. Invoke runs the delegate
                            // there synchronously, so an exception rethrown inside it reaches the
                            // outer catch and is logged a second time.
                            if (InvokeRequired)
                            {
                                Invoke(clearRoot);
                            }
                            else
                            {
                                clearRoot();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnCancelFinished Error: " + e.Message + @" " + e.StackTrace);
            }
        }

        public QueryState OnGetNode(NodeInfo node, string toElement)
        {
            // A single node is wrapped in a list and treated as not coming from the hierarchy.
            return OnGetNodes(new List<NodeInfo> { node }, false, toElement);
        }

        public QueryState OnGetNode(NodeInfo node, bool fromHierarchy, string toElement)
        {
            return OnGetNodes(new List<NodeInfo> {node}, fromHierarchy, toElement);
        }

        /// <summary>
        /// This overload passes fromHierarchy false, so trees other than Source, Destination and
        /// SearchDialogTree will reject the batch.
        /// </summary>
        public QueryState OnGetNodes(List<NodeInfo> nodes, string toElement)
        {
            return OnGetNodes(nodes, false, toElement);
        }

        public QueryState OnGetNodes(List<NodeInfo> nodes, bool fromHierarchy, string toElement)
        {
            try
            {
                // Trees other than Source, Destination and SearchDialogTree accept nodes only when
                // they come from the hierarchy.
                if (((ControlOwned != ControlOwned.Source) && (ControlOwned != ControlOwned.Destination) &&
                     (ControlOwned != ControlOwned.SearchDialogTree)) && (!fromHierarchy))
                {
                    return QueryState.Cancelled;
                }

                // Batches addressed to another tree, or arriving after disposal, are dropped.
                if (toElement != ControlOwned.ToString() || IsDisposed)
                {
                    return QueryState.Cancelled;
                }

                List<UGTreeNode> addedNodes = null;
                lock (NodeTree.NodesLockObj)
                {
                    // While the database parse is incomplete, a batch made of a single
                    // NoFolderNode is not added. Instead AdditionalCheckMailboxForContent runs on
                    // its own STA thread for the parent node, and returning inside the lock
                    // releases NodesLockObj.
                    if (!mPublisher.ParseDbIsCompleted && nodes.Count == 1 && nodes[0].NoFolderNode)
                    {
                        {
                            {
                                UGTreeNode rootNode = NodeTree.FindNode(nodes[0].Description.Parent);
                                {
                                    Thread thread = new Thread(
                                        delegate()
                                            {
                                                AdditionalCheckMailboxForContent(rootNode);
                                            });
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                    return QueryState.Cancelled;
                                }
                            }
                        }
                    }

                    // AddElement runs under NodesLockObj so concurrent batches cannot modify the
                    // node collection at the same time.
                    addedNodes = NodeTree.AddElement(nodes, FromEs);
                }
                // A batch that AddElement returns as null is parked whole in _listMissNodes and
                // _lastAddedNode is cleared. The parked nodes are retried when a matching parent
                // is added later.
                if (addedNodes == null)
                {
                    _listMissNodes.AddRange(nodes);
                    _lastAddedNode = null;
                    Log(LogType.FileAndService, @"Nodes were not added " + nodes.Count);
                    return QueryState.Cancelled;
                }

                foreach (UGTreeNode node in addedNodes)
                {
                    if (ControlOwned == ControlOwned.Source)
                    {
                        Log(LogType.FileAndService, @"OnGetNode " + node.FullPathNoRoot);
                    }
                }
                // _lastAddedNode is the first node of the batch that was added.
                _lastAddedNode = addedNodes[0];

                foreach (UGTreeNode node in addedNodes)
                {
                    // The node context menu is attached when ControlOwned is non-negative and
                    // either the Edb or Olr library is initialised.
                    if ((ControlOwned >= 0) &&
                        ((UGController.IsEdbDllInited) ||
                         (UGController.IsOlrDllInited)))
                        {
                            node.ContextMenuStrip = _nodeContextMenu;
                        }
                    {
                        // Вернуть узлы, не загруженные в именно загружаемую ветку
                        for (int i = 0; i < _listMissNodes.Count; i++)
                        {
                            // A parked node is replayed when its Parent matches the added node's
                            // base_id in Id, RootId and SubId. For example, a parked node with
                            // Parent (7,1,0) is replayed when a node with base_id (7,1,0) arrives.
                            // RemoveAt plus i-- keeps the index on the next entry, and the
                            // recursive OnGetNode call lets replayed nodes release their own
                            // parked children.
                            NodeInfo info = _listMissNodes[i];
                            if (node.NodeInfo.Description.base_id.Id ==
                                info.Description.Parent.Id &&
                                node.NodeInfo.Description.base_id.RootId ==
                                info.Description.Parent
                                    .RootId &&
                                node.NodeInfo.Description.base_id.SubId ==
                                info.Description.Parent.SubId)
                            {
                                _listMissNodes.RemoveAt(i);
                                i--;

                                OnGetNode(info, ControlOwned.ToString());
                            }
                        }
                    }
                    // Counts are requested only for nodes whose parent sub-layer was requested or
                    // is a tree root, and for every node in the Destination tree.
                    if (_requestedSubLayers.Contains(node.NodeInfo.Description.Parent) ||
                        (NodeTree.TreeRootIdList.Contains(node.NodeInfo.Description.Parent.Id)) ||
                        (ControlOwned == ControlOwned.Destination)
                    )
                    {
                        if (node.NodeInfo.CountType != SubView.None)
                        {
                            // An ObjectsCount of -1 triggers both count requests. The 20 ms pause
                            // is taken per node on the calling thread, so a batch of 50 such nodes
                            // adds about one second.
                            if (node.NodeInfo.ObjectsCount == -1)
                            {
                                mPublisher.GetItemsCnt(UGTree.GetObjId(node.NodeInfo), node.NodeInfo.ObjectSource);
                                mPublisher.GetSubCnt(UGTree.GetObjId(node.NodeInfo), node.NodeInfo.ObjectSource);
                                Thread.Sleep(20); // The sleeps are necessary due to delays for count requests
                            }
                        }
                        else
                        {
                            // Nodes with CountType None get fixed counts without a request: one
                            // node for a mailbox, zero otherwise, no items, and both "got" flags
                            // set.
                            node.TotalNodesCount = (UGTree.NodeIsMailbox(node) ? 1 : 0);
                            node.TotalItemsCount = 0;
                            node.SubnodesCountGot = true;
                            node.ItemsCountGot = true;
                        }
                    }
                }
                // In a dialog tree, counts that arrived before their node are replayed for each
                // node in this batch, matched on obj_id Id, RootId and SubId.
                if (IsDialogTree)
                {
                    lock (_listMissCntNodes)
                    {
                        foreach (NodeInfo missNode in nodes)
                        {
                            for (int cntMiss = 0; cntMiss < _listMissCntNodes.Count; cntMiss++)
                            {
                                MissCntStruct missNodeStruct = _listMissCntNodes[cntMiss];
                                if (missNodeStruct.Obj.Id == missNode.Description.obj_id.Id &&
                                    missNodeStruct.Obj.RootId == missNode.Description.obj_id.RootId &&
                                    missNodeStruct.Obj.SubId == missNode.Description.obj_id.SubId)
                                {
                                    _listMissCntNodes.RemoveAt(cntMiss);
                                    cntMiss--;

                                    // OnItemsCntGot locks _listMissCntNodes again, which does not
                                    // block because a C# lock can be re-entered by the thread that
                                    // holds it.
                                    OnItemsCntGot(missNodeStruct.Obj, missNodeStruct.Count, ControlOwned.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure, SkipAfterExpandEvent is reset and the exception goes to
                // CheckWebException before it is logged.
                NodeTree.SkipAfterExpandEvent = false;
                mPublisher.CheckWebException(e);
                Log(LogType.File, @"OnGetNodes Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;
        }

        public QueryState OnSubCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                if (toElement != ControlOwned.ToString())
                {
                    // ReSharper disable once HeuristicUnreachableCode
                    return QueryState.Cancelled;
                }
                // Subnode counts go straight to the tree through AddSubCount. Unlike item counts,
                // they are not parked when the node is unknown.
                NodeTree.AddSubCount(obj, count, true);
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnSubCntGot Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;
        }

        public QueryState OnItemsCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                if (toElement != ControlOwned.ToString() || IsDisposed) 
                {
                    // ReSharper disable once HeuristicUnreachableCode
                    return QueryState.Cancelled; 
                }
                // An item count for a node already in the tree is applied at once.
                UGTreeNode item = NodeTree.FindNode(obj);
                if (item != null)
                {
                    NodeTree.AddItemsCount(item, count, true);
                }
                else
                {
                    // A count for a node not yet in the tree is parked, and a dialog tree's
                    // OnGetNodes replays it when that node arrives.
                    MissCntStruct missNode = new MissCntStruct
                    {
                        Obj = obj,
                        Count = count
                    };
                    lock (_listMissCntNodes)
                    {
                        // The Contains check keeps the same parked entry from being queued twice.
                        if (!_listMissCntNodes.Contains(missNode))
                        {
                            _listMissCntNodes.Add(missNode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.File, @"OnItemsCntGot Error: " + e.Message + @" " + e.StackTrace);
            }
            return QueryState.Cancelled;
        }
        #endregion

    }
}
