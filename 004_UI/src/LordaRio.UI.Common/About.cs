/*
 * Shows the product's About dialog. The constructor only builds the controls and colors them; the
 * caller must then call Init, which reads strings and settings through ProductManager, gets the
 * key worker and fills every label, link and the icon. The link handlers log the click and pass a
 * URL or mailto string to Process.Start. The Diagnostics handler asks for confirmation and a zip
 * path, then calls the native library. The resize handler fits the window around the auto-sized
 * main panel, using a flag so its own size change is ignored.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using LordaRio.ServiceClasses;
using LordaRio.Protection;
using LordaRio.Resources;

namespace LordaRio.UI.Common
{
    public partial class About : Form
    {
        /// <summary>
        /// Both imports bind to this file at first call, so a missing library only shows up as
        /// DllNotFoundException when Diagnostics runs.
        /// </summary>
        public const string DllName = "orcmn.dll";
        
        /// <summary>
        /// All of these stay null until Init assigns them, and the link handlers read _productUrl
        /// and _product.
        /// </summary>
        private string _product, _userName, _company, _keyString, _productUrl, _version;
        /// <summary>
        /// Set in Init; SetLicenseText and the Diagnostics handler dereference it, so neither may
        /// run before Init.
        /// </summary>
        private IKey _keyWorker;

        #region Native methods
        [DllImport(DllName)]
        public static extern int ORdiag(string file, int needzip, string prname, string gui, int build);

        /// <summary>
        /// Called from the Diagnostics handler before ORdiag, and only when the key worker maps the
        /// product to a code.
        /// </summary>
        [DllImport(DllName)]
        public static extern int Initialize(int product);
        #endregion

        /// <summary>
        /// Text is not set here; the labels keep their designer text until Init is called.
        /// </summary>
        public About()
        {
            InitializeComponent();
            SetColors();
        }

        /// <summary>
        /// Only the two buttons and the product and support links get theme colors; the vendor link
        /// keeps its default color.
        /// </summary>
        private void SetColors()
        {
            // Buttons
            pAbout_bOk.BackColor = Colors.ButtonBackColor;
            pAbout_bDiagnostics.BackColor = Colors.ButtonBackColor;
            pAbout_lnkProduct.LinkColor = Colors.LinkColor;
            pAbout_lnkSupport.LinkColor = Colors.LinkColor;
        }

        /// <summary>
        /// The "[ABOUT]" prefix is joined directly to the message with no separator.
        /// </summary>
        void Log(LogType type, string text)
        {
            Logger.Log(type, "[ABOUT]" + text, false);
        }

        /// <summary>
        /// Overwrites the field defaults declared below with resource text, so it must run before
        /// Init formats _copyright and sets the title.
        /// </summary>
        void InitializeStrings()
        {
            _warning = ProductManager.ReadResource("App/Strings/About/Warning");
            _diagnosticWarning = ProductManager.ReadResource("App/Strings/About/DiagnosticWarning");
            _diagnosticCaption = ProductManager.ReadResource("App/Strings/About/DiagnosticCaption");
            _copyright = ProductManager.ReadResource("App/Copyright");
            _title = ProductManager.ReadResource("App/Strings/About/Title");
            
            pAbout_bOk.Text = LordaRio.Resources.About.OkButtonText;
            pAbout_lnkSupport.Text = ProductManager.SupportEmail;
            // A missing or empty company name resource reads as "" here, which selects the
            // ContactSupport text for the label before the support address.
            if (string.IsNullOrEmpty(ProductManager.ReadResourceDefault("App/CompanyNameStr", "")))
            {
                pAbout_lntEmail.Text = ProductManager.ReadResource("App/Strings/About/ContactSupport");
            }
            else
            {
                pAbout_lntEmail.Text = LordaRio.Resources.About.EmailLabelText;
            }
        }

        /// <summary>
        /// Initial values, replaced by InitializeStrings; _copyright keeps a {0} placeholder that
        /// Init fills with the current year.
        /// </summary>
        private string _warning = "This computer program is protected by copyright law and international treaties. Unauthorized reproduction or distribution of this program is prohibited.";
        private string _diagnosticWarning = "You are about to perform diagnostics of your system. The diagnostic\r\nroutine will create a report on your system and email it to support staff\r\nfor analysis. \r\n\r\nDo you want to proceed?";
        private string _diagnosticCaption = "Diagnostics";
        private string _copyright = "Copyright © 1998-{0}";
        private string _title = "About";
        

        /// <summary>
        /// In normal mode the number is cast to LicenseVersion and the key worker supplies the
        /// text; in custom license mode the registration text is shown instead.
        /// </summary>
        private void SetLicenseText(int nLicense)
        {
            if (!ProductManager.UseCustomLicenseMode)
            {
                string licenseString = _keyWorker.GetLicenseString((LicenseVersion)nLicense);
                pAbout_lLicense.Text = licenseString;
                return;
            }
            
            pAbout_lLicense.Text = ProductManager.UseCustomLicenseMode ? CommonUtils.RegistrationText : "";
        }

        /// <summary>
        /// Returns true on every path. Demo mode clears the name and key labels and passes license
        /// number 0.
        /// </summary>
        public bool Init(bool bIsDemo)
        {
            InitializeStrings();

            _keyWorker = CommonUtils.GetKeyWorker();

            pAbout_lCopyright.Text = string.Format(_copyright, DateTime.Now.Year);
            _product = ProductManager.ProductName;
            // With detailed versions the build version gets its own line and the product label
            // holds only the name; otherwise the short version is appended to the name and the
            // version line is emptied.
            if (ProductManager.ShowDetailBuildVersionInAboutForm)
            {
                _version = ProductManager.ReadBuildVersion();
                FullVersion.Text = ProductManager.ReadResource("App/Strings/About/Version") + _version;
                pAbout_lProduct.Text = _product;
            }
            else
            {
                FullVersion.Text = string.Empty;
                _version = ProductManager.ShortBuildVersion;
                pAbout_lProduct.Text = _product + " " + _version;
            }

            // The beta text goes after the version, giving "Name Version BetaText".
            if (ProductManager.IsBetaVersion)
            {
                pAbout_lProduct.Text += " " + ProductManager.BetaText;
            }
            this.Text = _title;
            pAbout_bDiagnostics.Text = LordaRio.Resources.About.Diagnostics;

            if (!bIsDemo)
            {
                if (!ProductManager.UseCustomLicenseMode)
                {
                    _userName = ProductManager.ReadResource("User/Activation/Name");
                    // The out overload decides what is shown: the label is empty when the read
                    // fails.
                    pAbout_lNameComp.Text = ProductManager.ReadResource("User/Activation/Name", out _userName) ? _userName : "";
                    // The company is added only when it reads successfully and is non-empty,
                    // giving "Name, Company".
                    if (ProductManager.ReadResource("User/Activation/Company", out _company) && !String.IsNullOrEmpty(_company))
                    {
                        pAbout_lNameComp.Text += ", " + _company;
                    }
                    
                    // Under RMC authentication the key label is hidden; otherwise the stored key
                    // is decrypted for the current machine, or left empty if missing.
                    bool useRmc = ProductManager.CheckBooleanResource("Options/UseRMCAuthentication");
                    if (useRmc)
                    {
                        pAbout_lKey.Visible = false;
                    }
                    else
                    {
                        pAbout_lKey.Text = ProductManager.ReadResource("User/Activation/Key", out _keyString) ? _keyWorker.DecryptStringForCurrentMachine(_keyString) : "";
                        pAbout_lKey.Visible = true;
                    }

                    // The licensed products text is appended on a new line even when the label is
                    // hidden.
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
            
            // When the vendor link is turned off its text is empty, so there is nothing to click.
            if (ProductManager.ShowVendorLinkInAbout)
            {
                lnkVendorUrl.Text = ProductManager.SiteUrl;
            }
            else
            {
                lnkVendorUrl.Text = string.Empty;
            }
            
            LoadIcon(ProductManager.InternalProductHandle);
            pAbout_lWarning.Text = _warning;
            pAbout_bDiagnostics.Visible = ProductManager.ShowDiagnosticsButtonInAboutForm;

            return true;
        }



        /// <summary>
        /// Only logs; the dialog closes because the designer sets this button's DialogResult to OK.
        /// </summary>
        private void pAbout_bOk_Click(object sender, EventArgs e)
        {
            Log(LogType.Info, "Ok Click");
        }

        /// <summary>
        /// Exceptions from any step are logged, not shown to the user.
        /// </summary>
        private void pAbout_bDiagnostics_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "Diagnostics Click");
                // Only No returns here; with YesNo buttons, Yes is the only other result.
                if (MessageBox.Show(_diagnosticWarning, _diagnosticCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                    return;

                SaveFileDialog saveFileDialog = new SaveFileDialog
                                                    {
                                                        FileName = "ordiag.zip",
                                                        Filter = Resources.About.FileFilter
                                                    };

                string fileName;
                // Cancelling the save dialog ends the handler without calling native code.
                DialogResult result = saveFileDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    fileName = saveFileDialog.FileName;
                    // A result of -1 means no code for this product, so Initialize is skipped but
                    // ORdiag still runs.
                    int productCode = _keyWorker.ProductStringToOrcmnCode(ProductManager.InternalProductHandle);
                    try
                    {
                        if (productCode != -1)
                        {
                            Initialize(productCode + 0x100);
                        }
                        // The return value of ORdiag is ignored.
                        ORdiag(fileName, 1, null, "GUI", 0);
                    }
                    catch (DllNotFoundException ex)
                    {
                        // A missing library is logged with its own message; other failures fall
                        // through to the outer catch.
                        Log(LogType.Error, "Orcmn dll not found:" + ex.Message + " " + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "bDiagnostics_Click error" + ex.Message + " " + ex.StackTrace);
            }
        }

        private void pAbout_lnkProduct_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LogType.Info, "Product Link Click");
                Process.Start(_productUrl);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "lnkProduct_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Always requests a 64 by 64 icon; if none is found the picture is cleared.
        /// </summary>
        private void LoadIcon(string product)
        {
            Size size = new Size(64, 64);
            Icon productIcon = Images.GetProductIcon(product, size);
            pbBrandIcon.Size = size;
            pbBrandIcon.Image = productIcon == null ? null : productIcon.ToBitmap();
        }

        private void pAbout_lnkSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LogType.Info, "Support Link Click");
                // The address is taken from the label text, and the product name becomes the
                // subject.
                Process.Start("mailto:" + pAbout_lnkSupport.Text + @"?Subject=" + _product);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "lnkSupport_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// True only while SetFormSize is changing the window size, so the resize that change
        /// causes in tlpMain is ignored.
        /// </summary>
        private bool _skipMainPanelResize;

        private void tlpMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (_skipMainPanelResize)
                    return;
                SetFormSize();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "tlpMain_Resize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetFormSize()
        {
            try
            {
                _skipMainPanelResize = true;
                // Width adds the panel's left offset on both sides; height adds its top offset,
                // the frame height (window minus client) and 5. Example: panel at (12,12) sized
                // 400x230 with a 39-pixel frame gives 424 by 286.
                Size = new Size(tlpMain.Width + 2 * tlpMain.Location.X, tlpMain.Height + tlpMain.Location.Y + (Height - ClientSize.Height) + 5);
                _skipMainPanelResize = false;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetFormSize error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void lnkVendorUrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Log(LogType.Info, "lnkVendorUrl_LinkClicked");
                // Uses the label's current text, which Init set to the site URL or to empty.
                Process.Start(lnkVendorUrl.Text);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "lnkVendorUrl_LinkClicked error" + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
