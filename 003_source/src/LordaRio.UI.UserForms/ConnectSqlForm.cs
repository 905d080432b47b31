using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.Resources;
using injector.sqlwrapper;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI.UserForms
{
	public partial class ConnectSqlForm : Form
	{
        private class InitDatabasesParams
        {
            public bool UseCurUser;
            public string LogonName;
            public string Password;
        }

        #region Fields

        private const InjectionTypes InjectionType = InjectionTypes.SqlServer2005;

        private readonly UGController _controller;

	    private bool _useCurUserChecked = true;
        private bool _preeventMainResize;
        private string _hostName;
	    private string _userName;

        private readonly bool _connectAfterShown;
        private bool _hostsListInitialized;

	    private string _lastInitializedDatabasesServer = string.Empty;
	    private InitDatabasesParams _lastInitializedDatabasesLogin;

        // error messages
        private string _someError = "Sorry, an error occured while trying to connect.";
        private string _cantFindServers = "Sorry, we were unable to find any servers.";
        private string _cantFindDatabases = "Sorry, we were unable to find any databases.";

        #endregion

        private ConnectSqlForm()
        {
            InitializeComponent();
            InitializeStrings();

            SetColors();
            SetFontSettings();
            Icon = Application.OpenForms[0].Icon;

            SetSize();

            cbSavePassword.Checked = CommonUtils.SavePasswordWhenConnecting;

            //allow use of paste from main context menu
        	cmbHostsList.ContextMenuStrip = UGController.TextBoxMenu;
        	cmbDatabases.ContextMenuStrip = UGController.TextBoxMenu;
        	tbUserName.ContextMenuStrip = UGController.TextBoxMenu;
        	tbPassword.ContextMenuStrip = UGController.TextBoxMenu;

            cmbHostsList.TextChanged += UpdateAutoCompleteComboBox;
            cmbHostsList.KeyDown += AutoCompleteComboBoxKeyPress;
            cmbDatabases.TextChanged += UpdateAutoCompleteComboBox;
            cmbDatabases.KeyDown += AutoCompleteComboBoxKeyPress;
        }

        public ConnectSqlForm(UGController controller): this()
        {
            _controller = controller;
            cbUseCurUser.Checked = _useCurUserChecked;
        }

        public ConnectSqlForm(UGController controller, ConnectInfo ci): this()
        {
            _controller = controller;
            _connectAfterShown = true;

            cmbHostsList.Text = ci.Host;
            if (string.IsNullOrEmpty(ci.Username))
            {
                cbUseCurUser.Checked = true;
            }
            else
            {
                cbUseCurUser.Checked = false;
                tbUserName.Text = ci.Username;
                tbPassword.Focus();
            }
            if (!string.IsNullOrEmpty(ci.SourceName))
            {
                cmbDatabases.Text = ci.SourceName;
            }
            if (!string.IsNullOrEmpty(ci.EncryptedPassword))
            {
                tbPassword.Text = CommonUtils.Decrypt(ci.EncryptedPassword);
            }
            SetButtonsState();
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[ConnectFormSql]{0}", text), true);
        }

        private void InitializeStrings()
        {
            Text = GetString("Caption");

            lHost.Text = GetString("Host");
            lUserName.Text = GetString("UserName");
            lPassword.Text = GetString("Password");

            cbUseCurUser.Text = GetString("UseCurrentUser");

            btConnect.Text = GetString("Connect");
            btCancel.Text = GetString("Cancel");
            cbSavePassword.Text = GetString("SavePassword");

            lDatabase.Text = GetString("DatabaseName");

            btRefreshHosts.Text = GetString("RefreshHosts");
            btRefreshDatabases.Text = GetString("RefreshDatabases");

            // Errors
            _someError = GetString("Messages/SomeError");
            _cantFindServers = GetString("Messages/CantFindServers");
            _cantFindDatabases = GetString("Messages/CantFindDatabases");

            lInfo.Text = GetString("Info");
        }

        private string GetString(string path)
        {
            string rpath = string.Format("App/Strings/ConnectForms/SqlServer/{0}", path);
            return ProductManager.ReadResource(rpath);
        }

        private void SetColors()
        {
            BackColor = Colors.FormBackColor;
            cmbHostsList.BackColor = Colors.TextBoxBackColor;
            btConnect.BackColor = Colors.ButtonBackColor;
            btCancel.BackColor = Colors.ButtonBackColor;

            ForeColor = Colors.FontColor;
            cmbHostsList.ForeColor = Colors.FontColor;
        }

        private void SetFontSettings()
        {
            Font = new Font(Font.FontFamily, Resources.Common.FontSize);
        }

        private void tlpMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (_preeventMainResize)
                    return;

                SetSize();
            }
            catch (Exception ex)
            {
                _preeventMainResize = false;
                Log(LogType.FileAndConsole, "tlpMain_Resize Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetSize()
        {
            _preeventMainResize = true;
            Height = tlpMain.Height + tlpMain.Location.Y + (Height - ClientSize.Height);
            _preeventMainResize = false;
        }

        private void cbUseCurUser_CheckedChanged(object sender, EventArgs e)
        {
            if (cbUseCurUser.Checked)
            {
                tbUserName.Enabled = false;
                tbPassword.Enabled = false;
                cbSavePassword.Enabled = false;

                tbUserName.BackColor = Colors.TextBoxDisabledBackColor;
                tbPassword.BackColor = Colors.TextBoxDisabledBackColor;
            }
            else
            {
                tbUserName.Enabled = true;
                tbPassword.Enabled = true;
                cbSavePassword.Enabled = true;

                tbUserName.BackColor = Colors.TextBoxBackColor;
                tbPassword.BackColor = Colors.TextBoxBackColor;
            }
            SetButtonsState();
        }

        private void tbUserName_TextChanged(object sender, EventArgs e)
        {
            SetButtonsState();
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            SetButtonsState();
        }

        private void cmbHostsList_TextChanged(object sender, EventArgs e)
        {
            SetButtonsState();
        }

        private void cmbDatabases_TextChanged(object sender, EventArgs e)
        {
            SetButtonsState();

            AcceptButton = (!(string.IsNullOrEmpty(cmbDatabases.Text))) ? btConnect : (IButtonControl)btRefreshDatabases;
        }

        private void UpdateAutoCompleteComboBox(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb == null)
                return;
            string itemText = cb.Text;
            string suggestion = string.Empty;

            foreach (string item in cb.Items)
            {
                if (!string.IsNullOrEmpty(itemText))
                {
                    if (item.ToLower().StartsWith(itemText.ToLower()))
                    {
                        suggestion = item;
                        break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(suggestion))
            {
                if ((string.IsNullOrEmpty(itemText)) || (!itemText.Equals(suggestion)))
                {
                    cb.TextChanged -= UpdateAutoCompleteComboBox;
                    cb.Text = suggestion;
                    cb.DroppedDown = true;
                    // Select the new part of the text by passing the length of original string
                    // SelectionStart as the 'start' parameter, and then pass the length of the 
                    // new text as 'length' parameter. This will select the text portion of the 
                    // new (longer) string - which is exactly the portion added at the end as suggestion
                    Cursor.Current = Cursors.Default;
                    cb.TextChanged += UpdateAutoCompleteComboBox;
                }
                cb.SelectionStart = itemText.Length;
                cb.SelectionLength = suggestion.Length - itemText.Length;
            }
            else
            {
                cb.DroppedDown = false;
            }
        }

        private void AutoCompleteComboBoxKeyPress(object sender, KeyEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null && cb.DroppedDown)
            {
                // If user presses BackSpace, handle it manually and do not
                // let ComboBox handle it since it completes the text back if
                // the drop-down is not closed - we want the drop-down closed here
                if (e.KeyCode == Keys.Back)
                {
                    int selectionStart = cb.SelectionStart;

                    // Make sure we are not already at 0 index, if so do nothing!
                    if (selectionStart > 0)
                    {
                        // Move back 1 so the last character is trimmed as desired
                        selectionStart--;
                        cb.Text = (selectionStart == 0) ? "" : cb.Text.Substring(0, selectionStart);
                    }

                    // Prevent backspace to actually register further
                    e.SuppressKeyPress = true;
                } 
            }
        }

        private void SetButtonsState()
        {
            btConnect.Enabled = CanConnect();
            btRefreshDatabases.Enabled = CanRefreshDatabases();
        }

        private bool CanConnect()
        {
            return CanRefreshDatabases() && !string.IsNullOrEmpty(cmbDatabases.Text);
        }

        private bool CanRefreshDatabases()
        {
            if (string.IsNullOrEmpty(cmbHostsList.Text) ||
                (!cbUseCurUser.Checked && (string.IsNullOrEmpty(tbUserName.Text) || string.IsNullOrEmpty(tbPassword.Text))))
            {
                return false;
            }
            return true;
        }

        private void btConnect_Click(object sender, EventArgs e)
        {
            var ci = new ConnectInfo
                         {
                                Host = cmbHostsList.Text,
                                UseCurrentUserCredential = cbUseCurUser.Checked,
                                Username = tbUserName.Text,
                                Password = tbPassword.Text,
                                InjectionType = InjectionType,
                                SourceName = cmbDatabases.Text,
                                UseImpersonation = true
                         };
            lError.Text = "";
            EnableControls(false);
            Cursor = Cursors.WaitCursor;
            var t = new Thread(ConnectToServer) {Name = "ConnectToSqlServer"};
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start(ci);
        }

        public void ConnectToServer(object obj)
		{
            var hasError = false;
		    var errorText = _someError;

            try
		    {
                var ci = (ConnectInfo)obj;
		        var impersonate = false;

                try
                {
                    impersonate = _controller.ConnectToServer(ref ci, false);
                }

                catch (SQLWException ex)
                {
                    hasError = true;
                    errorText = Utils.ParseString(ex.Message, false, false);
                    Log(LogType.FileAndConsole, "ConnectToSqlServer: " + ex.Message);
                }

                if (!hasError)
                {
                    if (impersonate)
                    {
                        var close = new MethodInvoker(Close);
                        if (InvokeRequired)
                            Invoke(close);
                        else
                        {
                            close();
                        }
                        return;
                    }
                    CommonUtils.SavePasswordWhenConnecting = cbSavePassword.Checked;

                    _controller.Notify(UGCommand.OnConnected, ci, "");

                    _useCurUserChecked = ci.UseCurrentUserCredential;
                    _hostName = ci.Host;
                    _userName = ci.Username;

                    var closeAfterConnect = new MethodInvoker(Close);
                    if (InvokeRequired)
                        Invoke(closeAfterConnect);
                    else
                    {
                        closeAfterConnect();
                    }
                }
		    }

		    catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "ConnectToSqlServer error: " + ex.Message + "  " + ex.StackTrace);
                hasError = true;
            }

            if (hasError)
            {
                var errorAction = new MethodInvoker(delegate
                {
                    lError.ForeColor = Color.Red;
                    lError.Text = errorText;
                    EnableControls(true);
                    Cursor = Cursors.Default;
                });
                if (InvokeRequired)
                    Invoke(errorAction);
                else
                {
                    errorAction();
                }
            }
		}

        private void EnableControls(bool state)
        {
            btConnect.Enabled = state && CanConnect();
            btCancel.Enabled = state;

            cmbHostsList.Enabled = state;
            btRefreshHosts.Enabled = state;

            cmbDatabases.Enabled = state;
            btRefreshDatabases.Enabled = state && CanRefreshDatabases();

            if ((!cbUseCurUser.Checked && state) || !state)
            {
                tbUserName.Enabled = state;
                tbPassword.Enabled = state;
            }
            cbUseCurUser.Enabled = state;
            cbSavePassword.Enabled = state;

            SetTextBoxColor(tbUserName);
            SetTextBoxColor(tbPassword);
            SetTextBoxColor(cmbHostsList);
            SetTextBoxColor(cmbDatabases);
        }

        private void SetTextBoxColor(Control tb)
        {
            tb.BackColor = tb.Enabled ? Colors.TextBoxBackColor : Colors.TextBoxDisabledBackColor;
        }

        private void ConnectSqlForm_Shown(object sender, EventArgs e)
        {
            if (_connectAfterShown)
            {
                if (btConnect.Enabled)
                    btConnect.PerformClick();
                else
                    tbPassword.Focus();
            }
        }

        private void cmbHostsList_DropDown(object sender, EventArgs e)
        {
            try
            {
                if (!_hostsListInitialized)
                    InitializeServersList();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "cbHostsList_DropDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btRefreshHosts_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeServersList();
            }
            catch(Exception ex)
            {
				Log(LogType.FileAndConsole, "bRefreshHosts_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
		
		private void InitializeServersList()
		{
		    try
		    {
                cmbHostsList.Items.Clear();
		        _hostsListInitialized = true;

                Cursor = Cursors.WaitCursor;
		        EnableControls(false);
                var t = new Thread(InitializeServersListThread) {Name = "InitializeServersList"};
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
		    }
		    catch(Exception ex)
		    {
				Log(LogType.FileAndConsole, "InitializeServersList Error: " + ex.Message + " " + ex.StackTrace);
		    }
		}

		private void InitializeServersListThread()
		{
            try
		    {
				var servers = SQLWrapper.GetSqlServersList();

                var enableControlsAfterLoad = new MethodInvoker(delegate
                {
                    Cursor = Cursors.Default;
                    EnableControls(true);

                    if (servers.Count == 0)
                    {
                        lError.ForeColor = Color.Red;
                        lError.Text = _cantFindServers;
                    }
                    else
                    {
                        lError.Text = string.Empty;
                        foreach (var s in servers)
                            cmbHostsList.Items.Add(s);
                        ShowDropDown(cmbHostsList);
                    }
                });
                if (InvokeRequired)
                    Invoke(enableControlsAfterLoad);
                else
                {
                    enableControlsAfterLoad();
                }
		    }
		    catch (Exception ex)
		    {
                Log(LogType.FileAndConsole, "InitializeServersListThread Error: " + ex.Message + " " + ex.StackTrace);
		    }
		}

        private void cmbDatabases_DropDown(object sender, EventArgs e)
        {
            try
            {
                if ((_lastInitializedDatabasesServer != cmbHostsList.Text) || CheckLogonDataChange())
                {
                    if (CanRefreshDatabases())
            {
                InitializeDatabasesList();
            }
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FileAndConsole, "cbDatabases_DropDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private bool CheckLogonDataChange()
        {
            bool result = false;
            if (_lastInitializedDatabasesLogin == null)
            {
                _lastInitializedDatabasesLogin = new InitDatabasesParams();
                result = true;
            }
            else if (cbUseCurUser.Checked)
            {
                result = !_lastInitializedDatabasesLogin.UseCurUser;
            }
            else if (_lastInitializedDatabasesLogin.UseCurUser)
            {
                result = true;
            }
            else
            {
                if ((_lastInitializedDatabasesLogin.LogonName != tbUserName.Text) ||
                    (_lastInitializedDatabasesLogin.Password != tbPassword.Text))
                {
                    result = true;
                }
            }

            if (result)
            {
                _lastInitializedDatabasesLogin = new InitDatabasesParams
                                                     {
                                                         UseCurUser = cbUseCurUser.Checked,
                                                         LogonName = tbUserName.Text,
                                                         Password = tbPassword.Text
                                                     };
            }

            return result;
        }

        private void btRefreshDatabases_Click(object sender, EventArgs e)
        {
            try
            {
                InitializeDatabasesList();
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "bRefreshDatabases_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void InitializeDatabasesList()
        {
            try
            {
                cmbDatabases.Items.Clear();
                _lastInitializedDatabasesServer = cmbHostsList.Text;

                Cursor = Cursors.WaitCursor;
                EnableControls(false);
                var cout = new ConnectInfo
                {
                    Host = cmbHostsList.Text,
                    Username = tbUserName.Text,
                    Password = tbPassword.Text,
                    UseCurrentUserCredential = cbUseCurUser.Checked
                };
                var t = new Thread(InitializeDatabasesListThread) { Name = "InitializeDatabasesList" };
                t.SetApartmentState(ApartmentState.STA);
                t.Start(cout);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "InitializeDatabasesList Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void InitializeDatabasesListThread(object obj)
        {
            try
            {
                var ci = (ConnectInfo)obj;

                var error = false;
                var errorText = _cantFindDatabases;
                var databases = new List<string>();

                try
                {
                    databases = SQLWrapper.GetSQLServerDBList(ci.Host, ci.Username, ci.Password, ci.UseCurrentUserCredential);
                }
                catch (SQLWException ex)
                {
                    error = true;
                    Log(LogType.FileAndConsole, "InitializeDatabasesList: " + ex.Message);
                    errorText = Utils.ParseString(ex.Message, false, false);
                }

                var enableControlsAfterLoad = new MethodInvoker(delegate
                  {
                      Cursor = Cursors.Default;
                      EnableControls(true);

                      if (error)
                      {
                          lError.ForeColor = Color.Red;
                          lError.Text = errorText;
                      }
                      else if (databases == null || databases.Count == 0)
                      {
                          lError.ForeColor = Color.Red;
                          lError.Text = _cantFindDatabases;
                      }
                      else
                      {
                          lError.Text = string.Empty;
                          foreach (var db in databases)
                              cmbDatabases.Items.Add(db);
                          ShowDropDown(cmbDatabases);
                      }
                  });
                if (InvokeRequired)
                    Invoke(enableControlsAfterLoad);
                else
                {
                    enableControlsAfterLoad();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "InitializeDatabasesListThread Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ShowDropDown(ComboBox comboBox)
        {
            try
            {
                if ((comboBox.Items.Count > 0) && Visible && (ActiveForm != null) && (ActiveForm == this))
                {
                    comboBox.Focus();
                    comboBox.DroppedDown = true;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "ShowDropDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void tlpLogonAndInfo_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                var x = tlpLogonAndInfo.Width/2;
                var ytop = cbUseCurUser.Margin.Top - tlpLogon.Margin.Top - tlpLogon.Margin.Bottom;
                var ybot = tlpLogonAndInfo.Location.Y + tlpLogonAndInfo.Height;
                CommonUtils.DrawVerticalLine(e.Graphics, x, ytop, ybot);
            }
            catch (Exception ex)
            {
                Log(LogType.FileAndConsole, "tlpLogonAndInfo_Paint Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
