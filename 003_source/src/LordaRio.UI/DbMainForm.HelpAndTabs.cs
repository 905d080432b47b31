/*
 * Reacts to the main form's menus and tab strip and forwards the results to the shared
 * _controller, mostly through Notify commands and a few direct property writes. A language change
 * rewrites every localized string on the form and its child controls, then asks the controller to
 * reload its strings, menus, license state and caches. Switching a search mode or the
 * incomplete-message mode asks for confirmation while a log is open and parsing, and then reopens
 * the current file through serviceButtons1 so the new mode takes effect. Selecting a tab makes
 * that tab's workspace active and restores its tree check state, selection, search fields and
 * search status. Tab and workspace lookups scan MainTabControl inside delegates that run on the UI
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Resources;
using Microsoft.Win32;
using System.ComponentModel;


using Microsoft.API;

using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, UserControls.IContainer, IMessageFilter, UiCommon.src.IAutoUpdateMainForm
    {
        /// <summary>
        ///  Language menu handler
        /// </summary>
        public void LanguageMenuClick(object sender, EventArgs args)
        {
            try
            {
                // A sender that is not a menu item makes this cast throw, and the catch below logs
                // it; a null sender passes the cast and is stopped by the null check.
                var itm = (ToolStripMenuItem)sender;
                // Picking the language that is already checked does nothing, so the form is not
                // reloaded for no change.
                if (itm == null || itm.Checked)
                {
                    return;
                }

                // The outgoing language is saved before it is overwritten, so that the previous
                // and current values differ after a real switch.
                XmlManager.PreviousLanguage = XmlManager.CurrentLanguage;
                // The menu item's Name is the language key; ChangedLanguage compares item names
                // against it to move the check mark.
                XmlManager.CurrentLanguage = itm.Name; //locale

                ChangedLanguage();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Mainform_LanguageMenuClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void ChangedLanguage()
        {
            // Only the item whose Name equals CurrentLanguage ends up checked; if no name matches,
            // every item is cleared.
            foreach (ToolStripMenuItem itm in Language.DropDownItems)
            {
                itm.Checked = (itm.Name == XmlManager.CurrentLanguage);
            }
            //after change any form reinitialize strings and menu
            InitializeStrings();
            InitializeMenuStrings();

            UGController.TextBoxMenu.InitializeStrings();
            ugStatusBar1.InitializeStrings();
            serviceButtons1.InitializeStrings();
            _progressDialog.InitializeStrings();
            _destinationDialogTree.InitializeStrings();

            //controls
            workspaceMain.PreviewTab.InitializeStrings();
            workspaceDestination.PreviewTab.InitializeStrings();
            workspaceDestination.TreeControl.InitializeStrings();

            //notify controller with event
            if (_controller != null)
            {
                // The order is strings, menu, license, search text, cache clear and then a reload
                // of the current node, so cached node data built with the old language is dropped
                // before it is loaded again.
                _controller.Notify(UGCommand.ReinizializeStrings, null, "");
                _controller.Notify(UGCommand.ReinitializeMenu, null, "");

                _controller.Notify(UGCommand.ReloadLicense, null, "");

                _controller.Notify(UGCommand.UpdateSearchControlText, null, "");

                _controller.Notify(UGCommand.ClearAllNodesCache, null, "");

                _controller.Notify(UGCommand.ReloadCurrentNodeData, null, "");

                //clear the message control
                _controller.Notify(UGCommand.ClearCtrl, "UGMessageControl", null);
            }

            // Search tab captions are rebuilt last, after the controller has refreshed its own
            // text.
            UpdateSearchTabsCaptions();
        }

        public static bool CanShowProgress(string handle)
        {
            return true;
        }

        //returns true, if in parentItem exists visible item
        private bool IsMenuItemVisible(ToolStripMenuItem parentItem)
        {
            // Only ToolStripMenuItem children count; separators and other item types are ignored,
            // and a parent with no children gives false.
            bool result = false;
            foreach (ToolStripItem item in parentItem.DropDownItems)
            {
                var cmenu = item as ToolStripMenuItem;
                if (cmenu != null && cmenu.Available)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        private void InitializeMenuClicks()
        {
            // The top-level File, Options and Help menus share MainMenuItemClick, so opening any
            // of them hides the advanced search panel.
            mFile.Click += MainMenuItemClick;
            mOptions.Click += MainMenuItemClick;
            mHelp.Click += MainMenuItemClick;

            mSearchByAttachments.Click += mSearchByAttachments_Click;
            mExtendedSearch.Click += mExtendedSearchOnClick;

            mIncompleteMessagesShow.Click += mIncompleteMessagesShow_Click;
            mIncompleteMessagesHide.Click += mIncompleteMessagesHide_Click;
        }

        private void mExtendedSearchOnClick(object sender, EventArgs eventArgs)
        {
            // The menu's Checked state is read at click time and handed on unchanged as the
            // argument.
            SetExtendedSearchMode(mExtendedSearch.Checked);
        }

        private void mSearchByAttachments_Click(object sender, EventArgs eventArgs)
        {
            SetSearchByAttachmentsMode(mSearchByAttachments.Checked);
        }

        void mIncompleteMessagesHide_Click(object sender, EventArgs e)
        {
            // Choosing the mode that is already active returns at once, which avoids the
            // confirmation dialog and a reload of the file.
            if (!_controller.ShowIncompleteMessages)
                return;
            SetIncompleteMessagesMode(false);
        }

        void mIncompleteMessagesShow_Click(object sender, EventArgs e)
        {
            if (_controller.ShowIncompleteMessages)
                return;
            SetIncompleteMessagesMode(true);
        }

        private void SetIncompleteMessagesMode(bool showIncomplete)
        {
            // The prompt-and-reload path runs only while a client is connected, parsing was not
            // canceled and the SQL library is not initialised; in every other case the setting
            // changes silently.
            if (_controller.Client.IsConnected && !_controller.ParseCanceled && !UGController.IsSqlDllInited)
            {
                var res = _controller.ShowYesNoDialog(ProductManager.ReadResource("App/Strings/DialogForms/IncompleteMessagesModeWarning"),
                                                      LordaRio.Resources.Common.WarningDialogTitle,
                                                      Icon,
                                                      SystemIcons.Question,
                                                      this);
                // Declining leaves both the controller setting and the menu checks as they were.
                if (res == DialogResult.No)
                    return;

                // The controller flag is set before the reopen below, so the file is parsed again
                // with the new incomplete-message setting.
                _controller.ShowIncompleteMessages = showIncomplete;
                SetIncompleteMessagesChecks(showIncomplete);

                // The current file is reopened from the last logs folder; the true argument is
                // passed the same way by all three mode switches.
                serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
            }
            else
            {
                _controller.ShowIncompleteMessages = showIncomplete;
                SetIncompleteMessagesChecks(showIncomplete);
            }
        }

        private void SetSearchByAttachmentsMode(bool isEnabled)
        {
            // This uses the same condition as SetIncompleteMessagesMode and reuses the search-mode
            // warning text that SetExtendedSearchMode shows.
            if (_controller.Client.IsConnected && !_controller.ParseCanceled && !UGController.IsSqlDllInited)
            {
                var res = _controller.ShowYesNoDialog(ProductManager.ReadResource("App/Strings/DialogForms/ChangeSearchModeWarning"),
                                                      LordaRio.Resources.Common.WarningDialogTitle,
                                                      Icon,
                                                      SystemIcons.Question,
                                                      this);
                if (res == DialogResult.No)
                    return;

                // The menu check and the controller flag get the same value, so the two stay in
                // step on both branches.
                mSearchByAttachments.Checked = !isEnabled;
                _controller.SearchByAttachmentsEnabled = !isEnabled;

                serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
            }
            else
            {
                mSearchByAttachments.Checked = !isEnabled;
                _controller.SearchByAttachmentsEnabled = !isEnabled;
            }
        }

        private void SetExtendedSearchMode(bool isEnabled)
        {
            // Both branches delete the temporary database; on the confirmed path this happens
            // after the new flag is stored and before the file is reopened.
            if (_controller.Client.IsConnected && !_controller.ParseCanceled && !UGController.IsSqlDllInited)
            {
                var res = _controller.ShowYesNoDialog(ProductManager.ReadResource("App/Strings/DialogForms/ChangeSearchModeWarning"),
                                                      LordaRio.Resources.Common.WarningDialogTitle,
                                                      Icon,
                                                      SystemIcons.Question,
                                                      this);
                if (res == DialogResult.No)
                    return;

                mExtendedSearch.Checked = !isEnabled;
                _controller.ExtendedSearchEnabled = !isEnabled;

                // The file reopen that follows runs after the temporary database has been deleted.
                ProductManager.RemoveTempDatabase();

                serviceButtons1.OpenFile(_controller.FileName, true, _controller.LastLogsFolderName);
            }
            else
            {
                ProductManager.RemoveTempDatabase();

                mExtendedSearch.Checked = !isEnabled;
                _controller.ExtendedSearchEnabled = !isEnabled;
            }


            // Execution reaches this point only when the user did not decline, so no warning is
            // queued after a cancelled change.
            if (!isEnabled)
            {
                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Warning, ProductManager.ReadResource("App/Strings/DialogForms/ExtendedSearchModeWarning"), ""), "");
            }
        }

        void MainMenuItemClick(object sender, EventArgs e)
        {
            // When no controller has been set yet, opening a menu has no effect.
            if (_controller != null)
            {
                _controller.Notify(UGCommand.HideAdvancedSearch, null, "");
            }
        }

        public void ShowHelp(string page)
        {
            try
            {
                Log(LogType.FileMain, "ShowHelp");

                //try product first
                string helpName = ProductManager.ReadResource("App/Help/HelpFile");          // product
                if (helpName == "" || !File.Exists(helpName))
                {
                    // The log entry is written only when a path was configured but is missing, not
                    // when none was configured.
                    if (helpName != "")
                        Log(LogType.FileMain, "Show help: File " + helpName + " not exists.");
                    helpName = ProductManager.ProductPath();                                    // product path

                    // A trailing backslash is added only when missing. For example, a product path
                    // of Dir and a handle of X give Dir\X.chm.
                    if (!helpName.EndsWith("\\"))
                        helpName += '\\';

                    string helpFile = ProductManager.InternalProductHandle + ".chm";            // product file name
                    helpName += helpFile;
                }
                Log(LogType.FileMain, "Show help: " + page);
                // The page is opened as a topic inside the compiled help file, with this form as
                // the parent.
                Help.ShowHelp(this, helpName, HelpNavigator.Topic, page);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ShowHelp Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #region helpmenu

        private void mHelpContents_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileMain, "HelpContents");

                // The start page comes from the shared resource strings rather than from the
                // product resources.
                string page = LordaRio.Resources.Common.HelpStartPage;
                ShowHelp(page);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mHelpContents_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mHelpOrder_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileMain, "HelpOrder");
                // Process.Start opens the URL with the shell's default handler; any failure is
                // only logged.
                Process.Start(ProductManager.OrderUrl);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mHelpOrder_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mHelpSupport_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileMain, "HelpSupport");
                Process.Start(ProductManager.SupportUrl);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mHelpSupport_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mHelpWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileMain, "HelpWebsite");
                Process.Start(ProductManager.ProductUrl);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mHelpWebsite_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mHelpLM_Click(object sender, EventArgs e)
        {
            // With RMC authentication the wizard gets both mode flags; otherwise it gets
            // Corporative alone.
            bool useRMC = ProductManager.CheckBooleanResource("Options/UseRMCAuthentication");
            MainMode mode = useRMC ? (MainMode.Corporative | MainMode.RMC) : MainMode.Corporative;
            LaunchLicenseManager(mode);
        }

        private void LaunchLicenseManager(MainMode mode)
        {
            try
            {
                Log(LogType.FileMain, "LaunchLicenseManager");

                // The wizard runs modally, and its two result flags are read only after it closes.
                WizardMainForm licWiz = new WizardMainForm(mode);

                licWiz.ShowDialog(this);
                // ShouldClose takes priority: the form closes at once without reloading the
                // license.
                if (licWiz.ShouldClose)
                {
                    Close();
                    return;
                }
                if (licWiz.NeedReloadLicense)
                {
                    // The license error is reset to Errgood before InitializeLicense runs, so the
                    // reload starts without a stale error; the form then closes with the restart
                    // flag set.
                    LicenseError = KeyErrors.Errgood;
                    InitializeLicense();

                    _restartApplicationAfterClose = true;
                    Close();
                }
            }
            catch (FileNotFoundException)
            {
                // A FileNotFoundException is shown to the user as a missing license manager
                // library, while every other failure is only logged.
                MessageBox.Show("License Manager failed to load. LicenseManager.dll is missing", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch(Exception ex)
            {
                Log(LogType.Error, "LaunchLicenseManager Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mHelpAbout_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileMain, "HelpAbout");
                About ba = new About();
                // The About box shows demo mode when the product library version reported for the
                // product handle is zero or negative.
                bool isDemo = ProductManager.GetDllVersion(ProductManager.InternalProductHandle) <= 0;
                ba.Init(isDemo);
                ba.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mHelpAbout_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion


        #region license methods
        
        public void ReloadLicense(LicenseVersion newLicense)
        {
            // The license is stored on the form first; the controller receives it as an int only
            // when one exists.
            _license = newLicense;
            if (_controller != null)
            {
                _controller.License = (int) _license;
            }
            SetFormCaption();
            // The demo license hides the license manager item and its separator and shows Order;
            // every other license does the opposite, so exactly one of the two choices is
            // available.
            if (_license == LicenseVersion.Demo)
            {
                mHelpLM.Available = false;
                menuItem29.Available = false;
                mHelpOrder.Available = true;
            }
            else
            {
                mHelpLM.Available = true; //show upgrade option
                menuItem29.Available = true; //show separator
                mHelpOrder.Available = false;
            }

            if (_controller != null)
            {
                // The additional-product check runs before the menu items are set by product, so
                // the menu reflects the products just found.
                _controller.CheckAdditionalProducts();
                SetMenuItemsByProduct();

                _controller.Notify(UGCommand.ReloadLicense, null, ""); //reset menu
            }
        }

        #endregion

        #region UI

        private void LoadIcon(string product)
        {
            // The icon file is looked up as <product>.ico in that product's directory, with the
            // backslash added the same way as in ShowHelp.
            string path = ProductManager.ProductPath(product);
            if (!path.EndsWith("\\"))
                path += '\\';
            path += product + ".ico";
            try
            {
                // The small icon is made from the big one at 16 by 16; a missing or unreadable
                // file is logged, and the form keeps its current icon.
                _bigIcon = new Icon(path);
                _smallIcon = new Icon(_bigIcon, new Size(16, 16));
                Icon = _bigIcon;
                // Both handles are also sent straight to the window, the big icon with true and
                // then the small icon with false.
                Win32.SendMessage(Handle, 128, true, _bigIcon.Handle);
                Win32.SendMessage(Handle, 128, false, _smallIcon.Handle);
            }
            catch (Exception ex)
            {
                Log(LogType.FileMain, "Load Icon Failed with message: " + ex.Message);
            }
        }

        private void MainTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Once a critical error has been flagged, tab changes do nothing.
                if (ProductManager.CriticalErrorOccured) return;

                // Every workspace found on the newly selected tab goes through the same restore
                // steps in turn.
                foreach (var ctrl in MainTabControl.SelectedTab.Controls)
                {
                    var ws = ctrl as UGWorkspace;
                    if (ws != null)
                    {
                        // The workspace Id is sent to the controller first, so every later
                        // notification in this block applies to this workspace.
                        _controller.Notify(UGCommand.SetActiveWorkspace, ws.Id);

                        //fill from tree when changed
                        UGTreeControl tre = ws.TreeControl;

                        // A root node whose StateImageIndex is above zero is reported as a checked
                        // state; an empty tree reports false.
                        if (tre.NodeTree.Nodes.Count > 0 && tre.NodeTree.Nodes[0].StateImageIndex > 0)
                            _controller.Notify(UGCommand.CheckStateInform, true);
                        else
                            _controller.Notify(UGCommand.CheckStateInform, false);

                        // The checked-element counts are rebuilt from this workspace's tree, so
                        // the controller shows counts for this tab and not the previous one.
                        CheckedElementsCnt checkedAll = tre.NodeTree.ConstructCheckedElementsCnt();
                        _controller.Notify(UGCommand.FillCheckedElementsCount, checkedAll);

                        var listControl = ws.ListControl;
                        // The filter panel of the list is closed, and then the filter text of
                        // every workspace is cleared, not only this one.
                        listControl.CloseAndClearFilterPanel(false);
                        //focus goes to active search
                        ws.FocusedLastControl();
                        // clear filters of all workspaces
                        foreach(var workspace in GetWorkspaceList())
                        {
                            workspace.ListControl.ItemList.FilterText = string.Empty;
                        }

                        // The last query and query text of this workspace are pushed back into the
                        // shared search fields.
                        _controller.Notify(UGCommand.LoadSearchFields, ws.LastUserSearchQuery);
                        _controller.Notify(UGCommand.SearchFormTextChanged, ws.LastUserSearchQueryString);

                        if (tre.NodeTree.SelectedNode == null)
                        {
                            // if selected node in destination dialog is null (after wizard restore) select root node
                            tre.NodeTree.SelectNode(tre.NodeTree.RootNode, true);
                        }
                        else
                        {
                            UGTreeNode treeRoot = (UGTreeNode)tre.NodeTree.SelectedNode;

                            // Id 0 is the browse workspace. If its selected node shows fewer items
                            // than its total, a filter is active, so the filter is set again and
                            // the items are fetched again from the user source.
                            if (ws.Id == 0 && treeRoot.ItemsCount != treeRoot.TotalItemsCount)
                            {
                                //filter is not defined, must restore from database
                                _controller.SetFilter(treeRoot.NodeInfo.Description.obj_id.Id, treeRoot.NodeInfo.ObjectSource);

                                _controller.GetItems(treeRoot.NodeInfo.Description.obj_id, ObjectSourcesTypes.UserSource);
                            }
                            else if (ws.Id != 0) // search tab
                            {
                                // A search workspace with a nonzero Id instead processes requests
                                // that queued up for the selected node while the tab was hidden.
                                _controller.Notify(UGCommand.ProcessPendingSearchRequests, treeRoot.NodeInfo.Description.Id);
                            }

                            List<UGTreeNode> list = new List<UGTreeNode>();
                            // A non-root selection is sent alone, while the root sends its
                            // SearchNodes; the command depends on whether the user chose the
                            // search scope.
                            if (!UGTree.NodeIsRoot(treeRoot))
                            {
                                list.Add(treeRoot);
                            }
                            else
                            {
                                list.AddRange(treeRoot.SearchNodes);
                            }

                            _controller.Notify(
                                            treeRoot.IsSearchScopeUserDefined ? UGCommand.TreeUseIterationsSearch : UGCommand.TreeNeedLoadSubtreeNotIter,
                                            new SetSelectedNodesParams(true, list)
                                            );
                        }

                        // In SQL mode the tree updates its own search state; otherwise the state
                        // comes from a controller request for this workspace's ControlOwned.
                        if (UGController.IsSqlDllInited)
                        {
                            ws.TreeControl.UpdateSqlSearchState();
                        }
                        else
                        {
                            var o = _controller.Request(UGCommand.GetSearchProperties, ws.ControlOwned);
                            if (o != null)
                            {
                                var searchProp = (SearchProperties)o;
                                _controller.Notify(UGCommand.SetSearchControlState, searchProp.Status);
                                // The caption of a search tab is reset to its current total while
                                // its search is still running; a null reply marks the search as
                                // completed.
                                if (ws.Id > 0 && searchProp.Status != SearchProperties.SearchStatuses.Completed)
                                {
                                    SetSearchTabCaption(ws, ws.TotalItemsCount);
                                }
                            }
                            else
                            {
                                _controller.Notify(UGCommand.SetSearchControlState, SearchProperties.SearchStatuses.Completed);
                            }
                        }
                    }
                }

                // On the first tab the default AcceptButton is cleared, the collapsed tree panel
                // is shown again and the list is marked to clear its filter.
                if (MainTabControl.SelectedIndex == 0)
                {
                    AcceptButton = null;
                    //update main toggle state if it is in "hide" state
                    workspaceMain.TreeSplitter.Panel2Collapsed = false;
                    workspaceMain.ListControl.NeedClearFilter = true;
                }

                // The splitter panel is resized on every tab change, including when the selected
                // tab holds no workspace.
                ResizeMainSplitterPanel2();

            }
            catch (Exception ex)
            {
                Log(LogType.Error, "MainTab_SelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds full element path. Returns empty string, if node info is missing
        /// </summary>
        public string FindFullElementPath(ObjId objId)
        {
            // The path is built by prepending, so each ancestor goes in front of the part already
            // collected.
            string outerName = "";

            // The walk starts at the item's parent in the main workspace tree, never in a search
            // tab. If no parent is found, the result is an empty string.
            UGTreeNode outerParent = workspaceMain.TreeControl.GetItemParentNodeById(objId);
            while (outerParent != null)
            {
                var nodeInfo = outerParent.NodeInfo;
                if (nodeInfo != null)
                {
                    // The root ends the walk and its own name is left out. An item inside folder B
                    // in folder A under the root gives \A\B.
                    if (outerParent == workspaceMain.TreeControl.GetRootItem())
                    {
                        break;
                    }
                    outerName = @"\" + nodeInfo.Name + outerName;
                    outerParent = workspaceMain.TreeControl.GetParentItem(outerParent);
                }
                else
                {
                    // Any ancestor without NodeInfo discards the part already built and returns an
                    // empty string.
                    return "";
                }
            }
            return outerName;
        }

        #endregion

        #region TabPages IContainer members
        public void ChangePreviewTab(int index)
        {
            // An index outside the preview tab range is ignored without an error.
            if (index >= 0 && index < workspaceMain.PreviewTab.GetTabControl().TabPages.Count)
            {
                workspaceMain.PreviewTab.GetTabControl().SelectedIndex = index;
            }
        }

        public void ChangeTab(int index)
        {
            //preview tab in splitpanels is active
            if (ActiveControl == splitMessages && workspaceMain.PreviewSplitter.ActiveControl == workspaceMain.PreviewTab)
            {
                ChangePreviewTab(index);
                return;
            }

            if (index >= 0 && index < MainTabControl.TabPages.Count)
            {
                MainTabControl.SelectedIndex = index;
            }
        }

        public TabPage GetTabPageByIndex(int index)
        {
            // Index 0 always returns the browse page field, without checking the tab collection.
            if (index == 0)
            {
                return tabPageBrowse;
            }
            else
            {
                // An index at or beyond the number of tabs gives null.
                return MainTabControl.TabPages.Count > index ? MainTabControl.TabPages[index] : null;
            }
        }

        public TabPage GetTabPageBySearchId(int searchID)
        {
            // Tabs are scanned in order, and the first tab holding a workspace with the given Id
            // is returned; null means no tab matched.
            IEnumerator ienum = MainTabControl.TabPages.GetEnumerator();
            while (ienum.MoveNext())
            {
                TabPage tp = (TabPage)ienum.Current;
                IEnumerator ienum2 = tp.Controls.GetEnumerator();
                while (ienum2.MoveNext())
                {
                    Control c = (Control)ienum2.Current;
                    if (c is UGWorkspace && ((UGWorkspace)c).Id == searchID)
                    {
                        return tp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets control owned of active page. See ControlOwned for details of logic
        /// </summary>
        private ControlOwned GetActivePageControlOwned()
        {
            ControlOwned ret = ControlOwned.Unknown;
            try
            {
                // The scan runs in a delegate so that it can be invoked on the UI thread when the
                // caller is on another thread.
                MethodInvoker mi = delegate
                {
                    //enum controls in tab
                    foreach (object c in MainTabControl.SelectedTab.Controls)
                    {
                        LordaRio.UI.UserControls.UGWorkspace ws = c as LordaRio.UI.UserControls.UGWorkspace;
                        if (ws != null)
                        {
                            // The first workspace on the selected tab decides the result; a tab
                            // without one keeps Unknown, which is logged below.
                            ret = ws.ControlOwned;
                            break;
                        }
                    }
                };

                if (InvokeRequired)
                {
                    Invoke(mi);
                }
                else
                {
                    mi();
                }

                if (ret == ControlOwned.Unknown)
                {
                    Log(LogType.Error, "GetActivePageControlOwned unknown: " + MainTabControl.SelectedIndex + " " + MainTabControl.SelectedTab.Name);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetActivePageControlOwned Error: " + ex.Message + " " + ex.StackTrace);
            }

            return ret;
        }

        private LordaRio.UI.UserControls.UGWorkspace GetActivePageWorkspace()
        {
            // The main workspace is the default, so a tab without a workspace, or an exception,
            // still returns workspaceMain.
            LordaRio.UI.UserControls.UGWorkspace ws = workspaceMain; //safety for not found
            try
            {
                MethodInvoker mi = delegate
                {
                    //enum controls in tab
                    foreach (object c in MainTabControl.SelectedTab.Controls)
                    {
                        var l = c as LordaRio.UI.UserControls.UGWorkspace;
                        if (l != null)
                        {
                            ws = l;
                            break;
                        }
                    }
                };

                // The delegate writes into the local ws, which is read after InvokeIfRequired
                // returns.
                InvokeIfRequired(mi);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetActivePageWorkspace Error: " + ex.Message + " " + ex.StackTrace);
            }

            return ws;
        }

        private TabPage GetTabPageByControlOwned(int index)
        {
            TabPage tb = null;
            try
            {
                MethodInvoker mi = delegate
                {
                    IEnumerator ienum = MainTabControl.TabPages.GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        TabPage tp = (TabPage)ienum.Current;
                        foreach (object c in tp.Controls)
                        {
                            // The enum value is compared as an int with the index. There is no
                            // break, so if several tabs match, the last one wins; with no match
                            // the result is null.
                            if (c is LordaRio.UI.UserControls.UGWorkspace && (int)((LordaRio.UI.UserControls.UGWorkspace)c).ControlOwned == index)
                            {
                                tb = tp;
                            }
                        }
                    }
                };

                InvokeIfRequired(mi);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetActivePageWorkspace Error: " + ex.Message + " " + ex.StackTrace);
            }

            return tb;
        }

        private TabPage GetTabPageByFindQuery(FindQuery query)
        {
            TabPage tb = null;
            try
            {
                MethodInvoker mi = delegate
                {
                    foreach (TabPage tp in MainTabControl.TabPages)
                    {
                        // Tabs with a null Tag are skipped. A Tag of any other type throws here,
                        // and the catch logs it and returns null.
                        FindQuery q = (FindQuery)tp.Tag;
                        // Matching uses FindQuery.Equals, and the last matching tab wins.
                        if (null != q && q.Equals(query))
                        {
                            tb = tp;
                        }
                    }
                };
                InvokeIfRequired(mi);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetTabPageByFindQuery Error: " + ex.Message + " " + ex.StackTrace);
            }
            return tb;
        }

        private UGTreeNode GetActivePageRootNode()
        {
            UGTreeNode treeNode = null;
            try
            {
                MethodInvoker mi = delegate
                {
                    foreach (object c in MainTabControl.SelectedTab.Controls)
                    {
                        LordaRio.UI.UserControls.UGWorkspace ws = c as LordaRio.UI.UserControls.UGWorkspace;
                        if (ws != null)
                        {
                            // The first node of the first workspace's tree is taken as the root. A
                            // tab without a workspace leaves it null, which is logged.
                            treeNode = (UGTreeNode)ws.TreeControl.NodeTree.Nodes[0];
                            break;
                        }
                    }
                };

                InvokeIfRequired(mi);

                if (treeNode == null)
                {
                    Log(LogType.Error, "GetActivePageRootNode null: " + MainTabControl.SelectedIndex + " " + MainTabControl.SelectedTab.Name);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GetActivePageRootNode Error: " + ex.Message + " " + ex.StackTrace);
            }

            return treeNode;
        }

        #endregion
    }
}
