/*
 * Connects the main form's File menu, the global hot keys and the form-closing path to the
 * controller and the service button panel. OnHotKey turns each registered hot key id into a tab
 * switch, a page-navigation call, a preview action or a call on serviceButtons1, and the File menu
 * click handlers call the same serviceButtons1 methods. serviceButtons1 reports its state changes
 * through serviceButtons1_ControlVisibilityChanged, which shows, hides, enables or disables the
 * matching menu items and, for cancel items, tracks which operation owns the Cancel command in
 * _currentCancelOperation, with UGMenuItems.OpenFile meaning no operation. InitializeMenuItems
 * sets the starting menu availability from product and environment flags, and
 * InitializeMenuStrings fills in localized texts and shortcut keys. Closing goes through
 * MainFrame_FormClosing, which may cancel the close when the controller refuses it and may start
 * the application again afterwards.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.Sockets;

using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.UserControls;
using LordaRio.UI.Common;
using UiCommon.src;
using ControllerState = LordaRio.ServiceClasses.State;

namespace LordaRio.UI
{
	#region MainFrame

    public partial class DbMainForm : System.Windows.Forms.Form, IContainer, IMessageFilter, IAutoUpdateMainForm
	{
        /// <summary>
        /// Handles one registered hot key: wParam is the id it was registered with, compared
        /// against UGMenuItems values cast to int. Ids with no case do nothing. Any exception
        /// thrown by the chosen action is caught and logged with the id, so a failing action never
        /// leaves this handler.
        /// </summary>
        private void OnHotKey(int wParam)
        {
            // Logged before the try block, so every key press is recorded even when its action
            // fails.
            Log(LogType.FILE, "OnHotKey wParam=" + wParam);
            try
            {
                switch (wParam)
                {
                    case (int)UGMenuItems.PelnerixOpenFile:
                        serviceButtons1.OpenFile();
                        break;
                    case (int)UGMenuItems.PelnerixCancelCurrentOperation:
                        CancelCurrentOperation();
                        break;
                    case (int)UGMenuItems.PelnerixSaveFile:
                        serviceButtons1.SaveFile();
                        break;
                    case (int)UGMenuItems.PelnerixBrowse:
                        // The Browse page can be missing from the tab control, in which case
                        // IndexOf returns -1 and the key is ignored. Otherwise the page is
                        // selected and its tree gets focus, so keyboard input goes straight to the
                        // tree.
                        if (MainTabControl.TabPages.IndexOf(tabPageBrowse) != -1)
                        {
                            MainTabControl.SelectedTab = tabPageBrowse;
                            workspaceMain.TreeControl.Focus();
                        }
                        break;
                    case (int)UGMenuItems.PelnerixPreviewReloadFilter:
                        // Each preview key passes its own id to ActivateTabPreview, and the
                        // current preview control decides which of its tabs that id selects.
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewReloadFilter);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewActivityClearFilter:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewActivityClearFilter);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewAttachments:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewAttachments);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewCategories:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewCategories);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewDetals:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewDetals);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewHtml:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewHtml);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewRecipients:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewRecipients);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewPlainText:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewPlainText);
                        break;
                    case (int)UGMenuItems.PelnerixPreviewHeaders:
                        ActivateTabPreview((int)UGMenuItems.PelnerixPreviewHeaders);
                        break;
                    case (int)UGMenuItems.PelnerixCloseForm:
                        CloseForm();
                        break;
                    case (int)UGMenuItems.PelnerixGoFirst:
                        // The page-navigation keys act on the workspace of the active page, not
                        // always on workspaceMain. An exception from these calls is caught and
                        // logged by the handler's catch.
                        UGWorkspace firstWorkspace = GetActivePageWorkspace();
                        firstWorkspace.PageNavigationControl.GoFirst();
                        break;
                    case (int)UGMenuItems.PelnerixGoPrev:
                        UGWorkspace prevWorkspace = GetActivePageWorkspace();
                        prevWorkspace.PageNavigationControl.GoPrev();
                        break;
                    case (int)UGMenuItems.PelnerixGoNext:
                        UGWorkspace nextWorkspace = GetActivePageWorkspace();
                        nextWorkspace.PageNavigationControl.GoNext();
                        break;
                    case (int)UGMenuItems.PelnerixGoLast:
                        UGWorkspace lastWorkspace = GetActivePageWorkspace();
                        lastWorkspace.PageNavigationControl.GoLast();
                        break;
                    case (int)UGMenuItems.PelnerixRefreshList:
                        UGWorkspace refreshWorkspace = GetActivePageWorkspace();
                        refreshWorkspace.PageNavigationControl.RefreshList();
                        break;
                    case (int)UGMenuItems.PelnerixItemsOnPageFocus:
                        UGWorkspace itemsOnPageFocusWorkspace = GetActivePageWorkspace();
                        itemsOnPageFocusWorkspace.PageNavigationControl.SetItemsOnPageFocus();
                        break;
                    case (int)UGMenuItems.PelnerixReload:
                        // When the product can't reload files, the key isn't acted on. Instead it
                        // is unregistered for this window handle through UGHotKeys.
                        if (ProductManager.CanReloadFile)
                        {
                            ReloadCurrentFile();
                        }
                        else
                        {
                            UGHotKeys.UnRegisterKey(this.Handle, (int)UGMenuItems.PelnerixReload);
                        }
                        break;
                    case (int)UGMenuItems.PelnerixTakeAScreenshot:
                        ActivateTabPreview((int)UGMenuItems.PelnerixTakeAScreenshot);
                        break;
                    case (int)UGMenuItems.PelnerixLastTab:
                        // Uses the last index, for example 4 when there are five tabs. The
                        // numbered tab keys below pass fixed indexes 0 to 8 whatever the tab count
                        // is, so ChangeTab has to deal with indexes past the end.
                        ChangeTab(MainTabControl.TabCount - 1);
                        break;
                    case (int)UGMenuItems.PelnerixFirstTab:
                        ChangeTab(0);
                        break;
                    case (int)UGMenuItems.PelnerixOneTab:
                        ChangeTab(1);
                        break;
                    case (int)UGMenuItems.PelnerixTwoTab:
                        ChangeTab(2);
                        break;
                    case (int)UGMenuItems.PelnerixThreeTab:
                        ChangeTab(3);
                        break;
                    case (int)UGMenuItems.PelnerixFourTab:
                        ChangeTab(4);
                        break;
                    case (int)UGMenuItems.PelnerixFiveTab:
                        ChangeTab(5);
                        break;
                    case (int)UGMenuItems.PelnerixSixTab:
                        ChangeTab(6);
                        break;
                    case (int)UGMenuItems.PelnerixSevenTab:
                        ChangeTab(7);
                        break;
                    case (int)UGMenuItems.PelnerixEightTab:
                        ChangeTab(8);
                        break;
                    case (int)UGMenuItems.PelnerixNextTab:
                        // Checked in this order: an open search control takes the key first, then
                        // the preview tab when it holds focus inside the message splitter, then
                        // the main tab control. Request returns object, so a non-bool answer would
                        // throw here and be logged by the catch.
                        bool isSearchToolControlShown = (bool)_controller.Request(UGCommand.IsSearchControlShow, null);
                        if (isSearchToolControlShown)
                        {
                            _controller.Notify(UGCommand.SelectNextTabInSearchControl, null);
                        }
                        else if (ActiveControl == splitMessages && workspaceMain.PreviewSplitter.ActiveControl == workspaceMain.PreviewTab)
                        {
                            // Moves one preview tab forward, for example from index 2 to 3. The
                            // upper bound is left to ChangePreviewTab.
                            ChangePreviewTab(workspaceMain.PreviewTab.GetTabControl().SelectedIndex + 1);
                        }
                        else
                        {
                            // With the last main tab selected this passes an index one past the
                            // end. ChangeTab receives it unchanged.
                            ChangeTab(MainTabControl.SelectedIndex + 1);
                        }
                        break;
                    case (int)UGMenuItems.PelnerixOpenEs:
                        serviceButtons1.OpenEs();
                        break;
                    case (int)UGMenuItems.PelnerixSaveToEs:
                        serviceButtons1.SaveToEs();
                        break;
                    case (int)UGMenuItems.PelnerixStandardSaveToEs:
                        serviceButtons1.StandardSaveToEs();
                        break;
                    case (int)UGMenuItems.PelnerixCbRestoreOnlyNewOperations:
                        // The checkbox is toggled only when it is both visible and enabled, so the
                        // key never changes a state the user can't see or edit.
                        if (cbShowConnectionItemList.Visible && cbShowConnectionItemList.Enabled)
                        {
                            cbShowConnectionItemList.Checked = !cbShowConnectionItemList.Checked;
                        }
                        break;
                    case (int)UGMenuItems.PelnerixPrevTab:
                        // Mirrors the next-tab logic but has no search-control branch. From index
                        // 0 it passes -1 to the target method.
                        if (ActiveControl == splitMessages && workspaceMain.PreviewSplitter.ActiveControl == workspaceMain.PreviewTab)
                        {
                            ChangePreviewTab(workspaceMain.PreviewTab.GetTabControl().SelectedIndex - 1);
                        }
                        else
                        {
                            ChangeTab(MainTabControl.SelectedIndex - 1);
                        }
                        break;
                    case (int)UGMenuItems.PelnerixFilteringActivityLogPanel:
                        ShowFilterPanel();
                        break;
                    case (int)UGMenuItems.PelnerixRenameFolder:
                        // Always acts on the destination workspace's tree, whichever tab is
                        // active.
                        workspaceDestination.TreeControl.RenameOrRemoveFolder(true);
                        break;
                    case (int)UGMenuItems.PelnerixSaveAllAttachments:
                        // Both attachment keys go to whatever preview control
                        // GetCurrentPreviewControl returns.
                        GetCurrentPreviewControl().SaveAllAttachments();
                        break;
                    case (int)UGMenuItems.PelnerixSaveSelectedAttachments:
                        GetCurrentPreviewControl().SaveSelectedAttachments();
                        break;
                    case (int)UGMenuItems.PelnerixSwitchSearchModeState:
                        serviceButtons1.cbSearch.SwitchSearchMod();
                        break;
                    case (int)UGMenuItems.PelnerixOpenSqlServer:
                        serviceButtons1.OpenSqlServer();
                        break;
                    case (int)UGMenuItems.PelnerixAdvancedSearchOptions:
                        // Does nothing while the search box is disabled. The search field gets
                        // focus before the advanced options are shown.
                        if (serviceButtons1.cbSearch.Enabled)
                        {
                            serviceButtons1.cbSearch.SearchFieldFocus();
                            serviceButtons1.cbSearch.ShowAdvancedSearch();
                        }
                        break;
                    case (int)UGMenuItems.PelnerixEmailFilter:
                        UGPreviewTab previewTab = GetCurrentPreviewControl();
                        // Unlike the other preview cases, this one checks both the preview control
                        // and its current item for null before calling into them.
                        if (previewTab != null && previewTab.CurrentItemPreview != null)
                        {
                            previewTab.CurrentItemPreview.ShowFilterPanel();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log(LogType.ERROR, "OnHotKey Error: " + wParam + " " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Forwards a hot key id to the current preview control, which maps it to one of its own
        /// tabs.
        /// </summary>
        private void ActivateTabPreview(int key)
        {
            GetCurrentPreviewControl().ActivateTab(key);
        }

        /// <summary>
        /// Depth-first search for the focused control. A control that has focus itself is returned
        /// at once. A control that only contains focus has its children searched and that result is
        /// returned without looking at its siblings. Example: panel containing a focused text box
        /// gives panel.ContainsFocus, then a recursion into the panel, then the text box. Returns
        /// null when no control in the collection holds or contains focus.
        /// </summary>
        private Control GetFocused(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Focused)
                    return control;
                if (control.ContainsFocus)
                    return GetFocused(control.Controls);
            }
            return null;
        }

        /// <summary>
        /// Closing sequence: mark the application as closing, hide the window if the controller is
        /// already closed, then let the controller accept or refuse the close, write termination
        /// info, and only on a real close release the close mutex and possibly launch a new
        /// process. Errors are logged and never rethrown.
        /// </summary>
        private void MainFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Log(LogType.FILE, "FormClosing");

                // Set before the controller's Close call below, so that call already sees the
                // application as closing.
                _controller.IsApplicationClosing = true;
                // Hides the window and any visible progress dialog only when the controller
                // reports the Closed state while the form is still shown.
                if (_controller.CurrentState == ControllerState.Closed && Visible)
                {
                    Hide();
                    if (_progressDialog.Visible)
                    {
                        _progressDialog.Hide();
                    }
                }

                if (_controller != null)
                {
                    // With an open connection the controller's Close result decides the outcome:
                    // false sets e.Cancel and the form stays open. Settings are saved here only on
                    // the not-connected paths.
                    if (_controller.Client.IsConnected)
                    {
                        bool closed = _controller.Close();
                        e.Cancel = !closed;
                    }
                    else
                    {
                        SaveAndFlushSettings();
                    }
                }
                else
                {
                    SaveAndFlushSettings();
                }

                // Runs whether or not the close was cancelled above.
                ProductManager.WriteTerminationInfo(true);

                if (!e.Cancel)
                {
                   // The close mutex is released before any new process is started below.
                   CommonUtils.ReleaseCloseMutex();

                   // The admin flag takes priority over the restart flag when both are set. The
                   // "runas" verb makes Windows start the new process elevated, which shows the
                   // UAC prompt.
                   if (_openAdminRoleAfterClose)
                   {
                       var info = new ProcessStartInfo
                       {
                           Verb = "runas",
                           FileName = Application.ExecutablePath,
                           Arguments = "/showsearchedb"
                       };
                       Process.Start(info);
                   }
                   else if (_restartApplicationAfterClose)
                   {
                       // Restarts the same executable without elevation, passing only the restart
                       // switch.
                       var info = new ProcessStartInfo
                       {
                           FileName = Application.ExecutablePath,
                           Arguments = "/restartapp"
                       };
                       Process.Start(info);
                   }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "FormClosing Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Can be called from any thread. Close is marshalled to the UI thread with Invoke, which
        /// blocks the caller until Close, and with it FormClosing, has finished.
        /// </summary>
        public void CloseForm()
        {
            try
            {
                Log(LogType.FILE, "CloseForm");
                MethodInvoker method = Close;
                if (InvokeRequired)
                    Invoke(method);
                else
                    method();
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "CloseForm Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Order matters: the controller saves its settings first, then the form saves its own, and
        /// the logger is flushed last so that log entries written while saving are included.
        /// </summary>
        public void SaveAndFlushSettings()
        {
            _controller.Notify(UGCommand.SaveSettings, null);
            SaveSettings();
            Logger.FlushXml();
        }

        /// <summary>
        /// Forces the controller closed without the normal Close check, writes termination info,
        /// then closes the form. Close still raises FormClosing, which writes termination info
        /// again.
        /// </summary>
        public void DeactivateCloseForm()
        {
            if (_controller != null)
            {
                _controller.ForseClose();
            }
            ProductManager.WriteTerminationInfo(true);
            Close();
        }

        /// <summary>
        /// _currentCancelOperation records the single operation that owns the Cancel command, and
        /// UGMenuItems.OpenFile stands for none. Enable makes the item the owner and replaces any
        /// earlier owner. Disable clears the owner only if it is that same item, so a late Disable
        /// from an older operation can't turn off Cancel for a newer one. Example: after
        /// Enable(CancelSaveFile), a Disable(CancelOpenFile) leaves CancelSaveFile as owner and
        /// Cancel stays enabled. Other actions leave the owner as it is, but the enabled state is
        /// applied again.
        /// </summary>
        private void SetCancelMenuState(UGMenuItems item, UGMenuItemsActions action)
        {
            if (action == UGMenuItemsActions.Enable)
            {
                _currentCancelOperation = item;
            }
            else if (action == UGMenuItemsActions.Disable)
            {
                if (_currentCancelOperation == item)
                {                    
                    _currentCancelOperation = UGMenuItems.OpenFile;
                }
            }

            SetCancelEnableState(!(_currentCancelOperation == UGMenuItems.OpenFile));
        }

        /// <summary>
        /// Keeps the Cancel menu item and the progress dialog's cancel control in the same state.
        /// </summary>
        private void SetCancelEnableState(bool state)
        {
            mCancelOperation.Enabled = state;
            _progressDialog.SetCancelEnableState(state);
        }

        /// <summary>
        /// Applies serviceButtons1's visibility changes to the menu. Each pair is a menu id and an
        /// action. Plain items go through SetMenuItemVisibility, and Cancel items go through the
        /// cancel-ownership logic. Ids without a case are ignored. Nothing is done once the form is
        /// disposed, because the menu items could no longer be updated.
        /// </summary>
        private void serviceButtons1_ControlVisibilityChanged(UGVisibilityEventArgs e)
        {
            if (IsDisposed)
                return;

            try
            {
                foreach (var kv in e.ItemsActions)
                {
                    switch (kv.Key)
                    {
                        case UGMenuItems.OpenFile:
                            // While file opening is disabled for the program, Open File and Recent
                            // keep the state InitializeMenuItems gave them. Otherwise the
                            // search-files form, if one exists, gets its Open button state copied
                            // from the service button.
                            if (!Program.IsFileOpenDisabled)
                            {
                                SetMenuItemVisibility(mOpenFile, kv.Value);
                                SetMenuItemVisibility(menuRecent, kv.Value);

                                if (_frmSearchFiles != null)
                                {
                                    _frmSearchFiles.SetOpenButtonState(serviceButtons1.GetBtOpenFileState());
                                }
                            }
                            break;
                        case UGMenuItems.CancelOpenFile:
                            SetCancelMenuState(UGMenuItems.CancelOpenFile, kv.Value);
                            break;
                        case UGMenuItems.SaveFile:
                            SetMenuItemVisibility(mSaveFile, kv.Value);
                            break;
                        case UGMenuItems.CancelSaveFile:
                            SetCancelMenuState(UGMenuItems.CancelSaveFile, kv.Value);
                            break;
                        case UGMenuItems.OpenEs:
                            SetMenuItemVisibility(mNewConnection, kv.Value);                            
                            break;
                        case UGMenuItems.SaveToEs:
                            SetMenuItemVisibility(saveToES, kv.Value);
                            break;
                        case UGMenuItems.CancelSaveToEs:
                            SetCancelMenuState(UGMenuItems.CancelSaveToEs, kv.Value);
                            break;
                        case UGMenuItems.StandardSaveToEs:
                            SetMenuItemVisibility(standardSaveToES, kv.Value);
                            break;
                        case UGMenuItems.CancelStandardSaveToEs:
                            SetCancelMenuState(UGMenuItems.CancelStandardSaveToEs, kv.Value);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "serviceButtons1_ControlVisibilityChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Show and Hide switch Available, which takes the item out of the menu layout, while
        /// Enable and Disable only grey it out. Any other action leaves the item as it is. The
        /// change runs through InvokeIfRequired, so it is safe for callers on other threads.
        /// </summary>
        private void SetMenuItemVisibility(ToolStripMenuItem item, UGMenuItemsActions action)
        {
            MethodInvoker method = () =>
            {
                switch (action)
                {
                    case UGMenuItemsActions.Show:
                        item.Available = true;
                        break;
                    case UGMenuItemsActions.Hide:
                        item.Available = false;
                        break;
                    case UGMenuItemsActions.Enable:
                        item.Enabled = true;
                        break;
                    case UGMenuItemsActions.Disable:
                        item.Enabled = false;
                        break;
                }
            };
            InvokeIfRequired(method);
        }

        /// <summary>
        /// Fills in menu and tab texts from two sources, the typed Resources.MenuStrings class and
        /// resource paths read through ProductManager, and assigns the fixed shortcut keys. It ends
        /// by setting the reopen-logs menu state.
        /// </summary>
        private void InitializeMenuStrings()
        {
            mOpenFile.Text = _openFileText;
            SetSaveFileText();
            mOpenLogFolder.Text = _openLogFolderText;
            mReloadFile.Text = Resources.MenuStrings.ReloadFile;
            // The shortcuts set in this method are Alt+R, Ctrl+T, Ctrl+Q, Ctrl+E, Ctrl+G and
            // Ctrl+N.
            mReloadFile.ShortcutKeys = Keys.R | Keys.Alt;
            mExit.Text = _exitText;
            mSearchByAttachments.Text = Resources.MenuStrings.SearchByAttachments;
            mExtendedSearch.Text = Resources.MenuStrings.ExtendedSearch;
            mShowProgressDialog.Text = Resources.MenuStrings.ShowProgressDialog;
            mShowNotificationPanel.Text = Resources.MenuStrings.ShowNotificationPanel;
            mShowDeletedItems.Text = Resources.MenuStrings.ShowDeletedItems;
            mShowOnlyNonDeleted.Text = Resources.MenuStrings.ShowNonDeletedOnly;
            mShowOnlyDeleted.Text = Resources.MenuStrings.ShowDeletedOnly;
            mShowBoth.Text = Resources.MenuStrings.ShowBoth;
            mTime.Text = Resources.MenuStrings.Time;
            mTimeLocal.Text = Resources.MenuStrings.TimeLocal;
            mTimeGmt.Text = Resources.MenuStrings.TimeGmt;
            mIncompleteMessages.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessages");
            mIncompleteMessagesShow.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessagesShow");
            mIncompleteMessagesHide.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessagesHide");
            mOptions.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/Options");
            mHelpAbout.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/About");
            mHelpContents.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/Contents");
            mHelpLM.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/LicenseManager");
            mHelpOrder.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/Order");
            mHelpSupport.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/Support");
            ORProduct product = new ORProduct(ProductManager.InternalProductHandle);
            // The Website text comes from a format resource with the product name as its {0}
            // argument.
            mHelpWebsite.Text = string.Format(ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/Website"), product.Name);
            PSTEncoding.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/PSTEncoding");
            PSTAnsi.Text = Resources.MenuStrings.PstEncodingAnsiText;
            PSTUnicode.Text = Resources.MenuStrings.PstEncodingUnicodeText;
            Language.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/Language");
            mFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/File");
            mHelp.Text = ProductManager.ReadResource("App/Strings/MenuStrings/HelpMenu/Help");
            tabPageBrowse.Text = ProductManager.ReadResource("App/Strings/TabPagesNames/Browse");
            
            mNewConnection.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/NewEsConnection");
            mAttachToEs.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/AttachToES");
            mAttachToEs.ShortcutKeys = Keys.T | Keys.Control;
            mCreateMailbox.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CreateMailbox");
            mAttachToO365.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/AttachToO365");
            mAttachToSqlServer.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/AttachToSqlServer");
            mAttachToSqlServer.ShortcutKeys = Keys.Q | Keys.Control;
            saveToES.Text = Resources.MenuStrings.SaveToServerText;
            saveToES.ShortcutKeys = Keys.E | Keys.Control;
            tabPageDestination.Text = ProductManager.ReadResource("App/Strings/ESStrings/DestinationTab");
            workspaceDestination.InfoLable.Text = ProductManager.ReadResource("App/Strings/ESStrings/InfoPanel");
            mShowMailboxMismatchWarning.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/ShowMailboxMismatchWarning");
            mAllowConnections.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/AllowConnectionsToLiveServers");
            standardSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/StandardExport");
            standardSaveToES.ShortcutKeys = Keys.G | Keys.Control;
            mCancelOperation.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelCurrentOperation");
            mCancelOperation.ShortcutKeys = Keys.N | Keys.Control;
            mShowRemoveFolderWarning.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/ShowRemoveFolder");
            string prefixMenu = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixMenu");
            // Formats only when the text has a {0} placeholder, putting the restore prefix there
            // in single quotes. For example "Add {0}" with prefix X becomes "Add 'X'". Text
            // without a placeholder is used as it is.
            mRestorePrefix.Text = prefixMenu.Contains("{0}") ? string.Format(prefixMenu, "'" + Resources.RestorePrefixOptions.RestorePrefix + "'") : prefixMenu;
            mRestorePrefixNo.Text = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixNo");
            mRestorePrefixInjection.Text = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixInjection");
            mRestorePrefixPst.Text = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixPst");
            mRestorePrefixBoth.Text = ProductManager.ReadResource("App/Strings/RestorePrefixOptions/RestorePrefixBoth");
            DisconnectAll.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/DisconnectAll");
            mCloseFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CloseFile");
            // Both Recent menus share one text.
            mRecentConnections.Text = menuRecent.Text = Resources.MenuStrings.Recent;
            mRecentConnectionsClear.Text = Resources.UGSearchControl.ClearAll;
            menuRecentEmpty.Text = Resources.MenuStrings.MenuRecentEmptyText;
            mShowFilterPanel.Text = Resources.MenuStrings.ShowFilteringPanel;
            mSearchEDBs.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SearchForEdbs");
            mUpdateOptions.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/UpdateOptions");
            mUpdateAutomatically.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/UpdateAutomatically");
            mCheckForUpdates.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/CheckForUpdates");
            mDisableAutoUpdates.Text = ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/CheckUpdatesOnStartup");
            mRemoveLogAndTempDatabase.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/RemoveLogAndTempDatabase");
            mRecentEs.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/ExchangeServer");
            mRecentSql.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SqlServer");
            mRecentEsClear.Text = Resources.UGSearchControl.ClearAll;
            // The Tag marks these entries as "clear all" items, so later code can find them by tag
            // and not by position or text.
            mRecentEsClear.Tag = ClearTagString;
            mRecentSqlClear.Text = Resources.UGSearchControl.ClearAll;
            mRecentSqlClear.Tag = ClearTagString;

            // Every dynamically created per-mailbox item in these lists gets the shared text for
            // its kind.
            foreach (ToolStripMenuItem item in _connectedMenuItems)
            {
                item.Text = Resources.MenuStrings.ConnectMailbox;
            }

            foreach (ToolStripMenuItem item in _removeMenuItems)
            {
                item.Text = Resources.MenuStrings.RemoveMailbox;
            }

            foreach (ToolStripMenuItem item in _selectMenuItems)
            {
                item.Text = Resources.MenuStrings.SelectMailbox;
            }

            foreach (ToolStripMenuItem item in _disconnectMenuItems)
            {
                item.Text = Resources.MenuStrings.DisconnectMailbox;
            }

            foreach (ToolStripMenuItem item in _refreshMenuItems)
            {
                item.Text = Resources.MenuStrings.RefreshMailbox;
            }

            // Only entries whose Tag is a string equal to ClearTagString are retitled. Every other
            // recent connection keeps its own text.
            foreach (ToolStripItem item in mRecentConnections.DropDownItems)
            {
                if (item.Tag is string && ClearTagString.Equals((string)item.Tag))
                {
                    item.Text = Resources.UGSearchControl.ClearAll;
                }
            }
            
            SetReopenDatabaseLogsMenuState();
        }

        /// <summary>
        /// The menu handlers call the same serviceButtons1 methods as the hot keys, so a menu
        /// click, a key press and a button all run one code path.
        /// </summary>
        private void mOpenFile_Click(object sender, EventArgs e)
        {
            serviceButtons1.OpenFile();
        }

        private void CancelOpenFile()
        {
            serviceButtons1.CancelOpenFile();
        }

        private void mSaveFile_Click(object sender, EventArgs e)
        {
            serviceButtons1.SaveFile();
        }

        private void CancelSaveFile()
        {
            serviceButtons1.CancelSaveFile();
        }

        private void mOpenLogFolder_Click(object sender, EventArgs e)
        {
            serviceButtons1.OpenLogFolder();
        }

        /// <summary>
        /// Builds the confirmation text, asks the user, then removes logs and the temporary
        /// database either at once or after the open database is closed. Exceptions are logged and
        /// never rethrown.
        /// </summary>
        private void mRemoveLogAndTempDatabase_Click(object sender, EventArgs e)
        {
            try
            {
                string msg = ProductManager.ReadResource("App/Strings/DialogForms/RemoveLogsAndTempDbBody");

                // The body resource may hold a {0} placeholder. With an open connection it is
                // replaced by a reload warning, otherwise it is removed.
                if (msg.Contains("{0}"))
                {
                    if (_controller.Client.IsConnected)
                    {
                        msg = string.Format(msg, ProductManager.ReadResource("App/Strings/DialogForms/RemoveLogsAndTempDbReloadFileWarning"));
                    }
                    else
                    {
                        // Removes the placeholder together with its newline so no empty line is
                        // left. For example "Remove?\n{0}\nContinue" becomes "Remove?\nContinue".
                        if (msg.Contains("{0}\n"))
                        {
                            msg = msg.Replace("{0}\n", "");
                        }
                        else
                        {
                            msg = msg.Replace("{0}", "");
                        }
                    }
                }

                var dialogResult = _controller.ShowYesNoDialog(msg, ProductManager.ReadResource("App/Strings/DialogForms/RemoveLogsAndTempDbCaption"), Icon, SystemIcons.Question, this);
                // Only DialogResult.No aborts. Every other result goes ahead.
                if (dialogResult == DialogResult.No)
                {
                    return;
                }

                if (_controller.Client.IsConnected)
                {
                    // The removal mode is set before CloseFile(false) runs, so it is already in
                    // place when the file is closed. The removal itself is not called directly
                    // here.
                    _controller.RemoveLogsAndTempDatabaseMode = UGController.RemoveLogsAndTempDatabaseOptions.RemoveLogsAndTempDatabaseAfterCloseDB;
                    _controller.CloseFile(false);
                }
                else
                {
                    // With no open connection nothing is in use, so the removal runs immediately.
                    ProductManager.RemoveLogAndTempDatabase();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "mRemoveLogAndTempDatabaseFolders_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void mExit_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        /// <summary>
        /// Clicks are wired first, then the defaults are set, then product- and
        /// environment-specific overrides are applied, with later assignments winning. For example
        /// mSearchByAttachments is first made available and later replaced by
        /// ProductManager.ShowSearchByAttachmentsMenu. SetMenuItemsByProduct runs last, after every
        /// setting in this method.
        /// </summary>
        private void InitializeMenuItems()
        {
            InitializeMenuClicks();

            // Close and Reload start disabled. Reload is hidden completely when the product can't
            // reload files.
            mCloseFile.Enabled = false;
            mReloadFile.Available = ProductManager.CanReloadFile;
            mReloadFile.Enabled = false;

            PSTEncoding.Available = true;
            mSeparator3.Available = true;
            mNewConnection.Available = true;
            saveToES.Available = true;
            mShowMailboxMismatchWarning.Available = true;
            mShowRemoveFolderWarning.Available = true;
            mSearchByAttachments.Available = true;
            mExtendedSearch.Available = true;

            mRestorePrefix.Available = _controller.ShowRestorePrefixMenuItem; 
          
            mShowFilterPanel.Available = _controller.ShowFilteringPanelMenuItem;
            mHelpLM.Available = true;
            menuItem29.Available = false;

            // Custom license mode and demo mode both hide menuItem27 and the license manager item.
            // Custom mode also hides Order.
            if (ProductManager.UseCustomLicenseMode)
            {
                menuItem27.Available = false;
                mHelpLM.Available = false;
                mHelpOrder.Available = false;
            }
           
            if (ProductManager.IsDemo)
            {
                menuItem27.Available = false;
                mHelpLM.Available = false;
            }

            // An empty company name resource hides menuItem27, Support and Website.
            if (string.IsNullOrEmpty(ProductManager.ReadResource("App/CompanyNameStr")))
            {
                menuItem27.Available = false;
                mHelpSupport.Available = false;
                mHelpWebsite.Available = false;
            }

            // Checked and Available are set together, so the progress item is either checked and
            // shown or unchecked and hidden.
            if (!(CanShowProgress(ProductManager.InternalProductHandle)))
            {
                mShowProgressDialog.Checked = false;
                mShowProgressDialog.Available = false;
            }
            else
            {
                mShowProgressDialog.Checked = true;
                mShowProgressDialog.Available = true;
            }

            // Whether Options is shown is decided by IsMenuItemVisible.
            mOptions.Available = IsMenuItemVisible(mOptions);

            // Language Menu Items
            if (ProductManager.Languages.Count > 1)
            {
                // One item per language when there is more than one. Its Name is the language
                // abbreviation, it is checked when it matches XmlManager.CurrentLanguage, and
                // clicks go to LanguageMenuClick. With a single language the Language menu is
                // hidden.
                foreach (ProductManager.Language lg in ProductManager.Languages)
                {
                    var item = new ToolStripMenuItem(lg.Name);
                    item.Click += LanguageMenuClick;
                    item.Name = lg.Abbreviation;
                    
                    if (XmlManager.CurrentLanguage == lg.Abbreviation)
                    {
                        item.Checked = true;
                    }
                    Language.DropDownItems.Add(item);
                }

                Language.Available = true;
            }
            else
            {
                Language.Available = false;
            }

            // When file opening is disabled, Recent and the database search are disabled too, not
            // hidden.
            if (Program.IsFileOpenDisabled)
            {
                menuRecent.Enabled = false;
                mSearchEDBs.Enabled = false;
            }
            // These items stay visible but disabled when CommonUtils.CheckServerCoreOs returns
            // true.
            if (CommonUtils.CheckServerCoreOs())
            {
                mOpenLogFolder.Enabled = false;
                mHelpContents.Enabled = false;
                mHelpOrder.Enabled = false;
                mHelpSupport.Enabled = false;
                mHelpWebsite.Enabled = false;
            }

            // Recent connections and Disconnect All start hidden, and the separator helper hides
            // the matching separator as well.
            mRecentConnections.Available = false;
            SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, false);
            sepDisconnect.Available = false;
            DisconnectAll.Available = false;

            // Each connection item's availability follows the DLL flags on UGController. Create
            // Mailbox needs the product option and at least one of the two DLL flags.
            mAttachToSqlServer.Available = UGController.UseDrSqlDlls;
            SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, UGController.UseDrSqlDlls);

            mAttachToEs.Available = UGController.UsePelnerixDlls || UGController.UseOlrDlls;
           
            mCreateMailbox.Available = ProductManager.CreateNewMailboxEnabled && (UGController.UsePelnerixDlls || UGController.UseOlrDlls);

            mAttachToO365.Available = ProductManager.EnableO365Connection;
            SetNewConnectionMenuSeparatorsVisibility(sepAttachToO365, ProductManager.EnableO365Connection);

            mReopenDatabaseLogs.Available = false;

            mIncompleteMessages.Available = ProductManager.ShowIncompleteMessagesMenu;

            mSearchByAttachments.Available = ProductManager.ShowSearchByAttachmentsMenu;
            mExtendedSearch.Available = ProductManager.ShowExtendedSearchMenu;
           
            // Sets the Show/Hide pair for incomplete messages to the product default.
            SetIncompleteMessagesChecks(ProductManager.ShowIncompleteMessagesByDefalut);
           
            SetMenuItemsByProduct();
        }
        /// <summary>
        /// Looks back from the separator in the New Connection dropdown to the nearest available
        /// item. If the item directly above is an available separator, this one is hidden. If the
        /// nearest available item is anything else, isAvailable is used. If nothing above is
        /// available, or the separator isn't in the list and IndexOf gives -1, the separator is
        /// hidden. Examples: [A, sepX] with A shown gives sepX = isAvailable, and [sepY shown,
        /// sepX] hides sepX.
        /// </summary>
        private void SetNewConnectionMenuSeparatorsVisibility(ToolStripSeparator separator, bool isAvailable)
        {
            var separatorIndex = mNewConnection.DropDownItems.IndexOf(separator);
            for (int i = separatorIndex - 1; i >= 0; i--)
            {
                var item = mNewConnection.DropDownItems[i];
                // The separator test applies only at the position directly above. An available
                // separator further up is handled by the next branch like any other item.
                if (i == separatorIndex - 1 && item.Available && item is ToolStripSeparator)
                {
                    separator.Available = false;
                    return;
                }
                else if (item.Available)
                {
                    separator.Available = isAvailable;
                    return;
                }
            }
            separator.Available = false;
        }

        /// <summary>
        /// Keeps the Show and Hide items mutually exclusive, with exactly one checked.
        /// </summary>
        private void SetIncompleteMessagesChecks(bool showIncomplete)
        {
            if (showIncomplete)
            {
                mIncompleteMessagesShow.Checked = true;
                mIncompleteMessagesHide.Checked = false;
            }
            else
            {
                mIncompleteMessagesShow.Checked = false;
                mIncompleteMessagesHide.Checked = true;
            }
        }
	}

	#endregion
}
