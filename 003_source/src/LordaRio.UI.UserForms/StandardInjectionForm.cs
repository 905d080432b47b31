/*
 * Lets the user pick a destination host and export offline mailboxes into their matching live
 * mailboxes, showing per-mailbox status and diagnostics in a read-only details box. AddMailbox is
 * called once per mailbox. It resolves connection parameters through the controller's injector,
 * fills the host list and records success or failure in FoundMailboxes. When no requests remain it
 * runs RefreshMailboxes, which reconnects every entry against LastHostParametr, writes one text
 * block per mailbox and finishes with EnableForm. The Found, NotFound and AllMailboxRequested
 * flags are shared by these methods and the handlers to decide when Export is enabled. Export
 * closes with OK only if the host text still equals the host used by the last refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using injector;
using injector.eswrapper;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI.UserForms
{
    public class StandardInjectionForm : Form
    {
        #region Fields

        private IContainer components;
        private Button btCancel;
        private Button btExport;
        private Label HostLabel;
        /// <summary>
        /// Editable host box. Its text is checked against LastHostParametr before export, and
        /// picking an entry from its list starts a refresh.
        /// </summary>
        public ComboBox hostText;
        private Label splitLabel;
        private Label MailboxesLabel;
        /// <summary>
        /// All details and diagnostics output reaches this box through AppendText, which can append
        /// at the end or insert at a given position.
        /// </summary>
        private RichTextBox50W mailboxesTable;
        private LinkLabel InfoLable;
        private Button btRefresh;
        private Button btDiagnosis;
        private Button bAdvanced;
        private CheckBox UnselectCheckBox;
        private TableLayoutPanel mainLayoutPanel;
        private TableLayoutPanel hostLayoutPanel;
        private TableLayoutPanel exportLayoutPanel;
        private Label label1;
        private Label label2;

        /// <summary>
        /// Controller that supplies the injector, the pending mailbox requests, the stored host and
        /// the unselect setting used on export.
        /// </summary>
        public UGController mPublisher;

        /// <summary>
        /// Holds one entry per AddMailbox call, in call order. RefreshMailboxes and ShowDiagnostics
        /// walk it by index, and ShowConnectForm empties it temporarily.
        /// </summary>
        public List<StandardInjectionStruct> FoundMailboxes = new List<StandardInjectionStruct>();
        /// <summary>
        /// These defaults are replaced by resource strings in InitializeStrings.
        /// </summary>
        private string _notFoundText = "Could not detect host";
        private string _warningText = "Warning: not all source and destination mailboxes could be matched. It is safe to proceed, but unmatched items will not be exported.";
        /// <summary>
        /// Placeholder {0} is the offline mailbox name. The destination name is appended
        /// separately, in blue and underlined.
        /// </summary>
        private string _mailboxFoundText = "Export from source mailbox '{0}' to destination mailbox ";
        private string _mailboxPfFoundText = "Export from source mailbox '{0}' to current user's Public Folder";
        /// <summary>
        /// Placeholder {0} is the mailbox name and {1} is the count text from
        /// CalculateCheckedCount.
        /// </summary>
        private string _mailboxNotFoundText = "Source mailbox '{0}' could not to be matched to destination mailbox: {1} will not be exported.";
        private string _exchangeImpersonationLink = "http://blogs.msdn.com/b/exchangedev/archive/2009/06/15/exchange-impersonation-vs-delegate-access.aspx";
        private string _linkText = "Exchange Impersonation";
        /// <summary>
        /// InitInfoLable inserts _linkText at the {0} placeholder and uses that position as the
        /// clickable link region.
        /// </summary>
        private string _infoText = @"About export into original mailbox
                  
Selected items will be copied from offline mailboxes into their original locations on live Exchange Server.
                  
The destination Exchange Server is detected automatically using the current Active Directory domain. Current user should be a member of the same domain as target Exchange Server and should have {0} access to destination mailboxes.

Each selected item will go to its original location in respective mailbox, e.g. Patrick's offline mail will go to Patrick's mailbox, Lisa's calendar items to Lisa's mailbox etc. When selected items cannot be matched to destination mailbox, they will not be exported.
";
        private string _warningFormText = "It is necessary to refresh data in the Details field before exporting.\r\n\r\nWould you like to refresh the data now?";
        private string _mailboxDiagnosticsText = "Mailbox: ";
        private string _splitterDiagnosticsText = "Diagnostics";
        private string _splitterEndDiagnosticsText = "End diagnostics";

        /// <summary>
        /// Host used by the most recent connection pass. RefreshMailboxes copies it into each
        /// entry's domain, and btExport_Click compares it with the host box.
        /// </summary>
        public string LastHostParametr = string.Empty;

        /// <summary>
        /// Source name from the latest AddMailbox call, so the last mailbox added wins. It is
        /// passed to InitEs by ShowConnectForm.
        /// </summary>
        private string _originalMailbox = "";

        /// <summary>
        /// Separator written between mailbox blocks and around the diagnostics section.
        /// </summary>
        private const string SplitterSymbol = "——";

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first, because every later step touches controls it
        /// creates.
        /// </summary>
        public StandardInjectionForm(UGController controller, Icon icon)
        {
            InitializeComponent();
            Icon = icon;
            mPublisher = controller;

            hostText.ContextMenuStrip = UGController.TextBoxMenu;

            InitializeStrings();
            // The checkbox starts from the controller's setting and is written back only when
            // export is confirmed.
            UnselectCheckBox.Checked = mPublisher.UnselectSuccessfullyExportedItems;
            SetColors();
            SetFontSettings();
        }

        #endregion     

        #region Windows Form Designer generated code

        /// <summary>
        /// Releases designer components before the base form disposes.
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
        /// Export, Refresh and Diagnostics start disabled with a wait cursor until EnableForm runs.
        /// AcceptButton routes Enter through btExport_Click and its host check.
        /// </summary>
        private void InitializeComponent()
        {
            this.btCancel = new Button();
            this.btExport = new Button();
            this.HostLabel = new Label();
            this.hostText = new ComboBox();
            this.splitLabel = new Label();
            this.MailboxesLabel = new Label();
            this.InfoLable = new LinkLabel();
            this.btRefresh = new Button();
            this.btDiagnosis = new Button();
            this.bAdvanced = new Button();
            this.UnselectCheckBox = new CheckBox();
            this.mainLayoutPanel = new TableLayoutPanel();
            this.mailboxesTable = new RichTextBox50W();
            this.hostLayoutPanel = new TableLayoutPanel();
            this.exportLayoutPanel = new TableLayoutPanel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.mainLayoutPanel.SuspendLayout();
            this.hostLayoutPanel.SuspendLayout();
            this.exportLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btCancel.AutoSize = true;
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(405, 3);
            this.btCancel.Margin = new Padding(3, 3, 0, 3);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(100, 23);
            this.btCancel.TabIndex = 13;
            this.btCancel.Text = "Ca&ncel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // btExport
            // 
            this.btExport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btExport.AutoSize = true;
            this.btExport.Enabled = false;
            this.btExport.Location = new Point(302, 3);
            this.btExport.Margin = new Padding(3, 3, 0, 3);
            this.btExport.Name = "btExport";
            this.btExport.Size = new Size(100, 23);
            this.btExport.TabIndex = 12;
            this.btExport.Text = "&Export";
            this.btExport.UseVisualStyleBackColor = true;
            this.btExport.Click += new EventHandler(this.btExport_Click);
            // 
            // HostLabel
            // 
            this.HostLabel.AutoSize = true;
            this.HostLabel.Location = new Point(0, 0);
            this.HostLabel.Margin = new Padding(0, 0, 3, 0);
            this.HostLabel.Name = "HostLabel";
            this.HostLabel.Size = new Size(194, 13);
            this.HostLabel.TabIndex = 14;
            this.HostLabel.Text = "&Host (ex.: contoso.com or 192.168.0.5):";
            // 
            // hostText
            // 
            this.hostText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hostText.Location = new Point(3, 3);
            this.hostText.Name = "hostText";
            this.hostText.Size = new Size(325, 21);
            this.hostText.TabIndex = 15;
            this.hostText.SelectedIndexChanged += new EventHandler(this.hostText_SelectedIndexChanged);
            this.hostText.TextChanged += new EventHandler(this.hostText_TextChanged);
            // 
            // splitLabel
            // 
            this.splitLabel.AutoSize = true;
            this.splitLabel.BorderStyle = BorderStyle.Fixed3D;
            this.splitLabel.Font = new Font("Microsoft Sans Serif", 0.1F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.splitLabel.Location = new Point(-5, 440);
            this.splitLabel.Name = "splitLabel";
            this.splitLabel.Size = new Size(2, 4);
            this.splitLabel.TabIndex = 16;
            // 
            // MailboxesLabel
            // 
            this.MailboxesLabel.AutoSize = true;
            this.MailboxesLabel.Location = new Point(0, 47);
            this.MailboxesLabel.Margin = new Padding(0, 0, 3, 0);
            this.MailboxesLabel.Name = "MailboxesLabel";
            this.MailboxesLabel.Size = new Size(42, 13);
            this.MailboxesLabel.TabIndex = 17;
            this.MailboxesLabel.Text = "&Details:";
            // 
            // InfoLable
            // 
            this.InfoLable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.InfoLable.Location = new Point(528, 0);
            this.InfoLable.Name = "InfoLable";
            this.mainLayoutPanel.SetRowSpan(this.InfoLable, 6);
            this.InfoLable.Size = new Size(184, 447);
            this.InfoLable.TabIndex = 19;
            this.InfoLable.LinkClicked += new LinkLabelLinkClickedEventHandler(this.InfoLable_LinkClicked);
            this.InfoLable.TextChanged += new EventHandler(this.InfoLable_TextChanged);
            // 
            // btRefresh
            // 
            this.btRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btRefresh.AutoSize = true;
            this.btRefresh.Enabled = false;
            this.btRefresh.Location = new Point(334, 2);
            this.btRefresh.Margin = new Padding(3, 2, 0, 3);
            this.btRefresh.MinimumSize = new Size(76, 22);
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new Size(76, 23);
            this.btRefresh.TabIndex = 20;
            this.btRefresh.Text = "&Refresh";
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.Click += new EventHandler(this.btRefresh_Click);
            // 
            // btDiagnosis
            // 
            this.btDiagnosis.AutoSize = true;
            this.btDiagnosis.Enabled = false;
            this.btDiagnosis.Location = new Point(3, 3);
            this.btDiagnosis.Name = "btDiagnosis";
            this.btDiagnosis.Size = new Size(100, 23);
            this.btDiagnosis.TabIndex = 21;
            this.btDiagnosis.Text = "D&iagnostics";
            this.btDiagnosis.UseVisualStyleBackColor = true;
            this.btDiagnosis.Click += new EventHandler(this.btDiagnosis_Click);
            // 
            // bAdvanced
            // 
            this.bAdvanced.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.bAdvanced.AutoSize = true;
            this.bAdvanced.Location = new Point(413, 2);
            this.bAdvanced.Margin = new Padding(3, 2, 0, 3);
            this.bAdvanced.MinimumSize = new Size(92, 22);
            this.bAdvanced.Name = "bAdvanced";
            this.bAdvanced.Size = new Size(92, 23);
            this.bAdvanced.TabIndex = 22;
            this.bAdvanced.Text = "&Advanced...";
            this.bAdvanced.UseVisualStyleBackColor = true;
            this.bAdvanced.Click += new EventHandler(this.bAdvanced_Click);
            // 
            // UnselectCheckBox
            // 
            this.UnselectCheckBox.AutoSize = true;
            this.UnselectCheckBox.Location = new Point(3, 382);
            this.UnselectCheckBox.Name = "UnselectCheckBox";
            this.UnselectCheckBox.Size = new Size(199, 17);
            this.UnselectCheckBox.TabIndex = 23;
            this.UnselectCheckBox.Text = "Unselect successfully exported items";
            this.UnselectCheckBox.UseVisualStyleBackColor = true;
            // 
            // mainLayoutPanel
            // 
            this.mainLayoutPanel.AutoSize = true;
            this.mainLayoutPanel.ColumnCount = 2;
            this.mainLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.mainLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190F));
            this.mainLayoutPanel.Controls.Add(this.HostLabel, 0, 0);
            this.mainLayoutPanel.Controls.Add(this.UnselectCheckBox, 0, 4);
            this.mainLayoutPanel.Controls.Add(this.MailboxesLabel, 0, 2);
            this.mainLayoutPanel.Controls.Add(this.mailboxesTable, 0, 3);
            this.mainLayoutPanel.Controls.Add(this.InfoLable, 1, 0);
            this.mainLayoutPanel.Controls.Add(this.hostLayoutPanel, 0, 1);
            this.mainLayoutPanel.Controls.Add(this.exportLayoutPanel, 0, 5);
            this.mainLayoutPanel.Location = new Point(12, 12);
            this.mainLayoutPanel.Name = "mainLayoutPanel";
            this.mainLayoutPanel.RowCount = 6;
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.RowStyles.Add(new RowStyle());
            this.mainLayoutPanel.Size = new Size(715, 447);
            this.mainLayoutPanel.TabIndex = 24;
            // 
            // mailboxesTable
            // 
            this.mailboxesTable.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mailboxesTable.BackColor = SystemColors.Window;
            this.mailboxesTable.CloseButtonVisible = false;
            this.mailboxesTable.DetectUrls = true;
            this.mailboxesTable.Location = new Point(3, 63);
            this.mailboxesTable.Margin = new Padding(3, 3, 20, 3);
            this.mailboxesTable.Name = "mailboxesTable";
            this.mailboxesTable.ReadOnly = true;
            this.mailboxesTable.Size = new Size(502, 313);
            this.mailboxesTable.TabIndex = 18;
            this.mailboxesTable.Text = "";
            this.mailboxesTable.UseDefaulRichEdit = false;
            this.mailboxesTable.VerticalPosition = 0;
            // 
            // hostLayoutPanel
            // 
            this.hostLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hostLayoutPanel.AutoSize = true;
            this.hostLayoutPanel.ColumnCount = 3;
            this.hostLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.hostLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.hostLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.hostLayoutPanel.Controls.Add(this.hostText, 0, 0);
            this.hostLayoutPanel.Controls.Add(this.btRefresh, 1, 0);
            this.hostLayoutPanel.Controls.Add(this.bAdvanced, 2, 0);
            this.hostLayoutPanel.Location = new Point(0, 16);
            this.hostLayoutPanel.Margin = new Padding(0, 3, 20, 3);
            this.hostLayoutPanel.Name = "hostLayoutPanel";
            this.hostLayoutPanel.RowCount = 1;
            this.hostLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.hostLayoutPanel.Size = new Size(505, 28);
            this.hostLayoutPanel.TabIndex = 24;
            // 
            // exportLayoutPanel
            // 
            this.exportLayoutPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.exportLayoutPanel.ColumnCount = 3;
            this.exportLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.exportLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.exportLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.exportLayoutPanel.Controls.Add(this.btDiagnosis, 0, 0);
            this.exportLayoutPanel.Controls.Add(this.btExport, 1, 0);
            this.exportLayoutPanel.Controls.Add(this.btCancel, 2, 0);
            this.exportLayoutPanel.Location = new Point(0, 411);
            this.exportLayoutPanel.Margin = new Padding(0, 3, 20, 3);
            this.exportLayoutPanel.Name = "exportLayoutPanel";
            this.exportLayoutPanel.RowCount = 1;
            this.exportLayoutPanel.RowStyles.Add(new RowStyle());
            this.exportLayoutPanel.Size = new Size(505, 33);
            this.exportLayoutPanel.TabIndex = 25;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Location = new Point(-1, 415);
            this.label1.Name = "label1";
            this.label1.Size = new Size(531, 3);
            this.label1.TabIndex = 25;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.label2.BorderStyle = BorderStyle.Fixed3D;
            this.label2.Location = new Point(529, -1);
            this.label2.Name = "label2";
            this.label2.Size = new Size(3, 461);
            this.label2.TabIndex = 26;
            // 
            // StandardInjectionForm
            // 
            this.AcceptButton = this.btExport;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(731, 458);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mainLayoutPanel);
            this.Controls.Add(this.splitLabel);
            this.Cursor = Cursors.WaitCursor;
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(741, 491);
            this.Name = "StandardInjectionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Export into original Mailbox";
            this.mainLayoutPanel.ResumeLayout(false);
            this.mainLayoutPanel.PerformLayout();
            this.hostLayoutPanel.ResumeLayout(false);
            this.hostLayoutPanel.PerformLayout();
            this.exportLayoutPanel.ResumeLayout(false);
            this.exportLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private void SetFontSettings()
        {
            // Keeps the current font family and only changes the size; child controls that inherit
            // the form font follow it.
            Font = new Font(Font.FontFamily, Resources.Common.FontSize);
        }

        /// <summary>
        /// Set colors.
        /// </summary>
        private void SetColors()
        {
            BackColor = Resources.Colors.FormBackColor;
            mailboxesTable.BackColor = Resources.Colors.EsDiagnosticsBackColor;
            hostText.BackColor = Resources.Colors.TextBoxBackColor;
            btCancel.BackColor = Resources.Colors.ButtonBackColor;
            btExport.BackColor = Resources.Colors.ButtonBackColor;
            btRefresh.BackColor = Resources.Colors.ButtonBackColor;
            btDiagnosis.BackColor = Resources.Colors.ButtonBackColor;
            bAdvanced.BackColor = Resources.Colors.ButtonBackColor;
            ForeColor = Resources.Colors.FontColor;
            hostText.ForeColor = Resources.Colors.FontColor;
            InfoLable.LinkColor = Resources.Colors.LinkColor;
        }

        /// <summary>
        /// Calls when error occured.
        /// </summary>
        /// <param name="type">Type of log.</param>
        /// <param name="text">Message.</param>
        private void Log(LogType type, string text)
        {
            // Prefixes every message with the form's tag, giving for example
            // "[StandardInjectionForm]AddMailbox error: ...".
            Logger.Log(type, string.Format("[StandardInjectionForm]{0}", text), true);
        }

        #region Methods for initialization

        /// <summary>
        /// This also overwrites the static count words shared by all instances and by
        /// CalculateCheckedCount. InitInfoLable is called last because it needs the freshly read
        /// _infoText and _linkText.
        /// </summary>
        public void InitializeStrings()
        {
            HostLabel.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Host");
            _notFoundText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/NotFound");
            _warningText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Warning");
            _mailboxFoundText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/MailboxFound");
            _mailboxPfFoundText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/MailboxPfFound");
            _mailboxNotFoundText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/MailboxNotFound");
            MailboxesLabel.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Details");
            btExport.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Export");
            btCancel.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Cancel");
            _mailboxText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Mailbox");
            _folderText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Folder");
            _foldersText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Folders");
            _itemText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Item");
            _itemsText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Items");
            Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Caption");
            _exchangeImpersonationLink = ProductManager.ReadResource("App/Strings/StandardInjectionForm/ExchangeImpersonationLink");
            _linkText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Link");
            _infoText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Info");
            btRefresh.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Refresh");
            bAdvanced.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Advanced");
            _warningFormText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/WarningForm");
            btDiagnosis.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/Diagnosis");
            mailboxesTable.InitializeStrings(
                ProductManager.ReadResource("App/Strings/StandardInjectionForm/Copy"),
                ProductManager.ReadResource("App/Strings/StandardInjectionForm/CopyAll"));
            _mailboxDiagnosticsText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/MailboxDiagnostics");
            _splitterDiagnosticsText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/SplitterDiagnostics");
            _splitterEndDiagnosticsText = ProductManager.ReadResource("App/Strings/StandardInjectionForm/SplitterEndDiagnostics");
            UnselectCheckBox.Text = ProductManager.ReadResource("App/Strings/StandardInjectionForm/UnselectSuccessfullyExportedItems");

            InitInfoLable();
        }

        private void InitInfoLable()
        {
            try
            {
                // The link starts where {0} sits in the raw text. For example, with "Need {0}
                // access" and a six-letter link text, the index is 5, so LinkArea(5, 6) covers
                // exactly the inserted words.
                var linkIndex = _infoText.IndexOf("{0}");
                if (linkIndex == -1)
                {
                    InfoLable.Text = _infoText;
                    // A zero-length LinkArea leaves the label without a clickable region.
                    InfoLable.LinkArea = new LinkArea(0, 0);
                }
                else
                {
                    InfoLable.Text = string.Format(_infoText, _linkText);
                    // When CheckServerCoreOs returns true, the text is still formatted but no link
                    // region is set.
                    InfoLable.LinkArea = CommonUtils.CheckServerCoreOs() ? new LinkArea(0, 0) : new LinkArea(linkIndex, _linkText.Length);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "InitInfoLable error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Reads the mailbox GUID and database version from the XML and asks the injector for
        /// matching connection parameters. Impersonation credentials are used only when both the
        /// stored user and the stored password are non-empty.
        /// </summary>
        public void AddMailbox(UI.Controls.UGTreeNode mailbox, string xmlText)
        {
            try
            {
                var sis = new StandardInjectionStruct
                {
                    Mailbox = mailbox,
                    Found = true
                };
                var objectId = ESWrapper.GetGuidFromXml(xmlText);
                var dbVersion = ESWrapper.GetDBVersionFromXml(xmlText);
                injector.ConnectionParameters connectParameters;
                if (!string.IsNullOrEmpty(UGStartup.InjectionUser) && !string.IsNullOrEmpty(UGStartup.InjectionPassword))
                {
                    connectParameters = mPublisher.EsInjector.GetConnectionParametersByMailboxGuid(objectId, true, UGStartup.InjectionUser, UGStartup.InjectionPassword);
                    connectParameters.bUseImpersonation = true;
                }
                else
                {
                    connectParameters = mPublisher.EsInjector.GetConnectionParametersByMailboxGuid(objectId, false, null, null);
                }
                if (connectParameters != null)
                {
                    // Marks the parameters as belonging to the original mailbox and stamps the
                    // database version taken from the XML.
                    connectParameters.dbVersion = dbVersion;
                    connectParameters.IsOriginal = true;
                }
                _originalMailbox = connectParameters.sourceName;
                sis.ConnectParameters = connectParameters;
                // Control updates are run through Invoke so they execute on the form's thread;
                // Invoke waits until they finish.
                Invoke(new MethodInvoker(() =>
                {
                    if (connectParameters.casServers != null)
                    {
                        // The host list is replaced with the server list of the mailbox just
                        // added.
                        hostText.Items.Clear();
                        hostText.Items.AddRange(connectParameters.casServers.ToArray());
                    }
                    // The domain is filled in only when the box is empty, so a host that is
                    // already present is kept and becomes LastHostParametr.
                    if (string.IsNullOrEmpty(hostText.Text))
                    {
                        hostText.Text = LastHostParametr = connectParameters.domain;
                    }
                }));

                // The form-level flags accumulate across calls: any connected mailbox sets Found
                // and any failed one sets NotFound, so both can be true at once.
                if (connectParameters.IsConnected)
                {
                    Found = true;
                }
                else
                {
                    NotFound = true;
                    sis.Found = false;
                }
                FoundMailboxes.Add(sis);
                // When the controller has no outstanding requests, a full refresh runs here on the
                // calling thread. It reconnects every collected entry and ends in EnableForm.
                if (mPublisher.RequestMailboxes.Count==0)
                {
                    RefreshMailboxes();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "AddMailbox error: " + ex.Message + "  " + ex.StackTrace);
            }
        }


        /// <summary>
        /// The body runs on the form's thread. With refresh false and nothing found, the host box
        /// is filled from the controller's stored host or with the not-found text.
        /// </summary>
        public void EnableForm(bool refresh = false)
        {
            MethodInvoker method = () =>
            {
                Cursor = Cursors.Default;
                btRefresh.Enabled = true;
                hostText.DropDownStyle = ComboBoxStyle.DropDown;
                btRefresh.Enabled = true;
                btDiagnosis.Enabled = true;

                if (Found)
                {
                    if (NotFound)
                    {
                        // The warning is inserted at position 0, above the mailbox blocks already
                        // written. The separator is then inserted at _warningText.Length, directly
                        // after it. For a 120-character warning, the separator starts at offset
                        // 120.
                        AppendText(_warningText, Color.Chocolate, 0);
                        var tempText = Environment.NewLine + Environment.NewLine + SplitterSymbol + Environment.NewLine + Environment.NewLine;
                        AppendText(tempText, mailboxesTable.ForeColor, _warningText.Length);
                    }
                    // This flag lets hostText_TextChanged enable Export again after the host box
                    // is emptied and refilled.
                    AllMailboxRequested = true;
                    btExport.Enabled = true;
                }
                else
                {
                    // With no mailbox connected, Export stays disabled. After a refresh the host
                    // box is left as the user typed it.
                    if (!refresh)
                    {
                        if (string.IsNullOrEmpty(mPublisher.StandartInjectionHost))
                        {
                            if (string.IsNullOrEmpty(hostText.Text))
                            {
                                hostText.Text = _notFoundText;
                            }
                        }
                        else
                        {
                            hostText.Text = LastHostParametr = mPublisher.StandartInjectionHost;
                        }
                    }
                }
            };
            if (InvokeRequired)
            {
                Invoke(method);
                return;
            }
            method();
        }

        /// <summary>
        /// Builds text such as "1 mailbox", "3 folders, 12 items" or "5 items", using the static
        /// words. A part whose count is zero is omitted, so an empty string is returned when
        /// nothing is counted.
        /// </summary>
        public static string CalculateCheckedCount(UI.Controls.UGTreeNode node, bool mailbox = false)
        {
            var countStr = "";
            var nodeCount = CalculateCheckedNodeCount(node, mailbox);
            var itemsCount = CalculateCheckedItemsCount(node, mailbox);

            if (nodeCount > 0)
            {
                // The mailbox word is chosen only when exactly one node is counted and the root
                // itself is in state 1. A single counted child gives the folder word instead.
                if (nodeCount == 1 && node.StateImageIndex == 1)
                {
                    countStr += string.Format("{0} " + _mailboxText, nodeCount);
                }
                else if (nodeCount == 1)
                {
                    countStr += string.Format("{0} " + _folderText, nodeCount);
                }
                else
                {
                    countStr += string.Format("{0} " + _foldersText, nodeCount);
                }
            }

            if (itemsCount > 0)
            {
                // The comma is added only when both a node count and an item count are present.
                if (nodeCount > 0) countStr += ", ";
                if (itemsCount == 1)
                {
                    countStr += string.Format("{0} " + _itemText, itemsCount);
                }
                else
                {
                    countStr += string.Format("{0} " + _itemsText, itemsCount);
                }
            }

            return countStr;
        }

        /// <summary>
        /// A state-1 node counts as 1 and its children are not visited. A state-2 node sums its
        /// children recursively, and any other state counts 0. Example: a state-2 root with
        /// children in states 1, 0 and 2, where the last has one state-1 child, gives 1 + 0 + 1 =
        /// 2.
        /// </summary>
        private static int CalculateCheckedNodeCount(UI.Controls.UGTreeNode node, bool mailbox = false)
        {
            var count = 0;
            if (node.StateImageIndex == 1)
            {
                if (mailbox)
                {
                    count = 1;
                }
                else
                {
                    count++;
                }
                return count;
            }
            if (node.StateImageIndex == 2)
            {
                foreach (UI.Controls.UGTreeNode child in node.Nodes)
                {
                    count += (CalculateCheckedNodeCount(child));
                }
            }
            return count;
        }

        /// <summary>
        /// Adds CheckedItemsCount of every state-2 node, skipping the root when mailbox is true,
        /// and walks all children whatever their state. Example: with mailbox true, a state-2 root
        /// holding 4 items and a state-2 child holding 3 gives 3.
        /// </summary>
        private static int CalculateCheckedItemsCount(UI.Controls.UGTreeNode node, bool mailbox = false)
        {
            int items = 0;
            if (node.StateImageIndex == 2 && !mailbox)
            {
                items += (int)(node.CheckedItemsCount);
            }

            foreach (UI.Controls.UGTreeNode child in node.Nodes)
            {
                items += (CalculateCheckedItemsCount(child));
            }

            return items;
        }


        /// <summary>
        /// Writes one block per mailbox on the form's thread. An empty destination source name
        /// selects the Public Folder wording, a found mailbox gets its destination in blue, and an
        /// unmatched one is written in red.
        /// </summary>
        private void AppendMailboxText(StandardInjectionStruct sis, bool newLine, bool showDiagnostic)
        {
            MethodInvoker method = () =>
            {
                var countStr = CalculateCheckedCount(sis.Mailbox, true);

                if (sis.Found)
                {
                    if (string.IsNullOrEmpty(sis.ConnectParameters.sourceName))
                    {
                        AppendText(string.Format(_mailboxPfFoundText, sis.Mailbox.NodeInfo.Name), mailboxesTable.ForeColor);
                    }
                    else
                    {
                        AppendText(string.Format(_mailboxFoundText, sis.Mailbox.NodeInfo.Name), mailboxesTable.ForeColor);
                        AppendText(sis.ConnectParameters.sourceName, Color.Blue, -1, true);
                    }
                    AppendText(string.Format(": {0}.", countStr), mailboxesTable.ForeColor);
                }
                else
                {
                    AppendText(string.Format(_mailboxNotFoundText, sis.Mailbox.NodeInfo.Name, countStr), Color.Red);
                }

                if (showDiagnostic)
                {
                    var diagnosisStr = mPublisher.EsInjector.GetDiagnostics(sis.ConnectParameters);
                    // A blank line is added only when there are diagnostic lines to follow.
                    if (diagnosisStr.Count > 0) AppendText(Environment.NewLine, mailboxesTable.ForeColor);
                    AppendDiagnostic(diagnosisStr);
                }
                // The caller passes false for the last mailbox, so no separator trails the final
                // block.
                if (newLine)
                {
                    AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor);
                    AppendText(SplitterSymbol, mailboxesTable.ForeColor);
                    AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor);
                }
            };
            if (InvokeRequired)
            {
                Invoke(method);
                return;
            }
            method();
        }


        /// <summary>
        /// Callers leave startPosition at -1 for ordinary output and pass an explicit offset only
        /// to insert text, as EnableForm does with the warning.
        /// </summary>
        public void AppendText(string text, Color color, int startPosition = -1, bool underline = false)
        {
            mailboxesTable.AppendText(text, color, startPosition, underline, false);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// If the host changed since the last refresh, the user is asked whether to refresh. The
        /// method returns either way, so Export must be pressed again once the refresh has
        /// finished.
        /// </summary>
        private void btExport_Click(object sender, EventArgs e)
        {
            if (LastHostParametr != hostText.Text)
            {
                var result = MessageBox.Show(this, _warningFormText, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    btRefresh.PerformClick();
                }
                return;
            }
            // The checkbox state is saved to the controller only on a confirmed export.
            mPublisher.UnselectSuccessfullyExportedItems = UnselectCheckBox.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// An empty host always disables Export. A non-empty host re-enables it only after a
        /// refresh or AddMailbox pass has set AllMailboxRequested.
        /// </summary>
        private void hostText_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(hostText.Text))
            {
                btExport.Enabled = false;
                return;
            }
            if (AllMailboxRequested) btExport.Enabled = true;
        }

        /// <summary>
        /// Shared state set by AddMailbox and RefreshMailboxes and read by EnableForm and
        /// hostText_TextChanged. RefreshMailboxes resets all three at its start.
        /// </summary>
        public bool Found;
        public bool NotFound;
        public bool AllMailboxRequested;

        /// <summary>
        /// The host is recorded before the worker starts, because RefreshMailboxes reads
        /// LastHostParametr rather than the host box. The wait cursor goes on the form, while
        /// controls that remain usable keep the normal cursor.
        /// </summary>
        private void btRefresh_Click(object sender, EventArgs e)
        {
            LastHostParametr = hostText.Text;
            Cursor = Cursors.WaitCursor;
            bAdvanced.Cursor = Cursors.Default;
            btCancel.Cursor = Cursors.Default;
            UnselectCheckBox.Cursor = Cursors.Default;
            // Old output is cleared so the new pass writes into an empty box.
            mailboxesTable.Clear();
            btExport.Enabled = false;
            btDiagnosis.Enabled = false;
            btRefresh.Enabled = false;
            // The connection pass runs on a background STA thread to keep the form responsive; its
            // output is marshalled through AppendMailboxText and EnableForm.
            var thr = new Thread(RefreshMailboxes) { Name = "RefreshMailboxes", IsBackground = true };
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
        }

        /// <summary>
        /// Reconnects every entry with the current host and rewrites its Found state. Any exception
        /// from Connect, including the lack of a root node, marks that entry as not found.
        /// </summary>
        private void RefreshMailboxes()
        {
            Found = false;
            NotFound = false;
            AllMailboxRequested = false;
            for (int i = 0; i < FoundMailboxes.Count; i++)
            {
                bool showDiagnostic = false;
                var sis = FoundMailboxes[i];
                try
                {
                    // The entry's ConnectParameters object is changed in place, so the new domain
                    // stays with it for later diagnostics and export.
                    sis.ConnectParameters.domain = LastHostParametr;
                    var rootFolders = mPublisher.EsInjector.Connect(sis.ConnectParameters);
                    sis.DestinationId = rootFolders.RootNodes[0].Description.obj_id;
                    Found = true;
                    sis.Found = true;
                }
                catch
                {
                    // Only the first failure in a pass gets inline diagnostics, which keeps the
                    // details box short when many mailboxes fail.
                    if (!NotFound)
                    {
                        showDiagnostic = true;
                    }
                    NotFound = true;
                    sis.Found = false;
                }
                AppendMailboxText(sis, i != FoundMailboxes.Count - 1, showDiagnostic);
            }
            // EnableForm is called with true so that a failed pass does not overwrite the host the
            // user typed.
            EnableForm(true);
        }

        private void InfoLable_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link is opened through the shell, and any failure is only logged.
                System.Diagnostics.Process.Start(_exchangeImpersonationLink);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "InfoLable_LinkClicked error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        private void btDiagnosis_Click(object sender, EventArgs e)
        {
            // Diagnostics are gathered on a background STA thread so the form stays responsive.
            var thr = new Thread(ShowDiagnostics) { Name = "ShowDiagnostics", IsBackground = true };
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
        }

        /// <summary>
        /// Disables Diagnostics and Refresh, fetches each mailbox's diagnostics on the worker
        /// thread, appends them on the form's thread, then enables the buttons again. A failing
        /// mailbox is logged and the loop continues.
        /// </summary>
        private void ShowDiagnostics()
        {
            MethodInvoker method = () =>
            {
                btDiagnosis.Enabled = false;
                btRefresh.Enabled = false;
            };
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }

            for (int i = 0; i < FoundMailboxes.Count; i++)
            {
                var sis = FoundMailboxes[i];
                try
                {
                    var diagnosisStr = mPublisher.EsInjector.GetDiagnostics(sis.ConnectParameters);
                    method = () =>
                    {
                        // The lambda reads i and sis during the synchronous Invoke, so they hold
                        // the current iteration's values. The header is written only before the
                        // first mailbox, and only when it has diagnostic lines.
                        if (i == 0 && diagnosisStr.Count > 0)
                        {
                            AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor);
                            AppendText(SplitterSymbol + " " + _splitterDiagnosticsText, mailboxesTable.ForeColor);
                            AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor);
                        }
                        AppendText(_mailboxDiagnosticsText + sis.Mailbox.NodeInfo.Name, mailboxesTable.ForeColor);
                        AppendText(Environment.NewLine, mailboxesTable.ForeColor);
                        AppendDiagnostic(diagnosisStr);
                        AppendText(Environment.NewLine + Environment.NewLine, mailboxesTable.ForeColor);
                        if (i == FoundMailboxes.Count - 1)
                        {
                            AppendText(SplitterSymbol + " " + _splitterEndDiagnosticsText, mailboxesTable.ForeColor);
                        }
                        // Moves the caret to the end and scrolls, so the newest diagnostics stay
                        // visible.
                        mailboxesTable.SelectionStart = mailboxesTable.Text.Length;
                        mailboxesTable.ScrollToCaret();
                    };
                    if (InvokeRequired)
                    {
                        Invoke(method);
                    }
                    else
                    {
                        method();
                    }
                }
                catch (Exception ex)
                {
                    Log(LogType.Error, "btDiagnosis_Click error: " + ex.Message + "  " + ex.StackTrace);
                }
            }

            method = () =>
            {
                btDiagnosis.Enabled = true;
                btRefresh.Enabled = true;
            };
            if (InvokeRequired)
            {
                Invoke(method);
            }
            else
            {
                method();
            }
        }

        /// <summary>
        /// Each diagnostic string is parsed into coloured segments. Empty segments are skipped,
        /// "&amp;" characters are removed, and segments without a set colour use the box's default
        /// colour. Newlines go between entries but not after the last.
        /// </summary>
        private void AppendDiagnostic(List<string> diagnosisStr)
        {
            for (var j = 0; j < diagnosisStr.Count; j++)
            {
                var strs = Utils.ParseListString(diagnosisStr[j], false);
                foreach (StringColor str in strs)
                {
                    if (!string.IsNullOrEmpty(str.Text))
                    {
                        AppendText(str.Text.Replace("&", ""), str.ColorSet ? str.TextColor : mailboxesTable.ForeColor);
                    }
                }
                if (j < diagnosisStr.Count - 1) AppendText(Environment.NewLine, mailboxesTable.ForeColor);
            }
        }

        private void bAdvanced_Click(object sender, EventArgs e)
        {
            ShowConnectForm();
        }

        /// <summary>
        /// The placeholder not-found text is turned into an empty host before the connect dialog
        /// opens. The mailbox list is backed up and emptied, and only a non-OK dialog result
        /// restores the previous entries.
        /// </summary>
        private void ShowConnectForm()
        {
            var host = hostText.Text == _notFoundText ? "" : hostText.Text;

            var backup = new List<StandardInjectionStruct>();
            foreach(var struc in FoundMailboxes)
            {
                backup.Add(struc);
            }
            FoundMailboxes.Clear();
            
            // "unknown" is passed when no source name was recorded.
            var result = mPublisher.InitEs(string.IsNullOrEmpty(_originalMailbox) ? "unknown" : _originalMailbox, host);
            if (result != DialogResult.OK)
            {
                foreach (var struc in backup)
                {
                    FoundMailboxes.Add(struc);
                }
            }
        }

        private void InfoLable_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Verdana is chosen when the label text contains Asian characters; size and style
                // are kept either way.
                var fontName = Utils.CheckIfStringIsAsian(InfoLable.Text) ? "Verdana" : "Microsoft Sans Serif";
                InfoLable.Font = new Font(fontName, InfoLable.Font.Size, InfoLable.Font.Style);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Error changing font: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Choosing a host from the list starts a refresh at once, so LastHostParametr matches the
        /// selection.
        /// </summary>
        private void hostText_SelectedIndexChanged(object sender, EventArgs e)
        {
            btRefresh.PerformClick();
        }

        #endregion

        /// <summary>
        /// Static defaults shared by every instance and by the static CalculateCheckedCount;
        /// InitializeStrings replaces them with resource strings.
        /// </summary>
        private static string _mailboxText = "mailbox";
        private static string _folderText = "folder";
        private static string _foldersText = "folders";
        private static string _itemText = "item";
        private static string _itemsText = "items";
    }
}
