namespace LordaRio.UI.UserForms {
    partial class ConnectSqlForm {
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (ConnectSqlForm));
            btConnect = new System.Windows.Forms.Button();
            cbSavePassword = new System.Windows.Forms.CheckBox();
            lHost = new System.Windows.Forms.Label();
            btCancel = new System.Windows.Forms.Button();
            cbUseCurUser = new System.Windows.Forms.CheckBox();
            tbPassword = new System.Windows.Forms.TextBox();
            lPassword = new System.Windows.Forms.Label();
            lUserName = new System.Windows.Forms.Label();
            tbUserName = new System.Windows.Forms.TextBox();
            lError = new System.Windows.Forms.Label();
            tlpMain = new System.Windows.Forms.TableLayoutPanel();
            tlpLogonAndInfo = new System.Windows.Forms.TableLayoutPanel();
            tlpLogon = new System.Windows.Forms.TableLayoutPanel();
            lInfo = new System.Windows.Forms.Label();
            tlpHosts = new System.Windows.Forms.TableLayoutPanel();
            btRefreshHosts = new System.Windows.Forms.Button();
            cmbHostsList = new System.Windows.Forms.ComboBox();
            lDatabase = new System.Windows.Forms.Label();
            tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            tlpDatabases = new System.Windows.Forms.TableLayoutPanel();
            btRefreshDatabases = new System.Windows.Forms.Button();
            cmbDatabases = new System.Windows.Forms.ComboBox();
            tlpMain.SuspendLayout();
            tlpLogonAndInfo.SuspendLayout();
            tlpLogon.SuspendLayout();
            tlpHosts.SuspendLayout();
            tlpButtons.SuspendLayout();
            tlpDatabases.SuspendLayout();
            SuspendLayout();
            // 
            // btConnect
            // 
            btConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btConnect.AutoSize = true;
            btConnect.Location = new System.Drawing.Point(3, 3);
            btConnect.Name = "btConnect";
            btConnect.Size = new System.Drawing.Size(100, 23);
            btConnect.TabIndex = 8;
            btConnect.Text = "&Connect";
            btConnect.UseVisualStyleBackColor = true;
            btConnect.Click += new System.EventHandler(btConnect_Click);
            // 
            // cbSavePassword
            // 
            cbSavePassword.AutoSize = true;
            cbSavePassword.Location = new System.Drawing.Point(15, 156);
            cbSavePassword.Margin = new System.Windows.Forms.Padding(15, 8, 15, 3);
            cbSavePassword.Name = "cbSavePassword";
            cbSavePassword.Size = new System.Drawing.Size(99, 17);
            cbSavePassword.TabIndex = 5;
            cbSavePassword.Text = "&Save password";
            cbSavePassword.UseVisualStyleBackColor = true;
            // 
            // lHost
            // 
            lHost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            lHost.AutoSize = true;
            lHost.Location = new System.Drawing.Point(15, 27);
            lHost.Margin = new System.Windows.Forms.Padding(15, 7, 15, 0);
            lHost.Name = "lHost";
            lHost.Size = new System.Drawing.Size(404, 13);
            lHost.TabIndex = 1;
            lHost.Text = "Ser&ver name (ex.: contoso.com\\MSSQLSERVER or 192.168.0.5\\MSSQLSERVER):\r\n";
            // 
            // btCancel
            // 
            btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            btCancel.AutoSize = true;
            btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btCancel.Location = new System.Drawing.Point(109, 3);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(100, 23);
            btCancel.TabIndex = 9;
            btCancel.Text = "Ca&ncel";
            btCancel.UseVisualStyleBackColor = true;
            // 
            // cbUseCurUser
            // 
            cbUseCurUser.AutoSize = true;
            cbUseCurUser.Location = new System.Drawing.Point(15, 30);
            cbUseCurUser.Margin = new System.Windows.Forms.Padding(15, 30, 15, 3);
            cbUseCurUser.Name = "cbUseCurUser";
            cbUseCurUser.Size = new System.Drawing.Size(185, 17);
            cbUseCurUser.TabIndex = 2;
            cbUseCurUser.Text = "&Use current Windows credentials ";
            cbUseCurUser.UseVisualStyleBackColor = true;
            cbUseCurUser.CheckedChanged += new System.EventHandler(cbUseCurUser_CheckedChanged);
            // 
            // tbPassword
            // 
            tbPassword.Dock = System.Windows.Forms.DockStyle.Fill;
            tbPassword.Location = new System.Drawing.Point(15, 125);
            tbPassword.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
            tbPassword.Name = "tbPassword";
            tbPassword.PasswordChar = '*';
            tbPassword.Size = new System.Drawing.Size(275, 20);
            tbPassword.TabIndex = 4;
            tbPassword.TextChanged += new System.EventHandler(tbPassword_TextChanged);
            // 
            // lPassword
            // 
            lPassword.Anchor =
                ((System.Windows.Forms.AnchorStyles)
                 ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            lPassword.AutoSize = true;
            lPassword.Location = new System.Drawing.Point(15, 109);
            lPassword.Margin = new System.Windows.Forms.Padding(15, 10, 15, 0);
            lPassword.Name = "lPassword";
            lPassword.Size = new System.Drawing.Size(56, 13);
            lPassword.TabIndex = 6;
            lPassword.Text = "&Password:";
            // 
            // lUserName
            // 
            lUserName.Anchor =
                ((System.Windows.Forms.AnchorStyles)
                 ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            lUserName.AutoSize = true;
            lUserName.Location = new System.Drawing.Point(15, 60);
            lUserName.Margin = new System.Windows.Forms.Padding(15, 10, 15, 0);
            lUserName.Name = "lUserName";
            lUserName.Size = new System.Drawing.Size(151, 13);
            lUserName.TabIndex = 4;
            lUserName.Text = "User L&ogon Name (ex.: user1):";
            // 
            // tbUserName
            // 
            tbUserName.Dock = System.Windows.Forms.DockStyle.Fill;
            tbUserName.Location = new System.Drawing.Point(15, 76);
            tbUserName.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
            tbUserName.Name = "tbUserName";
            tbUserName.Size = new System.Drawing.Size(275, 20);
            tbUserName.TabIndex = 3;
            tbUserName.TextChanged += new System.EventHandler(tbUserName_TextChanged);
            // 
            // lError
            // 
            lError.AutoSize = true;
            lError.Location = new System.Drawing.Point(15, 7);
            lError.Margin = new System.Windows.Forms.Padding(15, 7, 15, 0);
            lError.MaximumSize = new System.Drawing.Size(500, 0);
            lError.Name = "lError";
            lError.Size = new System.Drawing.Size(0, 13);
            lError.TabIndex = 0;
            // 
            // tlpMain
            // 
            tlpMain.AutoSize = true;
            tlpMain.ColumnCount = 1;
            tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpMain.Controls.Add(tlpLogonAndInfo, 0, 3);
            tlpMain.Controls.Add(tlpHosts, 0, 2);
            tlpMain.Controls.Add(lDatabase, 0, 4);
            tlpMain.Controls.Add(tlpButtons, 0, 6);
            tlpMain.Controls.Add(lHost, 0, 1);
            tlpMain.Controls.Add(tlpDatabases, 0, 5);
            tlpMain.Controls.Add(lError, 0, 0);
            tlpMain.Dock = System.Windows.Forms.DockStyle.Top;
            tlpMain.Location = new System.Drawing.Point(0, 0);
            tlpMain.Name = "tlpMain";
            tlpMain.RowCount = 7;
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.Size = new System.Drawing.Size(619, 376);
            tlpMain.TabIndex = 0;
            tlpMain.Resize += new System.EventHandler(tlpMain_Resize);
            // 
            // tlpLogonAndInfo
            // 
            tlpLogonAndInfo.AutoSize = true;
            tlpLogonAndInfo.ColumnCount = 2;
            tlpLogonAndInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpLogonAndInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpLogonAndInfo.Controls.Add(tlpLogon, 0, 0);
            tlpLogonAndInfo.Controls.Add(lInfo, 1, 0);
            tlpLogonAndInfo.Dock = System.Windows.Forms.DockStyle.Top;
            tlpLogonAndInfo.Location = new System.Drawing.Point(0, 72);
            tlpLogonAndInfo.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            tlpLogonAndInfo.Name = "tlpLogonAndInfo";
            tlpLogonAndInfo.RowCount = 1;
            tlpLogonAndInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlpLogonAndInfo.Size = new System.Drawing.Size(616, 182);
            tlpLogonAndInfo.TabIndex = 3;
            tlpLogonAndInfo.Paint += new System.Windows.Forms.PaintEventHandler(tlpLogonAndInfo_Paint);
            // 
            // tlpLogon
            // 
            tlpLogon.AutoSize = true;
            tlpLogon.ColumnCount = 1;
            tlpLogon.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpLogon.Controls.Add(cbUseCurUser, 0, 0);
            tlpLogon.Controls.Add(cbSavePassword, 0, 5);
            tlpLogon.Controls.Add(lUserName, 0, 1);
            tlpLogon.Controls.Add(tbUserName, 0, 2);
            tlpLogon.Controls.Add(lPassword, 0, 3);
            tlpLogon.Controls.Add(tbPassword, 0, 4);
            tlpLogon.Dock = System.Windows.Forms.DockStyle.Top;
            tlpLogon.Location = new System.Drawing.Point(0, 3);
            tlpLogon.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            tlpLogon.Name = "tlpLogon";
            tlpLogon.RowCount = 6;
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpLogon.Size = new System.Drawing.Size(305, 176);
            tlpLogon.TabIndex = 2;
            // 
            // lInfo
            // 
            lInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            lInfo.Location = new System.Drawing.Point(338, 10);
            lInfo.Margin = new System.Windows.Forms.Padding(30, 10, 30, 0);
            lInfo.Name = "lInfo";
            lInfo.Size = new System.Drawing.Size(248, 172);
            lInfo.TabIndex = 1;
            lInfo.Text = resources.GetString("lInfo.Text");
            lInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tlpHosts
            // 
            tlpHosts.AutoSize = true;
            tlpHosts.ColumnCount = 2;
            tlpHosts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHosts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpHosts.Controls.Add(btRefreshHosts, 1, 0);
            tlpHosts.Controls.Add(cmbHostsList, 0, 0);
            tlpHosts.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpHosts.Location = new System.Drawing.Point(15, 43);
            tlpHosts.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
            tlpHosts.Name = "tlpHosts";
            tlpHosts.RowCount = 1;
            tlpHosts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpHosts.Size = new System.Drawing.Size(589, 23);
            tlpHosts.TabIndex = 1;
            // 
            // btRefreshHosts
            // 
            btRefreshHosts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            btRefreshHosts.AutoSize = true;
            btRefreshHosts.Location = new System.Drawing.Point(514, 0);
            btRefreshHosts.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            btRefreshHosts.Name = "btRefreshHosts";
            btRefreshHosts.Size = new System.Drawing.Size(75, 23);
            btRefreshHosts.TabIndex = 1;
            btRefreshHosts.Text = "&Refresh";
            btRefreshHosts.UseVisualStyleBackColor = true;
            btRefreshHosts.Click += new System.EventHandler(btRefreshHosts_Click);
            // 
            // cmbHostsList
            // 
            cmbHostsList.Dock = System.Windows.Forms.DockStyle.Fill;
            cmbHostsList.FormattingEnabled = true;
            cmbHostsList.Location = new System.Drawing.Point(0, 1);
            cmbHostsList.Margin = new System.Windows.Forms.Padding(0, 1, 3, 0);
            cmbHostsList.Name = "cmbHostsList";
            cmbHostsList.Size = new System.Drawing.Size(508, 21);
            cmbHostsList.TabIndex = 0;
            cmbHostsList.DropDown += new System.EventHandler(cmbHostsList_DropDown);
            cmbHostsList.TextChanged += new System.EventHandler(cmbHostsList_TextChanged);
            // 
            // lDatabase
            // 
            lDatabase.AutoSize = true;
            lDatabase.Location = new System.Drawing.Point(15, 287);
            lDatabase.Margin = new System.Windows.Forms.Padding(15, 30, 15, 0);
            lDatabase.Name = "lDatabase";
            lDatabase.Size = new System.Drawing.Size(85, 13);
            lDatabase.TabIndex = 9;
            lDatabase.Text = "&Database name:";
            // 
            // tlpButtons
            // 
            tlpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            tlpButtons.AutoSize = true;
            tlpButtons.ColumnCount = 2;
            tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpButtons.Controls.Add(btConnect, 0, 0);
            tlpButtons.Controls.Add(btCancel, 1, 0);
            tlpButtons.Location = new System.Drawing.Point(395, 336);
            tlpButtons.Margin = new System.Windows.Forms.Padding(3, 7, 12, 11);
            tlpButtons.Name = "tlpButtons";
            tlpButtons.RowCount = 1;
            tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpButtons.Size = new System.Drawing.Size(212, 29);
            tlpButtons.TabIndex = 11;
            // 
            // tlpDatabases
            // 
            tlpDatabases.AutoSize = true;
            tlpDatabases.ColumnCount = 2;
            tlpDatabases.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpDatabases.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpDatabases.Controls.Add(btRefreshDatabases, 1, 0);
            tlpDatabases.Controls.Add(cmbDatabases, 0, 0);
            tlpDatabases.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpDatabases.Location = new System.Drawing.Point(15, 303);
            tlpDatabases.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
            tlpDatabases.Name = "tlpDatabases";
            tlpDatabases.RowCount = 1;
            tlpDatabases.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpDatabases.Size = new System.Drawing.Size(589, 23);
            tlpDatabases.TabIndex = 10;
            // 
            // btRefreshDatabases
            // 
            btRefreshDatabases.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            btRefreshDatabases.AutoSize = true;
            btRefreshDatabases.Location = new System.Drawing.Point(514, 0);
            btRefreshDatabases.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            btRefreshDatabases.Name = "btRefreshDatabases";
            btRefreshDatabases.Size = new System.Drawing.Size(75, 23);
            btRefreshDatabases.TabIndex = 7;
            btRefreshDatabases.Text = "Re&fresh";
            btRefreshDatabases.UseVisualStyleBackColor = true;
            btRefreshDatabases.Click += new System.EventHandler(btRefreshDatabases_Click);
            // 
            // cmbDatabases
            // 
            cmbDatabases.Dock = System.Windows.Forms.DockStyle.Fill;
            cmbDatabases.FormattingEnabled = true;
            cmbDatabases.Location = new System.Drawing.Point(0, 1);
            cmbDatabases.Margin = new System.Windows.Forms.Padding(0, 1, 3, 0);
            cmbDatabases.Name = "cmbDatabases";
            cmbDatabases.Size = new System.Drawing.Size(508, 21);
            cmbDatabases.TabIndex = 6;
            cmbDatabases.DropDown += new System.EventHandler(cmbDatabases_DropDown);
            cmbDatabases.TextChanged += new System.EventHandler(cmbDatabases_TextChanged);
            // 
            // ConnectSqlForm
            // 
            AcceptButton = btRefreshDatabases;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btCancel;
            ClientSize = new System.Drawing.Size(619, 375);
            Controls.Add(tlpMain);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConnectSqlForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Connect to SQL Server";
            Shown += new System.EventHandler(ConnectSqlForm_Shown);
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            tlpLogonAndInfo.ResumeLayout(false);
            tlpLogonAndInfo.PerformLayout();
            tlpLogon.ResumeLayout(false);
            tlpLogon.PerformLayout();
            tlpHosts.ResumeLayout(false);
            tlpHosts.PerformLayout();
            tlpButtons.ResumeLayout(false);
            tlpButtons.PerformLayout();
            tlpDatabases.ResumeLayout(false);
            tlpDatabases.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btConnect;
        private System.Windows.Forms.CheckBox cbSavePassword;
        private System.Windows.Forms.Label lHost;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.CheckBox cbUseCurUser;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.Label lUserName;
        private System.Windows.Forms.TextBox tbUserName;
        private System.Windows.Forms.Label lError;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.TableLayoutPanel tlpButtons;
        private System.Windows.Forms.ComboBox cmbHostsList;
        private System.Windows.Forms.Button btRefreshHosts;
        private System.Windows.Forms.Button btRefreshDatabases;
        private System.Windows.Forms.ComboBox cmbDatabases;
        private System.Windows.Forms.Label lDatabase;
        private System.Windows.Forms.TableLayoutPanel tlpHosts;
        private System.Windows.Forms.TableLayoutPanel tlpDatabases;
        private System.Windows.Forms.TableLayoutPanel tlpLogonAndInfo;
        private System.Windows.Forms.TableLayoutPanel tlpLogon;
        private System.Windows.Forms.Label lInfo;
    }
}
