namespace LordaRio.UI.UserControls
{
    partial class ServiceButtons
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip ButtonStrip;
        private System.Windows.Forms.FolderBrowserDialog SaveFolder;
        private System.Windows.Forms.ToolStripButton btOpenFile;
        private System.Windows.Forms.ToolStripButton btSaveFile;
        private System.Windows.Forms.ToolStripButton btCancelOpenFile;
        private System.Windows.Forms.ToolStripButton btCancelSaveFile;
        private System.Windows.Forms.ToolStripSplitButton btOpenConnection;
        private System.Windows.Forms.ToolStripButton btSaveToES;
        private System.Windows.Forms.ToolStripButton btCancelSaveToES;
        private System.Windows.Forms.ToolStripButton btStandardSaveToES;
        private System.Windows.Forms.ToolStripButton btCancelStandardSaveToES;
        private System.Windows.Forms.ToolStripButton btOpenConnectionEmpty;
        private System.Windows.Forms.Panel bannerPanel;
        private System.Windows.Forms.Label productName;
        private System.Windows.Forms.PictureBox productLogo;
        public UGSearchComboBox cbSearch;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceButtons));
            this.bannerPanel = new System.Windows.Forms.Panel();
            this.productLogo = new System.Windows.Forms.PictureBox();
            this.productName = new System.Windows.Forms.Label();
            this.SaveFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.cbSearch = new UGSearchComboBox();
            this.ButtonStrip = new System.Windows.Forms.ToolStrip();
            this.btOpenFile = new System.Windows.Forms.ToolStripButton();
            this.btCancelOpenFile = new System.Windows.Forms.ToolStripButton();
            this.btSaveFile = new System.Windows.Forms.ToolStripButton();
            this.btCancelSaveFile = new System.Windows.Forms.ToolStripButton();
            this.btStandardSaveToES = new System.Windows.Forms.ToolStripButton();
            this.btCancelStandardSaveToES = new System.Windows.Forms.ToolStripButton();
            this.btOpenConnection = new System.Windows.Forms.ToolStripSplitButton();
            this.btOpenConnectionEmpty = new System.Windows.Forms.ToolStripButton();
            this.btSaveToES = new System.Windows.Forms.ToolStripButton();
            this.btCancelSaveToES = new System.Windows.Forms.ToolStripButton();
            this.bannerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productLogo)).BeginInit();
            this.ButtonStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // bannerPanel
            // 
            this.bannerPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(101)))), ((int)(((byte)(173)))));
            this.bannerPanel.Controls.Add(this.productLogo);
            this.bannerPanel.Controls.Add(this.productName);
            this.bannerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.bannerPanel.Location = new System.Drawing.Point(0, 0);
            this.bannerPanel.Name = "bannerPanel";
            this.bannerPanel.Size = new System.Drawing.Size(805, 36);
            this.bannerPanel.TabIndex = 0;
            this.bannerPanel.Visible = false;
            // 
            // productLogo
            // 
            this.productLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.productLogo.Image = ((System.Drawing.Image)(resources.GetObject("productLogo.Image")));
            this.productLogo.Location = new System.Drawing.Point(668, 5);
            this.productLogo.Name = "productLogo";
            this.productLogo.Size = new System.Drawing.Size(134, 24);
            this.productLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.productLogo.TabIndex = 2;
            this.productLogo.TabStop = false;
            // 
            // productName
            // 
            this.productName.AutoSize = true;
            this.productName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.productName.ForeColor = System.Drawing.Color.White;
            this.productName.Location = new System.Drawing.Point(7, 8);
            this.productName.Name = "productName";
            this.productName.Size = new System.Drawing.Size(200, 19);
            this.productName.TabIndex = 1;
            this.productName.Text = "Exchange Granular Restore";
            // 
            // cbSearch
            // 
            this.cbSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbSearch.BackColor = System.Drawing.SystemColors.Control;
            this.cbSearch.ControlOwned = ControlOwned.Main;
            this.cbSearch.Location = new System.Drawing.Point(324, 50);
            this.cbSearch.MinimumSize = new System.Drawing.Size(443, 28);
            this.cbSearch.Name = "cbSearch";
            this.cbSearch.Size = new System.Drawing.Size(443, 28);
            this.cbSearch.TabIndex = 0;
            // 
            // ButtonStrip
            // 
            this.ButtonStrip.AutoSize = false;
            this.ButtonStrip.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonStrip.CanOverflow = false;
            this.ButtonStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ButtonStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.ButtonStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btOpenFile,
            this.btCancelOpenFile,
            this.btSaveFile,
            this.btCancelSaveFile,
            this.btStandardSaveToES,
            this.btCancelStandardSaveToES,
            this.btOpenConnection,
            this.btOpenConnectionEmpty,
            this.btSaveToES,
            this.btCancelSaveToES});
            this.ButtonStrip.Location = new System.Drawing.Point(0, 36);
            this.ButtonStrip.Name = "ButtonStrip";
            this.ButtonStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ButtonStrip.Size = new System.Drawing.Size(805, 56);
            this.ButtonStrip.TabIndex = 0;
            this.ButtonStrip.Text = "toolStrip1";
            // 
            // btOpenFile
            // 
            this.btOpenFile.AutoSize = false;
            this.btOpenFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOpenFile.Margin = new System.Windows.Forms.Padding(6, 1, 0, 2);
            this.btOpenFile.Name = "btOpenFile";
            this.btOpenFile.Size = new System.Drawing.Size(48, 48);
            this.btOpenFile.Text = "Open File...";
            this.btOpenFile.Click += new System.EventHandler(this.OpenFile_Click);
            // 
            // btCancelOpenFile
            // 
            this.btCancelOpenFile.AutoSize = false;
            this.btCancelOpenFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btCancelOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancelOpenFile.Margin = new System.Windows.Forms.Padding(6, 1, 0, 2);
            this.btCancelOpenFile.Name = "btCancelOpenFile";
            this.btCancelOpenFile.Size = new System.Drawing.Size(48, 48);
            this.btCancelOpenFile.Text = "toolStripButton3";
            this.btCancelOpenFile.Click += new System.EventHandler(this.btCancelOpenFile_Click);
            // 
            // btSaveFile
            // 
            this.btSaveFile.AutoSize = false;
            this.btSaveFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btSaveFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSaveFile.Name = "btSaveFile";
            this.btSaveFile.Size = new System.Drawing.Size(48, 48);
            this.btSaveFile.Text = "toolStripButton2";
            this.btSaveFile.Click += new System.EventHandler(this.btSaveFile_Click);
            this.btSaveFile.EnabledChanged += new System.EventHandler(this.btSaveFile_EnabledChanged);
            // 
            // btCancelSaveFile
            // 
            this.btCancelSaveFile.AutoSize = false;
            this.btCancelSaveFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btCancelSaveFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancelSaveFile.Name = "btCancelSaveFile";
            this.btCancelSaveFile.Size = new System.Drawing.Size(48, 48);
            this.btCancelSaveFile.Text = "toolStripButton4";
            this.btCancelSaveFile.Click += new System.EventHandler(this.btCancelSaveFile_Click);
            // 
            // btStandardSaveToES
            // 
            this.btStandardSaveToES.AutoSize = false;
            this.btStandardSaveToES.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btStandardSaveToES.Enabled = false;
            this.btStandardSaveToES.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btStandardSaveToES.Name = "btStandardSaveToES";
            this.btStandardSaveToES.Size = new System.Drawing.Size(48, 48);
            this.btStandardSaveToES.Text = "Export into original live Exchange Server Mailbox (Ctrl+G)";
            this.btStandardSaveToES.Click += new System.EventHandler(this.btStandardSaveToES_Click);
            // 
            // btCancelStandardSaveToES
            // 
            this.btCancelStandardSaveToES.AutoSize = false;
            this.btCancelStandardSaveToES.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btCancelStandardSaveToES.Enabled = false;
            this.btCancelStandardSaveToES.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancelStandardSaveToES.Name = "btCancelStandardSaveToES";
            this.btCancelStandardSaveToES.Size = new System.Drawing.Size(48, 48);
            this.btCancelStandardSaveToES.Text = "Cancel Exporting into original live Exchange Server Mailbox (Ctrl+Alt+G)";
            this.btCancelStandardSaveToES.Visible = false;
            this.btCancelStandardSaveToES.Click += new System.EventHandler(this.btCancelStandardSaveToES_Click);
            // 
            // btOpenConnection
            // 
            this.btOpenConnection.AutoSize = false;
            this.btOpenConnection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btOpenConnection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOpenConnection.Name = "btOpenConnection";
            this.btOpenConnection.Size = new System.Drawing.Size(48, 48);
            this.btOpenConnection.Text = "Attach to live Exchange Server Mailbox (Ctrl+T)";
            this.btOpenConnection.Visible = false;
            this.btOpenConnection.ButtonClick += new System.EventHandler(this.btOpenConnection_ButtonClick);
            // 
            // btOpenConnectionEmpty
            // 
            this.btOpenConnectionEmpty.AutoSize = false;
            this.btOpenConnectionEmpty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btOpenConnectionEmpty.Enabled = false;
            this.btOpenConnectionEmpty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOpenConnectionEmpty.Name = "btOpenConnectionEmpty";
            this.btOpenConnectionEmpty.Size = new System.Drawing.Size(48, 48);
            this.btOpenConnectionEmpty.Text = "Attach to live Exchange Server Mailbox (Ctrl+T)";
            this.btOpenConnectionEmpty.Visible = false;
            this.btOpenConnectionEmpty.Click += new System.EventHandler(this.btOpenConnectionEmpty_ButtonClick);
            // 
            // btSaveToES
            // 
            this.btSaveToES.AutoSize = false;
            this.btSaveToES.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btSaveToES.Enabled = false;
            this.btSaveToES.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSaveToES.Name = "btSaveToES";
            this.btSaveToES.Size = new System.Drawing.Size(48, 48);
            this.btSaveToES.Text = "Export into live Exchange Server Mailbox. Connect to mailbox to export (Ctrl+E)";
            this.btSaveToES.Visible = false;
            this.btSaveToES.Click += new System.EventHandler(this.btSaveToES_Click);
            // 
            // btCancelSaveToES
            // 
            this.btCancelSaveToES.AutoSize = false;
            this.btCancelSaveToES.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btCancelSaveToES.Enabled = false;
            this.btCancelSaveToES.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancelSaveToES.Name = "btCancelSaveToES";
            this.btCancelSaveToES.Size = new System.Drawing.Size(48, 48);
            this.btCancelSaveToES.Text = "Cancel Exporting into live Exchange Server (Ctrl+H)";
            this.btCancelSaveToES.Visible = false;
            this.btCancelSaveToES.Click += new System.EventHandler(this.btCancelSaveToES_Click);
            // 
            // ServiceButtons
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.cbSearch);
            this.Controls.Add(this.ButtonStrip);
            this.Controls.Add(this.bannerPanel);
            this.Name = "ServiceButtons";
            this.Size = new System.Drawing.Size(805, 93);
            this.bannerPanel.ResumeLayout(false);
            this.bannerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productLogo)).EndInit();
            this.ButtonStrip.ResumeLayout(false);
            this.ButtonStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
