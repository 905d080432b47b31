/*
 * Runs a modal dialog that gathers a server host, optional explicit credentials and an optional
 * target mailbox, then connects through UGController on a worker thread. The private constructor
 * does the shared setup: it loads localized strings, applies colors and fonts, and sizes the
 * layout. The public constructors chain to it and then seed the fields, either from plain
 * arguments or from a saved ConnectInfo. When Connect is clicked, the settings are copied into a
 * ConnectInfo and ConnectToServer runs in the background. That method either closes the dialog or
 * marshals back to the UI thread to show a diagnostic message and re-enable the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using System.Net;
using System.Text.RegularExpressions;
using injector;

namespace LordaRio.UI.UserForms
{
    public partial class ConnectEsForm : Form
    {
        /// <summary>
        /// When true, the Shown handler presses Connect automatically if the button is enabled; the
        /// ConnectInfo constructor sets it.
        /// </summary>
        public bool ConnectAfterShown = false;
        private readonly UGController _controller;
        const InjectionTypes InjectionType = InjectionTypes.ESE;
        /// <summary>
        /// These feed the initial checkbox states in the host-argument constructor, and
        /// ConnectToServer rewrites them after a successful connection.
        /// </summary>
        private bool _useCurUserChecked = true;
        private bool _useImpersonationChecked = false;
        private string _hostName;
        private string _userName;
        private string _exchangeImpersonationLink = "http://blogs.msdn.com/b/exchangedev/archive/2009/06/15/exchange-impersonation-vs-delegate-access.aspx";
        /// <summary>
        /// True when a non-empty original mailbox was passed in. It hides the impersonation
        /// checkbox and forces tbMailbox into ConnectInfo.SourceName.
        /// </summary>
        private readonly bool _fromOriginal;
        private string _linkText = "Exchange impersonation";
        
        /// <summary>
        /// The {0} placeholder marks where _linkText is inserted, and its index becomes the
        /// clickable link range in InitInfoLable.
        /// </summary>
        private string _infoText = "{0} lets you connect to a mailbox other than the default one for your credentials. To use the feature, access permissions need to be configured at Exchange Server.";
        private string _formTitle = "Connect to Exchange Server";


		private ConnectEsForm(UGController controller, Icon icon, string originalMailbox)
		{

            InitializeComponent();

            // A null or empty originalMailbox leaves _fromOriginal false, which is how the
            // ConnectInfo constructor opts out by passing "".
            if (!String.IsNullOrEmpty(originalMailbox))
            {
                _fromOriginal = true;
            }

            Icon = icon;
			_controller = controller;
			
            InitializeStrings();

            cbSavePassword.Checked = CommonUtils.SavePasswordWhenConnecting;

		    tbHost.ContextMenuStrip = UGController.TextBoxMenu;
			tbUserName.ContextMenuStrip = UGController.TextBoxMenu;
			tbPassword.ContextMenuStrip = UGController.TextBoxMenu;
			tbMailbox.ContextMenuStrip = UGController.TextBoxMenu;

            // An original mailbox takes priority over UseImpersonationAlways, so only one of these
            // layout changes is applied.
            if (_fromOriginal)
            {
                cbUseImpersonation.Visible = false;
                Text = _formTitle;
                tbMailbox.Text = originalMailbox;
            }
            else if (_controller.UseImpersonationAlways)
            {
                cbUseImpersonation.Visible = false;
                cbUseImpersonation.Checked = true;

                // Moves the mailbox block and pushes the credentials block below tbMailbox; the
                // form grows by one label height to fit.
                tlpMailbox.Location = new Point(tlpCredentials.Left, lInfo.Top);
                tlpCredentials.Top = tbMailbox.Bottom + 4;
                Height += lMailbox.Height;

                // Renumbers the tab order so the mailbox fields come straight after tbHost and
                // before the credentials.
                lMailbox.TabIndex = tbHost.TabIndex + 1;
                tbMailbox.TabIndex = lMailbox.TabIndex + 1;
                tlpCredentials.TabIndex = tbMailbox.TabIndex + 1;
            }

            SetColors();
			SetFontSettings();
			ResizeControls();
		}

		public ConnectEsForm(UGController controller, Icon icon, string originalMailbox, string host = "")
			: this(controller, icon, originalMailbox)
		{
            // _useCurUserChecked starts true, and the designer leaves the box unchecked, so this
            // change fires cbUseCurUser_CheckedChanged and disables the username and password
            // boxes.
            cbUseCurUser.Checked = _useCurUserChecked;
			cbUseImpersonation.Checked = _useImpersonationChecked || (!_fromOriginal && _controller.UseImpersonationAlways);
			tbHost.Text = host;
			SetBtConnectState();

			// These handlers are attached only after the initial state is set, so the colors for
			// that first toggle come from cbUseCurUser_CheckedChanged instead.
			tbUserName.EnabledChanged += TextBoxOnEnabledChanged;
			tbPassword.EnabledChanged += TextBoxOnEnabledChanged;
			tbMailbox.EnabledChanged += TextBoxOnEnabledChanged;
		}

        public ConnectEsForm(UGController controller, Icon icon, ConnectInfo ci)
            : this(controller, icon, "")
        {
            ConnectAfterShown = true;
            tbHost.Text = ci.Host;
            if (String.IsNullOrEmpty(ci.Username))
            {
                cbUseCurUser.Checked = true;
            }
            else
            {
                cbUseCurUser.Checked = false;
                tbUserName.Text = ci.Username;
                // When a username is supplied, focus goes to the password box, since that is the
                // field most likely still to be filled.
                tbPassword.Focus();
            }
            // A saved password is stored encrypted and is decrypted only when present; otherwise
            // tbPassword stays empty and SetBtConnectState keeps Connect disabled.
            if(!String.IsNullOrEmpty(ci.EncryptedPassword))
                tbPassword.Text = CommonUtils.Decrypt(ci.EncryptedPassword);
            if (String.IsNullOrEmpty(ci.SourceName))
            {
                cbUseImpersonation.Checked = false;
            }
            else
            {
                cbUseImpersonation.Checked = true;
                tbMailbox.Text = ci.SourceName;
            }
            SetBtConnectState();
        }

		private void SetFontSettings()
		{
			// Keeps the current font family and replaces only the size with the shared resource
			// size.
			Font = new Font(Font.FontFamily, Resources.Common.FontSize);
		}

		private void TextBoxOnEnabledChanged(object sender, EventArgs eventArgs)
		{
			var tb = (TextBox)sender;
			SetTextBoxColor(tb);
		}

		private void SetTextBoxColor(TextBox tb)
		{
			tb.BackColor = tb.Enabled ? Resources.Colors.TextBoxBackColor : Resources.Colors.TextBoxDisabledBackColor;
		}

		private void SetColors()
		{
			BackColor = Resources.Colors.FormBackColor;
			tbHost.BackColor = Resources.Colors.TextBoxBackColor;
			tbMailbox.BackColor = Resources.Colors.TextBoxBackColor;
			btConnect.BackColor = Resources.Colors.ButtonBackColor;
			btCancel.BackColor = Resources.Colors.ButtonBackColor;
			
            ForeColor = Resources.Colors.FontColor;
			tbHost.ForeColor = Resources.Colors.FontColor;
			tbMailbox.ForeColor = Resources.Colors.FontColor;
			lInfo.LinkColor = Resources.Colors.LinkColor;
		}

		void Log(LogType type, string text)
		{
			Logger.Log(type, $"[ConnectForm]{text}", true);
		}

        private void InitializeStrings()
        {
            // The localized caption is also stored in _formTitle, so the original-mailbox branch
            // of the constructor later reuses the localized title.
            Text = _formTitle = GetString("Caption");

            lHost.Text = GetString("Host");
            lUserName.Text = GetString("UserName");
            lPassword.Text = GetString("Password");
            cbUseCurUser.Text = GetString("UseCurrentUser");
            cbUseImpersonation.Text = GetString("UseImpersonation");
            lMailbox.Text = GetString("Mailbox");
            btConnect.Text = GetString("Connect");
            btCancel.Text = GetString("Cancel");

            _exchangeImpersonationLink = GetString("ExchangeImpersonationLink");
            _linkText = GetString("Link");
            _infoText = GetString("Info");

            cbSavePassword.Text = GetString("SavePassword");

            InitInfoLable();
        }

        private string GetString(string path)
        {
            // For example, GetString("Host") reads the key
            // App/Strings/ConnectForms/ExchangeServer/Host.
            string key = String.Format("App/Strings/ConnectForms/ExchangeServer/{0}", path);
            return ProductManager.ReadResource(key);
        }

        private void InitInfoLable()
		{
			try
			{
				// After String.Format, the link text begins at the same index where {0} stood. For
				// "{0} lets you…", the link covers characters 0 up to _linkText.Length.
				int matchIndex = _infoText.IndexOf("{0}");
				if (matchIndex == -1)
				{
					lInfo.Text = _infoText;
					// Text with no placeholder is shown with an empty link area, so nothing in it
					// is clickable.
					lInfo.LinkArea = new LinkArea(0, 0);
				}
				else
				{
					lInfo.Text = String.Format(_infoText, _linkText);
					// Clearing removes the LinkArea(0, 22) set by the designer before the computed
					// range is added.
					lInfo.Links.Clear();
					if (!CommonUtils.CheckServerCoreOs())
					{
						lInfo.Links.Add(matchIndex, _linkText.Length);
					}
					else
					{
						lInfo.LinkArea = new LinkArea(0, 0);
					}
				}
			}
			catch (Exception e)
			{
				Log(LogType.SilentError, "InitInfoLable error: " + e.Message + "  " + e.StackTrace);
			}
		}

		private void ConnectEsForm_Load(object sender, EventArgs e)
		{
			// Appends spaces to the auto-sized separator label until its right edge reaches the
			// form width. The loop also stops if a space no longer widens it, and the -1 start
			// guarantees at least one pass.
			for (int width = -1; splitLabel.Location.X + splitLabel.Size.Width < Size.Width && splitLabel.Size.Width != width;)
			{
				width = splitLabel.Size.Width;
				splitLabel.Text += " ";
			}
		}

		private void btConnect_Click(object sender, EventArgs e)
		{
			var ci = new ConnectInfo { Host = tbHost.Text };
			// SourceName stays unset unless impersonation is checked or the dialog was opened for
			// an original mailbox.
			if (cbUseImpersonation.Checked || _fromOriginal)
			{
				ci.SourceName = tbMailbox.Text;
			}
			ci.UseCurrentUserCredential = cbUseCurUser.Checked;
			ci.Username = tbUserName.Text;
			ci.Password = tbPassword.Text;
            ci.InjectionType = InjectionType;
            ci.FromOriginal = _fromOriginal;
            ci.UseImpersonation = cbUseImpersonation.Checked;

			lError.Text = "";
			// The controls stay disabled until the worker either closes the form or re-enables
			// them in its failure path.
			EnableControls(false);
			Cursor = Cursors.WaitCursor;

			// The worker is STA and a background thread, so it does not keep the process alive
			// after the UI exits.
			var connThread = new Thread(ConnectToServer) { Name = "ConnectToExchangeServer" };
			connThread.SetApartmentState(ApartmentState.STA);
			connThread.IsBackground = true;
			connThread.Start(ci);
		}

		public void ConnectToServer(object obj)
		{
			try
			{
				var ci = (ConnectInfo)obj;
				// A true result closes the dialog without the OnConnected notification. In the
				// original-mailbox case it closes by setting DialogResult to OK instead of calling
				// Close.
				bool error = _controller.ConnectToServer(ref ci, false);
                
				MethodInvoker callAfterConnect;

				if (error)
				{
					if (ci.FromOriginal)
					{
						Invoke((MethodInvoker)(() => DialogResult = DialogResult.OK));
					}
					else
					{
						callAfterConnect = Close;
						if (InvokeRequired) { Invoke(callAfterConnect); } else { callAfterConnect(); }
					}
				}
				else
				{
				    // This runs on the worker thread and reads cbSavePassword there. The
				    // remembered checkbox states are updated only on this path.
				    CommonUtils.SavePasswordWhenConnecting = cbSavePassword.Checked;

					_controller.Notify(UGCommand.OnConnected, ci, "");

					_useCurUserChecked = ci.UseCurrentUserCredential;
					_useImpersonationChecked = cbUseImpersonation.Checked;
					_hostName = ci.Host;
					_userName = ci.Username;

					callAfterConnect = Close;
					if (InvokeRequired) { Invoke(callAfterConnect); } else { callAfterConnect(); }
				}

			}
			catch (Exception ex)
			{
				Log(LogType.SilentError, "ConnectToExchangeServer error: " + ex.Message + "  " + ex.StackTrace);
				// All of the error display runs on the UI thread through Invoke, because it
				// touches controls.
				MethodInvoker callAfterConnect = () =>
				{
					lError.ForeColor = Color.Red;
					var ci = (ConnectInfo)obj;
					string diag = "";
					if (ex.InnerException != null)
					{
						WebException webEx = ex.InnerException as WebException;
						if (webEx != null)
						{
							if (webEx.Response != null)
							{
								HttpWebResponse httpResp = webEx.Response as HttpWebResponse;
								if (httpResp != null)
								{
									// An HTTP 401 inside a WebException maps directly to the
									// login-error token, which skips the slower diagnostics call.
									if (httpResp.StatusCode == HttpStatusCode.Unauthorized)
									{
										diag = "@@ESDiagnostics/LoginError@@";
									}
								}
							}
						}
					}
					if (string.IsNullOrEmpty(diag)) {
						// if this is not a login error, then continue with diagnostics.
						diag = _controller.GetInjector(ci.InjectionType).GetDiagnosticsForExpert(new ConnectionParameters(ci.Host, ci.Username, ci.Password, ci.SourceName, ci.UseCurrentUserCredential, false));
					}
					
					if (diag != null)
					{
						// A parsed list contributes only its first entry's text; otherwise the raw
						// string is parsed as plain text.
						List<StringColor> listDiag = Utils.ParseListString(diag, true);
						string diag2 = String.Empty;
						if (listDiag != null)
						{
							diag2 = listDiag[0].Text;
						}
						else
						{
							diag2 = Utils.ParseString(diag, true, false);
						}
						// The greedy first group splits at the last colon that still leaves a
						// tail. For example, "a:b: host not found." becomes " host not found.",
						// with the leading space kept.
						if (Regex.IsMatch(diag2, @"(.+):(.+(\.|$))"))
						{
							Match match = Regex.Match(diag2, @"(.+):(.+(\.|$))");
							diag2 = match.Groups[2].Value;
						}

						// Messages longer than 360 characters are cut to 360 and get "..."
						// appended, which keeps the auto-sizing error label bounded.
						if (diag2.Length > 360)
						{
							diag2 = diag2.Substring(0, 360) + "...";
						}

						lError.Text = diag2;
					}
					// ResizeControls runs after the text is set, so pError grows to the label's
					// new height.
					ResizeControls();
					EnableControls(true);
					Cursor = Cursors.Default;
					Invalidate();
				};
				
                if (InvokeRequired) { Invoke(callAfterConnect); } else { callAfterConnect(); }
			}
		}

		private void EnableControls(bool state)
		{
			btConnect.Enabled = state;
			btCancel.Enabled = state;
			tbHost.Enabled = state;
			// SetTextBoxColor calls at the end keep each box's back color in step with its Enabled
			// state.
			tbMailbox.Enabled = state;

			// Very tricky! It is needed because "Credentials" textBoxes are not disabled if state == false and
			// cbUseCurUser.Checked == true. And after setting state = true (without this condition)
			// "Credentials" textBoxes will be enabled (but they must stay disabled).
			if ((!cbUseCurUser.Checked && state) || !state)
			{
				tbUserName.Enabled = state;
				tbPassword.Enabled = state;
			}
			
			cbUseCurUser.Enabled = state;
			cbUseImpersonation.Enabled = state;
		    cbSavePassword.Enabled = state;

			SetTextBoxColor(tbUserName);
			SetTextBoxColor(tbPassword);
			SetTextBoxColor(tbHost);
			SetTextBoxColor(tbMailbox);
		}

		private void ResizeControls()
		{
			// With the designer values, 10 + 13 + 4 gives 27, and adding pMain's 317 yields a
			// client height of 344.
			pError.Height = lError.Top + lError.Height + 4;

			// With tlpCredentials.Right at 246, tlpMailbox.Left becomes 276. With a width of 226,
			// the client width is 502 + 28 = 530.
			tlpMailbox.Left = tlpCredentials.Right + 30;
			int maxX = tlpMailbox.Right;

			ClientSize = new Size(maxX + tlpHost.Left, pError.Height + pMain.Height);

			lInfo.MaximumSize = new Size(tlpMailbox.Width, 0);
			lInfo.Width = tlpMailbox.Width;

			tlpHost.Width = tlpMailbox.Right - tlpHost.Left;
			// Keeps Connect a 6-pixel gap to the left of Cancel whatever width auto-sizing gives
			// it.
			btConnect.Left = btCancel.Left - 6 - btConnect.Width;
		}

		private void cbUseCurUser_CheckedChanged(object sender, EventArgs e)
		{
			if (cbUseCurUser.Checked)
			{
				tbUserName.Enabled = false;
				tbPassword.Enabled = false;
			    // Saving a password has no meaning with current Windows credentials, so that
			    // checkbox follows the credential boxes.
			    cbSavePassword.Enabled = false;
				tbUserName.BackColor = Resources.Colors.TextBoxDisabledBackColor;
				tbPassword.BackColor = Resources.Colors.TextBoxDisabledBackColor;
			}
			else
			{
				tbUserName.Enabled = true;
				tbPassword.Enabled = true;
			    cbSavePassword.Enabled = true;
				tbUserName.BackColor = Resources.Colors.TextBoxBackColor;
				tbPassword.BackColor = Resources.Colors.TextBoxBackColor;
			}
			SetBtConnectState();
		}

		private void cbUseImpersonation_CheckedChanged(object sender, EventArgs e)
		{
			// Only toggles visibility. SourceName is still taken from tbMailbox when _fromOriginal
			// is true, even while the box is hidden.
			if (cbUseImpersonation.Checked)
			{
				lMailbox.Visible = true;
				tbMailbox.Visible = true;
			}
			else
			{
				lMailbox.Visible = false;
				tbMailbox.Visible = false;
			}
		}

		private void SetBtConnectState()
		{
			// Connect needs a host, and also a username and password unless current credentials
			// are used. For example, host "srv" with the box unchecked and an empty password
			// leaves the button disabled.
			if (String.IsNullOrEmpty(tbHost.Text) || 
                (!cbUseCurUser.Checked && (String.IsNullOrEmpty(tbUserName.Text) || 
                                        String.IsNullOrEmpty(tbPassword.Text))))
			{
				btConnect.Enabled = false;
			}
			else
			{
				btConnect.Enabled = true;
			}
		}

		private void tbHost_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

		private void tbUserName_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

		private void tbPassword_TextChanged(object sender, EventArgs e)
		{
			SetBtConnectState();
		}

        private void ConnectEsForm_Shown(object sender, EventArgs e)
        {
            if (ConnectAfterShown)
            {
                // A disabled button means required fields are missing, so focus goes to the
                // password instead of connecting.
                if (btConnect.Enabled)
                {
                    btConnect.PerformClick();
                }
                else
                {
                    tbPassword.Focus();
                }
            }
           
            
        }

		private void lInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(_exchangeImpersonationLink);
			}
			catch (Exception ex)
			{
				Log(LogType.SilentError, "InfoLable_LinkClicked error: " + ex.Message + "  " + ex.StackTrace);
			}
		}

		private void pMain_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// The divider sits 10 pixels right of the credentials block. tbHost's Y is
				// relative to tlpHost, so 14 + 20 + 28 = 62 and the line runs from there down to
				// 272 − 28 = 244.
				int xPos = tlpCredentials.Right + 10;
				int minY = (tbHost.Location.Y + tbHost.Height) + 28;
				int maxY = splitLabel.Location.Y - 28;
				CommonUtils.DrawVerticalLine(e.Graphics, xPos, minY, maxY);
			}
			catch (Exception ex)
			{
				Log(LogType.SilentError, "pMain_Paint Error: " + ex.Message + " " + ex.StackTrace);
			}
		}

		private void lInfo_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// Verdana replaces the default face only when the shared check reports Asian text;
				// size and style are kept.
				var isAsian = Utils.CheckIfStringIsAsian(lInfo.Text);
				var fontName = isAsian ? "Verdana" : "Microsoft Sans Serif";
				lInfo.Font = new Font(fontName, lInfo.Font.Size, lInfo.Font.Style);
			}
			catch (Exception ex)
			{
				Log(LogType.SilentError, "Error changing font: " + ex.Message + " " + ex.StackTrace);
			}
		}
	}
}
