/*
 * Builds and wires the application's main window, which shows a main workspace on the Browse tab
 * and a destination workspace in a split panel beside it. The constructor runs in a fixed order:
 * it measures DPI, builds the designer controls, then settles the license through
 * InitializeLicense and CheckLicense, which fill _license, _keyWorker, IsLicenseInvalid and
 * LicenseError. An invalid license ends construction early. Otherwise it creates the shared
 * UGController, hot keys, menus, workspaces, colours and a thread keyboard hook. The hook feeds
 * plain key presses to the current list control's filter. A removed tab has its workspace
 * cancelled, its messages disabled and the workspace disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using LordaRio.Protection;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using Microsoft.API;
using Microsoft.Win32;
using Szotar.WindowsForms;
using UiCommon.src;

namespace LordaRio.UI
{
	public partial class DbMainForm : Form, LordaRio.UI.UserControls.IContainer, IMessageFilter, IAutoUpdateMainForm
	{
		private const string DirectInjectionModeStandard = "Standard";

		private const string DirectInjectionModeAll = "All";

		/// <summary>
		/// Keeps the hook delegate reachable for the life of the form. The native hook set in the
		/// constructor holds only a function pointer, so without this reference the delegate could
		/// be garbage collected while Windows still calls it.
		/// </summary>
		private HookProc _keyboardHook;

		private UGController _controller;

		private UGHotKeys _hotKeys;

		private IKey _keyWorker;

		public UserForms.UGYesNoForm LastShownYesNoForm;

		/// <summary>
		/// Format mask for the window caption. Its three placeholders are filled elsewhere, and the
		/// second follows the word Version.
		/// </summary>
		private string _mainWindowCaptionMask = "{0} - Version {1} - {2}";

		private readonly object _syncObjProgressDlg = new object();

		private readonly UGProgressDialog _progressDialog = new UGProgressDialog();

		/// <summary>
		/// The ampersand makes the next letter the menu access key, so this shows as "Open file"
		/// with O underlined and reachable by Alt+O.
		/// </summary>
		private string _openFileText = "&Open file";

		private string _openLogFolderText = "O&pen log folder";

		private string _exitText = "E&xit";

		private LordaRio.UI.UserControls.UGTreeControl _searchDialogTree;

		private readonly LordaRio.UI.UserControls.UGTreeControl _destinationDialogTree = new LordaRio.UI.UserControls.UGTreeControl();

		private StandardInjectionForm _frmStandardInjection;

		private SearchFilesForm _frmSearchFiles;

		private Icon _bigIcon;

		private Icon _smallIcon;

		private bool _isSplitPanelMoving;

		private int _splitDbMouseXPosition;

		private bool _openAdminRoleAfterClose;

		private bool _restartApplicationAfterClose;

		private const int MaxSavedConnections = 10;

		private const string ClearTagString = "clear";

		private List<ToolStripMenuItem> _disconnectItemsList = new List<ToolStripMenuItem>();

		/// <summary>
		/// Starts at -1 rather than a real splitter distance.
		/// </summary>
		private int _splitDbDistanceBeforeCollapse = -1;

		private Control _ctrlFocusBeforeSplitter;

		private UGMenuItems _currentCancelOperation;

		private LordaRio.UI.Common.LicenseVersion _license;

		private List<ToolStripMenuItem> _connectedMenuItems = new List<ToolStripMenuItem>();

		private List<ToolStripMenuItem> _removeMenuItems = new List<ToolStripMenuItem>();

		private List<ToolStripMenuItem> _selectMenuItems = new List<ToolStripMenuItem>();

		private List<ToolStripMenuItem> _disconnectMenuItems = new List<ToolStripMenuItem>();

		private List<ToolStripMenuItem> _refreshMenuItems = new List<ToolStripMenuItem>();

		/// <summary>
		/// Starts true, so the first display of the connections can be told apart from later ones.
		/// </summary>
		private bool _firstShowingConnections = true;

		private Control _focusedControlBeforeShowSearchForm;

		private bool _autoUpdateEnable;

		private bool _showUpdaterResultMessageBox;

		private FormWindowState _previouseFormWindowState = FormWindowState.Normal;

		private LordaRio.UI.UserForms.SqlInjectionForm _sqlInjectionForm;

		private System.ComponentModel.IContainer components;

		private OpenFileDialog OpenFile;

		private ServiceButtons serviceButtons1;

		private UGStatusBar ugStatusBar1;

		private MenuStrip mainMenu1;

		private ToolStripMenuItemEx mFile;

		private ToolStripMenuItemEx mOpenFile;

		private ToolStripMenuItemEx mSaveFile;

		private ToolStripMenuItemEx mOpenLogFolder;

		private ToolStripMenuItemEx mRemoveLogAndTempDatabase;

		private ToolStripMenuItemEx mExit;

		private ToolStripMenuItemEx mOptions;

		private ToolStripMenuItemEx mHelp;

		private ToolStripMenuItemEx mHelpContents;

		private ToolStripMenuItemEx mHelpSupport;

		private ToolStripMenuItemEx mHelpWebsite;

		private ToolStripMenuItemEx mHelpLM;

		private ToolStripMenuItemEx mHelpAbout;

		private ToolStripMenuItemEx mHelpOrder;

		private Panel pMessages;

		private UGMessageControl ugMessageControl1;

		private UGSplitContainer splitMessages;

		private ToolStripMenuItemEx mReloadFile;

		private ToolStripMenuItemEx mShowProgressDialog;

		private ToolStripMenuItemEx mShowFilterPanel;

		private ToolStripMenuItemEx mShowNotificationPanel;

		private ToolStripMenuItemEx PSTEncoding;

		private ToolStripMenuItemEx PSTUnicode;

		private ToolStripMenuItemEx PSTAnsi;

		private ToolStripMenuItemEx Language;

		private ToolStripMenuItemEx mShowDeletedItems;

		private ToolStripMenuItemEx mShowOnlyNonDeleted;

		private ToolStripMenuItemEx mShowOnlyDeleted;

		private ToolStripMenuItemEx mShowBoth;

		private ToolStripMenuItemEx mTime;

		private ToolStripMenuItemEx mTimeLocal;

		private ToolStripMenuItemEx mTimeGmt;

		private LordaRio.UI.UserControls.UGTabControl MainTabControl;

		private TabPage tabPageBrowse;

		private LordaRio.UI.UserControls.UGWorkspace workspaceMain;

		private SplitContainer splitDBs;

		private LordaRio.UI.UserControls.UGTabControl DestinationTabControl;

		private TabPage tabPageDestination;

		private Panel splitPanel;

		private Panel borderPanel;

		private ToolStripMenuItemEx mNewConnection;

		private ToolStripMenuItemEx saveToES;

		private ToolStripMenuItemEx mAttachToEs;

		private ToolStripMenuItemEx mAttachToO365;

		private CheckBox cbShowConnectionItemList;

		private ToolStripMenuItemEx mShowMailboxMismatchWarning;

		private ToolStripMenuItemEx mShowRemoveFolderWarning;

		private ToolStripMenuItemEx mAllowConnections;

		private ToolStripMenuItemEx standardSaveToES;

		private ToolTip toolTip;

		private ToolStripMenuItemEx mCancelOperation;

		private ToolStripSeparator mSeparator3;

		private ToolStripSeparator menuItem24;

		private ToolStripSeparator menuItem27;

		private ToolStripSeparator menuItem29;

		private ToolStripSeparator mSeparator1;

		private ToolStripSeparator mSeparator2;

		private ToolStripSeparator sepAttachToO365;

		private ToolStripSeparator sepAttachToSql;

		private ToolStripSeparator sepRecentConnections;

		private ToolStripSeparator menuSeparatorRecent;

		private UGDemoBanner demoBanner;

		private ToolStripSeparator mRecentConnectionsSeparator;

		private ToolStripMenuItemEx menuRecent;

		private ToolStripMenuItemEx menuRecentEmpty;

		private ToolStripMenuItemEx DisconnectAll;

		private ToolStripMenuItemEx mRestorePrefix;

		private ToolStripMenuItemEx mRestorePrefixNo;

		private ToolStripMenuItemEx mRestorePrefixInjection;

		private ToolStripMenuItemEx mRestorePrefixPst;

		private ToolStripMenuItemEx mRestorePrefixBoth;

		private ToolStripMenuItemEx mCloseFile;

		private ToolStripMenuItemEx mSearchEDBs;

		private ToolStripMenuItemEx mRecentConnections;

		private ToolStripMenuItemEx mRecentEs;

		private ToolStripSeparator mRecentEsSeparator;

		private ToolStripMenuItemEx mRecentEsClear;

		private ToolStripMenuItemEx mRecentSql;

		private ToolStripSeparator mRecentSqlSeparator;

		private ToolStripMenuItemEx mRecentSqlClear;

		private ToolStripMenuItemEx mRecentConnectionsClear;

		private LordaRio.UI.UserControls.UGWorkspace workspaceDestination;

		private ToolStripMenuItemEx mUpdateOptions;

		private ToolStripMenuItemEx mDisableAutoUpdates;

		private ToolStripMenuItemEx mUpdateAutomatically;

		private ToolStripSeparator mUpdateOptionSeparator;

		private ToolStripMenuItemEx mCheckForUpdates;

		private ToolStripMenuItemEx mAttachToSqlServer;

		private ToolStripMenuItemEx mReopenDatabaseLogs;

		private ToolStripMenuItemEx mIncompleteMessages;

		private ToolStripMenuItemEx mIncompleteMessagesShow;

		private ToolStripMenuItemEx mIncompleteMessagesHide;

		private ToolStripMenuItemEx mCreateMailbox;

		private ToolStripSeparator sepDisconnect;

		private ToolStripMenuItem mSearchByAttachments;

		private ToolStripMenuItem mExtendedSearch;

		public bool IsLicenseInvalid { get; private set; }

		public KeyErrors LicenseError { get; private set; }

		/// <summary>
		/// Created on first use and reused afterwards. It is built with _controller, so it must
		/// only be read after the constructor has created the controller.
		/// </summary>
		private SqlInjectionForm SqlInjectionForm => _sqlInjectionForm ?? (_sqlInjectionForm = new SqlInjectionForm(_controller));

		public DbMainForm()
		{
			// DPI is read before InitializeComponent, so Program.DpiX, DpiY and ScaleFactor
			// already hold the screen values when the controls are built and scaled.
			StartPosition = FormStartPosition.CenterScreen;
			GetDpi();
			InitializeComponent();
			AttachEventHandlers();
			CenterToScreen();
			mainMenu1.Renderer = new ToolStripAeroRenderer(ToolbarTheme.Toolbar)
			{
				IsFlatMenuBar = ProductManager.CheckBooleanResource("Options/FlatMenuBar")
			};
			InitializeSearchDialogTree();
			// Registers this form as an IMessageFilter, so its filter sees messages from the
			// application's message loop before they reach their controls.
			Application.AddMessageFilter(this);
			Logger.LogCurrentProduct();
			ProductManager.LogFileDate(Application.ExecutablePath);
			string dllName = ProductManager.GetDllName();
			if (!string.IsNullOrEmpty(dllName))
			{
				ProductManager.LogFileDate(dllName);
			}
			Log(LogType.Info, "[DbMainForm]Creating main form...");
			// Reset before the license branches. The demo and custom-mode paths never change it,
			// so only InitializeLicense can set an error.
			LicenseError = KeyErrors.NoError;
			// There are three paths: custom license mode, the demo build, and a full license check
			// that may mark the license invalid.
			if (!ProductManager.UseCustomLicenseMode)
			{
				if (ProductManager.IsDemo)
				{
					_license = LordaRio.UI.Common.LicenseVersion.Demo;
				}
				else
				{
					InitializeLicense();
				}
			}
			else
			{
				_license = LordaRio.UI.Common.LicenseVersion.CustomMode;
			}
			// An invalid license stops construction here. The controller, hot keys, menus and
			// keyboard hook are then never set up, and the caller must check IsLicenseInvalid and
			// LicenseError.
			if (IsLicenseInvalid)
			{
				return;
			}
			Log(LogType.Info, "Creating controller...");
			try
			{
				// The controller receives the license as the integer value of the LicenseVersion
				// enum.
				_controller = new UGController(this)
				{
					License = (int)_license
				};
			}
			catch (Exception ex)
			{
				// Details of the construction failure go only to the log. The caller always
				// receives a DllNotFoundException with the product message.
				Log(LogType.Error, $"Error creating controller. {ex.Message}; {ex.StackTrace}");
				throw new DllNotFoundException(LordaRio.Resources.Errors.ProductDllNotFoundMessage);
			}
			InitializeDemoBanner();
			// Reading Handle creates the window handle if it does not exist yet, and the hot keys
			// are registered against that handle.
			_hotKeys = new UGHotKeys(Handle);
			_hotKeys.InitializeHotKeys();
			LoadIcon(ProductManager.InternalProductHandle);
			InitializeStrings();
			InitializeMenu();
			workspaceMain.PageNavigationControl.Visible = false;
			workspaceMain.PreviewTab.MainFormHandle = Handle;
			workspaceMain.PreviewSplitter.Panel1Collapsed = true;
			workspaceMain.BorderStyle = BorderStyle.None;
			workspaceDestination.PageNavigationControl.Visible = false;
			workspaceDestination.PreviewTab.MainFormHandle = Handle;
			workspaceDestination.PreviewSplitter.Panel1Collapsed = true;
			workspaceDestination.BorderStyle = BorderStyle.None;
			// The notification panel is shown first and collapsed below only if the menu item is
			// unchecked once settings have loaded.
			splitMessages.Panel2Collapsed = false;
			_progressDialog.SetController(_controller);
			LoadSettings();
			if (!mShowNotificationPanel.Checked)
			{
				splitMessages.Panel2Collapsed = true;
			}
			// Records this window's handle in the shared CommonUtils.ActiveFormHandle.
			CommonUtils.ActiveFormHandle = Handle;
			_keyboardHook = HookCallback;
			// A WH_KEYBOARD hook bound to the current thread id sees key messages for this UI
			// thread only, not system-wide.
			Win32.SetWindowsHookEx(HookType.WH_KEYBOARD, _keyboardHook, IntPtr.Zero, (int)Win32.GetCurrentThreadId());
			if (Program.IsFileOpenDisabled)
			{
				mOpenFile.Enabled = false;
			}
			// -1 clears the tab image; index 0 is set only when the product asks for a Browse tab
			// icon.
			tabPageBrowse.ImageIndex = -1;
			if (ProductManager.ShowBrowseTabIcon)
			{
				tabPageBrowse.ImageIndex = 0;
			}
			// With the banner panel, the form gets a fixed larger size and the service buttons
			// grow by their banner height.
			if (ProductManager.ShowBannerPanel)
			{
				Size = new Size(1074, 707);
				serviceButtons1.Height += serviceButtons1.BannerHeight;
			}
			// The destination controls are laid out before colours, fonts, scaling and position
			// are applied, and the injector logs are initialised only after the layout is
			// complete.
			LoadDestinationControls();
			SetServiceButtonsConnectionsMenu();
			SetColors();
			SetFontSetting();
			SetScalingOptions();
			CalculateFormLocation();
			InitializeDebugOptions();
			_controller.InitInjectorLogs();
			// Key renewal is attempted only when the product resource enables this authentication
			// option.
			if (ProductManager.CheckBooleanResource("Options/UseRMCAuthentication"))
			{
				UpdateLicenseKeyFromRmc();
			}
		}

		private void InitializeDebugOptions()
		{
			// Outside debug mode no debug menu is added.
			if (!UGStartup.IsDebugMode)
			{
				return;
			}
			ToolStripMenuItemEx toolStripMenuItemEx = new ToolStripMenuItemEx
			{
				Name = "mDebug",
				Text = "Debug"
			};
			ToolStripMenuItemEx toolStripMenuItemEx2 = new ToolStripMenuItemEx
			{
				Name = "mSqlSearchInfo",
				Text = "SQL Search Info"
			};
			toolStripMenuItemEx2.Click += sqlDebugInfo_Click;
			ToolStripMenuItemEx toolStripMenuItemEx3 = new ToolStripMenuItemEx
			{
				Name = "mLogInfo",
				Text = "Logging Info"
			};
			toolStripMenuItemEx3.Click += mLogInfo_Click;
			toolStripMenuItemEx.DropDown.Items.Add(toolStripMenuItemEx2);
			toolStripMenuItemEx.DropDown.Items.Add(toolStripMenuItemEx3);
			// Adds a Debug submenu with SQL search info and logging info entries to the end of the
			// Options menu.
			mOptions.DropDown.Items.Add(toolStripMenuItemEx);
		}

		private void UpdateLicenseKeyFromRmc()
		{
			// The relative path is resolved against the process's current directory, so a missing
			// library throws before any credentials are read.
			if (!File.Exists("LicenseManager.dll"))
			{
				throw new FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "LicenseManager.dll"));
			}
			// Login, password and current key are read from resources with an empty string as the
			// default. The key and password are decrypted for this machine before use.
			string login = ProductManager.ReadResourceDefault("User/Activation/Name", string.Empty);
			string password = ProductManager.ReadResourceDefault("User/Activation/Password", string.Empty);
			string currentKey = ProductManager.ReadResourceDefault("User/Activation/Key", string.Empty);
			// The license library is bound only by reflection: the type and methods are looked up
			// by name at run time.
			Assembly assembly = Assembly.LoadFrom("LicenseManager.dll");
			Type tPanelsOrlm = assembly.GetType("LordaRio.LicenseManager.PanelsOrlm");
			object panelsOrlm = Activator.CreateInstance(tPanelsOrlm);
			// Init receives the key worker as its second argument, with null in the first and
			// third.
			tPanelsOrlm.GetMethod("Init").Invoke(panelsOrlm, new object[3] { null, _keyWorker, null });
			// Runs as a background thread, so the UI is not blocked and the thread does not keep
			// the process alive at exit.
			Thread thread = new Thread((ThreadStart)delegate
			{
				currentKey = _keyWorker.DecryptStringForCurrentMachine(currentKey);
				// Renewal is attempted only when the key has at most 4 validity days left. A key
				// with 4 days remaining is renewed; one with 5 is left alone.
				if (_keyWorker.GetKeyValidityDays(ProductManager.InternalProductHandle, currentKey, ProductManager.GetDateTime()) <= 4)
				{
					password = _keyWorker.DecryptStringForCurrentMachine(password);
					tPanelsOrlm.GetMethod("Init").Invoke(panelsOrlm, new object[3] { null, _keyWorker, null });
					// The third slot starts empty. After the call, whatever the method left there
					// is appended to the failure message.
					object[] array = new object[3] { login, password, "" };
					if (!(bool)tPanelsOrlm.GetMethod("GetAndCheckKeyFromRmc").Invoke(panelsOrlm, array))
					{
						// A failed renewal is reported as an error message through the controller
						// rather than thrown.
						_controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, ProductManager.ReadResource("App/Strings/LicenseManager/Key/FailedUpdateKey") + array[2], ""), "");
					}
				}
			})
			{
				IsBackground = true
			};
			thread.Start();
		}

		private void mLogInfo_Click(object sender, EventArgs e)
		{
			Logger.ShowDebugForm();
		}

		private void sqlDebugInfo_Click(object sender, EventArgs e)
		{
			if (_controller != null)
			{
				_controller.SqlController.ShowDebugForm();
			}
		}

		private void SetFontSetting()
		{
			// Keeps the current font family and replaces only the size with the resource value.
			Font = new Font(Font.FontFamily, LordaRio.Resources.Common.FontSize);
		}

		private void SetColors()
		{
			Color formBackColor = LordaRio.Resources.Colors.FormBackColor;
			BackColor = formBackColor;
			MainTabControl.BackColor = formBackColor;
			splitPanel.BackColor = formBackColor;
			tabPageBrowse.BackColor = LordaRio.Resources.Colors.TreeBackColor;
			tabPageDestination.BackColor = formBackColor;
			workspaceDestination.InfoPanel.BackColor = formBackColor;
			Color backColor = LordaRio.Resources.Colors.MenuBarBackColor;
			// The bar itself gets the menu-bar colour, while every item below it gets the separate
			// menu-item colour.
			SetMenuColor(mainMenu1, backColor);
			splitMessages.Panel1.BackColor = formBackColor;
			ForeColor = LordaRio.Resources.Colors.FontColor;
		}

		private void SetMenuColor(MenuStrip menu, Color c)
		{
			// A null or empty menu is left with its current colours.
			if (menu != null && menu.Items.Count != 0)
			{
				menu.BackColor = c;
				foreach (ToolStripItem item in menu.Items)
				{
					SetMenuColor(item, LordaRio.Resources.Colors.MenuItemsBackColor);
				}
			}
		}

		private void SetMenuColor(ToolStripItem item, Color c)
		{
			if (item == null)
			{
				return;
			}
			item.BackColor = c;
			// Recursion continues only into menu items that have drop-down children, and each
			// level gets the same colour for both the drop-down and its items.
			if (item is ToolStripMenuItem toolStripMenuItem && toolStripMenuItem.DropDownItems.Count != 0)
			{
				toolStripMenuItem.DropDown.BackColor = c;
				foreach (ToolStripItem dropDownItem in toolStripMenuItem.DropDownItems)
				{
					SetMenuColor(dropDownItem, c);
				}
			}
		}

		private void AttachEventHandlers()
		{
			SizeChanged += MainForm_SizeChanged;
			MouseWheel += MainForm_MouseWheel;
			serviceButtons1.ControlVisibilityChanged += serviceButtons1_ControlVisibilityChanged;
			splitPanel.MouseUp += splitPanel_MouseUp;
			MainTabControl.TabRemoved += MainTabControl_TabRemoved;
			// When the progress dialog hides, focus goes back to the control that had it before
			// the dialog appeared.
			_progressDialog.DialogHidden += ProgressDialogOnDialogHidden;
		}

		private void ProgressDialogOnDialogHidden(object sender, EventArgs eventArgs)
		{
			if (_progressDialog != null && _progressDialog.ControlFocusedBeforeDialog != null)
			{
				_progressDialog.ControlFocusedBeforeDialog.Focus();
			}
		}

		private void InitializeSearchDialogTree()
		{
			_searchDialogTree = new LordaRio.UI.UserControls.UGTreeControl
			{
				IsSearchInTree = true,
				Name = "searchDialogTree",
				IsDialogTree = true,
				TabStop = false,
				ControlOwned = ControlOwned.Main
			};
			// Reading Handle forces the tree's window handle to be created before the tree is
			// added to the form.
			_ = _searchDialogTree.Handle;
			Controls.Add(_searchDialogTree);
		}

		private void Log(LogType type, string text)
		{
			Logger.Log(type, $"[DbMainForm]{text}", true);
		}

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			// Keeps the demo banner directly under the split messages area whenever the form is
			// resized.
			demoBanner.Top = splitMessages.Bottom;
		}

		private void MainTabControl_TabRemoved(TabPage page)
		{
			// A null page is ignored.
			if (page == null)
			{
				return;
			}
			LordaRio.UI.UserControls.UGWorkspace workspaceFromTabPage = GetWorkspaceFromTabPage(page);
			if (workspaceFromTabPage != null)
			{
				LordaRio.UI.UserControls.UGPreviewTab.RemoveShowListPreviewForWorkspace(workspaceFromTabPage.Id);
				_controller.Notify(UGCommand.CancelRealTimeSearch, workspaceFromTabPage.ControlOwned, "");
				// Message ids are derived from the owner's enum value. An owner value of 3 gives
				// 10003 for the first and int.MinValue + 3 for the second, and both are disabled.
				NotificationMessage.MessageId messageId = (NotificationMessage.MessageId)(10000 + (int)workspaceFromTabPage.ControlOwned);
				_controller.Notify(UGCommand.DisableMessage, messageId, "");
				NotificationMessage.MessageId messageId2 = (NotificationMessage.MessageId)(int.MinValue + (int)workspaceFromTabPage.ControlOwned);
				_controller.Notify(UGCommand.DisableMessage, messageId2, "");
				// The workspace is disposed last, after its preview, search and messages have been
				// released.
				workspaceFromTabPage.Dispose();
			}
		}

		private LordaRio.UI.UserControls.UGWorkspace GetWorkspaceFromTabPage(TabPage page)
		{
			// Only direct children of the tab page are checked. A workspace nested deeper is not
			// found, and null is returned.
			foreach (Control control in page.Controls)
			{
				if (control is LordaRio.UI.UserControls.UGWorkspace result)
				{
					return result;
				}
			}
			return null;
		}

		private IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
		{
			// A negative hook code must be passed on without processing.
			if (code < 0)
			{
				return Win32.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
			}
			// For keyboard hooks, bit 31 of lParam is clear while the key goes down, so a positive
			// value means a key press. The filter is skipped while a main menu item is selected or
			// Alt or Ctrl is held. wParam carries the virtual-key code.
			if (lParam.ToInt32() > 0 && !MainMenuIsSelected() && !Win32.IsKeyPushedDown(Keys.Menu) && !Win32.IsKeyPushedDown(Keys.ControlKey))
			{
				GetCurrentListControl().OnFilterChanged((Keys)wParam.ToInt32());
			}
			return Win32.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
		}

		private bool MainMenuIsSelected()
		{
			foreach (ToolStripItem item in mainMenu1.Items)
			{
				if (item.Selected)
				{
					return true;
				}
			}
			return false;
		}

		private void LoadDestinationControls()
		{
			cbShowConnectionItemList.Image = LordaRio.Resources.Images.List;
			// Every destination part is flagged FromEs, and the main and destination workspaces
			// are tagged with their owners so the controller can tell them apart.
			workspaceDestination.TreeControl.FromEs = true;
			workspaceDestination.TreeControl.NodeTree.FromES = true;
			workspaceDestination.ListControl.FromEs = true;
			workspaceDestination.PreviewTab.FromEs = true;
			workspaceMain.SetControlOwned(ControlOwned.Main);
			workspaceDestination.SetControlOwned(ControlOwned.Destination);
			// The hidden destination dialog tree gets its handle created up front, then is
			// configured as a Destination-owned dialog tree and placed on the destination tab.
			_ = _destinationDialogTree.Handle;
			_destinationDialogTree.Visible = false;
			_destinationDialogTree.ControlOwned = ControlOwned.Destination;
			_destinationDialogTree.NodeTree.ControlOwned = ControlOwned.Destination;
			_destinationDialogTree.FromEs = true;
			_destinationDialogTree.NodeTree.FromES = true;
			_destinationDialogTree.IsDialogTree = true;
			_destinationDialogTree.Name = "SaveToESTreeControl";
			tabPageDestination.Controls.Add(_destinationDialogTree);
			DestinationTabControl.DisplayDisabled = true;
			workspaceDestination.TreeSplitter.Panel2Collapsed = true;
			// The destination pane starts 240 pixels from the right edge. A form 1074 pixels wide
			// puts the splitter at 834.
			splitDBs.SplitterDistance = Size.Width - 240;
			splitDBs.IsSplitterFixed = false;
			splitPanel.Cursor = Cursors.VSplit;
			workspaceDestination.InfoPanel.BringToFront();
			workspaceDestination.PreviewSplitter.SendToBack();
			workspaceDestination.ListControl.CanDrag = false;
			workspaceDestination.TreeControl.CanDrop = true;
			workspaceDestination.TreeControl.CanDrag = false;
			// The service buttons are told the starting splitter distance before the connections
			// load.
			serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance, "");
			workspaceDestination.TreeSplitter.Panel1.SizeChanged += ESSplitter_Panel1SizeChanged;
			LoadConnections();
			ChangeShowConnectionButtonLocation(0);
		}

		private void GetDpi()
		{
			using Graphics graphics = CreateGraphics();
			Program.DpiX = graphics.DpiX;
			Program.DpiY = graphics.DpiY;
			// Scale is relative to 96 DPI, so a 144 DPI screen gives a ScaleFactor of 1.5.
			Program.ScaleFactor = Program.DpiX / 96f;
		}

		private void EnableFileReload(bool enable)
		{
			// When the product cannot reload files, the menu item is hidden and hot key 1148 is
			// unregistered from this window.
			if (!ProductManager.CanReloadFile)
			{
				mReloadFile.Available = false;
				UGHotKeys.UnRegisterKey(Handle, 1148);
			}
			else
			{
				mReloadFile.Available = true;
			}
			// Enabled is set from the argument even when the item is hidden.
			mReloadFile.Enabled = enable;
		}

		private void MainForm_MouseWheel(object sender, MouseEventArgs e)
		{
			PerformContextScroll(e.Location, e.Delta);
		}

		private bool InitializeLicense()
		{
			Log(LogType.Info, "Initializing license...");
			_keyWorker = CommonUtils.GetKeyWorker();
			_license = ProductManager.GetDllLicenseVersion(null);
			DateTime dateTime = ProductManager.GetDateTime();
			// The DLL's license version is logged as DEMO or RELEASE before the key check runs.
			Log(LogType.Info, (_license == LordaRio.UI.Common.LicenseVersion.Demo) ? "Dll Version: DEMO" : "Dll Version: RELEASE");
			// A zero result is success. Any other result is cast to KeyErrors, stored in
			// LicenseError, and marks the license invalid.
			int num = CheckLicense(dateTime);
			if (num == 0)
			{
				Log(LogType.Info, $"License = {_license}");
				if (_license != LordaRio.UI.Common.LicenseVersion.Demo)
				{
					// A non-demo DLL reloads with the license type decided by the key worker,
					// while a demo DLL keeps the demo license.
					ReloadLicense((LordaRio.UI.Common.LicenseVersion)_keyWorker.LicenseType);
				}
				else
				{
					ReloadLicense(_license);
				}
				IsLicenseInvalid = false;
				return true;
			}
			LicenseError = (KeyErrors)num;
			IsLicenseInvalid = true;
			return false;
		}

		private int CheckLicense(DateTime dt)
		{
			Log(LogType.Info, "Checking license...");
			// A demo DLL skips the serial check and always yields 0.
			if (_license != LordaRio.UI.Common.LicenseVersion.Demo)
			{
				string keyInfo = null;
				// The first error other than NoError is logged and returned as its integer value.
				KeyErrors keyError = _keyWorker.ProductSerialProcessing(dt, ref keyInfo, true);
				if (keyError != KeyErrors.NoError)
				{
					Log(LogType.Warning, $"License check error: {keyError}");
					return (int)keyError;
				}
			}
			Log(LogType.Info, "License check end");
			return 0;
		}

		private void InitializeMenu()
		{
			// The menu strings are loaded before the menu items are initialised.
			InitializeMenuStrings();
			InitializeMenuItems();
		}
	}
}
