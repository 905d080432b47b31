using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.UI.Common;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Asks the password of a password-protected PST file; the controller reopens the file with it.
    /// </summary>
    public class RequestPasswordForm : Form
    {
        private Label lText;
        private Label lPassword;
        private TextBox tbPassword;
        private Label lError;
        private Button btOk;
        private Button btCancel;

        public RequestPasswordForm(UGController controller, Icon icon)
        {
            InitializeComponent();
            Icon = icon;
            tbPassword.ContextMenuStrip = UGController.TextBoxMenu;

            Text = GetString("Caption");
            lText.Text = string.Format(GetString("Text"), System.IO.Path.GetFileName(controller.FileName ?? ""));
            lPassword.Text = GetString("Password");
            btOk.Text = Resources.Dialogs.Ok;
            btCancel.Text = Resources.Dialogs.Cancel;

            BackColor = Resources.Colors.FormBackColor;
            ForeColor = Resources.Colors.FontColor;
            tbPassword.BackColor = Resources.Colors.TextBoxBackColor;
            btOk.BackColor = btCancel.BackColor = Resources.Colors.ButtonBackColor;
        }

        public string Password
        {
            get { return tbPassword.Text; }
        }

        public void ShowIncorrectPasswordMsg()
        {
            lError.Text = GetString("IncorrectPassword");
        }

        private static string GetString(string path)
        {
            return ProductManager.ReadResource("App/Strings/RequestPasswordForm/" + path);
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            btOk.Enabled = tbPassword.Text.Length > 0;
        }

        private void InitializeComponent()
        {
            lText = new Label { AutoSize = true, MaximumSize = new Size(330, 0), Location = new Point(12, 12) };
            lPassword = new Label { AutoSize = true, Location = new Point(12, 56) };
            tbPassword = new TextBox { Location = new Point(12, 74), Size = new Size(330, 20), UseSystemPasswordChar = true, TabIndex = 0 };
            tbPassword.TextChanged += tbPassword_TextChanged;
            lError = new Label { AutoSize = true, ForeColor = Color.Red, Location = new Point(12, 100) };
            btOk = new Button { DialogResult = DialogResult.OK, Enabled = false, Location = new Point(186, 124), Size = new Size(75, 23), TabIndex = 1 };
            btCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(267, 124), Size = new Size(75, 23), TabIndex = 2 };

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(354, 159);
            Controls.AddRange(new Control[] { lText, lPassword, tbPassword, lError, btOk, btCancel });
            AcceptButton = btOk;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Name = "RequestPasswordForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
