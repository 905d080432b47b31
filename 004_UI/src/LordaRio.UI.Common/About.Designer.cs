namespace LordaRio.UI.Common
{
    partial class About
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pAbout_lProduct = new System.Windows.Forms.Label();
            this.pAbout_lCopyright = new System.Windows.Forms.Label();
            this.pAbout_lLicense = new System.Windows.Forms.Label();
            this.pAbout_lnkProduct = new System.Windows.Forms.LinkLabel();
            this.pAbout_lntEmail = new System.Windows.Forms.Label();
            this.pAbout_lnkSupport = new System.Windows.Forms.LinkLabel();
            this.pAbout_lNameComp = new System.Windows.Forms.Label();
            this.pAbout_lKey = new System.Windows.Forms.Label();
            this.pAbout_bOk = new System.Windows.Forms.Button();
            this.pAbout_bDiagnostics = new System.Windows.Forms.Button();
            this.pAbout_lWarning = new System.Windows.Forms.Label();
            this.FullVersion = new System.Windows.Forms.Label();
            this.pbBrandIcon = new System.Windows.Forms.PictureBox();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.tlpTop = new System.Windows.Forms.TableLayoutPanel();
            this.tlpStrings = new System.Windows.Forms.TableLayoutPanel();
            this.tlpMail = new System.Windows.Forms.TableLayoutPanel();
            this.lnkVendorUrl = new System.Windows.Forms.LinkLabel();
            this.tlpBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pbBrandIcon)).BeginInit();
            this.tlpMain.SuspendLayout();
            this.tlpTop.SuspendLayout();
            this.tlpStrings.SuspendLayout();
            this.tlpMail.SuspendLayout();
            this.tlpBottom.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pAbout_lProduct
            // 
            this.pAbout_lProduct.AutoSize = true;
            this.pAbout_lProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.pAbout_lProduct.Location = new System.Drawing.Point(3, 0);
            this.pAbout_lProduct.Name = "pAbout_lProduct";
            this.pAbout_lProduct.Size = new System.Drawing.Size(80, 13);
            this.pAbout_lProduct.TabIndex = 1;
            this.pAbout_lProduct.Text = "Recovery for";
            // 
            // pAbout_lCopyright
            // 
            this.pAbout_lCopyright.AutoSize = true;
            this.pAbout_lCopyright.Location = new System.Drawing.Point(3, 32);
            this.pAbout_lCopyright.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.pAbout_lCopyright.Name = "pAbout_lCopyright";
            this.pAbout_lCopyright.Size = new System.Drawing.Size(51, 13);
            this.pAbout_lCopyright.TabIndex = 2;
            this.pAbout_lCopyright.Text = "Copyright";
            // 
            // pAbout_lLicense
            // 
            this.pAbout_lLicense.AutoSize = true;
            this.pAbout_lLicense.Location = new System.Drawing.Point(3, 134);
            this.pAbout_lLicense.MaximumSize = new System.Drawing.Size(280, 500);
            this.pAbout_lLicense.Name = "pAbout_lLicense";
            this.pAbout_lLicense.Size = new System.Drawing.Size(89, 13);
            this.pAbout_lLicense.TabIndex = 3;
            this.pAbout_lLicense.Text = "Unknown license";
            // 
            // pAbout_lnkProduct
            // 
            this.pAbout_lnkProduct.AutoSize = true;
            this.pAbout_lnkProduct.Location = new System.Drawing.Point(3, 68);
            this.pAbout_lnkProduct.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.pAbout_lnkProduct.Name = "pAbout_lnkProduct";
            this.pAbout_lnkProduct.Size = new System.Drawing.Size(0, 13);
            this.pAbout_lnkProduct.TabIndex = 4;
            this.pAbout_lnkProduct.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.pAbout_lnkProduct_LinkClicked);
            // 
            // pAbout_lntEmail
            // 
            this.pAbout_lntEmail.AutoSize = true;
            this.pAbout_lntEmail.Location = new System.Drawing.Point(3, 0);
            this.pAbout_lntEmail.Name = "pAbout_lntEmail";
            this.pAbout_lntEmail.Size = new System.Drawing.Size(37, 13);
            this.pAbout_lntEmail.TabIndex = 5;
            this.pAbout_lntEmail.Text = "e-mail:";
            // 
            // pAbout_lnkSupport
            // 
            this.pAbout_lnkSupport.AutoSize = true;
            this.pAbout_lnkSupport.Location = new System.Drawing.Point(43, 0);
            this.pAbout_lnkSupport.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.pAbout_lnkSupport.Name = "pAbout_lnkSupport";
            this.pAbout_lnkSupport.Size = new System.Drawing.Size(0, 13);
            this.pAbout_lnkSupport.TabIndex = 6;
            this.pAbout_lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.pAbout_lnkSupport_LinkClicked);
            // 
            // pAbout_lNameComp
            // 
            this.pAbout_lNameComp.AutoSize = true;
            this.pAbout_lNameComp.Location = new System.Drawing.Point(3, 108);
            this.pAbout_lNameComp.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.pAbout_lNameComp.MaximumSize = new System.Drawing.Size(280, 500);
            this.pAbout_lNameComp.Name = "pAbout_lNameComp";
            this.pAbout_lNameComp.Size = new System.Drawing.Size(85, 13);
            this.pAbout_lNameComp.TabIndex = 7;
            this.pAbout_lNameComp.Text = "Name, Company";
            // 
            // pAbout_lKey
            // 
            this.pAbout_lKey.AutoSize = true;
            this.pAbout_lKey.Location = new System.Drawing.Point(3, 121);
            this.pAbout_lKey.Name = "pAbout_lKey";
            this.pAbout_lKey.Size = new System.Drawing.Size(25, 13);
            this.pAbout_lKey.TabIndex = 8;
            this.pAbout_lKey.Text = "Key";
            // 
            // pAbout_bOk
            // 
            this.pAbout_bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.pAbout_bOk.Location = new System.Drawing.Point(3, 0);
            this.pAbout_bOk.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.pAbout_bOk.Name = "pAbout_bOk";
            this.pAbout_bOk.Size = new System.Drawing.Size(79, 23);
            this.pAbout_bOk.TabIndex = 9;
            this.pAbout_bOk.Text = "&OK";
            this.pAbout_bOk.UseVisualStyleBackColor = true;
            this.pAbout_bOk.Click += new System.EventHandler(this.pAbout_bOk_Click);
            // 
            // pAbout_bDiagnostics
            // 
            this.pAbout_bDiagnostics.Location = new System.Drawing.Point(3, 29);
            this.pAbout_bDiagnostics.Name = "pAbout_bDiagnostics";
            this.pAbout_bDiagnostics.Size = new System.Drawing.Size(79, 23);
            this.pAbout_bDiagnostics.TabIndex = 10;
            this.pAbout_bDiagnostics.Text = "Diagnostics...";
            this.pAbout_bDiagnostics.UseVisualStyleBackColor = true;
            this.pAbout_bDiagnostics.Click += new System.EventHandler(this.pAbout_bDiagnostics_Click);
            // 
            // pAbout_lWarning
            // 
            this.pAbout_lWarning.AutoSize = true;
            this.pAbout_lWarning.BackColor = System.Drawing.SystemColors.Control;
            this.pAbout_lWarning.Location = new System.Drawing.Point(10, 0);
            this.pAbout_lWarning.Margin = new System.Windows.Forms.Padding(10, 0, 40, 0);
            this.pAbout_lWarning.MaximumSize = new System.Drawing.Size(253, 0);
            this.pAbout_lWarning.MinimumSize = new System.Drawing.Size(253, 52);
            this.pAbout_lWarning.Name = "pAbout_lWarning";
            this.pAbout_lWarning.Size = new System.Drawing.Size(253, 52);
            this.pAbout_lWarning.TabIndex = 11;
            this.pAbout_lWarning.Text = "This computer program is protected by copyright law and international treaties. Unauthorized reproduction or distribution of this program is prohibited.";
            // 
            // FullVersion
            // 
            this.FullVersion.AutoSize = true;
            this.FullVersion.Location = new System.Drawing.Point(3, 16);
            this.FullVersion.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.FullVersion.Name = "FullVersion";
            this.FullVersion.Size = new System.Drawing.Size(58, 13);
            this.FullVersion.TabIndex = 13;
            this.FullVersion.Text = "FullVersion";
            // 
            // pbBrandIcon
            // 
            this.pbBrandIcon.Location = new System.Drawing.Point(10, 10);
            this.pbBrandIcon.Margin = new System.Windows.Forms.Padding(10);
            this.pbBrandIcon.Name = "pbBrandIcon";
            this.pbBrandIcon.Size = new System.Drawing.Size(64, 64);
            this.pbBrandIcon.TabIndex = 14;
            this.pbBrandIcon.TabStop = false;
            // 
            // tlpMain
            // 
            this.tlpMain.AutoSize = true;
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.tlpTop, 0, 0);
            this.tlpMain.Controls.Add(this.tlpBottom, 0, 1);
            this.tlpMain.Location = new System.Drawing.Point(12, 12);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 2;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.Size = new System.Drawing.Size(400, 230);
            this.tlpMain.TabIndex = 15;
            this.tlpMain.Resize += new System.EventHandler(this.tlpMain_Resize);
            // 
            // tlpTop
            // 
            this.tlpTop.AutoSize = true;
            this.tlpTop.ColumnCount = 2;
            this.tlpTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpTop.Controls.Add(this.tlpStrings, 1, 0);
            this.tlpTop.Controls.Add(this.pbBrandIcon, 0, 0);
            this.tlpTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpTop.Location = new System.Drawing.Point(3, 3);
            this.tlpTop.Name = "tlpTop";
            this.tlpTop.RowCount = 1;
            this.tlpTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpTop.Size = new System.Drawing.Size(394, 153);
            this.tlpTop.TabIndex = 0;
            // 
            // tlpStrings
            // 
            this.tlpStrings.AutoSize = true;
            this.tlpStrings.ColumnCount = 1;
            this.tlpStrings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpStrings.Controls.Add(this.tlpMail, 0, 5);
            this.tlpStrings.Controls.Add(this.pAbout_lLicense, 0, 8);
            this.tlpStrings.Controls.Add(this.pAbout_lKey, 0, 7);
            this.tlpStrings.Controls.Add(this.pAbout_lProduct, 0, 0);
            this.tlpStrings.Controls.Add(this.pAbout_lNameComp, 0, 6);
            this.tlpStrings.Controls.Add(this.FullVersion, 0, 1);
            this.tlpStrings.Controls.Add(this.pAbout_lCopyright, 0, 2);
            this.tlpStrings.Controls.Add(this.pAbout_lnkProduct, 0, 4);
            this.tlpStrings.Controls.Add(this.lnkVendorUrl, 0, 3);
            this.tlpStrings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpStrings.Location = new System.Drawing.Point(87, 3);
            this.tlpStrings.Name = "tlpStrings";
            this.tlpStrings.RowCount = 9;
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpStrings.Size = new System.Drawing.Size(304, 147);
            this.tlpStrings.TabIndex = 0;
            // 
            // tlpMail
            // 
            this.tlpMail.AutoSize = true;
            this.tlpMail.ColumnCount = 2;
            this.tlpMail.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpMail.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpMail.Controls.Add(this.pAbout_lntEmail, 0, 0);
            this.tlpMail.Controls.Add(this.pAbout_lnkSupport, 1, 0);
            this.tlpMail.Location = new System.Drawing.Point(0, 84);
            this.tlpMail.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tlpMail.Name = "tlpMail";
            this.tlpMail.RowCount = 1;
            this.tlpMail.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMail.Size = new System.Drawing.Size(46, 13);
            this.tlpMail.TabIndex = 16;
            // 
            // lnkVendorUrl
            // 
            this.lnkVendorUrl.AutoSize = true;
            this.lnkVendorUrl.Location = new System.Drawing.Point(3, 45);
            this.lnkVendorUrl.Name = "lnkVendorUrl";
            this.lnkVendorUrl.Size = new System.Drawing.Size(0, 13);
            this.lnkVendorUrl.TabIndex = 17;
            this.lnkVendorUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkVendorUrl_LinkClicked);
            // 
            // tlpBottom
            // 
            this.tlpBottom.AutoSize = true;
            this.tlpBottom.ColumnCount = 2;
            this.tlpBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpBottom.Controls.Add(this.tlpButtons, 1, 0);
            this.tlpBottom.Controls.Add(this.pAbout_lWarning, 0, 0);
            this.tlpBottom.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpBottom.Location = new System.Drawing.Point(3, 162);
            this.tlpBottom.Name = "tlpBottom";
            this.tlpBottom.RowCount = 1;
            this.tlpBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpBottom.Size = new System.Drawing.Size(394, 58);
            this.tlpBottom.TabIndex = 1;
            // 
            // tlpButtons
            // 
            this.tlpButtons.AutoSize = true;
            this.tlpButtons.ColumnCount = 1;
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpButtons.Controls.Add(this.pAbout_bOk, 0, 0);
            this.tlpButtons.Controls.Add(this.pAbout_bDiagnostics, 0, 1);
            this.tlpButtons.Location = new System.Drawing.Point(306, 0);
            this.tlpButtons.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.tlpButtons.Name = "tlpButtons";
            this.tlpButtons.RowCount = 2;
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpButtons.Size = new System.Drawing.Size(85, 55);
            this.tlpButtons.TabIndex = 0;
            // 
            // About
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 254);
            this.Controls.Add(this.tlpMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.pbBrandIcon)).EndInit();
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpTop.ResumeLayout(false);
            this.tlpTop.PerformLayout();
            this.tlpStrings.ResumeLayout(false);
            this.tlpStrings.PerformLayout();
            this.tlpMail.ResumeLayout(false);
            this.tlpMail.PerformLayout();
            this.tlpBottom.ResumeLayout(false);
            this.tlpBottom.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label pAbout_lProduct;
        private System.Windows.Forms.Label pAbout_lCopyright;
        private System.Windows.Forms.Label pAbout_lLicense;
        private System.Windows.Forms.LinkLabel pAbout_lnkProduct;
        private System.Windows.Forms.Label pAbout_lntEmail;
        private System.Windows.Forms.LinkLabel pAbout_lnkSupport;
        private System.Windows.Forms.Label pAbout_lNameComp;
        private System.Windows.Forms.Label pAbout_lKey;
        private System.Windows.Forms.Button pAbout_bOk;
        private System.Windows.Forms.Button pAbout_bDiagnostics;
        private System.Windows.Forms.Label pAbout_lWarning;
        private System.Windows.Forms.Label FullVersion;
        private System.Windows.Forms.PictureBox pbBrandIcon;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.TableLayoutPanel tlpTop;
        private System.Windows.Forms.TableLayoutPanel tlpStrings;
        private System.Windows.Forms.TableLayoutPanel tlpMail;
        private System.Windows.Forms.TableLayoutPanel tlpBottom;
        private System.Windows.Forms.TableLayoutPanel tlpButtons;
        private System.Windows.Forms.LinkLabel lnkVendorUrl;
    }
}
