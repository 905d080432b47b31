/*
 * Dispatches every command broadcast to the mailbox tree control: each case casts the payload in
 * obj to the type that command carries, updates NodeTree, the selection set and the node caches,
 * and often sends follow-up commands through mPublisher. Calls with notifications turned off, or
 * addressed to a different owner, are dropped before the switch. Tree and control changes mostly
 * go to the UI thread through InvokeIfRequired, Invoke or BeginInvoke. Some cases run on the
 * caller's thread, and one queues its work to the thread pool. Shared state such as
 * _selectedNodes, _nodeList, _lastDisplayedTreeView, _lastRequestedPreviewNode and
 * NodeTree.NodeCache is read and reset across cases. Any exception is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes.Enums;
using injector.eswrapper;
using AsyncClient.DataTypes.Full;
using ItemInfo=AsyncClient.DataTypes.Full.ItemInfo;
using injector;  
using System.Linq;

namespace LordaRio.UI.UserControls
{
	/// <summary>
	/// Дерево в котором отображаются почтовые ящики компании
	/// </summary>
	public partial class UGTreeControl : UGContainer
	{
		/// <summary>
		/// An empty toElement is a broadcast. A non-empty value must equal ControlOwned.ToString(),
		/// so the same command can target one page's tree while the others ignore it.
		/// </summary>
		public override void Notification(UGCommand command, Object obj, string toElement = "")
		{
			// For example, a message sent with toElement "Main" reaches a tree owned by
			// Destination and is dropped here. The same happens for every message while
			// _acceptNotify is false.
			if (!_acceptNotify || (!String.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement))
				return;
			// The catch at the end logs the failure for this command only. A wrong payload type,
			// for instance, ends this notification without reaching the sender.
			try
			{
				switch (command)
				{
					case UGCommand.DspchNotifyGot:
						{
							MethodInvoker updateProcessStatusDelegate = null;

							var notify = (Notify)obj;
							if (notify.Code == NotifyCode.JobComplited || notify.Code == NotifyCode.ItemsFound || notify.Code == NotifyCode.ItemsListReceived)
							{
								if (updateProcessStatusDelegate == null)
									updateProcessStatusDelegate = delegate()
									{
									};
								this.InvokeIfRequired(updateProcessStatusDelegate);
							}

							// TotalFound resets the selection to the root node on the UI thread.
							if (notify.Code == NotifyCode.TotalFound)
							{
								if (updateProcessStatusDelegate == null)
									updateProcessStatusDelegate = delegate()
									{
										SetSelectedNodes(NodeTree.RootNode);
									};
								this.InvokeIfRequired(updateProcessStatusDelegate);
							}

							// NoPermission reuses the ClearCtrl case with a null container name.
							// That case treats null as matching any container, so the whole tree
							// is emptied.
							if (notify.Code == NotifyCode.NoPermission)
							{
								Notification(UGCommand.ClearCtrl, null);
							}
						}
						break;

					case UGCommand.SetPublisher:
						// The publisher is accepted only once, while mPublisher is still null.
						// Later SetPublisher messages leave the existing controller in place.
						if (mPublisher == null)
						{
							base.Notification(command, obj);
							NodeTree.SetController((UGController)obj);
						}

						break;

					case UGCommand.ClearCtrl:
						string containerName = (string)obj;
						// A null or empty name clears this tree whatever its container is called.
						// Otherwise the name must equal ContainerName.
						if (String.IsNullOrEmpty(containerName) || String.Equals(containerName, ContainerName))
						{
							// Resets the selection, the nodes, the root, the root-request flag,
							// the node cache, the pending sub-layer requests and the remembered
							// nodes. Any later request then starts from an empty tree.
							EmptyDel clearCtrlDelegate = delegate()
							{
								_selectedNodes.Clear();
								NodeTree.Nodes.Clear();
								NodeTree.RootNode = null;
								NodeTree.RootGuidRequested = false;
								NodeTree.NodeCache.Clear();
								NodeTree.MouseDownNode = null;
								_requestedSubLayers.Clear();
								_lastDisplayedTreeView = null;
								_listMissNodes.Clear();
								_lastAddedNode = null;
								_lastRequestedPreviewNode = null;

								// Controls with a negative owner value do not report check state
								// or checked counts to the publisher.
								if ((int)ControlOwned >= 0)
								{
									mPublisher.Notify(UGCommand.CheckStateInform, false);
									mPublisher.Notify(UGCommand.FillCheckedElementsCount, new CheckedElementsCnt());
								}

								// Every menu item in the node context menu is hidden, because no
								// node is left for it to act on.
								foreach (ToolStripItem item in _nodeContextMenu.Items)
								{
									ToolStripMenuItem tsItem = item as ToolStripMenuItem;
									if (tsItem != null)
										tsItem.Available = false;
								}
							};
							// BeginInvoke queues the reset without blocking the calling thread
							// until the UI thread runs it.
							if (InvokeRequired)
								BeginInvoke(clearCtrlDelegate);
							else
								clearCtrlDelegate();
						}
						break;

					case UGCommand.SetImageList:
						EmptyDel setImageListDelegate = delegate()
						{
							// The image list is created at most once. The context menu is built
							// only together with it, because ReinitializeMenu reads the menu icons
							// from NodeTree.ImageList.
							if (NodeTree.ImageList == null)
							{
								NodeTree.ImageList = new TreeViewImageList();
								NodeTree.ImageList.ImageSize = new System.Drawing.Size(ImageSizes.mImageWidth,
																					   ImageSizes.mImageHeight);

								InitializeNodeContextMenu();
							}
						};
						// Invoke is synchronous, so the image list exists by the time this
						// notification returns.
						if (InvokeRequired)
							Invoke(setImageListDelegate);
						else
							setImageListDelegate();
						break;

					case UGCommand.ListItemAdded:
						// Dialog trees do not report item loading.
						if (IsDialogTree)
							return;

						ItemInfo itemInfo = (ItemInfo)obj;
						// Items whose parent is not in the tree, and items marked Offline, are
						// skipped according to the comment below. Only items that pass get a
						// status update.
						var parentNode = NodeTree.FindNode(itemInfo.Description.obj_id.Parent);

						// не добавляем псевдоузлы
						if (parentNode == null || itemInfo.Description.DataState == AsyncClient.DataTypes.Enums.DataState.Offline)
							return;

						// Posts a get-items status message for this control's page. The last
						// argument is the owner value, as in the ListFillCompleted case.
						var uginf = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, -1,
							-4, Resources.UGStatusBar.StGetItemsText, false, (int)ControlOwned);
						mPublisher.SetStatus(uginf);
						break;
					// ItemCheckChanged carries a signed increment. UnselectExportedItem below
					// sends -1 through this same case.
					case UGCommand.ItemCheckChanged:
						if (WorkspaceId == -1)
							return;

						var checkIncrements = (ObjCount)obj;
						long count = checkIncrements.Count;
						var checkedNode = NodeTree.FindNode(checkIncrements.ObjId);
						if (checkedNode == null)
							return;


						int oldStateImageIndex = checkedNode.StateImageIndex;
						// The increment is applied to the node itself first. When the owner value
						// is positive it is then added to every ancestor up to the top. For
						// example, +3 on a folder two levels deep adds 3 to the folder, its parent
						// and the top node.
						checkedNode.CheckedItemsCount += count;

						if ((int)ControlOwned > 0)
							for (LordaRio.UI.Controls.UGTreeNode parentCheckNode = (LordaRio.UI.Controls.UGTreeNode)checkedNode.Parent; parentCheckNode != null;
								 parentCheckNode = (LordaRio.UI.Controls.UGTreeNode)parentCheckNode.Parent)
								parentCheckNode.CheckedItemsCount += count;

						bool mailboxAllChildsChecked = true;
						bool mailboxOneChildChecked = false;
						foreach (System.Windows.Forms.TreeNode mailboxChild in checkedNode.Nodes)
						{
							if (mailboxChild.StateImageIndex == 0 || mailboxChild.StateImageIndex == 2)
								mailboxAllChildsChecked = false;
							if (mailboxChild.StateImageIndex != 0)
								mailboxOneChildChecked = true;
						}
						if (checkedNode.CheckedItemsCount > 0)
							mailboxOneChildChecked = true;
						if (checkedNode.Nodes.Count == 1 && !checkedNode.AllNodesGot)
						{
							var childNode = checkedNode.Nodes[0] as LordaRio.UI.Controls.UGTreeNode;
							if (childNode != null)
								if (childNode.NodeInfo.Description.obj_id.Id == 18446744073709551614UL)
								{
									mailboxAllChildsChecked = false;
									mailboxOneChildChecked = false;
								}
						}

						// SetParentState(true) runs on the UI thread, where it may change
						// checkedNode.StateImageIndex. The comparison below depends on that.
						System.Windows.Forms.MethodInvoker updateCheckedStatusDelegate = delegate()
						{
							NodeTree.SetParentState(checkedNode, true);
						};
						// A disposed tree cannot be invoked on, so the handler stops before any
						// counters or notifications are touched.
						if (NodeTree.IsDisposed)
							return;
						this.InvokeIfRequired(updateCheckedStatusDelegate);

						// When the node's check image did not change, the increment is added to
						// the tree-wide checked count, and the rebuilt counts are sent to the
						// publisher on the UI thread.
						if (oldStateImageIndex == checkedNode.StateImageIndex)
						{
							NodeTree.CheckedItemsCount += (int)count;
							var cnt = NodeTree.ConstructCheckedElementsCnt();
							MethodInvoker updateCheckedElementsCount = delegate()
							{
								mPublisher.Notify(UGCommand.FillCheckedElementsCount, cnt);
							};
							this.InvokeIfRequired(updateCheckedElementsCount);
						}

						// A changed image triggers another SetParentState pass with false on this
						// thread. An unchanged one records the node in _nodeList once, with
						// duplicates skipped.
						if (oldStateImageIndex != checkedNode.StateImageIndex)
							NodeTree.SetParentState(checkedNode, false);
						else
						{
							if (!_nodeList.Contains(checkedNode))
								_nodeList.Add(checkedNode);
						}
						break;

					// Only first-level nodes are handled, and only while the publisher reports
					// additional mailboxes as enabled. State 0 removes an unselected node from
					// _selectedNodes, and any other state adds it.
					case UGCommand.NodeCheckChanged:
						if (_isDialogTree)
							break;

						var changedNodes = (List<LordaRio.UI.Controls.NodeCheckChangedEnum>)obj;
						var additionalMailboxesState = (bool)mPublisher.Request(UGCommand.GetAdditionalMailboxesState);
						foreach (var changed in changedNodes)
						{
							var changedNode = changed.ObjId;
							if (changedNode != null && UGTree.IsFirstLevelNode(changedNode))
							{
								if (additionalMailboxesState)
								{
									if (changed.State == 0)
									{
										if (_selectedNodes.Contains(changedNode.NodeIntId) && !changedNode.IsSelected)
											_selectedNodes.Remove(changedNode.NodeIntId);
									}
									else if (!_selectedNodes.Contains(changedNode.NodeIntId))
										_selectedNodes.Add(changedNode);
								}
							}
						}
						// The selection is always sent as a new list, even when nothing changed,
						// so receivers never hold the live _selectedNodes collection.
						mPublisher.Notify(UGCommand.SetSelectedNodes,
							new SetSelectedNodesParams(false, new List<LordaRio.UI.Controls.UGTreeNode>(_selectedNodes)));
						break;

					case UGCommand.GetCheckedElementsForRecover:
						if (IsDialogTree)
							return;

						// The Recover payload is filled in place. Nothing happens when the tree
						// has no root yet.
						Recover rec = (Recover)obj;
						if (NodeTree.GetRootNode() == null)
							return;

						// Search pages with a positive owner value and no SQL library initialised
						// collect checked items from the search tree. All other cases reset the
						// checked counts first and then refill the list from the root.
						if ((int)ControlOwned > 0 && !UGController.IsSqlDllInited)
						{
							GetSearchCheckedItemsList(rec.Items, NodeTree.GetRootNode());
						}
						else
						{
							NodeTree.ClearCheckedCount();
							NodeTree.FillCheckedElementsList(rec, NodeTree.GetRootNode(), true);
						}
						
						break;

					case UGCommand.DeleteProcessing:
						NodeTree.DeleteProcessingNode();
						break;

					case UGCommand.TreeCheckRoot:
						// The root's state image is set to 0 before SetNextState, so the next
						// state is always computed from that fixed starting index.
						EmptyDel clearTreeSelectionDelegate = delegate()
						{
							var rootNode = NodeTree.GetRootNode();

							if (rootNode != null)
							{
								rootNode.StateImageIndex = 0;
								NodeTree.SetNextState(rootNode);
							}
						};
						if (InvokeRequired)
							BeginInvoke(clearTreeSelectionDelegate);
						else
							clearTreeSelectionDelegate();
						break;

					case UGCommand.EnableTreeCheckBoxes:
						bool enable = (bool)obj;
						MethodInvoker setEnableCheckBoxDelegate = delegate()
						{
							NodeTree.EnableCheckboxes(enable);
						};
						this.InvokeIfRequired(setEnableCheckBoxDelegate);
						break;

					case UGCommand.SearchItemChecked:
						CheckElement((ItemInfo)obj);
						break;

					case UGCommand.GotSearchItem:
						NotifyArgs na = (NotifyArgs)obj;
						// Search results are accepted only for this tree's workspace. Results from
						// other workspaces are ignored.
						if (na.WorkspaceId != WorkspaceId)
							return;
						ItemInfo addItem = (ItemInfo)na.Data;
						AddItemToNode(addItem);
						break;

					case UGCommand.SelectNode:
						var nodeId = (BaseId) obj;
						MethodInvoker selectNodeDelegate = delegate()
						{
							NodeTree.SelectNode(nodeId);
						};
						this.InvokeIfRequired(selectNodeDelegate);
						break;

					case UGCommand.ListFillCompleted:
						LordaRio.UI.Controls.UGTreeNode filledNode = null;
						// NodeTree.Invoke is synchronous, so filledNode is set before the check
						// below reads it.
						MethodInvoker listFillCompletedDelegate = delegate()
						{
							filledNode = NodeTree.GetSelectedNode();
						};
						NodeTree.Invoke(listFillCompletedDelegate);

						// Ready is considered only when the selected node has all its items, with
						// ItemsCount equal to TotalItemsCount, or lists in FlatFull mode.
						if (filledNode != null)
							if ((long)filledNode.ItemsCount == filledNode.TotalItemsCount ||
								filledNode.NodeInfo.ListMode == ListMode.FlatFull)
							{
								var gettingItemMessage = (SearchProperties)mPublisher.Request(UGCommand.GetSearchProperties, (int)ControlOwned);
								// The status goes to page ControlOwned when that value is
								// positive, and to page 0 otherwise. For example, a tree with
								// owner 3, no search properties and SQL not initialised posts no
								// Ready status.
								int page = (int)ControlOwned > 0 ? (int)ControlOwned : 0;
								var readyInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, -1, -1, Resources.UGStatusBar.ReadyText, false, page);
								if (gettingItemMessage != null || (int)ControlOwned <= 0 || (((int)ControlOwned > 0) && UGController.IsSqlDllInited))
									mPublisher.SetStatus(readyInfo);
							}
						break;

					case UGCommand.AddProcessingNode:
						MethodInvoker addProcessingNodeDelegate = delegate()
						{
							// The processing node is added only when the tree holds just its root.
							// The checkboxes of the root and its direct children are hidden while
							// it shows.
							if (NodeTree.Nodes.Count == 1)
							{
								NodeTree.AddProcessingNode(LordaRio.ServiceClasses.ProcessingNodeStatus.Processing);
								NodeTree.HideCheckBox(NodeTree.RootNode);
								foreach (LordaRio.UI.Controls.UGTreeNode childNode in NodeTree.RootNode.Nodes)
								{
									NodeTree.HideCheckBox(childNode);
								}
							}
						};
						this.InvokeIfRequired(addProcessingNodeDelegate);
						break;

					case UGCommand.SetNodePreview:
						var nodeObjId = (ObjId) obj;
						var previewNode = NodeTree.FindNode(nodeObjId);
						// Preview switching applies only to nodes counted as ItemsWithNodes. The
						// list control replaces the preview tab, and NoItemsForPreview is sent
						// when the node has no items.
						if (previewNode == null || previewNode.NodeInfo.CountType != SubView.ItemsWithNodes)
							return;
						mPublisher.Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.ToString());
						mPublisher.Notify(UGCommand.ShowCtrl, "UGListControl", ControlOwned.ToString());
						if (previewNode.TotalItemsCount == 0)
						{
							mPublisher.Notify(UGCommand.NoItemsForPreview, null, ControlOwned.ToString());
						}
						break;

					case UGCommand.SaveLastDisplayedTreeView:
						_lastDisplayedTreeView = (ObjId)obj;
						break;

					case UGCommand.CollapsListPanel:
						var selNode = NodeTree.GetSelectedNode();
						// When the selected node has no items, the first panel of the preview
						// splitter is collapsed. Destination trees use the EsPreview splitter
						// instead. The get-items status is cleared afterwards.
						if (selNode != null && selNode.ItemsCount <= 0)
						{
							var splitterInfo = new SplitterInfo() {Splitter = SplitterInfo.SplitterId.Preview};
							if (ControlOwned == LordaRio.UI.ControlOwned.Destination)
								splitterInfo.Splitter = SplitterInfo.SplitterId.EsPreview;
							splitterInfo.PanelNum = 1;
							splitterInfo.Collapsed = true;
							mPublisher.Notify(UGCommand.SetSplitterInfo, splitterInfo, ControlOwned.ToString());
							
							mPublisher.Notify(UGCommand.ClearGetitemsStatus);
						}
						break;

					case UGCommand.DeleteProcessingNode:
						NodeTree.DeleteProcessingNode();
						break;

					case UGCommand.ShowTreeDialog:
						// The entry filter already requires toElement to match this control's
						// owner. This check therefore limits the dialog to a Main-owned tree that
						// was addressed explicitly.
						if (toElement != LordaRio.UI.ControlOwned.Main.ToString())
							return;

						ShowTreeDialog();
						break;
					case UGCommand.ClearSearchFields:
						ClearSelectedNodes();
						break;
					case UGCommand.SetNeedCancelOpening:
						SetNeedCancelOpening();
						break;
					case UGCommand.SetTreeCheckBoxes:
						var toCheck = (TreeCheckBoxesStruct) obj;
						NodeTree.SetTreeCheckBoxes(toCheck.HItem, toCheck.NRoot, toCheck.BFromList);
						break;

					case UGCommand.SetNodeItemCheck:
						// определить узел по ObjId
						ThreadPool.QueueUserWorkItem(delegate(object itemInfoObj)
						{ 
							var checkedItemInfo = (AsyncClient.DataTypes.Full.ItemInfo) itemInfoObj;
							LordaRio.UI.Controls.UGTreeNode itemNode = this.GetItemParentNodeById(checkedItemInfo.Description.obj_id);

							if (itemNode != null)
							{
								AsyncClient.DataTypes.Full.IdSubId idSubId = new AsyncClient.DataTypes.Full.IdSubId()
								{
									Id = checkedItemInfo.Description.Id,
									SubId = checkedItemInfo.Description.SubId
								};

								lock (itemNode.NodeInfo.Items)
								{

									// Only items already loaded into the node get the new Checked
									// value. Items not present are left alone.
									if (itemNode.NodeInfo.Items.ContainsKey(idSubId))
									{
										ItemInfo item = itemNode.NodeInfo.Items[idSubId];
										item.Checked = checkedItemInfo.Checked;
									}
								}
							}
						}, obj);
						break;

					case UGCommand.SearchFinished:
						OnSearchFinishedNotify();
						break;
					case UGCommand.SetSelectedNodes:
					case UGCommand.SetSelectedNodesUserDefined:
					case UGCommand.SetAdditionalNodes:

						// Negative owners never take a selection. Other trees take one only when
						// they are on the active page or are a dialog tree.
						if ((int)ControlOwned < 0)
							return;
						var activePageControlOwned = (ControlOwned)mPublisher.Request(UGCommand.GetActivePageControlOwned);
						if (this.ControlOwned != activePageControlOwned && !IsDialogTree)
							return;

						var setParams = (SetSelectedNodesParams)obj;
						// The incoming nodes are copied before _selectedNodes is cleared. This
						// keeps the new selection intact even when the parameter list shares its
						// contents with _selectedNodes.
						var newSelectedNodes = new List<Controls.UGTreeNode>(setParams.SelectedNodes);
						_selectedNodes.Clear();
						AddSelectedNodes(newSelectedNodes);
						AddAdditionalMailboxes();

						break;

					case UGCommand.AddSearchRoot:
						MethodInvoker addSearchRootCB = null;
						var notifyArgs = (NotifyArgs)obj;
						// The search root is accepted only for this tree's workspace, and only
						// when Data holds a tree node.
						if (notifyArgs.WorkspaceId != WorkspaceId)
							return;
						var node1 = notifyArgs.Data as LordaRio.UI.Controls.UGTreeNode;
						if (node1 == null)
							return;
						if (addSearchRootCB == null)
							addSearchRootCB = delegate()
							{
								// An existing node with the same id is reused. Otherwise a node is
								// created from a copy of the NodeInfo. GuidXml is copied only when
								// IsNullOrEmptyOrZero reports false.
								var searchRootNode = NodeTree.FindNode(node1.NodeId);
								if (searchRootNode == null)
									searchRootNode = NodeTree.AddExchangeMailboxTreeNode(new InjectionNodeStruct { CreatedNode = new LordaRio.UI.Controls.UGTreeNode(node1.Text, new NodeInfo(node1.NodeInfo)) });

								if (!node1.GuidXml.IsNullOrEmptyOrZero())
									searchRootNode.GuidXml = node1.GuidXml;
							};
						this.InvokeIfRequired(addSearchRootCB);
						break;
					case UGCommand.AddSqlSearchNodes:
						AddSqlSearchNodes(obj);
						break;
					case UGCommand.NodeExpand:
						var nodeExpandId = (BaseId) obj;

						// меняем NodesAsked самостоятельно, чтобы потом не создавать фейковый ProcessingNode
						var nodeToExpand = NodeTree.FindNode(nodeExpandId);
						if (nodeToExpand == null)
							return;

						nodeToExpand.NodesAsked = true;
						break;

					case UGCommand.RemoveMailboxNode:
						var removeNodeId = (BaseId) obj;
						// The node lookup here passes true as its third argument, unlike the other
						// FindNode calls in this method.
						var removeMailboxNode = NodeTree.FindNode(removeNodeId, NodeTree.Nodes, true);

						if (removeMailboxNode == null)
							return;

						// The mailbox id is dropped from the publisher's created-object list, the
						// root id list and the node cache before the node leaves the tree.
						if (mPublisher.CreatedObjectsIdsList.ContainsKey(removeMailboxNode.NodeInfo.Description.obj_id))
							mPublisher.CreatedObjectsIdsList.Remove(removeMailboxNode.NodeInfo.Description.obj_id);
						if (NodeTree.TreeRootIdList.Contains(removeNodeId.Id))
							NodeTree.TreeRootIdList.Remove(removeNodeId.Id);
						RemoveNodeFromNodeCache(removeMailboxNode);
						removeMailboxNode.Remove();

						// если в сервере не осталось ящиков, его нужно тоже удалить
						var mboxServer = NodeTree.FindNode(removeMailboxNode.NodeInfo.Description.Parent);
						if (mboxServer != null && mboxServer.Nodes.Count == 0 &&
							NodeTree.ServersIdList.Contains(mboxServer.NodeInfo.Description.Id))
						{
							NodeTree.ServersIdList.Remove(mboxServer.NodeInfo.Description.Id);
							RemoveNodeFromNodeCache(mboxServer);
							mboxServer.Remove();
						}

						// если ящиков не осталось, восстановление предлагается начать с начала.
						if (NodeTree.TreeRootIdList.Count == 0)
							NodeTree.RootNode = null;
						break;


					case UGCommand.AddNodeInTreeRoot:
						// When _addNode is false, nodes sent for the tree root are ignored.
						if (!_addNode)
							return;
						var insNode = (InjectionNodeStruct)obj;
						MethodInvoker addNodeDelegate = delegate()
						{
							NodeTree.AddExchangeMailboxTreeNode(insNode);
						};
						this.InvokeIfRequired(addNodeDelegate);
						break;

					case UGCommand.AddSearchNode:
						{
							
							// NodesLockObj is held for the whole walk, so the OnGetNode calls for
							// one search node do not interleave with other locked node updates.
							lock (NodeTree.NodesLockObj)
							{


								var addNode = (LordaRio.UI.Controls.UGTreeNode)obj;

								List<LordaRio.UI.Controls.UGTreeNode> parentNodesList = new List<Controls.UGTreeNode>();
								// The walk collects the node and each ancestor that itself has a
								// parent, so the top node is left out. Reversing the list puts the
								// nodes in top-down order. For example, C under B under A gives
								// [C, B], which becomes [B, C].
								while (addNode.Parent != null)
								{
									parentNodesList.Add(addNode);
									addNode = (LordaRio.UI.Controls.UGTreeNode)addNode.Parent;
								}
								parentNodesList.Reverse();

								foreach (var tNode in parentNodesList)
								{
									MethodInvoker addRootDelegate = null;
									MethodInvoker addRootFinishedDelegate = null;
									// Each path node is requested as a flat, full listing that
									// counts items together with nodes. It is requested only if
									// NodeTree.NodeCache lacks its id.
									var nInfo = new NodeInfo(tNode.NodeInfo) { ListMode = ListMode.FlatFull, CountType = SubView.ItemsWithNodes };


									LordaRio.UI.Controls.UGTreeNode topNode = null;

									if (!NodeTree.NodeCache.Contains(tNode.NodeId))
									{
										if (addRootDelegate == null)
											addRootDelegate = delegate()
											{
											};

										this.InvokeIfRequired(addRootDelegate);

										OnGetNode(nInfo, true, ControlOwned.ToString());

										if (addRootFinishedDelegate == null)
											addRootFinishedDelegate = delegate()
											{
											};
										this.InvokeIfRequired(addRootFinishedDelegate);
									}

									// When the last node added matches this path element, that
									// added node takes over the element's non-empty GuidXml.
									if (_lastAddedNode != null && !String.IsNullOrEmpty(tNode.GuidXml) && _lastAddedNode.NodeInfo.Description.obj_id == nInfo.Description.obj_id)
										_lastAddedNode.GuidXml = tNode.GuidXml;
								}
							}

							break;
						}

						

					case UGCommand.AddNoSearchResultsNode:
						var noResultsDelegate = new MethodInvoker(delegate()
																		   {
																			   var n = NodeTree.AddProcessingNode(LordaRio.ServiceClasses.ProcessingNodeStatus.NoSearchResults);

																			   //for ni search marker to know that it's no results node, while serching for a particular node to preview
																			   if (n != null)
																				   n.NodeInfo.Description.obj_id.Id = 18446744073709551613UL;

																			   // The no-results node is followed by disabling the
																			   // tree checkboxes through the publisher.
																			   mPublisher.Notify(UGCommand.EnableTreeCheckBoxes, false, ControlOwned.ToString());
																		   });
						this.InvokeIfRequired(noResultsDelegate);
						break;

					case UGCommand.RefreshMailbox:
						if (IsDialogTree)
							return;

						var refreshPublsherId = (BaseId)obj;
						// The id is compared with each server under the tree root. A match
						// refreshes all of that server's mailboxes and ends the search. Otherwise
						// each mailbox under the server is compared, and every match is refreshed.
						foreach (LordaRio.UI.Controls.UGTreeNode server in NodeTree.Nodes)
						{
							if (server.EqualsId(refreshPublsherId))
							{
								foreach (LordaRio.UI.Controls.UGTreeNode mbox in server.Nodes)
									mPublisher.RefreshMailbox(mbox);
								break;
							}

							foreach (LordaRio.UI.Controls.UGTreeNode mbox in server.Nodes)
							{
								if (mbox.EqualsId(refreshPublsherId))
								{
									mPublisher.RefreshMailbox(mbox);
								}
							}
						}
						break;

					case UGCommand.NewMailbox:
						if (IsDialogTree)
							return;

						// Opens the mailbox-creation form for the parent given in the payload.
						// Dialog trees skip this.
						var parent = (ObjId)obj;
						mPublisher.CreateMailboxForm(parent);
						break;

					case UGCommand.SearchStarted:
						this.InvokeIfRequired((MethodInvoker)OnSearchStartedNotify);
						break;

					case UGCommand.RemoveFolder:
						var folderId = (ObjId)obj;
						MethodInvoker removeFolderDelegate = delegate()
						{
							// The removed folder's id is stored as the last displayed view on the
							// UI thread.
							_lastDisplayedTreeView = folderId;
						};
						this.InvokeIfRequired(removeFolderDelegate);
						break;

					case UGCommand.RenameFolder:
						RenameFolderStruct rfs = (RenameFolderStruct)obj;
						MethodInvoker renameFolderDelegate = delegate()
						{
							// The rename applies only when a node with that id is still in the
							// tree.
							var renamedNode = NodeTree.FindNode(rfs.NodeInfo.Description.obj_id);
							if (renamedNode != null) renamedNode.Text = rfs.Name;
						};
						this.InvokeIfRequired(renameFolderDelegate);
						break;

					case UGCommand.RemoveItem:
						RemoveItemStruct ris = (RemoveItemStruct)obj;
						MethodInvoker removeItemsDelegate = delegate()
						{
							// The item is removed from its node's Items dictionary, and the node's
							// total item count drops by one.
							var itemNode = NodeTree.FindNode(ris.NodeId);
							if (itemNode == null) return;
							itemNode.NodeInfo.Items.Remove(ris.ItemId);
							itemNode.TotalItemsCount -= 1;
						};
						this.InvokeIfRequired(removeItemsDelegate);
						break;

					case UGCommand.RemoveNodeFromNodeCache:
						var nodeToRemove = (UGTreeNode)obj;
						RemoveNodeFromNodeCache(nodeToRemove);
						break;

					case UGCommand.ResetSubnodesCountGotFlag:
						var parentNodeId = (BaseId) obj;
						var parentNode1 = NodeTree.FindNode(parentNodeId);
						if (parentNode1 == null)
							return;
						// Clearing SubnodesCountGot makes the node's subnode count be treated as
						// not yet received.
						parentNode1.SubnodesCountGot = false;
						break;

					case UGCommand.UnselectExportedNode:
						var nodeToRemove1 = (UGTreeNode) obj;
						MethodInvoker removeExportedNodeDelegate1 = delegate()
						{
							NodeTree.UnselectExportedNode(nodeToRemove1);
						};
						this.InvokeIfRequired(removeExportedNodeDelegate1);
						break;

					case UGCommand.UnselectExportedItem:
						var itemId = (ObjId)obj;
						var parent1 = (UGTreeNode)NodeTree.FindNode(itemId.Parent);
						if (parent1 == null)
							return;

						// A loaded item is unchecked in place. An item not loaded yet is recorded
						// in UnselectItems instead.
						lock (parent1.NodeInfo.Items)
						{
							var idSubId = new IdSubId()
							{
								Id = itemId.Id,
								SubId = itemId.SubId
							};

							if (parent1.NodeInfo.Items.ContainsKey(idSubId))
							{
								var uncheckedItem = parent1.NodeInfo.Items[idSubId];
								uncheckedItem.Checked = false;
							}
							else
								parent1.NodeInfo.UnselectItems.Add(itemId);
								
						}

						// Parents whose state image is 0 or lower have nothing to decrement.
						// Others get a -1 ItemCheckChanged for a copy of the parent id, which
						// comes back through the ItemCheckChanged case above.
						if (parent1.StateImageIndex <= 0)
							return;

						var oic = new ObjCount()
						{
							ObjId = new ObjId()
							{
								Id = itemId.Parent.Id,
								RootId = itemId.Parent.RootId,
								SubId = itemId.Parent.SubId,
								Type = itemId.Parent.Type
							},
							Count = -1
						};
						mPublisher.Notify(UGCommand.ItemCheckChanged, oic, ControlOwned.ToString());
						break;

					case UGCommand.IncItemsCount:
						ObjId pid = (ObjId)obj;
						var id = pid.Key;
						if (!NodeTree.NodeCache.Contains(id))
							return;
						// Nodes absent from NodeTree.NodeCache are skipped. A total of zero or
						// below restarts at 1, so -1 and 0 both become 1, while 5 becomes 6.
						var incNode = NodeTree.NodeCache[id];
						if (incNode.TotalItemsCount <= 0)
							incNode.TotalItemsCount = 1;
						else
							incNode.TotalItemsCount += 1;
						MethodInvoker incCountDelegate = delegate()
						{
						};
						this.InvokeIfRequired(incCountDelegate);
						break;

					case UGCommand.UpdateFoundCountForNode:
						var itemObjId = (ObjId)obj;
						lock (NodeTree.NodesLockObj)
						{
							// Checkbox processing is switched on before counting if it is off.
							// Then the item's parent node and every ancestor above it gain one
							// additional item, all under NodesLockObj.
							if (!NodeTree.EnableCheckBoxProcessing)
								mPublisher.Notify(UGCommand.EnableTreeCheckBoxes, true, ControlOwned.ToString());

							for (var countNode = GetItemParentNodeById(itemObjId); countNode != null; countNode = (UGTreeNode)countNode.Parent)
								countNode.AdditionalItemsCount += 1;
						}
						break;

					case UGCommand.GetItemsFirstPage:
						var arg = (NotifyArgs)obj;
						var firstPageNode = (LordaRio.UI.Controls.UGTreeNode)arg.Data;
						UpdateViewedItemsCount(firstPageNode);
						break;

					case UGCommand.DoDropInNode:
						if (IsDialogTree)
							return;

						var disp = (IDataObject)obj;
						var currentNode = NodeTree.GetSelectedNode();
						DoDropInNode(currentNode, disp);

						break;

					case UGCommand.UpdateSearchTabFoundCount:
						
						// The root node's name and text are set to the search query caption of
						// this page's workspace. Nothing changes when no workspace is returned.
						object ugw = mPublisher.Request(UGCommand.GetWorkspace, (int)ControlOwned);

						if (ugw == null)
							return;

						UGWorkspace ugWorkspace = (UGWorkspace)ugw;

						string nodeText = UGSearchControl.GetSearchQueryCaption(ugWorkspace.SearchQuery, (int)ControlOwned, true);

						NodeTree.RootNode.NodeInfo.Name = nodeText;
						NodeTree.RootNode.Name = nodeText;
						MethodInvoker updateTabHeaderDelegate = delegate
						{
						};
						this.InvokeIfRequired(updateTabHeaderDelegate);
						break;
					case UGCommand.UpdatePageNavigation:
						MethodInvoker niGetSearchPreviewObjectSubnodesDelegate = delegate()
						{
							LordaRio.UI.Controls.UGTreeNode activeNode = (LordaRio.UI.Controls.UGTreeNode)NodeTree.SelectedNode;

							//если активность из другого конроллера; для elements explorer
							if (activeNode == null)
								return;
						
							UpdateViewedItemsCount(activeNode);
						};
						
						this.InvokeIfRequired(niGetSearchPreviewObjectSubnodesDelegate);
						break;
					case UGCommand.ReinitializeMenu:
						// The context menu is rebuilt, and the folder-type list is fetched again.
						// Its names are first converted by ParseString.
						InitializeNodeContextMenu();

						IconListEs = new List<IconID>();
						var esTypes = ESWrapper.GetFoldersTypeIcon();
						foreach (var e in esTypes)
						{
							e.mFolderType = LordaRio.ServiceClasses.Utils.ParseString(e.mFolderType, false, false);
						}

						// The create-folder submenu is rebuilt from scratch. Each entry's image
						// index is its icon id plus UGTree.ImageOffset. IconListEs keeps each icon
						// id once.
						createFolderToolStripMenuItem.DropDownItems.Clear();
						foreach (var ti in esTypes)
						{
							var item = new ToolStripMenuItem(ti.mFolderType, NodeTree.ImageList.Images[(int)ti.mIconID + UGTree.ImageOffset], new EventHandler(createFolderToolStripMenuItem_Click), ti.mFolderType);
							item.Tag = ti.mIconID;
							createFolderToolStripMenuItem.DropDownItems.Add(item);
							if (!IconListEs.Contains(ti.mIconID))
								IconListEs.Add(ti.mIconID);
						}
						break;

					case UGCommand.LanguageChanged:
						if(_isDialogTree)
							break;
						
						// The client is told about the language change using the selected node's
						// object id. Without a selection, nothing is sent.
						var sNode = NodeTree.GetSelectedNode();

						if(sNode == null)
							break;
   
						mPublisher.Client.LanguageChanged(sNode.NodeInfo.Description.obj_id);							

						break;

					case UGCommand.ReloadCurrentNodeData:
						MethodInvoker reloadCurrentNodeData = null;
						if (_isDialogTree)
							break;
						var selectedNode = NodeTree.GetSelectedNode();


						// A node passed in obj triggers a reload only when it equals the current
						// selection. A null obj reloads whatever is selected.
						if (obj != null)
						{
							LordaRio.UI.Controls.UGTreeNode newNode = (LordaRio.UI.Controls.UGTreeNode) obj;
							if (!newNode.Equals(selectedNode))
								break;
						}


						if (selectedNode == null)
							break;

						mPublisher.Notify(UGCommand.NeedRefreshPreview);

						if (reloadCurrentNodeData == null)
							reloadCurrentNodeData = delegate()
							                        	{
							                        		// Once a node has been requested for preview, the
							                        		// selection is reset to the root, and nodes are
							                        		// requested again for the parent and node remembered
							                        		// in _lastRequestedPreviewNode.
							                        		if (_lastRequestedPreviewNode == null)
							                        		{
							                        			// we'r here when startup restore obj
							                        			mPublisher.Notify(UGCommand.RestoreObjFromXml);
							                        			return;
							                        		}

							                        		SetSelectedNodes(NodeTree.RootNode);

							                        		// рекурсивное выполнение следующих действий

							                        		mPublisher.Notify(UGCommand.GetNodes,
							                        		                  new NodeInitializer(
							                        		                  	_lastRequestedPreviewNode.ParentNodeId,
							                        		                  	_lastRequestedPreviewNode.CurrentTreeNode.NodeId));
							                        	};
						this.InvokeIfRequired(reloadCurrentNodeData);
						break;
						


					case UGCommand.ClearAllNodesCache:
						// An empty tree has no cache to clear.
						if (NodeTree.RootNode == null)
							break;
						NodeTree.ClearAllNodesCache(NodeTree.RootNode);
						break;

					default:
						// Commands not listed here are passed to UGContainer's handler.
						base.Notification(command, obj);
						break;
				}
			}
			catch (Exception ex)
			{
				// The log entry records the command, the exception message and the stack trace to
				// both the file and the event log.
				Log(LogType.FileAndEvent, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
			}

		}
	}
}
