using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Connects to a Microsoft 365 mailbox (Exchange Online) as a destination.
    /// </summary>
    public class ConnectO365Form : Form
    {
        private readonly UGController _controller;
        private readonly bool _connectAfterShown;

        private Label lUserName;
        private TextBox tbUserName;
        private Label lPassword;
        private TextBox tbPassword;
        private CheckBox cbUseImpersonation;
        private Label lMailbox;
        private TextBox tbMailbox;
        private CheckBox cbSavePassword;
        private Label lError;
        private Button btConnect;
        private Button btCancel;

        public ConnectO365Form(UGController controller, Icon icon)
        {
            InitializeComponent();
            _controller = controller;
            Icon = icon;
            InitializeStrings();
            cbSavePassword.Checked = CommonUtils.SavePasswordWhenConnecting;
            tbUserName.ContextMenuStrip = UGController.TextBoxMenu;
            tbPassword.ContextMenuStrip = UGController.TextBoxMenu;
            tbMailbox.ContextMenuStrip = UGController.TextBoxMenu;

            BackColor = Resources.Colors.FormBackColor;
            ForeColor = Resources.Colors.FontColor;
            tbUserName.BackColor = tbPassword.BackColor = tbMailbox.BackColor = Resources.Colors.TextBoxBackColor;
            btConnect.BackColor = btCancel.BackColor = Resources.Colors.ButtonBackColor;
        }

        public ConnectO365Form(UGController controller, Icon icon, ConnectInfo ci)
            : this(controller, icon)
        {
            _connectAfterShown = true;
            tbUserName.Text = ci.Username;
            if (!string.IsNullOrEmpty(ci.EncryptedPassword))
                tbPassword.Text = CommonUtils.Decrypt(ci.EncryptedPassword);
            cbUseImpersonation.Checked = !string.IsNullOrEmpty(ci.SourceName);
            tbMailbox.Text = ci.SourceName;
        }

        private void InitializeStrings()
        {
            Text = ProductManager.ReadResource("App/Strings/ConnectForms/Office365/Caption");
            lUserName.Text = GetString("UserName");
            lPassword.Text = GetString("Password");
            cbUseImpersonation.Text = GetString("UseImpersonation");
            lMailbox.Text = GetString("Mailbox");
            cbSavePassword.Text = GetString("SavePassword");
            btConnect.Text = GetString("Connect");
            btCancel.Text = GetString("Cancel");
        }

        private static string GetString(string path)
        {
            return ProductManager.ReadResource("App/Strings/ConnectForms/ExchangeServer/" + path);
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, "[ConnectO365Form]" + text, true);
        }

        private void SetBtConnectState(object sender, EventArgs e)
        {
            btConnect.Enabled = tbUserName.Text.Length > 0 && tbPassword.Text.Length > 0
                                && (!cbUseImpersonation.Checked || tbMailbox.Text.Length > 0);
            lMailbox.Visible = tbMailbox.Visible = cbUseImpersonation.Checked;
        }

        private void btConnect_Click(object sender, EventArgs e)
        {
            var ci = new ConnectInfo
            {
                Host = injector.eswrapper.O365Wrapper.O365Host,
                Username = tbUserName.Text,
                Password = tbPassword.Text,
                SourceName = cbUseImpersonation.Checked ? tbMailbox.Text : null,
                UseImpersonation = cbUseImpersonation.Checked,
                KeepDomainInUsername = true,
                InjectionType = InjectionTypes.Exchange
            };
            lError.Text = "";
            EnableControls(false);
            var thread = new Thread(ConnectToServer) { Name = "ConnectToO365", IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(ci);
        }

        private void ConnectToServer(object obj)
        {
            var ci = (ConnectInfo)obj;
            try
            {
                if (!_controller.ConnectToServer(ref ci, false))
                {
                    CommonUtils.SavePasswordWhenConnecting = cbSavePassword.Checked;
                    _controller.Notify(UGCommand.OnConnected, ci, "");
                }
                Invoke(new MethodInvoker(Close));
            }
            catch (Exception ex)
            {
                Log(LogType.SilentError, "ConnectToO365 error: " + ex.Message + "  " + ex.StackTrace);
                var webEx = ex.InnerException as WebException ?? ex as WebException;
                var response = webEx == null ? null : webEx.Response as HttpWebResponse;
                var error = response != null && response.StatusCode == HttpStatusCode.Unauthorized ? "@@ESDiagnostics/LoginError@@" : ex.Message;
                Invoke(new MethodInvoker(() =>
                {
                    lError.Text = Utils.ParseString(error, true, false);
                    EnableControls(true);
                }));
            }
        }

        private void EnableControls(bool enabled)
        {
            Cursor = enabled ? Cursors.Default : Cursors.WaitCursor;
            tbUserName.Enabled = tbPassword.Enabled = tbMailbox.Enabled = enabled;
            cbUseImpersonation.Enabled = cbSavePassword.Enabled = btCancel.Enabled = enabled;
            btConnect.Enabled = false;
            if (enabled)
                SetBtConnectState(null, EventArgs.Empty);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            SetBtConnectState(null, EventArgs.Empty);
            if (_connectAfterShown && btConnect.Enabled)
                btConnect.PerformClick();
        }

        private void InitializeComponent()
        {
            lUserName = new Label { AutoSize = true, Location = new Point(12, 12) };
            tbUserName = new TextBox { Location = new Point(12, 30), Size = new Size(300, 20), TabIndex = 0 };
            lPassword = new Label { AutoSize = true, Location = new Point(12, 58) };
            tbPassword = new TextBox { Location = new Point(12, 76), Size = new Size(300, 20), UseSystemPasswordChar = true, TabIndex = 1 };
            cbSavePassword = new CheckBox { AutoSize = true, Location = new Point(12, 102), TabIndex = 2 };
            cbUseImpersonation = new CheckBox { AutoSize = true, Location = new Point(12, 126), TabIndex = 3 };
            lMailbox = new Label { AutoSize = true, Location = new Point(12, 150), Visible = false };
            tbMailbox = new TextBox { Location = new Point(12, 168), Size = new Size(300, 20), Visible = false, TabIndex = 4 };
            lError = new Label { AutoSize = true, MaximumSize = new Size(300, 0), ForeColor = Color.Red, Location = new Point(12, 196) };
            btConnect = new Button { Location = new Point(156, 236), Size = new Size(75, 23), Enabled = false, TabIndex = 5 };
            btCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(237, 236), Size = new Size(75, 23), TabIndex = 6 };

            tbUserName.TextChanged += SetBtConnectState;
            tbPassword.TextChanged += SetBtConnectState;
            tbMailbox.TextChanged += SetBtConnectState;
            cbUseImpersonation.CheckedChanged += SetBtConnectState;
            btConnect.Click += btConnect_Click;

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(324, 271);
            Controls.AddRange(new Control[] { lUserName, tbUserName, lPassword, tbPassword, cbSavePassword, cbUseImpersonation, lMailbox, tbMailbox, lError, btConnect, btCancel });
            AcceptButton = btConnect;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "ConnectO365Form";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
