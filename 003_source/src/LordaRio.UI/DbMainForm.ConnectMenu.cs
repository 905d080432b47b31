/*
 * Handles the main form's connection menus, option and settings items, export-mode layout, the
 * hand-dragged panel between the two database panes, startup update checks and saved connections.
 * Menu clicks mostly go to _controller as UGCommand notifications or to serviceButtons1, and each
 * connection item carries its ConnectInfo in Tag: FromFile marks a saved connection, otherwise a
 * live one. Saved connections are read and written through XmlManager under the user "Connections"
 * node. Handlers share layout state in _splitDbDistanceBeforeCollapse, _firstShowingConnections,
 * _splitDbMouseXPosition, _isSplitPanelMoving and _ctrlFocusBeforeSplitter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using Microsoft.API;
using Microsoft.Win32;
using UiCommon.src;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms.Design;
using System.Xml;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm
    {
        #region Connect Menu

        private void openES_DisconnectItemClicked(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem) sender;
            // Items with no Tag, or a Tag that is not a ConnectInfo, are ignored, so only
            // connection entries can trigger a disconnect.
            if (item.Tag == null) return;
            if (item.Tag is ConnectInfo)
            {
                var ci = (ConnectInfo) item.Tag;
                DisconnectConnection(ci);
            }
        }

        private void openES_RefreshItemClicked(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem) sender;

            // Asks the controller to refresh the mailbox rooted at the connection's main source
            // node, aimed at the destination workspace.
            _controller.Notify(UGCommand.RefreshMailbox, ((ConnectInfo) item.Tag).MainSourceNode,
                ControlOwned.Destination.ToString());
        }

        private void openConnection_ConnectItemClicked(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem) sender;
            // The saved connection's ConnectInfo from the item's Tag is passed as is; the
            // controller does the actual connecting.
            _controller.Notify(UGCommand.ConnectToSavedConnection, (ConnectInfo) item.Tag);
        }

        private void openConnection_RemoveItemClicked(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem) sender;
            // Removal is left to the controller, which receives the same ConnectInfo that the menu
            // item carries.
            _controller.Notify(UGCommand.RemoveSavedConnection, (ConnectInfo) item.Tag);
        }

        private void mAttachToEs_Click(object sender, EventArgs e)
        {
            serviceButtons1.OpenEs();
        }

        private void mCreateMailbox_Click(object sender, EventArgs e)
        {
            serviceButtons1.CreateMailbox();
        }

        private void mAttachToO365_Click(object sender, EventArgs e)
        {
            serviceButtons1.OpenO365();
        }

        #endregion

        #region Options menu

        private void cbShowConnectionItemList_CheckedChanged(object sender, EventArgs e)
        {
            OnShowConnectionItemListCheckedChanged();
        }

        private void OnShowConnectionItemListCheckedChanged()
        {
            try
            {
                // A hidden or disabled checkbox means the connection list is not offered in the
                // current mode, so its layout is left untouched.
                if (!cbShowConnectionItemList.Visible || !cbShowConnectionItemList.Enabled) return;
                
                // Captured before any splitter changes, because collapsing or expanding Panel2
                // would alter Panel1's width and the list would lose its size.
                var connectionListPanelWidth = workspaceDestination.TreeSplitter.Panel1.Width;
                if (cbShowConnectionItemList.Checked)
                {
                    workspaceDestination.TreeSplitter.Panel2Collapsed = false;

                        // Restores the divider position saved when the list was last hidden; with
                        // nothing saved yet (0), the divider goes to half the form width, e.g. 600
                        // for a 1200-pixel form.
                        if (_splitDbDistanceBeforeCollapse > 0)
                        {
                            splitDBs.SplitterDistance = _splitDbDistanceBeforeCollapse;
                        }
                        else
                        {
                            splitDBs.SplitterDistance = Size.Width/2;
                        }
                    // Puts the tree splitter back so the connection list keeps the width it had
                    // before the change.
                    workspaceDestination.TreeSplitter.SplitterDistance = connectionListPanelWidth;

                    // If the tree splitter ended up smaller than requested, e.g. because the
                    // destination pane was too narrow, the main divider moves left by the
                    // shortfall (asked 300, got 250, so 50 pixels), which widens the destination
                    // pane, and the tree splitter is set again.
                    if (connectionListPanelWidth - workspaceDestination.TreeSplitter.SplitterDistance > 0)
                    {
                        splitDBs.SplitterDistance -= connectionListPanelWidth -
                                                     workspaceDestination.TreeSplitter.SplitterDistance;
                        workspaceDestination.TreeSplitter.SplitterDistance = connectionListPanelWidth;
                    }

                    // The show-connections button follows the tree splitter's divider; it goes to
                    // 0 when the list is hidden.
                    ChangeShowConnectionButtonLocation(workspaceDestination.TreeSplitter.SplitterDistance);
                    workspaceDestination.SetPreviewSplitterSize();

                    // Only on the first showing is the destination preview splitter copied from
                    // the main workspace; later showings keep whatever the user set.
                    if (_firstShowingConnections)
                    {
                        workspaceDestination.PreviewSplitter.SplitterDistance =
                            workspaceMain.PreviewSplitter.SplitterDistance;
                        _firstShowingConnections = false;
                    }

                    // Reloads the selected node's data into the destination side, since the list
                    // was not kept up to date while collapsed.
                    _controller.Notify(UGCommand.ReloadCurrentNodeData, null, ControlOwned.Destination.ToString());
                }
                else
                {
                    // Saves the divider so the next expand can bring it back.
                    _splitDbDistanceBeforeCollapse = splitDBs.SplitterDistance;
                    // Leaves the destination pane exactly as wide as the connection list panel,
                    // e.g. 1200 wide minus 300 gives a divider at 900.
                    splitDBs.SplitterDistance = splitDBs.Size.Width - connectionListPanelWidth;
                    workspaceDestination.TreeSplitter.Panel2Collapsed = true;
                    ChangeShowConnectionButtonLocation(0);
                }
                // Both branches tell serviceButtons1 the new divider position so its buttons line
                // up with the panes.
                serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
                workspaceDestination.TreeControl.Focus();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "OnShowConnectionItemListCheckedChanged Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        #region Find events and Cancel Operation

        private void CancelSaveToEs()
        {
            serviceButtons1.CancelSaveToEs();
        }

        #endregion

        #region other events

        private void splitDBs_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Remembers which control had focus before the splitter was grabbed, so MouseUp
                // can hand focus back.
                _ctrlFocusBeforeSplitter = GetFocused(Controls);
            }
            catch (Exception x)
            {
                Log(LogType.Full, "splitDBs_MouseDown Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void splitDBs_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (_ctrlFocusBeforeSplitter != null)
                {
                    // Gives focus back; if the splitter still holds it, focus goes to that
                    // control's parent instead. The field is then cleared so a later MouseUp does
                    // nothing.
                    _ctrlFocusBeforeSplitter.Focus();
                    if (splitDBs.Focused && _ctrlFocusBeforeSplitter.Parent != null)
                        _ctrlFocusBeforeSplitter.Parent.Focus();
                    _ctrlFocusBeforeSplitter = null;
                }
            }
            catch (Exception x)
            {
                Log(LogType.Full, "splitDBs_MouseUp Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void splitDBs_Enter(object sender, EventArgs e)
        {
            try
            {
                // Entering the splitter records the sender as the control MouseUp will refocus.
                _ctrlFocusBeforeSplitter = (Control) sender;
            }
            catch (Exception x)
            {
                Log(LogType.Full, "splitDBs_Enter_Enter Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        #region Settings

        private void mShowMailboxMismatchWarning_Click(object sender, EventArgs e)
        {
            // Flips the checkmark and copies the new state to the controller, so the menu and the
            // controller's warning flag stay equal.
            if (mShowMailboxMismatchWarning.Checked)
            {
                mShowMailboxMismatchWarning.Checked = false;
                _controller.ShowMailboxMismatchWarning = false;
            }
            else
            {
                mShowMailboxMismatchWarning.Checked = true;
                _controller.ShowMailboxMismatchWarning = true;
            }
        }

        private void mShowRemoveFolderWarning_Click(object sender, EventArgs e)
        {
            // Same toggle as the mailbox mismatch item, for the remove-folder warning flag.
            if (mShowRemoveFolderWarning.Checked)
            {
                mShowRemoveFolderWarning.Checked = false;
                _controller.ShowRemoveFolderWarning = false;
            }
            else
            {
                mShowRemoveFolderWarning.Checked = true;
                _controller.ShowRemoveFolderWarning = true;
            }
        }

        private void mAllowConnections_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Normal, "mAllowConnections click. Previous check state: " + mAllowConnections.Checked);
                // The checkmark is flipped first, and everything after reads the new state.
                mAllowConnections.Checked = !mAllowConnections.Checked;
                // Stores the inverted checkmark as 0 or 1: checked (connections allowed) saves
                // "0", unchecked saves "1", which is standard export mode.
                ProductManager.SetUserResource("ExportMode",
                    string.Format("{0}", Convert.ToInt32(!mAllowConnections.Checked)));
                // Standard export mode is the opposite of allowing connections; SetExportMode then
                // rebuilds the layout from this flag.
                _controller.StandardExportMode = !mAllowConnections.Checked;
                SetExportMode();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "mAllowConnections_Click Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        #region Better Export

        private void standardSaveToES_Click(object sender, EventArgs e)
        {
            serviceButtons1.StandardSaveToEs();
        }

        private void CancelStandardSaveToEs()
        {
            serviceButtons1.CancelStandardSaveToEs();
        }

        private void SetExportMode()
        {
            // serviceButtons1 gets the controller first so its own controls reflect the mode
            // before the form rearranges its panes.
            serviceButtons1.SetExportMode(_controller);

            Log(LogType.Normal, "SetExportMode. StandardExportMode: " + _controller.StandardExportMode);

            // Standard mode hides the destination side: warnings and new-connection and save-to-ES
            // items are switched off, and the drag panel and the second pane of splitDBs are
            // hidden.
            if (_controller.StandardExportMode)
            {
                mShowMailboxMismatchWarning.Enabled = false;
                mShowRemoveFolderWarning.Enabled = false;
                mNewConnection.Available = false;
                saveToES.Available = false;
                ResizeMainSplitterPanel2();
                splitPanel.Visible = false;
                borderPanel.Visible = false;
                splitDBs.Panel2Collapsed = true;
            }
            else
            {
                mShowMailboxMismatchWarning.Enabled = true;
                mShowRemoveFolderWarning.Enabled = true;
                mNewConnection.Available = true;
                saveToES.Available = true;
                // The other mode shows the drag panel and the second pane again and turns the
                // destination menu items back on.
                ResizeMainSplitterPanel2();
                splitPanel.Visible = true;
                splitDBs.Panel2Collapsed = false;
            }
            // After the panes change, the tab size, service button positions, divider notice and
            // open-button state are refreshed in that order.
            SetMainTabSize();
            serviceButtons1.UpdateControlsPosition(_controller);
            serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            serviceButtons1.UpdateOpenButtonState(_controller);
        }

        private void ResizeMainSplitterPanel2()
        {
            // Only pages past index 1 are resized here; the first two pages are left as they are.
            if (GetActivePageIndex() > 1)
            {
                var currentpage = MainTabControl.SelectedTab;
                if (currentpage == null) return;
                foreach (Control ctl in currentpage.Controls)
                {
                    // Matches the exact UGPreviewTab type, so controls of derived types on the
                    // page are not resized.
                    if (ctl.GetType() == typeof(UGPreviewTab))
                    {
                        SetItemPreviewTabSize((UGPreviewTab) ctl);
                    }
                }
            }
        }

        private void SetItemPreviewTabSize(UGPreviewTab previewTab)
        {
            // In standard mode the preview simply fills its page, since the drag panel is hidden.
            if (_controller.StandardExportMode)
            {
                previewTab.Dock = DockStyle.Fill;
            }
            else
            {
                previewTab.Location = new Point(0, 0);
                previewTab.Dock = DockStyle.Fill;
                // Narrows the preview by the drag panel's width less one pixel, e.g. 800 wide with
                // an 8-pixel panel gives 793, so the preview does not sit under the panel.
                previewTab.Size = new Size(previewTab.Size.Width - splitPanel.Size.Width + 1, previewTab.Size.Height);
                previewTab.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            }
        }

        private void mCancelOperation_Click(object sender, EventArgs args)
        {
            CancelCurrentOperation();
        }

        private void CancelCurrentOperation()
        {
            // Runs the cancel routine that matches the operation recorded in
            // _currentCancelOperation; any other value makes this a no-op.
            if (_currentCancelOperation == UGMenuItems.CancelOpenFile)
            {
                CancelOpenFile();
            }
            else if (_currentCancelOperation == UGMenuItems.CancelSaveFile)
            {
                CancelSaveFile();
            }
            else if (_currentCancelOperation == UGMenuItems.CancelSaveToEs)
            {
                CancelSaveToEs();
            }
            else if (_currentCancelOperation == UGMenuItems.CancelStandardSaveToEs)
            {
                CancelStandardSaveToEs();
            }
        }

        private void ESSplitter_Panel1SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // When the connection list is collapsed, the destination pane may shrink to the
                // tree panel's own minimum size.
                if (workspaceDestination.TreeSplitter.Panel2Collapsed)
                {
                    splitDBs.Panel2MinSize = workspaceDestination.TreeSplitter.Panel1MinSize;
                }
                else
                {
                    // Otherwise the destination pane must stay at least as wide as the tree panel
                    // plus its divider, e.g. 250 + 4 = 254, so dragging cannot squeeze the list.
                    splitDBs.Panel2MinSize = workspaceDestination.TreeSplitter.Panel1.Width +
                                             workspaceDestination.TreeSplitter.SplitterWidth;
                }
            }
            catch (Exception x)
            {
                Log(LogType.Full, "ESSplitter_SplitterMoving Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        #region Move functions through mouse

        private void splitPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button drag that began on the panel moves the divider, and not while the
            // splitter is fixed.
            if (e.Button != MouseButtons.Left || splitDBs.IsSplitterFixed)
            {
                return;
            }

            if (!_isSplitPanelMoving)
            {
                return;
            }
            try
            {
                // The cursor is read in form client coordinates, the same ones MouseDown used for
                // _splitDbMouseXPosition.
                var mc = PointToClient(Win32.GetCursorPosition());
                var x = mc.X;

                // If the cursor is left of the panel but moving right, or right of it but moving
                // left, it is still catching up with the panel. Only the last position is updated,
                // so the divider waits until the cursor is back over the panel.
                if ((x < splitPanel.Location.X && x - _splitDbMouseXPosition > 0) ||
                    (x > (splitPanel.Location.X + splitPanel.Width) && x - _splitDbMouseXPosition < 0))
                {
                    _splitDbMouseXPosition = x;
                    return;
                }
                // The splitter is marked fixed during the update, which also stops
                // splitPanel_Paint drawing the grip mid-move; it is released again below,
                // including in the catch.
                splitDBs.IsSplitterFixed = true;
                var distance = x - _splitDbMouseXPosition;
                // Moves the divider by the cursor's travel, clamped at 0: from 400, a move of -30
                // gives 370, while a move of -500 gives 0.
                if ((splitDBs.SplitterDistance + distance) > 0)
                {
                    splitDBs.SplitterDistance += distance;
                }
                else
                {
                    splitDBs.SplitterDistance = 0;
                }
                // Runs the splitter-moving handler by hand, passing the new divider as the split
                // X, since setting SplitterDistance in code is not a user drag.
                splitDBs_SplitterMoving(null,
                    new SplitterCancelEventArgs(0, 0, splitDBs.SplitterDistance, 0));
                _splitDbMouseXPosition = x;
                splitDBs.IsSplitterFixed = false;
                serviceButtons1.Refresh();
                splitDBs.Refresh();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "splitPanel_MouseMove Error: " + x.Message + " " + x.StackTrace);
                splitDBs.IsSplitterFixed = false;
            }
        }

        private void splitPanel_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends the drag; further MouseMove events are ignored until the next left-button
            // MouseDown.
            _isSplitPanelMoving = false;
        }
        
        private void splitPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button.Equals(MouseButtons.Left))
            {
                // Records the drag start in form client coordinates and arms _isSplitPanelMoving
                // for MouseMove.
                var mc = PointToClient(Win32.GetCursorPosition());
                _splitDbMouseXPosition = mc.X;
                _isSplitPanelMoving = true;
            }
        }

        #endregion

        #region Paint functions

        private void splitPanel_Paint(object sender, PaintEventArgs e)
        {
            // No grip is drawn while the splitter is fixed, including during a MouseMove update.
            if (splitDBs.IsSplitterFixed) return;
            var middle = splitPanel.Width / 2 + 2;
            var left = middle - 3;
            var right = middle + 3;

            // Line length is a thirteenth of the panel height. It is centered on workspaceMain's
            // height and shifted by the height difference, e.g. height 650 with a 600 workspace
            // gives length 50 and a top at 300 - 25 + 50 = 325.
            var length = splitPanel.Height / 13;
            var upper = workspaceMain.Height / 2 - length / 2 + (splitPanel.Height - workspaceMain.Height);

            using (var mypen = new Pen(SystemColors.ControlDark, 1))
            {
                e.Graphics.DrawLine(mypen, left, upper, left, upper + length);
                e.Graphics.DrawLine(mypen, middle, upper, middle, upper + length);
                e.Graphics.DrawLine(mypen, right, upper, right, upper + length);
            }
        }

        #endregion

        #region forms functions

        private void MainFrame_Load(object sender, EventArgs e)
        {
            try
            {
                // Tells serviceButtons1 where splitDBs starts and where its divider is, so the
                // button margins line up with the panes on first load.
                serviceButtons1.SplitDBsLocationX = splitDBs.Location.X;
                serviceButtons1.SetControlsMargin(_controller, splitDBs.SplitterDistance);
                serviceButtons1.Refresh();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "Load Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void MainFrame_Shown(object sender, EventArgs e)
        {
            try
            {
                // The search form opens at startup only when the startup setting asks for it and
                // file opening is not disabled.
                if (UGStartup.ShowSearchEdbForm && !Program.IsFileOpenDisabled)
                    ShowSearchEdbForm(true);
                // Update checks run in this order: detect an already running updater, set the
                // update form's owner, read the updater's exit code, then set the check-for-update
                // state.
                CheckExistingUpdateProcess();
                SetUpdateFormOwner();
                CheckUpdaterExitCode();
                SetCheckForUpdateState();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "Shown Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void CheckExistingUpdateProcess()
        {
            try
            {
                // Skips the search when an updater window or process is already known.
                if (AutoUpdateCommonResources.UpdateFormHandle != IntPtr.Zero ||
                    AutoUpdateCommonResources.HasUpdateProcess) return;
                // Looks for a running process named after the updater file without its extension;
                // only the first match is used.
                var processlist =
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(AutoUpdateCommonResources.UpdateFileName));

                if (processlist.Length <= 0) return;
                var updateProcess = processlist[0];
                // EnableRaisingEvents must be true for Process.Exited to be raised at all.
                updateProcess.EnableRaisingEvents = true;

                AutoUpdateCommonResources.HasUpdateProcess = true;

                updateProcess.Exited += updateProcess_Exited;

                // The window handle is stored only if the updater already has a main window;
                // otherwise UpdateFormHandle stays unset.
                if (updateProcess.MainWindowHandle != IntPtr.Zero)
                {
                    AutoUpdateCommonResources.UpdateFormHandle = updateProcess.MainWindowHandle;
                }
            }
            catch (Exception x)
            {
                Log(LogType.Full, "CheckExistingUpdatesProcess Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void updateProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Clears the running-updater flag and refreshes the check-for-update state, so
                // checking can be offered again.
                AutoUpdateCommonResources.HasUpdateProcess = false;
                SetCheckForUpdateState();
            }
            catch (Exception x)
            {
                Log(LogType.Full, "updateProcess_Exited Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion
        #region Connections

        private void SaveConnection(ConnectInfo ci)
        {
            try
            {
                var connectionName = ci.MenuItemText;
                var ipAddress = ci.Host;
                // Username stays empty for connections using the current user's credential, so no
                // account name is written.
                var username = "";
                if (!ci.UseCurrentUserCredential)
                    username = ci.Username;
                var password = "";
                // The plain password is passed only when the saving setting is on and a password
                // was entered; otherwise an empty string goes in.
                if (CommonUtils.SavePasswordWhenConnecting && !string.IsNullOrEmpty(ci.Password))
                    password = ci.Password;
                var sourceName = "";
                // The mailbox owner is written only for impersonation connections.
                if (ci.UseImpersonation)
                    sourceName = ci.SourceName;
                // MaxSavedConnections is passed along as the limit on how many saved connections
                // XmlManager keeps.
                XmlManager.SaveConnection(connectionName, ipAddress, MaxSavedConnections, ci.InjectionType, username,
                    password, sourceName, ci.EncryptedPassword, ci.UseImpersonation);
            }
            catch (Exception x)
            {
                Log(LogType.Full, "SaveESConnection Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private bool HasSavedConnections(InjectionTypes type)
        {
            var connections = GetRecentConnections();
            // No saved connections, or a read failure (both give null), means false.
            if (connections == null) return false;
            foreach (var ci in connections)
                if (ci.InjectionType == type)
                    return true;
            return false;
        }

        private List<ConnectInfo> GetRecentConnections()
        {
            try
            {
                // Returns null instead of an empty list when the node is missing or empty, so
                // every caller must check for null.
                var parentNode = XmlManager.GetUserNode("Connections");
                if (parentNode == null || parentNode.ChildNodes.Count == 0)
                    return null;

                var list = new List<ConnectInfo>();
                foreach (XmlNode node in parentNode.ChildNodes)
                {
                    var type = InjectionTypes.eSeminar;
                    // The element name selects the injection type; names XmlManager does not map
                    // are skipped.
                    if (!XmlManager.GetConnectionType(node.Name, ref type))
                        continue;

                    // An entry needs child nodes and exactly one attribute, a non-empty "ID",
                    // which becomes the menu text; anything else is skipped.
                    if (node.ChildNodes.Count == 0 || node.Attributes.Count != 1 || node.Attributes[0].Name != "ID" ||
                        string.IsNullOrEmpty(node.Attributes[0].Value))
                        continue;

                    // FromFile marks the ConnectInfo as saved rather than live, which the menu
                    // counting and matching code relies on.
                    var ci = new ConnectInfo
                    {
                        FromFile = true,
                        MenuItemText = node.Attributes[0].Value,
                        InjectionType = type
                    };

                    var anode = node.SelectSingleNode("Host");
                    // Host is required and must be a single text child; without it the whole entry
                    // is dropped.
                    if (anode == null || anode.ChildNodes.Count != 1 || string.IsNullOrEmpty(anode.InnerText))
                        continue;
                    ci.Host = anode.ChildNodes[0].Value;
                    // Connections to the Office 365 host keep the domain part of the username.
                    if (string.Equals(ci.Host, "outlook.office365.com", StringComparison.OrdinalIgnoreCase))
                        ci.KeepDomainInUsername = true;

                    // optional parameters
                    anode = node.SelectSingleNode("UserName");
                    // Optional fields are read only when the node holds exactly one non-empty
                    // child.
                    if (anode != null && !string.IsNullOrEmpty(anode.InnerText) && anode.ChildNodes.Count == 1)
                        ci.Username = anode.ChildNodes[0].Value;

                    anode = node.SelectSingleNode("Password");
                    // The password is kept in its stored encrypted form; HasSameConnection
                    // decrypts it when comparing.
                    if (anode != null && !string.IsNullOrEmpty(anode.InnerText) && anode.ChildNodes.Count == 1)
                        ci.EncryptedPassword = anode.ChildNodes[0].Value;

                    anode = node.SelectSingleNode("MailboxOwnerAddress");
                    if (anode != null && !string.IsNullOrEmpty(anode.InnerText) && anode.ChildNodes.Count == 1)
                        ci.SourceName = anode.ChildNodes[0].Value;

                    anode = node.SelectSingleNode("UseImpersonation");
                    // Convert.ToBoolean accepts "True"/"False" in any case; other text throws, and
                    // the catch below then returns null for the whole list.
                    if (anode != null && !string.IsNullOrEmpty(anode.InnerText) && anode.ChildNodes.Count == 1)
                        ci.UseImpersonation = Convert.ToBoolean(anode.ChildNodes[0].Value);

                    list.Add(ci);
                }
                return list;
            }
            catch (Exception x)
            {
                Log(LogType.Full, "LoadConnections Error: " + x.Message + " " + x.StackTrace);
                return null;
            }
        }

        private void LoadConnections()
        {
            try
            {
                // Every saved connection is sent as a LoadConnectionInfo notification in the order
                // it appears in the file.
                var list = GetRecentConnections();
                if (list != null)
                    foreach (var ci in list)
                        Notification(UGCommand.LoadConnectionInfo, ci);
            }
            catch (Exception x)
            {
                Log(LogType.Full, "LoadConnections Error: " + x.Message + " " + x.StackTrace);
            }
        }

        private void RemoveConnection(string id)
        {
            try
            {
                // Removal by the connection's ID string is done entirely by XmlManager; failures
                // are only logged.
                XmlManager.RemoveConnection(id);
            }
            catch (Exception x)
            {
                Log(LogType.Full, "RemoveConnection Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        #region Recent connection

        private bool HasSameConnection(ConnectInfo ci, bool enable, bool checkPassword, bool moveUp)
        {
            try
            {
                // Only the recent menu for this connection's injection type is searched.
                var recentMenu = GetRecentMenuByType(ci.InjectionType);
                for (var i = 0; i < recentMenu.DropDownItems.Count; i++)
                {
                    if (recentMenu.DropDownItems[i].GetType() == typeof(ToolStripMenuItem))
                    {
                        var item = (ToolStripMenuItem) recentMenu.DropDownItems[i];
                        if (item.Tag == null) continue;
                        var ci1 = (ConnectInfo) item.Tag;
                        // Only saved entries with the same menu text and host can match; live
                        // connections are skipped.
                        if (!(ci1.FromFile && ci1.MenuItemText == ci.MenuItemText && ci1.Host == ci.Host)) continue;
                        if (ci1.Username != ci.Username &&
                            !(string.IsNullOrEmpty(ci1.Username) == string.IsNullOrEmpty(ci.Username))) continue;
                        if (ci1.SourceName != ci.SourceName) continue;
                        
                        // When checkPassword is set, the stored password is decrypted and must
                        // equal the new one exactly.
                        if (CommonUtils.Decrypt(ci1.EncryptedPassword) != ci.Password && checkPassword) continue;
                        // A match with a new non-empty password, while saving is on, re-encrypts
                        // it into the entry and re-tags the first sub-item with the updated
                        // ConnectInfo.
                        if (CommonUtils.SavePasswordWhenConnecting && !string.IsNullOrEmpty(ci.Password))
                        {
                            ci1.EncryptedPassword = CommonUtils.Encrypt(ci.Password);
                            item.DropDownItems[0].Tag = ci1;
                        }
                        // The matched entry and all its sub-items are enabled or hidden together
                        // by the enable argument.
                        item.Enabled = enable;
                        if (item.DropDown != null)
                            foreach (ToolStripMenuItem subItem in item.DropDown.Items)
                                subItem.Available = enable;
                        // With moveUp, the entry moves to the top of the menu, keeping the most
                        // recently used first.
                        if (moveUp)
                        {
                            recentMenu.DropDownItems.Remove(item);
                            recentMenu.DropDownItems.Insert(0, item);
                        }
                        return true;
                    }
                }
            }
            catch (Exception x)
            {
                Log(LogType.Full, "HasSameConnection Error: " + x.Message + " " + x.StackTrace);
            }
            // False means no match was found, or the search failed and was logged.
            return false;
        }

        public static int GetConnectedSourcesCnt(ToolStripItemCollection items)
        {
            // Counts direct items only; a null collection counts as 0.
            if (items == null) return 0;
            var conectedSourcesCnt = 0;
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i] as ToolStripMenuItem;
                if (item == null || item.Tag == null) continue;
                try
                {
                    // Items whose Tag is not a ConnectInfo throw InvalidCastException and are
                    // skipped; only ConnectInfos without FromFile, i.e. live connections, are
                    // counted.
                    if (!((ConnectInfo) item.Tag).FromFile)
                        conectedSourcesCnt++;
                }
                catch (InvalidCastException)
                {
                }
            }
            return conectedSourcesCnt;
        }

        public static int SavedSourcesCnt(ToolStripItemCollection items)
        {
            if (items == null)
                return 0;

            var savedSourcesCnt = 0;
            try
            {
                for (var i = 0; i < items.Count; i++)
                {
                    // A ToolStripMenuItemEx with no ConnectInfo Tag is treated as a submenu group,
                    // and its items are counted recursively.
                    if (items[i].GetType() == typeof(ToolStripMenuItemEx))
                    {
                        if (items[i].Tag == null || items[i].Tag.GetType() != typeof(ConnectInfo))
                        {
                            savedSourcesCnt += SavedSourcesCnt(((ToolStripMenuItemEx) items[i]).DropDownItems);
                            continue;
                        }
                    }

                    // This check needs the exact ToolStripMenuItem type, so an Ex item carrying a
                    // ConnectInfo is not counted; only saved (FromFile) entries add 1.
                    if (items[i].GetType() == typeof(ToolStripMenuItem))
                    {
                        var item = (ToolStripMenuItem) items[i];
                        if (item.Tag == null) continue;
                        if (item.Tag.GetType() != typeof(ConnectInfo)) continue;
                        if (((ConnectInfo) item.Tag).FromFile)
                            savedSourcesCnt++;
                    }
                }
            }
            catch
            {
            }
            // Any exception ends the count early and returns what was counted up to then.
            return savedSourcesCnt;
        }

        public static void RemoveExtraItems(ToolStripItemCollection items, int maxCnt)
        {
            // The excess is the saved count minus the limit, e.g. 7 saved with maxCnt 5 gives 2;
            // zero or less removes nothing.
            var itemsToRemove = SavedSourcesCnt(items) - maxCnt;
            if (itemsToRemove <= 0) return;
            var removedItemsCnt = 0;
            // Walks from the bottom so the oldest saved entries go first and removals do not shift
            // the indexes still to visit; live connections are never removed.
            for (var i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i] as ToolStripMenuItem;
                if (item == null || item.Tag == null || !(item.Tag is ConnectInfo)) continue;
                if (!((ConnectInfo) item.Tag).FromFile) continue;
                items.Remove(item);
                removedItemsCnt++;
                if (itemsToRemove == removedItemsCnt)
                    return;
            }
        }
        
        private void CheckSeparatorVisibility()
        {
            try
            {
                
                // The live connection count decides the disconnect separator and the Disconnect
                // All item below.
                var cntConnected = GetConnectedSourcesCnt(mNewConnection.DropDownItems);
                var es = false;
                var sql = false;

                {
                    var connections = GetRecentConnections();
                    if (connections != null)
                        foreach (var ci in connections)
                        {
                            // A saved Exchange entry shows the Exchange recent menu only when the
                            // live server mode is Both or Exchange; SQL entries work the same way
                            // with Both or Sql.
                            if (ci.InjectionType == InjectionTypes.eSeminar)
                            {
                                if (_controller.LiveServerMode == LiveServerMode.Both ||
                                    _controller.LiveServerMode == LiveServerMode.Exchange)
                                    es = true;
                                continue;
                            }
                            if (ci.InjectionType == InjectionTypes.SqlLive)
                            {
                                if (_controller.LiveServerMode == LiveServerMode.Both ||
                                    _controller.LiveServerMode == LiveServerMode.Sql)
                                    sql = true;
                            }
                        }
                }
                {
                    // The recent connections menu and its separator show when at least one type
                    // has visible saved entries.
                    bool isAvailable = (es || sql);
                    mRecentConnections.Available = isAvailable;
                    SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, isAvailable);
                    mRecentEs.Available = es;
                    mRecentSql.Available = sql;
                    
                    if (cntConnected > 0)
                    {
                        sepDisconnect.Available = true;
                    }
                    else
                    {
                        sepDisconnect.Available = false;
                        DisconnectAll.Available = false;
                    }
                    // Disconnect All shows only with two or more live connections; with one, the
                    // separator shows but this item stays hidden.
                    DisconnectAll.Available = GetConnectedSourcesCnt(mNewConnection.DropDownItems) > 1;

                    serviceButtons1.UpdateOpenButtonState(_controller);
                }
            }
            catch (Exception x)
            {
                Log(LogType.Full, "CheckSeparatorVisibility Error: " + x.Message + " " + x.StackTrace);
            }
        }

        #endregion

        public static void EnableMenuItems(List<ToolStripMenuItem> itemList, bool state)
        {
            // Each item is set on its own, and an exception on one item is swallowed so the rest
            // are still set.
            foreach (var item in itemList)
            {
                try
                {
                    item.Enabled = state;
                }
                catch
                {
                }
            }
        }


        private void DisconnectAll_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Normal, "DisconnectAllConnections.");

                var message = ProductManager.ReadResource("App/Strings/DialogForms/DisconnectAllConfirmBody");
                var title = ProductManager.ReadResource("App/Strings/DialogForms/DisconnectAllConfirmCaption");

                // Builds a Yes/No confirmation from resource strings; nothing is disconnected
                // unless the user answers Yes.
                var yesNoQuestion = _controller.ConstructYesNoForm(message, default(GuiCommand),
                    default(GuiCommand));
                
                var result = _controller.ShowForm(yesNoQuestion, null, title,
                    SystemIcons.Question, false, true, null);

                if (result == (int) UiFormResult.Yes)
                {
                    var connectionsList = new List<ConnectInfo>();

                    // Live connections are gathered into a separate list first, so the pass over
                    // the menu is finished before any disconnect runs.
                    foreach (var item in mNewConnection.DropDownItems)
                    {
                        var menuItemEx = item as ToolStripMenuItem;
                        if (menuItemEx == null) continue;
                        if (menuItemEx.Tag == null) continue;
                        if (!(menuItemEx.Tag is ConnectInfo)) continue;
                        var ci = (ConnectInfo) menuItemEx.Tag;
                        if (ci.FromFile)
                            continue;
                        connectionsList.Add(ci);
                    }

                    foreach (var ci in connectionsList)
                        DisconnectConnection(ci);
                }
            }
            catch (Exception x)
            {
                _controller.Log(LogType.Full, "DisconnectAllConnections error " + x.Message + "  " + x.StackTrace);
            }
        }
    }
}
