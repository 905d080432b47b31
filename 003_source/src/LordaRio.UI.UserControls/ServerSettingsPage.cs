/*
 * Wizard page that collects a server host, user name and password for creating a mailbox and
 * checks them against the server. Each text box's change handler copies its value into a
 * MailboxCreator kept in the control's Tag. ValidateFieldsInSeparateThread later reads those
 * values from there, so the Tag object is the state shared between editing and validation. When
 * the page is built with a controller, loading it starts a background lookup that fills an empty
 * host box with a default server.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.UI.Common;
using injector.eswrapper;

namespace LordaRio.UI.UserControls
{
    public partial class ServerSettingsPage : WizardPage
    {
        /// <summary>
        /// Creates the MailboxCreator on first use and stores it in Tag, so every later access
        /// returns the same object; a Tag of another type is replaced.
        /// </summary>
        private MailboxCreator Mailbox
        {
            get
            {
                var mailbox = Tag as MailboxCreator;
                if (mailbox != null)
                    return mailbox;

                Tag = new MailboxCreator();
                return (MailboxCreator)Tag;
            }
        }

        private readonly UGController _controller;
        private string _defaultEsServer = "";

        public ServerSettingsPage(UGController controller)
        {
            InitializeComponent();
            InitializeStrings();

            _controller = controller;
            tbHost.ContextMenuStrip = UGController.TextBoxMenu;
            tbPassword.ContextMenuStrip = UGController.TextBoxMenu;
            tbUserName.ContextMenuStrip = UGController.TextBoxMenu;
        }

        private void GetHost()
        {
            // Runs off the UI thread and writes to tbHost through Invoke, only if the user has not
            // typed a host yet. Any failure, including an empty server list making [0] throw, is
            // swallowed, so the host box just stays as it is.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    if (_controller != null && _controller.EsInjector != null)
                    {
                        _defaultEsServer = _controller.EsInjector.GetCasServers()[0] ?? "";
                        if (!string.IsNullOrEmpty(_defaultEsServer) && !IsDisposed)
                        {
                            Invoke(new MethodInvoker(() =>
                            {
                                if (string.IsNullOrEmpty(tbHost.Text))
                                {
                                    tbHost.Text = _defaultEsServer;
                                }
                            }));
                        }
                    }
                }
                catch (EswException)
                { }
                catch (Exception)
                { }
            }
            ) { IsBackground = true };

            thread.Start();
        }

        /// <summary>
        /// Prefills the fields; no controller is stored here, so GetHost on load finds _controller
        /// null and does nothing.
        /// </summary>
        public ServerSettingsPage(string server, string userDomain, string user, string password)
        {
            InitializeComponent();
            InitializeStrings();

            tbHost.Text = server;
            // A domain "corp" and user "bob" give "corp\bob"; an empty domain leaves just the user
            // name.
            tbUserName.Text = string.IsNullOrEmpty(userDomain) ? user : userDomain + "\\" + user;
            tbPassword.Text = password;
        }

        private void InitializeStrings()
        {
            lbTitle.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/ServerSettingsPage/Title");
            lbToolTip.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/ServerSettingsPage/ToolTip");

            lbHost.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/ServerSettingsPage/Host");
            lbUserName.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/ServerSettingsPage/UserName");
            lbPassword.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/ServerSettingsPage/Password");
        }

        /// <summary>
        /// Expected to run on a worker thread, so each read of control text and each write of
        /// lbErrorMsg goes through Invoke. Returns false at the first field that is empty after
        /// trimming, before the server is contacted.
        /// </summary>
        public override bool ValidateFieldsInSeparateThread()
        {
            List<Control> checkList = new List<Control> { tbHost, tbUserName, tbPassword };

            foreach (var item in checkList)
            {
                bool isEmpty = false;
                Invoke(new MethodInvoker(() => isEmpty = string.IsNullOrEmpty(item.Text.Trim())));
                if ((item is TextBox) || (item is ComboBox))
                {
                    if (isEmpty)
                    {
                        Invoke(new MethodInvoker(() => lbErrorMsg.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/NotAllFieldsAreFilled")));
                        return false;
                    }
                }
            }

            bool exchangeServerAvailable = true;
            // Uses the values the TextChanged handlers stored in Mailbox, where an empty user name
            // or password arrives as null; the call reports reachability through the ref flag.
            Mailbox.LoadMailboxSettingsLists(Mailbox.Server,
                                                 Mailbox.ServerUserName,
                                                 Mailbox.ServerPassword,
                                                 ref exchangeServerAvailable);

            if (!exchangeServerAvailable)
            {
                Invoke(new MethodInvoker(() => lbErrorMsg.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/ExchangeServerUnavailable")));
                return false;
            }

            // Clears any error left by an earlier failed attempt.
            Invoke(new MethodInvoker(() => lbErrorMsg.Text = string.Empty));
            return true;
        }

        #region Event Handlers

        private void tbHost_TextChanged(object sender, EventArgs e)
        {
            Mailbox.Server = tbHost.Text;
        }

        private void tbUserName_TextChanged(object sender, EventArgs e)
        {
            Mailbox.ServerUserName = tbUserName.Text == "" ? null : tbUserName.Text;
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            Mailbox.ServerPassword = tbPassword.Text == "" ? null : tbPassword.Text;
        }

        private void ServerSettingsPage_Load(object sender, EventArgs e)
        {
            GetHost();
        }

        #endregion
    }
}
