/*
 * Provides an advanced search in which the user types the WHERE part of an SQL query into a rich
 * text box, below a label reading "SELECT * FROM <node> WHERE". Each text change sends the query
 * to mPublisher.SqlController to be checked and parsed into a criterion list. The result colours
 * the text, enables or disables the Search and Clear buttons, picks the warning text, and raises
 * availability events so a hosting form can follow. Caret moves and field-list changes refresh the
 * autocomplete list from the text before the caret. StartSearch turns the query into an
 * SqlSearchRequest, picks or creates the result tab, saves the control settings into its
 * workspace, posts a status, sends the request and hides the form. Handlers and InitDelegates do
 * nothing until Notification(SetPublisher) has set mPublisher; ClearIfNodeChanged and
 * LoadCurrentSearchData use it without checking.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using LordaRio.UI.Controls;
using System.Drawing;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Control that allows advanced search by SQL query.
    /// </summary>
    public sealed class UGSqlQuerySearchControl : MiddleSearchControlClass,
                                                  ICommonSqlSearchControl
    {
        #region Constants

        /// <summary>
        /// Pattern of displaying start of SQL query.
        /// </summary>
        private const string SqlText = "SELECT * FROM {0} WHERE";

        #endregion

        #region Fields

        private System.ComponentModel.IContainer components;
        private Label lWarning;
        private TableLayoutPanel tlpButtons;
        private Button btClear;
        private Button btSearch;
        private TableLayoutPanel tlpMain;
        private Label lSql;
        private Label lExample;
        private Panel pWhere;
        private RichTextBoxPlain tbWhere;
        /// <summary>
        /// Holds the flags last passed to SetWarningText and is exposed through WarningMsgType, so
        /// a host can read which messages are shown after WarningStateEstablished fires.
        /// </summary>
        private CommonSqlSearchControl.WarningType _warningType;
        /// <summary>
        /// Created in the constructor and bound to tbWhere; its Visible flag decides whether
        /// CheckStartSearch may start a search, and its word list is filled by
        /// SqlController.UpdateSqlAutoComplete.
        /// </summary>
        private readonly TinyPG.Controls.SqlAutoComplete _sqlAutoComplete;

        /// <summary>
        /// These defaults are replaced by localized resources in InitializeStrings, which the
        /// constructor calls before any warning is shown.
        /// </summary>
        private string _enterSearchQuery = "Please enter search query.";
        private string _searchCanBeSlow = "Warning: this search can be slow because it includes fields that are not indexed. Consider exporting the entire table and searching it locally.";
        private string _invalidFields = "Warning: the values of the marked fields do not satisfy the formats or data types established for them. These fields will be excluded from the search.";
        #endregion

        #region Component Designer generated code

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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UGSqlQuerySearchControl));
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lWarning = new System.Windows.Forms.Label();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btClear = new System.Windows.Forms.Button();
            this.btSearch = new System.Windows.Forms.Button();
            this.lSql = new System.Windows.Forms.Label();
            this.lExample = new System.Windows.Forms.Label();
            this.pWhere = new System.Windows.Forms.Panel();
            this.tbWhere = new LordaRio.UI.Controls.RichTextBoxPlain();
            this.tlpMain.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.pWhere.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.lWarning, 0, 0);
            this.tlpMain.Controls.Add(this.tlpButtons, 0, 4);
            this.tlpMain.Controls.Add(this.lSql, 0, 1);
            this.tlpMain.Controls.Add(this.lExample, 0, 3);
            this.tlpMain.Controls.Add(this.pWhere, 0, 2);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 5;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.Size = new System.Drawing.Size(430, 448);
            this.tlpMain.TabIndex = 5;
            // 
            // lWarning
            // 
            this.lWarning.AutoSize = true;
            this.lWarning.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.lWarning.Location = new System.Drawing.Point(10, 5);
            this.lWarning.Margin = new System.Windows.Forms.Padding(10, 5, 10, 0);
            this.lWarning.MinimumSize = new System.Drawing.Size(0, 26);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(388, 26);
            this.lWarning.TabIndex = 0;
            this.lWarning.Text = "Warning: this search can be slow because it includes fields that are not indexed. Consider exporting the entire table and searching it locally.";
            // 
            // tlpButtons
            // 
            this.tlpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tlpButtons.AutoSize = true;
            this.tlpButtons.ColumnCount = 2;
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.Controls.Add(this.btClear, 1, 0);
            this.tlpButtons.Controls.Add(this.btSearch, 0, 0);
            this.tlpButtons.Location = new System.Drawing.Point(177, 412);
            this.tlpButtons.Margin = new System.Windows.Forms.Padding(3, 3, 7, 7);
            this.tlpButtons.Name = "tlpButtons";
            this.tlpButtons.RowCount = 1;
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpButtons.Size = new System.Drawing.Size(246, 29);
            this.tlpButtons.TabIndex = 4;
            // 
            // btClear
            // 
            this.btClear.AutoSize = true;
            this.btClear.Enabled = false;
            this.btClear.Location = new System.Drawing.Point(149, 3);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(94, 23);
            this.btClear.TabIndex = 5;
            this.btClear.Text = "&Clear";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btSearch
            // 
            this.btSearch.AutoSize = true;
            this.btSearch.Enabled = false;
            this.btSearch.Location = new System.Drawing.Point(3, 3);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(140, 23);
            this.btSearch.TabIndex = 4;
            this.btSearch.Text = "&Search";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // lSql
            // 
            this.lSql.AutoSize = true;
            this.lSql.Location = new System.Drawing.Point(10, 41);
            this.lSql.Margin = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.lSql.Name = "lSql";
            this.lSql.Size = new System.Drawing.Size(48, 13);
            this.lSql.TabIndex = 5;
            this.lSql.Text = "SELECT";
            // 
            // lExample
            // 
            this.lExample.AutoSize = true;
            this.lExample.Location = new System.Drawing.Point(10, 282);
            this.lExample.Margin = new System.Windows.Forms.Padding(10);
            this.lExample.Name = "lExample";
            this.lExample.Size = new System.Drawing.Size(409, 117);
            this.lExample.TabIndex = 6;
            this.lExample.Text = resources.GetString("lExample.Text");
            // 
            // pWhere
            // 
            this.pWhere.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pWhere.Controls.Add(this.tbWhere);
            this.pWhere.Location = new System.Drawing.Point(10, 64);
            this.pWhere.Margin = new System.Windows.Forms.Padding(10);
            this.pWhere.Name = "pWhere";
            this.pWhere.Padding = new System.Windows.Forms.Padding(1);
            this.pWhere.Size = new System.Drawing.Size(410, 198);
            this.pWhere.TabIndex = 7;
            this.pWhere.Paint += new System.Windows.Forms.PaintEventHandler(this.pWhere_Paint);
            // 
            // tbWhere
            // 
            this.tbWhere.AutoCompleteControl = null;
            this.tbWhere.BackColor = System.Drawing.SystemColors.Window;
            this.tbWhere.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbWhere.DetectUrls = false;
            this.tbWhere.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbWhere.Location = new System.Drawing.Point(1, 1);
            this.tbWhere.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
            this.tbWhere.Name = "tbWhere";
            this.tbWhere.Size = new System.Drawing.Size(408, 196);
            this.tbWhere.TabIndex = 2;
            this.tbWhere.Text = "";
            this.tbWhere.SelectionChanged += new System.EventHandler(this.tbWhere_SelectionChanged);
            this.tbWhere.TextChanged += new System.EventHandler(this.tbWhere_TextChanged);
            // 
            // UGSqlQuerySearchControl
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tlpMain);
            this.Name = "UGSqlQuerySearchControl";
            this.Size = new System.Drawing.Size(430, 448);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.tlpButtons.PerformLayout();
            this.pWhere.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region ICommonSqlSearchControl

        /// <summary>
        /// Fires when availability of search is picked at the control.
        /// </summary>
        public event EventHandler AvailabilitySearchEstablished;

        /// <summary>
        /// Fires when availability of clear button is picked at the control.
        /// </summary>
        public event EventHandler AvailabilityClearEstablished;

        /// <summary>
        /// Fires when warning state of control is changed (for resizing search form).
        /// </summary>
        public event EventHandler WarningStateEstablished;

        /// <summary>
        /// Fires when advanced search form should be closed.
        /// </summary>
        public event EventHandler HideSearchForm;

        /// <summary>
        /// Is true if search button is enabled.
        /// </summary>
        public bool SearchEnable
        {
            get
            {
                return btSearch.Enabled;
            }
        }

        /// <summary>
        /// Is true if clear button is enabled.
        /// </summary>
        public bool ClearEnable
        {
            get
            {
                return btClear.Enabled;
            }
        }

        /// <summary>
        /// Returns warning message type.
        /// </summary>
        public CommonSqlSearchControl.WarningType WarningMsgType
        {
            get
            {
                return _warningType;
            }
        }

        /// <summary>
        /// Returns true is it's posssible to prefil current search.
        /// </summary>
        public bool CanPrefill
        {
            get
            {
                return false;
            }
        }

        public UGSearchControl.SqlSearchMods SqlSearchMode
        {
            get
            {
                return UGSearchControl.SqlSearchMods.Query;
            }
        }

        public string EnterSearchParamsText
        {
            get { return _enterSearchQuery; }
        }

        public string SearchCanBeSlowText
        {
            get { return _searchCanBeSlow; }
        }

        public string InvalidFieldsText
        {
            get { return _invalidFields; }
        }

        public bool AutoCompleteVisible
        {
            get
            {
                return _sqlAutoComplete.Visible;
            }
        }
        #endregion

        #region .ctor
        /// <summary>
        /// Initializes a new instance of the UGSqlQuerySearchControl class.
        /// </summary>
        public UGSqlQuerySearchControl()
        {
            // InitializeComponent must run first because InitializeStrings writes to btSearch,
            // btClear and lExample, which only exist after it has run.
            InitializeComponent();
            InitializeStrings();
            InitializeAdvancedSearchForm();

            this.Dock = DockStyle.Fill;

            // Sets the initial state: with no flags the label shows the "enter query" prompt in
            // ControlText colour, and the event is not raised because nothing can have subscribed
            // yet.
            SetWarningText(CommonSqlSearchControl.WarningType.None);

            _sqlAutoComplete = new TinyPG.Controls.SqlAutoComplete(tbWhere);
            // The word list starts empty and is filled only when UpdateSqlAutoComplete passes the
            // text before the caret to the SQL controller.
            _sqlAutoComplete.WordList.Items.Clear();

            tbWhere.ContextMenuStrip = new UGTextBoxContextMenu();

            // Reading Handle forces the window handle to be created, which Control.Invoke in
            // UpdateSqlAutoComplete needs before it can marshal a call.
            var h = Handle;
        }
        #endregion

        #region Log
        private void Log(ServiceClasses.LogType type, string text)
        {
            // Every entry is prefixed with a fixed tag so messages from this control can be found
            // in the shared log.
            ServiceClasses.Logger.Log(type, String.Format("[UGSqlSearchControlQueryMode]{0}", text), true);
        }
        #endregion

        #region Init
        /// <summary>
        /// Initialize Control's strings.
        /// </summary>
        private void InitializeStrings()
        {
            // All three messages go through GetString, so they come from the SqlSearch branch of
            // the resources, while the button captions below are read one level higher.
            _enterSearchQuery = GetString("EnterSearchQuery");
            _searchCanBeSlow = GetString("SearchCanBeSlow");
            _invalidFields = GetString("InvalidFields");

            btSearch.Text = Common.ProductManager.ReadResource(@"App/Strings/SearchStrings/drsql/Search");
            btClear.Text = Common.ProductManager.ReadResource(@"App/Strings/SearchStrings/drsql/Clear");
            lExample.Text = GetString(@"Info");
        }

        /// <summary>
        /// Returns SqlSearch string from resourses.
        /// </summary>
        /// <param name="path">Path to the string to be read.</param>
        /// <returns>Localized resource string.</returns>
        private string GetString(string path)
        {
            // For example, GetString("Info") reads
            // "App/Strings/SearchStrings/drsql/SqlSearch/Info", the text shown in lExample.
            string resPath = String.Format(@"App/Strings/SearchStrings/drsql/SqlSearch/{0}", path);
            string str = Common.ProductManager.ReadResource(resPath);
            return str;
        }
        #endregion

        #region SetWarningText

        /// <summary>
        /// Builds the warning label from a combination of flags: each set flag adds its message,
        /// joined by a line break, in orange. With no flag set the label shows the "enter query"
        /// prompt in normal text colour.
        /// </summary>
        private void SetWarningText(CommonSqlSearchControl.WarningType type)
        {
            _warningType = type;
            string text = string.Empty;
            lWarning.ForeColor = Color.Orange;
            if ((type & CommonSqlSearchControl.WarningType.InvalidFields) != 0)
            {
                text += InvalidFieldsText;
            }
            if ((type & CommonSqlSearchControl.WarningType.SearchCanBeSlow) != 0)
            {
                // The line break is added only when an invalid-fields message is already present;
                // with InvalidFields | SearchCanBeSlow the label holds two lines, and with
                // SearchCanBeSlow alone it holds one line.
                text += ((!String.IsNullOrEmpty(text)) ? Environment.NewLine : "");
                text += SearchCanBeSlowText;
            }
            if (String.IsNullOrEmpty(text))
            {
                lWarning.ForeColor = SystemColors.ControlText;
                text = EnterSearchParamsText;
            }
            lWarning.Text = text;
            // Raised after every call, even when the text is unchanged, so a hosting form can
            // resize for the label's new height.
            if (WarningStateEstablished != null)
            {
                WarningStateEstablished(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Notification
        /// <summary>
        /// Notification from upper level objects.
        /// </summary>
        public void Notification(ServiceClasses.UGCommand command, object obj,
                                 string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case ServiceClasses.UGCommand.SetPublisher:
                        // Only the first SetPublisher is accepted; later ones leave the existing
                        // publisher in place. A cast failure is caught below and logged.
                        if (mPublisher == null)
                        {
                            mPublisher = (UGController)obj;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR, "Notification Error: " +
                                                     command + " " +
                                                     ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Initializes PluginUI delegates.
        /// </summary>
        public void InitDelegates()
        {
            // Without a publisher there is no SqlController to subscribe to, so the call is
            // ignored and can be repeated later.
            if (mPublisher == null)
            {
                return;
            }

            // Removing the handler before adding it keeps a single subscription when InitDelegates
            // runs more than once.
            mPublisher.SqlController.FieldsChanged -= SqlController_FieldsChanged;
            mPublisher.SqlController.FieldsChanged += SqlController_FieldsChanged;
        }

        void SqlController_FieldsChanged(object sender, EventArgs e)
        {
            // A change in the field list refreshes the autocomplete for the current caret position
            // at once, without waiting for the user to move the caret.
            UpdateSqlAutoComplete();
        }

        /// <summary>
        /// Method calls SQL text chenged event handler.
        /// </summary>
        public void OnSqlTextChanged(string text)
        {
        }
        #endregion

        /// <summary>
        /// Prefills all controls according the selected information
        /// </summary>
        /// <param name="itemInfo">Information about selected item</param>
        public void Prefill(AsyncClient.DataTypes.Full.ItemInfo itemInfo)
        {
        }

        #region Control events handling
        /// <summary>
        /// Event handler for search button.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            // Errors are logged here instead of escaping into the WinForms event loop; StartSearch
            // also catches its own errors.
            try
            {
                StartSearch();
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR,
                    "btSearch_Click Error: " + ex.Message + " " +
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Event handler for clear button.
        /// </summary>
        private void btClear_Click(object sender, EventArgs e)
        {
            try
            {
                Clear();
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR,
                    "btClear_Click Error: " + ex.Message + " " +
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears fields on Search Control.
        /// </summary>
        public void Clear()
        {
            // Clearing the box raises TextChanged, so when a publisher is set tbWhere_TextChanged
            // runs again, disables Clear and re-raises the availability events.
            tbWhere.Clear();
        }
        #endregion

        /// <summary>
        /// Returns true if certain currently selected search tab is using at the moment.
        /// </summary>
        public bool UseCurrentSearch
        {
            // Always true, so the UseCurrentSearch checks in StartSearch and
            // tbWhere_SelectionChanged never stop execution.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clears all search criteria if currently loaded search isn't for the current node. Restores search from 
        /// corresponding WorkspaceTabPage, if it exists. 
        /// </summary>
        public void ClearIfNodeChanged()
        {
            // object.Equals treats two nulls as equal, so the first call with no node loaded on
            // either side keeps the text. Any other change of node empties the query.
            if (!object.Equals(PreviousLoadedNode, mPublisher.SqlController.SearchNode))
            {
                Clear();
            }
            // The node is recorded before the reload, and the reload always runs, so the SELECT
            // label and any saved SqlQuery settings follow the current node.
            PreviousLoadedNode = mPublisher.SqlController.SearchNode;
            LoadCurrentSearchData(mPublisher.SqlController.SearchNode);
        }

        public void FocusControl()
        {
            tbWhere.Focus();
        }
    

        /// <summary>
        /// Starts search if the autocomplete list is hidden and search is available.
        /// </summary>
        public override void CheckStartSearch()
        {
            // A search starts only while the autocomplete list is hidden and the text has passed
            // the checks in tbWhere_TextChanged that enabled btSearch.
            if (!_sqlAutoComplete.Visible && btSearch.Enabled)
            {
                StartSearch();
            }
        }

        /// <summary>
        /// Starts search according to input text in search query.
        /// </summary>
        public void StartSearch()
        {
            try
            {
                if (!UseCurrentSearch)
                {
                    return;
                }

                string sqlQuery = tbWhere.Text;
                // An empty query is logged and ignored; no tab, status or request is created.
                if (String.IsNullOrEmpty(sqlQuery))
                {
                    Log(ServiceClasses.LogType.logERROR, "StartSearch Error: empty request.");
                    return;
                }
                // The query is parsed again here instead of reusing the result from TextChanged,
                // so the request matches the text exactly as it is when the search starts.
                var parseTree = mPublisher.SqlController.CreateTreeForBackEnd(sqlQuery);
                if (parseTree.Errors.Count == 0)
                {
                    var request = new AsyncClient.DataTypes.Full.SqlSearchRequest(mPublisher.SqlController.SearchNode.Description,
                                                                                  mPublisher.SqlController.CreateSqlSearchCriterionsList(parseTree),
                                                                                  sqlQuery);

                    if (!request.IsNull())
                    {
                        UGWorkspace workspace = (UGWorkspace) mPublisher.Request(
                            ServiceClasses.UGCommand.GetActivePageWorkspace, null, "");
                        // When the active page is owned by Main or a lower ControlOwned value, a
                        // new search tab is added and its workspace is fetched by the new
                        // SearchCounter. Otherwise the current search tab is reused and only its
                        // tree control is cleared, addressed by the counter.
                        if (workspace.ControlOwned <= ControlOwned.Main)
                        {
                            mPublisher.SqlController.AddSearchTab();
                            workspace =
                                (UGWorkspace) mPublisher.Request(ServiceClasses.UGCommand.GetWorkspace,
                                                                 mPublisher.SqlController.SearchCounter, "");
                        }
                        else
                        {
                            mPublisher.Notify(ServiceClasses.UGCommand.ClearCtrl, "UGTreeControl",
                                              mPublisher.SqlController.SearchCounter.ToString());
                        }

                        // Assigned after a possible AddSearchTab, so the request id equals the
                        // counter of the tab that will show the results.
                        request.SqlRequestId = mPublisher.SqlController.SearchCounter;

                        // The snapshot stored in the workspace is what LoadCurrentSearchData later
                        // restores when this tab is active and its saved search type is SqlQuery.
                        Dictionary<string, Control> controlsSettings = CollectControlsSettings(this);
                        workspace.SearchFormControlsSettings = new UGWorkspace.SearchFormSettings
                                                                    {
                                                                        ControlsSettings = controlsSettings,
                                                                        SearchType =
                                                                            UGWorkspace.SearchFormSettings.TypeOfSearch.
                                                                            SqlQuery,
                                                                        SearchNode =
                                                                            (UGTreeNode)
                                                                            mPublisher.Request(
                                                                                ServiceClasses.UGCommand.GetNodeById,
                                                                                mPublisher.SqlController.SearchNode.
                                                                                    Description.
                                                                                    FullKey.Id, ControlOwned.Main.ToString())
                                                                    };

                        // The resource text is a format string whose {0} receives the search
                        // counter; for counter 3 the label names search 3.
                        string tabLabelText =
                            String.Format(
                                Common.ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SqlSearch/SearchInProgress"),
                                mPublisher.SqlController.SearchCounter);
                        // The status is tied to the same counter as the request, so it belongs to
                        // the tab that will show the results.
                        var info = new ServiceClasses.UGStatusInfo(ServiceClasses.StatusMessagePriority.MP_SEARCH, -5, -5,
                                                          tabLabelText, false, mPublisher.SqlController.SearchCounter);
                        mPublisher.SetStatus(info);

                        mPublisher.StartSqlSearch(request);
                        UGCommonSearchControl.PreventCloseOnLoseFocus = false;    // allow to close advanced search popup on losing focus after some request has been sent.
                        // A host that subscribed to HideSearchForm closes the form itself; without
                        // a subscriber the base class hides the advanced search.
                        if (HideSearchForm != null)
                        {
                            HideSearchForm(this, EventArgs.Empty);
                        }
                        else
                        {
                            HideAdvancedSearch();
                        }
                    }
                    else
                    {
                        // Reached when the parser reported no errors but the built request is
                        // still empty; nothing is sent.
                        Log(ServiceClasses.LogType.logERROR, "StartSearch Error: null search request.");
                    }
                }
                else
                {
                    // Parse errors stop the search here; only the log records it, because the
                    // button state was already set during typing.
                    Log(ServiceClasses.LogType.logERROR, "StartSearch Error: has some error.");
                }
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR,
                    "StartSearch Error: " + ex.Message + " " +
                    ex.StackTrace);
            }
        }

        #region Search when text in SQL editor changes

        private void tbWhere_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher == null)
                {
                    return;
                }

                if (UseCurrentSearch)
                {
                    // While the autocomplete reports that editor selection changes are suspended,
                    // the refresh is skipped.
                    if (_sqlAutoComplete.SuspendEditorSelectionChanged)
                    {
                        return;
                    }
                    UpdateSqlAutoComplete();
                }
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR,
                    "tbWhere_SelectionChanged Error: " + ex.Message + " " +
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Passes only the text before the caret to the controller; for "Age &gt; 5 AND Na" with
        /// the caret at the end the whole string is sent, while a caret just after "Age" sends
        /// "Age".
        /// </summary>
        private void UpdateSqlAutoComplete()
        {
            MethodInvoker d = () =>
            {
                string s = tbWhere.Text.Substring(0, tbWhere.SelectionStart);
                mPublisher.SqlController.UpdateSqlAutoComplete(_sqlAutoComplete, s);
            };
            // Invoke runs the delegate on the thread that owns the control's handle, so this call
            // is valid whichever thread raised FieldsChanged.
            Invoke(d);
        }

        private void tbWhere_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (mPublisher == null)
                {
                    return;
                }

                bool hasErrors = false;
                bool needExportWarning = false;

                string request = tbWhere.Text;
                // A quick validity check decides the text colour; the full parse below runs only
                // when it passes.
                bool isValidQuery = mPublisher.SqlController.IsValidQuery(request);

                tbWhere.ForeColor = isValidQuery ? SystemColors.ControlText : Color.Red;
                // Clear depends only on whether any text exists, valid or not, and its event is
                // raised before the search state is worked out.
                btClear.Enabled = !String.IsNullOrEmpty(tbWhere.Text);

                if (AvailabilityClearEstablished != null)
                {
                    AvailabilityClearEstablished(this, EventArgs.Empty);
                }

                if (isValidQuery)
                {
                    // Valid but empty text skips parsing and leaves btSearch as it was; the
                    // warning below resets to the prompt because needExportWarning stays false.
                    if (!String.IsNullOrEmpty(tbWhere.Text))
                    {
                        var parseTree = mPublisher.SqlController.CreateTreeForBackEnd(request);
                        hasErrors = false;
                        // The ref flag reports errors found while building criteria, separately
                        // from syntax errors in parseTree.Errors; either one disables Search.
                        var createdList = mPublisher.SqlController.CreateSqlSearchCriterionsList(parseTree, ref hasErrors);
                        if (!hasErrors && parseTree.Errors.Count == 0)
                        {
                            var searchQueryRequest = new AsyncClient.DataTypes.Full.SqlSearchRequest(mPublisher.SqlController.SearchNode.Description,
                                                                                                     createdList,
                                                                                                     request);

                            // A query that SqlController does not count as simple gets the
                            // slow-search warning; SetWarningText below shows it.
                            needExportWarning = !mPublisher.SqlController.QueryIsSimple(parseTree);
                            // The request is built only to test IsNull, so Search is enabled only
                            // when the criteria produce a non-empty request.
                            btSearch.Enabled = !String.IsNullOrEmpty(tbWhere.Text) &&
                                                !searchQueryRequest.IsNull();
                        }
                        else
                        {
                            btSearch.Enabled = false;
                        }
                    }

                    SetWarningText(needExportWarning
                                       ? CommonSqlSearchControl.WarningType.SearchCanBeSlow
                                       : CommonSqlSearchControl.WarningType.None);
                }
                else
                {
                    // Invalid text shows the prompt instead of a warning and disables Search; the
                    // red text colour set above is the only error cue.
                    SetWarningText(CommonSqlSearchControl.WarningType.None);
                    btSearch.Enabled = false;
                }

                // Raised on every text change after a publisher is set, whether or not the button
                // state changed.
                if (AvailabilitySearchEstablished != null)
                {
                    AvailabilitySearchEstablished(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log(ServiceClasses.LogType.logERROR,
                    "tbWhere_TextChanged Error: " + ex.Message + " " +
                    ex.StackTrace);
            }
        }
        #endregion


        /// <summary>
        /// Hide search button, clear button, warning if Histroical or Sql Search.
        /// </summary>
        public void HideCommonControls()
        {
            // Only the warning label and the button row are hidden; the SQL editor and its labels
            // stay visible.
            lWarning.Visible = false;
            tlpButtons.Visible = false;
        }

        /// <summary>
        /// Restore all controls on search form.
        /// </summary>
        public void LoadCurrentSearchData(AsyncClient.DataTypes.Full.NodeInfo sourceNode)
        {
            // The label is refreshed for the given node before the saved settings are restored.
            // mPublisher must already be set because the workspace request below does not check
            // it.
            InitSqlText(sourceNode);

            UGWorkspace workspace = (UGWorkspace) mPublisher.Request(ServiceClasses.UGCommand.GetActivePageWorkspace, null, "");

            // Settings saved by another kind of search are ignored, so only an earlier SQL query
            // search is restored here.
            if (workspace.SearchFormControlsSettings.SearchType ==
                UGWorkspace.SearchFormSettings.TypeOfSearch.SqlQuery)
            {
                RestoreControlsSettings(this, workspace.SearchFormControlsSettings.ControlsSettings);
            }
        }

        /// <summary>
        /// Initializes string of SQL text for current node.
        /// </summary>
        private void InitSqlText(AsyncClient.DataTypes.Full.NodeInfo searchNode)
        {
            // For a node named Users the label reads "SELECT * FROM Users WHERE".
            lSql.Text = string.Format(SqlText, searchNode.Name);
        }

        public void SelectFirstControl()
        {
            tbWhere.Focus();
        }

        /// <summary>
        /// Draws a one-pixel grey frame around the editor panel; the panel's padding of 1 keeps the
        /// borderless text box from covering it.
        /// </summary>
        private void pWhere_Paint(object sender, PaintEventArgs e)
        {
            var panel = sender as Panel;
            if (panel != null)
            {
                Pen pen = new Pen(Color.FromArgb(180, 180, 180));
                Rectangle rect = panel.ClientRectangle;

                // Width and height are reduced by 1 because DrawRectangle also draws the right and
                // bottom edges, which would otherwise fall just outside the client area.
                Rectangle borderLines =
                    new Rectangle(rect.X,
                                  panel.ClientRectangle.Y,
                                  panel.ClientRectangle.Width - 1,
                                  panel.ClientRectangle.Height - 1);
                e.Graphics.DrawRectangle(pen, borderLines);
            }
        }
    }

}
