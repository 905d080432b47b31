/*
 * Drives the application's status strip, which holds a status text label, a progress bar, an
 * elapsed-time label and a label counting checked elements. Other components send UGCommand values
 * to Notification. Status messages are kept per workspace as a list of entries keyed by
 * StatusMessagePriority, and UpdateStatus redraws from the active workspace's list, showing the
 * last entry in list order that carries progress and text. Handlers that may run off the UI thread
 * pass their control updates to BeginInvoke or Invoke. Starting the timer launches TimeThread,
 * which ticks every 200 ms until the publisher reports the idle state and then reports parse and
 * save durations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.Resources;
using LordaRio.Localization;
using UGStatusBarResources = LordaRio.Resources.UGStatusBar;

namespace LordaRio.UI.UserControls
{
    public class UGStatusBar : UGContainer
    {
        /// <summary>
        /// Besides being public, this value is the divisor that turns the 49, 20 and 31 factors in
        /// SetStatusTextSize into percentages of the control width.
        /// </summary>
        public const int GetItemsProgressRange = 100;
        /// <summary>
        /// Left margin given to the progress bar by SetMargins, and the extra gap added per hidden
        /// item when placing the selection label.
        /// </summary>
        private const int StatusBarLeftOffset = 30;
        /// <summary>
        /// Lower bound for the selection label's left margin, so it never ends up flush against the
        /// timer.
        /// </summary>
        private const int SelectedLeftOffset = 40;

        public static string ReadyText { get { return UGStatusBarResources.ReadyText; } }
        public static string StGetFileText { get { return UGStatusBarResources.StGetFileText; } }
        public static string StGetItemsText { get { return UGStatusBarResources.StGetItemsText; } }
        public static string StCloseEngText { get { return UGStatusBarResources.StCloseEngText; } }
        public static string Initializing { get { return UGStatusBarResources.Initializing; } }

        /// <summary>
        /// Selects which workspace's status list UpdateStatus draws. The timer label is only shown
        /// while it is zero or negative.
        /// </summary>
        private int _activeWorkspaceId;
        /// <summary>
        /// Toggled by each ST_PAUSE request and read by TimeThread. While it is true, the thread
        /// shifts the phase start times forward so that paused time is not counted, and it stops
        /// refreshing the timer text.
        /// </summary>
        private bool _needPauseTimer;
        /// <summary>
        /// True while the status label shows the Ready text, so that InitializeStrings can reload
        /// that text after a language change without overwriting a real status.
        /// </summary>
        private bool _stStatusReadyText;
        /// <summary>
        /// Set by TimeThread when it starts and cleared when its loop ends. ST_START launches a new
        /// thread only while it is false.
        /// </summary>
        private bool _timerThreadStarted;
        /// <summary>
        /// Widest status-label width applied since the progress bar was last hidden.
        /// SetStatusTextSize only lets the label grow past it, and
        /// ChangeProgressBarVisibility(false) resets it to zero.
        /// </summary>
        private int _maxTextLength;

        private System.ComponentModel.IContainer components;
        private StatusStrip stStatusBar;
        private AutoEllipsis.ToolStripStatusLabelEllipsis stStatusText;
        private ToolStripProgressBar stProgressBar;
        private ToolStripStatusLabel stTimer;
        private AutoEllipsis.ToolStripStatusLabelEllipsis stSelected;

        /// <summary>
        /// Format mask for injection progress, with numbered placeholders filled by
        /// FormInjectionObjectsText. The SQL variant is used when the SQL library is initialised,
        /// and the other mask in every other case.
        /// </summary>
        private string InjectionStatusMask {
            get
            {
                if (UGController.IsSqlDllInited)
                    return UGStatusBarResources.InjectionSqlStatusMask;
                else
                    return UGStatusBarResources.InjectionEsStatusMask;
            }
        }

        /// <summary>
        /// Status entries for one workspace. Statuses holds one UGStatusInfo per priority, and its
        /// order decides which entry wins in UpdateStatus.
        /// </summary>
        private class StatusStack
        {
            public StatusStack(int workspaceId)
            {
                WorkspaceId = workspaceId;
                Statuses = new List<UGStatusInfo>();
            }

            public int WorkspaceId { get; private set; }

            public List<UGStatusInfo> Statuses { get; private set; }
        }

        /// <summary>
        /// One StatusStack per workspace ID. It is reset to a single stack for workspace 0 by
        /// ClearStatusStack(), and grown on demand by GetStatusStack.
        /// </summary>
        private readonly List<StatusStack> _statusesStack = new List<StatusStack>();
        /// <summary>
        /// Serialises the start-time bookkeeping and the thread-start check in the ST_START
        /// handler.
        /// </summary>
        private readonly object _syncObjSendTimerInfo = new object();
        private readonly object _thisLock = new object();

        /// <summary>
        /// Last counts received through FillCheckedElementsCount, kept so that InitializeStrings
        /// can re-render the selection text.
        /// </summary>
        private CheckedElementsCnt _checkedElementsCnt = new CheckedElementsCnt();

        /// <summary>
        /// Numbers taken from the last injection report, in report order. Index i fills placeholder
        /// {i} of InjectionStatusMask.
        /// </summary>
        private List<uint> _injectionObjectsCount = new List<uint>();

        /// <summary>
        /// DateTime.MinValue marks a phase whose start has not been recorded yet. ST_START sets
        /// each start time only once, and TimeThread resets all three when it finishes.
        /// </summary>
        private DateTime _parseStartTime = DateTime.MinValue;
        private DateTime _saveStartTime = DateTime.MinValue;
        private DateTime _workStartTime = DateTime.MinValue;

        /// <summary>
        /// Clears the bar right after the designer setup, so the user first sees the Ready text
        /// with the progress bar, timer and selection label hidden and one empty status list for
        /// workspace 0.
        /// </summary>
        public UGStatusBar()
        {
            ContainerName = "UGStatusBar";
            InitializeComponent();
            ClearStatusBar();

            // StProgressBarOnDoubleClick is attached to Click, so a single click on the progress
            // bar is enough to ask for the progress dialog.
            stProgressBar.Click += StProgressBarOnDoubleClick;
            BackColor = Colors.StatusBarBackColor;
            stStatusBar.BackColor = Colors.StatusBarBackColor;
            // Keeps the strip's font family and takes its size from the shared resource setting.
            stStatusBar.Font = new Font(stStatusBar.Font.FontFamily, LordaRio.Resources.Common.FontSize);
        }

        /// <summary>
        /// The strip is neither docked nor auto-sized, so its width is copied from the control by
        /// hand.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Done before the base call, so handlers raised by the base already see the strip at
            // the new width.
            stStatusBar.Width = Width;
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Prefixes every entry with the control tag so that status-bar messages can be found in
        /// the shared log.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, $"[UGStatusBar]{text}");
        }

        /// <summary>
        /// Asks the publisher to show the progress dialog, but only when DbMainForm allows it for
        /// the current product handle. Any exception is logged and not rethrown, because this runs
        /// as a UI event handler.
        /// </summary>
        private void StProgressBarOnDoubleClick(object sender, EventArgs eventArgs)
        {
            try
            {
                if (DbMainForm.CanShowProgress(ProductManager.InternalProductHandle))
                {
                    Log(LogType.FILE, "ProgressBarClick");
                    mPublisher.Notify(UGCommand.EnableProgressDialog, true);
                }
            }
            catch (Exception e)
            {
                Log(LogType.ERR, "StProgressBarOnDoubleClick Error: " + e.Message + " " + e.StackTrace);
            }
        }

        protected override void InitDelegates()
        {}

        /// <summary>
        /// Resets a workspace's list to six Ready entries in fixed order: NORMAL, PARSE, RECOVER,
        /// SEARCH, GETITEMS, TOPLEVEL. UpdateStatus scans from the end, so an entry later in this
        /// order wins over an earlier one when both are active.
        /// </summary>
        private void ClearStatuses(StatusStack stack)
        {
            if (stack == null)
                return;
            stack.Statuses.Clear();
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_NORMAL));
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_PARSE));
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_RECOVER));
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_SEARCH));
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_GETITEMS));
            stack.Statuses.Add(ConstructEmptyStackEntry(StatusMessagePriority.MP_TOPLEVEL));
        }

        /// <summary>
        /// Drops the lists of every workspace and leaves a single freshly filled list for workspace
        /// 0.
        /// </summary>
        private void ClearStatusStack()
        {
            _statusesStack.Clear();
            var stack = new StatusStack(0);
            ClearStatuses(stack);
            _statusesStack.Add(stack);
        }

        /// <summary>
        /// Refills only the first list whose ID matches. It does nothing when no list has that ID.
        /// </summary>
        private void ClearStatusStack(int workspaceId)
        {
            foreach (StatusStack stack in _statusesStack)
            {
                if (stack.WorkspaceId == workspaceId)
                {
                    ClearStatuses(stack);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a Ready-text entry with both numeric arguments set to -1 and no injection flag.
        /// UpdateStatus skips any entry whose ProgressValue is -1, so such an entry only shows as
        /// the fallback.
        /// </summary>
        private UGStatusInfo ConstructEmptyStackEntry(StatusMessagePriority priority)
        {
            UGStatusInfo entry;
            string text = UGStatusBarResources.ReadyText;
            entry = new UGStatusInfo(priority, -1, -1, text, false);
            return entry;
        }

        /// <summary>
        /// Очищает Текст статусбара, процесс и прогресс бар Также очищает стэк всех статусов
        /// </summary>
        private void ClearStatusBar()
        {
            // Setting Text raises TextChanged, which re-runs SetStatusTextSize.
            stStatusText.Text = UGStatusBarResources.ReadyText;
            _stStatusReadyText = true;
            stStatusText.BorderSides = ToolStripStatusLabelBorderSides.None;
            // Hiding the bar here also resets _maxTextLength, so the status label may shrink
            // again.
            ChangeProgressBarVisibility(false);
            stProgressBar.Minimum = 0;
            stProgressBar.Value = 0;
            stTimer.Visible = false;
            stSelected.Visible = false;
            // An empty counts object blanks the selection label through the IsEmpty branch.
            ConstructSelectedText(new CheckedElementsCnt());
            _checkedElementsCnt = new CheckedElementsCnt();

            ClearStatusStack();
        }

        /// <summary>
        /// Returns the list for a workspace, creating and filling it on first use. After the first
        /// call for an ID, later calls return the same object, so callers can rely on a non-null
        /// result.
        /// </summary>
        private StatusStack GetStatusStack(int workspaceId)
        {
            foreach (StatusStack stack in _statusesStack)
            {
                if (stack.WorkspaceId == workspaceId)
                    return stack;
            }
            var newStack = new StatusStack(workspaceId);
            _statusesStack.Add(newStack);
            // The list was just appended and no earlier list had this ID, so this call finds the
            // new list and fills it with the six default entries.
            ClearStatusStack(workspaceId);
            return newStack;
        }

        /// <summary>
        /// Finds the entry for a priority in the given workspace. If none exists, a Ready entry is
        /// appended and returned, so the result is never null and the list may grow past six
        /// entries.
        /// </summary>
        private UGStatusInfo GetStatusInfoByPriority(StatusMessagePriority priority, int workspaceId)
        {
            StatusStack stack = GetStatusStack(workspaceId);
            if (stack == null)
                return null;
            foreach (UGStatusInfo info in stack.Statuses)
            {
                if (info.Priority == priority)
                    return info;
            }
            stack.Statuses.Add(ConstructEmptyStackEntry(priority));
            return stack.Statuses[stack.Statuses.Count - 1];
        }

        private UGStatusInfo GetStatusInfoByPriority(StatusMessagePriority priority)
        {
            return GetStatusInfoByPriority(priority, _activeWorkspaceId);
        }

        /// <summary>
        /// Replaces every entry in the info's own workspace list whose priority matches. The loop
        /// does not stop at the first match.
        /// </summary>
        private void SetStatusInfoByPriority(StatusMessagePriority priority, UGStatusInfo info)
        {
            StatusStack stack = GetStatusStack(info.WorkspaceId);
            if (stack == null)
                return;
            for (int i = 0; i < stack.Statuses.Count; i++)
            {
                if (stack.Statuses[i].Priority == priority)
                {
                    stack.Statuses[i] = info;
                }
            }
        }

        /// <summary>
        /// Stores an incoming status in place of the existing entry of the same priority and
        /// workspace. If the stored entry's ProgressRange is -2, that value is copied onto the
        /// incoming object before storing, so it survives the replacement. For example, a stored
        /// range of -2 and an incoming range of 50 store the new entry with range -2.
        /// </summary>
        private void AddStackMessage(UGStatusInfo info)
        {
            UGStatusInfo currentInfo = GetStatusInfoByPriority(info.Priority, info.WorkspaceId);
            int progressMax = currentInfo.ProgressRange;
            currentInfo = info;
            if (progressMax == -2)
            {
                currentInfo.ProgressRange = progressMax;
            }
            SetStatusInfoByPriority(info.Priority, currentInfo);
        }

        /// <summary>
        /// Advances the active workspace's entry for the given priority by one step, and only when
        /// its ProgressRange is zero or more. For example, with range 100 and value 98 the value
        /// becomes 99 and the bar is redrawn. At the next call it becomes 100, which is not below
        /// the range, so the publisher is asked to reset the MP_GETITEMS status instead.
        /// </summary>
        private void StepPriorityMessage(StatusMessagePriority priority, ControlOwned controlOwned = ControlOwned.Main)
        {
            UGStatusInfo info = GetStatusInfoByPriority(priority);
            if (info.ProgressRange >= 0)
            {
                // The entry returned is the stored object itself, so this increment changes the
                // list directly and needs no write-back.
                info.ProgressValue++;
                if (info.ProgressValue < info.ProgressRange)
                {
                    EmptyDel method = UpdateStatus;
                    if (InvokeRequired)
                    {
                        BeginInvoke(method);
                        return;
                    }
                    method();
                }
                else mPublisher.SetStatus(StatusMessagePriority.MP_GETITEMS, "", -1, -1, false, controlOwned);
            }
        }

        /// <summary>
        /// Redraws every strip item from the active workspace's list. It must run on the UI thread,
        /// and callers on other threads go through BeginInvoke.
        /// </summary>
        private void UpdateStatus()
        {
            UGStatusInfo priorityInfo = null;

            StatusStack stack = GetStatusStack(_activeWorkspaceId);

            if (stack == null)
                return;
            
            // Walks from the end so that the entry latest in list order wins. For example, with
            // PARSE at value 3 and GETITEMS at value -1, GETITEMS is skipped and PARSE is shown.
            for (int i = stack.Statuses.Count-1; i >= 0; i--)
            {
                if (stack.Statuses[i].ProgressValue != -1 && stack.Statuses[i].Text.Length > 0)
                {
                    priorityInfo = stack.Statuses[i];
                    break;
                }
            }
            if (priorityInfo == null)
            {
                priorityInfo = ConstructEmptyStackEntry(StatusMessagePriority.MP_NORMAL);
            }
            // A ProgressValue of -5 switches the bar to marquee style, and any other value selects
            // block style.
            stProgressBar.Style = (priorityInfo.ProgressValue == -5 ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks);
            // The bar is shown for an entry with both numbers other than -1, but never for an
            // injection entry, because that entry appends object counts to the text and needs the
            // room.
            if (priorityInfo.ProgressValue != -1 && priorityInfo.ProgressRange != -1 && !stProgressBar.Visible && !priorityInfo.Injection)
            { //otherwise this status would not have enough space
                ChangeProgressBarVisibility(true);
            }
            if (stProgressBar.Visible && priorityInfo.Injection)
            {
                ChangeProgressBarVisibility(false);
            }

            if (priorityInfo.Injection)
            {
                // Injection entries get the formatted per-object counts appended after their text.
                stStatusText.Text = priorityInfo.Text + " " + FormInjectionObjectsText();
            }
            else
                stStatusText.Text = priorityInfo.Text;

            // Compared after the text is set, so that InitializeStrings only retranslates a label
            // that currently shows Ready.
            _stStatusReadyText = stStatusText.Text == UGStatusBarResources.ReadyText;

            // A ProgressRange of -3 leaves the timer and the progress bar exactly as they are, and
            // only the text is updated.
            if (priorityInfo.ProgressRange != -3)
            {
                // The timer is hidden for GETITEMS and SEARCH entries, for entries with
                // ProgressValue -1, and whenever a positive workspace ID is active.
                stTimer.Visible = (priorityInfo.Priority != StatusMessagePriority.MP_GETITEMS &&
                                   priorityInfo.Priority != StatusMessagePriority.MP_SEARCH &&
                                   priorityInfo.ProgressValue != -1 && _activeWorkspaceId <= 0);

                if (priorityInfo.ProgressValue != -1 && priorityInfo.ProgressRange != -1)
                {
                    // Negative ranges other than -1 never become the bar's Maximum, so the bar
                    // keeps its previous scale.
                    if (stProgressBar.Maximum != priorityInfo.ProgressRange && priorityInfo.ProgressRange >= 0)
                    {
                        stProgressBar.Maximum = priorityInfo.ProgressRange;
                    }
                    // The value is only assigned inside the bar's current bounds, because
                    // ToolStripProgressBar.Value throws ArgumentOutOfRangeException outside
                    // Minimum..Maximum. For example, with Maximum 100, a value of 150 is ignored.
                    if (stProgressBar.Value != priorityInfo.ProgressValue
                        && priorityInfo.ProgressValue >= stProgressBar.Minimum
                        && priorityInfo.ProgressValue <= stProgressBar.Maximum)

                    {
                        stProgressBar.Value = priorityInfo.ProgressValue;
                    }
                }
                else ChangeProgressBarVisibility(false);
            }
        }

        /// <summary>
        /// Central command handler for the control. Every branch runs inside one try block, and any
        /// exception is logged with the command name instead of propagating to the sender. Most
        /// branches build a delegate and post it to the UI thread when called from another thread.
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.ClearCtrl:
                        {
                            string ctrlName = (string) obj;
                            // A null or empty name, or this control's own container name, clears
                            // the bar. Other names are meant for other controls and are ignored.
                            if (string.IsNullOrEmpty(ctrlName) || string.Equals(ctrlName, ContainerName))
                            {
                                if (!IsDisposed)
                                {
                                    EmptyDel method = delegate
                                    {
                                        ClearStatusBar();
                                        if (obj != null)
                                        {
                                            string sobj = obj as string;
                                            if (sobj == "~" + ContainerName)
                                            {
                                                stTimer.Visible = true;
                                                stSelected.Visible = true;
                                            }
                                        }
                                    };
                                    if (InvokeRequired)
                                    {
                                        BeginInvoke(method);
                                        return;
                                    }
                                    method();
                                }
                            }
                        }
                        break;
                    case UGCommand.FillCheckedElementsCount:
                        {
                            EmptyDel method = delegate
                            {
                                // The counts are stored before rendering so that a later
                                // InitializeStrings can redraw them in the new language.
                                _checkedElementsCnt = (CheckedElementsCnt) obj;
                                stSelected.Visible = true;
                                ConstructSelectedText(_checkedElementsCnt);
                            };
                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                                return;
                            }
                            method();
                        }
                        break;
                    case UGCommand.DspchNotifyGot:
                        {
                            var notify = (Notify) obj;
                            // These notifications mark the start or end of a database phase, or
                            // its loss. Each of them wipes all workspace status lists.
                            if (notify.Code == NotifyCode.DATABASE_CLOSED
                                || notify.Code == NotifyCode.EXPORT_STARTED
                                || notify.Code == NotifyCode.EXPORT_ENDED
                                || notify.Code == NotifyCode.DBMAIN_CRASHED
                                || notify.Code == NotifyCode.PARSE_STARTED
                                || notify.Code == NotifyCode.PARSE_ENDED)
                            {
                                EmptyDel method = delegate
                                {
                                    // Resets to a single workspace-0 list before the crash message
                                    // or the blank status is added to it.
                                    ClearStatusStack();
                                    if (notify.Code == NotifyCode.DBMAIN_CRASHED)
                                    {
                                        var statusInfo = new UGStatusInfo(StatusMessagePriority.MP_NORMAL,
                                            (int) PriorityMessageCode.CrashOccured, 0, string.Format(DataBindingsPelnerix.Instance.DMKillCaption, ProductManager.TypeDisplayName[ProductTypeClient.ExchangeServer]));
                                        // DoEvents pumps pending UI messages between steps, so the
                                        // crash status is painted before the progress dialog gets
                                        // it and before the close animation starts.
                                        Application.DoEvents();
                                        Notification(UGCommand.SetStatus, statusInfo);
                                        Application.DoEvents();
                                        mPublisher.Notify(UGCommand.SetStatusProgressDialog, statusInfo);
                                        Application.DoEvents();
                                        mPublisher.Notify(UGCommand.StartDialogCloseAnimation);    
                                    }
                                    else Notification(UGCommand.SetStatus, new UGStatusInfo(StatusMessagePriority.MP_NORMAL, (int) ProgressRangeCode.NotChange, (int) ProgressRangeCode.NotChange, ""));
                                };
                                // Blocks the calling thread for 200 ms before the cleanup is
                                // queued or run.
                                Thread.Sleep(200);
                                if (InvokeRequired)
                                {
                                    BeginInvoke(method);
                                    return;
                                }
                                method();
                                // Reached only when the cleanup ran inline on the UI thread. The
                                // bar stays visible only while saving during an injection.
                                if (stProgressBar.Visible)
                                {
                                    if (mPublisher.CurrentState != State.ST_SAVING || !mPublisher.IsInjection)
                                    {
                                        ChangeProgressBarVisibility(false);
                                    }
                                }
                            }
                        }
                        break;
                    case UGCommand.SetStatus:
                    case UGCommand.SetStatusEx:
                        {
                            var info = (UGStatusInfo) obj;
                            // A GETITEMS status whose ProgressRange is -4 is a step request and is
                            // not stored. Its WorkspaceId is reinterpreted as the ControlOwned
                            // value passed on to the publisher.
                            if (info.Priority == StatusMessagePriority.MP_GETITEMS &&
                                info.ProgressRange == -4)
                            {
                                StepPriorityMessage(StatusMessagePriority.MP_GETITEMS, (ControlOwned)info.WorkspaceId);
                                return;
                            }
                            // Only the extended status type carries a report, so the runtime type
                            // is checked before the cast.
                            if(info.Injection && obj.GetType() == typeof(UGStatusInfoEx))
                                LoadInjectionObjectsCount(((UGStatusInfoEx)obj).Report);
                            // Stored before the stop check below, so a status that arrives during
                            // a stop is still kept for the next redraw.
                            AddStackMessage(info);

                            // While the publisher asks to stop and no destination is open, the
                            // stored status is not drawn.
                            if (mPublisher.NeedStopActions && !UGController.IsDestinationOpened)
                                break;

                            EmptyDel method = UpdateStatus;
                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                                break;
                            }
                            method();
                        }
                        break;
                    case UGCommand.SendTimerInfo:
                        {
                            var state = (TimerStateInfo) obj;
                            switch (state)
                            {
                                case TimerStateInfo.ST_START:
                                    {
                                        EmptyDel method = delegate
                                        {
                                            // The progress bar and timer are only shown for
                                            // workspace 0, and the bar stays hidden during an
                                            // injection. The selection label is shown in every
                                            // case.
                                            if (!stProgressBar.Visible && _activeWorkspaceId == 0 && !mPublisher.IsInjection)
                                            {
                                                ChangeProgressBarVisibility(true);
                                            }
                                            if (!stTimer.Visible && _activeWorkspaceId == 0)
                                            {
                                                stTimer.Visible = true;
                                            }
                                            if (!stSelected.Visible)
                                            {
                                                stSelected.Visible = true;
                                            }
                                        };
                                        if (InvokeRequired)
                                        {
                                            BeginInvoke(method);
                                        }
                                        else method();
                                        // Each phase start time is recorded only once, on the
                                        // first ST_START seen in that state. Later starts in the
                                        // same phase keep the original time, so the timer does not
                                        // restart.
                                        lock (_syncObjSendTimerInfo)
                                        {
                                            if (mPublisher.CurrentState == State.ST_PARSING && _parseStartTime == DateTime.MinValue)
                                            {
                                                _parseStartTime = DateTime.Now;
                                            }
                                            if (mPublisher.CurrentState == State.ST_SAVING || mPublisher.CurrentState == State.ST_PARSINGSAVING)
                                            {
                                                if (_saveStartTime == DateTime.MinValue)
                                                {
                                                    _saveStartTime = DateTime.Now;
                                                }
                                            }
                                            if (mPublisher.CurrentState == State.ST_WORK)
                                            {
                                                if (_workStartTime == DateTime.MinValue)
                                                {
                                                    _workStartTime = DateTime.Now;
                                                }
                                            }

                                            if (!_timerThreadStarted)
                                            {
                                                // Run through the synchronous Invoke so that the bar
                                                // is zeroed before the timer thread starts.
                                                MethodInvoker setZeroProgressBarValue = delegate
                                                {
                                                    stProgressBar.Value = 0;
                                                    if (!stTimer.Visible && _activeWorkspaceId == 0)
                                                    {
                                                        stTimer.Visible = true;
                                                    }
                                                };
                                                if (InvokeRequired)
                                                    Invoke(setZeroProgressBarValue);
                                                else
                                                    setZeroProgressBarValue();
                                                // A named foreground thread. It runs until the
                                                // publisher reports the idle state or the main form
                                                // is disposed.
                                                var timeThread = new Thread(TimeThread) {Name = "TimeThread"};
                                                timeThread.SetApartmentState(ApartmentState.STA);
                                                timeThread.Start();
                                            }
                                        }
                                    }
                                    break;
                                case TimerStateInfo.ST_PAUSE:
                                    // Visibility is computed from the flag before it flips. The
                                    // first pause, with the flag false, hides the bar. The second
                                    // pause, with the flag true and a non-idle state, shows it
                                    // again and resumes the timer.
                                    ChangeProgressBarVisibility(mPublisher.CurrentState != State.ST_IDLING && _needPauseTimer);
                                    _needPauseTimer = !_needPauseTimer;
                                    break;
                            }
                        }
                        break;
                    case UGCommand.UpdateStatusRange:
                        {
                            // Changes the range of the active GETITEMS entry in place, and only
                            // while it is showing progress (neither number is -1) and the range
                            // differs. Nothing is redrawn here, so the next UpdateStatus call
                            // applies the change.
                            StatusStack stack = GetStatusStack(_activeWorkspaceId);
                            if (stack == null)
                                break;
                            var range = (int)obj;
                            foreach (UGStatusInfo info in stack.Statuses)
                            {
                                if (info.Priority == StatusMessagePriority.MP_GETITEMS && info.ProgressValue != -1 && info.ProgressRange != -1 && info.ProgressRange != range)
                                {
                                    info.ProgressRange = range;
                                }
                            }
                        }
                        break;
                    // Puts the GETITEMS entry back to Ready text with NotChange codes and redraws,
                    // so a lower-priority status shows again.
                    case UGCommand.ClearGetitemsStatus:
                        {
                            StatusStack stack = GetStatusStack(_activeWorkspaceId);
                            if (stack == null)
                                break;
                            EmptyDel method = delegate
                            {
                                for (int i = stack.Statuses.Count - 1; i >= 0; i--)
                                {
                                    if (stack.Statuses[i].Priority == StatusMessagePriority.MP_GETITEMS)
                                    {
                                        stack.Statuses[i] = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, (int)ProgressRangeCode.NotChange, (int)ProgressRangeCode.NotChange,
                                            UGStatusBarResources.ReadyText, false, _activeWorkspaceId);
                                        UpdateStatus();
                                        break;
                                    }
                                }
                            };
                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                                break;
                            }
                            method();
                        }
                        break;
                    // Replaces the PARSE entry with the Initializing text. It keeps the entry's
                    // current ProgressValue, mapping -1 to 0, so the entry is not skipped by
                    // UpdateStatus.
                    case UGCommand.SetInitializingStatus:
                        {
                            StatusStack stack = GetStatusStack(_activeWorkspaceId);
                            if (stack == null)
                                break;
                            for (int i = stack.Statuses.Count-1; i >= 0; i--)
                            {
                                if (stack.Statuses[i].Priority == StatusMessagePriority.MP_PARSE)
                                {
                                    UGStatusInfo info = stack.Statuses[i];
                                    int progressValue = info.ProgressValue == -1
                                        ? 0 : info.ProgressValue;
                                    stack.Statuses[i] = new UGStatusInfo(StatusMessagePriority.MP_PARSE, progressValue, 
                                        0, UGStatusBarResources.Initializing, false, 0);
                                    UpdateStatus();
                                    break;
                                }
                            }
                        }
                        break;
                    // Turns the NORMAL entry into a marquee-mode message for mailbox creation and
                    // redraws at once.
                    case UGCommand.SetCreateMailboxStatus:
                        {
                            StatusStack stack = GetStatusStack(_activeWorkspaceId);
                            if (stack == null)
                                break;
                            EmptyDel method = delegate
                            {
                                for (int i = stack.Statuses.Count - 1; i >= 0; i--)
                                {
                                    if (stack.Statuses[i].Priority == StatusMessagePriority.MP_NORMAL)
                                    {
                                        stack.Statuses[i] = new UGStatusInfo(StatusMessagePriority.MP_NORMAL,
                                            (int)PriorityMessageCode.MarqueeMode, (int)PriorityMessageCode.MarqueeMode,
                                            ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/CreatingMailboxProgress"), false, 0);
                                        UpdateStatus();
                                        break;
                                    }
                                }
                            };
                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                                break;
                            }
                            method();
                        }
                        break;
                    case UGCommand.ClearStatusBar:
                        {
                            EmptyDel method = ClearStatusBar;
                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                                break;
                            }
                            method();
                        }
                        break;
                    // Switching workspace only changes which list UpdateStatus reads. The list is
                    // created with default entries if this ID has none yet.
                    case UGCommand.SetActiveWorkspace:
                        {
                            var number = (int) obj;
                            _activeWorkspaceId = number;
                            UpdateStatus();
                        }
                        break;
                    // Consumed here so that it is not passed on to the base handler.
                    case UGCommand.ReOpenFile:
                        break;
                    default:
                        base.Notification(command, obj);
                        break;
                }
            }
            catch (Exception e)
            {
                Log(LogType.ERR, "Notification Error: " + command + " " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the stored counts with each report row's Number in enumeration order. An empty
        /// report leaves the list empty, and FormInjectionObjectsText then returns the bare mask.
        /// </summary>
        private void LoadInjectionObjectsCount(IEnumerable<ReportRow> reports)
        {
            _injectionObjectsCount.Clear();
            foreach (var iter in reports)
            {
                _injectionObjectsCount.Add(iter.Number);
            }
        }

        /// <summary>
        /// Fills the mask's numbered placeholders with the stored counts, formatted N0 in the
        /// current culture; for example, 12345 becomes "12,345" under en-US. It stops at the first
        /// index whose digits do not occur in the mask. When no count fits, or formatting throws,
        /// it logs any error and returns the unformatted mask.
        /// </summary>
        private string FormInjectionObjectsText()
        {
            try
            {
                var list = new List<string>();
                for (int i = 0; i < _injectionObjectsCount.Count; i++)
                {
                    if (!InjectionStatusMask.Contains($"{i}"))
                        break;
                    list.Add(_injectionObjectsCount[i].ToString("N0", CultureInfo.CurrentCulture));
                }
                if (list.Count > 0)
                    return string.Format(InjectionStatusMask, list.ToArray());
            }
            catch (Exception ex)
            {
                Log(LogType.ERR, $"FormInjectionObjectsText Error: {ex.Message} {ex.StackTrace}");
            }
            return InjectionStatusMask;
        }

        /// <summary>
        /// Функция потока прогресс бара процесса
        /// </summary>
        private void TimeThread()
        {
            // Initial phase flags: isParseTime and isSaveTime record whether each phase was timed
            // at least once, which decides the duration messages sent after the loop.
            MethodInvoker hideTimerMethod = null;
            try
            {
                Log(LogType.FILE, "TimeThread Start");
                _timerThreadStarted = true;

                _needPauseTimer = false;
                bool isParseTime = false;
                bool isSaveTime = false;

                TimeSpan parseTime = new TimeSpan();
                TimeSpan saveTime = new TimeSpan();
                
                DateTime curParse = DateTime.Now;
                DateTime curPause = DateTime.Now;

                // One tick every 200 ms. In each tick the elapsed time for the current phase is
                // computed and posted to the timer label and the publisher.
                while (mPublisher.CurrentState != State.ST_IDLING)
                {
                    MethodInvoker method = null;
                    {
                        // Stops at once, skipping the cleanup below, when the main form reports
                        // that it has been disposed.
                        if ((bool)mPublisher.Request(UGCommand.GetMainFormDisposedFlag, null))
                        {
                            Log(LogType.FILE, "TimeThread End (formDisposed)");
                            return;
                        }

                        DateTime curTime = DateTime.Now;
                        TimeSpan elipsedTime = TimeSpan.MinValue;
                        // While the phase is parsing, or no database is open yet, elapsed time is
                        // measured from the parse start. While paused, the start is moved forward
                        // by the time since the last tick, so a pause does not count. For example,
                        // with the start at t=0, the last tick at t=10 and a paused tick at
                        // t=10.2, the start moves to 0.2 and the elapsed time stays at 10.0.
                        if (mPublisher.CurrentState == State.ST_PARSING || mPublisher.CurrentState == State.ST_PARSINGSAVING
                            || !mPublisher.DatabaseOpened)
                        {
                            if (_parseStartTime != DateTime.MinValue)
                            {
                                if (_needPauseTimer)
                                {
                                    _parseStartTime += curTime - curParse;
                                }
                                // Keeps the start from passing the current time after pause
                                // shifts, so the elapsed time is never negative.
                                if (_parseStartTime > curTime)
                                {
                                    _parseStartTime = curTime;
                                }
                                elipsedTime = parseTime = curTime - _parseStartTime;
                                curParse = curTime;
                                isParseTime = true;
                            }
                        }

                        if (mPublisher.CurrentState == State.ST_WORK
                            && _workStartTime != DateTime.MinValue)
                        {
                            elipsedTime = curTime - _workStartTime;
                        }

                        // Entering a phase clears the other phase's start time, so that phase is
                        // timed afresh if it is entered again.
                        if (mPublisher.CurrentState == State.ST_SAVING)
                            _parseStartTime = DateTime.MinValue;
                        if (mPublisher.CurrentState == State.ST_PARSING)
                            _saveStartTime = DateTime.MinValue;

                        // Saving uses the same pause-shift scheme as parsing, with its own
                        // last-tick time in curPause.
                        if (mPublisher.CurrentState == State.ST_SAVING || mPublisher.CurrentState == State.ST_PARSINGSAVING)
                        {
                            if (_saveStartTime != DateTime.MinValue)
                            {
                                if (_needPauseTimer)
                                {
                                    _saveStartTime += curTime - curPause;
                                }
                                if (_saveStartTime > curTime)
                                {
                                    _saveStartTime = curTime;
                                }
                                elipsedTime = saveTime = curTime - _saveStartTime;
                                curPause = curTime;
                                isSaveTime = true;
                            }
                        }

                        if (!_needPauseTimer)
                        {
                            if (method == null)
                            {
                                method = delegate
                                {
                                    // Hours come from TotalHours, so a run longer than a day
                                    // shows, for example, 26:03:05 instead of wrapping. One hour
                                    // two minutes five seconds shows as 01:02:05.
                                    stTimer.Text = string.Format(@"{0:d2}:{1:d2}:{2:d2}", (int)elipsedTime.TotalHours,
                                        elipsedTime.Minutes, elipsedTime.Seconds);
                                    mPublisher.Notify(UGCommand.SendTimerTime, elipsedTime);
                                };
                            }

                            if (InvokeRequired)
                            {
                                BeginInvoke(method);
                            }
                            else method();
                        }
                    }
                    Thread.Sleep(200);
                }
                // Resets all timer state so that the next ST_START launches a new thread and
                // records fresh start times.
                lock (_thisLock)
                {
                    _timerThreadStarted = false;
                    _saveStartTime = DateTime.MinValue;
                    _parseStartTime = DateTime.MinValue;
                    _workStartTime = DateTime.MinValue;
                    _needPauseTimer = false;
                    if (hideTimerMethod == null)
                    {
                        hideTimerMethod = delegate
                        {
                            stTimer.Visible = false;
                        };
                    }
                    // When a stop is requested, the timer stays visible and no duration messages
                    // are sent.
                    if (mPublisher.NeedStopActions)
                        return;
                    if (InvokeRequired)
                        Invoke(hideTimerMethod);
                    else hideTimerMethod();
                    if (isParseTime)
                    {
                        // The parse duration is handed to the publisher before the root node
                        // preview is refreshed, so the preview can show it.
                        mPublisher.ParseTime = parseTime;
                        mPublisher.Notify(UGCommand.RefreshRootNodePreview, null, ControlOwned.Main.ToString());
                        // The wording of the load-time message depends on which database library
                        // is initialised.
                        string databaseLoadTime = UGController.IsEdbDllInited
                            || UGController.IsSqlDllInited ?
                            ProductManager.ReadResource("App/Strings/ProgressDialogStatuses/DatabaseLoadTime")
                            : LordaRio.Resources.Messages.DatabaseLoadTimeMsgPst;
                        if (!mPublisher.NeedStopActions)
                            mPublisher.Notify(UGCommand.AddMessage,
                                new NotificationMessage(NotificationMessage.MessageTypes.INF,
                                    string.Format(databaseLoadTime,
                                        parseTime.Hours, parseTime.Minutes, parseTime.Seconds)));
                    }
                    if (isSaveTime)
                    {
                        string databaseSaveTime = ProductManager.ReadResource("App/Strings/ProgressDialogStatuses/SaveTime");
                        mPublisher.Notify(UGCommand.AddMessage,
                            new NotificationMessage(NotificationMessage.MessageTypes.INF,
                                string.Format(databaseSaveTime, saveTime.Hours, saveTime.Minutes, saveTime.Seconds)));
                    }
                }
                Log(LogType.FILE, "TimeThread End");
            }
            catch (Exception e)
            {
                Log(LogType.ERR, "TimeThread Error: " + e.Message + " " + e.StackTrace);
            }
        }


        public override void PerformContextScroll(Point p, int delta){}

        /// <summary>
        /// Called after the UI language changes. It reloads the Ready text only if the label still
        /// shows it, and rebuilds the selection text from the stored counts.
        /// </summary>
        public void InitializeStrings()
        {
            if (_stStatusReadyText)
            {
                stStatusText.Text = UGStatusBarResources.ReadyText;
            }
            ConstructSelectedText(_checkedElementsCnt);
        }

        /// <summary>
        /// Picks a localised mask from the checked mailbox, folder, item or object counts. The
        /// first initialised library among the EDB, OLR and SQL flags decides which set of masks is
        /// used. Count combinations that match no branch leave the previous text in place, except
        /// in the SQL branch, which blanks it.
        /// </summary>
        private void ConstructSelectedText(CheckedElementsCnt cnt)
        {
            if (cnt.IsEmpty)
            {
                stSelected.Text = string.Empty;
                return;
            }
            if (UGController.IsEdbDllInited)
            {
                // Only mailboxes are checked, so the short mailbox mask applies. Otherwise partly
                // checked mailboxes select the combined masks below.
                if (cnt.CheckedMailboxes > 0 && cnt.CheckedFolders == 0 && cnt.CheckedItemes == 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntMailboxesMask,
                        cnt.CheckedMailboxes);
                }
                else if (cnt.CheckedMailboxes > 0 && cnt.ThirdstateMailboxes > 0)
                {
                    if (cnt.CheckedFolders > 0 && cnt.CheckedItemes > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntMailboxesFoldersItemsMask,
                            cnt.CheckedMailboxes, cnt.CheckedFolders, cnt.CheckedItemes,
                            cnt.ThirdstateMailboxes);
                    }
                    else if (cnt.CheckedFolders > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntMailboxesFoldersMask,
                            cnt.CheckedMailboxes,
                            cnt.CheckedFolders, cnt.ThirdstateMailboxes);
                    }
                    else if (cnt.CheckedItemes > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntMailboxesItemsMask,
                            cnt.CheckedMailboxes,
                            cnt.CheckedItemes, cnt.ThirdstateMailboxes);
                    }
                }
                else if (cnt.CheckedMailboxes == 0)
                {
                    if (cnt.CheckedFolders > 0 && cnt.CheckedItemes > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntFoldersItemsMask,
                            cnt.CheckedFolders, cnt.CheckedItemes,
                            cnt.ThirdstateMailboxes);
                    }
                    else if (cnt.CheckedFolders > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntFoldersMask,
                            cnt.CheckedFolders,
                            cnt.ThirdstateMailboxes);
                    }
                    else if (cnt.CheckedItemes > 0)
                    {
                        stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntItemsMask,
                            cnt.CheckedItemes, cnt.ThirdstateMailboxes);
                    }
                }
            }
            else if (UGController.IsOlrDllInited)
            {
                if (cnt.CheckedFolders > 0 && cnt.CheckedItemes > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntFoldersItemsPstMask, cnt.CheckedFolders, cnt.CheckedItemes,
                        cnt.ThirdstateMailboxes);
                }
                else if (cnt.CheckedFolders > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntFoldersPstMask, cnt.CheckedFolders,
                        cnt.ThirdstateMailboxes);
                }
                else if (cnt.CheckedItemes > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntItemsPstMask, cnt.CheckedItemes,
                        cnt.ThirdstateMailboxes);
                }
            }
            else if (UGController.IsSqlDllInited)
            {
                if (cnt.CheckObjects > 0 && cnt.CheckedItemes > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntObjectsRowsDrsql, cnt.CheckObjects,
                        cnt.CheckedItemes);
                }
                else if (cnt.CheckObjects > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntObjectsDrsql, cnt.CheckObjects);
                }
                else if (cnt.CheckedItemes > 0)
                {
                    stSelected.Text = Utils.FormatCultureStr(UGStatusBarResources.CntRowsDrsql, cnt.CheckedItemes);
                }
                else
                    stSelected.Text = string.Empty;
            }
        }

        /// <summary>
        /// The single place that shows or hides the progress bar. Hiding it resets _maxTextLength
        /// so the status label may shrink, and while idle it also hides the timer. It does nothing
        /// on a disposed control.
        /// </summary>
        private void ChangeProgressBarVisibility(bool state)
        {
            if (IsDisposed)
                return;
            stProgressBar.Visible = state;
            if (!state)
                _maxTextLength = 0;
            // mPublisher is checked for null because this also runs from the constructor through
            // ClearStatusBar.
            if (mPublisher != null && !state && mPublisher.CurrentState == State.ST_IDLING)
                stTimer.Visible = false;
        }

        /// <summary>
        /// Layout is recomputed on resize, on status text changes and when the progress bar or
        /// timer is shown or hidden, since each of these changes the room left for the other items.
        /// </summary>
        private void UGStatusBar_Resize(object sender, EventArgs e)
        {
            SetStatusTextSize();
        }

        private void stStatusText_TextChanged(object sender, EventArgs e)
        {
            SetStatusTextSize();
        }

        private void stProgressBar_VisibleChanged(object sender, EventArgs e)
        {
            SetStatusTextSize();
        }

        private void stTimer_VisibleChanged(object sender, EventArgs e)
        {
            SetStatusTextSize();
        }

        /// <summary>
        /// Sizes the status label and positions the selection label, using percentages of the
        /// width. For a width of 889 with a 70-pixel timer, the status label gets at most
        /// 889*49/100-60-40-70 = 265. Text measuring 120 gives 125, the progress bar gets 177, and
        /// the selection label gets 275 wide at margin 889-125-60-177-70-275 = 182, or 389 if the
        /// bar is hidden.
        /// </summary>
        private void SetStatusTextSize()
        {
            SetMargins();

            // Integer arithmetic truncates: 889*49/100 is 435, not 435.61.
            int statusBarWidth = ClientSize.Width * 49 / GetItemsProgressRange - 60 - SelectedLeftOffset - stTimer.Width;

            // Вычисляем ширину статусбара по его текущему содержимому (для того, чтобы переход на другую вкладку
            // не оставлял за статусбаром ненужный простор, когда в статусбаре нет текста)
            int statusTextWith = TextRenderer.MeasureText(stStatusText.FullText, stStatusText.Font).Width + 5;

            // Выбираем минимальную ширину
            int minSize = statusBarWidth > statusTextWith ? statusTextWith : statusBarWidth;

            // Можно менять только на большее значение до тех пор, пока не сменим таб
            // иначе начинает бегать курсор и переносить текст при первоначальном уменьшении, когда прогрессбар еще не появился.
            if (minSize > _maxTextLength)
            {
                stStatusText.Size = new Size(minSize, stStatusText.Height);
                _maxTextLength = minSize;
            }
            else
                stStatusText.Size = new Size(_maxTextLength, stStatusText.Height);

            int progressBarWidth = ClientSize.Width * 20 / GetItemsProgressRange;

            stProgressBar.Width = progressBarWidth;

            int selectedWidth = Width * 31 / GetItemsProgressRange;
            int selectedLeftOffset = ClientSize.Width - stStatusText.Width - 60 - progressBarWidth -
                                     stTimer.Width - selectedWidth;
            if (selectedLeftOffset < SelectedLeftOffset)
            {
                selectedLeftOffset = SelectedLeftOffset;
            }
            // Each hidden item adds its width plus the standard gap to the selection label's
            // margin, so that label stays at the same position whether or not the bar and timer
            // are shown.
            if (!stProgressBar.Visible)
                selectedLeftOffset += stProgressBar.Width + StatusBarLeftOffset;
            if (!stTimer.Visible)
                selectedLeftOffset += stTimer.Width + StatusBarLeftOffset;
            stSelected.Margin = new Padding(selectedLeftOffset, stSelected.Margin.Top, stSelected.Margin.Right, stSelected.Margin.Bottom);
            // Made 15 pixels narrower than its share.
            stSelected.Size = new Size(selectedWidth-15, stSelected.Height);
        }

        /// <summary>
        /// Gives the progress bar the standard left gap and the timer none, and copies the top,
        /// right and bottom margins from the status label so all items stay aligned vertically.
        /// </summary>
        private void SetMargins()
        {
            stProgressBar.Margin = new Padding(StatusBarLeftOffset, stStatusText.Margin.Top, stStatusText.Margin.Right, stStatusText.Margin.Bottom);
            stTimer.Margin = new Padding(0, stStatusText.Margin.Top, stStatusText.Margin.Right, stStatusText.Margin.Bottom);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The items are added in the order text, progress bar, timer, selection, and the strip
        /// lays them out left to right. SetStatusTextSize relies on this order when it places the
        /// selection label after the others.
        /// </summary>
        private void InitializeComponent()
        {
            this.stStatusBar = new System.Windows.Forms.StatusStrip();
            this.stStatusText = new AutoEllipsis.ToolStripStatusLabelEllipsis();
            this.stProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.stTimer = new System.Windows.Forms.ToolStripStatusLabel();
            this.stSelected = new AutoEllipsis.ToolStripStatusLabelEllipsis();
            this.stStatusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // stStatusBar
            // 
            this.stStatusBar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stStatusBar.AutoSize = false;
            this.stStatusBar.Dock = System.Windows.Forms.DockStyle.None;
            this.stStatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stStatusText,
            this.stProgressBar,
            this.stTimer,
            this.stSelected});
            this.stStatusBar.Location = new System.Drawing.Point(0, -1);
            this.stStatusBar.Name = "stStatusBar";
            this.stStatusBar.ShowItemToolTips = true;
            this.stStatusBar.Size = new System.Drawing.Size(889, 20);
            this.stStatusBar.TabIndex = 0;
            // 
            // stStatusText
            // 
            this.stStatusText.AutoSize = false;
            this.stStatusText.Name = "stStatusText";
            this.stStatusText.Size = new System.Drawing.Size(600, 15);
            this.stStatusText.Text = "Status text";
            this.stStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.stStatusText.TextChanged += new System.EventHandler(this.stStatusText_TextChanged);
            // 
            // stProgressBar
            // 
            this.stProgressBar.AutoSize = false;
            this.stProgressBar.Margin = new System.Windows.Forms.Padding(30, 3, 1, 3);
            this.stProgressBar.Name = "stProgressBar";
            this.stProgressBar.Size = new System.Drawing.Size(140, 14);
            this.stProgressBar.VisibleChanged += new System.EventHandler(this.stProgressBar_VisibleChanged);
            // 
            // stTimer
            // 
            this.stTimer.AutoSize = false;
            this.stTimer.Margin = new System.Windows.Forms.Padding(30, 3, 0, 2);
            this.stTimer.Name = "stTimer";
            this.stTimer.Size = new System.Drawing.Size(70, 15);
            this.stTimer.Text = "00:00:00";
            this.stTimer.VisibleChanged += new System.EventHandler(this.stTimer_VisibleChanged);
            // 
            // stSelected
            // 
            this.stSelected.AutoSize = false;
            this.stSelected.Margin = new System.Windows.Forms.Padding(40, 3, 0, 2);
            this.stSelected.Name = "stSelected";
            this.stSelected.Size = new System.Drawing.Size(190, 15);
            this.stSelected.Text = "Selected:";
            this.stSelected.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UGStatusBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.stStatusBar);
            this.DoubleBuffered = true;
            this.Name = "UGStatusBar";
            this.Size = new System.Drawing.Size(889, 21);
            this.Resize += new System.EventHandler(this.UGStatusBar_Resize);
            this.stStatusBar.ResumeLayout(false);
            this.stStatusBar.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
