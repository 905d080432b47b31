/*
 * Connects the main Windows Forms window to a UGClient that loads a recovery DLL picked from
 * product flags. The controller keeps a flat list of controls and sends commands to them: Notify
 * delivers a command to every control that implements IContainer, and Request returns the first
 * non-null answer. The form constructor starts a background STA thread that waits until the form
 * is created, then fills that list and announces the controller. ClientConnect closes and reopens
 * the client with the current DLL name when it is already connected or when ReInitClient flagged
 * it, then connects and asks for the tree root. The class also tracks connected servers by host
 * and injection type, reads option flags from product resources, and rewrites item fields for
 * display text and column icons.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using LordaRio.Resources;
using Control = System.Windows.Forms.Control;
using UGStatusBar = LordaRio.Resources.UGStatusBar;

namespace LordaRio.UI
{
    public partial class UGController
    {
        public const string KeysParam = "keys";
        public const string StartSearchParam = "search";
        public const string SqlCreationScriptParam = "sql_creation_script";

        public Recover Rec;
        /// <summary>
        /// Connected-server registry used by IsServerConnected, AddConnectedServer,
        /// RemoveConnectedServer and HasConnectedServers. Only the form constructor creates it, so
        /// after the parameterless constructor it starts as null; every method here handles that
        /// case.
        /// </summary>
        private List<LordaRio.ServiceClasses.ConnectInfo> _connectedServers;
        public bool ParseCanceled;

        protected UserForms.UGFormManager UserFormManager;
        protected Form MainForm;

        /// <summary>
        /// Backing field of CurrentState; GetCurState reads it directly, with no notification.
        /// </summary>
        private State _mCurState;

        /// <summary>
        /// Read by ClientConnect, which takes the tree root's display name from it and passes it to
        /// InitDisp.
        /// </summary>
        private Init _mInit;

        /// <summary>
        /// Holds the result of the last Client.Connect in ClientConnect; while it is true, the next
        /// ClientConnect closes and reopens the client first. IsConnected reads Client.IsConnected
        /// instead of this field.
        /// </summary>
        private bool _mIsConnected;

        /// <summary>
        /// Set by ReInitClient so that the next ClientConnect reloads the client with the new
        /// _dllName even when it is not connected.
        /// </summary>
        private bool _needReInit;

        public UGClient Client;

        private bool _isClosing;

        /// <summary>
        /// Volatile because other threads read it through NeedStopActions. The constructors and the
        /// start of ClientConnect set it to true, and only a successful connect clears it.
        /// </summary>
        protected volatile bool StopActions;

        protected bool StopSaving;

        public List<UGTreeNode> RequestItemsNodesList = new List<UGTreeNode>();

        public bool NeedSetFilter = true;

        private ImageList _imageList;

        private string _dllName = string.Empty;

        public bool IsApplicationClosing;
        
        public bool ConsoleRecoverer;

        public IndexLevels IndexLevel;
        
        public RestorePrefixMod RestorePrefixSelectedMenuItem;

        /// <summary>
        /// These mode strings are compared with the lower-cased Options/RestorePrefixMode resource
        /// in UseRestorePrefix.
        /// </summary>
        public string RestorePrefixNone = "none";
        public string RestorePrefixInjection = "onlyinjection";
        public string RestorePrefixPst = "onlypst";
        public string RestorePrefixBoth = "pstandinjection";
        /// <summary>
        /// True only when the lower-cased mode resource is one of the three non-none strings and
        /// RestorePrefixOptions.RestorePrefix is non-empty. For example, "OnlyPst" with prefix "x"
        /// gives true, while "none", an unknown mode or an empty prefix gives false.
        /// </summary>
        public bool UseRestorePrefix
        {
            get
            {
                string mod = ProductManager.ReadResourceDefault("Options/RestorePrefixMode", "").ToLower();
                string prefix = RestorePrefixOptions.RestorePrefix;
                if ((mod == RestorePrefixPst || mod == RestorePrefixInjection || mod == RestorePrefixBoth) && !string.IsNullOrEmpty(prefix))
                    return true;
                return false;
            }
        }

        public bool ShowRestorePrefixMenuItem
        {
            get
            {
                return ProductManager.CheckBooleanResource("Options/ShowRestorePrefixMenuItem");
            }
        }

        public bool ShowFilteringPanelMenuItem
        {
            get
            {
                return ProductManager.CheckBooleanResource("Options/ShowFilteringPanelMenuItem");
            }
        }

        public bool StandardExportMode = true;


        public bool UseMhdStream;
        public MhdStream MhdStream;

        public string PstPassword;

        public bool ReopenPasswordProtectionPstAfterClose;

        public RemoveLogsAndTempDatabaseOptions RemoveLogsAndTempDatabaseMode;
        
        public string LastRequestedPasswordFileName;

        private bool _showCantFindLogsMsg;

        public bool ReceivedLogsNotFoundNotify;


        public bool FileOpenedWithLogs;

        public ObjId CopyItemPreviewToClipboard;

        public ObjId CurrentPreviewedObject = new ObjId();

        public bool IsInjection;

        public bool CancelInjectionFlag;
        public ControlOwned RecoveryControlOwned;

        public bool FormClosing;

        /// <summary>
        /// GetDefaultDllName chooses among these three names.
        /// </summary>
        public static string PelnerixDllName = "recovery.dll";
        public static string OlrDllName = "olr_recovery.dll";
        public static string DrSqlDllName = "drsql_recovery.dll";

        private readonly byte[] _masterPassword = Encoding.ASCII.GetBytes("MASTER_PASSWORD_PLACEHOLDER");

        public bool ShowCloseDialog = true;

        public Dictionary<IdSubId, UGTreeNode> SqlSearchList = new Dictionary<IdSubId, UGTreeNode>();
        public Dictionary<IdSubId, ControlOwned> PelnerixSearchList = new Dictionary<IdSubId, ControlOwned>();

        public List<string> OlrExtensionsList = new List<string>();

        public List<string> DrSqlExtensionsList = new List<string>();

        public bool ShowMailboxMismatchWarning = true;
        public bool ShowRemoveFolderWarning = true;
        public bool MailboxMismatchAnswer;

        public int DaDItemCount;

        public List<InjectionNodeStruct> InjectionNodes
            = new List<InjectionNodeStruct>();

        public List<InjectionNodeStruct> WaitInjectionNodes
            = new List<InjectionNodeStruct>();

        public List<UGTreeNode> RequestMailboxes = new List<UGTreeNode>();

        public List<DaDInjectionStruct> DaDItems = new List<DaDInjectionStruct>();

        public List<StandardInjectionStruct> FoundMailboxes
            = new List<StandardInjectionStruct>();

        public List<UGTreeNode> WaitGuidMailboxesList = new List<UGTreeNode>();

        public List<ObjId> FailedIdList = new List<ObjId>();

        public List<CreateItemException> ExceptionMessagesList = new List<CreateItemException>();

        public readonly Dictionary<ObjId, List<ObjId>> CreatedObjectsIdsList = new Dictionary<ObjId, List<ObjId>>();

        public int CreatedItemsCount;
        public int CreatedFoldersCount;
        public int CreateItemErrors;
        public int CreateFolderErrors;
        public int TotalMsgCount;
        public int PerformedNodesInjectionCount;
        public int UnknownErrorCount;

        public bool CreateItemIsProcessing;
        public bool CreateFolderIsProcessing;

        public bool BadDestinationException;
        public bool BadItemException;
        public bool ExportToMailboxRootException;

        public bool ParseDbIsCompleted;
        public bool SelectedInjectionMode;


        public List<ObjId> UnselectItemsList = new List<ObjId>();
        public List<UGTreeNode> UnselectNodesList = new List<UGTreeNode>();

        public string StandartInjectionHost;

        public bool StandartInjectionFlag;

        public bool UnselectSuccessfullyExportedItems;

        public ControlOwned InjectionControlOwned;

        private Thread _refreshMailboxThread;

        private bool _refreshMailboxThreadIsAborted;
        private bool _refreshMailboxThreadRunning;

        /// <summary>
        /// Both constructors subscribe InitDispetcher here. ClientConnect invokes it with _mInit
        /// after each connect attempt, whether the attempt succeeded or not.
        /// </summary>
        protected UGController.Initialize InitDisp;
        private MethodInvoker _invoker;
        public OnNodeGot NodeGot;
        public OnNodesGot NodesGot;
        public OnNodeGot TreeRootGot;
        public OnNodeGot ServerNodeGot;
        public OnNodeGot MailboxNodeGot;
        public OnObjectGot SubLayerGot;
        public OnObjectCountGot SubCntGot;
        public OnObjectGot NodesReaded;
        public OnObjectGot ItemsGot;
        public OnItemGot ItemGot;
        public OnItemPageRead ItemPageRead;
        public OnItemGot SearchItemGot;
        public OnObjectCountGot ItemsCntGot;
        private UGController.OnPreviewGot _previewGot;
        private UGController.OnHighlightedWordsGot _highlightedWordsGot;
        private UGController.OnFilteredWordsGot _filteredWordsGot;
        public OnObjectGot ReadedItems;
        public UGController.OnProgressChange ProgressChanged;
        public UGController.OnCorruptionChange CorruptionChanged;
        private UGController.OnNotifyGot _notifyGot;
        public UGController.OnShowForm ShowFormGot;
        public UGController.EmptyDel RootLayerGetted;
        public UGController.EmptyDel RecoverFinished;
        public UGController.CancelFinishDelegate CancelFinished;
        public UGController.OnAfterGetHierarchy AfterGetHierarchy;
        private UGController.OnSearchStartDelegate _searchStart;
        private UGController.OnRealtimeIndexEndedDelegate _realtimeIndexEnded;
        private UGController.OnGotParamsDelegate _gotParams;
        private UGController.OnGotInjectionDataDelegate _gotInjectionData;
        private UGController.OnGotCreationScriptDelegate _gotCreationScript;

        public bool CancelOpening;

        public bool EsLogInited;
        public bool O365LogInited;
        public bool SqlLogInited;

        private injector.iInjector _esInjector;
        private injector.iInjector _sqlInjector;
        private injector.iInjector _o365Injector;

        private SqlInjectionController _sqlInjectionController;

        public SqlSearchController SqlController { get; private set; }

        /// <summary>
        /// The form manager and a new Controls list are created before the ControlFiller thread
        /// starts, because that thread adds both to the list.
        /// </summary>
        public UGController(Form form)
        {
            MainForm = form;
            //Creating fomsManager
            UserFormManager = new UserForms.UGFormManager(form);
            Controls = new List<Control>();
            CheckAdditionalProducts();
            License = 2;
            SetDemoMode();
            _dllName = GetDefaultDllName();
            Log(LogType.INF, string.Format("[UGController]Creating client...dllName={0}", _dllName));

            Client = new UGClient(this, _dllName);
            Log(LogType.INF, "[UGController]Client created...");
            // IsBackground keeps this thread from holding the process open. It polls
            // MainForm.Created and then registers the controls.
            Thread thread = new Thread(ControlFiller) { Name = "ControlFiller", IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            _mIsConnected = false;

            StopActions = true;

            StopSaving = true;

            InitDisp += new Initialize(InitDispetcher);

            ParseTime = new TimeSpan();

            if (EnableMemoryStatistics)
                StartMemoryStatsThread();

            SqlController = new SqlSearchController(this);
            _connectedServers = new List<LordaRio.ServiceClasses.ConnectInfo>();
        }

        /// <summary>
        /// Checks the flags in a fixed order: Pelnerix, then Olr, then DrSql. If none is set it
        /// falls back to the Pelnerix DLL.
        /// </summary>
        private string GetDefaultDllName()
        {
            if (UsePelnerixDlls)
                return PelnerixDllName;
            if (UseOlrDlls)
                return OlrDllName;
            if (UseDrSqlDlls)
                return DrSqlDllName;
            return PelnerixDllName;
        }

        /// <summary>
        /// Non-demo builds get None. Otherwise the remaining days are 365 minus the days since
        /// Program.SignDate: signed 300 days ago leaves 65 (Green), 340 days ago leaves 25
        /// (Yellow), and 400 days ago gives -35 (Red).
        /// </summary>
        private void SetDemoMode()
        {
            if (!ProductManager.IsDemo)
            {
                DemoMode = DemoModes.None;
                return;
            }
            var remainDays = 365 - (DateTime.Now - Program.SignDate).TotalDays;
            if (remainDays > 30)
                DemoMode = DemoModes.Green;
            else if (remainDays > 0)
                DemoMode = DemoModes.Yellow;
            else
                DemoMode = DemoModes.Red;
        }

        /// <summary>
        /// ControlFiller replaces Controls with a new list, so running it again drops any controls
        /// registered since the last fill.
        /// </summary>
        private void MainFormOnShown(object sender, EventArgs eventArgs)
        {
            ControlFiller();
        }
        
        
        /// <summary>
        /// Initializing UGClient
        /// </summary>
        public UGController()
        {
            // Unlike the form constructor, this one starts no ControlFiller thread and leaves
            // MainForm, UserFormManager, SqlController and _connectedServers unset. It also picks
            // the DLL name before setting License and demo mode.
            CheckAdditionalProducts();
            _dllName = GetDefaultDllName();
            License = 2;
            SetDemoMode();
            Log(LogType.INF, "[UGController]Creating client...");

            Client = new UGClient(this, _dllName);
            Log(LogType.INF, "[UGController]Client created...");

            _mIsConnected = false;

            StopActions = true;

            StopSaving = true;

            InitDisp += new Initialize(InitDispetcher);

            ParseTime = new TimeSpan();

            if (EnableMemoryStatistics)
                StartMemoryStatsThread();
        }


        /// <summary>
        /// Matches on Host and InjectionType only, so entries that differ only in MainSourceNode
        /// count as the same server. A null or empty registry gives false.
        /// </summary>
        public bool IsServerConnected(ServiceClasses.ConnectInfo connectInfo)
        {
            if (_connectedServers == null || _connectedServers.Count == 0)
                return false;
            foreach (var cn in _connectedServers)
            {
                if (connectInfo.Host == cn.Host && connectInfo.InjectionType == cn.InjectionType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A new host and type pair is always added. If the pair is already present, the entry is
        /// still added unless some entry has the same InjectionType and MainSourceNode, whatever
        /// its host. Example: with A/X/N1 stored, adding A/X/N2 gives two entries for host A, and
        /// adding A/X/N1 again does nothing.
        /// </summary>
        public void AddConnectedServer(ServiceClasses.ConnectInfo ci)
        {
            if(_connectedServers == null)
                _connectedServers = new List<ServiceClasses.ConnectInfo>();
            if (!IsServerConnected(ci))
                _connectedServers.Add(ci);
            else
            {
                foreach (var serverInfo in _connectedServers)
                {
                    if (serverInfo.InjectionType == ci.InjectionType && serverInfo.MainSourceNode == ci.MainSourceNode)
                        return;
                }
                _connectedServers.Add(ci);
            }
        }

        /// <summary>
        /// Removes only the first entry matching host and type, then stops. With two A/X entries
        /// stored, one call leaves IsServerConnected true until a second call.
        /// </summary>
        public void RemoveConnectedServer(ServiceClasses.ConnectInfo ci)
        {
            if (_connectedServers == null || _connectedServers.Count == 0)
                return;
            for (int i = 0; i < _connectedServers.Count; i++)
            {
                if (ci.Host == _connectedServers[i].Host && ci.InjectionType == _connectedServers[i].InjectionType)
                {
                    _connectedServers.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// True as soon as any registered server has the given injection type, whatever its host.
        /// </summary>
        public bool HasConnectedServers(InjectionTypes type)
        {
            if (_connectedServers == null)
                return false;
            foreach (var serverInfo in _connectedServers)
            {
                if (serverInfo.InjectionType == type)
                    return true;
            }
            return false;
        }

        private void StartMemoryStatsThread()
        {
            var thread = new Thread(ThreadProcMemoryStats) { Name = "ThreadProcMemoryStats", IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Runs forever on a background thread, once every 10 seconds. GC.GetTotalMemory(true)
        /// forces a collection before it measures. Integer division by 1024 gives KB. The
        /// "Unmanaged" line logs the working set minus managed memory, and the "Total" line logs
        /// the working set itself.
        /// </summary>
        private void ThreadProcMemoryStats()
        {
            while (true)
            {
                Thread.Sleep(10000);
                Process proc = Process.GetCurrentProcess();
                long managed = GC.GetTotalMemory(true) / 1024;
                long unmanaged = proc.WorkingSet64 / 1024;
                long pinned = unmanaged - managed;
                Logger.Log(LogType.INF, String.Format("Managed memory: {0}KB", managed), false);
                Logger.Log(LogType.INF, String.Format("Unmanaged memory: {0}KB", pinned), false);
                Logger.Log(LogType.INF, String.Format("Total memory: {0}KB", unmanaged), false);
            }
        }

        /// <summary>
        /// Records the DLL that ProductManager resolves from the handle and the executing
        /// assembly's folder. Nothing reloads now; ClientConnect does the close and reopen on its
        /// next call.
        /// </summary>
        public void ReInitClient(string handle)
        {
            _dllName = ProductManager.GetDllName(handle, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            _needReInit = true;
        }

        /// <summary>
        /// Win32 GetFocus only returns the focused window attached to the calling thread's message
        /// queue, and zero otherwise. Callers off the UI thread therefore get nothing.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Auto)]
        internal static extern IntPtr GetFocus();

        /// <summary>
        /// Returns null on a zero handle, on a focused window that is not a .NET control, or on any
        /// exception.
        /// </summary>
        public static Control GetFocusedControl()
        {
            try
            {
                Control focusedControl = null;
                // To get hold of the focused control:
                IntPtr focusedHandle = GetFocus();
                if (focusedHandle != IntPtr.Zero)
                    // Note that if the focused Control is not a .Net control, then this will return null.
                    focusedControl = Control.FromHandle(focusedHandle);
                return focusedControl;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Follows ActiveControl down through nested ContainerControls and returns the deepest one.
        /// A control that is not a container comes back unchanged. A container with no active
        /// control makes the result null.
        /// </summary>
        public static Control FindFocusedControl(Control control)
        {
            var container = control as ContainerControl;
            while (container != null)
            {
                control = container.ActiveControl;
                container = control as ContainerControl;
            }
            return control;
        }

        /// <summary>
        /// Writes a message to the log
        /// </summary>
        /// <param name="logType">Type of log message (error/information etc.)</param>
        /// <param name="message">Message</param>
        public virtual void Log(LogType logType, string message)
        {
            Logger.Log(logType, message, false);
        }

        /// <summary>
        /// searching for a control in Control's list
        /// </summary>
        /// <param name="ctrl">control</param>
        /// <returns>True or false</returns>
        protected bool HasSameControl(Control ctrl)
        {
            // Linear scan using Equals. AddControl calls it for each IContainer child so that the
            // list gets no duplicates.
            foreach (Control tmpCtrl in Controls)
            {
                if (ctrl.Equals(tmpCtrl))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Flat registry that Notify and Request walk in insertion order, so Request takes its
        /// answer from the earliest registered control. Entries that do not implement IContainer
        /// stay in the list but are skipped.
        /// </summary>
        protected List<Control> Controls = new List<Control>();

        /// <summary>
        /// Number of entries right after ControlFiller's base fill: the form, its IContainer
        /// descendants and the form manager.
        /// </summary>
        public int InitialControlsCount { get; private set; }

        /// <summary>
        /// Waits in 50 ms steps until the form exists, then rebuilds the list. The form itself is
        /// added first whether or not it implements IContainer, followed by its descendants and the
        /// form manager. Only after that does it broadcast SetPublisher with this controller, then
        /// ControllerInitialized. Exceptions are logged rather than rethrown; an unhandled
        /// exception on this thread would end the process. A null MainForm ends up in that catch.
        /// </summary>
        public virtual void ControlFiller()
        {
            try
            {
                Logger.Log(LogType.INF, "[UGController]Control filler start...", false);
                while (!MainForm.Created)
                {
                    Thread.Sleep(50);
                }
                Controls = new List<Control> { MainForm };
                AddControl(MainForm);
                Controls.Add(UserFormManager);
                InitialControlsCount = Controls.Count;
                Notify(LordaRio.ServiceClasses.UGCommand.SetPublisher, this, "");
                Notify(LordaRio.ServiceClasses.UGCommand.ControllerInitialized, null, "");
                this.GetIconList();
                Logger.Log(LogType.INF, "[UGController]Control filler end", false);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.ERR, "[UGController]ControlFillerThread Error: " + ex.Message + " " + ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Appends with no duplicate check and without walking child controls, unlike AddControl.
        /// </summary>
        public void AddOneControl(Control ctrl)
        {
            Controls.Add(ctrl);
        }

        /// <summary>
        /// Walks depth-first through every child, so an IContainer nested inside a plain panel is
        /// still found. Only IContainer children are registered, and the control passed in is not
        /// added itself.
        /// </summary>
        public void AddControl(Control ctrl)
        {
            foreach (Control subCtrl in ctrl.Controls)
            {
                if (subCtrl is IContainer)
                {
                    if (!HasSameControl(subCtrl))
                        Controls.Add(subCtrl);
                }
                AddControl(subCtrl);
            }
        }

        /// <summary>
        /// Removes the specified control from the controls list.
        /// </summary>
        /// <param name="ctrl"></param>
        public void RemoveControl(Control ctrl)
        {
            // Removes only the first reference-equal entry and leaves the control's children
            // registered.
            for (int i = 0; i < Controls.Count; i++)
            {
                Control c = Controls[i];
                if (c == ctrl)
                {
                    Controls.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the control and then recurses into all of its descendants. Each entry goes
        /// through List.Remove, so only one occurrence of a duplicate is removed per call.
        /// </summary>
        public void RemoveControls(Control ctrl)
        {
            if (Controls.Contains(ctrl))
                Controls.Remove(ctrl);
            foreach (Control subCtrl in ctrl.Controls)
            {
                RemoveControls(subCtrl);
            }
        }

        public DateTime RecoveryStartTime { get; private set; }
        public string FileName { get; protected set; }

        /// <summary>
        /// Both last-opened properties read and write product resources on every access; nothing is
        /// cached here.
        /// </summary>
        public string LastOpenedFile
        {
            get { return ProductManager.ReadResourceDefault("User/LastOpenedFile", string.Empty); }
            set { ProductManager.SetUserResource("LastOpenedFile", value); }
        }

        public string LastOpenedFileLogsFolder
        {
            get { return ProductManager.ReadResourceDefault("User/LastOpenedFileLogsFolder", string.Empty); }
            set { ProductManager.SetUserResource("LastOpenedFileLogsFolder", value); }
        }

        public int License { get; set; }
        public bool UseOpenCache { get; set; }

        public TimeSpan ParseTime { get; set; }

        public bool DatabaseOpened { get; private set; }

        private readonly object _syncObj = new object();

        private byte _pstEncoding = 2;

        /// <summary>
        /// Setting the same value does nothing. A real change stores the value and sends
        /// RefreshRootNodePreview to the Main element, so previews reload only when the encoding
        /// actually changes.
        /// </summary>
        public byte PstEncoding
        {
            get { return _pstEncoding; }
            set
            {
                if (_pstEncoding == value) return;
                _pstEncoding = value;
                Notify(UGCommand.RefreshRootNodePreview, null, ControlOwned.Main.ToString());
            }
        }

        public int ItemsOnPage { get; set; }
        public ShowDeletedItemsMode ShowDeletedItems { get; set; }
        public TimeZones TimeZone { get; set; }

        /// <summary>
        /// Возвращает текущее состояние программы.
        /// </summary>
        public State CurrentState
        {
            get
            {
                return _mCurState;
            }
            // CurrentStateChanged is sent before the field is updated, so handlers that read
            // CurrentState still see the old state. ParseTime resets only when moving into a
            // parsing state from a non-parsing one: waiting to parsing resets it, parsing to
            // parsing-saving keeps it. SendTimerInfo start is sent on every set to a non-waiting
            // state, including a repeat of the same value.
            set
            {
                if (_mCurState != value)
                    Notify(UGCommand.CurrentStateChanged, value, "");
                if (_mCurState != State.ST_PARSING && _mCurState != State.ST_PARSINGSAVING)
                {
                    if (value == State.ST_PARSING || value == State.ST_PARSINGSAVING)
                        ParseTime = new TimeSpan();
                }
                _mCurState = value;
                if (_mCurState != State.ST_WAITING)
                    Notify(UGCommand.SendTimerInfo, TimerStateInfo.ST_START, "");
            }
        }

        /// <summary>
        /// Asks the client directly, so it can differ from _mIsConnected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (Client == null)
                    return false;
                return Client.IsConnected;
            }
        }

        public bool NeedStopActions { get { return StopActions; } }

        public bool UseImpersonationAlways
        {
            get { return ProductManager.CheckBooleanResource("Options/UseImpersonationAlways"); }
        }

        public bool EnableMemoryStatistics
        {
            get { return ProductManager.CheckBooleanResource("Options/EnableMemoryStatistics"); }
        }

        public bool EnablePstSearch
        {
            get { return ProductManager.CheckBooleanResource("Options/EnablePstSearch"); }
        }

        public bool EnableUnmountedDrivesSearch
        {
            get { return ProductManager.CheckBooleanResource("Options/EnableUnmountedDrivesSearch"); }
        }

        private static bool ShowPreview
        {
            get { return ProductManager.CheckBooleanResource("Options/ShowPreview"); }
        }

        public bool ShowPreviewBody
        {
            get { return ProductManager.CheckBooleanResource("Options/ShowPreviewBody"); }
        }

        public bool ShowPreviewAttachments
        {
            get { return ProductManager.CheckBooleanResource("Options/ShowPreviewAttachments"); }
        }

        /// <summary>
        /// Returns false whenever the SQL DLL is initialized, whatever the resource says;
        /// FindWholeWordsOption below behaves the same way.
        /// </summary>
        public bool ShowAdditionalMailboxesOption
        {
            get
            {
                if (IsSqlDllInited)
                    return false;
                return ProductManager.CheckBooleanResource("Options/ShowAdditionalMailboxesOption");
            }
        }

        public bool FindWholeWordsOption
        {
            get
            {
                if (IsSqlDllInited)
                    return false;
                return ProductManager.CheckBooleanResource("Options/FindWholeWordsOption");
            }
        }

        public bool ShowIncompleteMessages { get; set; }

        /// <summary>
        /// The result is clamped to 1..5000. An empty value gives 5000. Unparsable text makes
        /// TryParse yield 0, which then gives 5000. Examples: "200" gives 200, "9000" gives 5000,
        /// "abc" gives 5000.
        /// </summary>
        public int MaxMessagesOnPage
        {
            get
            {
                string stringValue = ProductManager.ReadResourceDefault("Options/MaxMessagesOnPage", "5000");
                if (String.IsNullOrEmpty(stringValue))
                    return 5000;
                int intValue;
                Int32.TryParse(stringValue, out intValue);
                if ((intValue <= 0) || (intValue > 5000))
                    return 5000;
                return intValue;
            }
        }

        public DemoModes DemoMode { get; private set; }
        public string ExchangeVersion { get; private set; }
        public string LastLogsFolderName { get; private set; }
        public LiveServerMode LiveServerMode { get; private set; }
        public bool SearchByAttachmentsEnabled { get; set; }
        public bool ExtendedSearchEnabled { get; set; }
        private string _rootGuids = "";
        #region EventHandlers

        public delegate void Initialize(Init init);
        public delegate AsyncClient.QueryState OnNodeGot(NodeInfo node, string toElement);
        public delegate AsyncClient.QueryState OnNodesGot(List<NodeInfo> nodes, string toElement);
        public delegate AsyncClient.QueryState OnObjectGot(ObjId obj);
        public delegate AsyncClient.QueryState OnItemGot(ItemInfo item, string toElement);
        public delegate AsyncClient.QueryState OnItemPageRead(ItemPage page, string toElement);
        public delegate AsyncClient.QueryState OnObjectCountGot(ObjId obj, int count, string toElement);
        public delegate void OnProgressChange(Progress pi);

        public delegate void OnCorruptionChange(Corruption report);
        public delegate void OnShowForm(UserForm form);
        public delegate AsyncClient.QueryState EmptyDel();
        public delegate void CancelFinishDelegate(bool stopParse, bool stopRecover);
        public delegate AsyncClient.QueryState OnAfterGetHierarchy(ObjId obj, string fullPath, List<NodeInfo> nodes);

        #region QSF


        #endregion

        #endregion

        #region QSF

        #region Nested type: KeyValuePair

        /// <summary>
        /// Sequential layout with fixed inline character buffers of 256 and 512 for marshaling to
        /// native code. The marshaler truncates longer strings to fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KeyValuePair
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public readonly string Key;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public readonly string Value;
        }
        #endregion

        #endregion

        #region NotExported

        #region QSF

        #region Nested type: OnFilteredWordsGot

        #endregion

        #region Nested type: OnHighlightedWordsGot

        #endregion

        #region Nested type: OnPreviewGot

        #endregion

        #endregion

        #endregion

        #region Common functions

        /// <summary>
        /// Hides the list and preview tabs, resets progress and raises both stop flags so running
        /// work halts. When connected or flagged by ReInitClient, it closes the client and reopens
        /// it with the current _dllName. On a successful connect it clears the stop flags and
        /// requests the tree root under the display name from _mInit. InitDisp runs even after a
        /// failed connect. If anything throws, the exception is logged and InitDisp is skipped.
        /// </summary>
        protected void ClientConnect()
        {
            try
            {
                Logger.Log(LogType.INF, "[UGController]ClientConnect start...", true);
                Notify(UGCommand.HideCtrl, "UGListControl", ControlOwned.Main.ToString());
                Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.Main.ToString());
                Notify(UGCommand.ReInitProgress, null);

                StopActions = true;

                StopSaving = true;

                Thread.Sleep(500);
                if (_mIsConnected || _needReInit)
                {
                    Logger.Log(LogType.INF, "[UGController]Closing engines...", true);
                    SetStatus(StatusMessagePriority.MP_PARSE, UGStatusBar.StCloseEngText, 0, 100);

                    Thread.Sleep(500);
                    Client.Close();
                    Client.Open(_dllName);
                    SetStatus(StatusMessagePriority.MP_PARSE, "", -1, -1);
                    SetStatus(StatusMessagePriority.MP_NORMAL, UGStatusBar.ReadyText, 0, -1);
                }

                Logger.Log(LogType.INF, "[UGController]Connecting...", true);
                _mIsConnected = Client.Connect();

                if (_mIsConnected)
                {
                    Logger.Log(LogType.INF, "[UGController]Connected", true);
                    StopActions = false;

                    StopSaving = false;
                    _isClosing = false;

                    Client.GetTreeRoot(GetFilenameFromInit(_mInit));
                    SetStatus(StatusMessagePriority.MP_PARSE, UGStatusBar.StGetFileText, 0, 100);
                }

                if (InitDisp != null)
                    InitDisp(_mInit);
                Logger.Log(LogType.INF, "[UGController]ClientConnect end", true);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.ERR, "[UGController]ClientConnect Error: " + ex.Message + " " + ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Returns the value of the first parameter whose key is exactly "sourcedisplayname"; the
        /// match is case-sensitive. It returns an empty string for a null init, no parameters or a
        /// missing key.
        /// </summary>
        private string GetFilenameFromInit(Init init)
        {
            if (init == null || init.InitParams == null || init.InitParams.Count == 0)
                return string.Empty;
            foreach (InitParam param in init.InitParams)
            {
                if (param.Key == "sourcedisplayname")
                    return param.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Calls Notification on every IContainer in the list without stopping early. Handlers run
        /// on whichever thread calls Notify, because nothing here marshals to the UI thread.
        /// </summary>
        public void Notify(UGCommand command, object obj = null, string toElement = "")
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                Control ctrl = Controls[i];
                var userCtrl = ctrl as IContainer;
                if (userCtrl == null) continue;
                userCtrl.Notification(command, obj, toElement);
            }
        }

        /// <summary>
        /// Returns the first non-null Query answer in registration order, or null if no control
        /// answers.
        /// </summary>
        public object Request(UGCommand command, object obj = null, string toElement = "")
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                Control ctrl = Controls[i];
                var userCtrl = ctrl as IContainer;
                if (userCtrl == null) continue;
                object res = userCtrl.Query(command, obj, toElement);
                if (res != null)
                    return res;
            }
            return null;
        }

        public State GetCurState()
        {
            return _mCurState;
        }

        public void SetStatus(StatusMessagePriority priority, string text, int progressValue, int progressRange, bool injection = false, ControlOwned controlOwned = ControlOwned.Main)
        {
            var statusInfo = new UGStatusInfo(priority, progressValue, progressRange, text, injection, ((int)controlOwned));
            Notify(UGCommand.SetStatus, statusInfo);
        }

        public void SetStatus(UGStatusInfo statusInfo)
        {
            Notify(UGCommand.SetStatus, statusInfo);
        }

        /// <summary>
        /// Like SetStatus, but adds read speed and report rows and takes a workspace id instead of
        /// a ControlOwned value.
        /// </summary>
        public void SetStatusEx(StatusMessagePriority priority, string text, int progressValue, int progressRange,
            uint readSpeed, List<ReportRow> report, bool injection = false, int workspaceId = 0)
        {
            var statusInfo = new UGStatusInfoEx(readSpeed, report, priority, progressValue, progressRange, text, injection, workspaceId);
            Notify(UGCommand.SetStatusEx, statusInfo);
        }

        #endregion

        #region Parse Item

        /// <summary>
        /// Changes the item in place and returns the same instance. Every non-null field gets its
        /// name parsed and checked for an icon tag. The text is parsed only when bit 0 of Type is
        /// set: Type 3 is parsed, Type 2 is left as is. Each field is cast to SimpleField, so any
        /// other Field subtype throws InvalidCastException.
        /// </summary>
        public ItemInfo ParseItemInfo(ItemInfo item)
        {
            foreach (Field field in item.Data)
            {
                if (field != null)
                {
                    field.Name = Utils.ParseString(field.Name, false, false);
                    ParseImageIndex(field);
                    if ((((SimpleField)field).Type & 1) != 0)
                        ((SimpleField)field).Text = Utils.ParseString(((SimpleField)field).Text, false, false);
                }
            }
            return item;
        }

        /// <summary>
        /// The prefix check ignores case and the suffix check does not. "[[icon:12]]" has length
        /// 11, so Substring(7, 2) gives "12": ColumnImageIndex becomes 12 and the name stays "12".
        /// Non-numeric or empty contents, such as "[[icon:ab]]" or "[[icon:]]", throw
        /// FormatException, which is logged, and the name is cleared.
        /// </summary>
        public void ParseImageIndex(Field field)
        {
            if (field.Name.ToLower().StartsWith("[[icon:") && field.Name.EndsWith("]]"))
            {
                try
                {
                    field.Name = field.Name.Substring(7, field.Name.Length - 9);
                    ((SimpleField)field).ColumnImageIndex = Convert.ToInt32(field.Name);
                }
                catch (Exception ex)
                {
                    Logger.Log(LogType.ERR, "[UGController]ParseImageIndex error: " + field.Name
                                            + "  " + ex.Message + "  " + ex.StackTrace, false);
                    field.Name = "";
                }
            }
        }
        #endregion
    }
}
