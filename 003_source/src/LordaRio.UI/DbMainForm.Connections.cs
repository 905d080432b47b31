/*
 * Keeps the main form's connection menus, destination tab, search tabs and progress dialog in step
 * with notifications from the controller. Connect, disconnect and load handlers update the
 * controller's connected-server list and rebuild menu items whose Tag holds the ConnectInfo.
 * SetLiveServerMode arranges the recent-connections menu for all servers, Exchange only or SQL
 * only. Most handlers wrap their UI work in a MethodInvoker handed to InvokeIfRequired, while a
 * few steps, such as search-tab removal in DspchNotifyGot, run directly on the calling thread.
 * UGController.IsDestinationOpened is shared between EnableDestinationTab and
 * DisableDestinationTab, and _syncObjProgressDlg serializes progress-dialog updates from the two
 * status handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms.VisualStyles;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;
using LordaRio.ServiceClasses;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using Control = System.Windows.Forms.Control;
using UGStatusBar = LordaRio.Resources.UGStatusBar;
using UGPreviewTab = LordaRio.UI.UserControls.UGPreviewTab;

namespace LordaRio.UI
{
	public partial class DbMainForm
	{

        /// <summary>
        /// Switches the connection menus to one of three layouts. In All mode the recent menu nests
        /// the Exchange and SQL submenus and reloads saved connections. In Exchange or Sql mode the
        /// entries of the other type are hidden, and the chosen type's recent items are copied flat
        /// into mRecentConnections. A mode matching no case leaves the menus as they are, but the
        /// open button state is still refreshed at the end.
        /// </summary>
        private void SetLiveServerMode(LiveServerMode mode)
        {
            switch (mode)
            {
                case LiveServerMode.All:

                    // Empties both typed recent submenus, passing false to ClearConnectionMenu,
                    // before LoadConnections refills them further down.
                    ClearConnectionMenu(mRecentEs, false);
                    ClearConnectionMenu(mRecentSql, false);

                    mAttachToEs.Available = true;
                    // Create mailbox follows ProductManager.CreateNewMailboxEnabled in both All
                    // and Exchange mode, and is hidden in Sql mode.
                    mCreateMailbox.Available = ProductManager.CreateNewMailboxEnabled;
                    mAttachToSqlServer.Available = true;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, true);
                    
                    mRecentEs.Available = true;
                    mRecentSql.Available = true;
                    mRecentConnections.Available = true;
                    // The dropdown may still hold flat copies from an Exchange or Sql layout, so
                    // it is cleared before the two submenus, the separator and the clear item are
                    // added back in that order.
                    mRecentConnections.DropDownItems.Clear();
                    
                    mRecentConnections.DropDownItems.AddRange(new ToolStripItem[] { mRecentEs, mRecentSql, mRecentConnectionsSeparator, mRecentConnectionsClear });

                    LoadConnections();
                    CheckSeparatorVisibility();

                    break;

                case LiveServerMode.Exchange:

                    mAttachToEs.Available = true;
                    mCreateMailbox.Available = ProductManager.CreateNewMailboxEnabled;
                    mAttachToSqlServer.Available = false;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, false);

                    mRecentEs.Available = true;
                    mRecentSql.Available = false;

                    mRecentConnections.DropDownItems.Clear();

                    // The recent menu and its separator are shown only when saved Exchange
                    // connections exist.
                    if (!HasSavedConnections(InjectionTypes.Exchange))
                    {
                        mRecentConnections.Available = false;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, false);
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, true);
                    }

                  
                    // Builds copies rather than moving the items, because adding a ToolStripItem
                    // to another collection removes it from its current owner; copying leaves
                    // mRecentEs intact for a later switch back to All mode. The array has one slot
                    // per source item and every branch below fills slot i, so the copies keep the
                    // source order.
                    var exchangeItems = new ToolStripItem[mRecentEs.DropDownItems.Count];

                    for (var i = 0; i < mRecentEs.DropDownItems.Count; i++)
                    {
                        var temp = mRecentEs.DropDownItems[i];

                        // Separators are replaced with fresh ones for the same reason: one
                        // instance cannot sit in two menus.
                        if (temp is ToolStripSeparator)
                        {
                            exchangeItems[i] = new ToolStripSeparator();

                            continue;
                        }

                        // The clear entry is recognised by its string tag equal to ClearTagString
                        // and is rebuilt with the same text and the shared clear handler.
                        var tag = temp.Tag as string;
                        if (tag != null && tag == ClearTagString)
                        {
                            var clearItem = new ToolStripMenuItemEx();
                            clearItem.Tag = ClearTagString;
                            clearItem.Text = temp.Text;
                            clearItem.Click += mRecentConnectionsClear_Click;
                            exchangeItems[i] = clearItem;

                            continue;
                        }

                        

                        // Every remaining item must carry a ConnectInfo tag; the cast throws for
                        // any other tag type. CreateConnectionMenuItem gives the copy its own
                        // Connect and Remove sub-items, and a connection the controller already
                        // reports as connected is passed to DisableMenuItem.
                        var ci = (ConnectInfo)temp.Tag;

                        var tsmi = CreateConnectionMenuItem(ci);

                        if (_controller.IsServerConnected(ci))
                            DisableMenuItem(tsmi);

                        exchangeItems[i] = tsmi;
                    }

                    mRecentConnections.DropDownItems.AddRange(exchangeItems);

                    break;

                // Mirror of the Exchange case for SQL: the Exchange attach, create-mailbox and
                // recent entries are hidden, and mRecentSql's items are copied into the flat menu
                // the same way.
                case LiveServerMode.Sql:

                    mAttachToEs.Available = false;
                    mCreateMailbox.Available = false;
                    mAttachToSqlServer.Available = true;
                    SetNewConnectionMenuSeparatorsVisibility(sepAttachToSql, true);

                    mRecentEs.Available = false;
                    mRecentSql.Available = true;

                    mRecentConnections.DropDownItems.Clear();

                    if (!HasSavedConnections(InjectionTypes.Sql))
                    {
                        mRecentConnections.Available = false;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, false);
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                        SetNewConnectionMenuSeparatorsVisibility(sepRecentConnections, true);
                    }

                    var sqlItems = new ToolStripItem[mRecentSql.DropDownItems.Count];
                    for (var i = 0; i < mRecentSql.DropDownItems.Count; i++)
                    {
                        var temp = mRecentSql.DropDownItems[i];

                        if (temp is ToolStripSeparator)
                        {
                            sqlItems[i] = new ToolStripSeparator();

                            continue;
                        }

                        var tag = temp.Tag as string;
                        if (tag != null && tag == ClearTagString)
                        {
                            var clearItem = new ToolStripMenuItemEx();
                            clearItem.Tag = ClearTagString;
                            clearItem.Text = temp.Text;
                            clearItem.Click += mRecentConnectionsClear_Click;
                            sqlItems[i] = clearItem;

                            continue;
                        }


                        var ci = (ConnectInfo)temp.Tag;

                        var tsmi = CreateConnectionMenuItem(ci);

                        if (_controller.IsServerConnected(ci))
                            DisableMenuItem(tsmi);

                        sqlItems[i] = tsmi;
                    }

                    mRecentConnections.DropDownItems.AddRange(sqlItems);

                    break;
            }

            // Runs after every mode, including one that matches no case.
            serviceButtons1.UpdateOpenButtonState(_controller);
        }

        /// <summary>
        /// Removes the connected-source entry whose ConnectInfo points at the given node. The scan
        /// starts at index 2, so the first two dropdown items are never examined. Entries loaded
        /// from file (FromFile) and items without a ConnectInfo tag are skipped, and only the first
        /// match is removed.
        /// </summary>
        private void RemoveConnectionMenuItem(BaseId id)
        {
            for (var i = 2; i < mNewConnection.DropDownItems.Count; i++)
            {
                var item = mNewConnection.DropDownItems[i] as ToolStripMenuItem;

                if (item == null || item.Tag == null || !(item.Tag is ConnectInfo))
                    continue;

                var bi = (ConnectInfo)item.Tag;
                if (bi.FromFile || bi.MainSourceNode != id)
                    continue;

                mNewConnection.DropDownItems.Remove(item);

                // Returning right after Remove stops the loop before it walks a collection whose
                // indexes have just shifted.
                return;
            }
        }

        /// <summary>
        /// Puts the destination side back into its disabled look and hides the connection list
        /// toggle. It clears UGController.IsDestinationOpened, which lets the next
        /// EnableDestinationTab call run again.
        /// </summary>
        private void DisableDestinationTab()
        {
            cbShowConnectionItemList.Checked = false;
            sepDisconnect.Available = false;

            var c = Resources.Colors.FormBackColor;
            DestinationTabControl.DisplayDisabled = true;
            tabPageDestination.BackColor = c;
            workspaceDestination.InfoPanel.BringToFront();
            workspaceDestination.PreviewSplitter.SendToBack();
            splitPanel.Invalidate();

            // Pins the splitter 240 pixels from the form's right edge, so a 1200-pixel-wide form
            // gets a distance of 960. The resulting distance is then passed to the service
            // buttons.
            splitDBs.SplitterDistance = Size.Width - 240;
            serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance, "");

            workspaceDestination.TreeSplitter.Panel2Collapsed = true;
            ChangeShowConnectionButtonLocation(0);
            cbShowConnectionItemList.Visible = false;
            UGController.IsDestinationOpened = false;
            DestinationTabControl.Invalidate();
            CheckSeparatorVisibility();
        }

        /// <summary>
        /// Detaches a live connection and returns it to the recent list. The controller entry and
        /// the connected-source menu item are removed first, so GetConnectedSourcesCnt sees the
        /// reduced count and the destination tab is disabled only when the last source goes away.
        /// </summary>
        private void DisconnectConnection(ConnectInfo connectInfo)
        {
            _controller.RemoveConnectedServer(connectInfo);
            RemoveConnectionMenuItem(connectInfo.MainSourceNode);
            if (GetConnectedSourcesCnt(mNewConnection.DropDownItems) == 0)
                DisableDestinationTab();
            _controller.Notify(UGCommand.RemoveMailboxNode, connectInfo.MainSourceNode, ControlOwned.Destination.ToString());
            // The recent-list entry is rebuilt from the identity fields only: it is marked
            // FromFile and AddToTop, and no password is copied into it.
            var ci = new ConnectInfo
            {
                AddToTop = true,
                FromFile = true,
                MenuItemText = connectInfo.MenuItemText,
                Host = connectInfo.Host,
                Username = connectInfo.Username,
                SourceName = connectInfo.SourceName,
                InjectionType = connectInfo.InjectionType,
                KeepDomainInUsername = connectInfo.KeepDomainInUsername,                
            };
            _controller.Notify(UGCommand.LoadConnectionInfo, ci, "");
            CheckSeparatorVisibility();
            // The service-button connection menu, save-file state and export mode are refreshed
            // after the menus have changed.
            SetServiceButtonsConnectionsMenu();
            serviceButtons1.OnSaveFileEnabledChanged();
            serviceButtons1.SetExportMode(_controller);
        }

        /// <summary>
        /// Deletes one saved connection from the recent submenu for its injection type. An entry
        /// matches when MenuItemText, Host, Username and SourceName are all equal. Only the first
        /// match is removed, together with the stored connection named by MenuItemText, and the
        /// loop breaks at once so the indexes shifted by RemoveAt are never used.
        /// </summary>
        private void RemoveSavedConnections(ConnectInfo ci)
        {
            MethodInvoker del = () =>
            {
                var recentConnectionsMenu = GetRecentMenuByType(ci.InjectionType);
                for (var i = 0; i < recentConnectionsMenu.DropDownItems.Count; i++)
                {
                    var item = recentConnectionsMenu.DropDownItems[i] as ToolStripMenuItem;

                    if (item == null || item.Tag == null || !(item.Tag is ConnectInfo))
                        continue;

                    var bi = (ConnectInfo)item.Tag;
                    if (bi.MenuItemText != ci.MenuItemText || bi.Host != ci.Host || bi.Username != ci.Username || bi.SourceName != ci.SourceName)
                        continue;

                    recentConnectionsMenu.DropDownItems.RemoveAt(i);
                    RemoveConnection(ci.MenuItemText);
                    CheckSeparatorVisibility();
                    break;
                }
                // The service-button menu and export mode are refreshed even when no entry
                // matched.
                SetServiceButtonsConnectionsMenu();
                serviceButtons1.SetExportMode(_controller);
            };

            InvokeIfRequired(del);
        }

        /// <summary>
        /// Adds a connection to the top of the recent submenu for its type unless HasSameConnection
        /// reports an existing one. The second argument passed to it is true when the controller
        /// does not list the server as connected.
        /// </summary>
        private void LoadConnectionInfo(ConnectInfo ci)
        {
            MethodInvoker del = () =>
            {
                var recentConnectionsMenu = GetRecentMenuByType(ci.InjectionType);
                // RemoveExtraItems receives 9 before any insertion takes place.
                RemoveExtraItems(recentConnectionsMenu.DropDownItems, 9);
                var connected = !_controller.IsServerConnected(ci);
                if (!HasSameConnection(ci, connected, false, false))
                {
                    var tsmi = CreateConnectionMenuItem(ci);

                    SaveConnection(ci);

                    // Inserting at index 0 puts the newest connection first.
                    recentConnectionsMenu.DropDownItems.Insert(0, tsmi);

                    CheckSeparatorVisibility();
                }

                SetServiceButtonsConnectionsMenu();
                serviceButtons1.SetExportMode(_controller);
            };

            InvokeIfRequired(del);
        }

        /// <summary>
        /// Builds a recent-connection entry showing MenuItemText, with Connect and Remove sub-items
        /// that share the same ConnectInfo tag. Both sub-items are also added to
        /// _connectedMenuItems and _removeMenuItems, so each call, including each rebuild in
        /// SetLiveServerMode, adds two entries to those lists.
        /// </summary>
        private ToolStripMenuItem CreateConnectionMenuItem(ConnectInfo connectInfo)
        {
            var tsmi = new ToolStripMenuItem(connectInfo.MenuItemText)
            {
                Tag = connectInfo
            };

            var connectMenuItem = new ToolStripMenuItem(MenuStrings.ConnectMailbox)
            {
                Tag = connectInfo
            };

            var removeMenuItem = new ToolStripMenuItem(MenuStrings.RemoveMailbox)
                                     {
                Tag = connectInfo
            };

            connectMenuItem.Click += openConnection_ConnectItemClicked;
            removeMenuItem.Click += openConnection_RemoveItemClicked;

            tsmi.DropDownItems.Add(connectMenuItem);
            tsmi.DropDownItems.Add(removeMenuItem);

            _connectedMenuItems.Add(connectMenuItem);
            _removeMenuItems.Add(removeMenuItem);

            return tsmi;
        }

        /// <summary>
        /// Handles a successful connection. A connection not yet known to HasSameConnection is
        /// saved and sent through LoadConnectionInfo marked FromFile. It carries an encrypted
        /// password only when CommonUtils.SavePasswordWhenConnecting is on and a password was
        /// given. The result of the second HasSameConnection call is not used. In every case the
        /// server is added to the controller and a connected-source entry is placed in the
        /// new-connection menu.
        /// </summary>
        private void OnConnectedNotify(ConnectInfo ci)
		{
            MethodInvoker del = () =>
            {
                if (!HasSameConnection(ci, false, true, true))
                {
                    SaveConnection(ci);
                    var ciFromFile = ci;
                    ciFromFile.FromFile = true;
                    if (CommonUtils.SavePasswordWhenConnecting && !String.IsNullOrEmpty(ci.Password))
                        ciFromFile.EncryptedPassword = CommonUtils.Encrypt(ci.Password);
                    Notification(UGCommand.LoadConnectionInfo, ciFromFile, "");
                    HasSameConnection(ci, false, false, true);
                }

                _controller.AddConnectedServer(ci);

                var connectedSourceMenu = CreateConnectedSourceMenu(ci);

                // Inserts directly below sepDisconnect, so the newest connected source appears
                // first in that block. If sepDisconnect is not in the collection, IndexOf returns
                // -1 and the entry goes to index 0.
                mNewConnection.DropDownItems.Insert(mNewConnection.DropDownItems.IndexOf(sepDisconnect) + 1, connectedSourceMenu);

                CheckSeparatorVisibility();
                cbShowConnectionItemList.Visible = true;
                workspaceDestination.TreeControl.Visible = true;
                SetServiceButtonsConnectionsMenu();
                serviceButtons1.SetExportMode(_controller);
            };
            InvokeIfRequired(del);
		}

        /// <summary>
        /// Builds the connected-source entry with Select, Disconnect and Refresh sub-items, all
        /// tagged with the same ConnectInfo.
        /// </summary>
        private ToolStripMenuItem CreateConnectedSourceMenu(ConnectInfo ci)
        {
            var tsmi = new ToolStripMenuItem(ci.MenuItemText)
            {
                Tag = ci
            };

            var openMenuItem = new ToolStripMenuItem(MenuStrings.SelectMailbox)
            {
                Tag = ci
            };

            var disconnectMenuItem = new ToolStripMenuItem(MenuStrings.DisconnectMailbox)
            {
                Tag = ci
            };

            var refreshMenuItem = new ToolStripMenuItem(MenuStrings.RefreshMailbox)
            {
                Tag = ci
            };

            openMenuItem.Click += openES_SelectItemClicked;
            disconnectMenuItem.Click += openES_DisconnectItemClicked;
            refreshMenuItem.Click += openES_RefreshItemClicked;
            // While the controller is saving an injection, a new source starts with Disconnect
            // disabled.
            if (_controller.CurrentState == State.ST_SAVING && _controller.IsInjection)
                disconnectMenuItem.Enabled = false;
            // The disconnect item is recorded in both _disconnectItemsList and
            // _disconnectMenuItems.
            _disconnectItemsList.Add(disconnectMenuItem);
            tsmi.DropDownItems.Add(openMenuItem);
            tsmi.DropDownItems.Add(disconnectMenuItem);
            tsmi.DropDownItems.Add(refreshMenuItem);
            _selectMenuItems.Add(openMenuItem);
            _disconnectMenuItems.Add(disconnectMenuItem);
            _refreshMenuItems.Add(refreshMenuItem);

            return tsmi;
        }

        /// <summary>
        /// The flag is checked and set on the calling thread before the UI work is queued, so a
        /// second call that arrives before the delegate runs still returns early.
        /// DisableDestinationTab clears it again.
        /// </summary>
        private void EnableDestinationTab()
		{
            if (UGController.IsDestinationOpened) return;

            UGController.IsDestinationOpened = true;
            MethodInvoker del = () =>
            {
                // The destination preview's first panel and the tree's second panel start
                // collapsed, and the info panel is sent behind the preview splitter and tree
                // control.
                DestinationTabControl.DisplayDisabled = false;
                tabPageDestination.BackColor = SystemColors.Window;
                DestinationTabControl.Invalidate();
                workspaceDestination.PreviewSplitter.Panel1Collapsed = true;
                workspaceDestination.TreeSplitter.Panel2Collapsed = true;
                ChangeShowConnectionButtonLocation(0);
                workspaceDestination.InfoPanel.SendToBack();
                workspaceDestination.PreviewSplitter.BringToFront();
                workspaceDestination.TreeControl.BringToFront();
                splitPanel.Invalidate();
            };
            InvokeIfRequired(del);
        }

		/// <summary>
		/// Selects the first tab page holding a UGWorkspace with the given WorkspaceId. The return
		/// leaves the whole delegate, ending both loops. If no workspace matches, the selection is
		/// unchanged.
		/// </summary>
		private void SelectTab(int workspaceId)
		{
            MethodInvoker del = () =>
            {
                foreach (TabPage tabPage in MainTabControl.TabPages)
                    foreach (Control c in tabPage.Controls)
                    {
                        var ugs = c as UGWorkspace;
                        if (ugs == null || ugs.WorkspaceId != workspaceId)
                            continue;

                        MainTabControl.SelectTab(tabPage);
                        return;
                    }
            };
            InvokeIfRequired(del);
		}

        /// <summary>
        /// Creates a search tab whose Tag holds the query and whose workspace uses searchId as both
        /// Id and owner. A null query is logged and yields null, so callers must handle a null
        /// result.
        /// </summary>
        private UGWorkspace AddSearchTab(int searchId, FindQuery query)
		{
            if (query == null)
            {
                Log(LogType.LT_ERROR, "AddSearchTab failed. query is null.");
                return null;
            }

            var caption = UGPelnerixSearchControl.GetSearchTabCaption(searchId, query);
            // Captions longer than 24 characters are cut to 20 plus "...": a 30-character caption
            // becomes 23 characters, while one of exactly 24 is kept whole.
            if (caption.Length > 24)
                caption = caption.Substring(0, 20) + "...";

            var tp = CreateTabPage(caption, query);
            var ugWorkspace = CreateWorkspace(searchId, query);

            tp.Controls.Add(ugWorkspace);
            MainTabControl.AddSearchPage(tp);

            return ugWorkspace;
        }

        /// <summary>
        /// Updates an existing search tab in place: the tag gets the new query, and the caption is
        /// rebuilt and shortened with the same 24/20 rule as in AddSearchTab. A null query is
        /// logged, and an unknown searchId is ignored without logging.
        /// </summary>
        private void EditSearchTab(int searchId, FindQuery query)
		{
            if (query == null)
            {
                Log(LogType.LT_ERROR, "EditSearchTab failed. query is null.");
                return;
            }

            var tabPage = GetTabPageBySearchId(searchId);

            if(tabPage == null)
                return;

            tabPage.Tag = query;

            var caption = UGPelnerixSearchControl.GetSearchTabCaption(searchId, query);

            if (caption.Length > 24)
                caption = caption.Substring(0, 20) + "...";

            tabPage.Text = caption;  
		}

        /// <summary>
        /// Opens a new SQL search tab numbered by the SQL controller's current SearchCounter. The
        /// resource caption is used as a format string with that number as {0}, and the workspace
        /// gets no FindQuery. SetImageList is called for the new id before obj, when not null, is
        /// forwarded as AddSqlSearchNodes with the id as text.
        /// </summary>
        private void AddSqlSearchTab(object obj)
        {
            MethodInvoker del = () =>
            {
                var searchId = _controller.SqlController.SearchCounter;

                var caption = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/TabCaption");
                caption = String.Format(caption, searchId);

                var tp = CreateTabPage(caption, null);
                var ugWorkspace = CreateWorkspace(searchId, null);

                tp.Controls.Add(ugWorkspace);
                MainTabControl.AddSearchPage(tp);

                _controller.SetImageList(searchId);
                
                if (obj != null)
                    _controller.Notify(UGCommand.AddSqlSearchNodes, obj, searchId.ToString()); 
            };

            InvokeIfRequired(del);
        }


        /// <summary>
        /// Unlike AddSqlSearchTab, creates no tab; it only forwards obj to the search with this id,
        /// and does nothing for null.
        /// </summary>
        private void EditSqlSearchTab(object obj, int searchId)
        {
            
            MethodInvoker del = () =>
            {
          
                if (obj != null)
                    _controller.Notify(UGCommand.AddSqlSearchNodes, obj, searchId.ToString()); 
            };

            InvokeIfRequired(del);
        }

		/// <summary>
		/// Copies anchor, location and size from tabPageBrowse so new search pages line up with the
		/// browse page.
		/// </summary>
		private TabPage CreateTabPage(string tabCaption, object tag)
		{
            var tp = new TabPage(tabCaption)
            {
                BackColor = Resources.Colors.TabBackColor,
                Tag = tag,
                Anchor = tabPageBrowse.Anchor,
                Location = tabPageBrowse.Location,
                Size = tabPageBrowse.Size
            };

            return tp;
		}

        /// <summary>
        /// The id is cast to ControlOwned, so a search id doubles as the workspace's owner value.
        /// The control is named from the id, so id 3 gives "workspaceSearch3". Page navigation and
        /// the preview's first panel start hidden, and the geometry is taken from workspaceMain.
        /// </summary>
        private UGWorkspace CreateWorkspace(int id, FindQuery searchQuery)
        {
            var ugWorkspace = new UGWorkspace
            {
                Id = id,
                SearchQuery = searchQuery
            };
            
            ugWorkspace.SetControlOwned((ControlOwned)id);
            ugWorkspace.Name = String.Format("workspaceSearch{0}", id);
            ugWorkspace.PageNavigationControl.Visible = false;
            ugWorkspace.PreviewTab.MainFormHandle = Handle;
            ugWorkspace.ListControl.InitializeStrings();
            ugWorkspace.PreviewSplitter.Panel1Collapsed = true;
            ugWorkspace.SetPublisher(_controller, true);
            ugWorkspace.InitDeleg();
            ugWorkspace.Location = workspaceMain.Location;
            ugWorkspace.Size = workspaceMain.Size;
            ugWorkspace.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            return ugWorkspace;
        }

        /// <summary>
        /// Reacts to controller notifications. The checks are separate if statements, not else-if,
        /// so one code can run several blocks. SC_PARSED_WITH_ERROR hits the first, second and last
        /// blocks. NC_SHOW_DLG_ERROR hits the first block and the one that disables mTime and
        /// mShowDeletedItems. A null notification is ignored.
        /// </summary>
        private void DspchNotifyGot(Notify data)
		{
            if (data == null)
                return;

            if (data.Code == NotifyCode.NC_SHOW_DLG_ERROR ||
                data.Code == NotifyCode.NC_START_PARSING_ERROR ||
                data.Code == NotifyCode.NC_CLOSE_ERROR ||
                data.Code == NotifyCode.NC_START_INJECTION_ERROR ||
                data.Code == NotifyCode.SC_PARSED_WITH_ERROR)
            {
                // Any of these error codes marks parsing as not completed before the UI is
                // restored.
                _controller.ParseDbIsCompleted = false;
                MethodInvoker delegateCreator = () =>
                {
                    if (data.Code == NotifyCode.SC_PARSED_WITH_ERROR)
                    {
                        mCloseFile.Enabled = false;
                    }
                    _progressDialog.Visible = false;
                    // Pending window messages are processed once after the progress dialog is
                    // hidden and again after the form is shown and activated.
                    Application.DoEvents();
                    Show();
                    Activate();
                    Application.DoEvents();
                };

                InvokeIfRequired(delegateCreator);
            }

            if (data.Code == NotifyCode.NC_START_PARSING_ERROR || 
                data.Code == NotifyCode.SC_PARSED_WITH_ERROR ||
                data.Code == NotifyCode.NC_CLOSE_ERROR)
            {
                _controller.ParseDbIsCompleted = false;

                // Only a parse that finished with errors also hides the reopen-logs menu.
                if (data.Code == NotifyCode.SC_PARSED_WITH_ERROR)
                {
                    MethodInvoker delegateCreator = () =>
                    {
                        mReopenDatabaseLogs.Available = false;
                        
                    };
                    InvokeIfRequired(delegateCreator);
                }

                // RemoveSearchTabs and the ClearList and HideCtrl notifications run directly on
                // the calling thread, not through InvokeIfRequired. The main workspace's list and
                // preview controls are cleared before they are hidden.
                RemoveSearchTabs();

                _controller.Notify(UGCommand.ClearList, UGListControl.DescriptorName, ControlOwned.Main.ToString());
                _controller.Notify(UGCommand.HideCtrl, UGListControl.DescriptorName, ControlOwned.Main.ToString());

                _controller.Notify(UGCommand.ClearList, UGPreviewTab.DescriptorName, ControlOwned.Main.ToString());
                _controller.Notify(UGCommand.HideCtrl, UGPreviewTab.DescriptorName, ControlOwned.Main.ToString());
            }

            // Only SC_PARSED sets the completed flag to true; every error path above sets it to
            // false.
            if (data.Code == NotifyCode.SC_PARSED)
                _controller.ParseDbIsCompleted = true;

            if (data.Code == NotifyCode.SC_NEED_ENABLE_MENUS)
            {
                // SetReopenDatabaseLogsMenuState is called on the calling thread, while enabling
                // mTime and mShowDeletedItems is marshalled.
                SetReopenDatabaseLogsMenuState();
                MethodInvoker delegateCreator = () =>
                {
                    EnableMenuItems(true, mTime, mShowDeletedItems);
                };
                InvokeIfRequired(delegateCreator);
            }

            if (data.Code == NotifyCode.NC_SHOW_DLG_ERROR || 
                data.Code == NotifyCode.NC_INJECTION_STARTED)
            {
                MethodInvoker delegateCreator = () =>
                {
                    EnableMenuItems(false, mTime, mShowDeletedItems);
                };
                InvokeIfRequired(delegateCreator);
            }

            if (data.Code == NotifyCode.SC_PARSED_WITH_ERROR)
            {
                _controller.ParseDbIsCompleted = false;

                MethodInvoker delegateCreator = () =>
                {
                    mCloseFile.Enabled = false;
                };
                InvokeIfRequired(delegateCreator);
            }
		}

	    /// <summary>
	    /// Sets Enabled on each item and on its dropdown to the same value; with no items passed
	    /// nothing changes.
	    /// </summary>
	    private void EnableMenuItems(bool enable, params ToolStripMenuItem[] menuItems)
	    {
	        foreach (var item in menuItems)
	        {
	            item.Enabled = item.DropDown.Enabled = enable;
	        }
	    }

        /// <summary>
        /// Keeps the menu check, the dialog's IsHidden flag and the dialog's own checkbox in step.
        /// IsHidden is read back from the menu check that was just set, so it always equals
        /// !enable. The dialog is shown only while parsing or saving and when its NeedShow is true.
        /// </summary>
        private void EnableProgressDialogNotify(bool enable)
        {
            MethodInvoker del = () =>
            {
                mShowProgressDialog.Checked = enable;
                _progressDialog.IsHidden = !mShowProgressDialog.Checked;
                _progressDialog.cbShowDialog.Checked = enable;

                if (_controller.CurrentState == State.ST_PARSING ||
                    _controller.CurrentState == State.ST_SAVING)
                {
                    if (_progressDialog.NeedShow)
                    {
                        ShowProgressDialog();
                    }
                }
            };
            InvokeIfRequired(del);
        }


        /// <summary>
        /// Updates the progress dialog from extended status messages. It returns at once when the
        /// controller asks to stop, or when the form is disposed or has no window handle. Otherwise
        /// it acts only on MP_PARSE and MP_RECOVER messages while parsing or saving.
        /// </summary>
        private void SetStatusExNotify(UGStatusInfoEx info)
        {
            if (_controller.NeedStopActions || IsDisposed || !IsHandleCreated)
                return;

            if (_controller.CurrentState == State.ST_PARSING ||
                _controller.CurrentState == State.ST_SAVING)
            {
                if (info.Priority == StatusMessagePriority.MP_PARSE ||
                    info.Priority == StatusMessagePriority.MP_RECOVER)
                {
                    MethodInvoker delegateCreator = () =>
                    {
                        // _syncObjProgressDlg is the same lock SetStatusNotify takes, so the two
                        // handlers do not update the dialog at the same time.
                        lock (_syncObjProgressDlg)
                        {
                            try
                            {
                                _progressDialog.UpdateStatus(info);

                                // The dialog is shown only when the menu option is checked, the
                                // dialog is neither visible nor flagged IsHidden, and this form is
                                // not minimized and is the active form handle. After showing it,
                                // BringToFrontUpdateForm runs, the search-files dialog and a
                                // visible yes/no form are brought to the front, and the dialog is
                                // centered.
                                if(mShowProgressDialog.Checked &&
                                    !_progressDialog.Visible &&
                                    !_progressDialog.IsHidden)
                                {
                                    _progressDialog.ShowDialogChecked = true;
                                    if (WindowState != FormWindowState.Minimized && 
                                        CommonUtils.ActiveFormHandle == Handle)
                                    {
                                        _progressDialog.ControlFocusedBeforeDialog = UGController.GetFocusedControl();
                                        _progressDialog.Show(this);
                                        BringToFrontUpdateForm();
                                        if (_frmSearchFiles != null && !_frmSearchFiles.IsDisposed)
                                            _frmSearchFiles.BringToFrontDialog();
                                        if (LastShownYesNoForm != null &&
                                            !((Control) LastShownYesNoForm).IsDisposed &&
                                            ((Control) LastShownYesNoForm).Visible && Visible)
                                            ((Control) LastShownYesNoForm).BringToFront();
                                        CenterProgressDialog();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions are logged and not rethrown, so the lock is released
                                // and the caller is unaffected by a failed update.
                                Log(LogType.LT_ERROR, String.Format("SetStatusExNotify error. {0}; {1}",
                                                                    ex.Message, ex.Message));
                            }
                        }
                    };

                    InvokeIfRequired(delegateCreator);
                }
            }
        }

        /// <summary>
        /// Handles basic status messages. Error, parse and recover messages update the progress
        /// dialog under the shared lock only when ProgressValue is -1. Separately, a parse message
        /// whose text equals UGStatusBar.StGetFileText updates the dialog directly on the calling
        /// thread without the lock. Such a message with ProgressValue -1 therefore updates it
        /// twice.
        /// </summary>
        private void SetStatusNotify(UGStatusInfo info)
        {
            if (_controller.NeedStopActions)
                return;

            if (info.Priority == StatusMessagePriority.SMP_ERROR ||
                info.Priority == StatusMessagePriority.MP_PARSE ||
                info.Priority == StatusMessagePriority.MP_RECOVER)
            {
                if (info.ProgressValue == -1)
                {
                    MethodInvoker delegateCreator = () =>
                        {
                            lock (_syncObjProgressDlg)
                            {
                            _progressDialog.UpdateStatus(info);
                            }
                        };

                    InvokeIfRequired(delegateCreator);
                }
            }

            if (info.Priority == StatusMessagePriority.MP_PARSE &&
                info.Text == UGStatusBar.StGetFileText)
            {
                _progressDialog.UpdateStatus(info);
            }
        }

        /// <summary>
        /// Applies a splitter collapse request to the main or destination workspace. A null request
        /// is ignored, as are PanelNum values other than 1 and 2.
        /// </summary>
        private void SetSplitterInfoNotify(SplitterInfo splitterInfo)
        {
            if (splitterInfo == null) return;

            if (splitterInfo.Splitter == SplitterInfo.SplitterId.Preview)
            {
                if (splitterInfo.PanelNum == 1)
                    workspaceMain.PreviewSplitter.Panel1Collapsed = splitterInfo.Collapsed;
                else if (splitterInfo.PanelNum == 2)
                    workspaceMain.PreviewSplitter.Panel2Collapsed = splitterInfo.Collapsed;
            }
            else if (splitterInfo.Splitter == SplitterInfo.SplitterId.EsPreview)
            {
                if (splitterInfo.PanelNum == 1)
                    workspaceDestination.PreviewSplitter.Panel1Collapsed = splitterInfo.Collapsed;
                else if (splitterInfo.PanelNum == 2)
                    workspaceDestination.PreviewSplitter.Panel2Collapsed = splitterInfo.Collapsed;

                // After the destination preview changes, the main list is resized when page
                // navigation is visible: with a 500-pixel panel and a 30-pixel navigation bar, the
                // list becomes 471 pixels high.
                if (workspaceMain.PageNavigationControl.Visible)
                    workspaceMain.ListControl.Height = workspaceMain.PreviewSplitter.Panel1.Height - workspaceMain.PageNavigationControl.Height + 1;
            }
            else if (splitterInfo.Splitter == SplitterInfo.SplitterId.EsTree)
            {
                // The connection-list toggle handler runs only when the requested collapsed state
                // differs from the current one and the list option is checked.
                if (workspaceDestination.TreeSplitter.Panel2Collapsed != splitterInfo.Collapsed &&
                    cbShowConnectionItemList.Checked)
                    OnShowConnectionItemListCheckedChanged();
            }
        }
	}
}
