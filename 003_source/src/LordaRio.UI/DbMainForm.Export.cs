/*
 * Handles controller notifications and requests for the main window, and starts export
 * ("injection") of checked tree nodes into a destination. Opening a file closes the search tabs
 * and resets the title; search tabs show result counts and mark unseen results with an asterisk.
 * Query is the single entry point through which the controller asks the form for tabs, workspaces
 * and UI state, using the UGCommand value to choose the branch. Injection starts in
 * ShowDestinationDialog or ShowStandardInjectionForm, then walks the checked nodes and hands the
 * work to _controller, often on new STA threads. WndProc forwards window messages such as hotkeys,
 * theme changes and title-bar clicks to the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using Microsoft.API;
using UiCommon.src;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm
    {
        #region Notifications

        /// <summary>
        /// Resets the view for a newly opened file: every search tab is closed, the progress
        /// dialog's report table is cleared, and the title is rebuilt. The title is only assigned
        /// when the database name is shown and fileName is not empty; otherwise Text keeps its
        /// previous value.
        /// </summary>
        private void OpenFileNotify(string fileName)
        {
            RemoveSearchTabs();
            // The clear runs while holding _syncObjProgressDlg, so it cannot interleave with other
            // code that locks the same object.
            lock (_syncObjProgressDlg)
            {
                InvokeIfRequired(_progressDialog.ClearReportsTable);
            }
            string text = ProductManager.ReadResource("App/FormTitle");
            if (ProductManager.ShowDbNameInTitle && !string.IsNullOrEmpty(fileName))
            {
                text += " - " + fileName;
                // The resource title and the file name are joined first and then limited together,
                // so a long path shortens the whole caption to the 120 passed here.
                text = Utils.TruncatePath(text, 120);
                this.Text = text;
            }
        }

        /// <summary>
        /// Stores the result count on the workspace and rewrites its tab caption on the UI thread.
        /// A count of -1 means no count is available and changes nothing. The workspace is
        /// "selected" when its Id matches the active page's WorkspaceId.
        /// </summary>
        private void SetSearchTabCaption(UGWorkspace ws, int foundCount)
        {
            if (foundCount == -1)
            {
                return;
            }

            var selected = false;
            var workspace = GetActivePageWorkspace();
            if (workspace.WorkspaceId == ws.Id)
            {
                selected = true;
            }

            var page = GetTabPageByControlOwned(ws.Id);
            if (page == null)
            {
                return;
            }

            // Both counts are stored before the SearchQuery check, so a workspace without a query
            // still gets its counts even though no caption is built.
            ws.TotalItemsCount = foundCount;
            ws.ViewedItemsCount = foundCount;

            if (ws.SearchQuery == null)
            {
                return;
            }

            var tabTitle = UGSearchControl.GetSearchTabCaption(ws.Id, ws.SearchQuery, ws.TotalItemsCount);
            this.Invoke(
                new MethodInvoker(
                    () => { page.Text = tabTitle; }));

            // The active tab, and any tab with no results, keep the plain caption; only a
            // background tab with results gets the unseen marker.
            if (selected || ws.TotalItemsCount <= 0)
            {
                return;
            }

            // TrimEnd removes any trailing stars and spaces before one star is appended, so
            // repeated calls do not stack markers: "Search (5) *" becomes "Search (5)*".
            MethodInvoker invoker = () => { page.Text = page.Text.TrimEnd('*', ' ') + "*"; };
            this.Invoke(invoker);
        }

        /// <summary>
        /// Rebuilds the caption of every tab whose Tag is a FindQuery from each UGWorkspace on that
        /// tab, all inside one synchronous Invoke on the UI thread. It appends no asterisk itself.
        /// </summary>
        private void UpdateSearchTabsCaptions()
        {
            this.Invoke(
                new MethodInvoker(
                    () =>
                    {
                        foreach (TabPage page in MainTabControl.TabPages)
                        {
                            if (page.Tag is FindQuery)
                            {
                                foreach (var c in page.Controls)
                                {
                                    if (c is UGWorkspace ws)
                                    {
                                        var tabTitle = UGSearchControl.GetSearchTabCaption(ws.Id, ws.SearchQuery, ws.TotalItemsCount);
                                        page.Text = tabTitle;
                                    }
                                }
                            }
                        }
                    }));
        }

        /// <summary>
        /// Finds the workspace whose ControlOwned, cast to int, equals workspaceId. It searches the
        /// controls of every tab and falls back to workspaceDestination, which sits outside the tab
        /// pages. The search runs on the UI thread. Invoke is synchronous, so ws, which the lambda
        /// captures, is set before it is returned. The loop does not stop at the first match, so if
        /// several workspaces match, the last one found wins. When nothing matches or an exception
        /// is logged, the result is null.
        /// </summary>
        private UGWorkspace GetWorkspace(int workspaceId)
        {
            MethodInvoker invoker = null;

            UGWorkspace ws = null;
            try
            {
                if (invoker == null)
                {
                    invoker = () =>
                    {
                        foreach (TabPage page in MainTabControl.TabPages)
                        {
                            foreach (var c in page.Controls)
                            {
                                if (c is UGWorkspace && (int) ((UGWorkspace) c).ControlOwned == workspaceId)
                                {
                                    ws = ((UGWorkspace) c);
                                }
                            }
                        }

                        if ((ws == null) && ((int) workspaceDestination.ControlOwned == workspaceId))
                        {
                            ws = workspaceDestination;
                        }
                    };
                }

                if (InvokeRequired)
                {
                    this.Invoke(invoker);
                }
                else
                {
                    invoker();
                }
            }
            catch (Exception err)
            {
                Log(LogType.FileAndConsole, $"GetWorkspace({workspaceId}) Error: " + err.Message + " " + err.StackTrace);
            }

            return ws;
        }

        /// <summary>
        /// Rebuilds the Recent menu from the product's recent-file list. It returns without changes
        /// when opening files is disabled or the list is null. An entry is skipped when its name
        /// equals ignoreFileName, ignoring case under the current culture. An empty result shows
        /// the menuRecentEmpty placeholder, so the submenu is never left blank.
        /// </summary>
        private void ReloadRecentFiles(string ignoreFileName = "")
        {
            if (Program.IsFileOpenDisabled)
            {
                return;
            }

            var recentFiles = ProductManager.GetRecentFileList();
            if (recentFiles == null)
            {
                return;
            }

            menuRecent.DropDownItems.Clear();
            foreach (XmlManager.RecentFile file in recentFiles)
            {
                if (!string.IsNullOrEmpty(ignoreFileName) &&
                    string.Equals(file.FileName, ignoreFileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }
                // Menu text is shortened to 100 through TruncatePath, while the tooltip keeps the
                // full path and Tag keeps the whole entry for the click handler.
                var text = Utils.TruncatePath(file.FileName, 100);
                // WinForms menus treat a single "&" as a mnemonic prefix, so it is doubled:
                // "R&D.db" then shows literally instead of underlining the D.
                text = text.Replace("&", "&&");

                var menuItem = new ToolStripMenuItem(text)
                {
                    Tag = file,
                    ToolTipText = file.FileName
                };
                menuItem.Click += OnRecentFileClick;
                menuRecent.DropDownItems.Add(menuItem);
            }
            if (menuRecent.DropDownItems.Count == 0)
            {
                menuRecent.DropDownItems.Add(menuRecentEmpty);
            }
        }

        /// <summary>
        /// Opens the recent file stored in the clicked item's Tag. Entries with an empty name are
        /// ignored, and a null LogFilesPath is passed as an empty string.
        /// </summary>
        private void OnRecentFileClick(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem menu))
            {
                return;
            }
            var file = (XmlManager.RecentFile)menu.Tag;
            if (string.IsNullOrEmpty(file.FileName))
            {
                return;
            }

            serviceButtons1.OpenFile(file.FileName, true, file.LogFilesPath ?? "");
        }

        /// <summary>
        /// Places the dialog's centre on the form's centre using integer division. Example: Left
        /// 100, Right 900, dialog width 400 gives x = 900 - 400 - 200 = 300, so the dialog spans
        /// 300 to 700 around the midpoint 500. The y value is worked out the same way from Top and
        /// Bottom.
        /// </summary>
        private void CenterProgressDialog()
        {
            var x = Right - (Right - Left) / 2 - _progressDialog.Width / 2;
            var y = Bottom - (Bottom - Top) / 2 - _progressDialog.Height / 2;

            _progressDialog.Location = new Point(x, y);
        }

        /// <summary>
        /// Keeps the three show-deleted menu items acting as a radio group: each listed mode checks
        /// exactly one item. A mode not listed here leaves the current checks untouched.
        /// </summary>
        private void SetShowDeletedItemsMenuChecks(UGController.ShowDeletedItemsMode mode)
        {
            switch (mode)
            {
                case UGController.ShowDeletedItemsMode.NonDeletedOnly:
                    mShowOnlyNonDeleted.Checked = true;
                    mShowOnlyDeleted.Checked = false;
                    mShowBoth.Checked = false;
                    break;
                case UGController.ShowDeletedItemsMode.DeletedOnly:
                    mShowOnlyNonDeleted.Checked = false;
                    mShowOnlyDeleted.Checked = true;
                    mShowBoth.Checked = false;
                    break;
                case UGController.ShowDeletedItemsMode.Both:
                    mShowOnlyNonDeleted.Checked = false;
                    mShowOnlyDeleted.Checked = false;
                    mShowBoth.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Same radio-group rule for the four restore-prefix items: exactly one is checked per
        /// listed mode, and any other value changes nothing.
        /// </summary>
        private void SetRestorePrefixMenuChecks(RestorePrefixMod mode)
        {
            switch (mode)
            {
                case RestorePrefixMod.No:
                    mRestorePrefixNo.Checked = true;
                    mRestorePrefixInjection.Checked = false;
                    mRestorePrefixPst.Checked = false;
                    mRestorePrefixBoth.Checked = false;
                    break;
                case RestorePrefixMod.Injection:
                    mRestorePrefixNo.Checked = false;
                    mRestorePrefixInjection.Checked = true;
                    mRestorePrefixPst.Checked = false;
                    mRestorePrefixBoth.Checked = false;
                    break;
                case RestorePrefixMod.Pst:
                    mRestorePrefixNo.Checked = false;
                    mRestorePrefixInjection.Checked = false;
                    mRestorePrefixPst.Checked = true;
                    mRestorePrefixBoth.Checked = false;
                    break;
                case RestorePrefixMod.Both:
                    mRestorePrefixNo.Checked = false;
                    mRestorePrefixInjection.Checked = false;
                    mRestorePrefixPst.Checked = false;
                    mRestorePrefixBoth.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Answers controller requests by command and returns the result boxed as object; callers
        /// cast it back. obj must have the type each branch casts to: a wrong type throws
        /// InvalidCastException, and unboxing null to int throws NullReferenceException. Commands
        /// not listed return null.
        /// </summary>
        public virtual object Query(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.GetMainForm:
                    return this;
                case UGCommand.GetActivePageIndex:
                    return GetActivePageIndex();
                case UGCommand.GetMainFormDisposedFlag:
                    return this.IsDisposed;
                case UGCommand.FindFullElementPath:
                    var id = (ObjId)obj;
                    return FindFullElementPath(id);
                case UGCommand.GetTabPage:
                    var tabIndex = (int)obj;
                    return GetTabPageByIndex(tabIndex);
                case UGCommand.GetCurrentTabPage:
                    return MainTabControl.SelectedTab;
                case UGCommand.GetSplitterDistance:
                    return SplitDBsSplitterDistance;
                case UGCommand.GetSplitPanelSize:
                    // In standard export mode the reported size is a fixed 1; otherwise it is the
                    // panel width plus one, for example 250 gives 251.
                    if (_controller.StandardExportMode)
                    {
                        return 1;
                    }
                    return splitPanel.Width + 1;
                case UGCommand.GetActivePageControlOwned:
                    return GetActivePageControlOwned();
                // Returns false both for a null query and when no tab belongs to the query; true
                // only after that tab has been selected.
                case UGCommand.SelectTabByFindQuery:
                    var query = (FindQuery)obj;
                    if (query == null)
                    {
                        return false;
                    }

                    var findTabPage = GetTabPageByFindQuery(query);
                    if (findTabPage != null)
                    {
                        MainTabControl.SelectedTab = findTabPage;
                        return true;
                    }
                    return false;
                case UGCommand.IsEsItemListVisible:
                    if (cbShowConnectionItemList.Checked)
                    {
                        return true;
                    }
                    return false;
                case UGCommand.GetActivePageWorkspace:
                    return GetActivePageWorkspace();
                // Here obj must be a NotifyArgs whose Data holds the FindQuery for the new tab.
                case UGCommand.AddSearchTab:
                    var arg = (NotifyArgs)obj;
                    var wId = arg.WorkspaceId;
                    var q = (FindQuery)arg.Data;
                    return AddSearchTab(wId, q);
                case UGCommand.GetWorkspace:
                    var workspaceId = (int)obj;
                    return GetWorkspace(workspaceId);
                case UGCommand.GetBtOpenFileState:
                    return serviceButtons1.GetBtOpenFileState();
                case UGCommand.GetsConnectedMailboxesCount:
                    return GetConnectedSourcesCnt(mNewConnection.DropDownItems);
            }
            return null;
        }

        /// <summary>
        /// Starts an injection from the active page. When the SQL library is initialized, the SQL
        /// injection form is shown instead and the tree dialog is skipped. Otherwise the shared
        /// destination tree is shown in a modal DialogTreeForm. On OK, the selected node is looked
        /// up by obj_id in workspaceDestination's tree, the checked top-level source nodes are
        /// checked against the mailbox rules, and the nodes are passed to CollectNodesForInjection.
        /// A WinForms control has one parent, so on every exit after the dialog the tree is hidden
        /// and added back to tabPageDestination.
        /// </summary>
        private void ShowDestinationDialog()
        {
            try
            {
                if (UGController.IsSqlDllInited)
                {
                    _controller.InjectionControlOwned = GetActivePageControlOwned();
                    ShowSqlInjectionForm();

                    return;
                }

                var dialog = new DialogTreeForm(_destinationDialogTree, _controller);
                _destinationDialogTree.Visible = true;

                _destinationDialogTree.Notification(UGCommand.EnableTreeCheckBoxes, false);
                var result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var destination = (UGTreeNode)_destinationDialogTree.NodeTree.SelectedNode;
                    // Without an active page root, the first root node of the main workspace tree
                    // is used as the source.
                    var source = GetActivePageRootNode() ??
                                 (UGTreeNode)workspaceMain.TreeControl.NodeTree.Nodes[0];
                    var created = destination == null
                        ? null
                        : workspaceDestination.TreeControl.NodeTree.FindNode(destination.NodeInfo.Description.obj_id,
                            workspaceDestination.TreeControl.NodeTree.Nodes, true);
                    // Injection needs both a selected destination and its match in
                    // workspaceDestination's tree; if either is missing, nothing is exported.
                    if (destination != null && created != null)
                    {
                        _controller.UnselectSuccessfullyExportedItems =
                            dialog.CbUnselectExported.Checked && dialog.CbUnselectExported.Enabled;
                        var checkedNodesCount = 0;
                        // singleNode starts at the first child so it always holds a node; when
                        // exactly one child is checked, it ends as that child.
                        var singleNode = (UGTreeNode) source.Nodes[0];
                        foreach (UGTreeNode node in source.Nodes)
                        {
                            // State images 1 and 2 both count as checked. CollectNodesForInjection
                            // injects a state-1 node whole and descends into a state-2 node.
                            if (node.StateImageIndex == 1 || node.StateImageIndex == 2)
                            {
                                checkedNodesCount++;
                                singleNode = node;
                            }
                        }

                        // More than one checked mailbox triggers the mismatch warning, if it is
                        // enabled and the EDB library is initialized; a refusal aborts. With
                        // exactly one, the original-mailbox check can abort instead. With zero,
                        // neither check runs.
                        if (checkedNodesCount > 1 && _controller.ShowMailboxMismatchWarning && UGController.IsEdbDllInited)
                        {
                            if (!_controller.ShowMailboxMismatchForm())
                            {
                                _destinationDialogTree.Visible = false;
                                tabPageDestination.Controls.Add(_destinationDialogTree);
                                return;
                            }
                        }
                        else if (checkedNodesCount == 1 &&
                                 !_controller.CheckOriginalMailbox(singleNode, created.NodeInfo.Description.obj_id))
                        {
                            _destinationDialogTree.Visible = false;
                            tabPageDestination.Controls.Add(_destinationDialogTree);
                            return;
                        }

                        _controller.InjectionControlOwned = GetActivePageControlOwned();
                        CollectNodesForInjection(source, created);
                    }
                }

                _destinationDialogTree.Visible = false;
                tabPageDestination.Controls.Add(_destinationDialogTree);
            }
            catch (Exception err)
            {
                Log(LogType.FileAndConsole,
                    "ShowDestinationDialog Error: " + err.Message + " " + err.StackTrace);
            }
        }

        /// <summary>
        /// Walks the checked part of a source tree and starts injection into destination. A fully
        /// checked node (state 1), or any node when createFolder is set, gets its own
        /// StartInjection thread unless it is a search result. A partly checked node, or a checked
        /// search result, is handled by its children or its checked items. checkParentSubNodes is
        /// the number of checked siblings, or 2 when forced; a value above 1 makes a partly checked
        /// node start its own thread with UseChecks. Exceptions are logged and not rethrown.
        /// </summary>
        private void CollectNodesForInjection(UGTreeNode source, UGTreeNode destination, bool createFolder = false, int checkParentSubNodes = 0)
        {
            try
            {
                if (source.StateImageIndex == 1 || createFolder == true)
                {
                    if (!(source.NodeInfo.SearchNode /* Search result */))
                    {
                        var thread = new Thread(_controller.StartInjection) { Name = "_controller.StartInjection" };
                        // SetApartmentState must be called before Start, so the thread is set to
                        // STA before the node structure is passed to it.
                        thread.SetApartmentState(ApartmentState.STA);

                        var sourceNodeInfo = new InjectionNodeStruct { SourceNode = source, CreatedNode = destination };
                        if (createFolder == true)
                        {
                            sourceNodeInfo.UseChecks = true;
                        }
                        thread.Start(sourceNodeInfo);
                        return;
                    }
                }

                // && binds tighter than ||, so this reads: state 2, or (search result and state
                // 1).
                if (source.StateImageIndex == 2 || source.NodeInfo.SearchNode /* Search result */ && source.StateImageIndex == 1)
                {
                    if (checkParentSubNodes > 1)
                    {
                        var thread = new Thread(_controller.StartInjection) { Name = "_controller.StartInjection" };
                        thread.SetApartmentState(ApartmentState.STA);

                        var sourceNodeInfo = new InjectionNodeStruct { SourceNode = source, CreatedNode = destination, UseChecks = true };
                        thread.Start(sourceNodeInfo);
                    }
                    else
                    {
                        // Counts the checked children (any state above 0). More than one makes the
                        // recursive calls set createFolder.
                        var checkedSubNodesCount = 0;
                        foreach (UGTreeNode node in source.Nodes)
                        {
                            if (node.StateImageIndex > 0)
                            {
                                checkedSubNodesCount++;
                            }
                        }
                        var checkedItemsList = UGTreeControl.GetCheckedItemsList(source,
                            GetActivePageControlOwned(), _controller);
                        // Items are handled directly when some are checked, or when the node's
                        // unrequested items are checked while it is in the unknown state.
                        if (checkedItemsList.Count > 0 || UGTree.AllNotRequestedItemsCheckInUnknownNodeState(source))
                        {
                            // Once the children are loaded, each checked child is handled with
                            // checkParentSubNodes forced to 2, so a partly checked child starts
                            // its own UseChecks thread and does not descend further.
                            if (source.NodesAsked == true)
                            {
                                foreach (UGTreeNode node in source.Nodes)
                                {
                                    if (node.StateImageIndex > 0)
                                    {
                                        CollectNodesForInjection(node, destination,
                                            createFolder: (checkedSubNodesCount > 1), checkParentSubNodes: 2);
                                    }
                                }
                            }
                            else
                            {
                                // Children not loaded yet: the node is only injected as a whole,
                                // without creating a folder, when it was fully checked before
                                // entering the unknown state and has a known, non-zero subnode
                                // count.
                                if (source.StateBeforeUnknown == 1 && source.SubnodesCountGot && source.TotalNodesCount > 0)
                                {
                                    var thread = new Thread(_controller.StartInjection) { Name = "_controller.StartInjection" };
                                    thread.SetApartmentState(ApartmentState.STA);

                                    var sourceNodeInfo = new InjectionNodeStruct
                                    {
                                        DontCreateFolder = true,
                                        SourceNode = source,
                                        CreatedNode = destination,
                                        UseChecks = true
                                    };
                                    thread.Start(sourceNodeInfo);
                                }
                            }

                            // Runs after the child handling above. Checked items go straight to
                            // StartItemsInjection after the owner's status is cleared. Otherwise
                            // the node is queued in InjectionNodes with its item count cast to
                            // int, and its XML data is requested by obj_id.
                            if (checkedItemsList.Count > 0)
                            {
                                _controller.ClearInjectionStatus(GetActivePageControlOwned());
                                _controller.StartItemsInjection(destination, checkedItemsList,
                                    GetActivePageControlOwned(), false);
                            }
                            else
                            {
                                var data = new InjectionNodeStruct
                                {
                                    SourceNode = source,
                                    DestinationNode = destination,
                                    CreatedNode = destination,
                                    TotalInjectItemsCount = (int) source.TotalItemsCount
                                };
                                _controller.ClearInjectionStatus((ControlOwned) _controller.Request(UGCommand.GetActivePageControlOwned));
                                _controller.InjectionNodes.Add(data);
                                _controller.GetItemXmlData(source.NodeInfo.Description.obj_id);
                            }
                        }
                        else
                        {
                            // No items to inject directly: recurse into the checked children,
                            // passing their count. Example: two checked children get createFolder
                            // true and 2, so each starts its own thread; a single child gets 1 and
                            // is examined again.
                            foreach (UGTreeNode node in source.Nodes)
                            {
                                if (node.StateImageIndex > 0)
                                {
                                    CollectNodesForInjection(node, destination,
                                        createFolder: (checkedSubNodesCount > 1), checkParentSubNodes: checkedSubNodesCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Log(LogType.FileAndConsole,
                    "CollectNodesForInjection Error: " + err.Message + " " + err.StackTrace);
            }
        }

        /// <summary>
        /// Creates a new standard injection form on each call and stores it in
        /// _frmStandardInjection before RequestMailboxes runs. This order lets RequestMailboxes
        /// fill the host field and lets AddMailboxInfo pass the mailbox data that arrives back into
        /// this form. The page owner is read before the dialog opens; on OK, the host, the found
        /// mailboxes and the flag are copied to the controller, and the checked source children are
        /// collected for that owner.
        /// </summary>
        public void ShowStandardInjectionForm()
        {
            _frmStandardInjection = new StandardInjectionForm(_controller, Icon);

            UGTreeNode source = RequestMailboxes();
            var owned = GetActivePageControlOwned();

            _frmStandardInjection.StartPosition = FormStartPosition.CenterParent;
            var result = _frmStandardInjection.ShowDialog();
            if (result == DialogResult.OK)
            {
                _controller.InjectionControlOwned = GetActivePageControlOwned();
                _controller.StandartInjectionFlag = true;
                _controller.FoundMailboxes = _frmStandardInjection.FoundMailboxes;
                _controller.StandartInjectionHost = _frmStandardInjection.hostText.Text;

                _controller.CollectNodesForStandardInjection(source.Nodes, owned);
            }
        }

        /// <summary>
        /// Fills the form's host field and LastHostParametr with the controller's last host through
        /// Invoke; the chained assignment gives both the same value. It then replaces the
        /// controller's mailbox list and requests XML data for each checked top-level node (state 1
        /// or 2) of the active source. It returns that source root.
        /// </summary>
        private UGTreeNode RequestMailboxes()
        {
            if (_frmStandardInjection != null)
            {
                MethodInvoker invoker = () =>
                {
                    _frmStandardInjection.hostText.Text = _frmStandardInjection.LastHostParametr = _controller.StandartInjectionHost;
                };
                this.Invoke(invoker);
            }

            _controller.RequestMailboxes = new List<UGTreeNode>();

            var source = GetActivePageRootNode() ?? (UGTreeNode)workspaceMain.TreeControl.NodeTree.Nodes[0];

            foreach (UGTreeNode node in source.Nodes)
            {
                if (node.StateImageIndex == 1 || node.StateImageIndex == 2)
                {
                    // Each add locks the list instance itself, so it cannot overlap with code that
                    // locks the same list.
                    lock (_controller.RequestMailboxes)
                    {
                        _controller.RequestMailboxes.Add(node);
                    }

                    _controller.GetItemXmlData(node.NodeInfo.Description.obj_id);
                }
            }

            return source;
        }

        /// <summary>
        /// Passes mailbox XML to the current standard injection form; calls that arrive before any
        /// form exists are dropped.
        /// </summary>
        public void AddMailboxInfo(UGTreeNode mailbox, string xmlText)
        {
            if (_frmStandardInjection == null)
            {
                return;
            }

            _frmStandardInjection.AddMailbox(mailbox, xmlText);
        }

        /// <summary>
        /// Sets up and shows the shared SqlInjectionForm modally, owned by this form, from the UI
        /// thread. It is given the active source root (or the main tree's first root) and the
        /// destination tree's root nodes.
        /// </summary>
        private void ShowSqlInjectionForm()
        {
            MethodInvoker invoker = () =>
            {
                var source = GetActivePageRootNode() ??
                             (UGTreeNode)workspaceMain.TreeControl.NodeTree.Nodes[0];

                SqlInjectionForm.Icon = Icon;
                SqlInjectionForm.Initialize(source, _destinationDialogTree.NodeTree.Nodes);
                SqlInjectionForm.ShowDialog(this);
            };
            if (InvokeRequired)
            {
                this.Invoke(invoker);
            }
            else
            {
                invoker();
            }
        }

        /// <summary>
        /// Shows the progress dialog only when its menu option is checked and it is not already
        /// visible. It is centred and shown modeless, owned by this form, when the window is not
        /// minimized and is the active form. A minimized window hides it instead. In other cases
        /// only ShowDialogChecked is set.
        /// </summary>
        private void ShowProgressDialog()
        {
            try
            {
                if (mShowProgressDialog.Checked && !_progressDialog.Visible)
                {
                    _progressDialog.ShowDialogChecked = true;
                    if (WindowState != FormWindowState.Minimized &&
                        CommonUtils.ActiveFormHandle == Handle)
                    {
                        CenterProgressDialog();
                        _progressDialog.Show(this);
                        BringToFrontUpdateForm();
                    }
                    else if (WindowState == FormWindowState.Minimized && !_progressDialog.IsHidden)
                    {
                        _progressDialog.Hide();
                    }
                }
            }
            catch (Exception err)
            {
                Log(LogType.FileAndConsole,
                    "Error show dialog. Message: " + err.Message +
                    " ; Stack: " + err.StackTrace);
            }
        }

        #endregion

        #region WinAPI

        /// <summary>
        /// Closes every tab except the first, walking from the last index down to 1 so RemoveAt
        /// does not shift tabs still to be visited. Each tab's workspace, if it has one, is
        /// disposed before the page is removed.
        /// </summary>
        private void RemoveSearchTabs()
        {
            if (MainTabControl.TabPages.Count > 1)
            {
                for (var i = MainTabControl.TabPages.Count - 1; i > 0; i--)
                {
                    var ws = GetWorkspaceFromTabPage(MainTabControl.TabPages[i]);
                    ws?.Dispose();
                    MainTabControl.TabPages.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Handles window messages before default processing. Message 2024, with WParam equal to
        /// MaxSavedConnections and a known active form, brings that form to the front and returns
        /// without calling base.WndProc. Every other message reaches base.WndProc after the checks
        /// below.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == 2024 && (int)msg.WParam == MaxSavedConnections && CommonUtils.ActiveFormHandle != IntPtr.Zero)
            {
                Win32.ShowWindowToFront(CommonUtils.ActiveFormHandle);
                Win32._ForceForegroundWindow(CommonUtils.ActiveFormHandle);
                return;
            }

            if (msg.Msg == Win32.WM_HOTKEY)
            {
                try
                {
                    // Hotkey errors are logged here and not thrown, so a failing handler does not
                    // escape from window message processing.
                    OnHotKey(msg.WParam.ToInt32());
                }
                catch (Exception err)
                {
                    Log(LogType.FileAndConsole,
                        "Error while handling hotkey. Message: " + err.Message +
                        " ; Stack: " + err.StackTrace);
                }
            }

            if (msg.Msg == Win32.WM_SYSCOMMAND)
            {
                if (msg.WParam.ToInt32() == 0xF120)
                {
                    Log(LogType.FileOnly, "Trying to restore DbMainForm");
                }
            }

            if (msg.Msg == 0x031A /* Win32.WM_THEMECHANGED */)
            {
                _controller.Notify(UGCommand.ThemeChanged, null);
            }

            // A mouse press in the non-client area, such as the title bar, hides the advanced
            // search.
            if (msg.Msg == 161 /* Win32.WM_NCLBUTTONDOWN */ && _controller != null)
            {
                Logger.Log(LogType.Debug, "[mainform]WndProc WM_NCLBUTTONDOWN hiding advanced search", false);
                _controller.Notify(UGCommand.HideAdvancedSearch, null);
            }

            base.WndProc(ref msg);
        }

        #endregion
    }
}
