using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;
using injector.eswrapper;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Wizard that creates a mailbox on Exchange Server: server and credentials, then the user; both pages fill one
    /// MailboxCreator, which runs New-Mailbox.
    /// </summary>
    public class CreateMailboxForm : Form
    {
        private readonly UGController _controller;
        private readonly MailboxCreator _mailbox = new MailboxCreator();
        private readonly WizardPage[] _pages;
        private int _pageIndex;

        private Panel pPage;
        private Label lError;
        private Button btBack;
        private Button btNext;
        private Button btCancel;

        public CreateMailboxForm(UGController controller, Icon icon)
        {
            InitializeComponent();
            _controller = controller;
            Icon = icon;
            _pages = new WizardPage[] { new ServerSettingsPage(controller), new UserInformationPage() };
            foreach (var page in _pages)
            {
                page.Tag = _mailbox;
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                pPage.Controls.Add(page);
            }
            Text = GetString("Caption");
            btBack.Text = GetString("Back");
            btCancel.Text = Resources.Dialogs.Cancel;
            BackColor = Resources.Colors.FormBackColor;
            ForeColor = Resources.Colors.FontColor;
            btBack.BackColor = btNext.BackColor = btCancel.BackColor = Resources.Colors.ButtonBackColor;
            ShowPage(0);
        }

        private static string GetString(string path)
        {
            return ProductManager.ReadResource("App/Strings/CreatingMailbox/" + path);
        }

        private bool IsLastPage
        {
            get { return _pageIndex == _pages.Length - 1; }
        }

        private void ShowPage(int index)
        {
            _pages[_pageIndex].Visible = false;
            _pageIndex = index;
            _pages[_pageIndex].Visible = true;
            btBack.Enabled = _pageIndex > 0;
            btNext.Text = GetString(IsLastPage ? "Create" : "Next");
        }

        private void EnableControls(bool enabled)
        {
            Cursor = enabled ? Cursors.Default : Cursors.WaitCursor;
            _pages[_pageIndex].EnabledControls(enabled);
            btNext.Enabled = btCancel.Enabled = enabled;
            btBack.Enabled = enabled && _pageIndex > 0;
        }

        private void btBack_Click(object sender, EventArgs e)
        {
            lError.Text = "";
            ShowPage(_pageIndex - 1);
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            lError.Text = "";
            EnableControls(false);
            var page = _pages[_pageIndex];
            var last = IsLastPage;
            var thread = new Thread(() =>
            {
                string error = null;
                var valid = page.ValidateFieldsInSeparateThread();
                var created = valid && last && CreateMailbox(out error);
                Invoke(new MethodInvoker(() =>
                {
                    EnableControls(true);
                    if (created)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else if (valid && !last)
                        ShowPage(_pageIndex + 1);
                    else if (error != null)
                        lError.Text = error;
                }));
            }) { Name = "CreateMailbox", IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private bool CreateMailbox(out string error)
        {
            _mailbox.Alias = _mailbox.UserLogonName;
            foreach (var database in _mailbox.GetMailboxDatabases(_mailbox.Server, _mailbox.ServerUserName, _mailbox.ServerPassword))
            {
                if (database.IsMounted)
                {
                    _mailbox.Database = database.Name;
                    break;
                }
            }
            _controller.Notify(UGCommand.SetCreateMailboxStatus);
            IPAddress address;
            var created = IPAddress.TryParse(_mailbox.Server, out address)
                ? _mailbox.CreateMailboxByIp(_mailbox.ServerUserName, _mailbox.ServerPassword, _mailbox.Server, out error)
                : _mailbox.CreateMailboxByName(_mailbox.ServerUserName, _mailbox.ServerPassword, _mailbox.Server, out error);
            _controller.SetStatus(StatusMessagePriority.MP_NORMAL, Resources.UGStatusBar.ReadyText, -1, -1);
            var message = created
                ? string.Format(GetString("Messages/MailboxCreated"), _mailbox.Name)
                : string.Format(GetString("Messages/MailboxNotCreated"), _mailbox.Name, error);
            _controller.Notify(UGCommand.AddMessage, new NotificationMessage(created ? NotificationMessage.MessageTypes.Info : NotificationMessage.MessageTypes.Error, message));
            if (!created)
                error = message;
            return created;
        }

        private void InitializeComponent()
        {
            pPage = new Panel { Location = new Point(0, 0), Size = new Size(465, 254) };
            lError = new Label { AutoSize = true, MaximumSize = new Size(440, 0), ForeColor = Color.Red, Location = new Point(12, 258) };
            btBack = new Button { Location = new Point(212, 292), Size = new Size(75, 23), TabIndex = 1 };
            btNext = new Button { Location = new Point(293, 292), Size = new Size(75, 23), TabIndex = 2 };
            btCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(378, 292), Size = new Size(75, 23), TabIndex = 3 };
            btBack.Click += btBack_Click;
            btNext.Click += btNext_Click;

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(465, 327);
            Controls.AddRange(new Control[] { pPage, lError, btBack, btNext, btCancel });
            AcceptButton = btNext;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "CreateMailboxForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
