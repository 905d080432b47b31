using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI.UserForms
{
    partial class CustomSettingsForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.btHelp = new System.Windows.Forms.Button();
            this.gbDecryptionOptions = new System.Windows.Forms.GroupBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.btPrivBrowse = new System.Windows.Forms.Button();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbPrivKey = new System.Windows.Forms.TextBox();
            this.lPrivateKey = new System.Windows.Forms.Label();
            this.gbRecoveryOptions = new System.Windows.Forms.GroupBox();
            this.lLogFile = new System.Windows.Forms.Label();
            this.btLogBrowse = new System.Windows.Forms.Button();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.btBackBrowse = new System.Windows.Forms.Button();
            this.tbBack = new System.Windows.Forms.TextBox();
            this.lBackupFile = new System.Windows.Forms.Label();
            this.lComputedColumns = new System.Windows.Forms.Label();
            this.cbFixComp = new System.Windows.Forms.CheckBox();
            this.lDeletedRecovery = new System.Windows.Forms.Label();
            this.cbSearchDel = new System.Windows.Forms.CheckBox();
            this.openFile = new System.Windows.Forms.OpenFileDialog();
            this.panel1.SuspendLayout();
            this.gbDecryptionOptions.SuspendLayout();
            this.gbRecoveryOptions.SuspendLayout();
            this.SuspendLayout();
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom 
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOk);
            this.panel1.Controls.Add(this.btHelp);
            this.panel1.Controls.Add(this.gbDecryptionOptions);
            this.panel1.Controls.Add(this.gbRecoveryOptions);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(646, 350);
            this.panel1.TabIndex = 0;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(553, 320);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 17;
            this.btCancel.Text = "&Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            this.btOk.Location = new System.Drawing.Point(472, 320);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 16;
            this.btOk.Text = "&OK";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            this.btHelp.Location = new System.Drawing.Point(18, 320);
            this.btHelp.Name = "btHelp";
            this.btHelp.Size = new System.Drawing.Size(75, 23);
            this.btHelp.TabIndex = 15;
            this.btHelp.Text = "&Help";
            this.btHelp.UseVisualStyleBackColor = true;
            this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
            this.gbDecryptionOptions.Controls.Add(this.lPassword);
            this.gbDecryptionOptions.Controls.Add(this.btPrivBrowse);
            this.gbDecryptionOptions.Controls.Add(this.tbPassword);
            this.gbDecryptionOptions.Controls.Add(this.tbPrivKey);
            this.gbDecryptionOptions.Controls.Add(this.lPrivateKey);
            this.gbDecryptionOptions.Location = new System.Drawing.Point(18, 212);
            this.gbDecryptionOptions.Name = "groupBox2";
            this.gbDecryptionOptions.Size = new System.Drawing.Size(609, 99);
            this.gbDecryptionOptions.TabIndex = 1;
            this.gbDecryptionOptions.TabStop = false;
            this.gbDecryptionOptions.Text = "Decryption options";
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(69, 54);
            this.lPassword.Name = "label6";
            this.lPassword.Size = new System.Drawing.Size(56, 13);
            this.lPassword.TabIndex = 13;
            this.lPassword.Text = "P&assword:";
            this.btPrivBrowse.Location = new System.Drawing.Point(456, 23);
            this.btPrivBrowse.Name = "btPrivBrowse";
            this.btPrivBrowse.Size = new System.Drawing.Size(75, 23);
            this.btPrivBrowse.TabIndex = 12;
            this.btPrivBrowse.Text = "Bro&wse";
            this.btPrivBrowse.UseVisualStyleBackColor = true;
            this.btPrivBrowse.Click += new System.EventHandler(this.btPrivBrowse_Click);
            this.tbPassword.Location = new System.Drawing.Point(133, 51);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(317, 20);
            this.tbPassword.TabIndex = 14;
            this.tbPassword.UseSystemPasswordChar = true;
            this.tbPrivKey.Enabled = false;
            this.tbPrivKey.Location = new System.Drawing.Point(133, 25);
            this.tbPrivKey.Name = "tbPrivKey";
            this.tbPrivKey.ReadOnly = true;
            this.tbPrivKey.Size = new System.Drawing.Size(317, 20);
            this.tbPrivKey.TabIndex = 11;
            this.lPrivateKey.AutoSize = true;
            this.lPrivateKey.Location = new System.Drawing.Point(22, 28);
            this.lPrivateKey.Name = "label5";
            this.lPrivateKey.Size = new System.Drawing.Size(103, 13);
            this.lPrivateKey.TabIndex = 10;
            this.lPrivateKey.Text = "Private key file path:";
            this.gbRecoveryOptions.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom 
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gbRecoveryOptions.Controls.Add(this.lLogFile);
            this.gbRecoveryOptions.Controls.Add(this.btLogBrowse);
            this.gbRecoveryOptions.Controls.Add(this.tbLog);
            this.gbRecoveryOptions.Controls.Add(this.btBackBrowse);
            this.gbRecoveryOptions.Controls.Add(this.tbBack);
            this.gbRecoveryOptions.Controls.Add(this.lBackupFile);
            this.gbRecoveryOptions.Controls.Add(this.lComputedColumns);
            this.gbRecoveryOptions.Controls.Add(this.cbFixComp);
            this.gbRecoveryOptions.Controls.Add(this.lDeletedRecovery);
            this.gbRecoveryOptions.Controls.Add(this.cbSearchDel);
            this.gbRecoveryOptions.Location = new System.Drawing.Point(18, 3);
            this.gbRecoveryOptions.Name = "groupBox1";
            this.gbRecoveryOptions.Size = new System.Drawing.Size(609, 180);
            this.gbRecoveryOptions.TabIndex = 0;
            this.gbRecoveryOptions.TabStop = false;
            this.gbRecoveryOptions.Text = "Recovery options";
            this.lLogFile.AutoSize = true;
            this.lLogFile.Location = new System.Drawing.Point(57, 156);
            this.lLogFile.Name = "label4";
            this.lLogFile.Size = new System.Drawing.Size(68, 13);
            this.lLogFile.TabIndex = 7;
            this.lLogFile.Text = "Log file path:";
            this.btLogBrowse.Location = new System.Drawing.Point(457, 151);
            this.btLogBrowse.Name = "btLogBrowse";
            this.btLogBrowse.Size = new System.Drawing.Size(75, 23);
            this.btLogBrowse.TabIndex = 9;
            this.btLogBrowse.Text = "B&rowse";
            this.btLogBrowse.UseVisualStyleBackColor = true;
            this.btLogBrowse.Click += new System.EventHandler(this.btLogBrowse_Click);
            this.tbLog.Enabled = false;
            this.tbLog.Location = new System.Drawing.Point(133, 153);
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.Size = new System.Drawing.Size(317, 20);
            this.tbLog.TabIndex = 8;
            this.btBackBrowse.Location = new System.Drawing.Point(456, 125);
            this.btBackBrowse.Name = "btBackBrowse";
            this.btBackBrowse.Size = new System.Drawing.Size(75, 23);
            this.btBackBrowse.TabIndex = 6;
            this.btBackBrowse.Text = "&Browse";
            this.btBackBrowse.UseVisualStyleBackColor = true;
            this.btBackBrowse.Click += new System.EventHandler(this.btBackBrowse_Click);
            this.tbBack.Enabled = false;
            this.tbBack.Location = new System.Drawing.Point(133, 127);
            this.tbBack.Name = "tbBack";
            this.tbBack.ReadOnly = true;
            this.tbBack.Size = new System.Drawing.Size(317, 20);
            this.tbBack.TabIndex = 5;
            this.lBackupFile.AutoSize = true;
            this.lBackupFile.Location = new System.Drawing.Point(35, 130);
            this.lBackupFile.Name = "label3";
            this.lBackupFile.Size = new System.Drawing.Size(90, 13);
            this.lBackupFile.TabIndex = 4;
            this.lBackupFile.Text = "Back-up file path:";
            this.lComputedColumns.AutoSize = true;
            this.lComputedColumns.Location = new System.Drawing.Point(35, 100);
            this.lComputedColumns.Name = "label2";
            this.lComputedColumns.Size = new System.Drawing.Size(496, 13);
            this.lComputedColumns.TabIndex = 3;
            this.lComputedColumns.Text = "Computed columns will be created as null to solve the problem of crossed links in" +
                " user-defined functions.";
            this.cbFixComp.AutoSize = true;
            this.cbFixComp.Location = new System.Drawing.Point(35, 76);
            this.cbFixComp.Name = "cbFixComp";
            this.cbFixComp.Size = new System.Drawing.Size(171, 17);
            this.cbFixComp.TabIndex = 2;
            this.cbFixComp.Text = "Fi&x computed columns problem";
            this.cbFixComp.UseVisualStyleBackColor = true;
            this.lDeletedRecovery.AutoSize = true;
            this.lDeletedRecovery.Location = new System.Drawing.Point(32, 50);
            this.lDeletedRecovery.Name = "label1";
            this.lDeletedRecovery.Size = new System.Drawing.Size(429, 13);
            this.lDeletedRecovery.TabIndex = 1;
            this.lDeletedRecovery.Text = "All deleted records will be recovered, but the speed of the recovery process will" +
                " decrease.";
            this.cbSearchDel.AutoSize = true;
            this.cbSearchDel.Location = new System.Drawing.Point(35, 23);
            this.cbSearchDel.Name = "cbSearchDel";
            this.cbSearchDel.Size = new System.Drawing.Size(151, 17);
            this.cbSearchDel.TabIndex = 0;
            this.cbSearchDel.Text = "Search for &deleted records";
            this.cbSearchDel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(670, 374);
            this.Controls.Add(this.panel1);
            this.Name = "UGMSVCustomSettingsForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UGMSVCustomSettingsForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.gbDecryptionOptions.ResumeLayout(false);
            this.gbDecryptionOptions.PerformLayout();
            this.gbRecoveryOptions.ResumeLayout(false);
            this.gbRecoveryOptions.PerformLayout();
            this.ResumeLayout(false);
        }
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox gbRecoveryOptions;
        private System.Windows.Forms.Label lDeletedRecovery;
        private System.Windows.Forms.TextBox tbLog;
        private System.Windows.Forms.Button btBackBrowse;
        private System.Windows.Forms.TextBox tbBack;
        private System.Windows.Forms.Label lBackupFile;
        private System.Windows.Forms.Label lComputedColumns;
        private System.Windows.Forms.CheckBox cbFixComp;
        private System.Windows.Forms.Label lLogFile;
        private System.Windows.Forms.Button btLogBrowse;
        private System.Windows.Forms.GroupBox gbDecryptionOptions;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.Button btPrivBrowse;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbPrivKey;
        private System.Windows.Forms.Label lPrivateKey;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btHelp;
        private System.Windows.Forms.OpenFileDialog openFile;
        private System.Windows.Forms.CheckBox cbSearchDel;
        #endregion
    }
}
