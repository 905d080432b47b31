/*
 * Keeps the mailbox tree in step with the publisher (`mPublisher`) and runs the modal dialog that
 * picks the search scope. `Query` answers publisher commands by reading `NodeTree`, and many
 * branches do that work through `InvokeIfRequired`. The search-start and search-finish handlers
 * save check states, refresh sub-counts and push the search status outward. `ShowTreeDialog` moves
 * this control into a modal form after saving check and expand states and ticking
 * `_selectedNodes`. On OK it rebuilds `_selectedNodes` from the ticks and notifies the publisher.
 * On Cancel it puts the saved ticks back. The shared state is `_selectedNodes`,
 * `NodeTree.OriginalNodesChecks`, `_originalNodesExpands` and `_dicCheckMailboxFolderThreads`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using Microsoft.API;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace LordaRio.UI.UserControls
{
    public partial class UGTreeControl : UGContainer
    {
        /// <summary>
        /// Merges the publisher's list of additional mailboxes into `_selectedNodes`, with the
        /// result cast to `List&lt;UGTreeNode&gt;`.
        /// </summary>
        private void AddAdditionalMailboxes()
        {
            var mailboxesList = (List<UGTreeNode>) mPublisher.Request(UGCommand.GetAdditionalMailboxes, null);
            foreach (var mailboxNode in mailboxesList)
            {
                // Membership is tested by `NodeIntId`, so a mailbox that is already selected is
                // not added a second time.
                if (!_selectedNodes.Contains(mailboxNode.NodeIntId)) _selectedNodes.Add(mailboxNode);
            }
        }

        /// <summary>
        /// Loads a mailbox's sub-layer after a delay, with at most one check in progress per object
        /// id. The flag in `_dicCheckMailboxFolderThreads` is set before the wait and cleared after
        /// the request. A second call for the same id while the first is waiting or loading returns
        /// at once.
        /// </summary>
        public void AdditionalCheckMailboxForContent(UGTreeNode mailboxNode)
        {
            var objID = UGTree.GetObjId(mailboxNode.NodeInfo);
            if (_dicCheckMailboxFolderThreads.ContainsKey(objID))
            {
                if (_dicCheckMailboxFolderThreads[objID]) return;

                _dicCheckMailboxFolderThreads[objID] = true;
            }
            else
            {
                _dicCheckMailboxFolderThreads.Add(objID, true);
            }
            // Blocks the calling thread for ten seconds, so callers on the UI thread would freeze
            // the window for that time.
            Thread.Sleep(10000);

            mPublisher.GetSubLayer(objID, mailboxNode.NodeInfo.ObjectSource);

            // Clearing the flag lets a later call for the same object run again.
            _dicCheckMailboxFolderThreads[objID] = false;
        }

        /// <summary>
        /// Returns the entry of `nodeList` whose id equals the tree parent of `child`, using
        /// `EqualsId`. It returns null for a null child, a null or empty list, or no match.
        /// </summary>
        public static UGTreeNode FindNodeParent(UGTreeNode child, ICollection<UGTreeNode> nodeList)
        {
            if (child == null || nodeList == null || nodeList.Count == 0) return null;

            foreach (UGTreeNode parentNode in nodeList)
            {
                if(((UGTreeNode)child.Parent).EqualsId(parentNode))
                    return parentNode;
            }
            return null;
        }

        /// <summary>
        /// Walks upward from the node's parent to the top of the tree and returns true at the first
        /// ancestor whose `Id`, `SubId` and `Type` all equal `parentId`. The node itself is never
        /// compared, so a top-level node always gives false.
        /// </summary>
        public static bool CheckNodeParent(UGTreeNode node, ObjId parentId)
        {
            for (UGTreeNode parentNode = (UGTreeNode)node.Parent; parentNode != null; parentNode = (UGTreeNode)parentNode.Parent)
            {
                var description = (BaseId)parentNode.NodeInfo.Description;
                var parentBaseId = (BaseId)parentId;
                if (description.Id == parentBaseId.Id && description.SubId == parentBaseId.SubId && description.Type == parentBaseId.Type)
                return true;

            }
            return false;
        }

        /// <summary>
        /// Takes a fresh snapshot of every node's check image when a search starts, emptying the
        /// old snapshot first so entries from an earlier search do not mix in.
        /// </summary>
        private void OnSearchStartedNotify()
        {
            NodeTree.OriginalNodesChecks.Clear();
            SaveNodesCheckState(NodeTree.RootNode);
        }

        /// <summary>
        /// Does nothing when the publisher asks actions to stop. Otherwise sub-counts are refreshed
        /// on a pool thread while the UI thread updates search status, expands the root and picks a
        /// selection.
        /// </summary>
        private void OnSearchFinishedNotify()
        {
            if (mPublisher.NeedStopActions) return;

            // Runs on a thread-pool thread. Only `BeginUpdate` and `EndUpdate` are marshalled, and
            // each top-level node gets its search sub-count added between them.
            WaitCallback addSubCounts = delegate
            {
                InvokeIfRequired((MethodInvoker)NodeTree.BeginUpdate);
                foreach (UGTreeNode node in NodeTree.Nodes)
                {
                    AddSearchSubCount(node);
                }
                InvokeIfRequired((MethodInvoker)NodeTree.EndUpdate);
            };
            ThreadPool.QueueUserWorkItem(addSubCounts);

            InvokeIfRequired((MethodInvoker)delegate
            {
                var root = NodeTree.GetRootNode();
                var propsObj = mPublisher.Request(UGCommand.GetSearchProperties, ControlOwned);
                var isActiveWorkspace = false;
                var workspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
                // Only the workspace whose `ControlOwned` matches this control counts as active,
                // so only the visible search drives the shared search control state.
                if (workspace != null && workspace.ControlOwned == ControlOwned)
                {
                    isActiveWorkspace = true;
                }
                if (propsObj != null)
                {
                    var props = (SearchProperties)propsObj;
                    Log(LogType.FILE_INFO, string.Format("OnSearchFinishedNotify props.Status={0}", props.Status));
                    // Completed and Cancelled both end the search. The status goes to the search
                    // control only for the active workspace, but the message is disabled for every
                    // workspace.
                    if (props.Status == SearchProperties.SearchStatuses.Completed || props.Status == SearchProperties.SearchStatuses.Cancelled)
                    {
                        if (isActiveWorkspace)
                        {
                            mPublisher.Notify(UGCommand.SetSearchControlState, props.Status);
                        }
                        Log(LogType.FILE_INFO, string.Format("OnSearchFinishedNotify disabling message {0}", ControlOwned));
                        // The message key is `ControlOwned` offset from `int.MinValue`. For
                        // example, `ControlOwned` 3 gives -2147483645.
                        mPublisher.Notify(UGCommand.DisableMessage, int.MinValue + (int)ControlOwned);
                    }
                    else if (isActiveWorkspace)
                    {
                        mPublisher.Notify(UGCommand.SetSearchControlState, props.Status);
                    }
                    root.Expand();
                    // The check below reads `SelectedNode.Equals`, so the root is selected first
                    // when nothing is selected.
                    if (NodeTree.SelectedNode == null)
                    {
                        NodeTree.SelectNode(root, true);
                    }
                    // The root preview is shown only when the root is selected and none of its
                    // items have been viewed yet.
                    if (NodeTree.SelectedNode.Equals(root) && root.ViewedItemsCount == 0)
                    {
                        ShowSearchRootPreview();
                    }
                }
                else if (isActiveWorkspace)
                {
                    // With no search properties, the active workspace's search control is still
                    // set to Completed.
                    mPublisher.Notify(UGCommand.SetSearchControlState, SearchProperties.SearchStatuses.Completed);
                }
            });
        }

        /// <summary>
        /// Answers publisher queries about this tree. A non-empty `toElement` that differs from
        /// `ControlOwned`'s text makes the call return null. Any exception is logged with its stack
        /// trace and gives null, as does any command without a case below.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement="")
        {
            try
            {
                if (!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
                    return null;

                switch (command)
                {
                    case UGCommand.FindNode:
                        {
                            var id = (BaseId) obj;
                            return NodeTree.FindNode(id);
                        }
                    case UGCommand.GetItemParentNodeById:
                        var income = (NotifyArgs)obj;
                        // Answered only when the request comes from this control's own workspace.
                        if (income.WorkspaceId != WorkspaceId) return null;
                        var objIdParent = (ObjId)income.Data;
                        return GetItemParentNodeById(objIdParent);

                    case UGCommand.GetStateImageIndex:
                        var stateNode = (UGTreeNode) obj;
                        return NodeTree.GetStateImageIndex(stateNode);

                    case UGCommand.GetCheck:
                        var treeNode = (UGTreeNode) obj;
                        return NodeTree.GetCheck(treeNode);

                    case UGCommand.GetSelectedNode:
                        return NodeTree.GetSelectedNode();

                    case UGCommand.GetRootNode:
                        return NodeTree.GetRootNode();

                    case UGCommand.GetNodes:
                        {
                            // A non-null `obj` is a bool that names the wanted kind of tree. True
                            // asks for the server tree and false for the dialog tree; on a
                            // mismatch the answer is null. For example, true sent to a dialog tree
                            // returns null.
                            if (obj != null)//a kind of filter
                            {
                                var needServerNodes = (bool)obj;
                                if ((needServerNodes && !IsDialogTree) || (!needServerNodes && IsDialogTree)) return null;
                            }

                            return NodeTree.Nodes;
                        }
                    case UGCommand.GetTreeRootIdList:
                        return NodeTree.TreeRootIdList;

                    case UGCommand.GetServerNodesIdList:
                        return NodeTree.ServersIdList;

                    case UGCommand.GetMailboxIdFromNodeId:
                        {
                            // The delegate fills this captured local, which is read after
                            // `InvokeIfRequired` returns.
                            UGTreeNode mailboxNode = null;
                            var id = (ObjId)obj;
                            InvokeIfRequired((MethodInvoker)delegate
                            {
                                if (id == null) return;
                                var node = (UGTreeNode)NodeTree.FindNode(id);
                                if (node == null) return;
                                // The nearest `AddressList` ancestor is taken first. Only when
                                // there is none and the node's `ObjectSource` is 0 is the nearest
                                // `GroupGCN` ancestor tried.
                                mailboxNode = (UGTreeNode)node.FindParentTypedNode(ObjectType.AddressList, false);
                                var idSource = node.NodeInfo.ObjectSource;
                                if (mailboxNode == null && idSource == 0)
                                {
                                    mailboxNode = (UGTreeNode)node.FindParentTypedNode(ObjectType.GroupGCN, false);
                                }
                            });
                            return mailboxNode != null ? mailboxNode.NodeInfo.Description.obj_id : null;
                        }
                    case UGCommand.GetExpandedOrCheckedMailboxes:
                        {
                            // Stays empty when the application node cannot be found. Otherwise it
                            // collects the expanded or checked mailboxes of every server node.
                            var list = new List<UGTreeNode>();
                            InvokeIfRequired((MethodInvoker)delegate
                            {
                                ApplicationNode appNode =
                                    (ApplicationNode)
                                        NodeTree.FindTypedNode(ObjectType.Application, BaseIdManager.GetApplicationId(), false);
                                if (appNode == null) return;
                                foreach (ServerNode node in NodeTree.ServersList)
                                {
                                    list.AddRange(node.GetExpandedOrCheckedMailboxes(NodeTree, appNode));
                                }
                            });
                            return list;
                        }
                    case UGCommand.GetNodeById:
                        // Dialog trees do not answer lookups by numeric id; here `obj` is an
                        // unsigned 64-bit id.
                        if (IsDialogTree) return null;
                        {
                            var id = (ulong) obj;
                            return NodeTree.FindNode(id);
                        }
                    case UGCommand.GetRequestSubLayersList:
                        return _requestedSubLayers;
                    case UGCommand.GetNodeIcon:
                        {
                            var node = (UGTreeNode) obj;
                            // An image is returned only when `ImageIndex` is below the image
                            // count; otherwise control falls through the `break` to the final
                            // null.
                            if (NodeTree.ImageList.Images.Count > node.ImageIndex)
                                return NodeTree.ImageList.Images[node.ImageIndex];
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Copies the `Checked` flag from an incoming item onto the matching item already stored in
        /// its parent node. The key is built from `Id` and `SubId` only. Items that are not stored
        /// yet are ignored, and the parent's `Items` collection is locked while it is read and
        /// written.
        /// </summary>
        private void CheckElement(ItemInfo itemInfo)
        {
            var node = GetItemParentNodeById(itemInfo.Description);
            if (node == null) return;
            var parent = node.NodeInfo;
            var baseId = new IdSubId { Id = itemInfo.Description.Id, SubId = itemInfo.Description.SubId};
            lock (parent.Items)
            {
                if (parent.Items.ContainsKey(baseId))
                {
                    var oldInfo = parent.Items[baseId];
                    oldInfo.Checked = itemInfo.Checked;
                }
            }

        }

        private void AddItemToNode(ItemInfo item)
        {
            var node = GetItemParentNodeById(item.Description);
            if (node == null) return;
            var parent = node.NodeInfo;
            // The item is added only when its recorded parent id equals the id of the node the
            // lookup found, so a lookup that lands on a different node drops the item.
            if (parent != null && item.Description.obj_id.Parent.Id == parent.Description.obj_id.Id)
            {
                node.AddItemInfo(item);
            }
        }

        /// <summary>
        /// `BeforeSelect` is raised before the selection changes, so `SelectedNode` here is still
        /// the node being left. That node's items are marked viewed. Controls with `ControlOwned` 0
        /// or below skip this.
        /// </summary>
        private void NodeTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            MethodInvoker invFunc = null;
            try
            {
                if (ControlOwned <= 0) return;
                if (invFunc == null) invFunc = delegate
                {
                    var node = (UGTreeNode)NodeTree.SelectedNode;
                    if (node == null) return;
                    UpdateViewedItemsCount(node);
                };
                InvokeIfRequired(invFunc);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "BeforeSelect Error: " + ex.Message + " " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Marks every item of the node as viewed. For example, a total of 42 gives a viewed count
        /// of 42, an additional count of 0, and a sub-count of 42 sent back to the tree.
        /// </summary>
        private void UpdateViewedItemsCount(UGTreeNode node)
        {
            if (node == null) return;
            node.ViewedItemsCount = node.TotalItemsCount;
            node.AdditionalItemsCount = 0;
            NodeTree.AddSubCount(node, (int)node.TotalItemsCount, false);
        }

        public UGTreeNode GetItemParentNodeById(ObjId objId)
        {
            // Locking `NodesLockObj` runs this lookup one at a time with other code that holds the
            // same lock while it changes nodes.
            lock (NodeTree.NodesLockObj)
            {
                return NodeTree.FindParentNodeById(objId);
            }
        }

        internal UGTreeNode GetParentItem(UGTreeNode node)
        {
            if (node != null && node.Parent != null)
                return (UGTreeNode)node.Parent;
            return null;
        }

        public UGTreeNode GetRootItem()
        {
            return NodeTree.GetRootNode();
        }

        public UGTree GetTree()
        {
            return NodeTree;
        }

        /// <summary>
        /// Every path returns `kQueryFailure`. The work lies in the side effects: a waiting search
        /// item for this search is forwarded as found, and then the root is expanded on the UI
        /// thread.
        /// </summary>
        private QueryState AfterGetHierarchy(ObjId obj, string fullPath, List<NodeInfo> nodes)
        {
            MethodInvoker invFunc = null;
            try
            {
                // Controls with no owner id and dialog trees take no part.
                if ((int)ControlOwned == 0 || IsDialogTree) return QueryState.kQueryFailure;
                var objPosToExpand = mPublisher.Request(UGCommand.GetWaitingItemPos, obj);
                if (objPosToExpand != null)
                {
                    var pos = (int)objPosToExpand;
                    // A position of -1 means no item is waiting for this object.
                    if (pos != -1)
                    {
                        var item =
                            (ItemInfo)mPublisher.Request(UGCommand.GetWaitingItem, pos);
                        // An item that belongs to another search returns early, so the root is not
                        // expanded in that case.
                        if (item.SearchId != (int)ControlOwned)
                            return QueryState.kQueryFailure;
                        mPublisher.Notify(UGCommand.OnSearchItemFound, item);
                    }
                }
                if (invFunc == null) invFunc = delegate
                {
                    var root = GetRootItem();
                    if (root != null)
                        root.Expand();
                };
                InvokeIfRequired(invFunc);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "AfterGetHierarchy Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.kQueryFailure;
        }

        public void ClearSelectedNodes()
        {
            _selectedNodes.Clear();
            // The publisher receives a new, empty list rather than `_selectedNodes` itself.
            mPublisher.Notify(UGCommand.SetSelectedNodes, new SetSelectedNodesParams(true, new List<UGTreeNode>(_selectedNodes)));
        }

        /// <summary>
        /// Shows the tree modally as the scope picker. States are saved, the current scope is
        /// ticked, and the dialog runs. OK turns the ticks into the new `_selectedNodes` and
        /// notifies; Cancel restores the ticks. After either, scrolling, `AfterSelect` and
        /// `RememberChecks` are put back.
        /// </summary>
        public void ShowTreeDialog()
        {
            // Only trees used for picking the search scope show this dialog.
            if (!IsSearchInTree) return;
            var dlg = new Form { AutoScaleMode = AutoScaleMode.Dpi };
            dlg.FormClosing += dlg_FormClosing;
            CreateTreeDialogAppearance(dlg);
            // Detached while the dialog is open so clicks in it do not run the normal selection
            // handler; it is attached again at the end.
            NodeTree.AfterSelect -= NodeTree_AfterSelect;
            // The scroll position is saved here and set back after the dialog closes.
            var stateIndex = Win32.GetScrollPos(NodeTree.Handle, 1);
            NodeTree.OriginalNodesChecks.Clear();
            SaveNodesCheckState(GetRootItem());
            NodeTree.LightMode = true;
            _originalNodesExpands.Clear();
            SaveNodesExpandState(GetRootItem());
            // With `RememberChecks` off, ticking in the dialog is kept apart from normal tick
            // tracking until it is turned back on at the end.
            NodeTree.RememberChecks = false;
            SetDialogNodesChecks(_selectedNodes);
            if (NodeTree != null && NodeTree.GetRootNode() != null)
            {
                NodeTree.RootNode.Expand();
                foreach (var node in NodeTree.GetRootNode().Nodes)
                {
                    var root = (UGTreeNode)node;
                    // Top-level nodes that are only partly ticked are expanded so their ticked
                    // children can be seen.
                    if (root.StateImageIndex == (int)CheckImage.kSemiChecked)
                    {
                        root.Expand();
                    }
                }
            }
            NodeTree.StopHookMouseWheel = true;
            var owner = Application.OpenForms[0];
            // Centers the dialog on the first open form. For example, an owner at Left 100 with
            // Width 1000 and a dialog 550 wide gives x = 100 + (500 − 275) = 325.
            var loc = new Point(owner.Left + (owner.Width / 2 - dlg.Width / 2), owner.Top + (owner.Height / 2 - dlg.Height / 2));//find owner center
            dlg.Location = loc;
            // Snapshot of the scope before the dialog, compared with the new scope on OK.
            var oldNodes = new SelectedNodesMap();
            foreach (UGTreeNode node in _selectedNodes)
            {
                oldNodes.Add(node);
            }
            var searchControl = (UGSearchControl)mPublisher.Request(UGCommand.GetSearchControl, null);
            // Saved so that Cancel can undo a change made with the additional-mailboxes checkbox
            // while the dialog was open.
            var includeMailboxes = searchControl.IncludeAdditionalMailboxes;
            TabStop = true;
            var res = dlg.ShowDialog();
            TabStop = false;
            searchControl.PreventCloseOnLoseFocus = false;
            NodeTree.StopHookMouseWheel = false;
            if (res == DialogResult.OK)
            {
                _selectedNodes.Clear();
                var list = new List<UGTreeNode>();
                GetSelectedNodes(GetRootItem(), ref list);
                AddSelectedNodes(list);
                // An unchanged set of nodes on a scope that was not user-defined is sent as a
                // plain selection. Any change, or a scope that was already user-defined, is sent
                // as user-defined.
                if (CompareNodeLists(oldNodes, _selectedNodes) && !searchControl.IsScopeUserDefined)
                {
                    mPublisher.Notify(UGCommand.SetSelectedNodes, new SetSelectedNodesParams(false, new List<UGTreeNode>(_selectedNodes)));
                }
                else
                {
                    mPublisher.Notify(UGCommand.SetSelectedNodesUserDefined, new SetSelectedNodesParams(false, new List<UGTreeNode>(_selectedNodes)));
                }
                ResetNodesCheckState(GetRootItem());
            }
            else
            {
                searchControl.IncludeAdditionalMailboxes = includeMailboxes;
                ResetNodesCheckState(GetRootItem());
                // The ticks are cleared first, then the snapshot taken before the dialog is
                // applied again.
                RestoreNodesChecks();
            }
            _acceptNotify = true;
            NodeTree.RememberChecks = true;
            Win32.SetScrollPos(NodeTree.Handle, 1, stateIndex, true);
            NodeTree.AfterSelect += NodeTree_AfterSelect;
            GetRootItem().Expand();
        }

        /// <summary>
        /// Tests whether two selections hold the same nodes by `NodeIntId`, ignoring order. For
        /// example, {A,B} and {B,A} match, while {A,B} and {A,C} do not, because their counts are
        /// equal but C is missing.
        /// </summary>
        private bool CompareNodeLists(SelectedNodesMap list1, SelectedNodesMap list2)
        {
            if (list1.Count != list2.Count) return false;
            foreach (var node in list1)
            {
                if (!list2.Contains(node.NodeIntId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the dialog around this control: a fixed border, no taskbar entry, and OK and
        /// Cancel buttons anchored top-right. An optional checkbox for additional mailboxes goes
        /// below the tree, and the buttons are then moved below the checkbox.
        /// </summary>
        private void CreateTreeDialogAppearance(Form dlg)
        {
            dlg.Font = new Font(Font.FontFamily, Resources.Common.FontSize);
            dlg.Height = 500;
            dlg.Width = 550;
            if (Program.ScaleFactor == 1.5)
            {
                dlg.Width = 650;
            }
            // Removing '&' drops mnemonic markers from the resource text before it is used as the
            // title.
            dlg.Text = ProductManager.ReadResource("App/Strings/SearchStrings/SearchIn").Replace("&", "");
            dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
            dlg.StartPosition = FormStartPosition.Manual;
            dlg.ShowInTaskbar = false;
            dlg.MaximizeBox = dlg.MinimizeBox = false;
            dlg.AutoSize = true;
            // A Windows Forms control has one parent, so adding this control moves it out of its
            // current container and into the dialog.
            dlg.Controls.Add(this);
            // The tree leaves 84 pixels for the buttons and margins; at the default height of 500
            // it is 416 tall.
            Height = dlg.Height - 55 - 6 - 23;
            Dock = DockStyle.Top;
            var bOk = new Button
            {
                Text = Dialogs.Ok,
                AutoSize = true,
                BackColor = Colors.ButtonBackColor
            };
            bOk.Click += TreeDlg_bOk_Click;
            var bCancel = new Button
            {
                Text = Dialogs.Cancel,
                AutoSize = true,
                BackColor = Colors.ButtonBackColor
            };
            bCancel.Click += TreeDlg_bCancel_Click;
            dlg.Controls.Add(bCancel);
            dlg.Controls.Add(bOk);
            // With width 550 and a 75-pixel Cancel button, Cancel sits at x = 550 − 6 − 75 − 15 =
            // 454 and OK at 454 − 6 − 75 = 373.
            bCancel.Left = dlg.Width - 6 - bCancel.Width - 15;
            bCancel.Top = dlg.Height - 20 - bCancel.Height - 20;
            // At 120 and 144 DPI the buttons move down 5 and 10 pixels.
            if (Program.DpiX == 120f)
            {
                bCancel.Top += 5;
            }
            else if (Program.DpiX == 144f)
            {
                bCancel.Top += 10;
            }
            bOk.Left = bCancel.Left - 6 - bOk.Width;
            bOk.Top = bCancel.Top;
            bOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // If the buttons would start left of the edge, the dialog widens by the overflow plus
            // 10 pixels.
            if (bOk.Left < 0)
            {
                dlg.Width += Math.Abs(bOk.Left) + 10;
            }
            if (mPublisher.ShowAdditionalMailboxesOption)
            {
                var cbExtraMailboxes = new CheckBox
                {
                    Checked = (bool)mPublisher.Request(UGCommand.GetAdditionalMailboxesState, null)
                };
                cbExtraMailboxes.CheckedChanged += cbAdditionalMailboxes_CheckedChanged;
                // The label text depends on whether `UGController.IsEdbDllInited` is set.
                cbExtraMailboxes.Text = UGController.IsEdbDllInited
                    ? Resources.UGSearchControl.AdditionalMailboxesCheckboxText
                    : Resources.UGSearchControl.AdditionalMailboxesCheckboxTextPst;
                dlg.Controls.Add(cbExtraMailboxes);
                cbExtraMailboxes.Top = Bottom + 6;
                cbExtraMailboxes.Left = 4;
                cbExtraMailboxes.Size = new Size(bOk.Left - cbExtraMailboxes.Left - 4, dlg.ClientSize.Height - cbExtraMailboxes.Top - 4);
                cbExtraMailboxes.AutoSize = true;
                if (Program.ScaleFactor == 1.25f)
                {
                    cbExtraMailboxes.Height += 10;
                    dlg.Height += 10;
                }
                if (Program.ScaleFactor == 1.5f)
                {
                    cbExtraMailboxes.Height += 30;
                    dlg.Height += 30;
                }
                // Both buttons move to 10 pixels below the checkbox, so the checkbox never sits
                // under them.
                bOk.Top = bCancel.Top = cbExtraMailboxes.Top + cbExtraMailboxes.Height + 10;
            }
            // An empty label just below the buttons; because the dialog is auto-sized, the form
            // grows to hold it.
            dlg.Controls.Add(new Label { Top = bCancel.Top + 10 });
            // Enter triggers OK and Esc triggers Cancel.
            dlg.AcceptButton = bOk;
            dlg.CancelButton = bCancel;
            dlg.BackColor = Colors.FormBackColor;
        }

        /// <summary>
        /// Runs while the dialog is open. The current ticks become `_selectedNodes` and a copy in
        /// `_originalSelectedNodes`, and that copy goes with the add or remove command. The ticks
        /// are then cleared and drawn again from `_selectedNodes` as it stands after the
        /// notification.
        /// </summary>
        private void cbAdditionalMailboxes_CheckedChanged(object sender, EventArgs e)
        {
            _selectedNodes.Clear();
            var list = new List<UGTreeNode>();
            GetSelectedNodes(GetRootItem(), ref list);
            AddSelectedNodes(list);
            _originalSelectedNodes.Clear();
            _originalSelectedNodes.AddRange(_selectedNodes);
            var checkBox = (CheckBox)sender;
            mPublisher.Notify(checkBox.Checked ? UGCommand.AddAdditionalMailboxes : UGCommand.RemoveAdditionalMailboxes,
                _originalSelectedNodes);
            ResetNodesCheckState(NodeTree.RootNode);
            SetDialogNodesChecks(_selectedNodes);
        }

        /// <summary>
        /// Ticks each selected node that can be found in the tree by base id, ticks all its
        /// children, and updates its parents' state. Nodes that are not in the tree are skipped,
        /// and an empty selection clears every tick.
        /// </summary>
        private void SetDialogNodesChecks(ICollection<UGTreeNode> selectedNodes)
        {
            foreach (var node in selectedNodes)
            {
                var nodeInTree = NodeTree.FindNode(node.NodeInfo.Description.base_id);
                if (nodeInTree != null)
                {
                    nodeInTree.StateImageIndex = (int)CheckImage.kChecked;
                    SetChildStates(nodeInTree, (int)CheckImage.kChecked);
                    NodeTree.SetParentState(nodeInTree, false);
                }
            }
            if (selectedNodes.Count == 0) ResetNodesCheckState(NodeTree.GetRootNode());
        }

        private void TreeDlg_bOk_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // The buttons were added straight to the form's controls, so their parent is the
            // dialog.
            var dlg = (Form)button.Parent;
            dlg.DialogResult = DialogResult.OK;
            dlg.Close();
        }

        private void TreeDlg_bCancel_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var dlg = (Form)button.Parent;
            dlg.DialogResult = DialogResult.Cancel;
            dlg.Close();
        }

        /// <summary>
        /// Sets the tree's `WaitHandle` and lets pending window messages run before the dialog
        /// closes.
        /// </summary>
        private void dlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            NodeTree.WaitHandle = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Collects the highest fully ticked nodes. A ticked child is added without visiting its
        /// children, a partly ticked child is searched further, and an unticked one is skipped. The
        /// starting node is added only when it is top-level and ticked. For example, partly ticked
        /// children A and B, with A1 and B1 ticked, give [A1, B1].
        /// </summary>
        private void GetSelectedNodes(UGTreeNode root, ref List<UGTreeNode> list)
        {
            if (root == null) return;
            if (root.Parent == null && root.StateImageIndex == (int)CheckImage.kChecked)
            {
                list.Add(root);
            }
            foreach (var node in root.Nodes)
            {
                var child = (UGTreeNode)node;
                if (child.StateImageIndex == (int)CheckImage.kChecked && !list.Contains(child))
                {
                    list.Add(child);
                }
                if (child.StateImageIndex == (int)CheckImage.kSemiChecked)//semichecked - go deeper
                {
                    GetSelectedNodes(child, ref list);
                }
            }
        }

        /// <summary>
        /// Records check images in pre-order. The starting node is recorded only when it is
        /// top-level; every descendant is always recorded.
        /// </summary>
        private void SaveNodesCheckState(UGTreeNode node)
        {
            if (node == null) return;
            if (node.Parent == null)
            {
                NodeTree.OriginalNodesChecks.Add(node, node.StateImageIndex);
            }
            foreach (var childNode in node.Nodes)
            {
                var child = (UGTreeNode)childNode;
                NodeTree.OriginalNodesChecks.Add(child, child.StateImageIndex);
                SaveNodesCheckState(child);
            }
        }

        /// <summary>
        /// Works like the check snapshot but records whether each node is expanded. An exception is
        /// logged and ends the walk where it happened, which leaves a partial snapshot.
        /// </summary>
        private void SaveNodesExpandState(UGTreeNode node)
        {
            if (node == null) return;
            try
            {
                if (node.Parent == null)
                {
                    _originalNodesExpands.Add(node, node.IsExpanded);
                }
                foreach (var childNode in node.Nodes)
                {
                    var child = (UGTreeNode)childNode;
                    _originalNodesExpands.Add(child, child.IsExpanded);
                    SaveNodesExpandState(child);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_ERROR, "SaveNodesExpandState Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void ResetNodesCheckState(UGTreeNode node)
        {
            if (node == null) return;
            // Nodes with image index -1 have no check image and keep it. Their children are still
            // visited.
            if (node.StateImageIndex != -1) node.StateImageIndex = (int)CheckImage.kUnchecked;
            foreach (var childNode in node.Nodes)
            {
                var child = (UGTreeNode)childNode;
                ResetNodesCheckState(child);
            }
        }

        /// <summary>
        /// Runs only while checkbox processing is enabled. The first pass puts every saved image
        /// back, looking nodes up by base id so that nodes rebuilt since the snapshot still match.
        /// The second pass runs after all children are restored and turns a ticked node into a
        /// partly ticked one if any direct child is not ticked. For example, a ticked parent with
        /// one unticked child becomes partly ticked.
        /// </summary>
        private void RestoreNodesChecks()
        {
            if (!NodeTree.EnableCheckBoxProcessing) return;
            foreach (var node in NodeTree.OriginalNodesChecks)
            {
                var nodeInTree = NodeTree.FindNode(node.Key.NodeInfo.Description.base_id);
                if (nodeInTree != null) nodeInTree.StateImageIndex = node.Value;
            }
            foreach (var node in NodeTree.OriginalNodesChecks)
            {
                var nodeInTree = NodeTree.FindNode(node.Key.NodeInfo.Description.base_id);
                if (nodeInTree != null && nodeInTree.StateImageIndex == (int)CheckImage.kChecked)
                {
                    foreach (UGTreeNode childNode in nodeInTree.Nodes)
                    {
                        if (childNode.StateImageIndex != (int)CheckImage.kChecked)
                        {
                            nodeInTree.StateImageIndex = (int)CheckImage.kSemiChecked;
                            break;
                        }
                    }
                }
            }
        }
    }

}
