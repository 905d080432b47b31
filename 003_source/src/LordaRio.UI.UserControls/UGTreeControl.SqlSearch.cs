/*
 * Connects the tree control to SQL search. It takes table-key replies from the publisher, stores
 * the parsed key XML on tree nodes and loads it into the shared SQL controller whenever the
 * matching node is selected. UpdateSqlSearchState asks for a node's keys only once and reuses the
 * cached copy after that, while mPublisher_GotParams fills that cache when the reply arrives.
 * AddSqlSearchNodes adds search results to the tree as new root branches and registers each added
 * node in the publisher's SqlSearchList. The preview helpers decide whether a selected node gets a
 * data request or whether the preview is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using injector.eswrapper;
using LordaRio.Resources;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI.UserControls
{
    public partial class UGTreeControl : UGContainer
    {
        #region Events

        /// <summary>
        /// Handles only the first parameter whose key starts with "keys". The rest of that key is
        /// read as a node id, so "keys42" becomes 42. A non-numeric suffix makes Convert.ToUInt64
        /// throw, and the catch block logs it. Every path returns QueryState.Done.
        /// </summary>
        private QueryState mPublisher_GotParams(ParamList paramList)
        {
            try
            {
                // Dialog trees, and any tree while the SQL library is not initialised, ignore key
                // replies.
                if (!UGController.IsSqlDllInited || IsDialogTree) return QueryState.Done;
                foreach (var param in paramList.Params)
                {
                    if (param.Key.StartsWith("keys"))
                    {
                        var key = param.Key.Substring("keys".Length);
                        UGTreeNode node = NodeTree.FindNode(Convert.ToUInt64(key));
                        // An unknown node ends the loop, so no later "keys" entries are read.
                        if (node == null)
                            break;
                        var content = param.Value;
                        node.KeysXml = mPublisher.SqlController.ParseKeysXml(content);
                        // The selection is checked again inside the delegate because the user may
                        // have moved to another node before the reply arrived. Search is enabled
                        // only when the node has keys and at least one item.
                        var update = new EmptyDel(() =>
                            {
                                if (NodeTree.SelectedNode == node)
                                {
                                    LoadXmlKeys(node);
                                    mPublisher.Notify(UGCommand.EnableSearch, !node.KeysXml.IsEmpty && node.TotalItemsCount > 0, "");
                                }
                            });
                        // The delegate touches tree selection and controller state, so it must run
                        // on the UI thread. Invoke waits until it has finished.
                        if (InvokeRequired)
                            Invoke(update);
                        else
                            update();
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log(LogType.Error, "GotParams Error: " + exception.Message + " " + exception.StackTrace);
            }
            return QueryState.Done;
        }

        /// <summary>
        /// Nothing happens when the SQL library is not initialised or ControlOwned is negative.
        /// </summary>
        public void UpdateSqlSearchState(UGTreeNode node)
        {
            if (!UGController.IsSqlDllInited || ControlOwned < 0) return;
            // Once the keys have been requested, they are loaded only if the reply has come back.
            // While KeysXml is still empty, mPublisher_GotParams loads them later for the selected
            // node.
            if (node != null && node.KeysXmlRequested)
            {
                if (!node.KeysXml.IsEmpty)
                {
                    LoadXmlKeys(node);
                }
            }
            else if (node != null && node.NodeInfo.Type == 0x101)
            {
                // The flag is set before the request, so selecting the same node again does not
                // send a second request.
                node.KeysXmlRequested = true;
                mPublisher.GetTableKeys(node.NodeInfo.Description.obj_id);
            }
        }

        public void UpdateSqlSearchState()
        {
            var node = (UGTreeNode) NodeTree.SelectedNode;
            UpdateSqlSearchState(node);
        }

        /// <summary>
        /// Points the shared SQL controller at this node's keys and description before it refreshes
        /// its parser rules and field listeners.
        /// </summary>
        private void LoadXmlKeys(UGTreeNode node)
        {
            mPublisher.SqlController.LoadKeysXml(node.KeysXml);
            mPublisher.SqlController.SearchNode = node.NodeInfo;
            mPublisher.SqlController.UpdateParserRules();
            mPublisher.SqlController.OnFieldsChanged();
        }

        /// <summary>
        /// Takes either a RelatedSearch, which adds a root with children, or a single NodeInfo,
        /// which adds a standalone root. Any other object is ignored.
        /// </summary>
        private void AddSqlSearchNodes(object obj)
        {
            try
            {
                var varResult = obj as SqlSearchController.RelatedSearch;
                if(varResult != null)
                {
                    NodeInfo newRoot = null;
                    // The root is the received node whose parent Id and SubId match the source
                    // node. If several match, the last one wins.
                    foreach (var node in varResult.ReceivedNodes)
                    {
                        if (node.Description.Parent.Id == varResult.SourceNode.Description.Id &&
                            node.Description.Parent.SubId == varResult.SourceNode.Description.SubId)
                        {
                            newRoot = node;
                        }
                    }
                    if(newRoot == null)
                    {
                        Log(LogType.Error, "AddSqlSearchNodes - can't find rood node.");
                        return;
                    }
                    // The root is added first so that every other received node can be attached
                    // under it.
                    UGTreeNode addedRoot = NodeTree.AddDrSqlSearchNode(null, newRoot, true, false);
                    addedRoot.ControlOwned = varResult.ControlOwned;

                    mPublisher.SqlSearchList.Add(new IdSubId(addedRoot.NodeInfo.Description.Id, addedRoot.NodeInfo.Description.SubId), addedRoot);

                    foreach (var node in varResult.ReceivedNodes)
                    {
                        // The root is skipped by obj_id so it is not added twice.
                        if (node.Description.obj_id == newRoot.Description.obj_id) continue;
                        UGTreeNode addedNode = NodeTree.AddDrSqlSearchNode(addedRoot, node, false, false);
                        addedNode.ControlOwned = varResult.ControlOwned;
                        
                        mPublisher.SqlSearchList.Add(new IdSubId(addedNode.NodeInfo.Description.Id, addedNode.NodeInfo.Description.SubId), addedNode);
                    }
                    addedRoot.Select();
                    return;
                }

                if (obj is NodeInfo)
                {
                    var addedRoot = NodeTree.AddDrSqlSearchNode(null, (NodeInfo)obj, true, true);
                    // In the single-node case, ownership comes from the node's SearchId rather
                    // than from a RelatedSearch.
                    addedRoot.ControlOwned = (ControlOwned)((NodeInfo) obj).SearchId;
                    mPublisher.SqlSearchList.Add(new IdSubId(addedRoot.NodeInfo.Description.Id, addedRoot.NodeInfo.Description.SubId), addedRoot);
                    addedRoot.Select();
                }
            }
            catch (Exception exception)
            {
                Log(LogType.Error, "AddSqlSearchNodes Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Setting ShowTreePreview makes NeedShowPreview return true, so the request goes through
        /// even for table or search nodes. If this node was already requested, the existing preview
        /// is only shown again.
        /// </summary>
        private void drSqlShowScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                UGPreviewTab.ShowTreePreview = true;
                var node = (UGTreeNode)NodeTree.SelectedNode;
                if (_lastRequestedPreviewNode != node)
                {
                    RequestPreview(node, false);
                }
                else
                {
                    mPublisher.Notify(UGCommand.SetTreePreview, null, ControlOwned.ToString());
                }
            }
            catch (Exception exception)
            {
                Log(LogType.Error, "drSqlShowScriptToolStripMenuItem_Click Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// ShowTreePreview overrides everything else. Otherwise, table and search nodes get no
        /// preview when the control is owned with SQL initialised, or when the node comes from SQL
        /// search.
        /// </summary>
        private bool NeedShowPreview(UGTreeNode node)
        {
            bool previewEnabled = true;
            if (UGPreviewTab.ShowTreePreview) return true;
            if(((ControlOwned >= 0 && UGController.IsSqlDllInited) || node.NodeInfo.ObjectSource == ObjectSourcesTypes.SqlSearch) &&
                (UGTree.NodeIsTable(node) || UGTree.NodeIsSearch(node)))
            {
                previewEnabled = false;
            }
            return previewEnabled;
        }

        /// <summary>
        /// A fake request is passed on to GetDataNode but does not change
        /// _lastRequestedPreviewNode, so a later Show Script click still sends a real request. When
        /// no preview is needed, the current previewed object is cleared and the preview is closed.
        /// </summary>
        private void RequestPreview(UGTreeNode node, bool fake)
        {
            if(NeedShowPreview(node))
            {
                if(!fake)
                {
                    _lastRequestedPreviewNode = node;
                }
                mPublisher.GetDataNode(node.NodeInfo.Description.obj_id, true, fake, node.NodeInfo.ObjectSource);
            }
            else
            {
                mPublisher.CurrentPreviewedObject = null;
                mPublisher.Notify(UGCommand.ClosePreview, null, ControlOwned.ToString());
            }
        }

        #endregion /Events

        #region Public

        /// <summary>
        /// Static, so every tree control instance shares this list.
        /// </summary>
        public static List<IconID> IconListEs = new List<IconID>();

        #endregion /Public

        #region tree context menu actions

        private void newMailboxToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Acts on the node where the context menu was opened, not on the current selection.
            mPublisher.Notify(UGCommand.NewMailbox, _lastContextMenuNode.NodeInfo.Description.obj_id, ControlOwned.Destination.ToString());
        }

        #endregion

        #region Helper Structs

        /// <summary>
        /// Holds the source node, the created node and the name together for one folder-creation
        /// step.
        /// </summary>
        private struct CreateFolderStruct
        {
            public readonly UGTreeNode CreatedNode;
            public readonly string Name;
            public readonly UGTreeNode SourceNode;

            public CreateFolderStruct(UGTreeNode sourceNode, UGTreeNode createdNode, string name)
            {
                SourceNode = sourceNode;
                CreatedNode = createdNode;
                Name = name;
            }
        }

        /// <summary>
        /// Links an item id with the node it is removed from.
        /// </summary>
        public struct RemoveItemStruct
        {
            public IdSubId ItemId;
            public ObjId NodeId;

            public RemoveItemStruct(ObjId nodeId, IdSubId itemId)
            {
                NodeId = nodeId;
                ItemId = itemId;
            }
        }

        public struct TreeCheckBoxesStruct
        {
            public bool BFromList;
            public UGTreeNode HItem;
            public int NCurS;
            public bool NRoot;
        }

        /// <summary>
        /// Carries the node to rename and its new name as a single value.
        /// </summary>
        private struct RenameFolderStruct
        {
            public readonly NodeInfo NodeInfo;
            public readonly string Name;

            public RenameFolderStruct(NodeInfo nodeInfo, string name)
            {
                NodeInfo = nodeInfo;
                Name = name;
            }
        }

        public struct MissCntStruct
        {
            public int Count;
            public ObjId Obj;
        }

        #endregion /Helper Structs
    }
}
