/*
 * Runs folder operations for the tree control's context menu and Delete key. New-folder creation
 * adds a placeholder child and opens an in-place label edit. The after-label-edit handler then
 * passes the typed name to a background STA thread that calls the injector; rename and delete use
 * their own threads in the same way. Work started on those threads that touches the UI is sent
 * back through BeginInvoke or InvokeIfRequired. The fields _lastContextMenuNode, _renameNode,
 * _getSubLayerAfterEdit and _nodeTextBeforEditting carry state from the menu click, through the
 * edit, to the worker thread, so the click handlers must run before the label-edit handlers. Other
 * helpers gather checked item ids, keep the node cache and manage search nodes and their preview.
 */
namespace LordaRio.UI.UserControls {
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using LordaRio.ServiceClasses;
    using LordaRio.UI;
    using LordaRio.UI.Common;
    using LordaRio.UI.Controls;
    using injector.eswrapper;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    public partial class UGTreeControl : UGContainer {
        /// <summary>
        /// Pushes a state image index down the whole subtree, depth-first, but only when state is
        /// 1; any other value leaves every child unchanged.
        /// </summary>
        private void SetChildStates(UGTreeNode node, int state) {
            if(state == 1) {
                foreach(UGTreeNode node2 in node.Nodes) {
                    node2.StateImageIndex = state;
                    this.SetChildStates(node2, state);
                }
            }
        }

        /// <summary>
        /// Runs the after-select logic for the current selection on the UI thread. Called from
        /// another thread, it is queued with BeginInvoke and returns at once; otherwise it runs
        /// synchronously. TreeViewAction.Unknown marks the call as not user-initiated.
        /// </summary>
        public void OnAfterSelect() {
            EmptyDel @delegate = () => {
                this.NodeTree_AfterSelect(this, new TreeViewEventArgs((TreeNode) this.NodeTree.SelectedNode, TreeViewAction.Unknown));
            };
            if(this.InvokeRequired) {
                this.BeginInvoke(@delegate);
            }
            else {
                @delegate.Invoke();
            }
        }

        /// <summary>
        /// Only menu items whose Tag is an IconID start folder creation under _lastContextMenuNode;
        /// any other sender does nothing.
        /// </summary>
        private void createFolderToolStripMenuItem_Click(object sender, EventArgs e) {
            if(sender is ToolStripMenuItem) {
                ToolStripMenuItem item = (ToolStripMenuItem) sender;
                if(item.Tag is IconID) {
                    // A collapsed parent whose children were never requested but which reports
                    // sub-nodes must load its real children once the edit ends. The flag is
                    // consumed in NodeTree_AfterLabelEdit or RemoveCreatedNode.
                    if((!this._lastContextMenuNode.IsExpanded && !this._lastContextMenuNode.NodesAsked) && (this._lastContextMenuNode.TotalNodesCount > 0)) {
                        this._getSubLayerAfterEdit = true;
                    }
                    // Detaching these handlers stops the placeholder's insertion and selection
                    // from triggering loading or a selection refresh. AfterExpand is reattached at
                    // the end of this method; AfterSelect is reattached in
                    // NodeTree_AfterLabelEdit.
                    this.NodeTree.AfterExpand -= new TreeViewEventHandler(this.NodeTree_AfterExpand);
                    this.NodeTree.AfterSelect -= new TreeViewEventHandler(this.NodeTree_AfterSelect);
                    this.NodeTree.LabelEdit = true;
                    // The placeholder text is the menu caption plus a space and the item's name.
                    // Its NodeInfo stays empty until the server returns the real one.
                    UGTreeNode node = new UGTreeNode(this.createFolderToolStripMenuItem.Text + " " + item.Name, new NodeInfo());
                    this._lastContextMenuNode.Nodes.Add(node);
                    // Icon ids are shifted by UGTree.ImageOffset to index the image list;
                    // CreateFolder subtracts the same offset to get the IconID back.
                    node.ImageIndex = ((int) ((IconID) item.Tag)) + UGTree.ImageOffset;
                    node.SelectedImageIndex = ((int) ((IconID) item.Tag)) + UGTree.ImageOffset;
                    // If a child with the id built from this fixed value exists under the parent,
                    // it is removed before the placeholder is selected.
                    ObjId objId = this.NodeTree.CreateObjId(18446744073709551614UL);
                    UGTreeNode node2 = this.NodeTree.FindNode(objId, this._lastContextMenuNode.Nodes, false);
                    if(node2 != null) {
                        node2.Remove();
                    }
                    // The placeholder is selected and registered as EditedNode before BeginEdit
                    // opens the editor; the result arrives in NodeTree_AfterLabelEdit.
                    this.NodeTree.SelectedNode = node;
                    this.NodeTree.EditedNode = node;
                    node.BeginEdit();
                    this.NodeTree.AfterExpand += new TreeViewEventHandler(this.NodeTree_AfterExpand);
                }
            }
        }

        /// <summary>
        /// Every label edit detaches the selection and focus handlers, stores the current selection
        /// and clears it. NodeTree_AfterLabelEdit restores all three, so the two handlers must stay
        /// paired.
        /// </summary>
        private void NodeTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
            this.NodeTree.AfterSelect -= new TreeViewEventHandler(this.NodeTree_AfterSelect);
            this.NodeTree.GotFocus -= new EventHandler(this.NodeTree_GotFocus);
            this._selectedNodeBeforeEdit = (UGTreeNode) this.NodeTree.SelectedNode;
            this.NodeTree.SelectedNode = null;
        }

        /// <summary>
        /// When _renameNode is false the finished edit belongs to a new folder; when true, to a
        /// rename started by SetRenameFolderEditMode.
        /// </summary>
        private void NodeTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
            try {
                this.NodeTree.SelectedNode = this._selectedNodeBeforeEdit;
                this.NodeTree.AfterSelect += new TreeViewEventHandler(this.NodeTree_AfterSelect);
                this.NodeTree.GotFocus += new EventHandler(this.NodeTree_GotFocus);
                this.NodeTree.LabelEdit = false;
                if(!this._renameNode) {
                    // An empty placeholder text aborts creation: the placeholder is removed
                    // asynchronously, any pending sub-layer load is done, and the edit is
                    // cancelled.
                    if(string.IsNullOrEmpty(e.Node.Text)) {
                        MethodInvoker invoker = null;
                        if(invoker == null) {
                            invoker = delegate {
                                e.Node.Remove();
                            };
                        }
                        this.BeginInvoke(invoker);
                        // Mirrors RemoveCreatedNode. A Destination control announces the
                        // expansion, the parent is marked as asked, its id is added to
                        // _requestedSubLayers at most once, and its children are requested.
                        if(this._getSubLayerAfterEdit) {
                            if(this.ControlOwned == ControlOwned.Destination) {
                                this.mPublisher.Notify(UGCommand.NodeExpand, (object) this._lastContextMenuNode.NodeInfo.Description.base_id, this.ControlOwned.ToString());
                            }
                            this._lastContextMenuNode.NodesAsked = true;
                            if(!this._requestedSubLayers.Contains(this._lastContextMenuNode.NodeInfo.Description.obj_id)) {
                                this._requestedSubLayers.Add(this._lastContextMenuNode.NodeInfo.Description.obj_id);
                            }
                            this.mPublisher.GetSubLayer(this._lastContextMenuNode.NodeInfo.Description.obj_id, this._lastContextMenuNode.NodeInfo.ObjectSource);
                            this._getSubLayerAfterEdit = false;
                        }
                        e.CancelEdit = true;
                        this.NodeTree.EditedNode = null;
                        return;
                    }
                    // WinForms gives a null Label when the edit is cancelled or left unchanged, so
                    // the placeholder's own text is used as the folder name.
                    string str = e.Node.Text;
                    if(e.Label != null) {
                        str = e.Label;
                    }
                    // The server call runs on a named STA thread so the UI is not blocked.
                    // CreateFolder receives the parent, the placeholder and the chosen name.
                    Thread thread = new Thread(new ParameterizedThreadStart(this.CreateFolder)) {
                        Name = "CreateFolder"
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(new CreateFolderStruct(this._lastContextMenuNode, (UGTreeNode) e.Node, str));
                }
                else {
                    this._renameNode = false;
                    // A rename is sent only when the label is non-empty and differs from the name
                    // stored when editing began. In every case the edit is cancelled, so the
                    // editor's text is not applied to the node directly.
                    if((this._nodeTextBeforEditting != e.Label) && ((e.Label != null) && (e.Label != ""))) {
                        Thread thread2 = new Thread(new ParameterizedThreadStart(this.RenameFolder)) {
                            Name = "RenameFolder"
                        };
                        thread2.SetApartmentState(ApartmentState.STA);
                        thread2.Start(new RenameFolderStruct(this._lastContextMenuNode.NodeInfo, e.Label));
                        // Listeners get the new name at once, before the server confirms.
                        // RenameFolder sends a second notification with the old name if the server
                        // call fails.
                        this.mPublisher.Notify(UGCommand.RenameFolder, new RenameFolderStruct(this._lastContextMenuNode.NodeInfo, e.Label), this.ControlOwned.ToString());
                    }
                    e.CancelEdit = true;
                }
                this.NodeTree.EditedNode = null;
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, "AfterLabelEdit Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the RenameFolder thread and expects a RenameFolderStruct. The injector is chosen
        /// from the node's object source.
        /// </summary>
        private void RenameFolder(object obj) {
            try {
                string str3;
                RenameFolderStruct struct2 = (RenameFolderStruct) obj;
                try {
                    this.mPublisher.GetInjector(struct2.NodeInfo.ObjectSource).RenameFolder(struct2.NodeInfo.Description.obj_id, struct2.Name);
                }
                catch(Exception exception) {
                    // The message depends on the exact exception type, so subclasses take the
                    // generic branch. EswEditFolderException gives the already-exists text, filled
                    // with the quoted name when it holds {0}. EswInternalException gives the
                    // default-folder text.
                    if(exception.GetType() == typeof(EswEditFolderException)) {
                        str3 = ProductManager.ReadResource("App/Strings/ESStrings/FolderAlreadyExistsError");
                        if(str3.Contains("{0}")) {
                            str3 = string.Format(str3, "\"" + struct2.Name + "\"");
                        }
                    }
                    else if(exception.GetType() == typeof(EswInternalException)) {
                        str3 = ProductManager.ReadResource("App/Strings/ESStrings/CannotRenameDefaultFolder");
                    }
                    else {
                        str3 = ProductManager.ReadResource("App/Strings/ESStrings/CannotRenameSelectedFolder");
                    }
                    this.mPublisher.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, str3, ""), "");
                    // The rollback notification restores the name captured before editing. It runs
                    // on the UI thread, and the method returns without taking the success path.
                    MethodInvoker method = null;
                    if(method == null) {
                        method = delegate {
                            this.mPublisher.Notify(UGCommand.RenameFolder, new RenameFolderStruct(struct2.NodeInfo, this._nodeTextBeforEditting), this.ControlOwned.ToString());
                        };
                    }
                    this.InvokeIfRequired(method);
                    this.Log(LogType.FileAndEvent, this.Name + " EsWrapper RenameFolder Error: " + exception.Message + " " + exception.StackTrace);
                    return;
                }
                // On success, if the renamed folder is still selected, the destination preview is
                // cleared and its data connection fetched again. The check runs on the UI thread
                // because it reads SelectedNode.
                MethodInvoker invoker = delegate {
                    if((this.NodeTree.SelectedNode != null) && (((UGTreeNode) this.NodeTree.SelectedNode).NodeInfo.Description.obj_id == struct2.NodeInfo.Description.obj_id)) {
                        this.mPublisher.Notify(UGCommand.ClearCurrentPreviewId, null, ControlOwned.Destination.ToString());
                        this.mPublisher.GetDataNodeConnection(new UGController.ConnectionThreadParams(struct2.NodeInfo.Description.obj_id, struct2.NodeInfo.ObjectSource));
                    }
                };
                this.InvokeIfRequired(invoker);
            }
            catch(Exception exception2) {
                this.Log(LogType.FileAndEvent, "RenameFolder Error: " + exception2.Message + " " + exception2.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the CreateFolder thread and expects a CreateFolderStruct. The outer catch only
        /// logs, for example a failed cast. The inner catch covers the server call and the steps
        /// after it.
        /// </summary>
        private void CreateFolder(object obj) {
            MethodInvoker invoker = null;
            try {
                CreateFolderStruct struct2 = (CreateFolderStruct) obj;
                try {
                    // The IconID is recovered from the placeholder's image index by subtracting
                    // the offset added in the click handler.
                    NodeInfo info3 = this.mPublisher.EsInjector.CreateFolder(struct2.SourceNode.NodeInfo.Description.obj_id, struct2.Name, (IconID) (struct2.CreatedNode.ImageIndex - UGTree.ImageOffset));
                    // A null result means nothing was created, so the placeholder is removed
                    // through RemoveCreatedNode with remove set to true.
                    if(info3 != null) {
                        this.mPublisher.AddCreatedObject(info3.Description.obj_id, struct2.SourceNode);
                        UGTreeNode node = struct2.CreatedNode;
                        // The placeholder becomes the real node. It takes the returned NodeInfo
                        // and is marked fully loaded with zero counts, so no further child or item
                        // requests are made for it.
                        node.NodeInfo = info3;
                        node.NodesAsked = node.ItemsAsked = node.AllNodesGot = node.SubnodesCountGot = node.ItemsCountGot = true;
                        node.TotalItemsCount = 0L;
                        node.TotalNodesCount = 0;
                        node.ItemsCount = 0;
                        this.InvokeIfRequired(() => {
                            // The label is rebuilt from the server's name with a counter of 0, on
                            // the UI thread.
                            node.Text = UGTree.AddNodeCounter(node.NodeInfo.Name, 0);
                        });
                        // Captured before RemoveCreatedNode, which clears _getSubLayerAfterEdit.
                        // When the parent still had to load its children, the placeholder is
                        // removed there and the reloaded sub-layer supplies the folder, so it is
                        // neither cached nor announced here.
                        bool flag = this._getSubLayerAfterEdit == false;
                        this.RemoveCreatedNode(struct2.CreatedNode, struct2.SourceNode, false);
                        InjectionNodeStruct stct2 = new InjectionNodeStruct {
                            SourceNode = struct2.SourceNode,
                            CreatedNode = node
                        };
                        // _addNode and CreateFolderFromTree are changed only around the
                        // synchronous AddNodeInTreeRoot notification to the destination side, then
                        // set back.
                        if(flag) {
                            this.AddNodeToNodeCache(node);
                            this._addNode = false;
                            CreateFolderFromTree = true;
                            this.mPublisher.Notify(UGCommand.AddNodeInTreeRoot, stct2, ControlOwned.Destination.ToString());
                            this._addNode = true;
                            CreateFolderFromTree = false;
                        }
                        // If the new node is still selected once the flag is clear, the selection
                        // logic is rerun so the views show the real folder, not the placeholder.
                        this.InvokeIfRequired(() => {
                            if((this._getSubLayerAfterEdit == false) && node.IsSelected) {
                                this.NodeTree_AfterSelect(this, new TreeViewEventArgs(node));
                            }
                        });
                    }
                    else {
                        this.RemoveCreatedNode(struct2.CreatedNode, struct2.SourceNode, true);
                    }
                    if(invoker == null) {
                        invoker = delegate {
                            this.NodeTree.Invalidate();
                        };
                    }
                    this.InvokeIfRequired(invoker);
                }
                catch(Exception exception) {
                    // On any failure a console message is posted from the ExportFolderError
                    // resource, the exception goes to CheckWebException, and the placeholder is
                    // removed.
                    string resource = ProductManager.ReadResource("App/Strings/ESStrings/ExportFolderError");
                    this.mPublisher.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.ConsoleOutput, resource, ""), "");
                    this.mPublisher.CheckWebException(exception);
                    this.RemoveCreatedNode(struct2.CreatedNode, struct2.SourceNode, true);
                    this.Log(LogType.FileAndEvent, "CreateFolder Eswrapper Error: " + exception.Message + " " + exception.StackTrace);
                }
            }
            catch(Exception exception2) {
                this.Log(LogType.FileAndEvent, "CreateFolder Error: " + exception2.Message + " " + exception2.StackTrace);
            }
        }

        /// <summary>
        /// With remove set, the placeholder is always removed. With a pending sub-layer, it is also
        /// removed when remove is false, and the parent's children are then requested. Example:
        /// success with the flag set removes the placeholder and reloads; success without it does
        /// nothing.
        /// </summary>
        private void RemoveCreatedNode(TreeNode createdNode, UGTreeNode sourceNode, bool remove) {
            if(remove) {
                this.BeginInvoke(new MethodInvoker(createdNode.Remove));
            }
            if(this._getSubLayerAfterEdit) {
                if(!remove) {
                    this.BeginInvoke(new MethodInvoker(createdNode.Remove));
                }
                if(this.ControlOwned == ControlOwned.Destination) {
                    this.mPublisher.Notify(UGCommand.NodeExpand, (object) sourceNode.NodeInfo.Description.base_id, this.ControlOwned.ToString());
                }
                sourceNode.NodesAsked = true;
                if(!this._requestedSubLayers.Contains(sourceNode.NodeInfo.Description.obj_id)) {
                    this._requestedSubLayers.Add(sourceNode.NodeInfo.Description.obj_id);
                }
                this.mPublisher.GetSubLayer(sourceNode.NodeInfo.Description.obj_id, sourceNode.NodeInfo.ObjectSource);
                this._getSubLayerAfterEdit = false;
            }
        }

        private void renameFolderToolStripMenuItem_Click(object sender, EventArgs e) {
            this.SetRenameFolderEditMode();
        }

        /// <summary>
        /// Starts renaming _lastContextMenuNode. The label is reset to the bare NodeInfo.Name so
        /// the editor shows only the name, and that name is kept for comparison and rollback.
        /// _renameNode tells NodeTree_AfterLabelEdit this edit is a rename.
        /// </summary>
        private void SetRenameFolderEditMode() {
            try {
                this.NodeTree.LabelEdit = true;
                this._nodeTextBeforEditting = this._lastContextMenuNode.NodeInfo.Name;
                this._lastContextMenuNode.Text = this._lastContextMenuNode.NodeInfo.Name;
                this._renameNode = true;
                this.NodeTree.EditedNode = this._lastContextMenuNode;
                this._lastContextMenuNode.BeginEdit();
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, this.Name + " SetRenameFolderEditMode Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        private void deleteFolderToolStripMenuItem_Click(object sender, EventArgs e) {
            this.InitDeleteFolderThread();
        }

        /// <summary>
        /// Confirmation is asked only when ShowRemoveFolderWarning is on. The form is told whether
        /// the folder has sub-nodes or items, and deletion runs on an STA thread only if confirmed.
        /// </summary>
        private void InitDeleteFolderThread() {
            try {
                bool flag = true;
                if(this.mPublisher.ShowRemoveFolderWarning) {
                    flag = this.mPublisher.ShowRemoveFolderWarningForm((this._lastContextMenuNode.Nodes.Count > 0) || (this._lastContextMenuNode.TotalItemsCount > 0L));
                }
                if(flag) {
                    Thread thread = new Thread(new ThreadStart(this.RemoveFolder)) {
                        Name = "RemoveFolder"
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, this.Name + " InitDeleteFolderThread Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Reads _lastContextMenuNode on the worker thread, so it acts on whichever node is current
        /// when the thread runs. Removal is announced before the server delete, and a false result
        /// is only logged.
        /// </summary>
        private void RemoveFolder() {
            try {
                this.mPublisher.Notify(UGCommand.RemoveFolder, this._lastContextMenuNode.NodeInfo.Description.obj_id, this.ControlOwned.ToString());
                if(!this.mPublisher.EsInjector.DeleteFolder(this._lastContextMenuNode.NodeInfo.Description.obj_id)) {
                    this.Log(LogType.FileAndEvent, this.Name + " Folder not removed: " + this._lastContextMenuNode.FullPath);
                }
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, this.Name + " RemoveFolder Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Loads the context-menu captions from resources; their text is replaced each time this is
        /// called.
        /// </summary>
        public void InitializeStrings() {
            this.createFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/NewFolder");
            this.refreshToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/RefreshMailbox");
            this.deleteFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/DeleteFolder");
            this.renameFolderToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/RenameFolder");
            this.disconnectToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/DisconnectMailbox");
            this.newMailboxToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/NewMailbox");
            this.drSqlShowScriptToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGTreeControl/drsql/ShowSqlScript");
        }

        /// <summary>
        /// Walks the children. A fully checked node (state 1) adds all its ids from the controller
        /// and is not descended into. A partly checked node (state 2) adds the ids flagged true in
        /// the search check list and recurses. Other states are skipped. Results are appended
        /// without removing duplicates.
        /// </summary>
        public void GetSearchCheckedItemsList(List<ObjId> checkedItems, UGTreeNode node) {
            foreach(UGTreeNode node2 in node.Nodes) {
                List<ObjId> collection;
                if(node2.StateImageIndex == 1) {
                    collection = (List<ObjId>) this.mPublisher.Request(UGCommand.GetRecursiveSearchItemsIdsList, node2, ((ControlOwned) this.ControlOwned).ToString());
                    if(collection != null) {
                        checkedItems.AddRange(collection);
                    }
                }
                else if(node2.StateImageIndex == 2) {
                    // The whole check list is requested again for each partly checked node.
                    Dictionary<DataId, Dictionary<ObjId, bool>> dictionary = (Dictionary<DataId, Dictionary<ObjId, bool>>) this.mPublisher.Request(UGCommand.GetSearchNodesCheckList, null, ((ControlOwned) this.ControlOwned).ToString());
                    if((dictionary != null) && dictionary.ContainsKey(node2.NodeInfo.Description.Key)) {
                        Dictionary<ObjId, bool> dictionary2 = dictionary[node2.NodeInfo.Description.Key];
                        foreach(ObjId id in dictionary2.Keys) {
                            if(dictionary2[id]) {
                                checkedItems.Add(id);
                            }
                        }
                    }
                    this.GetSearchCheckedItemsList(checkedItems, node2);
                }
            }
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e) {
            this.mPublisher.Notify(UGCommand.RefreshMailbox, (object) this._lastContextMenuNode.NodeInfo.Description.obj_id, ControlOwned.Destination.ToString());
        }

        /// <summary>
        /// Refreshes search counts only when the controller's count differs from TotalItemsCount or
        /// the node's Id is 1; otherwise the subtree is skipped. Example: a node with 3 children
        /// whose count changed resets TotalNodesCount to 0, counts it up to 3, and rechecks each
        /// child.
        /// </summary>
        private void AddSearchSubCount(UGTreeNode node) {
            if(node != null) {
                int num = (int) this.mPublisher.Request(UGCommand.GetSearchItemsCountForNode, node, ((ControlOwned) this.ControlOwned).ToString());
                if((((long) num) != node.TotalItemsCount) || (node.NodeInfo.Description.Id == 1L)) {
                    node.ItemsCountGot = false;
                    this.OnItemsCntGot(node.NodeInfo.Description.obj_id, num, ((ControlOwned) this.ControlOwned).ToString());
                    node.TotalNodesCount = 0;
                    foreach(UGTreeNode node2 in node.Nodes) {
                        node.TotalNodesCount++;
                        this.AddSearchSubCount(node2);
                    }
                    node.AllNodesGot = true;
                }
            }
        }

        /// <summary>
        /// Without preview text, the search root shows the list control and loads a page of items.
        /// With text, it is shown as a Source view in the preview tab, and the list and page
        /// navigation are hidden.
        /// </summary>
        private void ShowSearchRootPreview() {
            if((this.NodeTree.RootNode != null) && (this.NodeTree.RootNode.NodeInfo != null)) {
                if(string.IsNullOrEmpty(this.NodeTree.RootNode.NodeInfo.PreviewText)) {
                    this.mPublisher.Notify(UGCommand.ShowCtrl, "UGListControl", ((ControlOwned) this.ControlOwned).ToString());
                    this.GetSearchItemsPage(this.NodeTree.RootNode);
                }
                else {
                    DataInfo info = new DataInfo {
                        Views = new List<Data> { 
                            new Data {
                                Type = ViewMode.Source,
                                StringValue = this.NodeTree.GetRootNode().NodeInfo.PreviewText,
                                Caption = ProductManager.ReadResource("App/Strings/TabPagesNames/SearchInfo")
                            }
                        }
                    };
                    this.mPublisher.Notify(UGCommand.HideCtrl, "UGListControl", ((ControlOwned) this.ControlOwned).ToString());
                    this.mPublisher.Notify(UGCommand.HidePageNavigation, null, ((ControlOwned) this.ControlOwned).ToString());
                    this.mPublisher.Notify(UGCommand.ShowCtrl, "UGPreviewTab", ((ControlOwned) this.ControlOwned).ToString());
                    this.mPublisher.Notify(UGCommand.ShowPreview, info, ((ControlOwned) this.ControlOwned).ToString());
                }
            }
        }

        /// <summary>
        /// Keyboard path for rename and delete, active only while the tree has focus and a node is
        /// selected. A node passing CanRenameAndRemove becomes _lastContextMenuNode, so the shared
        /// rename and delete methods act on it. Otherwise, a search node in a Source control with
        /// the SQL library loaded is removed locally.
        /// </summary>
        public void RenameOrRemoveFolder(bool rename) {
            if(this.NodeTree.Focused) {
                UGTreeNode selectedNode = (UGTreeNode) this.NodeTree.SelectedNode;
                if(selectedNode != null) {
                    if(this.CanRenameAndRemove(selectedNode)) {
                        this._lastContextMenuNode = selectedNode;
                        if(rename) {
                            this.SetRenameFolderEditMode();
                        }
                        else {
                            this.InitDeleteFolderThread();
                        }
                    }
                    else if(((this.ControlOwned == ControlOwned.Source) && UGController.IsSqlDllInited) && UGTree.NodeIsSearch(selectedNode)) {
                        this.RemoveSearchNode(selectedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the node and all its descendants from the cache by NodeId; ids not present are
        /// skipped.
        /// </summary>
        public void RemoveNodeFromNodeCache(UGTreeNode node) {
            if(this.NodeTree.NodeCache.Contains(node.NodeId)) {
                this.NodeTree.NodeCache.Remove(node.NodeId);
            }
            foreach(UGTreeNode node2 in node.Nodes) {
                this.RemoveNodeFromNodeCache(node2);
            }
        }

        /// <summary>
        /// Adds only this node, not its descendants, and ignores a NodeId already in the cache.
        /// </summary>
        public void AddNodeToNodeCache(UGTreeNode node) {
            if(!this.NodeTree.NodeCache.Contains(node.NodeId)) {
                this.NodeTree.NodeCache.Add(node);
            }
        }

        /// <summary>
        /// A node with no items returns an empty list. If only some items are loaded but
        /// InjectionItemsList holds the full total, loaded items count when checked and unloaded
        /// ones unless listed in UnselectItems. Example: total 5, 2 loaded with one checked, 1 of
        /// the other 3 unselected, gives 3 ids.
        /// </summary>
        public static List<ObjId> GetCheckedItemsList(UGTreeNode node, ControlOwned controlOwned, UGController controller) {
            List<ObjId> list = new List<ObjId>();
            if(node.TotalItemsCount > 0L) {
                if((((long) node.ItemsCount) < node.TotalItemsCount) && (node.NodeInfo.InjectionItemsList.Count == node.TotalItemsCount)) {
                    foreach(ObjId id in node.NodeInfo.InjectionItemsList) {
                        IdSubId sid = new IdSubId(id.Id, id.SubId);
                        if(node.NodeInfo.Items.ContainsKey(sid)) {
                            if(node.NodeInfo.Items[sid].Checked) {
                                list.Add(id);
                            }
                        }
                        else if(!node.NodeInfo.UnselectItems.Contains(id)) {
                            list.Add(id);
                        }
                    }
                }
                else if(controlOwned <= ControlOwned.Source) {
                    // Locks the Items dictionary, as CheckDelayedExportToPst does, while the
                    // values are read.
                    lock(node.NodeInfo.Items) {
                        foreach(ItemInfo info in node.NodeInfo.Items.Values) {
                            if(info.Checked) {
                                list.Add(info.Description.obj_id);
                            }
                        }
                    }
                }
                else {
                    // Controls after Source in the enum read checked ids from the controller's
                    // search check list for this node's key.
                    Dictionary<DataId, Dictionary<ObjId, bool>> dictionary = (Dictionary<DataId, Dictionary<ObjId, bool>>) controller.Request(UGCommand.GetSearchNodesCheckList, null, ((ControlOwned) controlOwned).ToString());
                    if((dictionary != null) && dictionary.ContainsKey(node.NodeInfo.Description.Key)) {
                        Dictionary<ObjId, bool> dictionary2 = dictionary[node.NodeInfo.Description.Key];
                        foreach(ObjId id2 in dictionary2.Keys) {
                            if(dictionary2[id2]) {
                                list.Add(id2);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Flattens each checked ObjId into an ItemId with its own and parent ids, so every id
        /// needs a Parent.
        /// </summary>
        public static List<ItemId> GetCheckedItemsIdsList(UGTreeNode node, ControlOwned controlOwned, UGController controller) {
            List<ItemId> list = new List<ItemId>();
            foreach(ObjId id in GetCheckedItemsList(node, controlOwned, controller)) {
                ItemId item = new ItemId {
                    Id = id.Id,
                    SubId = id.SubId,
                    RootId = id.RootId,
                    ParentId = id.Parent.Id,
                    ParentRootId = id.Parent.RootId
                };
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Delete goes through RenameOrRemoveFolder, so the same focus and CanRenameAndRemove
        /// checks apply as for the menu.
        /// </summary>
        private void NodeTree_KeyDown(object sender, KeyEventArgs e) {
            try {
                if(e.KeyCode == Keys.Delete) {
                    this.RenameOrRemoveFolder(false);
                }
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, "NodeTree_KeyDown Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing until every node in RequestItemsNodesList has all its items loaded, that is
        /// Items.Count equals TotalItemsCount, so it can be called again as items arrive. Then all
        /// item ids go into Rec, Recover runs, and the filter is set to the selected node.
        /// </summary>
        private void CheckDelayedExportToPst() {
            try {
                if(this.mPublisher.RequestItemsNodesList.Count != 0) {
                    bool flag = true;
                    foreach(UGTreeNode node in this.mPublisher.RequestItemsNodesList) {
                        if(((long) node.NodeInfo.Items.Count) != node.TotalItemsCount) {
                            flag = false;
                            break;
                        }
                    }
                    if(flag) {
                        foreach(UGTreeNode node2 in this.mPublisher.RequestItemsNodesList) {
                            lock(node2.NodeInfo.Items) {
                                foreach(ItemInfo info in node2.NodeInfo.Items.Values) {
                                    this.mPublisher.Rec.Items.Add(info.Description.obj_id);
                                }
                            }
                        }
                        // The list is cleared before Recover, so later calls do nothing until it
                        // is filled again.
                        this.mPublisher.RequestItemsNodesList.Clear();
                        this.mPublisher.Recover(this.mPublisher.Rec);
                        this.mPublisher.NeedSetFilter = false;
                        this.mPublisher.SetFilter(((UGTreeNode) this.NodeTree.SelectedNode).NodeInfo.Description.obj_id.Id, ((UGTreeNode) this.NodeTree.SelectedNode).NodeInfo.ObjectSource);
                    }
                }
            }
            catch(Exception exception) {
                this.Log(LogType.FileAndEvent, "CheckDelayedExportToPst Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e) {
            this.mPublisher.Notify(UGCommand.DisconnectEsTreeControlClick, (object) this._lastContextMenuNode.NodeInfo.Description.obj_id, ControlOwned.Destination.ToString());
        }

        /// <summary>
        /// Removes a search node locally, decrements the parent's TotalNodesCount and updates its
        /// state. The parent is captured before Remove because a removed TreeNode has no Parent;
        /// selection moves there only if the search node was selected.
        /// </summary>
        private void RemoveSearchNode(UGTreeNode searchNode) {
            if(searchNode != null) {
                TreeNode node = null;
                if(object.Equals(this.NodeTree.SelectedNode, searchNode)) {
                    node = searchNode.Parent;
                }
                UGTreeNode parent = (UGTreeNode) searchNode.Parent;
                parent.TotalNodesCount--;
                searchNode.Remove();
                this.NodeTree.SetParentState(parent, true);
                if(node != null) {
                    this.NodeTree.SelectedNode = node;
                }
            }
        }
    }
}
