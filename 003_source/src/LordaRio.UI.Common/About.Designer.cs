namespace LordaRio.UI.Common
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class About : Form
    {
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
            this.pAbout_lWarning.Text = "This computer program is protected by copyright law and international treaties. U" +
                "nauthorized reproduction or distribution of this program is prohibited.";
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

        #region Declarations

        public const string DllName = "orcmn.dll";

        private System.ComponentModel.IContainer components;
        private Label pAbout_lProduct;
        private Label pAbout_lCopyright;
        private Label pAbout_lLicense;
        private LinkLabel pAbout_lnkProduct;
        private Label pAbout_lntEmail;
        private LinkLabel pAbout_lnkSupport;
        private Label pAbout_lNameComp;
        private Label pAbout_lKey;
        private Button pAbout_bOk;
        private Button pAbout_bDiagnostics;
        private Label pAbout_lWarning;
        private Label FullVersion;
        private PictureBox pbBrandIcon;
        private TableLayoutPanel tlpMain;
        private TableLayoutPanel tlpTop;
        private TableLayoutPanel tlpStrings;
        private TableLayoutPanel tlpMail;
        private TableLayoutPanel tlpBottom;
        private TableLayoutPanel tlpButtons;
        private LinkLabel lnkVendorUrl;

        private string _product;
        private string _userName;
        private string _company;
        private string _keyString;
        private string _warning = "This computer program is protected by copyright law and international treaties. Unauthorized" +
                                  " reproduction or distribution of this program is prohibited.";

        private string _diagnosticWarning = "You are about to perform diagnostics of your system. The diagnostic\r\nroutine wil" +
          "l create a report on your system and email it to support staff" +
          "\r\nfor analysis. \r\n\r\nDo you want to proceed?";

        private string _diagnosticCaption = "Diagnostics";
        private string _productUrl;
        private string _version;
        private string _copyright = "Copyright © 1998-{0}";

        [DllImport(DllName)]
        public static extern int ORdiag(string file, int needzip, string prname, string gui, int build);

        [DllImport(DllName)]
        public static extern int Initialize(int product);

        private LordaRio.Protection.IKey _keyWorker;
        private string _title = "About";

        #endregion

        #region Constructor

        public About()
        {
            InitializeComponent();
            SetColors();
        }

        private void SetColors()
        {
            pAbout_bOk.BackColor = LordaRio.Resources.Colors.ButtonBackColor;
            pAbout_bDiagnostics.BackColor = LordaRio.Resources.Colors.ButtonBackColor;
            pAbout_lnkProduct.LinkColor = LordaRio.Resources.Colors.LinkColor;
            pAbout_lnkSupport.LinkColor = LordaRio.Resources.Colors.LinkColor;
        }
        #endregion
        #region Private Methods

        private void Log(LordaRio.ServiceClasses.LogType type, string text)
        {
            LordaRio.ServiceClasses.Logger.Log(type, "[ABOUT]" + text, false);
        }

        private void InitializeStrings()
        {
            _warning = ProductManager.ReadResource("App/Strings/About/Warning");
            _diagnosticWarning = ProductManager.ReadResource("App/Strings/About/DiagnosticWarning");
            _diagnosticCaption = ProductManager.ReadResource("App/Strings/About/DiagnosticCaption");
            _copyright = ProductManager.ReadResource("App/Copyright");
            _title = ProductManager.ReadResource("App/Strings/About/Title");
            pAbout_bOk.Text = LordaRio.Resources.About.OkButtonText;
            pAbout_lnkSupport.Text = ProductManager.SupportEmail;
            if (string.IsNullOrEmpty(ProductManager.ReadResourceDefault("App/CompanyNameStr", "")))
            {
                pAbout_lntEmail.Text = ProductManager.ReadResource("App/Strings/About/ContactSupport");
            }
            else
            {
                pAbout_lntEmail.Text = LordaRio.Resources.About.EmailLabelText;
            }
        }

        private void SetLicenseText(int nLicense)
        {
            if (!ProductManager.UseCustomLicenseMode)
            {
                var str = _keyWorker.GetLicenseString((LordaRio.Protection.LicenseVersion)nLicense);
                pAbout_lLicense.Text = str;
            }
            else
            {
                pAbout_lLicense.Text = ProductManager.UseCustomLicenseMode ? CommonUtils.RegistrationText : "";
            }
        }

        public bool Init(bool bIsDemo)
        {
            InitializeStrings();
            _keyWorker = CommonUtils.GetKeyWorker();
            pAbout_lCopyright.Text = _copyright;
            _product = ProductManager.ProductName;
            if (ProductManager.ShowDetailBuildVersionInAboutForm)
            {
                _version = ProductManager.ReadBuildVersion();
                FullVersion.Text = ProductManager.ReadResource("App/Strings/About/Version") + _version;
                pAbout_lProduct.Text = _product;
            }
            else
            {
                FullVersion.Text = String.Empty;
                _version = ProductManager.ShortBuildVersion;
                pAbout_lProduct.Text = _product + " " + _version;
            }

            if (ProductManager.IsBetaVersion)
            {
                pAbout_lProduct.Text += " " + ProductManager.BetaText;
            }

            Text = _title;

            pAbout_bDiagnostics.Text = LordaRio.Resources.About.Diagnostics;

            if (!bIsDemo)
            {
                if (!ProductManager.UseCustomLicenseMode)
                {
                    _userName = ProductManager.ReadResource("User/Activation/Name");
                    pAbout_lNameComp.Text = ProductManager.ReadResource("User/Activation/Name", out _userName)
                        ? _userName
                        : "";

                    if (ProductManager.ReadResource("User/Activation/Company", out _company))
                    {
                        if (_company != "" && _company != null)
                            pAbout_lNameComp.Text += ", " + _company;
                    }

                    var rmc = ProductManager.CheckBooleanResource("Options/UseRMCAuthentication");

                    if (rmc)
                    {
                        pAbout_lKey.Visible = false;
                    }
                    else
                    {
                        pAbout_lKey.Text = ProductManager.ReadResource("User/Activation/Key", out _keyString)
                            ? _keyWorker.DecryptStringForCurrentMachine(_keyString)
                            : "";
                        pAbout_lKey.Visible = true;
                    }
                    pAbout_lKey.Text += Environment.NewLine;
                    pAbout_lKey.Text += ProductManager.GetLicensedProductsText();
                }
                else
                {
                    pAbout_lNameComp.Text = "";
                    pAbout_lKey.Text = "";
                }

                SetLicenseText(_keyWorker.LicenseType);
            }
            else
            {
                pAbout_lNameComp.Text = "";
                pAbout_lKey.Text = "";
                SetLicenseText(0);
            }

            _productUrl = ProductManager.ProductUrl;
            pAbout_lnkProduct.Text = _productUrl;
            if (ProductManager.ShowVendorLinkInAbout)
            {
                lnkVendorUrl.Text = ProductManager.SiteUrl;
            }
            else
            {
                lnkVendorUrl.Text = String.Empty;
            }

            LoadIcon(ProductManager.InternalProductHandle);
            pAbout_lWarning.Text = _warning;
            pAbout_bDiagnostics.Visible = ProductManager.ShowDiagnosticsButtonInAboutForm;
            return true;
        }

        private void pAbout_bOk_Click(object sender, EventArgs e)
        {
            Log(LordaRio.ServiceClasses.LogType.LogTrace, "Ok Click");
        }

        private void pAbout_bDiagnostics_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LordaRio.ServiceClasses.LogType.LogTrace, "Diagnostics Click");
                var result1 = MessageBox.Show(_diagnosticWarning, _diagnosticCaption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result1 != DialogResult.No)
                {
                    var saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = "ordiag.zip";
                    saveFileDialog.Filter = LordaRio.Resources.About.FileFilter;
                    DialogResult result = saveFileDialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        var filePath = saveFileDialog.FileName;
                        var code = _keyWorker.ProductStringToOrcmnCode(ProductManager.InternalProductHandle);
                        try
                        {
                            if (code != -1)
                            {
                                Initialize(code + 256);
                            }
                            ORdiag(filePath, 1, null, "GUI", 0);
                        }
                        catch (DllNotFoundException ex)
                        {
                            Log(LordaRio.ServiceClasses.LogType.LogError,
                                "Orcmn dll not found:" + ex.Message + " " + ex.StackTrace);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                    "bDiagnostics_Click error" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void pAbout_lnkProduct_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LordaRio.ServiceClasses.LogType.LogTrace, "Product Link Click");
                System.Diagnostics.Process.Start(_productUrl);
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                  "lnkProduct_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void LoadIcon(string product)
        {
            var brandIconSize = new Size(64, 64);
            Icon icon = LordaRio.Resources.Images.GetProductIcon(product, brandIconSize);
            pbBrandIcon.Size = brandIconSize;
            pbBrandIcon.Image = icon.ToBitmap();
        }

        private void pAbout_lnkSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LordaRio.ServiceClasses.LogType.LogTrace, "Support Link Click");
                System.Diagnostics.Process.Start("mailto:" + pAbout_lnkSupport.Text + "?Subject=" + _product);
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                  "lnkSupport_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }

        bool _skipMainPanelResize = false;

        private void tlpMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (_skipMainPanelResize)
                {
                    return;
                }
                SetFormSize();
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                  "tlpMain_Resize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetFormSize()
        {
            try
            {
                _skipMainPanelResize = true;
                this.Size = new Size(tlpMain.Width + 2 * tlpMain.Location.X,
                        tlpMain.Height + tlpMain.Location.Y + (Height - ClientSize.Height) + 5);
                _skipMainPanelResize = false;
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                "SetFormSize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void lnkVendorUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LordaRio.ServiceClasses.LogType.LogTrace, "lnkVendorUrl_LinkClicked");
                System.Diagnostics.Process.Start(lnkVendorUrl.Text);
            }
            catch (Exception ex)
            {
                Log(LordaRio.ServiceClasses.LogType.LogError,
                  "lnkVendorUrl_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion
    }
}
