/*
 * Panel that the file-dialog extender attaches below a native open-file dialog, offering an
 * auto-start check box and a log-folder path with a Browse button. The log-path row is shown only
 * when UGController.LogsTypesList has entries. It stays disabled until a typed or chosen file name
 * passes UGController.CanHaveLogsFiles or the selected filter index is in
 * ServiceButtons.LogsFilterIndexis. When the base class reports its controls are ready, the panel
 * reads the native label and combo box positions and lines its own controls up with them. Check
 * box changes are forwarded through CheckStateChanged, and callers read the chosen folder from
 * LogFilesPath.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;
using FileDialogExtenders;
using Win32Types;
namespace belrara.src.UGNET.UserControls.FileDlgExtenders
{
    public partial class CustomOpenFileDialog : FileDialogControlBase
    {
		public CustomOpenFileDialog(IntPtr mainFormHandle, bool showAutoStartCheckBox)
		{
			InitializeComponent();

			MainFormHandle = mainFormHandle;
			cbAutoStart.Visible = showAutoStartCheckBox;

			lLogPath.Visible = tbLogPath.Visible = bBrowse.Visible = (UGController.LogsTypesList.Count > 0);

			// With neither part visible the panel collapses to zero height; otherwise it takes the
			// table's height plus one pixel.
			if (!showAutoStartCheckBox && UGController.LogsTypesList.Count == 0)
			{
				Height = 0;
			}
			else
			{
                Height = tlpMain.Height + 1;
			}

			// The log-path row starts disabled; file name and filter events enable it later.
			EnableLogsPath(false);

			InitializeStrings();
		}

		public void InitializeStrings()
		{
			cbAutoStart.Text = GetString("StartRecoveryAutomatically");
			lLogPath.Text = GetString("SelectLogsFilesPath");
			bBrowse.Text = GetString("Browse");
			FileDlgCancelCaption = GetString("Cancel");
			FileDlgCaption = GetString("FileCaption");
		}

		/// <summary>
		/// Resource keys are relative, so "Browse" reads "App/Strings/OpenFileDialog/Browse".
		/// </summary>
		private string GetString(string path)
		{
			var fullPath = string.Format("App/Strings/OpenFileDialog/{0}", path);
			return ProductManager.ReadResource(fullPath);
		}

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[CustomOpenFileDialog]{0}", text), false);
        }

		public event CheckedChanged CheckStateChanged;

		public delegate void CheckedChanged(bool isChecked);

		private void cbAutoStart_CheckedChanged(object sender, EventArgs e)
		{
			if (CheckStateChanged != null)
				CheckStateChanged(cbAutoStart.Checked);
		}

		public void ResetCheckState()
		{
			cbAutoStart.Checked = false;
		}

        /// <summary>
        /// Wired to both the confirmed file name and its text while typing, so the log-path row
        /// follows every edit; errors are logged instead of propagating into the dialog.
        /// </summary>
        void CustomOpenFileDialog_EventFileNameChanged(IWin32Window sender, string filePath)
		{
			try
			{
				if (NeedCheckFilesForLogs)
				{
                    bool canHaveLogs = UGController.CanHaveLogsFiles(filePath);
					EnableLogsPath(canHaveLogs);
				}
			}
			catch (Exception ex)
			{
                Log(LogType.Error, "EventFileNameChanged Error: " + ex.Message + " " + ex.StackTrace);
			}
		}


		public string LogFilesPath
		{
			get
			{
				return tbLogPath.Text;
			}
		}

        private bool NeedCheckFilesForLogs
        {
            get
            {
                return true;
            }
        }

		public void EnableLogsPath(bool enable)
		{
			lLogPath.Enabled = enable;
			tbLogPath.Enabled = enable;
			bBrowse.Enabled = enable;
		}

		private void bBrowse_Click(object sender, EventArgs e)
		{
			try
			{
				// Starts browsing at the dialog's current folder; an empty result leaves the
				// existing path untouched.
				var logsPath = SelectLogsFolderDialog(CurrentFolderName, this.Handle);
                if (string.IsNullOrEmpty(logsPath)) return;

				tbLogPath.Text = logsPath;
			}
			catch (Exception ex)
			{
                Log(LogType.Error, "bBrowse_Click Error: " + ex.Message + " " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Static, needing no dialog instance; returns whatever path the folder browser gives,
		/// which may be empty.
		/// </summary>
		public static string SelectLogsFolderDialog(string initPath, IntPtr handle)
		{
			var browser = new UGFolderBrowser();
			var caption = ProductManager.ReadResource("App/Strings/OpenFileDialog/SelectLogsFolderCaption");
			var text = ProductManager.ReadResource("App/Strings/OpenFileDialog/SelectLogsFolderText");
			var logsPath = browser.SelectFolder(caption, initPath, handle, text, UGController.PstEncodings.None, false);
			return logsPath;
		}

        /// <summary>
        /// Enter acts as a Browse click only when the button has focus; otherwise nothing happens
        /// here.
        /// </summary>
        private void CustomOpenFileDialog_EventBaseEnterPressed(object sender, EventArgs e)
        {
            if (bBrowse.Focused)
            {
                bBrowse.PerformClick();
            }
        }

        private void CustomOpenFileDialog_EventBaseBrowseHotkeyPressed(object sender, EventArgs e)
        {
            bBrowse.PerformClick();
        }

        private void CustomOpenFileDialog_EventBaseLogPathHotkeyPressed(object sender, EventArgs e)
        {
            if (!tbLogPath.Focused)
            {
                tbLogPath.Focus();
            }
        }

        /// <summary>
        /// Converts the native controls' screen rectangles to the dialog's client coordinates so
        /// the panel's controls share their columns.
        /// </summary>
        private void CustomOpenFileDialog_EventControlsPopulatingFinished(object sender, EventArgs e)
        {
            try
            {
                // first column x position
                RECT lFileNameRect = new RECT();
                NativeMethods.GetWindowRect(DlgWrapper.HLabelFileName, ref lFileNameRect);
                POINT lFileNamePoint = new POINT { x = lFileNameRect.left, y = lFileNameRect.top };
                NativeMethods.ScreenToClient(FileDialogHandle, ref lFileNamePoint);
                // Left padding shifts the table so the check box starts at the file name label's
                // x, after taking away the check box's own left margin.
                tlpMain.Padding = new Padding(lFileNamePoint.x - cbAutoStart.Margin.Left + 1,
                    tlpMain.Margin.Top,
                    tlpMain.Margin.Right,
                    tlpMain.Margin.Bottom);

                lLogPath.Size = new Size(lLogPath.Width, (int)lFileNameRect.Height);

                // browse button
                RECT lOkButtonRect = new RECT();
                NativeMethods.GetWindowRect(DlgWrapper.HOkButton, ref lOkButtonRect);
                POINT lOkButtonPoint = new POINT { x = lOkButtonRect.left, y = lOkButtonRect.top };
                NativeMethods.ScreenToClient(FileDialogHandle, ref lOkButtonPoint);
                bBrowse.AutoSize = true;
                
                // Caps the button at half the span from the text box's left edge to the button's
                // right edge, so a long caption cannot take over the row.
                var maxWidth = (bBrowse.Right - tbLogPath.Left)/2;
                bBrowse.MaximumSize = new Size(maxWidth, 0);

                // file name controls
                RECT lFileNameComboRect = new RECT();
                NativeMethods.GetWindowRect(DlgWrapper.HComboFileName, ref lFileNameComboRect);
                POINT lFileNameComboPoint = new POINT { x = lFileNameComboRect.left, y = lFileNameComboRect.top };
                NativeMethods.ScreenToClient(FileDialogHandle, ref lFileNameComboPoint);
                // log path controls
                tbLogPath.Location = new Point(lFileNameComboPoint.x - pLogPath.Margin.Left - tlpMain.Padding.Left,
                                                tbLogPath.Location.Y);
                // 5 is a space between text box & button
                tbLogPath.Size = new Size((int)(lFileNameComboRect.Width - bBrowse.Width - 5), (int)lFileNameComboRect.Height);
                // The text box is aligned to the file name combo and sized to its width minus the
                // button and a 5-pixel gap, and the button ends at the combo's right edge. For a
                // combo at x=100 that is 300 wide with an 86-pixel button, the box is 209 wide and
                // the button's x is 100 + 300 - 86 + 1 = 315, less the panel margin and table
                // padding.
                bBrowse.Location = new Point(
                    lFileNameComboPoint.x + (int)lFileNameComboRect.Width - bBrowse.Width
                    - (pLogPath.Margin.Left + tlpMain.Padding.Left) + 1, bBrowse.Location.Y);

                // Limits the label to the space between the label's and the combo's left edges so
                // it cannot overlap the text box; the designer's AutoEllipsis shortens longer
                // text.
                lLogPath.MaximumSize = new Size(lFileNameComboRect.left - lFileNameRect.left, (int)lFileNameRect.Height+2);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "EventControlsPopulatingFinished Error: " + ex.Message + " " + ex.StackTrace);
            }

        }

        public void ClearLogsPath()
        {
            try
            {
				tbLogPath.Text = string.Empty;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ClearLogsPath Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CustomOpenFileDialog_EventFilterChanged(IWin32Window sender, int index)
		{
			try
			{
				EnableLogsPath(ServiceButtons.LogsFilterIndexis.Contains(index));
			}
			catch (Exception ex)
			{
                Log(LogType.Error, "EventFilterChanged Error: " + ex.Message + " " + ex.StackTrace);
			}
		}

        /// <summary>
        /// Enables the row regardless of the current file or filter.
        /// </summary>
        public void ResetLogsPathEnableState()
        {
            try
            {
                EnableLogsPath(true);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ResetLogsPathEnableState Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The flag is set before the call, so the bottom location is applied on the first paint
        /// only, even if the call throws.
        /// </summary>
        private bool _locationInitialized;
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (!_locationInitialized)
                {
                    _locationInitialized = true;
                    DlgWrapper.SetCustomControlBottomLocation(0);
                }

            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnPaint Error: " + ex.Message + " " + ex.StackTrace);
            }

            base.OnPaint(e);
        }
	}
}
