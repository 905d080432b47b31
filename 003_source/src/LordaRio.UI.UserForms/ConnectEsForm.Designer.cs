namespace LordaRio.UI.UserForms {
    partial class ConnectEsForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectEsForm));
            this.lHost = new System.Windows.Forms.Label();
            this.lMailbox = new System.Windows.Forms.Label();
            this.lUserName = new System.Windows.Forms.Label();
            this.lPassword = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.tbMailbox = new System.Windows.Forms.TextBox();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.btConnect = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.splitLabel = new System.Windows.Forms.Label();
            this.lError = new System.Windows.Forms.Label();
            this.cbUseCurUser = new System.Windows.Forms.CheckBox();
            this.cbUseImpersonation = new System.Windows.Forms.CheckBox();
            this.lInfo = new System.Windows.Forms.LinkLabel();
            this.cbSavePassword = new System.Windows.Forms.CheckBox();
            this.pError = new System.Windows.Forms.Panel();
            this.pMain = new System.Windows.Forms.Panel();
            this.tlpMailbox = new System.Windows.Forms.TableLayoutPanel();
            this.tlpHost = new System.Windows.Forms.TableLayoutPanel();
            this.tlpCredentials = new System.Windows.Forms.TableLayoutPanel();
            this.pError.SuspendLayout();
            this.pMain.SuspendLayout();
            this.tlpMailbox.SuspendLayout();
            this.tlpHost.SuspendLayout();
            this.tlpCredentials.SuspendLayout();
            this.SuspendLayout();
            // 
            // lHost
            // 
            this.lHost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lHost.AutoSize = true;
            this.lHost.Location = new System.Drawing.Point(3, 0);
            this.lHost.Name = "lHost";
            this.lHost.Size = new System.Drawing.Size(194, 13);
            this.lHost.TabIndex = 0;
            this.lHost.Text = "&Host (ex.: contoso.com or 192.168.0.5):";
            // 
            // lMailbox
            // 
            this.lMailbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lMailbox.AutoSize = true;
            this.lMailbox.Location = new System.Drawing.Point(0, 90);
            this.lMailbox.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.lMailbox.MaximumSize = new System.Drawing.Size(220, 0);
            this.lMailbox.Name = "lMailbox";
            this.lMailbox.Size = new System.Drawing.Size(220, 26);
            this.lMailbox.TabIndex = 0;
            this.lMailbox.Text = "Mailbox Owner SMTP Add&ress \r\n(ex.: user1@contoso.com):";
            this.lMailbox.Visible = false;
            // 
            // lUserName
            // 
            this.lUserName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lUserName.AutoSize = true;
            this.lUserName.Location = new System.Drawing.Point(3, 33);
            this.lUserName.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.lUserName.Name = "lUserName";
            this.lUserName.Size = new System.Drawing.Size(151, 13);
            this.lUserName.TabIndex = 1;
            this.lUserName.Text = "User L&ogon Name (ex.: user1):";
            // 
            // lPassword
            // 
            this.lPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(3, 82);
            this.lPassword.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(56, 13);
            this.lPassword.TabIndex = 3;
            this.lPassword.Text = "&Password:";
            // 
            // tbHost
            // 
            this.tbHost.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbHost.Location = new System.Drawing.Point(3, 14);
            this.tbHost.Margin = new System.Windows.Forms.Padding(3, 1, 0, 1);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(470, 20);
            this.tbHost.TabIndex = 1;
            this.tbHost.TextChanged += new System.EventHandler(this.tbHost_TextChanged);
            // 
            // tbMailbox
            // 
            this.tbMailbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbMailbox.Location = new System.Drawing.Point(0, 120);
            this.tbMailbox.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.tbMailbox.Name = "tbMailbox";
            this.tbMailbox.Size = new System.Drawing.Size(226, 20);
            this.tbMailbox.TabIndex = 1;
            this.tbMailbox.Visible = false;
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(3, 49);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(200, 20);
            this.tbUserName.TabIndex = 2;
            this.tbUserName.TextChanged += new System.EventHandler(this.tbUserName_TextChanged);
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(3, 98);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(200, 20);
            this.tbPassword.TabIndex = 4;
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            // 
            // btConnect
            // 
            this.btConnect.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btConnect.AutoSize = true;
            this.btConnect.Location = new System.Drawing.Point(312, 286);
            this.btConnect.Name = "btConnect";
            this.btConnect.Size = new System.Drawing.Size(100, 23);
            this.btConnect.TabIndex = 5;
            this.btConnect.Text = "&Connect";
            this.btConnect.UseVisualStyleBackColor = true;
            this.btConnect.Click += new System.EventHandler(this.btConnect_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btCancel.AutoSize = true;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(418, 286);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(100, 23);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "Ca&ncel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // splitLabel
            // 
            this.splitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.splitLabel.AutoSize = true;
            this.splitLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 0.1F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.splitLabel.Location = new System.Drawing.Point(-14, 272);
            this.splitLabel.Name = "splitLabel";
            this.splitLabel.Size = new System.Drawing.Size(416, 4);
            this.splitLabel.TabIndex = 10;
            this.splitLabel.Text = resources.GetString("splitLabel.Text");
            // 
            // lError
            // 
            this.lError.AutoSize = true;
            this.lError.Location = new System.Drawing.Point(28, 10);
            this.lError.MaximumSize = new System.Drawing.Size(500, 0);
            this.lError.Name = "lError";
            this.lError.Size = new System.Drawing.Size(0, 13);
            this.lError.TabIndex = 11;
            // 
            // cbUseCurUser
            // 
            this.cbUseCurUser.AutoSize = true;
            this.cbUseCurUser.Location = new System.Drawing.Point(3, 3);
            this.cbUseCurUser.Name = "cbUseCurUser";
            this.cbUseCurUser.Size = new System.Drawing.Size(185, 17);
            this.cbUseCurUser.TabIndex = 0;
            this.cbUseCurUser.Text = "&Use current Windows credentials ";
            this.cbUseCurUser.UseVisualStyleBackColor = true;
            this.cbUseCurUser.CheckedChanged += new System.EventHandler(this.cbUseCurUser_CheckedChanged);
            // 
            // cbUseImpersonation
            // 
            this.cbUseImpersonation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbUseImpersonation.AutoSize = true;
            this.cbUseImpersonation.BackColor = System.Drawing.Color.Transparent;
            this.cbUseImpersonation.Location = new System.Drawing.Point(3, 70);
            this.cbUseImpersonation.Name = "cbUseImpersonation";
            this.cbUseImpersonation.Size = new System.Drawing.Size(166, 17);
            this.cbUseImpersonation.TabIndex = 3;
            this.cbUseImpersonation.Text = "Connect to a different mailbox";
            this.cbUseImpersonation.UseVisualStyleBackColor = false;
            this.cbUseImpersonation.CheckedChanged += new System.EventHandler(this.cbUseImpersonation_CheckedChanged);
            // 
            // lInfo
            // 
            this.lInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lInfo.AutoSize = true;
            this.lInfo.BackColor = System.Drawing.Color.Transparent;
            this.lInfo.LinkArea = new System.Windows.Forms.LinkArea(0, 22);
            this.lInfo.Location = new System.Drawing.Point(3, 0);
            this.lInfo.MaximumSize = new System.Drawing.Size(220, 0);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new System.Drawing.Size(220, 67);
            this.lInfo.TabIndex = 2;
            this.lInfo.TabStop = true;
            this.lInfo.Text = "Exchange Impersonation lets you connect to a mailbox other than the default one" +
    " for your credentials. To use the feature, access permissions need to be config" +
    "ured at Exchange Server.";
            this.lInfo.UseCompatibleTextRendering = true;
            this.lInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lInfo_LinkClicked);
            this.lInfo.TextChanged += new System.EventHandler(this.lInfo_TextChanged);
            // 
            // cbSavePassword
            // 
            this.cbSavePassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbSavePassword.AutoSize = true;
            this.cbSavePassword.Location = new System.Drawing.Point(3, 129);
            this.cbSavePassword.Name = "cbSavePassword";
            this.cbSavePassword.Size = new System.Drawing.Size(99, 17);
            this.cbSavePassword.TabIndex = 5;
            this.cbSavePassword.Text = "Save password";
            this.cbSavePassword.UseVisualStyleBackColor = true;
            // 
            // pError
            // 
            this.pError.Controls.Add(this.lError);
            this.pError.Dock = System.Windows.Forms.DockStyle.Top;
            this.pError.Location = new System.Drawing.Point(0, 0);
            this.pError.Name = "pError";
            this.pError.Size = new System.Drawing.Size(530, 26);
            this.pError.TabIndex = 14;
            // 
            // pMain
            // 
            this.pMain.Controls.Add(this.tlpMailbox);
            this.pMain.Controls.Add(this.tlpHost);
            this.pMain.Controls.Add(this.tlpCredentials);
            this.pMain.Controls.Add(this.btConnect);
            this.pMain.Controls.Add(this.splitLabel);
            this.pMain.Controls.Add(this.btCancel);
            this.pMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pMain.Location = new System.Drawing.Point(0, 27);
            this.pMain.Name = "pMain";
            this.pMain.Size = new System.Drawing.Size(530, 317);
            this.pMain.TabIndex = 15;
            this.pMain.Paint += new System.Windows.Forms.PaintEventHandler(this.pMain_Paint);
            // 
            // tlpMailbox
            // 
            this.tlpMailbox.AutoSize = true;
            this.tlpMailbox.BackColor = System.Drawing.SystemColors.Control;
            this.tlpMailbox.ColumnCount = 1;
            this.tlpMailbox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMailbox.Controls.Add(this.lMailbox, 0, 2);
            this.tlpMailbox.Controls.Add(this.cbUseImpersonation, 0, 1);
            this.tlpMailbox.Controls.Add(this.tbMailbox, 0, 3);
            this.tlpMailbox.Controls.Add(this.lInfo, 0, 0);
            this.tlpMailbox.Location = new System.Drawing.Point(275, 62);
            this.tlpMailbox.Name = "tlpMailbox";
            this.tlpMailbox.RowCount = 4;
            this.tlpMailbox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMailbox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMailbox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMailbox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMailbox.Size = new System.Drawing.Size(226, 154);
            this.tlpMailbox.TabIndex = 11;
            // 
            // tlpHost
            // 
            this.tlpHost.AutoSize = true;
            this.tlpHost.ColumnCount = 1;
            this.tlpHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpHost.Controls.Add(this.tbHost, 0, 1);
            this.tlpHost.Controls.Add(this.lHost, 0, 0);
            this.tlpHost.Location = new System.Drawing.Point(28, 0);
            this.tlpHost.Name = "tlpHost";
            this.tlpHost.RowCount = 2;
            this.tlpHost.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpHost.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpHost.Size = new System.Drawing.Size(473, 35);
            this.tlpHost.TabIndex = 0;
            // 
            // tlpCredentials
            // 
            this.tlpCredentials.AutoSize = true;
            this.tlpCredentials.ColumnCount = 1;
            this.tlpCredentials.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpCredentials.Controls.Add(this.cbSavePassword, 0, 5);
            this.tlpCredentials.Controls.Add(this.cbUseCurUser, 0, 0);
            this.tlpCredentials.Controls.Add(this.tbPassword, 0, 4);
            this.tlpCredentials.Controls.Add(this.lPassword, 0, 3);
            this.tlpCredentials.Controls.Add(this.lUserName, 0, 1);
            this.tlpCredentials.Controls.Add(this.tbUserName, 0, 2);
            this.tlpCredentials.Location = new System.Drawing.Point(28, 62);
            this.tlpCredentials.Name = "tlpCredentials";
            this.tlpCredentials.RowCount = 6;
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpCredentials.Size = new System.Drawing.Size(218, 149);
            this.tlpCredentials.TabIndex = 1;
            // 
            // ConnectEsForm
            // 
            this.AcceptButton = this.btConnect;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(530, 344);
            this.Controls.Add(this.pMain);
            this.Controls.Add(this.pError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(540, 376);
            this.Name = "ConnectEsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Exchange Server Mailbox";
            this.Load += new System.EventHandler(this.ConnectEsForm_Load);
            this.Shown += new System.EventHandler(this.ConnectEsForm_Shown);
            this.pError.ResumeLayout(false);
            this.pError.PerformLayout();
            this.pMain.ResumeLayout(false);
            this.pMain.PerformLayout();
            this.tlpMailbox.ResumeLayout(false);
            this.tlpMailbox.PerformLayout();
            this.tlpHost.ResumeLayout(false);
            this.tlpHost.PerformLayout();
            this.tlpCredentials.ResumeLayout(false);
            this.tlpCredentials.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lHost;
        private System.Windows.Forms.Label lMailbox;
        private System.Windows.Forms.Label lUserName;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.TextBox tbMailbox;
        private System.Windows.Forms.TextBox tbUserName;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Button btConnect;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label splitLabel;
        private System.Windows.Forms.Label lError;
        private System.Windows.Forms.CheckBox cbUseCurUser;
        private System.Windows.Forms.CheckBox cbUseImpersonation;
        private System.Windows.Forms.LinkLabel lInfo;
        private System.Windows.Forms.CheckBox cbSavePassword;
        private System.Windows.Forms.Panel pError;
        private System.Windows.Forms.Panel pMain;
        private System.Windows.Forms.TableLayoutPanel tlpCredentials;
        private System.Windows.Forms.TableLayoutPanel tlpHost;
        private System.Windows.Forms.TableLayoutPanel tlpMailbox;
    }
}
