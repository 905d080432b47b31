using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LordaRio.Protection;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace LordaRio.LicenseManager
{
    /// <summary>
    /// The pages of the licence manager wizard (mode, account, key, activation code, confirmation) and the work behind them.
    /// </summary>
    public class PanelsOrlm
    {
        private const string StringsPath = "App/Strings/LicenseManager/";

        public WebBrowser WHeader;
        public WebBrowser WMessages;
        public Panel pFooter;
        public Button pFooter_bHelp;
        public Button pFooter_bCancel;
        public Button pFooter_bPrevious;
        public Button pFooter_bNext;
        public Panel pMode;
        public Panel pAuthentication;
        public Panel pKey;
        public Panel pCode;
        public Panel pConfirmation;

        private readonly List<KeyValuePair<Control, string>> _texts = new List<KeyValuePair<Control, string>>();
        private readonly RadioButton _rbActivate = new RadioButton { Checked = true };
        private readonly RadioButton _rbDeactivate = new RadioButton();
        private readonly TextBox _tbLogin = new TextBox();
        private readonly TextBox _tbPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _tbKey = new TextBox();
        private readonly TextBox _tbName = new TextBox();
        private readonly TextBox _tbCompany = new TextBox();
        private readonly RadioButton _rbOnline = new RadioButton { Checked = true };
        private readonly RadioButton _rbOffline = new RadioButton();
        private readonly TextBox _tbCodeKey = new TextBox { ReadOnly = true };
        private readonly TextBox _tbHid = new TextBox { ReadOnly = true };
        private readonly TextBox _tbCode = new TextBox { Multiline = true, Height = 60 };
        private readonly TextBox _tbResultKey = new TextBox { ReadOnly = true };

        private Wizard _wizard;
        private IKey _keyWorker;
        private NotificationMessage _result;

        private class FooterButton : Button
        {
            public void RaiseClick()
            {
                OnClick(EventArgs.Empty);
            }
        }

        public PanelsOrlm()
        {
            if (!CommonUtils.CheckServerCoreOs())
            {
                WHeader = new UGWebBrowser();
                WMessages = new UGWebBrowser();
            }

            pFooter = new FlowLayoutPanel { Name = "pFooter", Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 6, 10, 0) };
            pFooter_bCancel = AddButton("Buttons/Cancel");
            pFooter_bNext = AddButton("Buttons/Next");
            pFooter_bPrevious = AddButton("Buttons/Previous");
            pFooter_bHelp = AddButton("Buttons/Help");

            pMode = NewPage("pMode", WithText(_rbActivate, "Panels/Mode/Activate"), WithText(_rbDeactivate, "Panels/Mode/Deactivate"));
            pAuthentication = NewPage("pAuthentication", NewLabel("Panels/RMCAuthentication/Login"), _tbLogin,
                                      NewLabel("Panels/RMCAuthentication/Password"), _tbPassword);
            pKey = NewPage("pKey", NewLabel("Panels/Key/Key"), _tbKey, NewLabel("Panels/Key/Name"), _tbName,
                           NewLabel("Panels/Key/Company"), _tbCompany, WithText(_rbOnline, "Panels/Key/Online"), WithText(_rbOffline, "Panels/Key/Offline"));
            pCode = NewPage("pCode", NewLabel("Panels/Key/Key"), _tbCodeKey, NewLabel("Panels/Code/Hid"), _tbHid,
                            NewLabel("Panels/Code/ActivationCode"), _tbCode);
            pConfirmation = NewPage("pConfirmation", NewLabel("Panels/Key/Key"), _tbResultKey);

            _rbDeactivate.CheckedChanged += (s, e) => SetActivation(!_rbDeactivate.Checked);
            _rbOffline.CheckedChanged += (s, e) => ShowCodePage();
        }

        public void InitializeStrings()
        {
            foreach (var text in _texts)
            {
                text.Key.Text = ProductManager.ReadResource(StringsPath + text.Value);
            }
        }

        public void Init(Wizard wizard, IKey key, LaunchLmParams par)
        {
            _keyWorker = key;
            _wizard = wizard;
            if (wizard == null)
            {
                return;
            }

            _rbOnline.Visible = _rbOffline.Visible = ProductManager.ShowActivationMethod;
            _rbDeactivate.Checked = (par & (LaunchLmParams.Deactivate | LaunchLmParams.LimitDeactivate)) != 0;
            SetActivation(!_rbDeactivate.Checked);
            wizard.BNext.Click += bNext_Click;
            foreach (Control page in new Control[] { pMode, pAuthentication, pKey, pCode, pConfirmation })
            {
                page.VisibleChanged += (s, e) => _wizard.OnPageChange();
            }
        }

        /// <summary>
        /// Asks the account server for this computer's key and activation code, checks them and stores them.
        /// </summary>
        public bool GetAndCheckKeyFromRmc(string login, string password, ref string error)
        {
            try
            {
                string body = string.Format("login={0}&password={1}&product={2}&hid={3}", Uri.EscapeDataString(login),
                                            Uri.EscapeDataString(password), ProductManager.InternalProductHandle, _keyWorker.GenerateHID());
                byte[] data = Encoding.UTF8.GetBytes(body);
                WebRequest request = WebRequest.Create(ProductManager.ReadResource("Options/RMCServerUrl"));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                string[] reply;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    reply = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }

                int[] products = new int[128];
                if (_keyWorker.CheckKeyBytes(ProductManager.InternalProductHandle, reply[0], ProductManager.GetDateTime(), ref products, ref error) != KeyErrors.Ok)
                {
                    return false;
                }
                if (_keyWorker.CheckActivation(reply[0], reply[1]) != 0)
                {
                    error = ProductManager.ReadResource(StringsPath + "Panels/Confirmation/WrongCode");
                    return false;
                }
                return _keyWorker.SaveActivationInfo(products, false, reply[0], reply[1], login, "", password);
            }
            catch (WebException ex)
            {
                error = ex.Response == null ? ex.Message : new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            Log(LogType.Error, "Account server: " + error);
            return false;
        }

        private void bNext_Click(object sender, EventArgs e)
        {
            Control page = _wizard.Currentpage.Controls;
            try
            {
                if (page == pAuthentication)
                {
                    string error = null;
                    Done(GetAndCheckKeyFromRmc(_tbLogin.Text, _tbPassword.Text, ref error), error);
                }
                else if (page == pKey && _wizard.GetPage(pCode).Visible)
                {
                    _tbCodeKey.Text = _tbKey.Text.Trim();
                    _tbHid.Text = _keyWorker.GenerateHID();
                }
                else if (page == pKey)
                {
                    Commit();
                }
                else if (page == pCode)
                {
                    CheckCode();
                }
                else if (page == pConfirmation)
                {
                    _wizard.Result.Ended = true;
                    ((FooterButton)pFooter_bCancel).RaiseClick();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, ex.ToString());
                Done(false, ex.Message);
            }
        }

        private void Commit()
        {
            bool activate = _wizard.Result.Activation;
            string key = _tbKey.Text.Trim();
            string error = null;
            byte[] response = new byte[0];
            _wizard.SetWaitCursor(true);
            int res = _keyWorker.CommitActivation(ProductManager.InternalProductHandle, key, activate, ProductManager.GetDateTime(), ref response, ref error);
            _wizard.SetWaitCursor(false);
            if (res == 0)
            {
                int[] products = new int[128];
                _keyWorker.CheckKeyBytes(ProductManager.InternalProductHandle, key, ProductManager.GetDateTime(), ref products, ref error);
                _keyWorker.SaveActivationInfo(products, !activate, key, Encoding.ASCII.GetString(response).TrimEnd('\0'), _tbName.Text, _tbCompany.Text, "");
                if (!activate)
                {
                    _keyWorker.RemoveKey(ProductManager.InternalProductHandle);
                }
            }
            Done(res == 0, error);
        }

        private void CheckCode()
        {
            string key = _tbKey.Text.Trim();
            string code = _tbCode.Text.Trim();
            if (_keyWorker.CheckActivation(key, code) != 0)
            {
                Done(false, ProductManager.ReadResource(StringsPath + "Panels/Confirmation/WrongCode"));
                return;
            }

            string error = null;
            int[] products = new int[128];
            bool ok = _keyWorker.CheckKeyBytes(ProductManager.InternalProductHandle, key, ProductManager.GetDateTime(), ref products, ref error) == KeyErrors.Ok;
            if (ok)
            {
                _keyWorker.SaveActivationInfo(products, false, key, code, _tbName.Text, _tbCompany.Text, "");
            }
            Done(ok, error);
        }

        private void Done(bool success, string error)
        {
            string action = _wizard.Result.Activation ? "Activation" : "Deactivation";
            string text = ProductManager.ReadResource(StringsPath + "Panels/Confirmation/" + action + (success ? "Success" : "Failed"));
            _wizard.Result.WizardStatus = success ? WizardStatus.Success : WizardStatus.Running;
            _tbResultKey.Text = _tbKey.Text.Trim();
            Wizard.Page confirmation = _wizard.GetPage(pConfirmation);
            confirmation.RemoveMessage(_result);
            _result = confirmation.AddMessage(success ? NotificationMessage.MessageTypes.Info : NotificationMessage.MessageTypes.Error,
                                              string.Format(text, error), false);
            Log(success ? LogType.Info : LogType.Error, _result.Message);
        }

        private void SetActivation(bool activate)
        {
            if (_wizard == null)
            {
                return;
            }
            _wizard.Result.Activation = activate;
            _tbKey.ReadOnly = !activate;
            _tbKey.Text = activate ? "" : _keyWorker.DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault("User/Activation/Key", ""));
            _tbName.Enabled = _tbCompany.Enabled = _rbOnline.Enabled = _rbOffline.Enabled = activate;
            ShowCodePage();
        }

        private void ShowCodePage()
        {
            Wizard.Page code = _wizard == null ? null : _wizard.GetPage(pCode);
            if (code == null)
            {
                return;
            }
            code.Visible = _wizard.Result.Activation && _rbOffline.Checked;
            _wizard.OnPageChange();
            _wizard.DrawHeader();
        }

        private Button AddButton(string textPath)
        {
            var button = new FooterButton { AutoSize = true, MinimumSize = new Size(82, 26) };
            pFooter.Controls.Add(WithText(button, textPath));
            return button;
        }

        private Control NewLabel(string textPath)
        {
            return WithText(new Label { AutoSize = true }, textPath);
        }

        private Control WithText(Control control, string textPath)
        {
            _texts.Add(new KeyValuePair<Control, string>(control, textPath));
            return control;
        }

        private static Panel NewPage(string name, params Control[] controls)
        {
            var page = new Panel { Name = name, BackColor = SystemColors.Window, Visible = false };
            int top = 10;
            foreach (Control control in controls)
            {
                control.Left = 17;
                control.Top = top;
                if (!(control is Label))
                {
                    control.Width = 420;
                }
                page.Controls.Add(control);
                top += control.Height + 4;
            }
            return page;
        }

        private static void Log(LogType type, string text)
        {
            Logger.Log(type, "[LicenseManager]" + text, false);
        }
    }
}
