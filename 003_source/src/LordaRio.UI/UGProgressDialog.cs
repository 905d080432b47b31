/*
 * Runs a progress window for a long operation, showing a status line, a progress bar, read speed,
 * elapsed time and a variable table of labelled counts. Callers push data in through the two
 * UpdateStatus overloads, UpdateTime and the Set…Status methods. SetController supplies the
 * UGController that the dialog uses to load localized strings, find the main form and report
 * cancel or preference changes. Report rows are rebuilt only when their descriptions change, and
 * the fixed speed and time rows are kept below them in tlpReports. Closing hides the form, sets
 * IsHidden so that WM_SHOWWINDOW is filtered, and raises DialogHidden. A three-second countdown
 * can close it automatically, and any new status stops that countdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using LordaRio.ServiceClasses;

using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.UI.Common;
using System.Globalization;
using LordaRio.UI.Controls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI
{
    public class UGProgressDialog : Form
    {
        /// <summary>
        /// One dynamic report line: Description is compared to detect layout changes, the two
        /// labels sit in tlpReports, and XmlPath lets InitializeStrings re-localize the text label.
        /// </summary>
        private struct ReportRowStruct
        {
            public string Description;
            public Label TextLable;
            public string XmlPath;
            public Label ValueLabel;
        }
        /// <summary>
        /// Kept in the same order as the incoming report list, because FillReport pairs entries by
        /// index.
        /// </summary>
        private readonly List<ReportRowStruct> _reportRows = new List<ReportRowStruct>();

        /// <summary>
        /// Written into every report value label while file information is being gathered.
        /// </summary>
        private const string ZeroCountText = "0";
        /// <summary>
        /// Pixel ceiling up to which CheckStatusTextWidth may widen the status label.
        /// </summary>
        private const int MaxStatusLableWidth = 1000;
        /// <summary>
        /// WM_SHOWWINDOW message id, which WndProc drops while IsHidden is set.
        /// </summary>
        private const int WmShowWindow = 0x0018;

        private System.ComponentModel.IContainer components=null;
        private Label lStatusText;
        private Label lReadSpeed;
        private Label lTimeElapsed;
        private ProgressBar pbProgress;
        private Button bClose;
        public CheckBox cbShowDialog;
        private Label lReadSpeedValue;
        private Label lTimeElapsedValue;

        private LinkLabelEx lCancelCurrentOperation;

        private TableLayoutPanel tlpMain;

        private TableLayoutPanel tlpReports;

        private TableLayoutPanel tlpClose;
        
        private UGController _controller;
        /// <summary>
        /// True while the status label shows the ready text, so InitializeStrings can re-apply that
        /// text after localization.
        /// </summary>
        private bool _statusReadyText = false;
        /// <summary>
        /// The unit, N/A and close strings below are defaults until InitializeStrings runs with a
        /// controller set.
        /// </summary>
        private string _speedKbUnits = "KB/s";
        private string _speedBUnits = "B/s";
        private string _speedNaText = "N/A";
        private string _closeText = "&Close";
        private string _readSpeedText = "";
        private string _elapsedTimeText = "";

        /// <summary>
        /// Records that the dialog is in injection mode, with the progress bar and speed hidden, so
        /// visibility is toggled only when the mode changes.
        /// </summary>
        private bool _saveToEs = false;
        public bool NeedActivate=true;

        /// <summary>
        /// Seconds left in the auto-close countdown, shown in the close button's text.
        /// </summary>
        private int _timerTick = 0;
        private Timer _closeTimer = null;

        /// <summary>
        /// Raised while CheckStatusTextWidth assigns MaximumSize, so tlpMain_Resize does not
        /// overwrite the width it just chose.
        /// </summary>
        private bool _skipSetMaxSizeStatus = false;

        /// <summary>
        /// Mirrors the checkbox; the extended UpdateStatus pushes this value back into cbShowDialog
        /// on every call.
        /// </summary>
        public bool ShowDialogChecked { get; set; }
        /// <summary>
        /// Set once the dialog is hidden; while it is set, WM_SHOWWINDOW is swallowed and the plain
        /// UpdateStatus ignores updates unless the form is visible.
        /// </summary>
        public bool IsHidden { get; set; }
        /// <summary>
        /// Turned on by the first status update and never cleared in this class.
        /// </summary>
        public bool NeedShow { get; private set; }
        /// <summary>
        /// Captured in CloseDialog only when focus was outside this dialog.
        /// </summary>
        public Control ControlFocusedBeforeDialog { get; set; }

        /// <summary>
        /// Occurs when hide dialog
        /// </summary>
        public event EventHandler DialogHidden = (a, b) => { };
        /// <summary>
        /// Controls, that will be saved
        /// </summary>
        private readonly List<Control> _constControls = new List<Control>();

        /// <summary>
        /// InitConstControls must follow InitializeComponent so it records the four designer labels
        /// in tlpReports as the fixed controls.
        /// </summary>
        public UGProgressDialog()
        {
            InitializeComponent();
            IsHidden = false;
            ShowDialogChecked = true;
            SetColors();
            InitConstControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tlpMain stacks, from row 0 down, the status label, the reports table, the progress bar,
        /// the cancel link and the checkbox beside the close button; bClose is the CancelButton, so
        /// Esc also runs bClose_Click.
        /// </summary>
        private void InitializeComponent()
        {
            lStatusText = new Label();
            lReadSpeed = new Label();
            lTimeElapsed = new Label();
            pbProgress = new ProgressBar();
            bClose = new Button();
            cbShowDialog = new CheckBox();
            lReadSpeedValue = new Label();
            lTimeElapsedValue = new Label();
            tlpMain = new TableLayoutPanel();
            lCancelCurrentOperation = new LinkLabelEx();
            tlpReports = new TableLayoutPanel();
            tlpClose = new TableLayoutPanel();
            tlpMain.SuspendLayout();
            tlpReports.SuspendLayout();
            tlpClose.SuspendLayout();
            SuspendLayout();
            // 
            // lStatusText
            // 
            lStatusText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lStatusText.AutoSize = true;
            lStatusText.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lStatusText.Location = new Point(0, 0);
            lStatusText.Margin = new Padding(0);
            lStatusText.MaximumSize = new Size(370, 30);
            lStatusText.MinimumSize = new Size(0, 31);
            lStatusText.Name = "lStatusText";
            lStatusText.Size = new Size(370, 31);
            lStatusText.TabIndex = 0;
            lStatusText.Text = "Status Text";
            // 
            // lReadSpeed
            // 
            lReadSpeed.AutoSize = true;
            lReadSpeed.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lReadSpeed.Location = new Point(0, 0);
            lReadSpeed.Margin = new Padding(0);
            lReadSpeed.Name = "lReadSpeed";
            lReadSpeed.Padding = new Padding(0, 3, 0, 0);
            lReadSpeed.Size = new Size(79, 18);
            lReadSpeed.TabIndex = 0;
            lReadSpeed.Text = "Read Speed:";
            // 
            // lTimeElapsed
            // 
            lTimeElapsed.AutoSize = true;
            lTimeElapsed.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lTimeElapsed.Location = new Point(0, 18);
            lTimeElapsed.Margin = new Padding(0);
            lTimeElapsed.Name = "lTimeElapsed";
            lTimeElapsed.Padding = new Padding(0, 3, 0, 0);
            lTimeElapsed.Size = new Size(89, 18);
            lTimeElapsed.TabIndex = 0;
            lTimeElapsed.Text = "Elapsed Time: ";
            // 
            // pbProgress
            // 
            pbProgress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbProgress.Location = new Point(3, 95);
            pbProgress.Margin = new Padding(3, 22, 3, 3);
            pbProgress.Name = "pbProgress";
            pbProgress.Size = new Size(370, 23);
            pbProgress.TabIndex = 1;
            // 
            // bClose
            // 
            bClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bClose.AutoSize = true;
            bClose.DialogResult = DialogResult.Cancel;
            bClose.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            bClose.Location = new Point(295, 0);
            bClose.Margin = new Padding(0);
            bClose.Name = "bClose";
            bClose.Size = new Size(75, 25);
            bClose.TabIndex = 2;
            bClose.Text = "&Close";
            bClose.UseVisualStyleBackColor = true;
            bClose.Click += new EventHandler(bClose_Click);
            // 
            // cbShowDialog
            // 
            cbShowDialog.AutoSize = true;
            cbShowDialog.Checked = true;
            cbShowDialog.CheckState = CheckState.Checked;
            cbShowDialog.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            cbShowDialog.Location = new Point(0, 0);
            cbShowDialog.Margin = new Padding(0);
            cbShowDialog.Name = "cbShowDialog";
            cbShowDialog.Padding = new Padding(1, 4, 0, 0);
            cbShowDialog.Size = new Size(168, 23);
            cbShowDialog.TabIndex = 3;
            cbShowDialog.Text = "S&how the dialog next time";
            cbShowDialog.UseVisualStyleBackColor = true;
            cbShowDialog.CheckedChanged += new EventHandler(cbShowDialog_CheckedChanged);
            // 
            // lReadSpeedValue
            // 
            lReadSpeedValue.AutoSize = true;
            lReadSpeedValue.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lReadSpeedValue.Location = new Point(89, 0);
            lReadSpeedValue.Margin = new Padding(0);
            lReadSpeedValue.Name = "lReadSpeedValue";
            lReadSpeedValue.Padding = new Padding(25, 3, 0, 0);
            lReadSpeedValue.Size = new Size(124, 18);
            lReadSpeedValue.TabIndex = 0;
            lReadSpeedValue.Text = "readSpeedValue";
            // 
            // lTimeElapsedValue
            // 
            lTimeElapsedValue.AutoSize = true;
            lTimeElapsedValue.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lTimeElapsedValue.Location = new Point(89, 18);
            lTimeElapsedValue.Margin = new Padding(0);
            lTimeElapsedValue.Name = "lTimeElapsedValue";
            lTimeElapsedValue.Padding = new Padding(25, 3, 0, 0);
            lTimeElapsedValue.Size = new Size(135, 18);
            lTimeElapsedValue.TabIndex = 0;
            lTimeElapsedValue.Text = "elapsedTimeValue";
            // 
            // tlpMain
            // 
            tlpMain.AutoSize = true;
            tlpMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpMain.ColumnCount = 1;
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpMain.Controls.Add(lStatusText, 0, 0);
            tlpMain.Controls.Add(lCancelCurrentOperation, 0, 3);
            tlpMain.Controls.Add(tlpReports, 0, 1);
            tlpMain.Controls.Add(tlpClose, 0, 4);
            tlpMain.Controls.Add(pbProgress, 0, 2);
            tlpMain.Location = new Point(18, 21);
            tlpMain.MinimumSize = new Size(376, 0);
            tlpMain.Name = "tlpMain";
            tlpMain.RowCount = 5;
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.Size = new Size(376, 180);
            tlpMain.TabIndex = 5;
            tlpMain.Resize += new EventHandler(tlpMain_Resize);
            // 
            // lCancelCurrentOperation
            // 
            lCancelCurrentOperation.AutoSize = true;
            lCancelCurrentOperation.Location = new Point(0, 121);
            lCancelCurrentOperation.Margin = new Padding(0);
            lCancelCurrentOperation.Name = "lCancelCurrentOperation";
            lCancelCurrentOperation.Padding = new Padding(1, 12, 0, 3);
            lCancelCurrentOperation.Size = new Size(124, 28);
            lCancelCurrentOperation.TabIndex = 4;
            lCancelCurrentOperation.TabStop = true;
            lCancelCurrentOperation.Text = "Cancel current operation";
            lCancelCurrentOperation.LinkClicked += new LinkLabelLinkClickedEventHandler(CancelCurrentOperation_LinkClicked);
            // 
            // tlpReports
            // 
            tlpReports.AutoSize = true;
            tlpReports.ColumnCount = 2;
            tlpReports.ColumnStyles.Add(new ColumnStyle());
            tlpReports.ColumnStyles.Add(new ColumnStyle());
            tlpReports.Controls.Add(lReadSpeed, 0, 0);
            tlpReports.Controls.Add(lTimeElapsed, 0, 1);
            tlpReports.Controls.Add(lReadSpeedValue, 1, 0);
            tlpReports.Controls.Add(lTimeElapsedValue, 1, 1);
            tlpReports.Location = new Point(0, 34);
            tlpReports.Margin = new Padding(0, 3, 0, 3);
            tlpReports.Name = "tlpReports";
            tlpReports.RowCount = 2;
            tlpReports.RowStyles.Add(new RowStyle());
            tlpReports.RowStyles.Add(new RowStyle());
            tlpReports.Size = new Size(224, 36);
            tlpReports.TabIndex = 1;
            // 
            // tlpClose
            // 
            tlpClose.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tlpClose.AutoSize = true;
            tlpClose.ColumnCount = 2;
            tlpClose.ColumnStyles.Add(new ColumnStyle());
            tlpClose.ColumnStyles.Add(new ColumnStyle());
            tlpClose.Controls.Add(cbShowDialog, 0, 0);
            tlpClose.Controls.Add(bClose, 1, 0);
            tlpClose.Location = new Point(3, 152);
            tlpClose.Name = "tlpClose";
            tlpClose.RowCount = 1;
            tlpClose.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpClose.Size = new Size(370, 25);
            tlpClose.TabIndex = 5;
            // 
            // UGProgressDialog
            // 
            AutoScaleMode = AutoScaleMode.None;
            CancelButton = bClose;
            ClientSize = new Size(403, 208);
            ControlBox = false;
            Controls.Add(tlpMain);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UGProgressDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "UGProgressDialog";
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            tlpReports.ResumeLayout(false);
            tlpReports.PerformLayout();
            tlpClose.ResumeLayout(false);
            tlpClose.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Applies the shared palette from Colors to the form, the close button and the cancel
        /// link.
        /// </summary>
        private void SetColors()
        {
            BackColor = Colors.FormBackColor;
            bClose.BackColor = Colors.ButtonBackColor;
            lCancelCurrentOperation.LinkColor = Colors.LinkColor;
        }

        /// <summary>
        /// While IsHidden is set, WM_SHOWWINDOW never reaches the base handler; every other message
        /// passes through.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (IsHidden && m.Msg == WmShowWindow)
                return;
            base.WndProc(ref m);
        }

        /// <summary>
        /// Prefixes each log line with the dialog name.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGProgressDialog]{0}", text), false);
        }

        /// <summary>
        /// Set localized strings
        /// </summary>
        public void InitializeStrings()
        {
            // The speed and elapsed captions are localized even without a controller; the
            // remaining strings wait until SetController has run.
            _readSpeedText = ProductManager.ReadResource("App/Strings/UGProgressDialog/ReadSpeed");
            lReadSpeed.Text = _readSpeedText;
            _elapsedTimeText = ProductManager.ReadResource("App/Strings/UGProgressDialog/ElapsedTime");
            lTimeElapsed.Text = _elapsedTimeText;
            if (_controller != null)
            {
                cbShowDialog.Text = ProductManager.ReadResource("App/Strings/UGProgressDialog/ShowDialogNextTime");
                Text = ProductManager.ReadResource("App/Strings/UGProgressDialog/Caption");
                bClose.Text = _closeText = ProductManager.ReadResource("App/Strings/UGProgressDialog/CloseButton");
                _speedKbUnits = ProductManager.ReadResource("App/Strings/UGProgressDialog/SpeedKBUnits");
                _speedBUnits = ProductManager.ReadResource("App/Strings/UGProgressDialog/SpeedBUnits");
                _speedNaText = ProductManager.ReadResource("App/Strings/UGProgressDialog/SpeedNA");
                lCancelCurrentOperation.Text = ProductManager.ReadResource("App/Strings/MenuStrings/FileMenu/CancelCurrentOperation");
                // item is a copy of the struct, but TextLable is a reference, so setting its Text
                // changes the label shown in the table.
                for (int i = 0; i < _reportRows.Count; i++)
                {
                    ReportRowStruct item = _reportRows[i];
                    if (!string.IsNullOrEmpty(item.XmlPath))
                        item.TextLable.Text = ServiceClasses.Utils.ParseString(item.XmlPath, false, false);
                }
                if (_statusReadyText)
                {
                    lStatusText.Text=UGStatusBar.ReadyText;
                }
            }
        }

        /// <summary>
        /// Call this before any update that shows the form or before the cancel link is used, since
        /// those paths dereference _controller.
        /// </summary>
        public void SetController(UGController controller)
        {
            _controller = controller;
            InitializeStrings();
        }

        /// <summary>
        /// Updates status label
        /// </summary>
        /// <param name="info">Status info</param>
        public void UpdateStatus(UGStatusInfo info)
        {
            // Order matters: the countdown is stopped before the hidden check, so even a status
            // that is dropped still cancels a pending auto-close.
            if (info == null)
                return;
            ResetCloseTimer();
            if (IsHidden && !Visible)
                return;

            // The file-information status is handled on its own and never shows the dialog.
            if (GettingFileInformationStatus(info))
                return;
            
            if (!NeedShow)
                NeedShow = true;
            // A plain status carries no progress value, so the bar is shown full.
            pbProgress.Value = pbProgress.Maximum;
            // The ready text is drawn in bold and every other status in regular weight.
            lStatusText.Font = (info.Text == UGStatusBar.ReadyText) ? new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold) : new Font("Microsoft Sans Serif", 9.0f);
            lStatusText.Text = info.Text;
            CheckStatusTextWidth();
            _statusReadyText = lStatusText.Text == UGStatusBar.ReadyText;
            if (!lReadSpeed.Visible && (!info.Injection))
                SetReadSpeedVisibility(true);
            bClose.Enabled = true;
            IsHidden = false;
            // With the owner minimized the labels are updated, but the dialog is not shown.
            if ((Owner != null) && (Owner.WindowState == FormWindowState.Minimized))
                return;

            try
            {
                if (!Visible)
                {
                    // The main form is fetched through the controller and cast to DbMainForm; any
                    // failure here is logged rather than rethrown.
                    DbMainForm dbForm = (DbMainForm)_controller.Request(UGCommand.GetMainForm, null, "");
                    CenterDialog(dbForm);
                    Show(dbForm);
                    _controller.Notify(UGCommand.BringToFrontUpdateForm, null, "");
                }
            }
            catch (Exception e)
            {
                Log(LogType.Error, "UpdateStatus Error: " + e.Message + " " + e.StackTrace);
            }

            if (NeedActivate)
                Activate();
        }

        /// <summary>
        /// Returns true, consuming the message, only for a parse-priority status carrying the
        /// get-file text; it then hides the speed row and zeroes every report value on the UI
        /// thread through Invoke.
        /// </summary>
        private bool GettingFileInformationStatus(UGStatusInfo info)
        {
            if ((info.Priority == StatusMessagePriority.MP_PARSE) && (info.Text == UGStatusBar.StGetFileText))
            {
                MethodInvoker mi = () =>
                {
                    lStatusText.Font = new Font("Microsoft Sans Serif", 9.0f);
                    lStatusText.Text = info.Text;
                    _statusReadyText = lStatusText.Text == UGStatusBar.ReadyText;
                    SetReadSpeedVisibility(false);
                    for (int i = 0; i < _reportRows.Count; i++)
                    {
                        _reportRows[i].ValueLabel.Text = ZeroCountText;
                    }
                };
                if (InvokeRequired)
                    Invoke(mi);
                else
                    mi();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the report rows and shows the creating-mailbox message with the speed hidden,
        /// marshalled to the UI thread.
        /// </summary>
        public void SetCreateMailboxStatus()
        {
            MethodInvoker mi = () =>
            {
                ClearReportsTable();
                lStatusText.Font = new Font("Microsoft Sans Serif", 9.0f);
                lStatusText.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/CreatingMailboxProgress");
                SetReadSpeedVisibility(false);
                lReadSpeedValue.Text = "";
                ResetCloseTimer();
            };
            if (InvokeRequired)
                Invoke(mi);
            else
                mi();
        }

        /// <summary>
        /// Updates work elements status
        /// </summary>
        /// <param name="info">Extended status info</param>
        public void UpdateStatus(UGStatusInfoEx info)
        {
            if (info == null)
                return;
            ResetCloseTimer();
            // Injection hides the progress bar and the speed row; the first non-injection update
            // afterwards restores them, and _saveToEs limits this to the moment the mode changes.
            if ((info.Injection) && (!_saveToEs))
            {
                pbProgress.Visible = false;
                SetReadSpeedVisibility(false);
                _saveToEs = true;
            }
            else if (_saveToEs && (!info.Injection))
            {
                pbProgress.Visible = true;
                SetReadSpeedVisibility(true);
                _saveToEs = false;
            }

            if (!NeedShow)
                NeedShow = true;
            cbShowDialog.Checked = ShowDialogChecked;

            lStatusText.Font = (info.Text == UGStatusBar.ReadyText) ? new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold) : new Font("Microsoft Sans Serif", 9.0f);
            lStatusText.Text = info.Text;
            CheckStatusTextWidth();

            _statusReadyText = lStatusText.Text == UGStatusBar.ReadyText;
            
            if (!lReadSpeed.Visible && (!info.Injection))
                SetReadSpeedVisibility(true);

            // uint.MaxValue marks an unknown speed and is shown as the N/A text.
            if (info.ReadSpeed == uint.MaxValue)
                lReadSpeedValue.Text = _speedNaText;
            else
            {
                // Only values strictly above 1024 switch to KB units, so exactly 1024 is still
                // shown in B/s; both branches use N0, which shows no decimals.
                if (info.ReadSpeed > 1024)
                    lReadSpeedValue.Text = string.Format(CultureInfo.CurrentCulture, "{0:N0} " + _speedKbUnits, (info.ReadSpeed / 1024));
                else
                    lReadSpeedValue.Text = string.Format(CultureInfo.CurrentCulture, "{0:N0} " + _speedBUnits, info.ReadSpeed);
            }
            
            // Maximum is set first and Value is clamped to it, because a ProgressBar rejects a
            // Value above Maximum; for example, range 100 with value 130 shows 100.
            pbProgress.Maximum = info.ProgressRange;

            pbProgress.Value =
                info.ProgressValue < info.ProgressRange
                ? info.ProgressValue
                : info.ProgressRange;

            // InitializeReport rebuilds labels only when the row layout changed, then FillReport
            // writes the current texts and numbers.
            InitializeReport(info.Report);
            FillReport(info.Report);
        }

        /// <summary>
        /// Widens the label's maximum width in 100 px steps, starting from its current width, until
        /// the wrapped text fits the maximum height or the width reaches 1000. For example, 370 px
        /// that needs three lines, with 470 px enough for two, ends at 470; the width never shrinks
        /// here.
        /// </summary>
        private void CheckStatusTextWidth()
        {
            int maxLableWidth = lStatusText.MaximumSize.Width;
            try
            {
                while (maxLableWidth < MaxStatusLableWidth)
                {
                    Size size = TextRenderer.MeasureText(lStatusText.Text, lStatusText.Font, new Size(maxLableWidth, lStatusText.MaximumSize.Height), TextFormatFlags.WordBreak);
                    if ((size.Height <= lStatusText.MaximumSize.Height))
                        break;
                    else
                        maxLableWidth = Math.Min(maxLableWidth+100, MaxStatusLableWidth);
                }
                _skipSetMaxSizeStatus = true;
                lStatusText.MaximumSize = new Size(maxLableWidth, lStatusText.MaximumSize.Height);
                _skipSetMaxSizeStatus = false;
            }
            catch(Exception e)
            {
                Log(LogType.Error, "CheckStatusTextWidth Error: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Creates full report structure
        /// </summary>
        /// <param name="report">Report structure</param>
        private void InitializeReport(List<ReportRow> report)
        {
            // The layout is unchanged only when the counts match and every description matches at
            // the same index; otherwise all rows are recreated.
            bool needSetNewValues=false;

            if (report.Count== _reportRows.Count)
            {
                for (int i = 0; i < report.Count; i++)
                {
                    if (report[i].Description != _reportRows[i].Description)
                    {
                        needSetNewValues = true;
                        break;
                    }
                }
            }
            else
            {
                needSetNewValues = true;
            }

            if (!needSetNewValues)
                return;
            ClearReportsList();

            foreach (ReportRow row in report)
            {
                // New labels copy font, padding and margin from the fixed speed labels so the
                // dynamic rows line up with them.
                Label textLable = new Label()
                {
                    Font = lReadSpeed.Font,
                    AutoSize = true,
                    Padding = lReadSpeed.Padding,
                    Margin = lReadSpeed.Margin
                };
                Label valueLable = new Label()
                {
                    Font = lReadSpeed.Font,
                    AutoSize = true,
                    Padding = lReadSpeedValue.Padding,
                    Margin = lReadSpeedValue.Margin
                };
                ReportRowStruct item = new ReportRowStruct()
                {
                    Description = row.Description,
                    TextLable = textLable,
                    XmlPath = row.XmlPath,
                    ValueLabel = valueLable
                };
                _reportRows.Add(item);

                // The table is re-laid out after each added row, so the final call reflects the
                // whole list.
                InitializeTableReports();
            }
        }

        /// <summary>
        /// Snapshots the designer-created controls in tlpReports; InitializeTableReports keeps
        /// these and removes all others.
        /// </summary>
        private void InitConstControls()
        {
            foreach(Control constControl in tlpReports.Controls)
            {
                _constControls.Add(constControl);
            }
        }

        /// <summary>
        /// pairsCount is the number of rows the fixed controls occupy: four controls give 4/2+0 =
        /// 2. With three report rows, rows 0–2 hold the report, row 3 holds speed and row 4 holds
        /// elapsed time, so RowCount ends at 5.
        /// </summary>
        private void InitializeTableReports()
        {
            int pairsCount = _constControls.Count / 2 + (_constControls.Count % 2);
            tlpReports.SuspendLayout();

            // Each removal shifts the collection down, so i is stepped back to re-examine the same
            // index.
            for (int i = 0; i < tlpReports.Controls.Count; i++)
            {
                Control constControl = tlpReports.Controls[i];
                if (!_constControls.Contains(constControl))
                {
                    tlpReports.Controls.Remove(constControl);
                    i--;
                }
            }

            for (int i = tlpReports.RowCount; i < _reportRows.Count + pairsCount; i++)
            {
                tlpReports.RowCount += 1;
                tlpReports.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // The fixed speed and time rows are moved below the report rows before the report
            // labels are inserted at rows 0 to n-1.
            tlpReports.SetRow(lReadSpeed, _reportRows.Count);
            tlpReports.SetRow(lReadSpeedValue, _reportRows.Count);
            tlpReports.SetRow(lTimeElapsed, _reportRows.Count + 1);
            tlpReports.SetRow(lTimeElapsedValue, _reportRows.Count + 1);

            int rowi = 0;
            foreach (ReportRowStruct row in _reportRows)
            {
                tlpReports.Controls.Add(row.TextLable, 0, rowi);
                tlpReports.Controls.Add(row.ValueLabel, 1, rowi);
                rowi++;
            }

            // Extra rows left from a longer report are trimmed by removing the last RowStyle on
            // each step.
            for (int i = tlpReports.RowCount; i > _reportRows.Count + pairsCount; i--)
            {
                tlpReports.RowCount -= 1;
                tlpReports.RowStyles.RemoveAt(i - 1);
            }
            tlpReports.ResumeLayout(false);
            tlpReports.PerformLayout();
        }

        /// <summary>
        /// Relies on report having at least as many entries as _reportRows, which InitializeReport
        /// ensures by making the counts equal; numbers use N0, so 12345 shows as 12,345 under
        /// en-US.
        /// </summary>
        private void FillReport(List<ReportRow> report)
        {
            for (int i = 0; i < _reportRows.Count; i++)
            {
                _reportRows[i].TextLable.Text = report[i].Description;
                _reportRows[i].ValueLabel.Text = report[i].Number.ToString("N0", CultureInfo.CurrentCulture);
            }
        }
        
        public void ClearReportsTable()
        {
            ClearReportsList();
            InitializeTableReports();
        }

        /// <summary>
        /// Only empties the list; the labels stay in tlpReports until InitializeTableReports runs.
        /// </summary>
        public void ClearReportsList()
        {
            _reportRows.Clear();
        }

        /// <summary>
        /// Subtracts half the parent's width plus half the dialog's width from the parent's right
        /// edge. With parent Left 100, Right 900 and a dialog 400 wide, this gives 900 − (400 +
        /// 200) = 300, so the dialog spans 300–700 around the centre at 500.
        /// </summary>
        private void CenterDialog(DbMainForm parentForm)
        {
            int pLeft = parentForm.Right - ((parentForm.Right - parentForm.Left) / 2 + Width / 2);
            int pTop = parentForm.Bottom - ((parentForm.Bottom - parentForm.Top) / 2 + Height / 2);
            Location = new Point(pLeft, pTop);
        }

        /// <summary>
        /// Updates elapsed time
        /// </summary>
        /// <param name="span">Elapsed time</param>
        public void UpdateTime(TimeSpan span)
        {
            // Hours come from TotalHours truncated, so they can exceed 23: 26 h 5 min 3 s shows as
            // 26:05:03.
            MethodInvoker mi = () =>
            {
                lTimeElapsed.Text = _elapsedTimeText;
                lTimeElapsedValue.Text = String.Format("{0:d2}:{1:d2}:{2:d2}", (int)span.TotalHours, span.Minutes, span.Seconds);
            };

            if (InvokeRequired)
                Invoke(mi);
            else
                mi();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Debug, "Close");
                CloseDialog();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "bClose_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// IsHidden is set only after Hide returns, so the hide itself passes through WndProc
        /// unfiltered; DialogHidden fires last.
        /// </summary>
        private void CloseDialog()
        {
            Control focusedControl = UGController.GetFocusedControl();
            if (!ContainsFocus)
                ControlFocusedBeforeDialog = focusedControl;
            Hide();
            IsHidden = true;
            DialogHidden(this, new EventArgs());
        }

        /// <summary>
        /// Changes are ignored until a controller is set, so the designer's initial Checked value
        /// sends no notification.
        /// </summary>
        private void cbShowDialog_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_controller == null)
                {
                    return;
                }
                Log(LogType.Debug, "cbShowDialog_CheckedChanged");
                ShowDialogChecked=cbShowDialog.Checked;
                _controller.Notify(UGCommand.EnableProgressDialog, cbShowDialog.Checked, "");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "cbShowDialog_CheckedChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets status for the start operation
        /// </summary>
        public void SetInitializingStatus()
        {
            // Touches the controls directly on the calling thread, without the Invoke marshalling
            // that UpdateTime and SetCreateMailboxStatus use.
            ClearReportsTable();
            lStatusText.Font = new Font("Microsoft Sans Serif", 9.0f);
            lStatusText.Text = UGStatusBar.Initializing;
            SetReadSpeedVisibility(false);
            lReadSpeedValue.Text = "";
            pbProgress.Value = 0;
            ResetCloseTimer();
        }

        private void SetReadSpeedVisibility(bool state)
        {
            lReadSpeed.Visible = lReadSpeedValue.Visible = state;
        }

        private void CancelCurrentOperation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Uses _controller without a null check, so SetController must have run before the
            // link is clicked.
            _controller.Notify(UGCommand.CancelCurrentOperation, null, "");
        }
        /// <summary>
        /// Shows or hides the link label for cancel operation.
        /// </summary>
        public void SetCancelEnableState(bool state)
        { 
            lCancelCurrentOperation.Visible = state;
        }

        /// <summary>
        /// Starts a one-second timer with three ticks left: the button shows "Close (3)", then (2)
        /// and (1); at zero the plain caption returns and the dialog hides. Each call creates a new
        /// timer.
        /// </summary>
        public void StartCloseAnimation()
        {
            try
            {
                _closeTimer = new Timer
                {
                    Enabled = true,
                    Interval = 1000
                };
                _timerTick = 3;
                SetBtCloseText();
                _closeTimer.Tick += CloseTimer_Tick;
                _closeTimer.Start();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "StartCloseAnimation Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerTick--;
                SetBtCloseText();
                if (_timerTick == 0)
                {
                    ResetCloseTimer();
                    // Hides when the dialog is visible, or when the owner is minimized even though
                    // the dialog may not be visible.
                    if (Visible || ((Owner != null) && (Owner.WindowState == FormWindowState.Minimized)))
                        CloseDialog();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CloseTimer_Tick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends the remaining seconds to the localized close caption, on the UI thread.
        /// </summary>
        private void SetBtCloseText()
        {
            MethodInvoker mi = () =>
            {
                bClose.Text = String.Format(_closeText + " ({0})", _timerTick);
            };
            try
            {
                if (InvokeRequired)
                    Invoke(mi);
                else
                    mi();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetBtCloseText Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing if no countdown was ever started; otherwise it stops the timer and restores
        /// the plain close caption.
        /// </summary>
        private void ResetCloseTimer()
        {
            MethodInvoker mi = () =>
            {
                bClose.Text = _closeText;
            };
            try
            {
                if (_closeTimer == null)
                {
                    return;
                }
                _closeTimer.Enabled = false;
                if (InvokeRequired)
                    Invoke(mi);
                else
                    mi();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ResetCloseTimer Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The form size follows the table. The status label's maximum width grows to the table
        /// width minus 6 but never shrinks, and its maximum height is two font lines plus 2.
        /// </summary>
        private void tlpMain_Resize(object sender, EventArgs e)
        {
            try
            {
                SetFormSize();
                if (!_skipSetMaxSizeStatus)
                {
                    lStatusText.MaximumSize = new Size(Math.Max(lStatusText.MaximumSize.Width, tlpMain.Width - 6), lStatusText.Font.Height * 2 + 2);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "tlpMain_Resize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Width adds the table's left offset on both sides, and height adds the top offset, the
        /// non-client height and 5. For example, a 376×180 table at (18,21) with 30 px of caption
        /// and border gives a 412×236 form.
        /// </summary>
        private void SetFormSize()
        {
            try
            {
                Size = new Size(tlpMain.Width + tlpMain.Location.X * 2, tlpMain.Height + tlpMain.Location.Y + (Height - ClientSize.Height) + 5);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetFormSize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

    }
}
