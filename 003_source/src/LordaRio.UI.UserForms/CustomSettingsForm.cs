/*
 * Dialog that gathers recovery and decryption settings and writes them into the controls of the
 * UserForm given to the base constructor, picked by position in Form.Controls. Each browse button
 * fills a read-only local text box and the matching control from a file dialog. OK copies the two
 * check boxes and the password across. Every exit leaves ReturnValue at 7 for OK or 6 otherwise.
 * Captions come from resources under App/Strings/CustomSettingsForm and overwrite the designer
 * defaults, so InitializeStrings must run after InitializeComponent.
 */
using System;
using System.Windows.Forms;
using Logger = LordaRio.ServiceClasses.Logger;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;
using System.Drawing;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
    public partial class CustomSettingsForm : UGForm
    {
        #region Контструкторы и конструкторские методы

        public CustomSettingsForm(UserForm form, Icon ic, string caption)
			: base(form, ic, caption)
		{
			InitializeComponent();
			InitializeStrings();
            // Focus starts on OK.
            btOk.Select();
        }

        private void Log(ServiceClasses.LogType type, string text)
        {
            // Each entry gets the form's name in brackets as a prefix, so its lines can be told
            // apart from others in the shared log.
            Logger.Log(type, string.Format("[CustomSettingsForm]{0}", text), true);
        }

		private void InitializeStrings()
		{
			// All four text boxes share the one context menu held by UGController.
			tbBack.ContextMenuStrip = UGController.TextBoxMenu;
			tbLog.ContextMenuStrip = UGController.TextBoxMenu;
			tbPassword.ContextMenuStrip = UGController.TextBoxMenu;
			tbPrivKey.ContextMenuStrip = UGController.TextBoxMenu;

			gbRecoveryOptions.Text = GetString("RecoveryOptions");
            cbSearchDel.Text = GetString("SearchDeletedRecords");
			lDeletedRecovery.Text = GetString("DeletedRecordsInfo");
			cbFixComp.Text = GetString("FixComputedColumnsProblem");
			lComputedColumns.Text = GetString("ComputedColumnsInfo");
			lBackupFile.Text = GetString("BackupFile");
			lLogFile.Text = GetString("LogFile");
			btBackBrowse.Text = GetString("BackupBrowse");
			btLogBrowse.Text = GetString("LogBrowse");

			gbDecryptionOptions.Text = GetString("DecryptionOptions");
			lPrivateKey.Text = GetString("PrivateKey");
			lPassword.Text = GetString("Password");
			btPrivBrowse.Text = GetString("PrivateKeyBrowse");


			btHelp.Text = GetString("Help");
			btOk.Text = GetString("Ok");
			btCancel.Text = GetString("Cancel");
        }

		private string GetString(string path)
		{
			// For example, path "Password" reads the resource
			// App/Strings/CustomSettingsForm/Password.
			string resString = string.Format("App/Strings/CustomSettingsForm/{0}", path);
			return UI.Common.ProductManager.ReadResource(resString);
		}

		/// <summary>
		/// Shows the shared open-file dialog with the given filter and title and returns the chosen
		/// path. It returns an empty string when the user cancels or when showing the dialog
		/// throws, so callers test Length, not null.
		/// </summary>
		private string OpenFileByMask(string filter, string title)
		{
			try
			{
				openFile.Filter = filter;
				openFile.Title = title;
				openFile.FilterIndex = 0;
				// Clearing FileName keeps the previous pick from being pre-filled when the same
				// dialog is reused for another kind of file.
				openFile.FileName = "";
				DialogResult res = openFile.ShowDialog(this);
				if (res == DialogResult.OK)
					return openFile.FileName;
			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "OpenFileByMask error: " + ex.Message + "  " + ex.StackTrace);
			}
			return "";
		}
		#endregion

		#region Методы событий
		private void btBackBrowse_Click(object sender, EventArgs e)
		{
			try
			{
				string filter = GetString("BackupBrowseFilter");
				string title = GetString("BackupBrowseTitle");
				string str = OpenFileByMask(filter, title);
				// Only a non-empty path is written to Form.Controls[2], so cancelling keeps the
				// earlier value there. The local box below is set either way and is cleared on
				// cancel.
				if (str.Length > 0)
					Form.Controls[2].Text = str;

				tbBack.Text = str;

			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btBackBrowse_Click error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void btLogBrowse_Click(object sender, EventArgs e)
		{
			try
			{
				string filter = GetString("LogBrowseFilter");
				string title = GetString("LogBrowseTitle");
				string str = OpenFileByMask(filter, title);
				// Same pattern as the back-up browse, writing to slot 3.
				if (str.Length > 0)
					Form.Controls[3].Text = str;

				tbLog.Text = str;

			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btLogBrowse_Click error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void btPrivBrowse_Click(object sender, EventArgs e)
		{
			try
			{
				string filter = GetString("PrivateKeyBrowseFilter");
				string title = GetString("PrivateKeyBrowseTitle");
				string str = OpenFileByMask(filter, title);
				// Same pattern as the back-up browse, writing to slot 4.
				if (str.Length > 0)
					Form.Controls[4].Text = str;

				tbPrivKey.Text = str;

			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btPrivBrowse_Click error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void btHelp_Click(object sender, EventArgs e)
		{
			try
			{
				string helpNamespace = UI.Common.ProductManager.ProductPath();
				// Adds a separator only when it is missing, e.g. "dir" becomes "dir\". The product
				// handle plus ".chm" is then appended, and topic Page4.html is opened in that help
				// file.
				if (!helpNamespace.EndsWith("\\"))
					helpNamespace += '\\';

				string chmFile = UI.Common.ProductManager.InternalProductHandle + ".chm";
				helpNamespace += chmFile;
                Log(ServiceClasses.LogType.TRACE, "[UGMsvCustom]Show help");
				System.Windows.Forms.Help.ShowHelp(this, helpNamespace, HelpNavigator.Topic, "Page4.html");
			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btHelp_Click error: " + ex.Message + "  " + ex.StackTrace);
			}

		}

		private void btOk_Click(object sender, EventArgs e)
		{
			try
			{
				// Slots 0 and 1 take the check states and slot 5 takes the password. Slots 2 to 4
				// were already filled by the browse buttons, so OK does not copy the path boxes.
				Form.Controls[0].IsCheck = cbSearchDel.Checked;
				Form.Controls[1].IsCheck = cbFixComp.Checked;
				Form.Controls[5].Text = tbPassword.Text;
				// 7 marks acceptance. FormClosing leaves it alone because it is no longer -1.
				this.ReturnValue = 7;
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btOk_Click error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			try
			{
				// 6 is the cancel result. DialogResult is still set to OK here, so callers tell
				// the two buttons apart by ReturnValue, not by DialogResult.
				this.ReturnValue = 6;
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "btCancel_Click error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void UGMSVCustomSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// When the window closes without either button, such as from the title-bar close
				// box, a ReturnValue still at -1 becomes the cancel value 6.
				if (ReturnValue == -1)
					ReturnValue = 6;

			}
			catch (Exception ex)
			{
                Log(ServiceClasses.LogType.FILE, "FormClosing error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

        #endregion
    }
}
