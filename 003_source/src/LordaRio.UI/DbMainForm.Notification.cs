/*
 * Routes commands from the controller to the main form. Notification takes a UGCommand, a payload
 * whose type depends on the command, and an optional target element string. It casts the payload
 * and updates menus, the progress dialog, tabs, workspaces and connection dialogs, often through
 * InvokeIfRequired so the control changes run on the UI thread. Exceptions thrown inside any
 * branch are written to the file log and not rethrown, so the caller keeps running.
 * InitializeStrings fills the menu-text fields from resources, and DisableMenuItem greys out a
 * menu and hides its submenu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using UiCommon.src;

namespace LordaRio.UI {
	public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm {
		/// <summary>
		/// Reads each menu caption by its resource path and keeps it in a field for later use; only
		/// the tooltip gets the literal " (Ctrl+R)" appended after the resource text.
		/// </summary>
		private void InitializeStrings() {
			SetFormCaption();
			_openFileText = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/OpenFile");
			_openLogFolderText = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/OpenLogFolder");
			_exitText = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/Exit");
			toolTip.SetToolTip(cbShowConnectionItemList, ProductManager.ReadResource("App/Strings/ESStrings/ShowItemListAndPreview") + " (Ctrl+R)");
		}

		/// <summary>
		/// Direct casts such as (bool) obj throw if the payload has the wrong type or is null for a
		/// value type, and the outer catch logs that; "as" casts give null instead. The toElement
		/// string is read as an enum name in some branches and as a number in others.
		/// </summary>
		public void Notification(UGCommand command, object obj, string toElement = "") {
			try {
				switch (command) {
					case UGCommand.ControllerInitialized:
				        InvokeIfRequired(() => { 
					        _controller.UpdateLiveServerMode(); 
				        });
						break;
					// An empty toElement counts as the main form, so only empty, Main or
					// Destination targets are applied here; any other target returns without doing
					// anything.
					case UGCommand.SetSplitterInfo:
						if (!string.IsNullOrEmpty(toElement) && toElement != ControlOwned.Main.ToString() &&
							toElement != ControlOwned.Destination.ToString())
							return;
						// If obj is not a SplitterInfo this is null, and the null is passed on
						// unchecked.
						var splitterInfo = obj as SplitterInfo;
						InvokeIfRequired(() => {
				            SetSplitterInfoNotify(splitterInfo);
						});
						break;
					case UGCommand.ReOpenFile:
					case UGCommand.OpenFile:
						var fileName = obj as string;
						OpenFileNotify(fileName);
						
						// OpenFile and ReOpenFile share this path: after the file opens, the
						// search counter is refreshed and the reopen-with-logs menu item is
						// removed from the menu.
						_controller.SqlController.RefreshSearchCounter();
						mReopenDatabaseLogs.Available = false;

						break;
					case UGCommand.EnableReloadFile:
						var enable = (bool) obj;
						EnableFileReload(enable);
						break;
					case UGCommand.SetStatusProgressDialog:
					case UGCommand.SetStatus:
						var ugStatusInfo = (UGStatusInfo) obj;
						SetStatusNotify(ugStatusInfo);
						break;
					case UGCommand.ReInitProgress:
						// The dialog's hidden state follows the "show progress dialog" menu check,
						// so unchecking it keeps progress silent.
						_progressDialog.IsHidden = !mShowProgressDialog.Checked;
						break;
					case UGCommand.SetStatusEx:
						var ugStatusInfoEx = (UGStatusInfoEx) obj;
						SetStatusExNotify(ugStatusInfoEx);
						break;
					case UGCommand.SendTimerTime:
						var timeSpan = (TimeSpan) obj;
						// Timer ticks that arrive while no progress dialog exists are dropped.
						if (_progressDialog != null)
							_progressDialog.UpdateTime(timeSpan);
						break;
					case UGCommand.EnableProgressDialog:
						var enabled = (bool) obj;
						EnableProgressDialogNotify(enabled);
						break;
					case UGCommand.EnableNotificationPanel:
					    var notificationPanelEnabled = (bool) obj;
				        InvokeIfRequired(() => {
				            mShowNotificationPanel.Checked = notificationPanelEnabled;
				            // The menu check and the collapsed Panel2 are set together so the
				            // notification panel and its toggle always agree.
				            splitMessages.Panel2Collapsed = !notificationPanelEnabled;
				        });
				        break;
					case UGCommand.ShowNotificationPanel:
				        InvokeIfRequired(() => {
				            mShowNotificationPanel.Checked = true;
				            splitMessages.Panel2Collapsed = false;
				        });
						break;
					case UGCommand.DspchNotifyGot:
						var notify = (AsyncClient.DataTypes.Full.Notify) obj;
						DspchNotifyGot(notify);
						break;
					case UGCommand.HideForm:
						// Hides both the main window and the progress dialog, each only if it is
						// currently shown.
						if (Visible)
							Hide();
						if (_progressDialog.Visible)
							_progressDialog.Hide();
						break;
					case UGCommand.SetInitializingStatus:
						_progressDialog.SetInitializingStatus();
						break;
					case UGCommand.EnableHotkeys:
						var value = (bool) obj;
						if (value) _hotKeys.EnableHotkeys();
						else _hotKeys.DisableHotkeys();
						break;
					case UGCommand.SaveAndFlushSettings:
						SaveAndFlushSettings();
						break;
					case UGCommand.SetActiveControl:
						var control = (Control) obj;
						try {
							// A break inside this try leaves the switch, so controls that belong
							// to another form, or the form itself, are ignored. Hidden or disabled
							// controls are skipped, and any failure is logged here instead of
							// reaching the outer catch.
							if (control == this || !(Contains(control)))
								break;
							if (control.Visible && control.Enabled) {
								ActiveControl = control;
								control.Select();
							}
						}
						catch (Exception ex) {
							Logger.Log(LogType.FileOnly, "SetActiveControl failed. " + ex.Message, false);
						}
						break;
					case UGCommand.PstEncodingChanged:
						var pstEncoding = (UGController.PstEncodings) obj;
						var isUnicode = pstEncoding == UGController.PstEncodings.Unicode;
						PSTUnicode.Checked = isUnicode;
						// Derived from the first checkbox so exactly one of the Unicode and ANSI
						// items is checked.
						PSTAnsi.Checked = !PSTUnicode.Checked;
						break;
					case UGCommand.AddSearchTab:
						// The NotifyArgs payload carries the target workspace id and, in Data, the
						// FindQuery for the new tab.
						var parametersForAddNotify = (NotifyArgs) obj;
						var workspaceIdForAdd = parametersForAddNotify.WorkspaceId;
						var queryForAdd = (AsyncClient.DataTypes.Full.FindQuery) parametersForAddNotify.Data;
						AddSearchTab(workspaceIdForAdd, queryForAdd);
						break;
					case UGCommand.EditSearchTab:
						var parametersForEditNotify = (NotifyArgs) obj;
						var workspaceIdForEdit = parametersForEditNotify.WorkspaceId;
						var queryForEdit = (AsyncClient.DataTypes.Full.FindQuery) parametersForEditNotify.Data;
						EditSearchTab(workspaceIdForEdit, queryForEdit);
						break;
					case UGCommand.AddSqlSearchTab:
						// The raw payload is passed through uncast; AddSqlSearchTab decides its
						// shape.
						AddSqlSearchTab(obj);
						break;
					case UGCommand.EditSqlSearchTab:
						var parametersForEditSqlNotify = (NotifyArgs) obj;
						EditSqlSearchTab(parametersForEditSqlNotify.Data, parametersForEditSqlNotify.WorkspaceId);
						break;
					case UGCommand.SelectTab:
						var controlOwned = (int) obj;
						SelectTab(controlOwned);
						break;
					case UGCommand.EnableDestinationTab:
						EnableDestinationTab();
						break;
					case UGCommand.ShowTreeDialog:
						// The tree dialog is shown only when the target is Destination; every
						// other target returns early.
						if (toElement != ControlOwned.Destination.ToString())
							return;
						ShowDestinationDialog();
						break;
					case UGCommand.OnConnected:
						var connectInfo = (ConnectInfo) obj;
						OnConnectedNotify(connectInfo);
						break;
					case UGCommand.LoadConnectionInfo:
						var drConnectInfo = (ConnectInfo) obj;
						LoadConnectionInfo(drConnectInfo);
						break;
					case UGCommand.ConnectToSavedConnection:
						var connection = (ConnectInfo) obj;
						// Exchange connections to outlook.office365.com, matched without regard to
						// case, open the Office 365 dialog, and other Exchange hosts open the
						// standard one. SQL Server connections open the SQL dialog, and any other
						// injection type opens nothing. All are modal and owned by this form.
						if (connection.InjectionType == Common.InjectionTypes.Exchange) {
						    if (string.Equals(connection.Host, "outlook.office365.com", StringComparison.OrdinalIgnoreCase)) {
                                var connectOffice365Form10 = new ConnectO365Form(_controller, Icon, connection);
                                connectOffice365Form10.ShowDialog(this);
						    }
						    else {
						        var connectForm = new ConnectEsForm(_controller, Icon, connection); 
						        connectForm.ShowDialog(this);
						    }
							
						}
						else if (connection.InjectionType == Common.InjectionTypes.SQLServer) {
							var connectForm = new ConnectSqlForm(_controller, connection);
							connectForm.ShowDialog(this);
						}
						break;
					case UGCommand.RemoveSavedConnection:
						var removeConnection = (ConnectInfo) obj;
						RemoveSavedConnections(removeConnection);
						break;
					case UGCommand.SetShowMailboxMismatch:
						var showhide = (bool) obj;
						mShowMailboxMismatchWarning.Checked = showhide;
						break;
					case UGCommand.SetShowRemoveFolderWarning:
						var visible = (bool) obj;
						mShowRemoveFolderWarning.Checked = visible;
						break;
					case UGCommand.ShowStandardInjectionForm:
						ShowStandardInjectionForm();
						break;
					case UGCommand.AddMailboxInfo:
						var mailboxXmlStruct = (MailboxXmlStruct) obj;
						AddMailboxInfo(mailboxXmlStruct.Mailbox, mailboxXmlStruct.XmlText);
						break;
					case UGCommand.EnableExportMode:
						var status = (bool) obj;
					    InvokeIfRequired(() => {
					        mAllowConnections.Enabled = status == false; //enable is other state 
					    });
						break;
					case UGCommand.ShowHelp:
						var page = (string) obj;
						ShowHelp(page);
						break;
					case UGCommand.ReloadRecentFiles:
						var fileToExclude = (string) obj;
						ReloadRecentFiles(fileToExclude);

						break;
					case UGCommand.DisconnectServers:
                        // The payload must be a List<ConnectInfo>, and each entry is disconnected
                        // in order.
                        var removeConnections = (List<ConnectInfo>) obj;
                        foreach (var connect in removeConnections) {
                            DisconnectConnection(connect); 
                        }
						break;
					case UGCommand.RequestMailboxes:
						RequestMailboxes();
						break;
					case UGCommand.CurrentStateChanged:
						InvokeIfRequired(() => {
							// The state cast runs inside the lambda, so on another thread a bad
							// payload fails during the invoke. Disconnect items stay enabled
							// unless saving is in progress during an injection, and Close File
							// needs both an idle state and a live client connection.
							var state = (State) obj;
							EnableMenuItems(_disconnectItemsList, state != State.ST_SAVING || !_controller.IsInjection);
							mCloseFile.Enabled = state == State.ST_NONE && _controller.Client.IsConnected;
							mHelpLM.Enabled = state == State.ST_NONE;
							mRemoveLogAndTempDatabase.Enabled = state == State.ST_NONE;
						});
						break;
					case UGCommand.CurrentDllChanged:
						SetMenuItemsByProduct();
						break;
					case UGCommand.CancelCurrentOperation:
						CancelCurrentOperation();
						break;
					case UGCommand.StartDialogCloseAnimation:
						_progressDialog.StartCloseAnimation();
						break;
					case UGCommand.SaveCurrentPageQuery:
						var query = (AsyncClient.DataTypes.Full.FindQuery) obj;
						var workspace = GetActivePageWorkspace();
						workspace.SearchQuery = query;
						break;
					case UGCommand.SearchQueryChanged:
						var searchQuery = (AsyncClient.DataTypes.Full.FindQuery) obj;
						// When no page is active the query is not stored.
						var activePageWorkspace = GetActivePageWorkspace();
						if (activePageWorkspace != null) {
							activePageWorkspace.SearchQuery = searchQuery;
						}
						break;
					case UGCommand.DisconnectEsTreeControlClick:
						var workSourceToDisconnectId = (AsyncClient.DataTypes.Full.ObjId) obj;
						var connectInfoForDisconnect = new List<ConnectInfo>();
						// Menu items whose Tag is not a ConnectInfo, such as separators, are
						// skipped. A connection matches when its main source node or server node
						// equals the clicked id, so one click can disconnect several entries.
						// Matches are gathered first and disconnected afterwards.
						for (var i = 0; i < mNewConnection.DropDownItems.Count; i++) {
							var menuItem = mNewConnection.DropDownItems[i] as ToolStripMenuItem;
							if (menuItem == null || menuItem.Tag == null || !(menuItem.Tag is ConnectInfo))
								continue;
							var itemConnectInfo = (ConnectInfo)menuItem.Tag;
							if (itemConnectInfo.MainSourceNode == workSourceToDisconnectId ||
							    itemConnectInfo.ServerNode == workSourceToDisconnectId) {
								connectInfoForDisconnect.Add(itemConnectInfo);
							}
						}
						foreach (var connetbitem in connectInfoForDisconnect) {
							DisconnectConnection(connetbitem);
						}
						break;

					case UGCommand.DisableRecentMenu:
						// The payload goes straight into Enabled, so true enables the Recent menu
						// and false disables it.
						menuRecent.Enabled = (bool) obj;
						break;
					case UGCommand.SetLastShownYesNoForm:
						LastShownYesNoForm = (UGYesNoForm) obj;
						break;
					case UGCommand.FocusTree:
						// toElement must be a ControlOwned name, such as "Main"; an empty or
						// unknown name makes Enum.Parse throw, and the outer catch logs it. Focus
						// is not moved to the tree while a search inside the tree is active.
						var ws = GetWorkspace((int) Enum.Parse(typeof (ControlOwned), toElement));
						if (ws == null)
							break;
						if (ws.TreeControl.IsSearchInTree)
							break;
						ws.TreeControl.NodeTree.Select();
						break;
					case UGCommand.FocusItemList:
						var workspaceFileTab = GetWorkspace((int) Enum.Parse(typeof (ControlOwned), toElement));
						if (workspaceFileTab == null)
							break;
						workspaceFileTab.ListControl.ItemList.Focus();
						break;
					case UGCommand.FocusPreviewTab:
						var workSpace = GetWorkspace((int) Enum.Parse(typeof (ControlOwned), toElement));
						if (workSpace == null)
							break;
						workSpace.PreviewTab.Focus();
						break;
					case UGCommand.RequestPassword:
						InvokeIfRequired(() => {
							var form = new RequestPasswordForm(_controller, Icon) {
							    StartPosition = FormStartPosition.CenterParent
							};
							// This counts as a wrong password when a password was already set and
							// the last file that asked for one is the file now open.
							var wrongPasswordEntered = !string.IsNullOrEmpty(_controller.LastRequestedPasswordFileName) &&
							                           _controller.LastRequestedPasswordFileName == _controller.FileName &&
							                           !string.IsNullOrEmpty(_controller.PstPassword);
							if (wrongPasswordEntered) {
								form.ShowIncorrectPasswordMsg();
							}
							// OK stores the entered password and sets the reopen flag; cancel
							// clears both. In both cases the current file is closed.
							var result = form.ShowDialog(this);
							if (result == DialogResult.OK) {
								_controller.PstPassword = form.Password;
								_controller.ReopenPasswordProtectionPstAfterClose = true;
								_controller.CloseFile(false);
							}
							else {
								_controller.PstPassword = String.Empty;
								_controller.ReopenPasswordProtectionPstAfterClose = false;
								_controller.CloseFile(false);
							}
						});
						break;
					case UGCommand.SaveFocusedControlBeforeShowSearch:
						_focusedControlBeforeShowSearchForm = UGController.FocusedControl(this);
						break;
					case UGCommand.SearchFormClosed:
						if (_focusedControlBeforeShowSearchForm == null)
							break;
						// The prevent-show-search flag is raised only around the Focus call. The
						// saved control is then cleared, so a second SearchFormClosed does
						// nothing.
						_controller.Notify(UGCommand.SetPreventShowSearchFlag, true);
						_focusedControlBeforeShowSearchForm.Focus();
						_controller.Notify(UGCommand.SetPreventShowSearchFlag, false);
						_focusedControlBeforeShowSearchForm = null;
						break;
					case UGCommand.SetCreateMailboxStatus:
						_progressDialog.SetCreateMailboxStatus();
						break;
					case UGCommand.ReopenDatabaseWithLogs:
						ReopenDatabaseWithLogs();
						break;
					case UGCommand.FileExtensionChanged:
						SetSaveFileText();
						break;
					case UGCommand.SetUpdateFormOwner:
						SetUpdateFormOwner();
						break;
					case UGCommand.BringToFrontUpdateForm:
						BringToFrontUpdateForm();
						break;
					case UGCommand.SetLiveServerMode:
						var mode = (LiveServerMode) obj;
						SetLiveServerMode(mode);
						break;
					case UGCommand.SetTabCaption:
						var tabCaption = (string) obj;
						// Here toElement is a numeric string; Convert.ToInt32 turns null into 0
						// and throws on an empty or non-numeric value.
						var tabPage = GetTabPageByControlOwned(Convert.ToInt32(toElement));
						if (tabPage != null) {
						    InvokeIfRequired(() => {
						        tabPage.Text = tabCaption;
						    });
						}
						break;
					case UGCommand.UpdateSearchTabFoundCount:
						// The payload is the total page count that SetSearchTabCaption shows on
						// the search tab of the workspace named by the numeric toElement.
						var totalPages = (int)obj;
						var workspace2 = GetWorkspace(Convert.ToInt32(toElement));
						if (workspace2 == null)
							break;
						SetSearchTabCaption(workspace2, totalPages);
						break;
					case UGCommand.CloseDemoBanner:
						demoBanner.Visible = false;
					    break;
                default:
                        break;
				}
			}
			catch (Exception ex) {
				// The command name, message and stack trace go to the file log only, and the
				// exception is swallowed.
				Log(LogType.FileOnly, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
			}
		}

		/// <summary>
		/// The item itself stays visible but greyed out, while each submenu entry is set to
		/// Available = false so it drops out of the menu layout.
		/// </summary>
		private void DisableMenuItem(ToolStripMenuItem item) {
			item.Enabled = false;
			if (item.DropDown == null)
				return;
			foreach (ToolStripMenuItem menuItem in item.DropDown.Items)
				menuItem.Available = false;
		}
	}
}
