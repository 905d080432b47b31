/*
 * Collects a new user's name, logon name, UPN suffix and password on a wizard page, and writes
 * each edit straight into a MailboxCreator object stored in the page's Tag. Every TextChanged or
 * selection handler updates one property of that shared object, so it always holds the latest
 * input. ValidateFieldsInSeparateThread is meant to run off the UI thread and reaches every
 * control through Invoke. Each time the page becomes visible, the suffix list is reloaded from the
 * same MailboxCreator.
 */
namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using LordaRio.UI.Common;

    public class UserInformationPage: WizardPage
    {
        #region Fields

        private readonly System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.Label lbToolTip;
        private System.Windows.Forms.TextBox tbFirstName;
        private System.Windows.Forms.Label lbFirstName;
        private System.Windows.Forms.TextBox tbInitials;
        private System.Windows.Forms.Label lbInitials;
        private System.Windows.Forms.TextBox tbLastName;
        private System.Windows.Forms.Label lbLastName;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.TextBox tbUserLogonName;
        private System.Windows.Forms.Label lbUserLogonName;
        private System.Windows.Forms.Label lbUpnSuffix;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.TextBox tbConfirmPassword;
        private System.Windows.Forms.Label lbConfirmPassword;
        private System.Windows.Forms.Label lbErrorMsg;
        private ComboBox cbUpnSuffix;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Creates the MailboxCreator on first use and stores it in Tag, replacing any object there
        /// that is not one. Every handler and OnVisibleChanged go through this property, so they
        /// all share one instance.
        /// </summary>
        private injector.eswrapper.MailboxCreator Mailbox
        {
            get
            {
                var mailbox = this.Tag as injector.eswrapper.MailboxCreator;
                if (mailbox != null)
                {
                    return mailbox;
                }

                this.Tag = new injector.eswrapper.MailboxCreator();

                return (injector.eswrapper.MailboxCreator)this.Tag;
            }
        }

        #endregion Properties

        #region Methods

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.cbUpnSuffix = new ComboBox();
            this.lbErrorMsg = new Label();
            this.tbConfirmPassword = new TextBox();
            this.lbConfirmPassword = new Label();
            this.tbPassword = new TextBox();
            this.lbPassword = new Label();
            this.lbUpnSuffix = new Label();
            this.tbUserLogonName = new TextBox();
            this.lbUserLogonName = new Label();
            this.tbName = new TextBox();
            this.lbName = new Label();
            this.tbLastName = new TextBox();
            this.lbLastName = new Label();
            this.tbInitials = new TextBox();
            this.lbInitials = new Label();
            this.tbFirstName = new TextBox();
            this.lbFirstName = new Label();
            this.lbToolTip = new Label();
            this.lbTitle = new Label();
            this.SuspendLayout();
            // 
            // cbUpnSuffix
            // 
            this.cbUpnSuffix.FormattingEnabled = true;
            this.cbUpnSuffix.Location = new System.Drawing.Point(237, 170);
            this.cbUpnSuffix.Name = "cbUpnSuffix";
            this.cbUpnSuffix.Size = new System.Drawing.Size(212, 21);
            this.cbUpnSuffix.TabIndex = 15;
            this.cbUpnSuffix.SelectedIndexChanged += new System.EventHandler(this.cbUpnSuffix_SelectedIndexChanged);
            this.cbUpnSuffix.TextChanged += new System.EventHandler(this.cbUpnSuffix_TextChanged);
            // 
            // lbErrorMsg
            // 
            this.lbErrorMsg.AutoSize = true;
            this.lbErrorMsg.ForeColor = System.Drawing.Color.Red;
            this.lbErrorMsg.Location = new System.Drawing.Point(12, 40);
            this.lbErrorMsg.Name = "lbErrorMsg";
            this.lbErrorMsg.Size = new System.Drawing.Size(0, 13);
            this.lbErrorMsg.TabIndex = 25;
            // 
            // tbConfirmPassword
            // 
            this.tbConfirmPassword.Location = new System.Drawing.Point(237, 216);
            this.tbConfirmPassword.Name = "tbConfirmPassword";
            this.tbConfirmPassword.PasswordChar = '•';
            this.tbConfirmPassword.Size = new System.Drawing.Size(212, 20);
            this.tbConfirmPassword.TabIndex = 21;
            this.tbConfirmPassword.TextChanged += new System.EventHandler(this.tbConfirmPassword_TextChanged);
            // 
            // lbConfirmPassword
            // 
            this.lbConfirmPassword.AutoSize = true;
            this.lbConfirmPassword.Location = new System.Drawing.Point(234, 200);
            this.lbConfirmPassword.Name = "lbConfirmPassword";
            this.lbConfirmPassword.Size = new System.Drawing.Size(93, 13);
            this.lbConfirmPassword.TabIndex = 20;
            this.lbConfirmPassword.Text = "Confirm password:";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(15, 216);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '•';
            this.tbPassword.Size = new System.Drawing.Size(211, 20);
            this.tbPassword.TabIndex = 19;
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(12, 200);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(56, 13);
            this.lbPassword.TabIndex = 18;
            this.lbPassword.Text = "Password:";
            // 
            // lbUpnSuffix
            // 
            this.lbUpnSuffix.AutoSize = true;
            this.lbUpnSuffix.Location = new System.Drawing.Point(234, 154);
            this.lbUpnSuffix.Name = "lbUpnSuffix";
            this.lbUpnSuffix.Size = new System.Drawing.Size(62, 13);
            this.lbUpnSuffix.TabIndex = 14;
            this.lbUpnSuffix.Text = "UPN Suffix:";
            // 
            // tbUserLogonName
            // 
            this.tbUserLogonName.Location = new System.Drawing.Point(15, 170);
            this.tbUserLogonName.Name = "tbUserLogonName";
            this.tbUserLogonName.Size = new System.Drawing.Size(211, 20);
            this.tbUserLogonName.TabIndex = 13;
            this.tbUserLogonName.TextChanged += new System.EventHandler(this.tbUserLogonName_TextChanged);
            // 
            // lbUserLogonName
            // 
            this.lbUserLogonName.AutoSize = true;
            this.lbUserLogonName.Location = new System.Drawing.Point(12, 154);
            this.lbUserLogonName.Name = "lbUserLogonName";
            this.lbUserLogonName.Size = new System.Drawing.Size(195, 13);
            this.lbUserLogonName.TabIndex = 12;
            this.lbUserLogonName.Text = "User logon name (User Principal Name):";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(15, 114);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(434, 20);
            this.tbName.TabIndex = 11;
            this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.Location = new System.Drawing.Point(12, 98);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(38, 13);
            this.lbName.TabIndex = 10;
            this.lbName.Text = "Name:";
            // 
            // tbLastName
            // 
            this.tbLastName.Location = new System.Drawing.Point(278, 75);
            this.tbLastName.Name = "tbLastName";
            this.tbLastName.Size = new System.Drawing.Size(171, 20);
            this.tbLastName.TabIndex = 9;
            this.tbLastName.TextChanged += new System.EventHandler(this.tbLastName_TextChanged);
            // 
            // lbLastName
            // 
            this.lbLastName.AutoSize = true;
            this.lbLastName.Location = new System.Drawing.Point(275, 59);
            this.lbLastName.Name = "lbLastName";
            this.lbLastName.Size = new System.Drawing.Size(59, 13);
            this.lbLastName.TabIndex = 8;
            this.lbLastName.Text = "Last name:";
            // 
            // tbInitials
            // 
            this.tbInitials.Location = new System.Drawing.Point(169, 75);
            this.tbInitials.Name = "tbInitials";
            this.tbInitials.Size = new System.Drawing.Size(103, 20);
            this.tbInitials.TabIndex = 7;
            this.tbInitials.TextChanged += new System.EventHandler(this.tbInitials_TextChanged);
            // 
            // lbInitials
            // 
            this.lbInitials.AutoSize = true;
            this.lbInitials.Location = new System.Drawing.Point(166, 59);
            this.lbInitials.Name = "lbInitials";
            this.lbInitials.Size = new System.Drawing.Size(39, 13);
            this.lbInitials.TabIndex = 6;
            this.lbInitials.Text = "Initials:";
            // 
            // tbFirstName
            // 
            this.tbFirstName.Location = new System.Drawing.Point(15, 75);
            this.tbFirstName.Name = "tbFirstName";
            this.tbFirstName.Size = new System.Drawing.Size(148, 20);
            this.tbFirstName.TabIndex = 5;
            this.tbFirstName.TextChanged += new System.EventHandler(this.teFirstName_TextChanged);
            // 
            // lbFirstName
            // 
            this.lbFirstName.AutoSize = true;
            this.lbFirstName.Location = new System.Drawing.Point(12, 59);
            this.lbFirstName.Name = "lbFirstName";
            this.lbFirstName.Size = new System.Drawing.Size(58, 13);
            this.lbFirstName.TabIndex = 4;
            this.lbFirstName.Text = "First name:";
            // 
            // lbToolTip
            // 
            this.lbToolTip.AutoSize = true;
            this.lbToolTip.Location = new System.Drawing.Point(12, 22);
            this.lbToolTip.Name = "lbToolTip";
            this.lbToolTip.Size = new System.Drawing.Size(222, 13);
            this.lbToolTip.TabIndex = 1;
            this.lbToolTip.Text = "Enter the user name and account information.";
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.Location = new System.Drawing.Point(12, 4);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(112, 17);
            this.lbTitle.TabIndex = 0;
            this.lbTitle.Text = "User Information";
            // 
            // UserInformationPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.cbUpnSuffix);
            this.Controls.Add(this.lbErrorMsg);
            this.Controls.Add(this.tbConfirmPassword);
            this.Controls.Add(this.lbConfirmPassword);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lbPassword);
            this.Controls.Add(this.lbUpnSuffix);
            this.Controls.Add(this.tbUserLogonName);
            this.Controls.Add(this.lbUserLogonName);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lbName);
            this.Controls.Add(this.tbLastName);
            this.Controls.Add(this.lbLastName);
            this.Controls.Add(this.tbInitials);
            this.Controls.Add(this.lbInitials);
            this.Controls.Add(this.tbFirstName);
            this.Controls.Add(this.lbFirstName);
            this.Controls.Add(this.lbToolTip);
            this.Controls.Add(this.lbTitle);
            this.Name = "UserInformationPage";
            this.Size = new System.Drawing.Size(465, 254);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code

        /// <summary>
        /// InitializeStrings must follow InitializeComponent, because it overwrites the designer
        /// label texts and needs the labels to exist. All the entry controls then share one context
        /// menu.
        /// </summary>
        public UserInformationPage()
        {
            InitializeComponent();
            InitializeStrings();

            tbName.ContextMenuStrip = UGController.TextBoxMenu;
            tbConfirmPassword.ContextMenuStrip = UGController.TextBoxMenu;
            tbFirstName.ContextMenuStrip = UGController.TextBoxMenu;
            tbInitials.ContextMenuStrip = UGController.TextBoxMenu;
            tbLastName.ContextMenuStrip = UGController.TextBoxMenu;
            tbUserLogonName.ContextMenuStrip = UGController.TextBoxMenu;
            tbPassword.ContextMenuStrip = UGController.TextBoxMenu;
            cbUpnSuffix.ContextMenuStrip = UGController.TextBoxMenu;
        }

        private void InitializeStrings()
        {
            lbTitle.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/Title");
            lbToolTip.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/ToolTip");

            lbFirstName.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/FirstName");
            lbInitials.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/Initials");
            lbLastName.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/LastName");
            lbName.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/Name");
            lbUserLogonName.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/UserLogonName");
            lbUpnSuffix.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/UPNSuffix");
            lbPassword.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/Password");
            lbConfirmPassword.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/UserInformationPage/ConfirmPassword");
        }

        /// <summary>
        /// Invoke blocks until the UI thread has run the delegate, so isEmpty and mismatch are set
        /// before they are tested. Fields are checked in the listed order, and the first blank one,
        /// including one holding only spaces, stops validation with a message. First name, initials
        /// and last name are not required.
        /// </summary>
        public override bool ValidateFieldsInSeparateThread()
        {
            var fieldsToValidate = new Control[]
            {
                this.tbName, this.tbUserLogonName, this.cbUpnSuffix, this.tbPassword, this.tbConfirmPassword
            };

            foreach (var field in fieldsToValidate)
            {
                var isEmpty = false;
                this.Invoke(new MethodInvoker(() =>
                {
                    isEmpty = string.IsNullOrEmpty(field.Text.Trim());
                }));

                if (field is TextBox || field is ComboBox)
                {
                    if (isEmpty)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            this.lbErrorMsg.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/NotAllFieldsAreFilled");
                        }));
                        return false;
                    }
                }
            }

            var mismatch = false;
            // The comparison is exact and case-sensitive, with no trimming.
            this.Invoke(new MethodInvoker(() => mismatch = this.tbPassword.Text != this.tbConfirmPassword.Text));
            if (mismatch)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.lbErrorMsg.Text = ProductManager.ReadResource("App/Strings/CreatingMailbox/Messages/PasswordsDoNotMatch");
                }));
                return false;
            }

            // A successful check clears any message left by an earlier failed attempt.
            this.Invoke(new MethodInvoker(() =>
            {
                this.lbErrorMsg.Text = string.Empty;
            }));

            return true;
        }

        #region Event handlers

        /// <summary>
        /// Setting tbName.Text raises tbName_TextChanged, which copies the combined name into
        /// Mailbox.Name. For example, first name "Ann" with an empty last name gives "Ann". Any
        /// manual edit to Name is overwritten at the next first- or last-name change.
        /// </summary>
        private void teFirstName_TextChanged(object sender, EventArgs e)
        {
            Mailbox.FirstName = this.tbFirstName.Text;
            this.tbName.Text = (this.tbFirstName.Text + " " + this.tbLastName.Text).Trim();
        }

        private void tbLastName_TextChanged(object sender, EventArgs e)
        {
            Mailbox.LastName = this.tbLastName.Text;
            this.tbName.Text = (this.tbFirstName.Text + " " + this.tbLastName.Text).Trim();
        }

        private void tbInitials_TextChanged(object sender, EventArgs e)
        {
            Mailbox.Initials = this.tbInitials.Text;
        }

        private void tbName_TextChanged(object sender, EventArgs e)
        {
            Mailbox.Name = this.tbName.Text;
        }

        private void tbUserLogonName_TextChanged(object sender, EventArgs e)
        {
            Mailbox.UserLogonName = this.tbUserLogonName.Text;
        }

        /// <summary>
        /// The password is stored only while both boxes match; otherwise it is empty. For example,
        /// "abc" against "ab" stores "", and typing the final "c" stores "abc". Both handlers are
        /// needed because either box may be edited last.
        /// </summary>
        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            Mailbox.Password = this.tbPassword.Text == this.tbConfirmPassword.Text ? this.tbPassword.Text : string.Empty;
        }

        private void tbConfirmPassword_TextChanged(object sender, EventArgs e)
        {
            Mailbox.Password = this.tbPassword.Text == this.tbConfirmPassword.Text ? this.tbPassword.Text : string.Empty;
        }

        private void cbUpnSuffix_SelectedIndexChanged(object sender, EventArgs e)
        {
            Mailbox.UpnSuffix = this.cbUpnSuffix.Text.TrimStart('@');
        }

        private void cbUpnSuffix_TextChanged(object sender, EventArgs e)
        {
            Mailbox.UpnSuffix = this.cbUpnSuffix.Text.TrimStart('@');
        }

        /// <summary>
        /// The list is refreshed only when the handle exists and a suffix list is available. The
        /// earlier text is kept if it exactly matches an item, otherwise the first item is
        /// selected. Setting SelectedIndex raises the handlers that update Mailbox.UpnSuffix.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.IsHandleCreated && this.Visible && Mailbox.UpnSuffixesList != null)
            {
                var previousSuffix = cbUpnSuffix.Text;
                cbUpnSuffix.Items.Clear();
                cbUpnSuffix.Items.AddRange(Mailbox.UpnSuffixesList.ToArray());
                if (cbUpnSuffix.Items.Count > 0)
                {
                    var previousIndex = cbUpnSuffix.FindStringExact(previousSuffix);
                    cbUpnSuffix.SelectedIndex = previousIndex >= 0 ? previousIndex : 0;
                }
            }
            base.OnVisibleChanged(e);
        }

        #endregion Event handlers

        #endregion Methods
    }
}
