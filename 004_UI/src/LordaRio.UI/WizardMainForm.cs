/*
 * Hosts a license-management wizard in the main window. The constructor builds and localizes the
 * controls, checks the license through the key worker, and picks how to launch the wizard from the
 * run mode and the check result. LaunchLicenseManager loads LicenseManager.dll by reflection,
 * takes named controls from its PanelsOrlm instance, binds them to a Wizard inside pContainer, and
 * adds the mode, authentication, key, code and confirmation pages. When the wizard is cancelled or
 * finishes, the cancel handler reads its result and either closes the form, exits the application,
 * or writes the license type back and checks it again. The resize handlers keep pContainer and the
 * containers in _containerList at the same place, size and anchors, and the auto-update members
 * close the form on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using LordaRio.ServiceClasses;

using LordaRio.UI.Common;
using LordaRio.Protection;
using LordaRio.Resources;
using Microsoft.API;
using UiCommon.src;
using About = LordaRio.UI.Common.About;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Wizard = LordaRio.UI.Common.Wizard;

namespace LordaRio.UI
{
    public class WizardMainForm : Form, IAutoUpdateMainForm
    {
        /// <summary>
        /// English fallback texts. InitializeStrings replaces all three with resource strings
        /// during construction and again when the wizard strings are reloaded.
        /// </summary>
        string _uiCtorErrorText = "An error occured while creating user interface. Try reinstalling the application. If the problem remains, please contact our support team.";
        string _expiredKeyError = "The license key has expired.";
        string _expiredCurrentKeyError = "Current license key has expired.";

        /// <summary>
        /// Stack of extra containers kept in step with pContainer. The Set* helpers copy
        /// pContainer's location, size and anchors onto every entry, and CancelContainer hides and
        /// removes only the last one.
        /// </summary>
        private readonly List<WizardContainer> _containerList = new List<WizardContainer>();

        /// <summary>
        /// Win32 SendMessage import. LoadIcon uses it to give the window its big and small icons,
        /// with the boolean sent as wparam.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessage")]
        public static extern int SendMessage(
        int hwnd,
        int msg,
        bool wparam,
        IntPtr lparam);

        private IContainer components;
        private MenuStrip menuStrip;
        private StatusStrip statusStrip;
        private OpenFileDialog openFileDialog;
        private Panel panel_Arrow;
        private Panel pContainer;
        private FolderBrowserDialog folderBrowserDialog;
        private Panel panel_OR;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabelVersion;
        private ToolStripStatusLabel toolStripStatusLabelLicense;
        private ToolStripProgressBar toolStripProgressBar1;
        private Button bSupport;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem contentToolStripMenuItem;
        private ToolTip ttRecover;
        private ToolTip ttSupport;
        private ToolTip ttOrder;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem goToCToolStripMenuItem;
        private ToolStripMenuItem goToProductWebSiteToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem openLogFolderToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem6;
        public Label labelTitle;

        /// <summary>
        /// Type of LordaRio.LicenseManager.PanelsOrlm, resolved from LicenseManager.dll at run
        /// time. Its instance is held in _panelsOrlm, and every member is reached through
        /// reflection.
        /// </summary>
        private Type TPanelsOrlm;
        /// <summary>
        /// Set to true after a successful deactivation while running in one of the Ug modes, just
        /// after the form has been hidden and closed.
        /// </summary>
        public bool ShouldClose;
        /// <summary>
        /// Decides whether a failed or unfinished wizard closes the form. The constructor sets it
        /// false only for RunNormal, then forces it true when a failed license check launches the
        /// wizard. The cancel handler clears it once the wizard has ended.
        /// </summary>
        private bool _quitOnLicenseFail;
        private readonly MainMode _runMode;
        private Icon _mSmallIcon;
        private Icon _mBigIcon;
        /// <summary>
        /// Resize bounds for pContainer: _pContainerMaxX is the preferred left edge and
        /// _pContainerOffset is the right margin. CalculateSize sets both.
        /// </summary>
        private int _pContainerMaxX;
        private int _pContainerMinX;
        private int _pContainerOffset;
        private object _panelsOrlm;
        private Wizard _wizard;
        private LicenseVersion _license;
        private readonly IKey _keyWorker;
        private Icon _mainIcon;
        /// <summary>
        /// Set only after CalculateSize and AttachEventHandlers have run, so that ui_Resize ignores
        /// resize events raised before the layout bounds exist.
        /// </summary>
        private readonly bool _mBResizeEnable;
        /// <summary>
        /// Set after a successful activation in a Ug mode, once SwitchToDataBrowser has closed the
        /// form.
        /// </summary>
        public bool NeedReloadLicense;

        /// <summary>
        /// Disposes the designer components container, which owns the three tooltips, before the
        /// base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. pContainer starts at x 176, the same value CalculateSize uses as
        /// _pContainerMaxX. bSupport starts disabled until LaunchLicenseManager enables it. The
        /// Resize handler is attached separately by AttachEventHandlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardMainForm));
            menuStrip = new System.Windows.Forms.MenuStrip();
            fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            openLogFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            contentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            goToCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            goToProductWebSiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            statusStrip = new System.Windows.Forms.StatusStrip();
            toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabelLicense = new System.Windows.Forms.ToolStripStatusLabel();
            openFileDialog = new System.Windows.Forms.OpenFileDialog();
            panel_Arrow = new System.Windows.Forms.Panel();
            pContainer = new System.Windows.Forms.Panel();
            folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            panel_OR = new System.Windows.Forms.Panel();
            bSupport = new System.Windows.Forms.Button();
            ttRecover = new System.Windows.Forms.ToolTip(components);
            ttSupport = new System.Windows.Forms.ToolTip(components);
            ttOrder = new System.Windows.Forms.ToolTip(components);
            labelTitle = new System.Windows.Forms.Label();
            menuStrip.SuspendLayout();
            statusStrip.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip
            // 
            menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            fileToolStripMenuItem,
            helpToolStripMenuItem});
            menuStrip.Location = new System.Drawing.Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            menuStrip.Size = new System.Drawing.Size(784, 24);
            menuStrip.TabIndex = 0;
            menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            openLogFolderToolStripMenuItem,
            toolStripMenuItem6,
            exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            fileToolStripMenuItem.Text = "&File";
            // 
            // openLogFolderToolStripMenuItem
            // 
            openLogFolderToolStripMenuItem.Name = "openLogFolderToolStripMenuItem";
            openLogFolderToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            openLogFolderToolStripMenuItem.Text = "Open &Log Folder...";
            openLogFolderToolStripMenuItem.Click += new System.EventHandler(openLogFolderToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            toolStripMenuItem6.Name = "toolStripMenuItem6";
            toolStripMenuItem6.Size = new System.Drawing.Size(168, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            exitToolStripMenuItem.Text = "E&xit";
            exitToolStripMenuItem.Click += new System.EventHandler(exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            contentToolStripMenuItem,
            toolStripMenuItem2,
            goToCToolStripMenuItem,
            goToProductWebSiteToolStripMenuItem,
            toolStripSeparator3,
            aboutToolStripMenuItem});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            helpToolStripMenuItem.Text = "&Help";
            // 
            // contentToolStripMenuItem
            // 
            contentToolStripMenuItem.Name = "contentToolStripMenuItem";
            contentToolStripMenuItem.ShortcutKeyDisplayString = "F1";
            contentToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
            contentToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            contentToolStripMenuItem.Text = "Contents and &Index";
            contentToolStripMenuItem.Click += new System.EventHandler(contentToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(238, 6);
            // 
            // goToCToolStripMenuItem
            // 
            goToCToolStripMenuItem.Name = "goToCToolStripMenuItem";
            goToCToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            goToCToolStripMenuItem.Text = "Go to &Customer Support Online";
            goToCToolStripMenuItem.Click += new System.EventHandler(goToCToolStripMenuItem_Click);
            // 
            // goToProductWebSiteToolStripMenuItem
            // 
            goToProductWebSiteToolStripMenuItem.Name = "goToProductWebSiteToolStripMenuItem";
            goToProductWebSiteToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            goToProductWebSiteToolStripMenuItem.Text = "&Go to {0} Web Site";
            goToProductWebSiteToolStripMenuItem.Click += new System.EventHandler(goToProductWeSiteToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(238, 6);
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            aboutToolStripMenuItem.Text = "&About";
            aboutToolStripMenuItem.Click += new System.EventHandler(aboutToolStripMenuItem_Click);
            // 
            // statusStrip
            // 
            statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripStatusLabel1,
            toolStripProgressBar1,
            toolStripStatusLabelVersion,
            toolStripStatusLabelLicense});
            statusStrip.Location = new System.Drawing.Point(0, 538);
            statusStrip.Name = "statusStrip";
            statusStrip.Size = new System.Drawing.Size(784, 24);
            statusStrip.TabIndex = 1;
            statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new System.Drawing.Size(597, 19);
            toolStripStatusLabel1.Spring = true;
            toolStripStatusLabel1.Text = "Ready";
            toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            toolStripProgressBar1.Margin = new System.Windows.Forms.Padding(10, 5, 10, 3);
            toolStripProgressBar1.Name = "toolStripProgressBar1";
            toolStripProgressBar1.Size = new System.Drawing.Size(200, 16);
            toolStripProgressBar1.Visible = false;
            // 
            // toolStripStatusLabelVersion
            // 
            toolStripStatusLabelVersion.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            toolStripStatusLabelVersion.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
            toolStripStatusLabelVersion.Size = new System.Drawing.Size(68, 19);
            toolStripStatusLabelVersion.Text = "Version 0.1";
            // 
            // toolStripStatusLabelLicense
            // 
            toolStripStatusLabelLicense.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            toolStripStatusLabelLicense.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            toolStripStatusLabelLicense.Margin = new System.Windows.Forms.Padding(0, 3, 13, 2);
            toolStripStatusLabelLicense.Name = "toolStripStatusLabelLicense";
            toolStripStatusLabelLicense.Size = new System.Drawing.Size(91, 19);
            toolStripStatusLabelLicense.Text = "Demo Licencse";
            // 
            // openFileDialog
            // 
            openFileDialog.FileName = "openFileDialog1";
            // 
            // panel_Arrow
            // 
            panel_Arrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            panel_Arrow.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel_Arrow.Location = new System.Drawing.Point(0, 260);
            panel_Arrow.Name = "panel_Arrow";
            panel_Arrow.Size = new System.Drawing.Size(784, 278);
            panel_Arrow.TabIndex = 302;
            // 
            // pContainer
            // 
            pContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            pContainer.BackColor = System.Drawing.SystemColors.Window;
            pContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            pContainer.Location = new System.Drawing.Point(176, 127);
            pContainer.Name = "pContainer";
            pContainer.Size = new System.Drawing.Size(580, 382);
            pContainer.TabIndex = 300;
            pContainer.LocationChanged += new System.EventHandler(pContainer_LocationChanged);
            // 
            // panel_OR
            // 
            panel_OR.BackColor = System.Drawing.SystemColors.Control;
            panel_OR.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            panel_OR.Location = new System.Drawing.Point(17, 72);
            panel_OR.Name = "panel_OR";
            panel_OR.Size = new System.Drawing.Size(247, 40);
            panel_OR.TabIndex = 301;
            // 
            // bSupport
            // 
            bSupport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            bSupport.Enabled = false;
            bSupport.FlatAppearance.BorderSize = 0;
            bSupport.Location = new System.Drawing.Point(674, 80);
            bSupport.Name = "bSupport";
            bSupport.Size = new System.Drawing.Size(82, 32);
            bSupport.TabIndex = 501;
            bSupport.Text = "&Support";
            bSupport.UseVisualStyleBackColor = true;
            bSupport.Click += new System.EventHandler(bSupport_Click);
            bSupport.MouseEnter += new System.EventHandler(bSupport_MouseEnter);
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelTitle.Location = new System.Drawing.Point(12, 40);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new System.Drawing.Size(115, 25);
            labelTitle.TabIndex = 503;
            labelTitle.Text = "Application";
            // 
            // WizardMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(labelTitle);
            this.Controls.Add(this.bSupport);
            this.Controls.Add(pContainer);
            this.Controls.Add(menuStrip);
            this.Controls.Add(panel_Arrow);
            this.Controls.Add(statusStrip);
            this.Controls.Add(panel_OR);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = menuStrip;
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "WizardMainForm";
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Application";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(ui_FormClosing);
            this.Shown += new System.EventHandler(this.WizardMainForm_Shown);
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// True for the Ug run modes. The combined value RunLmNormalUg | RunLmActivateByRMCUg is
        /// compared as an exact value, so any other flag combination returns false.
        /// </summary>
        private bool WorkingFromUg { get { if (_runMode == MainMode.RunLmActivateUg ||
            _runMode == MainMode.RunLmDeactivateUg ||
            _runMode == MainMode.RunLmNormalUg ||
            _runMode == MainMode.RunLmActivateByRMCUg ||
            _runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg))
            return true; return false; } }

        /// <summary>
        /// Loads the localized error texts. It runs in the constructor and again from
        /// InitializeWizardStrings, so the last resource read wins.
        /// </summary>
        private void InitializeStrings()
        {
            _uiCtorErrorText = Common.ProductManager.ReadResource("App/Strings/LicenseManager/InitializingError");
            _expiredKeyError = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Key/ExpiredKeyError");
            _expiredCurrentKeyError = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Key/ExpiredCurrentKeyError");
        }
        /// <summary>
        /// Loads localized menu and button captions from resource paths.
        /// </summary>
        public void InitializeTexts()
        {
            fileToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/File/File");
            openLogFolderToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/File/OpenLogFolder");
            exitToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/File/Exit");
            helpToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/Help/Help");
            contentToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/Help/Contents");
            goToCToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/Help/Support");
            goToProductWebSiteToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/Help/GoToWebSite");

            // The website caption may hold a {0} placeholder. It is filled with the product name
            // here, and LoadControls formats the same caption again later.
            if (goToProductWebSiteToolStripMenuItem.Text.Contains("{0}"))
            {
                string t = goToProductWebSiteToolStripMenuItem.Text;
                t = string.Format(t, Common.ProductManager.ProductName);
                goToProductWebSiteToolStripMenuItem.Text = t;
            }

            aboutToolStripMenuItem.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Menus/Help/About");

            bSupport.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Support");
        }

        /// <summary>
        /// On Server Core the menu items that open a folder, help or a web page are disabled.
        /// EnableMenuItems and LaunchLicenseManager also leave the support item alone on that OS.
        /// </summary>
        private void InitializeMenus()
        {
            if (Common.CommonUtils.CheckServerCoreOs())
            {
                openLogFolderToolStripMenuItem.Enabled = false;
                contentToolStripMenuItem.Enabled = false;
                goToCToolStripMenuItem.Enabled = false;
                goToProductWebSiteToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Re-reads every localized wizard text from the resource paths stored on each page, then
        /// redraws. Until LaunchLicenseManager has created _panelsOrlm, only the Support caption is
        /// refreshed.
        /// </summary>
        public void InitializeWizardStrings()
        {
            bSupport.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/Buttons/Support");
            if (_panelsOrlm == null) return;

            InitializeStrings();

            foreach (Wizard.Page page in _wizard.Pages)
            {
                if (page != null)
                {
                    // Only pages added with a non-empty title path get a new title. The key page
                    // is added with empty paths, so it keeps its text.
                    if (!string.IsNullOrEmpty(page.TitlePath))
                    {
                        page.Title = Common.ProductManager.ReadResource(page.TitlePath);
                    }
                    // Messages are refreshed only on pages that have an intro path. Intro messages
                    // take the intro text, and any message with its own XmlPath takes the text
                    // read from that path through a new NotificationMessage.
                    if (!string.IsNullOrEmpty(page.IntroPath))
                    {
                        foreach (NotificationMessage msg in page.MessagesList)
                        {
                            if (msg.Type == NotificationMessage.MessageTypes.Intro)
                            {
                                msg.Message = Common.ProductManager.ReadResource(page.IntroPath);
                            }
                            if (!(string.IsNullOrEmpty(msg.XmlPath)))
                            {
                                NotificationMessage nm = new NotificationMessage(msg.Type,
                                    Common.ProductManager.ReadResource(msg.XmlPath), msg.XmlPath);
                                msg.Message = nm.Message;
                            }
                        }
                        // Redraws the message area once per page whose messages were refreshed.
                        // The header is redrawn once, after the loop.
                        _wizard.DrawMessages();
                    }
                }
            }

            _wizard.DrawHeader();
        }

        /// <summary>
        /// Shows the text in a modal exclamation box titled with the company name and always
        /// returns 1, so callers can use it as an exit code.
        /// </summary>
        public static int ShowErrorMessage(string message)
        {
            MessageBox.Show(message, Resources.Common.CompanyName, MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
            return 1;
        }

        #region Constructors

        /// <summary>
        /// Builds the form, then decides from the run mode and the license check whether to launch
        /// the license wizard and with which LaunchLmParams.
        /// </summary>
        public WizardMainForm(MainMode mode)
        {
            try
            {
                Log(LogType.Info, "UI constructor begins");

                // Creates a throwaway WebBrowser inside a UserControl off Server Core. Any failure
                // other than UnauthorizedAccessException is ignored, so the form still builds.
                try
                {
                    if (!CommonUtils.CheckServerCoreOs())
                    {
                        var dummy = new UserControl();
                        dummy.Controls.Add(new WebBrowser());
                    }
                }
                catch (UnauthorizedAccessException) { throw; }
                catch (Exception) { }

                // InitializeComponent must come first, because the following calls set texts and
                // states on the controls it creates.
                InitializeComponent();
                InitializeStrings();
                InitializeTexts();
                InitializeMenus();

                menuStrip.BackColor = DefaultBackColor;

                _runMode = mode;
                _quitOnLicenseFail = true;
                // _quitOnLicenseFail is false only in RunNormal, so a wizard cancelled in the
                // other modes closes the form.
                if (_runMode == MainMode.RunNormal) _quitOnLicenseFail = false;

                // CalculateSize must run before the Resize handler is attached and resizing is
                // enabled, because ui_Resize reads the bounds it computes.
                CalculateSize();
                AttachEventHandlers();

                toolStripStatusLabel1.Text = Common.ProductManager.ReadResource("App/Strings/LicenseManager/ReadyText");
                _mBResizeEnable = true;

                // LoadIcon reads Handle, which creates the window handle here so that SendMessage
                // has a target.
                LoadIcon(Common.ProductManager.InternalProductHandle);
                // The same product date is passed to CheckLicense. The cancel handler takes a
                // fresh one later.
                DateTime dt = Common.ProductManager.GetDateTime();

                int checkLicResult;
                // In custom license mode no key worker is created, so _keyWorker stays null, the
                // license is taken as ServiceVersion, and the check result is 0.
                if (!Common.ProductManager.UseCustomLicenseMode)
                {
                    _keyWorker = CommonUtils.GetKeyWorker();
                    
                    _license = Common.ProductManager.GetDllLicenseVersion(null);
                    
                    checkLicResult = CheckLicense(dt);
                }
                else
                {
                    _license = LicenseVersion.ServiceVersion;
                    checkLicResult = 0;
                }

                // License-manager run modes always show the wizard. The mode picks the parameters,
                // and the check result refines them. For example, RunLmDeactivate with a
                // DeactivationRequired result launches LimitDeactivate instead of Deactivate.
                if (_runMode == MainMode.RunLmActivate || 
                    _runMode == MainMode.RunLmDeactivate || 
                     _runMode == MainMode.RunLmNormal ||
                     _runMode == MainMode.RunLmActivateUg ||
                    _runMode == MainMode.RunLmDeactivateUg ||
                    _runMode == MainMode.RunLmNormalUg ||
                    _runMode == MainMode.RunLmActivateByRMCUg ||
                    _runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg)
                    )
                {
                    LoadControls(this);
                    if (_runMode == MainMode.RunLmActivate || _runMode == MainMode.RunLmActivateUg)
                    {
                        LaunchLicenseManager(LaunchLmParams.Activate);
                    }
                    else if (_runMode == MainMode.RunLmDeactivate ||
                        _runMode == MainMode.RunLmDeactivateUg)
                    {
                        LaunchLicenseManager((checkLicResult == (int)KeyErrors.DeactivationRequired)
                                                 ? LaunchLmParams.LimitDeactivate
                                                 : LaunchLmParams.Deactivate);
                    }
                    else if (_runMode == MainMode.RunLmActivateByRMCUg)
                    {
                        // With RunLmActivateByRMCUg, a UseRmc result adds
                        // ActivationWithDeactivation to RMC activation. The combined Ug mode adds
                        // ForceRmcActivation instead.
                        LaunchLicenseManager((checkLicResult == (int)KeyErrors.UseRmc) ?
                                                 LaunchLmParams.RmcActivation | LaunchLmParams.ActivationWithDeactivation
                                                 : LaunchLmParams.RmcActivation);
                    }
                    else if (_runMode == MainMode.RunLmNormal ||
                        _runMode == MainMode.RunLmNormalUg)
                    {
                        LaunchLicenseManager(LaunchLmParams.NoMode);
                    }
                    else if (_runMode == (MainMode.RunLmNormalUg | MainMode.RunLmActivateByRMCUg))
                    {
                        LaunchLicenseManager((checkLicResult == (int)KeyErrors.UseRmc) ?
                                                 LaunchLmParams.ForceRmcActivation | LaunchLmParams.RmcActivation
                                                 : LaunchLmParams.RmcActivation);
                    }
                }
                else
                {
                    // In the other modes the wizard opens only when the license check failed (a
                    // non-zero result) and the product name is not the literal FAIL. A result of 0
                    // leaves the form without a wizard.
                    Log(LogType.Info, _license == LicenseVersion.DemoVersion ? "Dll version: DEMO" : "Dll version: RELEASE");

                    if ((checkLicResult != 0) && CheckXmlValidity())
                    {
                        Log(LogType.Info, "Prepare to start loading controls...");
                        LoadControls(this);
                        _quitOnLicenseFail = true;

                        // An expired key launches activation with ExpiredKey, which adds a warning
                        // to the key or authentication page. DeactivationRequired launches plain
                        // activation, and any other error uses NoMode.
                        if (checkLicResult == (int)KeyErrors.ExpiredKeyError)
                        {
                            LaunchLicenseManager(LaunchLmParams.Activate | LaunchLmParams.ExpiredKey);
                        }
                        else if (checkLicResult == (int)KeyErrors.DeactivationRequired)
                        {
                            LaunchLicenseManager(LaunchLmParams.Activate);
                        }
                        else LaunchLicenseManager(LaunchLmParams.NoMode);
                    }
                    Log(LogType.Info, "UI SUCCESSFULL STARTED AT: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (UnauthorizedAccessException) { throw; }
            catch (FileNotFoundException) { throw; }
            catch (Exception ex)
            {
                Log(LogType.Error, " UI CONSTRUCTOR EXCEPTION " + ex.Message + Environment.NewLine + ex.StackTrace);
                ShowErrorMessage(ex is InvalidSignException ? ex.Message : _uiCtorErrorText);
                Close();
            }
        }

        #endregion

        /// <summary>
        /// Adds the [UI] prefix to every message and passes false as the logger's third argument.
        /// </summary>
        private void Log(LogType type, string message)
        {
            Logger.Log(type, string.Format("[UI]{0}", message), false);
        }

        /// <summary>
        /// A message with id 0x7E8 and WParam 10 brings the window stored in
        /// CommonUtils.ActiveFormHandle to the front and is consumed. This happens only when that
        /// handle is non-zero. Every other message gets default processing.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == 0x7E8 && (int)msg.WParam == 10 && CommonUtils.ActiveFormHandle != IntPtr.Zero)
            {
                Win32.ShowWindowToFront(CommonUtils.ActiveFormHandle);
                Win32._ForceForegroundWindow(CommonUtils.ActiveFormHandle);
                return;
            }
            base.WndProc(ref msg);
        }

        private void AttachEventHandlers()
        {
            this.Resize += new EventHandler(ui_Resize);
        }

        /// <summary>
        /// Saves the designer icon for LoadIcon's fallback. It sets the resize bounds to a 28-pixel
        /// right margin and a 176-pixel preferred left edge, then shrinks pContainer if it
        /// overflows the client area.
        /// </summary>
        private void CalculateSize()
        {
            Log(LogType.Info, "Calculating sizes...");

            _mainIcon = this.Icon;
            _pContainerOffset =
                this.ClientSize.Width - pContainer.Location.X - pContainer.Width;
            _pContainerMinX = _pContainerOffset;
            _pContainerMaxX = pContainer.Location.X;

            _pContainerOffset = 28;
            _pContainerMinX = _pContainerOffset;
            _pContainerMaxX = 176;

            // The height is clamped to leave the status strip and 8 pixels free. With the designer
            // size, 127 + 382 = 509 fits in 562, so nothing changes. A 480-pixel client would give
            // 480 - 127 - 24 - 8 = 321.
            if (pContainer.Location.Y + pContainer.Height > this.ClientSize.Height)
            {
                pContainer.Height = this.ClientSize.Height - pContainer.Location.Y - statusStrip.Height - 8;
            }

            // The width clamp keeps the 28-pixel right margin. With the designer values, 176 + 580
            // = 756 fits in 784.
            if (pContainer.Location.X + pContainer.Width > this.ClientSize.Width)
            {
                pContainer.Width = this.ClientSize.Width - pContainer.Location.X - _pContainerOffset;
            }

            Log(LogType.Info, "Calculating sizes finished");
        }

        /// <summary>
        /// Opens orlm.chm from the executable's folder at the topic for the current wizard page,
        /// using the page number plus one, so page 0 opens step1.html. Failures are only logged.
        /// </summary>
        private void LicenseManagerHelp(object sender, EventArgs e)
        {
            try
            {
                string mHelpFile = Application.ExecutablePath;
                mHelpFile = mHelpFile.Substring(0, mHelpFile.LastIndexOf('\\') + 1);
                mHelpFile += "orlm.chm";
                Log(LogType.Info, "Start LM Help Page:" + _wizard.Currentpage.Number.ToString(CultureInfo.InvariantCulture));
                string lmHelpPage = string.Format("step{0}.html", _wizard.Currentpage.Number + 1);
                Help.ShowHelp(this, mHelpFile, HelpNavigator.Topic, lmHelpPage);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "[UI]LicenseManagerHelp error: " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads product.ico from the product folder and derives a 16x16 copy. The copies go to the
        /// window as its big and small icons. If the file is missing or unreadable, the icon saved
        /// by CalculateSize is restored.
        /// </summary>
        private void LoadIcon(string product)
        {
            Log(LogType.Info, "Loading icon...");
            string localPath = Common.ProductManager.ProductPath(product);

            if (!localPath.EndsWith("\\"))
            {
                localPath += '\\';
            }

            localPath += product + ".ico";

            try
            {
                _mBigIcon = new Icon(localPath);
                _mSmallIcon = new Icon(_mBigIcon, new Size(16, 16));

                SendMessage(Handle.ToInt32(), 0x0080, true, _mBigIcon.Handle);
                SendMessage(Handle.ToInt32(), 0x0080, false, _mSmallIcon.Handle);
            }
            catch (Exception ex)
            {
                this.Icon = _mainIcon;
                Log(LogType.Error, "Load Icon Failed with message: " + ex.Message);
            }
            Log(LogType.Info, "Loading icon finished");
        }

        /// <summary>
        /// Returns 0 for the demo version without touching the key worker. Otherwise it returns 0
        /// when ProductSerialProcessing reports Ok, or the KeyErrors value cast to int. The support
        /// id it gets back is discarded.
        /// </summary>
        private int CheckLicense(DateTime dt)
        {
            if (_license != LicenseVersion.DemoVersion)
            {
                Log(LogType.Info, "UI.CheckLicense...");
                string suppId = null;

                KeyErrors checkResult = _keyWorker.ProductSerialProcessing(dt, ref suppId, true);
                if (checkResult != KeyErrors.Ok)
                {
                    return (int)checkResult;
                }
            }

            return 0;
        }

        #region Controls initialization methods

        /// <summary>
        /// Refreshes the status bar and titles. Outside custom mode, _license is first re-read from
        /// the key worker's LicenseType. The license label shows the enum name only when the
        /// product enables it and the value is a defined LicenseVersion; otherwise it is empty.
        /// </summary>
        private void LoadControls(Control ctrl)
        {
            Log(LogType.Info, "Loading controls...");
            LicenseVersion license = _license;

            if (!Common.ProductManager.UseCustomLicenseMode)
            {
                _license = (LicenseVersion)_keyWorker.LicenseType;
                license = _license;
            }
            toolStripStatusLabelLicense.Text = Common.ProductManager.ShowLmLabelLicense && Enum.IsDefined(typeof(LicenseVersion), license) ? license.ToString() : "";

            if (Common.ProductManager.ShowDetailBuildVersionInAboutForm)
            {
                toolStripStatusLabelVersion.Text = Common.ProductManager.ReadResource("App/Strings/About/Version") + Common.ProductManager.ReadBuildVersion();
            }
            else
            {
                toolStripStatusLabelVersion.Text = Common.ProductManager.ShortBuildVersion;
            }

            // Formats the website caption with the product name, sets the window and heading
            // titles, and places panel_OR 6 pixels below the heading, whose height can change with
            // its text.
            string mTitle = goToProductWebSiteToolStripMenuItem.Text;
            mTitle = string.Format(mTitle, Common.ProductManager.ProductName);
            goToProductWebSiteToolStripMenuItem.Text = mTitle;
            mTitle = Common.ProductManager.ProductName;
            Text = mTitle;
            labelTitle.Text = mTitle;
            panel_OR.Top = labelTitle.Top + labelTitle.Height + 6;

            Log(LogType.Info, "Loading controls finished");
        }

        /// <summary>
        /// Returns false only when the product name reads exactly FAIL, which the constructor
        /// treats as unusable configuration and uses to skip the wizard.
        /// </summary>
        private bool CheckXmlValidity(string product = "")
        {
            string mProduct = Common.ProductManager.ProductName;
            if (mProduct == "FAIL") return false;
            return true;
        }

        #endregion

        /// <summary>
        /// Hides the form, records termination info, and closes, which runs ui_FormClosing and its
        /// mutex release.
        /// </summary>
        private void SwitchToDataBrowser()
        {
            Hide();

            Common.ProductManager.WriteTerminationInfo(true);
            
            Close();
        }

        /// <summary>
        /// Changes only the support menu item, and never on Server Core.
        /// </summary>
        private void EnableMenuItems(bool bEnable)
        {
            if (!Common.CommonUtils.CheckServerCoreOs())
                goToCToolStripMenuItem.Enabled = bEnable;
        }

        /// <summary>
        /// Loads the wizard from LicenseManager.dll and fills its pages according to par. A missing
        /// DLL raises FileNotFoundException to the caller. Any other failure is logged and leaves
        /// the form open without a running wizard.
        /// </summary>
        private void LaunchLicenseManager(LaunchLmParams par)
        {
            try
            {
                Log(LogType.Info, "[UI] Launch License Manager");

                // The topmost stacked container, if any, is removed first so that pContainer
                // becomes the visible host.
                CancelContainer();

                Log(LogType.Info, "Launching License Manager...");
                Log(LogType.Info, "Parameters = " + par);

                EnableMenuItems(false);

                // Without a company name resource, the support and website menu entries and the
                // Support button are removed, because they would have no target.
                if (string.IsNullOrEmpty(Common.ProductManager.ReadResourceDefault("App/CompanyNameStr", "")))
                {
                    toolStripMenuItem2.Visible = false;
                    helpToolStripMenuItem.DropDownItems.Remove(goToCToolStripMenuItem);
                    helpToolStripMenuItem.DropDownItems.Remove(goToProductWebSiteToolStripMenuItem);
                    bSupport.Visible = false;
                }

                if (!Common.CommonUtils.CheckServerCoreOs())
                {
                    goToCToolStripMenuItem.Enabled = true;
                }

                bSupport.Enabled = true;

                if (Common.CommonUtils.CheckServerCoreOs())
                {
                    bSupport.Visible = false;
                }

                // The file is looked up by relative path, so it resolves against the current
                // directory.
                if (!File.Exists("LicenseManager.dll"))
                {
                    throw new System.IO.FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "LicenseManager.dll"));
                }
                System.Reflection.Assembly orlmAssembly = Assembly.LoadFrom("LicenseManager.dll");
                TPanelsOrlm = orlmAssembly.GetType("LordaRio.LicenseManager.PanelsOrlm");
                _panelsOrlm = Activator.CreateInstance(TPanelsOrlm);

                // PanelsOrlm members are found by name, so these strings must match the type in
                // LicenseManager.dll. If a lookup fails, a null reference ends in the catch below.
                TPanelsOrlm.GetMethod("InitializeStrings").Invoke(_panelsOrlm, new object[] { });

                Button btnHelp =
                    CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pFooter_bHelp") as Button;
                btnHelp.Click += new EventHandler(LicenseManagerHelp);

                WebBrowser wbHeader;
                WebBrowser wbMessages;
                Panel pFooter;
                Button bCancel;
                Button bPrevious;
                Button bNext;

                wbHeader = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "WHeader") as WebBrowser;
                wbMessages = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "WMessages") as WebBrowser;
                pFooter = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pFooter") as Panel;
                bCancel = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pFooter_bCancel") as Button;
                bPrevious = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pFooter_bPrevious") as Button;
                bNext = CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pFooter_bNext") as Button;

                // The wizard hosts its pages in pContainer. The order InitBeforePanels, then the
                // panels' Init with the wizard, key worker and parameters, then InitAfterPanels,
                // must come before any page is added.
                _wizard = new Wizard(pContainer, wbHeader, wbMessages, pFooter, bCancel, bPrevious, bNext, WizardFuctionality.License);
                _wizard.InitBeforePanels();
                TPanelsOrlm.GetMethod("Init").Invoke(_panelsOrlm, new object[] { _wizard, _keyWorker, par });
                _wizard.InitAfterPanels();

                // True only when par has no RmcActivation bit and neither the full Deactivate nor
                // the full Activate flags. For example, Activate gives false. The value becomes
                // the third AddPage argument for the mode page.
                bool bRmcMode = ((par & LaunchLmParams.RmcActivation) == 0) &&
                    (((par & LaunchLmParams.Deactivate) != LaunchLmParams.Deactivate)
                    && (!((par & LaunchLmParams.Activate) == LaunchLmParams.Activate)));

                Log(LogType.Info, "Adding LM pages...");
                Panel pMode =
                    CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pMode") as Panel;
                _wizard.AddPage(pMode, default(MethodInvoker), bRmcMode,
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Mode/Header"),
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Mode/ModeDesc"),
                                "App/Strings/LicenseManager/Panels/Mode/Header",
                                "App/Strings/LicenseManager/Panels/Mode/ModeDesc");

                // The authentication page exists only for RMC activation. The key page below
                // receives the opposite flag.
                if ((par & LaunchLmParams.RmcActivation) != 0)
                {
                    Panel pAuth =
                        CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pAuthentication") as Panel;
                    _wizard.AddPage(pAuth, default(MethodInvoker), true,
                                    Common.ProductManager.ReadResource(
                                        "App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfo"),
                                    Common.ProductManager.ReadResource(
                                        "App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfoDesc"),
                                    "App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfo",
                                    "App/Strings/LicenseManager/Panels/RMCAuthentication/EnterAuthInfoDesc");
                }

                Panel pKey =
                    CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pKey") as Panel;
                _wizard.AddPage(pKey, default(MethodInvoker), (par & LaunchLmParams.RmcActivation) == 0,
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/EnterLicenseKey"),
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Key/EnterLicenseKeyDesc"), "", "");

                // For an expired key, the warning goes to the key page unless the
                // Options/UseRMCAuthentication resource is true, in which case it goes to the
                // authentication page.
                if ((par & LaunchLmParams.ExpiredKey) == LaunchLmParams.ExpiredKey)
                {
                    if (!Common.ProductManager.CheckBooleanResource("Options/UseRMCAuthentication"))
                    {
                        Panel pKeyT =
                            CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pKey") as Panel;
                        Wizard.Page pageKey = _wizard.GetPage(pKeyT);
                        pageKey.AddMessage(NotificationMessage.MessageTypes.Warning, _expiredCurrentKeyError, "");
                    }
                    else
                    {
                        Panel pAuthT =
                          CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pAuthentication") as Panel;
                        Wizard.Page pageAuth = _wizard.GetPage(pAuthT);
                        pageAuth.AddMessage(NotificationMessage.MessageTypes.Warning, _expiredCurrentKeyError, "");
                    }
                }

                Panel pCode =
                    CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pCode") as Panel;
                _wizard.AddPage(pCode, default(MethodInvoker), false,
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Code/Code"),
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Code/CodeDesc"),
                                "App/Strings/LicenseManager/Panels/Code/Code",
                                "App/Strings/LicenseManager/Panels/Code/CodeDesc");

                Panel pConfirmation =
                    CommonUtils.GetFieldValueByReflection(TPanelsOrlm, _panelsOrlm, "pConfirmation") as Panel;
                _wizard.AddPage(pConfirmation, default(MethodInvoker), true,
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Confirmation/Confirmation"),
                                Common.ProductManager.ReadResource("App/Strings/LicenseManager/Panels/Confirmation/ConfirmationDesc"),
                                "App/Strings/LicenseManager/Panels/Confirmation/Confirmation",
                                "App/Strings/LicenseManager/Panels/Confirmation/ConfirmationDesc");

                // The cancel button is also the wizard's exit path, so bCancelLicence_Click
                // handles both cancel and completion.
                _wizard.BCancel.Click += new EventHandler(bCancelLicence_Click);

                // LoadControls runs again after the panels' Init, so the license label reflects
                // the key worker's current type before the wizard starts.
                LoadControls(pContainer);
                _wizard.Run();

                Log(LogType.Info, "LicenseManager after create");
            }
            catch (FileNotFoundException) { throw; }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_LaunchLicenseManager_error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows pContainer, then hides and removes the last stacked container if the list is not
        /// empty. Errors are logged.
        /// </summary>
        private void CancelContainer()
        {
            try
            {
                pContainer.Show();

                if (_containerList.Count > 0)
                {
                    _containerList[_containerList.Count - 1].Container.Hide();
                    _containerList.RemoveAt(_containerList.Count - 1);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CancelContainer " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the wizard result to choose between closing, exiting, or staying open. When the
        /// handler does not return early, it writes _license back to the key worker and checks the
        /// license again.
        /// </summary>
        private void bCancelLicence_Click(object sender, EventArgs e)
        {
            Log(LogType.Info, "Wizard Ends - bCancelLicence_Click...");

            WizardResult res;
            if (_wizard != null)
            {
                res = _wizard.Result;
                if (res != null)
                {
                    if (res.Ended)
                    {
                        if (res.WizardStatus == WizardStatus.Success)
                        {
                            Log(LogType.Info, "Wizard ended successfully");
                            _license = (LicenseVersion)_keyWorker.LicenseType;
                            // A successful activation closes the form through SwitchToDataBrowser
                            // only in Ug modes. Otherwise the form stays open and continues to the
                            // license refresh below.
                            if (res.Activation)
                            {
                                Log(LogType.Info, "Product activated");

                                if (WorkingFromUg)
                                {
                                    SwitchToDataBrowser();
                                    NeedReloadLicense = true;
                                    if (!WorkingFromUg)
                                        Application.Exit();
                                }
                            }
                            else
                            {
                                // A successful deactivation exits the application outside Ug
                                // modes. In a Ug mode, the form hides, closes and sets
                                // ShouldClose.
                                Log(LogType.Info, "Product deactivated. Closing UI...");
                                if (!WorkingFromUg)
                                {
                                     Application.Exit();
                                    return;
                                }

                                Hide();
                                Close();
                                ShouldClose = true;
                                return;
                            }

                        }
                        else
                        {
                            // A finished wizard without success closes the form when quitting is
                            // required. Otherwise the flag is cleared, so later cancels keep the
                            // form open.
                            if (_quitOnLicenseFail)
                            {
                                Log(LogType.Warning, "Close ui: QuitOnLicenseFail:" + _quitOnLicenseFail.ToString(CultureInfo.InvariantCulture));
                                Close();
                                return;
                            }
                        }
                        _quitOnLicenseFail = false;
                    }

                    // Reached when the wizard has not ended, or after an ended run has cleared the
                    // flag. A cancel mid-wizard therefore closes the form unless in RunNormal.
                    if (_quitOnLicenseFail)
                    {
                        Log(LogType.Warning, "Close ui   : " + _quitOnLicenseFail.ToString(CultureInfo.InvariantCulture));
                        Close();
                        return;
                    }
                }
            }

            // Stores the license type, resets SerialProcessingWas so that the key is processed
            // again, and re-runs CheckLicense with a fresh date. The result is not used.
            _keyWorker.LicenseType = (int)_license;
            Log(LogType.Info, "Assigned license");

            _keyWorker.SerialProcessingWas = false;
            DateTime dt = Common.ProductManager.GetDateTime();

            CheckLicense(dt);

            Log(LogType.Info, "Created new Index");
        }

        /// <summary>
        /// The next three helpers apply one value to every stacked container, mirroring pContainer.
        /// </summary>
        private void SetContainersSize(Size sz)
        {
            foreach (var cont in _containerList)
            {
                cont.Container.Size = sz;
            }
        }

        private void SetContainersLocation(Point pt)
        {
            foreach (var cont in _containerList)
            {
                cont.Container.Location = pt;
            }
        }

        private void SetContainersAnchors(AnchorStyles astyle)
        {
            foreach (var cont in _containerList)
            {
                cont.Container.Anchor = astyle;
            }
        }

        /// <summary>
        /// When the window is wide enough for the preferred left edge, pContainer sits at
        /// _pContainerMaxX and stretches. Otherwise it is anchored right and slides left. With the
        /// designer values, 176 + 580 + 28 gives a threshold of 784, the initial client width.
        /// </summary>
        private void ui_Resize(object sender, EventArgs e)
        {
            try
            {
                if (!_mBResizeEnable) return;

                if (ClientSize.Width >= _pContainerMaxX + pContainer.Size.Width + _pContainerOffset)
                {
                    // The position and size are reset only while the left anchor is set, then all
                    // four anchors are restored.
                    if ((pContainer.Anchor | AnchorStyles.Left) == pContainer.Anchor)
                    {
                        Point pt = new Point(_pContainerMaxX, pContainer.Location.Y);
                        pContainer.Location = pt;
                        SetContainersLocation(pt);
                        Size sz = new Size(ClientSize.Width - _pContainerMaxX - _pContainerOffset, pContainer.Size.Height);
                        pContainer.Size = sz;
                        SetContainersSize(sz);
                    }
                    pContainer.Anchor =
                        AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    SetContainersAnchors(pContainer.Anchor);
                }
                else if (!ClientSize.IsEmpty)
                {
                    // The narrow case keeps the 28-pixel right margin by moving the panel instead
                    // of shrinking it. An empty client size, such as while minimized, is skipped.
                    pContainer.Location = new Point(ClientSize.Width - pContainer.Size.Width - _pContainerOffset,
                                                    pContainer.Location.Y);
                    pContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                    SetContainersAnchors(pContainer.Anchor);
                    SetContainersLocation(pContainer.Location);
                }

                // Only a running wizard is redrawn, so its header and messages fit the new size.
                if (_wizard != null && _wizard.Status == WizardStatus.Running)
                {
                    _wizard.Draw();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_Resize error:" + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Once the panel is back at or right of its preferred left edge, full anchoring returns
        /// for it and every stacked container.
        /// </summary>
        private void pContainer_LocationChanged(object sender, EventArgs e)
        {
            if (pContainer.Location.X >= _pContainerMaxX)
            {
                pContainer.Anchor =
                    AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                SetContainersAnchors(pContainer.Anchor);
            }
        }

        /// <summary>
        /// Opens the product's own help file, the internal product handle plus .chm in the product
        /// folder, at the configured start page. Errors are logged.
        /// </summary>
        private void contentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] ShowHelp");

                string helpFile = Common.ProductManager.ProductPath();
                if (!helpFile.EndsWith("\\"))
                {
                    helpFile += '\\';
                }

                string htmlFile = Common.ProductManager.InternalProductHandle + ".chm";
                helpFile += htmlFile;

                Log(LogType.Info, "Start Main Help Page:" + helpFile);
                string htmlPage = Resources.Common.HelpStartPage;
                Help.ShowHelp(this, helpFile, HelpNavigator.Topic, htmlPage);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "contentToolStripMenuItem_Click" + ex.Message);
            }
        }

        /// <summary>
        /// Turning the tooltip off and on each time the pointer enters resets it before it shows
        /// again.
        /// </summary>
        private void bSupport_MouseEnter(object sender, EventArgs e)
        {
            ttSupport.Active = false;
            ttSupport.Active = true;
        }

        /// <summary>
        /// Flushes the XML log before closing, and ui_FormClosing flushes it again.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] close");
                Logger.FlushXml();
                Close();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_close_error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Process.Start opens the support URL through the shell. Errors, such as an empty URL, are
        /// only logged.
        /// </summary>
        private void goToCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] Support");
                string url = Common.ProductManager.SupportUrl;
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_goToCToolStripMenuItem_Click_error " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void goToProductWeSiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] Web Site");
                string url = Common.ProductManager.ProductUrl;
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_close_error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shares the support menu handler, so both open SupportUrl.
        /// </summary>
        private void bSupport_Click(object sender, EventArgs e)
        {
            goToCToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// The About dialog gets true when the product's DLL version is zero or negative.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] About");
                About frm = new About();
                bool needFD = Common.ProductManager.GetDllVersion(Common.ProductManager.InternalProductHandle) <= 0;
                frm.Init(needFD);
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_aboutToolStripMenuItem_Click_error " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cuts the log path at its last backslash: a trailing backslash is removed, otherwise the
        /// last segment is dropped. A path without a backslash makes Remove throw, and the error is
        /// logged. The folder opens only if it exists.
        /// </summary>
        private void openLogFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Info, "[UI] Open Log Folder");
                string logFolder = Common.ProductManager.GetLogFolder();
                logFolder = logFolder.Remove(logFolder.LastIndexOf("\\"));
                if (Directory.Exists(logFolder))
                    Process.Start(logFolder);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UI_openLog_error " + ex.Message + " " + ex.StackTrace);
            }

        }

        /// <summary>
        /// If the wizard is executing, its cancel is clicked first, and the wizard's
        /// NeedCancelEvent can keep the form open. The close mutex is released only when closing
        /// goes ahead. The log is flushed in both cases.
        /// </summary>
        private void ui_FormClosing(object sender, FormClosingEventArgs e)
        {
            Log(LogType.Info, "Trying to close main form...");

            if ((_wizard != null) && (_wizard.Status == WizardStatus.Executing))
            {
                Log(LogType.Info, "Wizard is executing");
                Log(LogType.Info, "Performing cancel click");
                _wizard.BCancel.PerformClick();

                if (_wizard.NeedCancelEvent)
                {
                    e.Cancel = true;
                }
            }

            if (e.Cancel)
            {
                Log(LogType.Info, "Form close canceled");
            }
            else
            {
                Log(LogType.Info, "Form close completed");
                LordaRio.UI.Common.CommonUtils.ReleaseCloseMutex();
                
            }

            Logger.FlushXml();
        }

        /// <summary>
        /// Once a wizard exists, Alt+N, Alt+P and Alt+C click Next, Previous and Cancel. Alt+O and
        /// every other key get the default handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys key = keyData;

            if (_wizard == null)
                return base.ProcessCmdKey(ref msg, keyData);

            switch (key)
            {
                case Keys.N | Keys.Alt:
                    InvokeOnClick(_wizard.BNext, null);
                    return true;
                case Keys.P | Keys.Alt:
                    InvokeOnClick(_wizard.BPrevious, null);
                    return true;
                case Keys.C | Keys.Alt:
                    InvokeOnClick(_wizard.BCancel, null);
                    return true;
                case Keys.O | Keys.Alt:
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// Registers this form as owner of the update form once it is shown. Errors are logged
        /// rather than thrown.
        /// </summary>
        private void WizardMainForm_Shown(object sender, EventArgs e)
        {
            try
            {
                SetUpdateFormOwner();
            }
            catch (Exception ex) { Log(LogType.Error, "Shown error: " + ex.Message + "  " + ex.StackTrace); }
        }

        /// <summary>
        /// Sends the closing marker to the updater before closing. Invoke marshals Close to the UI
        /// thread when the call comes from another thread.
        /// </summary>
        public void CloseToUpdate()
        {
            try
            {
                Log(LogType.Info, "CloseToUpdate");
                AutoUpdateCommonResources.UpdaterInputStream("[ClosingSuccess]");
                MethodInvoker mi = Close;

                if (InvokeRequired)
                    Invoke(mi);
                else
                    mi();
            }
            catch (Exception ex) { Log(LogType.Error, "CloseToUpdate error: " + ex.Message + "  " + ex.StackTrace); }
        }

        /// <summary>
        /// Passes this form and an empty string to the updater. Failures are logged only.
        /// </summary>
        public void SetUpdateFormOwner()
        {
            try
            {
                AutoUpdateCommonResources.SetUpdateFormOwner(this, "");
            }
            catch (Exception ex) { Log(LogType.Error, "SetUpdateFormOwner error: " + ex.Message + "  " + ex.StackTrace); }
        }
        public void CheckUpdaterExitCode()
        {
        }
        public void SetCheckForUpdateState()
        {
        }
        public void RefreshAutoUpdateFlag(string value)
        {
        }
    }
}
