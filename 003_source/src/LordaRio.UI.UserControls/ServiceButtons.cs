/*
 * Runs the main toolbar of the restore window: opening a source file, exporting checked items to a
 * folder, attaching to live servers and exporting into them, and cancelling each of these. State
 * changes go through CurrentState, whose setter derives the _mParsing and _mSaving flags and then
 * rebuilds the buttons in SetButtonsState on the UI thread. Button changes are copied to the menus
 * by raising ControlVisibilityChanged with lists of menu-item actions. The controller arrives
 * through Notification with SetPublisher, which has to come before ControllerInitialized because
 * that step reads features, filters and the last opened file from it. Open and save requests end
 * in mPublisher.Init and mPublisher.Recover, and the controller's RecoverFinished and
 * CancelFinished events bring the state back. Layout code recomputes the connect buttons' margin
 * and the search box position from the splitter distance whenever an item's visibility changes.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ZetaLongPaths;
using AsyncClient.DataTypes;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using Microsoft.API;
using UiCommon.src;
using belrara.src.UGNET.UserControls.FileDlgExtenders;
using Dialogs = LordaRio.Resources.Dialogs;
using Errors = LordaRio.Resources.Errors;

#endregion

namespace LordaRio.UI.UserControls
{
    public partial class ServiceButtons : UGContainer
    {
        /// <summary>
        /// Hotkey suffixes appended to the localised tooltip texts in InitializeStrings and
        /// SetSaveFileText. The cancel suffix is shared by all four cancel buttons.
        /// </summary>
        private const string OpenFileHotkeyText = " (Ctrl+O)";
        private const string CancelOperationHotkeyText = " (Ctrl+N)";
        private const string SaveFileHotkeyText = " (Ctrl+S)";
        private const string SaveToEsHotkeyText = " (Ctrl+E)";
        private const string StandardSaveToEsHotkeyText = " (Ctrl+G)";
        /// <summary>
        /// Id of the save hotkey. ShowSaveFileDialog and the auto-start branch of OpenFile
        /// unregister it while a folder dialog is open and register it again afterwards with
        /// HotkeyModControl and Keys.S.
        /// </summary>
        private const int SaveHotkeyId = UGHotKeys.UG_HOTSAVE;
        private const int HotkeyModControl = 1;
        /// <summary>
        /// Fallback state store, used only while no publisher is attached. Once mPublisher is set,
        /// CurrentState reads and writes the controller's state instead.
        /// </summary>
        private State _state;
        /// <summary>
        /// When true, a save started while parsing enters ST_PARSINGSAVING instead of ST_SAVING,
        /// and SetButtonsState may enable the save button during parsing. CloseFile clears it.
        /// </summary>
        private bool _mCanRecoverOnParse;
        /// <summary>
        /// _mParsing and _mSaving follow the state through the CurrentState setter, but several
        /// methods also set them directly (OpenFile sets _mParsing before it assigns the state), so
        /// for a short time they can lead the state.
        /// </summary>
        private bool _mParsing;
        private bool _mSaving;
        /// <summary>
        /// Selects the partition branches of SetButtonsState. OpenFile resets it to false on every
        /// open.
        /// </summary>
        private bool _mUsePartitions;
        /// <summary>
        /// Whether any tree items are checked. It arrives through CheckStateInform and decides
        /// whether SetStartFeatures and SetExportMode enable saving and server export.
        /// </summary>
        private bool _mHasCheckedElements;
        /// <summary>
        /// Pipe-separated filter for the open dialog, built by SetFileFilter: display text and
        /// semicolon-separated patterns alternate, and the all-files entry comes last.
        /// </summary>
        private string _filter;
        private CustomOpenFileDialog _fileOpenDlg;
        /// <summary>
        /// _autoStart follows the auto-start checkbox of the open dialog. With it set, OpenFile
        /// asks for an output folder before parsing, stores it in _outputFolder and sets _autoSave,
        /// and the Initialized notification then starts saving to that folder.
        /// </summary>
        private bool _autoStart;
        private bool _autoSave;
        private string _outputFolder;
        /// <summary>
        /// Invisible text box whose Text is parsed as a command line and passed to
        /// UGStartup.ProcessCommandLine on each call of OpenFile(OpenFileParams). It starts empty.
        /// </summary>
        private readonly TextBox _tHiddenParams = new TextBox { Name = "tHiddenParams", Visible = false, Text = "" };
        /// <summary>
        /// _useCacheAfterClose and _openFileAfterClose hold an open request that OpenFile deferred
        /// while the close thread was running. CloseProcessCompleted replays it.
        /// </summary>
        private bool _useCacheAfterClose;
        /// <summary>
        /// Last splitter position received with SplitterMoving. OnItemVisibleChanged reuses it to
        /// lay the controls out again when items appear or disappear.
        /// </summary>
        private int _lastSplitterDistance;
        /// <summary>
        /// Horizontal offset added, together with one extra pixel, to the splitter distance in
        /// SetControlsMargin.
        /// </summary>
        public int SplitDBsLocationX;
        /// <summary>
        /// Set while SetButtonsVisibility swaps a button pair. It suppresses the relayout in
        /// OnItemVisibleChanged, so one swap causes one relayout instead of two.
        /// </summary>
        private bool _skipVisibilityChangeEvent;
        /// <summary>
        /// Defaults until ControllerInitialized replaces them with the controller's product
        /// features. The constructor forces SaveFile on.
        /// </summary>
        private ProductFeatures _features = new ProductFeatures();
        /// <summary>
        /// Menu items that are enabled or disabled together on CurrentStateChanged. They are
        /// disabled only while an injection save is running.
        /// </summary>
        private readonly List<ToolStripMenuItem> _disconnectItemsList = new List<ToolStripMenuItem>();
        /// <summary>
        /// One-based indexes of open-dialog filter entries, recorded by SetFileFilter for the file
        /// types that may carry log files. The list is static, so all instances share it.
        /// </summary>
        public static List<int> LogsFilterIndexis = new List<int>();
        /// <summary>
        /// Filter index the user picked in the last open dialog, or -1 until a file has been
        /// selected.
        /// </summary>
        public static int LastSelectedFilterIndex = -1;
        /// <summary>
        /// Its drop-down items are passed to DbMainForm.SavedSourcesCnt in SetExportMode.
        /// </summary>
        public ToolStripMenuItem MRecentConnections = new ToolStripMenuItem();
        private string _openFileAfterClose = "";

        /// <summary>
        /// Raised with UGVisibilityEventArgs that list menu-item actions (show, hide, enable,
        /// disable), so the menus follow the toolbar buttons. Many updates raise it several times
        /// in a row with separate batches, and listeners receive the batches in order.
        /// </summary>
        public event UGVisibilityChangedDelegate ControlVisibilityChanged;

        #region Public Properties
        /// <summary>
        /// Single store of the toolbar state. The getter returns the controller's state once a
        /// publisher is attached, and _state before that. The setter writes to the same place,
        /// derives the flags (ST_PARSINGSAVING sets both _mParsing and _mSaving, ST_SAVING sets
        /// only _mSaving, ST_NONE clears both) and then rebuilds the buttons.
        /// </summary>
        private State CurrentState
        {
            get
            {
                lock (this)
                {
                    if (mPublisher != null)
                    {
                        return mPublisher.CurrentState;
                    }
                    return _state;
                }
            }

            set
            {
                // The setter reads CurrentState back while it holds lock(this). Monitor locks are
                // reentrant, so the nested getter on the same thread enters at once.
                lock (this)
                {
                    if (mPublisher != null)
                    {
                        mPublisher.CurrentState = value;
                    }
                    else
                    {
                        _state = value;
                        
                    }
                    // The flags follow the state read back through the getter. With a publisher
                    // attached they reflect whatever the controller reports after the assignment.
                    if (CurrentState == State.ST_NONE)
                    {
                        _mParsing = false;
                        _mSaving = false;
                    }
                    if (CurrentState == State.ST_PARSING)
                    {
                        _mParsing = true;
                        _mSaving = false;
                    }
                    if (CurrentState == State.ST_PARSINGSAVING)
                    {
                        _mParsing = true;
                        _mSaving = true;
                    }
                    if (CurrentState == State.ST_SAVING)
                    {
                        _mSaving = true;
                        _mParsing = false;
                    }
                    // SetButtonsState changes controls, so it has to run on the UI thread. From a
                    // worker thread it is queued with BeginInvoke, and the setter returns before
                    // the buttons change.
                    EmptyDel del= SetButtonsState;
                    if (InvokeRequired)
                    {                        
                        BeginInvoke(del);
                    }
                    else
                    {
                        del();
                    }
                }
            }
        }

        /// <summary>
        /// Height of the banner panel. It is returned whether the banner is visible or not.
        /// </summary>
        public int BannerHeight
        {
            get { return bannerPanel.Height; }
        }

        /// <summary>
        /// Supplies the drop-down of the connect split button. UpdateOpenButtonState later counts
        /// its available items, and SetExportMode counts its connected sources.
        /// </summary>
        public ToolStripDropDown ConnectMenu
        {
            set { btOpenConnection.DropDown = value; }
        }

        /// <summary>
        /// Constant false. Because of this, the test with CommonUtils.CheckServerCoreOs in
        /// InitOpenFileDialog and OpenFile always takes the custom dialog branch.
        /// </summary>
        private bool UseServerCoreOpenDialog
        {
            get { return false; }
        }

        /// <summary>
        /// Constant true. SetStartFeatures and SetExportMode check it before they show the
        /// export-to-server button.
        /// </summary>
        private bool UseInjection
        {
            get { return true; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Builds the designer controls and applies the start features before any controller is
        /// attached, so the first layout follows the defaults with SaveFile forced on.
        /// </summary>
        public ServiceButtons()
        {
            InitializeComponent();
            Controls.Add(_tHiddenParams);
            // The search box stays disabled until a DspchNotifyGot notification enables it after a
            // file initializes.
            cbSearch.Disable();
            _features.SaveFile = true;
            if(mPublisher != null)mPublisher.Log(LogType.ToFile, "[ServiceButtons]Setting start features...");
            SetStartFeatures();
            // Assigning ST_NONE also clears both flags and rebuilds the buttons through
            // SetStartFeatures.
            CurrentState = State.ST_NONE;
            // When file opening is disabled program-wide, the open button stays disabled.
            // SetStartFeatures checks the same flag, so later rebuilds do not enable it either.
            if (Program.IsFileOpenDisabled)
            {
                btOpenFile.Enabled = false;
            }

            btSaveFile.Image = Images.ExportPst.ToBitmap();
            btOpenConnection.Image = Images.AttachToMailbox.ToBitmap();
            btOpenConnectionEmpty.Image = Images.AttachToMailbox.ToBitmap();
            btSaveToES.Image = Images.ExportExchange.ToBitmap();
            btCancelSaveToES.Image = Images.CancelExportExchange.ToBitmap();
            btStandardSaveToES.Image = Images.ExportExchangeOriginal.ToBitmap();
            btCancelStandardSaveToES.Image = Images.CancelExportExchangeOriginal.ToBitmap();
            productLogo.Image = Images.ProductLogo;
            // A visibility change of any strip item, or of the search box, triggers a relayout
            // through OnItemVisibleChanged, because SetControlsMargin sums only the items that are
            // visible.
            foreach (ToolStripItem item in ButtonStrip.Items)
            {
                item.VisibleChanged += ItemVisibleChanged;
            }
            cbSearch.VisibleChanged += ItemVisibleChanged;
            // With the banner shown, the control grows by the banner height so the button strip
            // below it keeps its size. SetButtonsSize and SetScalingOptions account for the same
            // height.
            if (Program.ShowBannerPanel)
            {
                bannerPanel.Visible = true;
                Size = new Size(Width, Height + bannerPanel.Height);
            }   
            SetColors();
        }
        #endregion
        
        /// <summary>
        /// Applies the toolbar color to both the control and the strip so that their backgrounds
        /// match.
        /// </summary>
        private void SetColors()
        {
            BackColor = Colors.ToolbarBackColor;
            ButtonStrip.BackColor = Colors.ToolbarBackColor;
        }

        /// <summary>
        /// Adds the class tag to each message. Notification and most public methods write their
        /// caught exceptions here.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[ServiceButtons]{0}", text), false);
        }
        /// <summary>
        /// Called once from SetPublisher. The two controller events bring the toolbar back to a
        /// resting state after a recovery ends or after an operation is cancelled.
        /// </summary>
        protected override void InitDelegates()
        {
            mPublisher.RecoverFinished += OnRecoverFinished;
            mPublisher.CancelFinished += OnCancelFinished;
        }

        /// <summary>
        /// Creates the reusable open dialog, owned by the parent form. The handle is read through a
        /// synchronous Invoke because ControllerInitialized can arrive on a worker thread. The
        /// parent form has to be a DbMainForm; otherwise the cast throws and Notification logs the
        /// error. The dialog's auto-start checkbox feeds _autoStart, and its logs-path field is
        /// enabled.
        /// </summary>
        private void InitOpenFileDialog()
        {
            DbMainForm frm = (DbMainForm)ParentForm;
            IntPtr handle = IntPtr.Zero;
            MethodInvoker method = delegate
                                       {
                                           handle = frm.Handle;
                                       };
            Invoke(method);
            // True unless the server-core dialog is requested on a server-core OS. Only in that
            // case would _fileOpenDlg stay null and the Win32 dialog be used.
            if (!UseServerCoreOpenDialog || !CommonUtils.CheckServerCoreOs())
            {
                _fileOpenDlg = new CustomOpenFileDialog(handle, ProductManager.ShowAutoStartCheckBox)
                {
                    FileDlgInitialDirectory = Path.GetFullPath(Application.ExecutablePath)
                };
                _fileOpenDlg.CheckStateChanged += FileOpenDlg_CheckStateChanged;
                _fileOpenDlg.EnableLogsPath(true);
            }
        }

        /// <summary>
        /// Fills an OPENFILENAME structure for Win32.GetOpenFileName. The path and title buffers
        /// are strings of 256 and 64 null characters, and their lengths are passed as the maximum
        /// sizes. The owner handle is read on the UI thread, through Invoke when necessary.
        /// </summary>
        private Win32.OpenFileName InitOpenFileName(string initialDirectory)
        {
            Win32.OpenFileName openFileName = new Win32.OpenFileName();

            openFileName.structSize = Marshal.SizeOf(openFileName);
            openFileName.file = new string(new char[256]);
            openFileName.maxFile = openFileName.file.Length;
            openFileName.fileTitle = new string(new char[64]);
            openFileName.maxFileTitle = openFileName.fileTitle.Length;
            openFileName.title = Resources.OpenFileDialog.Title;
            EmptyDel del = () =>
                               {
                                   openFileName.dlgOwner = Handle;
                               };
            if (InvokeRequired)
            {
                Invoke (del);
            }
            else
            {
                del();
            }
            // The Win32 dialog expects null-separated filter pairs, so every pipe becomes a null
            // character, and a null character is appended when the text does not already end with
            // one. For example, "Data (*.x)|*.x" becomes "Data (*.x)", null, "*.x", null.
            openFileName.filter = _filter.Replace("|", "\0");
            if (!openFileName.filter.EndsWith("\0"))
            {
                openFileName.filter += "\0";
            }
            openFileName.initialDir = initialDirectory;

            return openFileName;
        }

        /// <summary>
        /// Called by the dialog whenever its auto-start checkbox changes. OpenFile reads the value
        /// after the dialog has closed.
        /// </summary>
        private void FileOpenDlg_CheckStateChanged(bool isChecked)
        {
            _autoStart = isChecked;
        }

        /// <summary>
        /// Controller callback for the end of a recovery. _mSaving is cleared first, so the state
        /// falls back to ST_PARSING if the file is still being parsed and to ST_NONE otherwise. The
        /// method then returns QueryState.Completed.
        /// </summary>
        private AsyncClient.QueryState OnRecoverFinished()
        {
            mPublisher.Log(LogType.ToFile, "[ServiceButtons]Recover finished");
            _mSaving = false;
            CurrentState = _mParsing ? State.ST_PARSING : State.ST_NONE;
            return AsyncClient.QueryState.Completed;
        }

        /// <summary>
        /// Sets the enabled and visible flags of the buttons for the current state and raises
        /// ControlVisibilityChanged with matching menu actions. ST_NONE is handed to
        /// SetStartFeatures. The other cases pair each action button with its cancel button through
        /// SetButtonsVisibility, where false shows the cancel button. The same vs object is reused,
        /// so each batch clears it before adding actions.
        /// </summary>
        private void SetButtonsState()
        {
            UGVisibilityEventArgs vs = new UGVisibilityEventArgs();
            switch (CurrentState)
            {
                case State.ST_NONE:
                    SetStartFeatures();
                    break;
                // During parsing with partitions, the open button is disabled and shown or hidden
                // by the OpenFile feature. Without partitions, an enabled cancel-open button takes
                // its place.
                case State.ST_PARSING:
                    if (_mUsePartitions)
                    {
                        btOpenFile.Enabled = false;
                        SetButtonsVisibility(btOpenFile, btCancelOpenFile, _features.OpenFile);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.OpenFile, _features.OpenFile ? UGMenuItemsActions.Disable : UGMenuItemsActions.Hide);
                        vs.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Hide);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                        vs.ItemsActions.Clear();
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else
                    {
                        btCancelOpenFile.Image = Images.CancelOpenFile.ToBitmap();
                        btCancelOpenFile.Enabled = true;
                        SetButtonsVisibility(btOpenFile, btCancelOpenFile, false);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Enable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    // When saving is not a product feature, the save button is still shown but
                    // disabled, and the menus get Show and then Disable in two separate batches.
                    if (!_features.SaveFile)
                    {
                        btSaveFile.Enabled = false;
                        btSaveFile.Image = Images.ExportPst.ToBitmap();
                        SetButtonsVisibility(btSaveFile, btCancelSaveFile, true);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Show);
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Hide);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else
                    {
                        // With nothing checked, saving stays disabled. With checked items it is
                        // enabled only if recovery during parsing is allowed; otherwise its
                        // enabled state is left as it was. The cancel-save menu item is disabled
                        // in every case.
                        if (!_mHasCheckedElements)
                        {
                            btSaveFile.Enabled = false;
                            vs.ItemsActions.Clear();
                            vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                            if (ControlVisibilityChanged != null)
                            {
                                ControlVisibilityChanged(vs);
                            }
                        }
                        else if (_mCanRecoverOnParse)
                        {
                            btSaveFile.Image = Images.ExportPst.ToBitmap();
                            btSaveFile.Enabled = true;
                            vs.ItemsActions.Clear();
                            vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Enable);
                            if (ControlVisibilityChanged != null)
                            {
                                ControlVisibilityChanged(vs);
                            }
                        }
                        SetButtonsVisibility(btSaveFile, btCancelSaveFile, true);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Disable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    break;
                // During saving, open and cancel-open are both disabled. Three save paths follow.
                // If saving is not a feature, both save buttons are hidden. A file save (not an
                // injection) swaps in the cancel-save button and disables both server exports. An
                // injection save disables file save and activates the cancel button of whichever
                // injection is running.
                case State.ST_SAVING:
                    if (_features.OpenFile)
                    {
                        btOpenFile.Enabled = false;
                        btCancelOpenFile.Enabled = false;
                        SetButtonsVisibility(btOpenFile, btCancelOpenFile, true);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Disable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    if (!_features.SaveFile)
                    {
                        btSaveFile.Visible = false;
                        btCancelSaveFile.Visible = false;
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Hide);
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Hide);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else if (!mPublisher.IsInjection)
                    {
                        btCancelSaveFile.Enabled = true;
                        btCancelSaveFile.Image = Images.CancelExportPst.ToBitmap();
                        SetButtonsVisibility(btSaveFile, btCancelSaveFile, false);
                        btSaveToES.Enabled = false;
                        btStandardSaveToES.Enabled = false;
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.StandardSaveToEs, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Enable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Show);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else
                    {
                        vs.ItemsActions.Clear();
                        btSaveFile.Enabled = false;
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                        // StandartInjectionFlag selects the standard export. Its cancel button is
                        // swapped in only when the EDB DLL is loaded, and the server export is
                        // disabled either way.
                        if (mPublisher.StandartInjectionFlag)
                        {
                            btSaveToES.Enabled = false;
                            if (UGController.IsEdbDllInited)
                            {
                                btStandardSaveToES.Enabled = false;
                                btCancelStandardSaveToES.Enabled = true;
                                SetButtonsVisibility(btStandardSaveToES, btCancelStandardSaveToES, false);
                                vs.ItemsActions.Add(UGMenuItems.StandardSaveToEs, UGMenuItemsActions.Disable);
                                vs.ItemsActions.Add(UGMenuItems.CancelStandardSaveToEs, UGMenuItemsActions.Enable);
                            }
                            vs.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Disable);
                        }
                        else
                        {
                            // Otherwise the regular server export is running: its button is hidden
                            // and disabled, and its cancel button is shown and enabled.
                            btStandardSaveToES.Enabled = false;
                            btSaveToES.Visible = false;
                            btSaveToES.Enabled = false;
                            btCancelSaveToES.Enabled = true;
                            btCancelSaveToES.Visible = true;
                            vs.ItemsActions.Add(UGMenuItems.StandardSaveToEs, UGMenuItemsActions.Disable);
                            vs.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Disable);
                            vs.ItemsActions.Add(UGMenuItems.CancelSaveToEs, UGMenuItemsActions.Enable);
                        }
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    break;
                // Parsing and saving at once. The open side behaves as it does during parsing. The
                // save side shows an enabled cancel-save button, unless saving is not a feature,
                // in which case both save buttons are hidden.
                case State.ST_PARSINGSAVING:
                    if (_mUsePartitions)
                    {
                        btOpenFile.Enabled = false;
                        SetButtonsVisibility(btOpenFile, btCancelOpenFile, true);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Disable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                        vs.ItemsActions.Clear();
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else
                    {
                        btCancelOpenFile.Enabled = true;
                        SetButtonsVisibility(btOpenFile, btCancelOpenFile, false);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Enable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    if (!_features.SaveFile)
                    {
                        btSaveFile.Visible = false;
                        btCancelSaveFile.Visible = false;
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Disable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    else
                    {
                        btCancelSaveFile.Enabled = true;
                        btSaveFile.Enabled = false;
                        SetButtonsVisibility(btSaveFile, btCancelSaveFile, false);
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Enable);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                        vs.ItemsActions.Clear();
                        vs.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Show);
                        if (ControlVisibilityChanged != null)
                        {
                            ControlVisibilityChanged(vs);
                        }
                    }
                    break;
            }
        }

        #region Notification
        /// <summary>
        /// Central command dispatcher, called by the controller and by this class itself. Cases
        /// that change controls are moved to the UI thread, mostly with BeginInvoke so the caller
        /// does not wait. Any exception, including a failed cast of obj, is logged with the command
        /// name and swallowed. Unhandled commands go to the base class.
        /// </summary>
        public override void Notification(UGCommand command, Object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    // Only the first publisher is accepted. Later SetPublisher commands are
                    // ignored, so the event handlers are subscribed once.
                    case UGCommand.SetPublisher:
                        if (mPublisher == null)
                        {
                            mPublisher = (UGController)obj;                            
                            InitDelegates();                            
                        }
                        break;
                    // Runs when the controller is ready. The filter and the open dialog are built
                    // on the calling thread, and the features replace the defaults. The UI thread
                    // then applies the start features again, positions controls from the
                    // controller's splitter distance, loads the texts and may reopen the last
                    // file.
                    case UGCommand.ControllerInitialized:                        
                        SetFileFilter();                        
                        InitOpenFileDialog();
                        _features = mPublisher.GetProductFeature();
                        EmptyDel del = () =>
                                           {
                                               SetStartFeatures();
                                               Notification(UGCommand.SplitterMoving,
                                                                          (int)
                                                                          mPublisher.Request(
                                                                                             UGCommand.
                                                                                                 GetSplitterDistance), "");
                                               InitializeStrings();
                                               // The last file is reopened when the search form is
                                               // not shown at startup, or when a last file is
                                               // recorded and still exists. After an abnormal
                                               // termination without an explicit input file, the
                                               // stored name is cleared; OpenFile then gets an
                                               // empty name and falls back to the open dialog,
                                               // which happens only while no update form handle is
                                               // registered.
                                               if (!UGStartup.ShowSearchEdbForm ||
                                                   (!string.IsNullOrEmpty(mPublisher.LastOpenedFile) &&
                                                    ZlpIOHelper.FileExists(mPublisher.LastOpenedFile)))
                                               {
                                                   if(ProductManager.WasTerminationAbnormal && !UGStartup.InputFileSet)
                                                   {
                                                       mPublisher.LastOpenedFile = "";
                                                   }
                                                   if (AutoUpdateCommonResources.UpdateFormHandle == IntPtr.Zero ||
                                                       !string.IsNullOrEmpty(mPublisher.LastOpenedFile))
                                                   {
                                                       OpenFile(mPublisher.LastOpenedFile, true, mPublisher.LastOpenedFileLogsFolder);
                                                   }
                                               }
                                           };
                        if (InvokeRequired)
                        {                            
                            BeginInvoke(del);                            
                        }
                        else
                        {
                            del();
                        }
                        break;
                    // Dispatcher notifications from parsing or saving. Each listed code ends
                    // parsing, and if no save is running the toolbar goes idle. While saving,
                    // failures that never produced an open file (initialization, open, format, SQL
                    // open, empty or corrupt data) return to ST_NONE unless the controller is in
                    // an injection save, and they reset the checked flag. The remaining codes keep
                    // ST_SAVING.
                    case UGCommand.DspchNotifyGot:
                        {
                            Notify np;
                            np = (Notify)obj;
                            if (np.Code == NotifyCode.InitializationFailed ||
                                np.Code == NotifyCode.Initialized ||
                                np.Code == NotifyCode.OpenFailed ||
                                np.Code == NotifyCode.InitializationFailedMessageFormatIsNotSupported ||
                                np.Code == NotifyCode.DataDecryptionFailedOnParse ||
                                np.Code == NotifyCode.SqlOpenFailed ||
                                np.Code == NotifyCode.SaveFailed ||
                                np.Code == NotifyCode.EmptyFileOrDataCorrupted)
                            {
                                _mParsing = false;
                                if (!_mSaving)
                                {
                                    CurrentState = State.ST_NONE;
                                }
                                else
                                {
                                    if (np.Code != NotifyCode.InitializationFailed &&
                                        np.Code != NotifyCode.OpenFailed &&
                                        np.Code != NotifyCode.InitializationFailedMessageFormatIsNotSupported &&
                                        np.Code != NotifyCode.SqlOpenFailed &&
                                        np.Code != NotifyCode.EmptyFileOrDataCorrupted)
                                    {
                                        CurrentState = State.ST_SAVING;
                                    }
                                    else
                                    {
                                        if (mPublisher.CurrentState != State.ST_SAVING || !mPublisher.IsInjection)
                                        {
                                            CurrentState = State.ST_NONE;
                                        }
                                        Notification(UGCommand.CheckStateInform, false);
                                    }
                                }

                                // UI-side follow-up. An Initialized file with both auto flags set
                                // starts saving to the folder picked at open time. Open failures
                                // disable the search box, and an SQL open failure also clears it.
                                // Initialized and SaveFailed enable search again when the SQL DLL
                                // is not loaded, and a decryption failure reopens the file dialog.
                                EmptyDel checkStateDel = () =>
                                                             {
                                                                 if (np.Code == NotifyCode.Initialized && _autoStart && _autoSave)
                                                                 {
                                                                     SaveFile(_outputFolder, ControlOwned.Main);
                                                                 }

                                                                 if (np.Code == NotifyCode.InitializationFailed ||
                                                                     np.Code == NotifyCode.OpenFailed ||
                                                                     np.Code == NotifyCode.InitializationFailedMessageFormatIsNotSupported
                                                                     || np.Code == NotifyCode.SqlOpenFailed ||
                                                                     np.Code == NotifyCode.EmptyFileOrDataCorrupted)
                                                                 {
                                                                     cbSearch.Disable();
                                                                 }
                                                                 if (np.Code == NotifyCode.SqlOpenFailed)
                                                                 {
                                                                     cbSearch.Clear();
                                                                 }
                                                                 if (np.Code == NotifyCode.DisconnectFromServerSuccessful)
                                                                 {
                                                                     cbSearch.Enable();
                                                                 }
                                                                 if (np.Code == NotifyCode.Initialized && !UGController.IsSqlDllInited)
                                                                 {
                                                                     cbSearch.Enable();
                                                                 }

                                                                 if (np.Code == NotifyCode.DataDecryptionFailedOnParse)
                                                                 {
                                                                     OpenFile();
                                                                 }
                                                                 if (np.Code == NotifyCode.SaveFailed && !UGController.IsSqlDllInited)
                                                                 {
                                                                     cbSearch.Enable();
                                                                 }
                                                             };
                                if (InvokeRequired)
                                {                                    
                                    BeginInvoke(checkStateDel);                                    
                                }
                                else
                                {
                                    checkStateDel();
                                }
                            }
                            break;
                        }
                    // Records whether tree items are checked (a null obj keeps the previous value)
                    // and rebuilds the buttons. OnCancelFinished and failed saves pass false here.
                    case UGCommand.CheckStateInform:
                        if (obj != null)
                        {
                            _mHasCheckedElements = (bool)obj;
                        } 
                        EmptyDel buildButtonsDel = SetButtonsState;
                        if (InvokeRequired)
                        {
                            BeginInvoke(buildButtonsDel);
                        }
                        else
                        {
                            buildButtonsDel();
                        }
                        break;
                    // Always queued with BeginInvoke, so the control's handle must already exist.
                    // A payload that is not an Init is ignored. Otherwise the toolbar enters
                    // parsing and the controller initializes the named container.
                    case UGCommand.OpenContainer:
                        {
                            EmptyDel openContainerDel = () =>
                                                            {
                                                                Init ninfo = obj as Init;
                                                                if (ninfo == null)
                                                                {
                                                                    return;
                                                                }
                                                                
                                                                    CurrentState = State.ST_PARSING;  
                                                                    _mSaving = false;
                                                                    mPublisher.Init(ninfo.Fname);                              
                                                                
                                                            };
                            BeginInvoke(openContainerDel);
                            break;
                        }
                    // The state goes idle at once. The remaining flags are then cleared on the UI
                    // thread, so the next open starts with nothing checked and no recovery during
                    // parsing.
                    case UGCommand.CloseFile:
                        CurrentState = State.ST_NONE;
                        EmptyDel closeDel = () =>
                        {
                            _mParsing = false;
                            _mSaving = false;
                            _mHasCheckedElements = false;
                            _mCanRecoverOnParse = false;
                        };
                        if (InvokeRequired)
                        {
                            BeginInvoke(closeDel);
                        }
                        else
                        {
                            closeDel();    
                        }                        
                        break;
                    // Both commands only move the toolbar into parsing and disable the search box;
                    // no file is opened here.
                    case UGCommand.ReOpenFile:
                    case UGCommand.OpenFile:
                        cbSearch.Disable();
                        CurrentState = State.ST_PARSING;
                        break;
                    // obj true stops a running recovery and returns to parsing. obj false starts a
                    // save with the folder prompt, just like the save button.
                    case UGCommand.RunRecover:
                        {
                            bool stop = (bool)obj;
                            EmptyDel runRecoverDel = () =>
                                                         {
                                                             if (stop)
                                                             {
                                                                 _mSaving = false;
                                                                 mPublisher.Cancel(false, true);
                                                                 CurrentState = State.ST_PARSING;
                                                             }
                                                             else
                                                             {
                                                                 SaveFile();
                                                             }
                                                         };
                            if (InvokeRequired)
                            {
                                BeginInvoke(runRecoverDel);
                            }
                            else
                            {
                                runRecoverDel();
                            }
                        }                            
                        break;
                    // Reopens the file named in ReloadFileArgs through the three-argument OpenFile
                    // overload.
                    case UGCommand.ReloadFile:
                        ReloadFileArgs ra = (ReloadFileArgs) obj;
                        OpenFile(ra.FileName, ra.UseCache, ra.LogFilesPath);
                        break;
                    case UGCommand.DisableSaveButton:
                        {
                            UGVisibilityEventArgs vs = new UGVisibilityEventArgs();
                            btSaveFile.Enabled = false;
                            vs.ItemsActions.Add(UGMenuItems.SaveFile,UGMenuItemsActions.Disable);
                            if (ControlVisibilityChanged != null)
                            {
                                ControlVisibilityChanged(vs);
                            }
                        }
                        break;
                    case UGCommand.SplitterMoving:
                        _lastSplitterDistance = (int)obj;
                        SetControlsMargin(mPublisher, _lastSplitterDistance);
                        break;
                    // Exports an explicit item list. A null or empty list, or a cancelled folder
                    // dialog, ends the command without changing any state.
                    case UGCommand.SaveItems:
                        List<ObjId> items = (List<ObjId>)obj;
                        if (items == null || items.Count <= 0)
                        {
                            break;
                        }
                        string saveToPath = ShowSaveFileDialog();
                        if (string.IsNullOrEmpty(saveToPath))
                        {
                            break;
                        }
                        SaveItems(saveToPath, items);
                        break;
                    // The disconnect menu items stay enabled except during an injection save. The
                    // state comes from obj and the injection flag from the controller.
                    case UGCommand.CurrentStateChanged:
                        {
                            EmptyDel setStateDel = () =>
                            {
                                State state = (State)obj;
                                DbMainForm.EnableMenuItems(_disconnectItemsList, state != State.ST_SAVING || !mPublisher.IsInjection);
                            };
                            if (InvokeRequired)
                            {
                                BeginInvoke(setStateDel);
                            }
                            else
                            {
                                setStateDel();
                            }
                        }
                        
                        break;
                    case UGCommand.AddRecentFile:
                        if (obj == null)
                        {
                            break;
                        }
                        string filePath = (string)obj;
                        AddRecentFile(filePath);
                        break;
                    // Unlike most cases, this one uses Invoke, so the caller waits until the open
                    // has been set up on the UI thread.
                    case UGCommand.OpenFileByName:
                        MethodInvoker openFileDel = () =>
                                                        {
                                                            OpenFile((OpenFileParams)obj);
                                                        };
                        if (InvokeRequired)
                        {
                            Invoke(openFileDel);
                        }
                        else
                        {
                            openFileDel();
                        }
                        break;
                    // Disables the open and save buttons on the UI thread and passes the same to
                    // the menus. A later ST_NONE rebuild enables the open button again through
                    // SetStartFeatures.
                    case UGCommand.CriticalError:
                        {
                            MethodInvoker refreshDel = () =>
                                                           {
                                                               btOpenFile.Enabled = false;
                                                               btSaveFile.Enabled = false;
                                                           };

                            this.InvokeIfRequired(refreshDel);

                            UGVisibilityEventArgs vs = new UGVisibilityEventArgs();
                            vs.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Disable);
                            vs.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                            if (ControlVisibilityChanged != null)
                            {
                                ControlVisibilityChanged(vs);
                            }
                        }
                        break;
                    case UGCommand.ChangeSearchVisibility:
                        {
                            cbSearch.Visible = (bool) obj;
                        }
                    break;
                    case UGCommand.CurrentDllChanged:
                    SetSaveFileText();
                    break;
                    // Rebuilds the open filter, which depends on the DLL families UGController
                    // reports as in use.
                    case UGCommand.ReloadLicense:
                        SetFileFilter();
                    break;
                case UGCommand.FileExtensionChanged:
                        SetSaveFileText();
                    break;
                    default:
                        base.Notification(command, obj);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses between the split connect button and the plain one. Outside standard export
        /// mode, it counts the drop-down items that are Available and stops counting at two. With
        /// two or more, the split button with its menu is shown; with one or none, the plain button
        /// is shown. In standard export mode both are hidden. A null controller leaves both
        /// unchanged.
        /// </summary>
        public void UpdateOpenButtonState(UGController controller)
        {
            if (controller != null)
            {
                if (!controller.StandardExportMode)
                {
                        bool showOpenConnectionDropDown = false;
                        int menuItemsEnabled = 0;
                        foreach (ToolStripItem item in btOpenConnection.DropDown.Items)
                        {
                            if (item.Available)
                            {
                                menuItemsEnabled++;
                            }
                            if (menuItemsEnabled  > 1)
                            {
                                showOpenConnectionDropDown = true;
                                break;
                            }
                        }
                        // Exactly one of the two connect buttons ends up visible and enabled, and
                        // the plain one is the default when the menu would offer one choice at
                        // most.
                        btOpenConnection.Visible = btOpenConnection.Enabled = showOpenConnectionDropDown;
                        btOpenConnectionEmpty.Visible = btOpenConnectionEmpty.Enabled = !showOpenConnectionDropDown;
                }
                else
                {
                    btOpenConnection.Visible = false;
                    btOpenConnection.Enabled = false;
                    btOpenConnectionEmpty.Visible = false;
                    btOpenConnectionEmpty.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Starts recovery of an explicit item list into outFolder, without reading the tree's
        /// checked items. An empty folder or list returns at once without setting _mSaving.
        /// </summary>
        private void SaveItems(string outFolder, List<ObjId> items)
        {
            if (string.IsNullOrEmpty(outFolder) || items == null || items.Count == 0)
            {
                return;
            }
            _mSaving = true;
            Recover rn = new Recover
            {
                Fname = outFolder,
                Items = items
            };
            // Copies the controller's output encoding into the request before the state changes
            // and progress is reset.
            UGController.SetEncoding(ref rn, mPublisher);
            // ST_PARSINGSAVING is chosen only when recovery during parsing is allowed and parsing
            // is still running; otherwise the state is a plain ST_SAVING.
            if (_mCanRecoverOnParse && _mParsing)
            {
                CurrentState = State.ST_PARSINGSAVING;
            }
            else
            {
                CurrentState = State.ST_SAVING;
            }
            mPublisher.Notify(UGCommand.ReInitProgress);
            mPublisher.Recover(rn);
        }

        /// <summary>
        /// Resting layout of the toolbar, used for ST_NONE and at startup. A save-partition feature
        /// forces file saving on. Open is enabled unless opening is disabled program-wide,
        /// cancel-open is hidden, and save is shown and enabled only when elements are checked. The
        /// server buttons are set only once a publisher exists.
        /// </summary>
        private void SetStartFeatures()
        {

            UGVisibilityEventArgs ss = new UGVisibilityEventArgs();
            if (_features.SavePartition)
            {
                _features.SaveFile = true;
            }
            // Without the OpenFile feature the open buttons are left as they are, and only the
            // save and server parts are reset.
            if (_features.OpenFile)
            {
                if (!Program.IsFileOpenDisabled)
                {
                    btOpenFile.Enabled = true;
                }
                btOpenFile.Image = Images.OpenFile.ToBitmap();
                SetButtonsVisibility(btOpenFile, btCancelOpenFile, true);
                ss.ItemsActions.Clear();
                ss.ItemsActions.Add(UGMenuItems.OpenFile, Program.IsFileOpenDisabled ? UGMenuItemsActions.Disable : UGMenuItemsActions.Enable);
                ss.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Disable);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
                ss.ItemsActions.Clear();
                ss.ItemsActions.Add(UGMenuItems.OpenFile, UGMenuItemsActions.Show);
                ss.ItemsActions.Add(UGMenuItems.CancelOpenFile, UGMenuItemsActions.Show);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
            }
            if (!_features.SaveFile)
            {
                btSaveFile.Visible = false;
                btCancelSaveFile.Visible = false;
                ss.ItemsActions.Clear();
                ss.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Hide);
                ss.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Hide);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
            }
            else
            {
                ss.ItemsActions.Clear();
                ss.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Show);
                ss.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Show);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
                ss.ItemsActions.Clear();
                ss.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                ss.ItemsActions.Add(UGMenuItems.CancelSaveFile, UGMenuItemsActions.Disable);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
                // With nothing checked, the save button is shown but disabled, and the menus are
                // told the same.
                if (!_mHasCheckedElements)
                {
                    btSaveFile.Enabled = false;
                    SetButtonsVisibility(btSaveFile, btCancelSaveFile, true);
                    ss.ItemsActions.Clear();
                    ss.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Disable);
                    if (ControlVisibilityChanged != null)
                    {
                        ControlVisibilityChanged(ss);
                    }
                }
                else
                {
                    btSaveFile.Enabled = true;
                    SetButtonsVisibility(btSaveFile, btCancelSaveFile, true);
                    // EnabledChanged fires only when the value actually changes, so this explicit
                    // call brings the server export buttons into line even when save was already
                    // enabled.
                    OnSaveFileEnabledChanged();
                    btSaveFile.Image = Images.ExportPst.ToBitmap();
                    ss.ItemsActions.Clear();
                    ss.ItemsActions.Add(UGMenuItems.SaveFile, UGMenuItemsActions.Enable);
                    if (ControlVisibilityChanged != null)
                    {
                        ControlVisibilityChanged(ss);
                    }
                }
            }

            // The server buttons depend on the controller. The standard export pair appears only
            // with the EDB DLL loaded, and its cancel button is disabled. The export-to-server
            // button follows UseInjection outside standard export mode. Its cancel button is
            // always hidden and disabled while resting.
            if (mPublisher != null)
            {
                ss.ItemsActions.Clear();

                if (UGController.IsEdbDllInited)
                {
                    SetButtonsVisibility(btStandardSaveToES, btCancelStandardSaveToES, true);
                    btCancelStandardSaveToES.Enabled = false;
                    ss.ItemsActions.Add(UGMenuItems.CancelStandardSaveToEs, UGMenuItemsActions.Disable);

                }
                else
                {
                    btStandardSaveToES.Visible = false;
                    btCancelStandardSaveToES.Visible = false;
                }
                if (!mPublisher.StandardExportMode)
                {
                    btSaveToES.Visible = UseInjection;
                    ss.ItemsActions.Add(UGMenuItems.SaveToEs, UseInjection ? UGMenuItemsActions.Show : UGMenuItemsActions.Hide);
                }
                else
                {
                    btSaveToES.Visible = false;
                    btSaveToES.Enabled = false;
                    // Standard export mode also hides the connect menu item, so menus offer
                    // neither connecting nor exporting to a live server.
                    ss.ItemsActions.Add(UGMenuItems.OpenEs, UGMenuItemsActions.Hide);
                    ss.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Hide);
                }
                btCancelSaveToES.Visible = false;
                btCancelSaveToES.Enabled = false;
                ss.ItemsActions.Add(UGMenuItems.CancelSaveToEs, UGMenuItemsActions.Disable);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(ss);
                }
            }
        }

        /// <summary>
        /// Builds _filter from the DLL families in use. Each entry has the form "title (ext,
        /// ext)|ext;ext|", and fltIndex counts entries as they are added. Resource read errors are
        /// logged and leave the filter partly built.
        /// </summary>
        void SetFileFilter()
        {
            try
            {
                _filter = string.Empty;
                int fltIndex = 1;
                // Exchange stores add one entry, and its index is recorded only when Pelnerix logs
                // are supported.
                if (UGController.UsePelnerixDlls)
                {
                    string extFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/ExchangeExtensions");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/ExchangeMailStore") + " " + GetExtensionsFilter(extFilter.Split(';')) + "|";
                    if (UGController.LogsTypesList.Contains(UGController.LogsType.Pelnerix))
                    {
                        LogsFilterIndexis.Add(fltIndex++);
                    }
                }
                // Outlook adds two entries, online and offline data files, and neither is recorded
                // as a logs entry.
                if (UGController.UseOlrDlls)
                {
                    string extFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/OutlookExtensions");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/OutlookDataFile") + " " + GetExtensionsFilter(extFilter.Split(';')) + "|";
                    fltIndex++;

                    string extFilter1 = ProductManager.ReadResource("App/Strings/OpenFileDialog/OfflineOutlookExtensions");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/OfflineOutlookDataFile") + " " + GetExtensionsFilter(extFilter1.Split(';')) + "|";
                    fltIndex++;
                }
                // SQL adds three entries: databases, a single database and backups. Its index is
                // recorded only when SQL logs are supported.
                if (UGController.UseDrSqlDlls)
                {
                    string extFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabasesExtensions");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabases") + " " + GetExtensionsFilter(extFilter.Split(';')) + "|";

                    string extMdfFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabaseExtension");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabase") + " " + GetExtensionsFilter(extMdfFilter.Split(';')) + "|";

                    string sqlFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerBackupExtension");
                    _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerBackup") + " " + GetExtensionsFilter(sqlFilter.Split(';')) + "|";
                    if (UGController.LogsTypesList.Contains(UGController.LogsType.Sql))
                    {
                        LogsFilterIndexis.Add(fltIndex++);
                    }
                }

                // With more than one family entry, an all-supported-formats entry is put first and
                // every recorded index moves up by one. Example: Exchange with Pelnerix logs plus
                // Outlook gives the list [1] and fltIndex 4. The list becomes [2], then [1,2] with
                // the new first entry, and after the all-files entry at index 5 it is [1,2,5].
                if (fltIndex > 2)
                {
                    for (int i = 0; i < LogsFilterIndexis.Count; i++)
                    {
                        LogsFilterIndexis[i] = LogsFilterIndexis[i] + 1;
                    }
                    _filter = _filter.Insert(0, GetAllSupportedFormats() + "|");
                    LogsFilterIndexis.Insert(0, 1);
                    fltIndex++;
                }
                // The all-files entry comes last, without a trailing pipe, and its index is always
                // recorded.
                _filter += ProductManager.ReadResource("App/Strings/OpenFileDialog/FilterAllFiles");
                LogsFilterIndexis.Add(fltIndex);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, ("SetFileFilter Error: " + ex.Message + " " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Builds the all-supported-formats entry. The extension lists of each family in use are
        /// joined with semicolons, and isFirst ensures a separator is added only before the second
        /// and later parts. The combined list is then formatted like any single entry.
        /// </summary>
        private string GetAllSupportedFormats()
        {
            string title = ProductManager.ReadResource("App/Strings/OpenFileDialog/AllSupportedFormats");
            string extFilter = "";
            bool isFirst = true;
            if (UGController.UsePelnerixDlls)
            {
                extFilter = ProductManager.ReadResource("App/Strings/OpenFileDialog/ExchangeExtensions");
                isFirst = false;
            }
            if (UGController.UseOlrDlls)
            {
                // Outlook contributes both its online and offline extension lists, separated by a
                // semicolon.
                extFilter += (isFirst ? "" : ";") + ProductManager.ReadResource("App/Strings/OpenFileDialog/OutlookExtensions") + ";" + ProductManager.ReadResource("App/Strings/OpenFileDialog/OfflineOutlookExtensions");
                isFirst = false;
            }
            if (UGController.UseDrSqlDlls)
            {
                extFilter += (isFirst ? "" : ";") + ProductManager.ReadResource("App/Strings/OpenFileDialog/SqlServerDatabasesExtensions");
                isFirst = false;
            }
            title += " " + GetExtensionsFilter(extFilter.Split(';'));
            return title;
        }

        /// <summary>
        /// Builds the display part and the pattern part by filling a {0} placeholder repeatedly.
        /// For ["*.pst", "*.ost"], the first pass turns "({0})" into "(*.pst, {0})" and "{0}" into
        /// "*.pst;{0}", and the last pass fills in "*.ost", giving "(*.pst, *.ost)|*.pst;*.ost".
        /// Split on an empty string yields one empty element, so an empty resource gives "()|".
        /// </summary>
        private string GetExtensionsFilter(string[] extList)
        {
            if (extList.Length == 0)
            {
                return string.Empty;
            }
            string displayFilter = "({0})";
            string extensionFilter = "{0}";
            for (int i = 0; i < extList.Length; i++)
            {
                if (i == extList.Length - 1)
                {
                    // The last element closes both placeholders; every earlier element leaves a
                    // fresh {0} for the next one.
                    displayFilter = string.Format(displayFilter, extList[i]);
                    extensionFilter = string.Format(extensionFilter, extList[i]);
                }
                else
                {
                    displayFilter = string.Format(displayFilter, (extList[i] + ", {0}"));
                    extensionFilter = string.Format(extensionFilter, (extList[i] + ";{0}"));
                }

            }
            return displayFilter + "|" + extensionFilter;
        }

        /// <summary>
        /// Controller callback after a cancel. Stopping the parse keeps a running save as ST_SAVING
        /// or goes idle, resets the checked flag through CheckStateInform and disables search.
        /// Stopping recovery returns to parsing if the file is still parsing. When both flags
        /// arrive, the second assignment decides, and it reads _mParsing after the first
        /// assignment's setter may already have cleared it.
        /// </summary>
        private void OnCancelFinished(bool stopParse, bool stopRecover)
        {
            if (stopParse)
            {
                CurrentState = _mSaving ? State.ST_SAVING : State.ST_NONE;
                Notification(UGCommand.CheckStateInform, false);
                cbSearch.Disable();
            }
            if (stopRecover)
            {
                CurrentState = _mParsing ? State.ST_PARSING : State.ST_NONE;
            }
        }

        /// <summary>
        /// Guard used by the public action methods, so a call does nothing unless the matching
        /// button is both enabled and visible. A null button counts as inactive.
        /// </summary>
        private bool IsButtonActive(ToolStripButton button)
        {
            if (button == null)
            {
                return false;
            }
            if (button.Enabled && button.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test for the split connect button, which is a different ToolStripItem type.
        /// </summary>
        private bool IsButtonActive(ToolStripSplitButton button)
        {
            if (button == null)
            {
                return false;
            }
            if (button.Enabled && button.Visible)
            {
                return true;
            }
            return false;
        }

        private void OpenFile_Click(object sender, EventArgs e)
        {
            OpenFile();
        }

        /// <summary>
        /// Opens a named file with the cache on and with the controller's current deleted-items and
        /// time-zone settings. The network check and the logs path are passed through.
        /// </summary>
        public void OpenFile(string fileName, bool checkNetwork=true, string logFilesPath="")
        {
            OpenFileParams openFileParams = new OpenFileParams
            {
                FileName = fileName,
                UseCache = true,
                ShowDeletedItemsMode = mPublisher.ShowDeletedItems, 
                TimeZone = mPublisher.TimeZone,
                CheckNetwork = checkNetwork,
                LogsPath = logFilesPath
            };
            OpenFile(openFileParams);
        }

        /// <summary>
        /// Variant with an explicit deleted-items mode. The time zone keeps its default and the
        /// network check stays on through the OpenFileParams default.
        /// </summary>
        public void OpenFile(string fileName, UGController.ShowDeletedItemsMode showDeletedItems)
        {
            OpenFileParams openFileParams = new OpenFileParams
                                                {
                                                    FileName = fileName,
                                                    UseCache = true,
                                                    ShowDeletedItemsMode = showDeletedItems
                                                };
            OpenFile(openFileParams);
        }

        /// <summary>
        /// Handler for Program.CloseProcessEvent. Once the close thread ends, it replays the open
        /// that OpenFile deferred, queued onto the UI thread when needed.
        /// </summary>
        private void CloseProcessCompleted(object source, EventArgs e)
        {
            EmptyDel del=null;
            try
            {
                Log(LogType.ToFile, "CloseProcessCompleted");
                del = delegate
                               {
                                   OpenFile(_openFileAfterClose, _useCacheAfterClose);
                               };
                if (InvokeRequired)
                {                    
                    BeginInvoke(del); 
                }
                else
                {
                    del();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "CloseProcessCompleted Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Main open path. It resolves the file name, checks that the file exists (with
        /// reachability for network paths) and otherwise falls back to the open dialog. It then
        /// defers while a close thread runs, rejects locked files, asks to disconnect live servers,
        /// loads the DLLs, records the file as recent, optionally asks for an auto-save folder,
        /// cancels a running save and starts parsing through mPublisher.Init. It returns false when
        /// rejected or on an error, and true when parsing starts or when the auto-start folder
        /// prompt is cancelled.
        /// </summary>
        public bool OpenFile(OpenFileParams openFileParams)
        {
            string fileName = openFileParams.FileName;
            try
            {
                // Cleared first, so it stays false even when this call returns early through one
                // of the rejections below.
                mPublisher.ParseDbIsCompleted = false;

                // With an MHD stream, the name is not treated as a local path, so the existence
                // checks, the lock check and the recent-file recording are all skipped.
                if (!mPublisher.UseMhdStream)
                {
                    // A stream.txt file in the current directory replaces the requested name with
                    // its contents and disables the recent menu. A name the controller rejects as
                    // too long shows an error, sets ST_NONE and returns false.
                    if (File.Exists("stream.txt"))
                    {
                        mPublisher.Notify(UGCommand.DisableRecentMenu, false);
                        fileName = File.ReadAllText("stream.txt");
                        if (!mPublisher.CheckFileNameLenght(fileName))
                        {
                            Utils.ShowError(Errors.StreamPathTooLongText, UGStartup.RunMode);
                            CurrentState = State.ST_NONE;
                            return false;
                        }
                    }
                    Log(LogType.ToFile, "Trying to open: " + fileName);
                    bool canProcceed = false;
                    string status = "  File not exists";
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        DriveInfo driveInfo = null;
                        // Network paths are checked for reachability first when CheckNetwork is
                        // set: a mapped drive uses DriveInfo.IsReady, and an unmapped path is
                        // pinged. status records the reason for the log line if the file is
                        // rejected.
                        if (IsDirNetwork(fileName, ref driveInfo))
                        {
                            if (openFileParams.CheckNetwork)
                            {
                                bool isNetworkExist = (driveInfo != null) ? driveInfo.IsReady : CheckNetworkExist(fileName);
                                if (isNetworkExist)
                                {
                                    if (ZlpIOHelper.FileExists(fileName))
                                    {
                                        canProcceed = true;
                                    }
                                }
                                else
                                {
                                    status = "  Network not exists";
                                }
                            }
                            else
                            {
                                if (ZlpIOHelper.FileExists(fileName))
                                {
                                    canProcceed = true;
                                }
                            }
                        }
                        else
                        {
                            if (ZlpIOHelper.FileExists(fileName))
                            {
                                canProcceed = true;
                            }
                        }
                    }
                    // A missing or empty name shows the file dialog instead, and its result is
                    // returned. AWS and Azure streaming skip this fallback and go on with the name
                    // as given.
                    if (string.IsNullOrEmpty(fileName) || !canProcceed)
                    {
                        if (!UGStartup.UseAwsStream && !UGStartup.UseAzure)
                        {
                            Log(LogType.ToFile, fileName + status);
                            return OpenFile();
                        }
                    }
                }

                // While Program's close thread runs, the request is stored and
                // CloseProcessCompleted replays it later. The handler is attached again on each
                // deferral.
                if (Program.IsCloseThreadRunning)
                {
                    Log(LogType.ToFile, "WaitCloseThread");
                    Program.CloseProcessEvent += CloseProcessCompleted;
                    _openFileAfterClose = fileName;
                    _useCacheAfterClose = openFileParams.UseCache;
                    return false;
                }

                if (!mPublisher.UseMhdStream && !UGStartup.UseAwsStream && !UGStartup.UseAzure)
                {
                    // A file that cannot be opened for reading is reported with a warning, and the
                    // open dialog is shown again.
                    if (IsFileLocked(fileName))
                    {
                        Log(LogType.ToFile, fileName + " File locked");
                        string message = Path.GetFileName(fileName) + Environment.NewLine +
                                         ProductManager.ReadResource("App/Strings/DialogForms/FileOpenAccessError");
                        MessageBox.Show(message, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return OpenFile();
                    }
                }

                // Declining the disconnect prompt ends the open without changing the state.
                if (!ShowDisconnectConfirmation(fileName))
                {
                    return false;
                }

                mPublisher.InitNecessaryDlls(fileName);

                // The file's folder becomes the next start directory of the dialog. The file is
                // recorded in the recent list and as the controller's last opened file, with its
                // logs folder, for the reopen at the next startup.
                if (!mPublisher.UseMhdStream)
                {
                    ZlpFileInfo fi = new ZlpFileInfo(fileName);
                    ProductManager.LastOpenDirectory = fi.DirectoryName;

                    Log(LogType.ToFile, string.Format("Trying to set LastOpenedFile to [{0}]", fileName));

                    AddRecentFile(fileName, openFileParams.LogsPath);
                    mPublisher.Notify(UGCommand.ReloadRecentFiles, fileName);
                    mPublisher.LastOpenedFile = fileName;

                    mPublisher.LastOpenedFileLogsFolder = openFileParams.LogsPath;
                }

                // Auto-start asks for the output folder now, with the save hotkey unregistered
                // during the dialog. When the EDB DLL is loaded, the dialog also offers the PST
                // encoding. Cancelling registers the hotkey again and returns true without
                // opening. Choosing a folder sets _autoSave so that the Initialized notification
                // later saves to it.
                if (_autoStart)
                {
                    string outputFolder = string.Empty;
                    UGFolderBrowser fd = new UGFolderBrowser();
                    Form form = ParentForm;
                    if (form != null)
                    {
                        UGHotKeys.UnregisterHotKey(form.Handle, SaveHotkeyId);
                        string container = (UGController.IsEdbDllInited || UGController.IsOlrDllInited)
                                               ? ProductManager.ReadResource("App/Strings/OpenFileDialog/SaveText")
                                               : ProductManager.ReadResource("App/Strings/OpenFileDialog/SaveSqlScripts");
                        outputFolder = UGController.IsEdbDllInited
                                           ? fd.SelectFolder(FolderBrowser.DialogTitle, ProductManager.LastSaveDirectory,
                                                             form.Handle, container,
                                                             (UGController.PstEncodings)mPublisher.PstEncoding, true)
                                           : fd.SelectFolder(ProductManager.LastSaveDirectory, container);
                        if (string.IsNullOrEmpty(outputFolder))
                        {
                            UGHotKeys.RegisterHotKey(form.Handle, SaveHotkeyId, HotkeyModControl,
                                                     (uint)Keys.S);
                            return true;
                        }
                        _autoSave = true;
                        UGHotKeys.RegisterHotKey(form.Handle, SaveHotkeyId, HotkeyModControl,
                                                 (uint)Keys.S);
                    }
                    // Without a parent form, no dialog is shown and an empty output folder is
                    // stored.
                    _outputFolder = outputFolder;
                    ProductManager.LastSaveDirectory = outputFolder;
                }

                // Partitions are reset for every new file. If a save is running, its recovery is
                // cancelled and the toolbar goes idle before parsing begins.
                _mParsing = true;
                _mUsePartitions = false;
                if (_mSaving || CurrentState == State.ST_SAVING)
                {
                    mPublisher.Cancel(false, true);
                    CurrentState = State.ST_NONE;
                    _mSaving = false;
                }

                // The hidden parameter text is processed as a command line on every open, before
                // the main page is prepared.
                string[] args = UGStartup.ParseCommandLine(_tHiddenParams.Text);
                UGStartup.ProcessCommandLine(ref args);
                // The main page's navigation and search are reset before Init. Tree checkboxes and
                // reload are enabled after it, and the state becomes ST_PARSING only once Init has
                // returned.
                mPublisher.Notify(UGCommand.HideCtrl, "PageNavigation", ControlOwned.Main.ToString());
                mPublisher.Notify(UGCommand.ClearSearchPanel, null, ControlOwned.Main.ToString());

                mPublisher.Notify(UGCommand.OpenFile, fileName, ControlOwned.Main.ToString());
                mPublisher.Notify(UGCommand.ResetSearchControl, null, ControlOwned.Main.ToString());
                mPublisher.UseOpenCache = openFileParams.UseCache;
                mPublisher.Init(fileName, false, openFileParams.ShowDeletedItemsMode, openFileParams.TimeZone, openFileParams.LogsPath);
                mPublisher.Notify(UGCommand.EnableTreeCheckBoxes, true, ControlOwned.Main.ToString());
                mPublisher.Notify(UGCommand.EnableReloadFile, openFileParams.UseCache, ControlOwned.Main.ToString());
                CurrentState = State.ST_PARSING;
                mPublisher.Notify(UGCommand.SetInitializingStatus, null, ControlOwned.Main.ToString());
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole,
                    "OpenFile Error: " + fileName + " " + openFileParams.UseCache + " " + ex.Message + " " + ex.StackTrace);
                CurrentState = State.ST_NONE;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Confirms disconnecting live servers that belong to the target product. Opening an
        /// Exchange or Outlook file while Exchange servers are connected, or an SQL file while
        /// OpenInjection servers are connected, asks the user. The answer No cancels the open;
        /// otherwise the servers are disconnected. Other products, and cases without connected
        /// servers, return true at once.
        /// </summary>
        private bool ShowDisconnectConfirmation(string fileName)
        {
            UGController.ProductsNames targetProduct = mPublisher.GetTargetProduct(fileName);
            if (targetProduct == UGController.ProductsNames.Pelnerix || targetProduct == UGController.ProductsNames.Olr)
            {
                if (mPublisher.HasConnectedServers(InjectionTypes.Exchange))
                {
                    DialogResult exDialogResult = mPublisher.ShowYesNoDialog(
                        ProductManager.ReadResource("App/Strings/DialogForms/DisconnectConfirmationBodyES"),
                        ProductManager.ReadResource("App/Strings/DialogForms/DisconnectConfirmationCaptionES"),
                        Images.GetProductIcon(ProductManager.InternalProductHandle, new Size(16, 16)),
                        SystemIcons.Question, null);
                    if (exDialogResult == DialogResult.No)
                    {
                        return false;
                    }
                    mPublisher.DisconnectServers(InjectionTypes.Exchange);
                }
                return true;
            }
            else if (targetProduct == UGController.ProductsNames.DrSql)
            {
                if (mPublisher.HasConnectedServers(InjectionTypes.OpenInjection))
                {
                    DialogResult dialogResult = mPublisher.ShowYesNoDialog(
                        ProductManager.ReadResource("App/Strings/DialogForms/DisconnectConfirmationBodySS"),
                        ProductManager.ReadResource("App/Strings/DialogForms/DisconnectConfirmationCaptionSS"),
                        Images.GetProductIcon(ProductManager.InternalProductHandle, new Size(16, 16)),
                        SystemIcons.Question, null);
                    if (dialogResult == DialogResult.No)
                    {
                        return false;
                    }
                    mPublisher.DisconnectServers(InjectionTypes.OpenInjection);
                }
                return true;
            }
            return true;

        }

        /// <summary>
        /// Writes to the recent-file list through XmlManager. An empty path, or a missing
        /// publisher, is ignored.
        /// </summary>
        private void AddRecentFile(string filePath, string logFilesPath = "")
        {
            if (string.IsNullOrEmpty(filePath) || mPublisher == null)
            {
                return;
            }
            LordaRio.UI.Common.XmlManager.AddRecentFile(filePath, logFilesPath);
        }

        /// <summary>
        /// Decides whether a path lies on a network share. Extended-length paths are decided by
        /// their prefix: \\?\UNC\ counts as network and any other \\?\ path as local. Otherwise the
        /// path root is compared case-insensitively with each drive name without its trailing
        /// backslash, and a matching network drive is returned in driveInfo. A root with no
        /// matching drive leaves driveInfo null, so callers fall back to pinging. An exception
        /// counts as local.
        /// </summary>
        private bool IsDirNetwork(string outpath, ref DriveInfo driveInfo)
        {
            try
            {
                if (outpath.StartsWith(@"\\?\UNC\"))
                {
                    return true;
                }
                else if (outpath.StartsWith(@"\\?\"))
                {
                    return false;
                }

                string outPathRoot = ZlpPathHelper.GetDirectoryRoot(outpath);

                DriveInfo[] allDrives = DriveInfo.GetDrives();

                foreach (var drive in allDrives)
                {
                    string driveName = drive.Name.TrimEnd(new[] { '\\' });
                    if (string.Equals(driveName, outPathRoot.TrimEnd(new[] { '\\' }),
                                      StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (drive.DriveType == DriveType.Network)
                        {
                            driveInfo = drive;
                            return true;
                        }
                        return false;
                    }
                }
                return true;//cannot find type of drive in drive list. return true for safety (we will check path existence later)
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pings the host part of a UNC path with a 120 ms timeout. Leading backslashes are
        /// trimmed, and the text up to the next backslash is the host, so \\server\share\a.edb
        /// gives "server". A failed reply or an exception is logged and returns false.
        /// </summary>
        private bool CheckNetworkExist(string outpath)
        {
            try
            {
                string hostName = outpath.TrimStart('\\');
                int startIndex = hostName.IndexOf("\\");
                if (startIndex > 0)
                {
                    hostName = hostName.Substring(0, startIndex);
                }
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(hostName, 120);//generates exception when host not exists
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    return true;
                }
                Log(LogType.FileAndConsole, string.Format("Can't ping network directory: {0}. Host: {1}.", outpath, hostName));
                return false;
            }
            catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "CheckNetworkExist Error: " + ex.Message + " " + ex.StackTrace + "  " + outpath);
                return false;
            }
        }

        /// <summary>
        /// Shows the open dialog and opens the file the user selects. It does nothing and returns
        /// false unless the open button is active. The start folder is the last open directory, or
        /// the user's documents folder when that directory is on an unreachable network share. The
        /// file is opened without a network check, and the method returns true once a file is
        /// chosen, whatever that open yields.
        /// </summary>
        public bool OpenFile()
        {
            try
            {
                if (IsButtonActive(btOpenFile))
                {
                    ProductManager.LoadXmlDocuments();
                    string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    DriveInfo driveInfo = null;
                    if (IsDirNetwork(ProductManager.LastOpenDirectory, ref driveInfo))
                    {
                        bool isNetworkExist = (driveInfo != null) ? driveInfo.IsReady : CheckNetworkExist(ProductManager.LastOpenDirectory);                        
                        if (isNetworkExist)
                        {
                            directory = ProductManager.LastOpenDirectory;
                        }
                    }
                    else
                    {
                        directory = ProductManager.LastOpenDirectory;
                    }
                    if (!UseServerCoreOpenDialog || !CommonUtils.CheckServerCoreOs())
                    {
                        // The dialog object is reused, so its strings, checkbox, logs path,
                        // filter, start folder and file name are reset before each showing.
                        _fileOpenDlg.InitializeStrings();
                        _fileOpenDlg.ResetCheckState();
                        _fileOpenDlg.ClearLogsPath();
                        _fileOpenDlg.FileDlgFilter = _filter;
                        _fileOpenDlg.FileDlgInitialDirectory = directory;
                        _fileOpenDlg.FileDlgFileName = "";
                        _fileOpenDlg.ResetLogsPathEnableState();
                        // A background STA thread waits for the dialog window to appear and then
                        // notifies the controller while ShowDialog is blocking. It is aborted once
                        // the dialog returns, in case it is still polling.
                        Thread threadShell = new Thread(WaitOpenFileDialogHandle)
                                                 {
                                                     Name = "WaitOpenFileDialogHandle", 
                                                     IsBackground = true
                                                 };
                        threadShell.SetApartmentState(ApartmentState.STA);
                        threadShell.Start();
                        DialogResult dlgResult = _fileOpenDlg.ShowDialog(this);
                        threadShell.Abort();
                        mPublisher.Notify(UGCommand.SetUpdateFormOwner);
                        if (dlgResult == DialogResult.OK)
                        {
                            LastSelectedFilterIndex = _fileOpenDlg.FileDlgFilterIndex;
                            string filename = _fileOpenDlg.FileDlgFileName;
                            string logsFilesPath = _fileOpenDlg.LogFilesPath;
                            // Log files are passed on only for file types the controller says can
                            // have them; for other types the logs path is dropped.
                            if (!UGController.CanHaveLogsFiles(filename))
                            {
                                logsFilesPath = String.Empty;
                            }
                            OpenFile(filename, false, logsFilesPath);
                            return true;
                        }
                        return false;
                    }
                    // Win32 branch with the same flow through GetOpenFileName. GetOpenFileName can
                    // change the process's current directory, so it is restored after a selection,
                    // and no logs path is passed.
                    Win32.OpenFileName openFileName = InitOpenFileName(directory);
                    string appDir = Environment.CurrentDirectory;
                    
                        Thread threadApi = new Thread(WaitOpenFileDialogHandle)
                                                   {
                                                       Name = "WaitOpenFileDialogHandle_API", 
                                                       IsBackground = true
                                                   };
                        threadApi.SetApartmentState(ApartmentState.STA);
                        threadApi.Start();
                        Log(LogType.ToFile, "OpenFileDialog ServerCore. Open.");
                        bool apiDlgResult = Win32.GetOpenFileName(openFileName);
                        threadApi.Abort();
                        mPublisher.Notify(UGCommand.SetUpdateFormOwner);
                        if (apiDlgResult)
                        {
                            Log(LogType.ToFile, "OpenFileDialog ServerCore. Select.");
                            Environment.CurrentDirectory = appDir;
                            LastSelectedFilterIndex = openFileName.filterIndex;
                            string filename = openFileName.file;
                            OpenFile(filename, false, "");
                            return true;
                        }
                        Log(LogType.ToFile, "OpenFileDialog ServerCore. Cancel.");
                        return false;
                    
                }
                return false;
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "Open Error: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Polls every 10 ms until a window of class "#32770" with the dialog's title exists, waits
        /// 100 ms more and then sends SetUpdateFormOwner. The loop has no timeout; it ends when the
        /// window is found, or when OpenFile aborts the thread.
        /// </summary>
        private void WaitOpenFileDialogHandle()
        {
            try
            {
                do
                {
                    Thread.Sleep(10);
                } while (Win32.FindWindow("#32770", Resources.OpenFileDialog.Title) == IntPtr.Zero);

                Thread.Sleep(100);
                mPublisher.Notify(UGCommand.SetUpdateFormOwner);
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "WaitOpenFileDialogHandle Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A file counts as locked when opening it for reading throws for any reason, so a missing
        /// or unreadable file also counts as locked. The stream is closed at once.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (ZlpIOHelper.OpenRead(filePath))
                {
                }
            }
            catch
            {
                return true;
            }
            return false;
        }

        private void btCancelOpenFile_Click(object sender, EventArgs e)
        {
            CancelOpenFile();
        }

        /// <summary>
        /// Cancels parsing after a yes/no confirmation whose text depends on the loaded DLL. It
        /// goes ahead only when the form returns 2 and the controller is parsing. If the main tree
        /// already has nodes, the controller's Cancel stops the parse; with an empty tree, the main
        /// page is asked to cancel the opening instead. Both paths clear _mParsing, and this method
        /// does not assign CurrentState.
        /// </summary>
        public void CancelOpenFile()
        {
            try
            {
                Log(LogType.ToFile, "Cancel opening click.");
                if (IsButtonActive(btCancelOpenFile))
                {
                    string fileOpenCancelConfirmBodyText = UGController.IsEdbDllInited || UGController.IsSqlDllInited ? Dialogs.FileOpenCancelConfirmBody : Dialogs.FileOpenCancelConfirmBodyPst;
                    string fileOpenCancelConfirmCaptionText =
                        ProductManager.ReadResource("App/Strings/DialogForms/FileOpenCancelConfirmCaption");
                    
                    UserForm form = mPublisher.ConstructYesNoForm(fileOpenCancelConfirmBodyText, GuiCommand.Invalid,
                                                                 GuiCommand.Invalid);
                
                    int nRes = mPublisher.ShowForm(form, null, fileOpenCancelConfirmCaptionText, SystemIcons.Question, false, true, null);
                    
                    if (nRes == 2)
                    {
                        if (mPublisher.CurrentState == State.ST_PARSING ||
                            mPublisher.CurrentState == State.ST_PARSINGSAVING)
                        {
                            TreeNodeCollection nodes =
                                (TreeNodeCollection)
                                mPublisher.Request(UGCommand.GetNodes, null, ControlOwned.Main.ToString());
                            if (nodes.Count > 0)
                            {
                                try
                                {
                                    Log(LogType.ToFile, "Cancel opening.");
                                    mPublisher.Cancel(true, false);
                                } catch(Exception ex)
                                {
                                    Log(LogType.FileAndConsole, "CancelOpenFile Error: " + ex.Message + " " + ex.StackTrace);
                                }
                                _mParsing = false;    
                            }
                            else
                            {
                                mPublisher.Notify(UGCommand.SetNeedCancelOpening, null, ControlOwned.Main.ToString());
                                _mParsing = false;
                            }  
                        }
                    }
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "CancelOpen Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btSaveFile_Click(object sender, EventArgs e)
        {
            SaveFile();
        }

        /// <summary>
        /// Auto-save path used after Initialized, with no folder dialog. It checks the demo limits,
        /// collects the checked items of the given page into rn, resets progress and starts
        /// recovery, and sets the state only afterwards.
        /// </summary>
        private void SaveFile(string outputFolder, ControlOwned controlOwned)
        {
            if (mPublisher.CheckDemoLimitations())
            {
                return;
            }

            _mSaving = true;

            Recover rn = new Recover();
            UGController.SetEncoding(ref rn, mPublisher);
            rn.Fname = outputFolder;
            rn.Items = new List<ObjId>();

            // The tree root is notified before the checked items are collected, which the
            // interactive SaveFile does not do.
            mPublisher.Notify(UGCommand.TreeCheckRoot);
            mPublisher.Notify(UGCommand.GetCheckedElementsForRecover, rn, controlOwned.ToString());
                    
            mPublisher.Notify(UGCommand.ReInitProgress);
            mPublisher.Recover(rn);
            
            if (_mCanRecoverOnParse && _mParsing)
            {
                CurrentState = State.ST_PARSINGSAVING;
            }
            else
            {
                CurrentState = State.ST_SAVING;
            }
        }

        /// <summary>
        /// Interactive save. It asks for a folder, collects the checked items of the active page
        /// into rn, sets the state and publishes an initializing progress step. Recovery starts at
        /// once only if collecting left RequestItemsNodesList empty; otherwise rn is handed to the
        /// controller's Rec property instead of calling Recover.
        /// </summary>
        public void SaveFile()
        {
            try
            {
                if (mPublisher.CheckDemoLimitations())
                {
                    return;
                }

                Log(LogType.ToFile, "Save click.");
                if (IsButtonActive(btSaveFile))
                {
                    string outputFolder = ShowSaveFileDialog();
                    if (string.IsNullOrEmpty(outputFolder))
                    {
                        return;
                    }

                    _mSaving = true;
                    // Cleared before collecting, so the emptiness test below sees only nodes
                    // requested by this save.
                    mPublisher.RequestItemsNodesList.Clear();
                    Recover rn = new Recover
                    {
                        Fname = outputFolder,
                        Items = new List<ObjId>()
                    };
                    UGController.SetEncoding(ref rn, mPublisher);
                    var controlOwned = (ControlOwned)mPublisher.Request(UGCommand.GetActivePageControlOwned);
                    mPublisher.Notify(UGCommand.GetCheckedElementsForRecover, rn, controlOwned.ToString());

                    if (_mCanRecoverOnParse && _mParsing)
                    {
                        CurrentState = State.ST_PARSINGSAVING;
                    }
                    else
                    {
                        CurrentState = State.ST_SAVING;
                    }
                    mPublisher.Notify(UGCommand.ReInitProgress);
                    ProgressEx data = new ProgressEx
                    {
                        Action = UGStatusBar.Initializing
                    };
                    // The controller learns which page owns the recovery before the progress step
                    // is published.
                    mPublisher.RecoveryControlOwned = controlOwned;
                    mPublisher.OnProgressExChanged(data);
                    if (mPublisher.RequestItemsNodesList.Count == 0)
                    {
                        mPublisher.Recover(rn);
                    }
                    else
                    {
                        mPublisher.Rec = rn;
                    }

                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "Save Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks for a destination folder and returns it, or an empty string when the user cancels
        /// or there is no parent form. The save hotkey is unregistered during the dialog and
        /// registered again afterwards. Only the Pelnerix DLL passes the current PST encoding. A
        /// non-null result, even an empty one, becomes LastSaveDirectory.
        /// </summary>
        private string ShowSaveFileDialog()
        {
            string outputFolder = "";
            UGFolderBrowser fd = new UGFolderBrowser();
            Form form = ParentForm;
            if (form != null)
            {
                UGHotKeys.UnregisterHotKey(form.Handle, SaveHotkeyId);                
                string container = (UGController.IsEdbDllInited || UGController.IsOlrDllInited)
                                       ? ProductManager.ReadResource("App/Strings/OpenFileDialog/SaveText")
                                       : ProductManager.ReadResource("App/Strings/OpenFileDialog/SaveSqlScripts");
                if (UGController.InitedDll == UGController.ProductsNames.Pelnerix)
                {
                    outputFolder = fd.SelectFolder(FolderBrowser.SelectDestinationFolder,
                                                   ProductManager.LastSaveDirectory, form.Handle, container,
                                                   (UGController.PstEncodings) mPublisher.PstEncoding, true);
                }
                else
                {
                    outputFolder = fd.SelectFolder(FolderBrowser.SelectDestinationFolder,
                                                   ProductManager.LastSaveDirectory, form.Handle, container,
                                                   UGController.PstEncodings.None, true);
                }

                // An encoding picked in the dialog other than None is stored in the controller and
                // announced with PstEncodingChanged.
                if (fd.PstEncoding != UGController.PstEncodings.None)
                {
                    mPublisher.PstEncoding = (byte)fd.PstEncoding;
                    mPublisher.Notify(UGCommand.PstEncodingChanged, fd.PstEncoding);
                }
                if (outputFolder != null)
                {
                    ProductManager.LastSaveDirectory = outputFolder;
                }
                if (string.IsNullOrEmpty(outputFolder))
                {
                    Log(LogType.ToFile, "Saving cancel.");
                    UGHotKeys.RegisterHotKey(ParentForm.Handle, SaveHotkeyId, HotkeyModControl,
                                             (uint) Keys.S);
                    return outputFolder;
                }
                Log(LogType.ToFile, "Saving to " + outputFolder);
                UGHotKeys.RegisterHotKey(ParentForm.Handle, SaveHotkeyId, HotkeyModControl, (uint) Keys.S);
            }
            return outputFolder;
        }

        private void btCancelSaveFile_Click(object sender, EventArgs e)
        {
            CancelSaveFile();
        }

        /// <summary>
        /// Cancels a file save after confirmation. It needs form result 2 and a controller state of
        /// saving or parsing-and-saving. Only recovery is cancelled, and _mSaving is cleared.
        /// </summary>
        public void CancelSaveFile()
        {
            try
            {
                Log(LogType.ToFile, "Cancel saving.");
                if (IsButtonActive(btCancelSaveFile))
                {
                    int nRes = ShowCancelSavingDialog();                    
                    if (nRes == 2)
                    {
                        if (mPublisher.CurrentState == State.ST_SAVING ||
                            mPublisher.CurrentState == State.ST_PARSINGSAVING)
                        {
                            Log(LogType.ToFile, "Cancel saving confirmed.");
                            mPublisher.Cancel(false, true);
                            _mSaving = false;
                        }  
                    }
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "CancelSave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the yes/no confirmation for cancelling a save, or an injection when saving is
        /// false. Both share a caption, and the raw ShowForm result is returned.
        /// </summary>
        private int ShowCancelSavingDialog(bool saving=true)
        {
            string cancelSavingConfirmBodyText;
            string cancelSavingConfirmCaptionText;
            if (saving)
            {
                cancelSavingConfirmBodyText =
                    ProductManager.ReadResource("App/Strings/DialogForms/FileSaveCancelConfirmBody");
                cancelSavingConfirmCaptionText =
                    ProductManager.ReadResource("App/Strings/DialogForms/FileSaveCancelConfirmCaption");
            }
            else
            {
                cancelSavingConfirmBodyText =
                    ProductManager.ReadResource("App/Strings/DialogForms/InjectionCancelConfirmBody");
                cancelSavingConfirmCaptionText =
                    ProductManager.ReadResource("App/Strings/DialogForms/FileSaveCancelConfirmCaption");
            }
            UserForm form = mPublisher.ConstructYesNoForm(cancelSavingConfirmBodyText, GuiCommand.Invalid,
                                                         GuiCommand.Invalid);
            return mPublisher.ShowForm(form, null, cancelSavingConfirmCaptionText, SystemIcons.Question, false, true, null);
        }

        /// <summary>
        /// Opens the application data folder through the shell. Failures are only logged.
        /// </summary>
        public void OpenLogFolder()
        {
            try
            {
                Log(LogType.ToFile, "OpenLogFolder");
                string logFolder = ProductManager.GetAppDataFolder();
                Process.Start(logFolder);
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "OpenLogFolder Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the localised tooltips and appends the hotkey suffixes. Ampersands are removed
        /// from texts shared with menus so no mnemonic marker appears. The product name in the
        /// banner is set here as well.
        /// </summary>
        public void InitializeStrings()
        {            
            btOpenFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/OpenFile");
            btOpenFile.Text += OpenFileHotkeyText;
            btCancelOpenFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelOpenFile");
            btCancelOpenFile.Text += CancelOperationHotkeyText;
            SetSaveFileText();
            btCancelSaveFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelSaveFile");
            btCancelSaveFile.Text += CancelOperationHotkeyText;
            btSaveToES.Text = MenuStrings.SaveToServerText.Replace("&", "") + SaveToEsHotkeyText;
            btCancelSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelSaveToES").Replace("&", "") + CancelOperationHotkeyText;
            btOpenConnection.Text = btOpenConnectionEmpty.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/ConnectToServerToolTip").Replace("&", "");
            btStandardSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/StandardExport").Replace("&", "") + StandardSaveToEsHotkeyText;
            btCancelStandardSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelStandardExport").Replace("&", "") + CancelOperationHotkeyText;
            productName.Text = ProductManager.ProductName;
        }

        /// <summary>
        /// Shows exactly one of an action button and its cancel button: state true shows the
        /// action, false the cancel. Layout is suspended and the visibility event suppressed during
        /// the swap, and then one relayout runs. Off the UI thread, the swap is queued and happens
        /// after this method returns.
        /// </summary>
        private void SetButtonsVisibility(ToolStripButton btAction, ToolStripButton btCancelAction, bool state)
        {
            EmptyDel del = delegate
                               {
                                   SuspendLayout();
                                   _skipVisibilityChangeEvent = true;
                                   btAction.Visible = state;
                                   btCancelAction.Visible = !state;
                                   _skipVisibilityChangeEvent = false;
                                   OnItemVisibleChanged();
                                   ResumeLayout();
                               };
            if (InvokeRequired)
            {                
                BeginInvoke(del);                
                return;
            }
            del();
        }

        /// <summary>
        /// This toolbar does not scroll, so context scrolling is ignored.
        /// </summary>
        public override void PerformContextScroll(Point p, int delta)
        {
            return;
        }

        #region Exchange
        /// <summary>
        /// Attaches to an Exchange server when the live server mode is not SQL, the Exchange or
        /// Outlook DLLs are in use, and a connect button is active. InitEs receives empty strings.
        /// </summary>
        public void OpenEs()
        {
            if (mPublisher.LiveServerMode != LiveServerMode.Sql && (UGController.UsePelnerixDlls || UGController.UseOlrDlls))
            {
                try
                {
                    if (IsButtonActive(btOpenConnection) || IsButtonActive(btOpenConnectionEmpty))
                    {
                        mPublisher.InitEs(string.Empty, string.Empty);
                    }
                } catch(Exception ex)
                {
                    Log(LogType.FileAndConsole, "OpenES Error: " + ex.Message + " " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Opens the create-mailbox form under the same mode and DLL conditions plus the product's
        /// create-mailbox switch. Unlike OpenEs, it does not check the connect buttons.
        /// </summary>
        public void CreateMailbox()
        {
            if (ProductManager.CreateNewMailboxEnabled && mPublisher.LiveServerMode != LiveServerMode.Sql && (UGController.UsePelnerixDlls || UGController.UseOlrDlls))
            {
                try
                {
                    mPublisher.CreateMailboxForm( null);
                }
                catch (Exception ex)
                {
                    Log(LogType.FileAndConsole, "Create mailbox Error: " + ex.Message + " " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Connects to Office 365 when the product enables it and a connect button is active.
        /// </summary>
        public void OpenO365()
        {
            try
            {
                if (ProductManager.EnableO365Connection)
                {
                    if (IsButtonActive(btOpenConnection) || IsButtonActive(btOpenConnectionEmpty))
                    {
                        mPublisher.InitO365();
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OpenO365 Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Main part of the split button. While no live server mode is chosen, the drop-down opens
        /// so the user picks one; otherwise the connection matching the mode starts.
        /// </summary>
        private void btOpenConnection_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher.LiveServerMode == LiveServerMode.Undefined)
                {
                    btOpenConnection.ShowDropDown();
                }
                else if (mPublisher.LiveServerMode == LiveServerMode.Exchange)
                {
                    OpenEs();
                }
                else if (mPublisher.LiveServerMode == LiveServerMode.Sql)
                {
                    OpenSqlServer();
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "btOpenES_ButtonClick Error: " + ex.Message + " " + ex.StackTrace);
            }            
        }

        /// <summary>
        /// The plain connect button has no menu, so an undefined mode does nothing here.
        /// </summary>
        private void btOpenConnectionEmpty_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher.LiveServerMode == LiveServerMode.Exchange)
                {
                    OpenEs();
                }
                else if (mPublisher.LiveServerMode == LiveServerMode.Sql)
                {
                    OpenSqlServer();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "btOpenESEmpty_ButtonClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btSaveToES_Click(object sender, EventArgs e)
        {
            SaveToEs();
        }

        /// <summary>
        /// Export to a live server opens the tree dialog of the destination page. Demo limits or an
        /// inactive button stop it.
        /// </summary>
        public void SaveToEs()
        {
            try
            {
                if (mPublisher.CheckDemoLimitations())
                {
                    return;
                }
                if (IsButtonActive(btSaveToES))
                {
                    mPublisher.Notify(UGCommand.ShowTreeDialog, null, ControlOwned.Destination.ToString());
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "SaveToEs Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        private void ItemVisibleChanged(object sender, EventArgs e)
        {
            OnItemVisibleChanged();
        }

        /// <summary>
        /// Relays any item visibility change as a relayout with the last splitter distance, unless
        /// a SetButtonsVisibility swap is in progress.
        /// </summary>
        private void OnItemVisibleChanged()
        {
            try
            {
                if (_skipVisibilityChangeEvent) return;
                Notification(UGCommand.SplitterMoving, _lastSplitterDistance);
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "OnItemVisibleChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btSaveFile_EnabledChanged(object sender, EventArgs e)
        {
            OnSaveFileEnabledChanged();
        }

        /// <summary>
        /// Keeps the server exports in step with file save. Standard export gets the save button's
        /// enabled state exactly. Export to server is enabled only when save is enabled and the
        /// destination page has a root node. The menus get a separate batch for each button.
        /// </summary>
        public void OnSaveFileEnabledChanged()
        {
            try
            {
                UGVisibilityEventArgs vs = new UGVisibilityEventArgs();
                btStandardSaveToES.Enabled = btSaveFile.Enabled;
                vs.ItemsActions.Add(UGMenuItems.StandardSaveToEs, btStandardSaveToES.Enabled ? UGMenuItemsActions.Enable : UGMenuItemsActions.Disable);
                if (ControlVisibilityChanged != null)
                {
                    ControlVisibilityChanged(vs);
                }
                if (mPublisher != null)
                {
                    var root = (UGTreeNode) mPublisher.Request(UGCommand.GetRootNode, null,
                                                                    ControlOwned.Destination.ToString());
                    btSaveToES.Enabled = root != null && btSaveFile.Enabled;
                    vs = new UGVisibilityEventArgs();
                    vs.ItemsActions.Add(UGMenuItems.SaveToEs, btSaveToES.Enabled ? UGMenuItemsActions.Enable : UGMenuItemsActions.Disable);
                    if (ControlVisibilityChanged != null)
                    {
                        ControlVisibilityChanged(vs);
                    }
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "btSaveFile_EnabledChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }        

        private void btCancelSaveToES_Click(object sender, EventArgs e)
        {
            CancelSaveToEs();
        }

        /// <summary>
        /// Both cancel buttons for server export share CancelInjection, which decides what to stop
        /// from the loaded DLL.
        /// </summary>
        public void CancelSaveToEs()
        {
            try
            {
                if (IsButtonActive(btCancelSaveToES))
                {
                    CancelInjection();
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "CancelSaveToEs Error: " + ex.Message + " " + ex.StackTrace);
            }            
        }

        /// <summary>
        /// After confirmation (form result 2), and only while the controller is saving as an
        /// injection, posts a cancel notice, sets CancelInjectionFlag and starts the EndInjection
        /// of the loaded DLL family on a new thread with argument true. EDB and OLR use the
        /// controller's EndInjection and SQL uses its injection controller's; with none of these
        /// loaded, no thread is started.
        /// </summary>
        private void CancelInjection()
        {
            int nRes = ShowCancelSavingDialog(false);
            
            if (nRes == 2)
            {
                if (mPublisher.CurrentState == State.ST_SAVING ||
                    mPublisher.CurrentState == State.ST_PARSINGSAVING)
                {
                    if (mPublisher.IsInjection)
                    {
                        Log(LogType.ToFile, "Cancel injection confirmed.");
                        NotificationMessage message =
                            new NotificationMessage(NotificationMessage.MessageId.CancelInjection,
                                                    NotificationMessage.MessageTypes.Info,
                                                    ProductManager.ReadResource(
                                                        "App/Strings/NotificationPanelOperationMessages/CancelInjection"),
                                                    "", true, true);
                        mPublisher.Notify(UGCommand.AddMessage, message);
                        mPublisher.CancelInjectionFlag = true;
                        ParameterizedThreadStart endIndjectionProcess = null;
                        if (UGController.IsEdbDllInited || UGController.IsOlrDllInited)
                        {
                            endIndjectionProcess = mPublisher.EndInjection;
                        }
                        else if (UGController.IsSqlDllInited)
                        {
                            endIndjectionProcess = mPublisher.SqlInjectionController.EndInjection;
                        }
                        if (endIndjectionProcess != null)
                        {
                            Thread injectionProcess = new Thread(endIndjectionProcess);
                            injectionProcess.Start(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outside standard export mode, the export-to-server button becomes visible when no save
        /// runs. It is enabled only with checked items, at least one connected source and a
        /// controller that is not saving. The menus get Show when items or connections are missing
        /// and Enable when all conditions hold, and nothing is raised for an empty batch. Standard
        /// export mode hides and disables all connect and export buttons.
        /// </summary>
        public void SetExportMode(UGController controller)
        {
            if (controller == null)
                return;
            UGVisibilityEventArgs vs = new UGVisibilityEventArgs();
            if (!controller.StandardExportMode)
            {
                int connectedCnt = DbMainForm.GetConnectedSourcesCnt(btOpenConnection.DropDownItems);
                DbMainForm.SavedSourcesCnt(MRecentConnections.DropDownItems);

                if (CurrentState != State.ST_SAVING && UseInjection)
                {
                    btSaveToES.Visible = true;
                    if (!_mHasCheckedElements || (connectedCnt == 0))
                    {
                        vs.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Show);
                    }

                }
                if (_mHasCheckedElements)
                {
                    if (connectedCnt > 0)
                    {
                        // A running save keeps the button's previous enabled state, so exporting
                        // cannot be started a second time from here.
                        if (controller.CurrentState != State.ST_SAVING &&
                            controller.CurrentState != State.ST_PARSINGSAVING)
                        {
                            btSaveToES.Enabled = true;
                            vs.ItemsActions.Add(UGMenuItems.SaveToEs, UGMenuItemsActions.Enable);
                        }
                    }
                }
                if (ControlVisibilityChanged != null && vs.ItemsActions.Count > 0)
                {
                    ControlVisibilityChanged(vs);
                }
            }
            else
            {
                btSaveToES.Visible = false;
                btSaveToES.Enabled = false;
                btOpenConnection.Visible = false;
                btOpenConnection.Enabled = false;
                btOpenConnectionEmpty.Visible = false;
                btOpenConnectionEmpty.Enabled = false;
            }
        }

        private void btStandardSaveToES_Click(object sender, EventArgs e)
        {
            StandardSaveToEs();
        }

        public void StandardSaveToEs()
        {
            try
            {
                if (mPublisher.CheckDemoLimitations())
                {
                    return;
                }
                if (IsButtonActive(btStandardSaveToES))
                {
                    mPublisher.Notify(UGCommand.ShowStandardInjectionForm);
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "StandardSaveToEs Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btCancelStandardSaveToES_Click(object sender, EventArgs e)
        {
            CancelStandardSaveToEs();
        }

        public void CancelStandardSaveToEs()
        {
            try
            {
                if (IsButtonActive(btCancelStandardSaveToES))
                {
                    CancelInjection();
                }
            } catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "CancelStandardSaveToEs Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// In standard export mode, the search box moves to the right edge, leaving room for a
        /// vertical scroll bar, and anchors to the right. Otherwise it keeps its position and
        /// anchors to the left.
        /// </summary>
        public void UpdateControlsPosition(UGController controller)
        {
            if (controller.StandardExportMode)
            {
                cbSearch.Location = new Point(Width - cbSearch.Width - SystemInformation.VerticalScrollBarWidth, cbSearch.Location.Y);
                cbSearch.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            }
            else
            {
                cbSearch.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            }

        }

        /// <summary>
        /// Aligns the connect buttons and the search box with the splitter. The widths of visible
        /// strip items, except the connect and server-export buttons, are summed with their side
        /// margins. If the adjusted splitter still leaves room for those buttons, the search box,
        /// the title panel and a scroll bar, the connect buttons' left margin pushes them to the
        /// splitter and the search box ends at it. Otherwise the margin is the search box width
        /// plus the title width, and the search box follows the buttons.
        /// </summary>
        public void SetControlsMargin(UGController controller, int splitterDistance)
        {
            try
            {
                int commonButtonWidth = 0;
                splitterDistance += SplitDBsLocationX + 1;
                if (ButtonStrip != null)
                {
                    // The connect and server-export buttons are excluded because their position is
                    // the result of this calculation, not an input to it.
                    foreach (var item in from ToolStripItem item in ButtonStrip.Items where item.Visible && item.Name != btOpenConnection.Name && item.Name != btOpenConnectionEmpty.Name && item.Name!=btSaveToES.Name && item.Name!=btCancelSaveToES.Name select item)
                    {
                        commonButtonWidth += item.Size.Width + item.Margin.Left + item.Margin.Right;
                    }
                }

                int titleWidth = 0;
                if (controller != null)
                {
                    object panelSize = controller.Request(UGCommand.GetSplitPanelSize);
                    if (panelSize != null)
                    {
                        titleWidth = (int) panelSize;    
                    }
                }
                // A hidden search box takes no room, so its width counts as zero.
                int SearchPanelWidth = cbSearch.Width;
                if (!cbSearch.Visible)
                {
                    SearchPanelWidth = 0;
                }
                // Example with offset 0, buttons of 110 px, a visible 443 px search box, title 0
                // and a 17 px scroll bar. A splitter at 400 gives 401-110-443-17 < 0, so the
                // margin is 443 and the search box x is 110. At 700, 701-110-443-17 = 131 > 0, so
                // the margin is 591 and the search box x is 258.
                if (splitterDistance - commonButtonWidth - SearchPanelWidth - titleWidth - SystemInformation.VerticalScrollBarWidth > 0)
                {
                    btOpenConnectionEmpty.Margin =
                        new Padding(splitterDistance - commonButtonWidth,
                                    btOpenConnection.Margin.Top,
                                    btOpenConnection.Margin.Right, btOpenConnection.Margin.Bottom);
                    btOpenConnection.Margin =
                        new Padding(splitterDistance - commonButtonWidth,
                                    btOpenConnection.Margin.Top,
                                    btOpenConnection.Margin.Right, btOpenConnection.Margin.Bottom);
                    // The search box follows the splitter only when a controller is given; without
                    // one it keeps its x position.
                    if (controller != null)
                        cbSearch.Location = new Point(splitterDistance - cbSearch.Width - titleWidth,
                                                      cbSearch.Location.Y);
                }
                else
                {
                    btOpenConnectionEmpty.Margin =
                        new Padding(SearchPanelWidth + titleWidth,
                                    btOpenConnection.Margin.Top,
                                    btOpenConnection.Margin.Right, btOpenConnection.Margin.Bottom);
                    btOpenConnection.Margin =
                        new Padding(SearchPanelWidth + titleWidth,
                                    btOpenConnection.Margin.Top,
                                    btOpenConnection.Margin.Right, btOpenConnection.Margin.Bottom);
                    cbSearch.Location = new Point(commonButtonWidth, cbSearch.Location.Y);
                }
                Refresh();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "SetControlsMargin Error: " + ex.Message + " " + ex.StackTrace);
            }
        }


        /// <summary>
        /// Centers the search box vertically in the strip and adds the banner height; a 56 px strip
        /// and a 28 px box give a top of 14 plus the banner. It then lets the box rescale itself
        /// and resizes the buttons.
        /// </summary>
        public void SetScalingOptions()
        {
            int bannerHeight = 0;
            if (Program.ShowBannerPanel)
            {
                bannerHeight = bannerPanel.Height;
            }
            cbSearch.Location = new Point(cbSearch.Location.X, (ButtonStrip.Height - cbSearch.Height) / 2 + bannerHeight);
            if (bannerPanel.Visible)
            {
                cbSearch.Top += BannerHeight;
            }
            cbSearch.SetScalingOptions();
            SetButtonsSize();
        }

        /// <summary>
        /// Public form of the IsButtonActive test for the open button: enabled and visible.
        /// </summary>
        public bool GetBtOpenFileState()
        {
            if (btOpenFile.Enabled && btOpenFile.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sizes the strip buttons as squares 4 px smaller than the strip area, which is the
        /// control height minus the banner when it is shown. With height 93 and no banner, buttons
        /// become 89 by 89. Split buttons keep their width and change only their height. The exact
        /// type checks leave other item types unchanged.
        /// </summary>
        private void SetButtonsSize()
        {
            foreach (ToolStripItem item in ButtonStrip.Items)
            {
                int tempHeight = Height;
                if (Program.ShowBannerPanel)
                {
                    tempHeight -= bannerPanel.Height;
                }
                if (item.GetType() == typeof(ToolStripButton))
                {
                    item.Size = new Size(tempHeight - 4, tempHeight - 4);
                }
                if (item.GetType() == typeof(ToolStripSplitButton))
                {
                    item.Size = new Size(item.Width, tempHeight - 4);
                }
            }
        }

        /// <summary>
        /// SQL uses its own save and cancel texts. Otherwise the save text names the format: the
        /// opened file's extension is used when it is OST or PST in any letter case, and anything
        /// else, or none, gives PST. So "ost" gives OST and "edb" gives PST. The hotkey suffixes
        /// are appended in both cases.
        /// </summary>
        private void SetSaveFileText()
        {
            if (UGController.InitedDll == UGController.ProductsNames.DrSql)
            {
                btSaveFile.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SaveFileDrsql").Replace("&", "");
                btCancelSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelSaveToSS").Replace("&", "");
            }
            else
            {
                string extension = String.IsNullOrEmpty(UGController.OpenedFileExtension)
                                       ? "PST"
                                       : (UGController.OpenedFileExtension.ToUpper() == "OST" ||
                                          UGController.OpenedFileExtension.ToLower() == "pst")
                                             ? UGController.OpenedFileExtension.ToUpper()
                                             : "PST";
                btSaveFile.Text =
                    string.Format(
                        ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/SaveFile").Replace("&", ""),
                        extension);
                btCancelSaveToES.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelSaveToES").Replace("&", "");
            }
            btSaveFile.Text += SaveFileHotkeyText;
            btCancelSaveToES.Text += CancelOperationHotkeyText;
        }

        /// <summary>
        /// True when the SQL DLL family is in use.
        /// </summary>
        private bool HasDifferentConnectionTypes()
        {
            return UGController.UseDrSqlDlls;
        }

        #region SQL Injection

        /// <summary>
        /// Starts an SQL connection unless the SQL DLLs are not in use or the live mode is already
        /// Exchange, and only while a connect button is active.
        /// </summary>
        public void OpenSqlServer()
        {
            try
            {
                if (!UGController.UseDrSqlDlls || mPublisher.LiveServerMode == LiveServerMode.Exchange)
                {
                    return;
                }
                if (IsButtonActive(btOpenConnection) || IsButtonActive(btOpenConnectionEmpty))
                {
                    mPublisher.InitSql(string.Empty, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "OpenSqlServer Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Options for OpenFile. By default only non-deleted items are shown, the network check is
        /// on and the logs path is empty. UseCache defaults to false, but the string overloads set
        /// it to true.
        /// </summary>
        public class OpenFileParams
        {
            public string FileName;
            public bool UseCache;
            public UGController.TimeZones TimeZone;
            public UGController.ShowDeletedItemsMode ShowDeletedItemsMode = UGController.ShowDeletedItemsMode.NonDeletedOnly;
            public bool CheckNetwork = true;
            public string LogsPath = string.Empty;
        }
    }
}
#endregion
