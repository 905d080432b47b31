/*
 * Displays log entries in a details list view, loaded from an XML file through LogFile or pushed
 * one at a time through AddEntry, and lets the user narrow them by message text and entry type.
 * Loading, adding, clearing, toggling a type, the filter button and Enter in the filter box all
 * end in UpdateFilter. UpdateFilter starts a background thread that, under _filterSyncObj,
 * rebuilds _filteredItemList from _fullItemList and uses Invoke to read and update controls on the
 * UI thread. Each entry type has a toolbar check box and an Options menu item that mirror each
 * other. When IsStandAlone is false, closing only hides the form, opening files is refused and the
 * list is updated item by item instead of being rebuilt.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.Security;
using System.Security.Cryptography;

namespace LordaRio.LogViewer
{
    public partial class MainForm : Form, IMessageFilter
    {
        #region MouseWheel handling
        /// <summary>
        /// Monitoring mouse wheel events for all controls
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // check message id - mouse wheel message
            if (m.Msg == 0x020A)
            {
                // Send message to the control under cursor
                Point pt;
                IntPtr hWnd;

                // WM_MOUSEWHEEL packs the cursor's screen position into LParam, with X in the low
                // 16 bits and Y in the high 16 bits; LParam 0x00C80064 gives x=100, y=200.
                int x = m.LParam.ToInt32() & 0xffff;
                int y = m.LParam.ToInt32() >> 16;
                pt = new Point(x, y);           // get X,Y

                // get a handle to the window beneath the cursor
                hWnd = WindowFromPoint(pt);
                // The message is forwarded only to a different window that maps to a WinForms
                // control; returning true stops normal dispatch, so the wheel scrolls the control
                // under the cursor instead of the focused one.
                if (hWnd != IntPtr.Zero && hWnd != m.HWnd && Control.FromHandle(hWnd) != null)
                {
                    // send mouse wheel message to that window
                    SendMessage(hWnd, m.Msg, m.WParam, m.LParam);
                    return true;
                }
            }

            // Returning false lets every other message, and wheel messages that were not
            // redirected, go through normal dispatch.
            return false;
        }

        [DllImport("user32.dll")]
        static extern IntPtr WindowFromPoint(Point pt);

        /// <summary>
        /// SendMessage delivers the message synchronously to the target window's procedure.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

        #endregion

        #region Constructor

        /// <summary>
        /// Set to true by the constructor; the close handler, OpenFile and the filter thread all
        /// branch on it.
        /// </summary>
        public bool IsStandAlone { get; set; }

        public MainForm()
        {
            InitializeComponent();

            SizeChanged += fmMain_SizeChanged;
            FormClosing += MainForm_FormClosing;
            exitToolStripMenuItem.Click += (sender, e) => Close();

            // Must run before EnableToolbarItems, which sets Enabled on these check boxes.
            InitializeCheckBoxes();
            EnableToolbarItems( false );
            statusLabelStatus.Text = "";

            // Once registered, PreFilterMessage sees messages taken from this thread's message
            // loop before they are dispatched.
            Application.AddMessageFilter( this );

            IsStandAlone = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Dont close app if running in DR context
            if ( !IsStandAlone )
            {
                // Cancelling and hiding keeps this instance and its collected items alive so the
                // form can be shown again.
                e.Cancel = true;
                Hide();
            }
        }

        private void fmMain_SizeChanged(object sender, EventArgs e)
        {
            CenterLoadingLabel();
        }

        private void CenterLoadingLabel()
        {
            // Centers horizontally and puts the top edge at mid-height; with a client width of 934
            // and a label width of 54, Left = 467 - 27 = 440.
            lLoading.Left = ( ClientSize.Width / 2 ) - ( lLoading.Width / 2 );
            lLoading.Top = ( ClientSize.Height / 2 );
        }

        #endregion

        #region Preparing UI

        /// <summary>
        /// Created in code and hosted in the toolbar; each mirrors a menu item under Options &gt;
        /// Display messages.
        /// </summary>
        private CheckBox cbShowDebug;
        private CheckBox cbShowInfo;
        private CheckBox cbShowWarnings;
        private CheckBox cbShowErrors;

        /// <summary>
        /// _fullItemList holds one item per received entry in arrival order; _filteredItemList is
        /// the subset passing the current filter, in the same order; both are changed under
        /// _filterSyncObj.
        /// </summary>
        private readonly List<ListViewItem> _fullItemList     = new List<ListViewItem>();
        private readonly List<ListViewItem> _filteredItemList = new List<ListViewItem>();
        private readonly Object _filterSyncObj = new object();
        /// <summary>
        /// Read by AddEntry; toggled through the "Update automatically" menu item.
        /// </summary>
        private bool _updateEnabled = true;

        private void InitializeCheckBoxes()
        {
            //// Debug
            cbShowDebug = new CheckBox();
            cbShowDebug.Name = "cbShowDebug";
            cbShowDebug.Text = "Debug";
            cbShowDebug.Checked = true;
            cbShowDebug.CheckedChanged += cbShowDebug_CheckedChanged;
            // ToolStripControlHost lets an ordinary CheckBox sit in the ToolStrip; inserting at
            // Items.Count appends after the "Show entries:" label.
            var cbDebugHost = new ToolStripControlHost( cbShowDebug );
            cbShowDebug.MinimumSize = new Size( 50, 0 );
            toolbar.Items.Insert( toolbar.Items.Count, cbDebugHost );

            //// Info
            cbShowInfo = new CheckBox();
            cbShowInfo.Name = "cbShowInfo";
            cbShowInfo.Text = "Info";
            cbShowInfo.Checked = true;
            cbShowInfo.CheckedChanged += cbShowInfo_CheckedChanged;
            var cbInfoHost = new ToolStripControlHost( cbShowInfo );
            cbShowInfo.MinimumSize = new Size( 50, 0 );
            toolbar.Items.Insert( toolbar.Items.Count, cbInfoHost );

            //// Warnings
            cbShowWarnings = new CheckBox();
            cbShowWarnings.Name = "cbShowWarnings";
            cbShowWarnings.Text = "Warnings";
            cbShowWarnings.Checked = true;
            cbShowWarnings.CheckedChanged += cbShowWarnings_CheckedChanged;
            var cbWarningsHost = new ToolStripControlHost( cbShowWarnings );
            cbShowWarnings.MinimumSize = new Size( 70, 0 );
            toolbar.Items.Insert( toolbar.Items.Count, cbWarningsHost );

            //// Errors
            cbShowErrors = new CheckBox();
            cbShowErrors.Name = "cbShowErrors";
            cbShowErrors.Text = "Errors";
            cbShowErrors.Checked = true;
            cbShowErrors.CheckedChanged += cbShowErrors_CheckedChanged;
            var cbErrorsHost = new ToolStripControlHost( cbShowErrors );
            cbShowErrors.MinimumSize = new Size( 70, 0 );
            toolbar.Items.Insert( toolbar.Items.Count, cbErrorsHost );



            //// To prevent ugly initial load, we'll disable "info", "warning" and "error" filters
            cbShowInfo.Enabled = false;
            cbShowWarnings.Enabled = false;
            cbShowErrors.Enabled = false;
        }

        #endregion

        #region Filter handling

        /// <summary>
        /// Invoked when "show debug" checkbox is checked
        /// </summary>
        private void cbShowDebug_CheckedChanged( object sender, EventArgs e )
        {
            // The menu handler is detached while its check state is synced, so the change does not
            // travel back through it and UpdateFilter runs once per toggle.
            mShowDebug.CheckedChanged -= mShowDebug_CheckedChanged;
            mShowDebug.Checked = cbShowDebug.Checked;
            mShowDebug.CheckedChanged += mShowDebug_CheckedChanged;
            UpdateFilter();
        }

        private void cbShowErrors_CheckedChanged( object sender, EventArgs e )
        {
            mShowError.CheckedChanged -= mShowError_CheckedChanged;
            mShowError.Checked = cbShowErrors.Checked;
            mShowError.CheckedChanged += mShowError_CheckedChanged;
            UpdateFilter();
        }

        private void cbShowWarnings_CheckedChanged( object sender, EventArgs e )
        {
            mShowWarning.CheckedChanged -= mShowWarning_CheckedChanged;
            mShowWarning.Checked = cbShowWarnings.Checked;
            mShowWarning.CheckedChanged += mShowWarning_CheckedChanged;
            UpdateFilter();
        }

        private void cbShowInfo_CheckedChanged( object sender, EventArgs e )
        {
            mShowInfo.CheckedChanged -= mShowInfo_CheckedChanged;
            mShowInfo.Checked = cbShowInfo.Checked;
            mShowInfo.CheckedChanged += mShowInfo_CheckedChanged;
            UpdateFilter();
        }

        /// <summary>
        /// Each call starts its own background thread; concurrent passes wait on _filterSyncObj and
        /// run one at a time, and IsBackground keeps them from holding the process open.
        /// </summary>
        private void UpdateFilter()
        {
            var thread = new Thread( ThreadProcUpdateFilter );
            thread.IsBackground = true;
            thread.Name = "ThreadProcUpdateFilter";
            thread.Start();
        }

        /// <summary>
        /// Used to obtain filtered <see cref="LogEntry"/>s
        /// </summary>
        private void ThreadProcUpdateFilter()
        {
            lock (_filterSyncObj)
            {
                // Filter inputs are copied from the controls on the UI thread inside preFilter, so
                // the worker loop reads only these locals.
                string filterText = null; bool showDebug = false, showInfo = false, showWarnings = false, showErrors = false;
                // Update UI state
                MethodInvoker preFilter = () =>
                {
                    filterText = tbFilter.Text; showDebug = cbShowDebug.Checked; showInfo = cbShowInfo.Checked; showWarnings = cbShowWarnings.Checked; showErrors = cbShowErrors.Checked;
                    if (IsStandAlone)
                    {
                        EnableToolbarItems(false);
                        lvLog.Visible = false;
                        statusLabelStatus.Text = "Filtering...";
                    }
                };

                // Invoke on a disposed form throws, so the pass stops first; Invoke also blocks
                // this thread until preFilter has run.
                if ( IsDisposed )
                    return;

                Invoke( preFilter );

                // Update filtered list
                _filteredItemList.Clear();

                foreach (var item in _fullItemList)
                {
                    if (this.IsDisposed || this.Disposing)
                        return;

                    // Items without a LogEntry tag, such as those CreateListViewItem builds for a
                    // null entry, never appear in the filtered list.
                    var entry = item.Tag as LogEntry;
                    if (entry == null)
                        continue;

                    // If filter text specified
                    if (!String.IsNullOrEmpty(filterText) &&
                        entry.Message.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        continue;
                    }

                    // An entry whose type is none of these four is never hidden by the type
                    // switches.
                    if (entry.Type == EntryType.Debug && !showDebug)
                        continue;
                    if (entry.Type == EntryType.Info && !showInfo)
                        continue;
                    if (entry.Type == EntryType.Warning && !showWarnings)
                        continue;
                    if (entry.Type == EntryType.Error && !showErrors)
                        continue;

                    _filteredItemList.Add( item );
                }

                // Update UI
                MethodInvoker postFilter = () =>
                {
                    lvLog.BeginUpdate();

                    // Incremental path: the full list is walked in order, items no longer matching
                    // are removed and newly matching ones inserted at their position in the
                    // filtered list; with full [A,B,C], view [A,C] and filtered [A,B,C], B is
                    // inserted at index 1.
                    if ( !IsStandAlone )
                    {
                        foreach (var item in _fullItemList)
                        {
                            if ( lvLog.Items.Contains( item ) )
                            {
                                if ( !_filteredItemList.Contains( item ) )
                                    lvLog.Items.Remove( item );
                            }
                            else
                            {
                                if ( _filteredItemList.Contains( item ) )
                                    lvLog.Items.Insert( _filteredItemList.IndexOf( item ), item );
                            }
                        }
                    }
                    else
                    {
                        // Stand-alone path replaces the whole view with the filtered list in one
                        // AddRange.
                        lvLog.Items.Clear();
                        lvLog.Items.AddRange(_filteredItemList.ToArray());
                    }

                    // Scrolls to the last row so the newest entries stay in view.
                    if (lvLog.Items.Count > 0)
                        lvLog.EnsureVisible(lvLog.Items.Count - 1);
                    
                    lvLog.EndUpdate();
                    // Shows the list again after OpenFile or preFilter hid it.
                    lvLog.Visible = true;

                    if (IsStandAlone)
                    {
                        EnableToolbarItems(true);
                        statusLabelStatus.Text = "";
                    }
                };

                // The form can be disposed while the loop runs, so this is checked again before
                // posting back.
                if ( IsDisposed )
                    return;

                Invoke( postFilter );
            }
        }

        #endregion

        #region Open/Reload

        /// <summary>
        /// Replaced on each file open; OnLogFileLoaded reads entries, counts and path from it.
        /// </summary>
        private LogFile _logFile;

        private void mOpenFile_Click( object sender, EventArgs e )
        {
            OpenFile();
        }

        /// <summary>
        /// Lets user choose which LOG-file program will load
        /// </summary>
        private void OpenFile()
        {
            if ( !IsStandAlone )
            {
                MessageBox.Show( "File open is unavailable in debug mode.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }

            // Show file dialog
            openFileDialog1.FileName = "";
            if ( openFileDialog1.ShowDialog( this ) == DialogResult.OK )
            {
                string fileName = openFileDialog1.FileName;

                // Load file asynchronously
                _logFile = new LogFile( fileName );
                // The handler is attached before Reload so the Loaded notification reaches this
                // form.
                _logFile.Loaded += OnLogFileLoaded;

                // Update the state of UI
                statusLabelStatus.Text = "Loading...";
                statusLabelPath.Text =
                statusLabelTotal.Text =
                statusLabelWarning.Text =
                statusLabelErrors.Text = "";

                // Stays hidden until a filter pass finishes and postFilter shows it again.
                lvLog.Visible = false;

                _logFile.Reload();
            }
        }

        /// <summary>
        /// Adding one more entry to a list
        /// </summary>
        public void AddEntry( LogEntry entry )
        {
            // Entries arriving while updates are switched off are dropped, not kept for later.
            if ( entry == null || !_updateEnabled )
                return;

            // The item is built on a pool thread and appended under the lock; every added entry
            // then starts its own filter pass over the whole list.
            ThreadPool.QueueUserWorkItem(
            state =>
            {
                LogEntry local = (LogEntry)state;

                ListViewItem item = CreateListViewItem(local);
                lock (_filterSyncObj)
                {
                    _fullItemList.Add(item);
                }

                UpdateFilter();
                
                // Called from the pool thread, so EnableToolbarItems marshals to the UI thread.
                EnableToolbarItems( true );
            }, entry);
        }

        private void OnLogFileLoaded( object sender, EventArgs e )
        {
            // Holding the lock keeps a running filter pass from iterating _fullItemList while it
            // is replaced.
            lock (_filterSyncObj)
            {
                // Clearing some containers
                _fullItemList.Clear();

                // Filling containers
                foreach ( var entry in _logFile.Entries )
                {
                    ListViewItem newItem = CreateListViewItem( entry );
                    _fullItemList.Add( newItem );
                }
            }

            UpdateFilter();

            MethodInvoker invoker = () =>
            {
                statusLabelPath.Text = string.Format( "File: {0}", _logFile.Path );
                statusLabelTotal.Text = string.Format( "Total entries: {0}", _logFile.Entries.Count );
                statusLabelWarning.Text = string.Format( "Warnings: {0}", _logFile.WarningCount );
                statusLabelErrors.Text = string.Format( "Errors: {0}", _logFile.ErrorCount );

                // The filter controls are enabled only when the loaded file reports itself valid.
                EnableToolbarItems( _logFile.IsValid );
            };

            Invoke( invoker );
        }

        private void EnableToolbarItems( bool enable )
        {
            MethodInvoker invoker = () =>
            {
                lFilter.Enabled =
                tbFilter.Enabled =
                lShowTypes.Enabled =
                bFilter.Enabled =
                cbShowDebug.Enabled =
                cbShowInfo.Enabled =
                cbShowWarnings.Enabled =
                cbShowErrors.Enabled =
                mDisplayMessages.Enabled = enable;
            };

            // Marshals to the UI thread when called from a worker; on the UI thread the delegate
            // runs directly.
            if ( InvokeRequired && !IsDisposed )
                Invoke( invoker );
            else
                invoker();
        }

        #region Util

        private ListViewItem CreateListViewItem( LogEntry logEntry )
        {
            var result = new ListViewItem();

            if ( logEntry == null )
                return result;

            // Time column shows milliseconds, e.g. 14:03:07.250; sub-items follow the designer's
            // column order Product, Type, Message.
            result.Text = logEntry.Time.ToString("HH:mm:ss.fff");
            result.SubItems.Add( logEntry.Product );
            result.SubItems.Add(logEntry.Type.ToString());
            result.SubItems.Add( logEntry.Message );

            result.BackColor = GetEntryColor( logEntry.Type );
            // The filter thread, the details view and the export read the entry back from Tag.
            result.Tag = logEntry;

            return result;
        }

        /// <summary>
        /// Warning rows are coral, Error rows red; every other type keeps the default background.
        /// </summary>
        private Color GetEntryColor( EntryType entryType )
        {
            switch ( entryType )
            {
                case EntryType.Info:
                    return Color.Transparent;
                case EntryType.Warning:
                    return Color.Coral;
                case EntryType.Error:
                    return Color.Red;
                case EntryType.Debug:
                    return Color.Transparent;
                default:
                    return Color.Transparent;
            }
        }

        #endregion

        #endregion

        #region Toolbar click handlers

        private void tsbOpen_Click( object sender, EventArgs e )
        {
            OpenFile();
        }

        private void bFilter_Click( object sender, EventArgs e )
        {
            UpdateFilter();
        }

        private void lvLog_MouseDoubleClick( object sender, MouseEventArgs e )
        {
            // GetItemAt takes the event's client coordinates; a double-click on empty space finds
            // no item.
            ListViewItem item = lvLog.GetItemAt( e.X, e.Y );
            if ( item != null )
                ShowDetailsForm( item );
        }

        private void ShowDetailsForm( ListViewItem item )
        {
            if ( item == null )
                return;

            var entry = item.Tag as LogEntry;
            if ( entry == null )
                return;

            DetailsForm.Execute( entry );
        }

        private void tbFilter_KeyUp( object sender, KeyEventArgs e )
        {
            // Only Enter applies the filter; typing alone does not.
            if ( e.KeyCode == Keys.Return )
            {
                UpdateFilter();
            }
        }

        #endregion

        private void bClear_Click(object sender, EventArgs e)
        {
            ClearList();
        }

        private void ClearList()
        {
            // Runs on a pool thread: the view is cleared through Invoke while the lock is held,
            // then both lists are emptied, and the following pass over the empty list restores
            // visibility and toolbar state.
            ThreadPool.QueueUserWorkItem( c =>
            {
                lock (_filterSyncObj)
                {
                    MethodInvoker del = () => lvLog.Items.Clear();
                    Invoke(del);

                    _fullItemList.Clear();
                    _filteredItemList.Clear();
                }

                UpdateFilter();
            } );
        }

        /// <summary>
        /// Menu click sets the check box, whose handler syncs the menu back and runs the filter.
        /// </summary>
        private void mShowInfo_CheckedChanged( object sender, EventArgs e )
        {
            cbShowInfo.Checked = mShowInfo.Checked;
        }

        private void mShowWarning_CheckedChanged( object sender, EventArgs e )
        {
            cbShowWarnings.Checked = mShowWarning.Checked;
        }

        private void mShowError_CheckedChanged( object sender, EventArgs e )
        {
            cbShowErrors.Checked = mShowError.Checked;
        }

        private void mUpdateAutomatically_CheckedChanged( object sender, EventArgs e )
        {
            EnableUpdate( mUpdateAutomatically.Checked );
        }

        /// <summary>
        /// Controls developer mode <see cref="LogEntry"/> updates
        /// </summary>
        private void EnableUpdate( bool enable )
        {
            // Affects only entries passed to AddEntry after this point.
            _updateEnabled = enable;
        }

        private void ctxMenuExport_Click( object sender, EventArgs e )
        {
            ExportSelectedEntries();
        }

        private void ExportSelectedEntries()
        {
            // Nothing selected means no dialog and no file.
            if ( lvLog.SelectedItems.Count == 0 )
                return;

            var sb = new StringBuilder();

            // The selection is copied into an array, which the loop then walks.
            ListViewItem[] items = new ListViewItem[ lvLog.SelectedItems.Count ];
            lvLog.SelectedItems.CopyTo( items, 0 );

            foreach ( ListViewItem item in items )
            {
                var entry = item.Tag as LogEntry;
                // One line per entry, using LogEntry.ToString.
                if ( entry != null )
                    sb.Append( entry.ToString() + System.Environment.NewLine );
            }


            // The save dialog opens only when at least one selected item carried an entry.
            if ( sb.Length > 0 &&
                 listExportSaveDlg.ShowDialog() == DialogResult.OK )
            {
                // StreamWriter with a path replaces any existing file of that name.
                using ( var writer = new StreamWriter( listExportSaveDlg.FileName ) )
                {
                    writer.Write( sb.ToString() );
                }
            }
        }

        private void mShowDebug_CheckedChanged( object sender, System.EventArgs e )
        {
            cbShowDebug.Checked = mShowDebug.Checked;
        }
    }
}
