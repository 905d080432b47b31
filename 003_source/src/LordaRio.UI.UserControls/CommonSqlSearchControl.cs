/*
 * Hosts three search sub-controls in tabs (a standard field search, a related-data search and a
 * SQL query search) and gives them one shared set of Search, Clear and Prefill buttons and one
 * warning label. Each sub-control raises events when its availability or warning state changes.
 * The handlers act only on events from the control on the selected tab, and then refresh the
 * shared buttons and label. A publisher controller, stored from the first SetPublisher
 * notification, must be set before the form is shown, because showing and tab changes call back
 * into it. Showing the form loads each sub-control's data, adds or removes the related tab,
 * restores the saved tab, sizes and places the form, and picks up the focused list item for
 * Prefill.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.UserControls
{
    public class CommonSqlSearchControl: MiddleSearchControlClass
    {
        /// <summary>
        /// Bit flags, so a sub-control can report both warnings at once; SetWarningText tests each
        /// bit, and None (no bits) makes it show the prompt text instead of a warning.
        /// </summary>
        [Flags]
        public enum WarningType
        {
            None = 0x0,
            SearchCanBeSlow = 0x1,
            InvalidFields = 0x2,
        }

        /// <summary>
        /// Container disposed in Dispose; the ToolTip created in InitiilizeStrings is not added to
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region UI

        private TableLayoutPanel tlpMain;
        private TableLayoutPanel tlpButtons;
        private Button btClear;
        private Button btSearch;
        private Button btPrefill;
        private Label lWarning;
        private UGTabControl tabControl;
        private TabPage tpStandard;
        private TabPage tpRelated;
        private TabPage tpSql;
        private UGSqlSimplifiedSearchControl simplifiedSearchControl;
        private UGSqlQuerySearchControl sqlQuerySearchControl;
        private UGSqlRelatedSearchControl relatedSearchControl;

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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lWarning = new System.Windows.Forms.Label();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btClear = new System.Windows.Forms.Button();
            this.btSearch = new System.Windows.Forms.Button();
            this.btPrefill = new System.Windows.Forms.Button();
            this.tabControl = new UGTabControl();
            this.tpStandard = new System.Windows.Forms.TabPage();
            this.simplifiedSearchControl = new UGSqlSimplifiedSearchControl();
            this.tpRelated = new System.Windows.Forms.TabPage();
            this.relatedSearchControl = new UGSqlRelatedSearchControl();
            this.tpSql = new System.Windows.Forms.TabPage();
            this.sqlQuerySearchControl = new UGSqlQuerySearchControl();
            this.tlpMain.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tpStandard.SuspendLayout();
            this.tpRelated.SuspendLayout();
            this.tpSql.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.BackColor = System.Drawing.Color.Transparent;
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.lWarning, 0, 0);
            this.tlpMain.Controls.Add(this.tlpButtons, 0, 2);
            this.tlpMain.Controls.Add(this.tabControl, 0, 1);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 3;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tlpMain.Size = new System.Drawing.Size(430, 468);
            this.tlpMain.TabIndex = 0;
            // 
            // lWarning
            // 
            this.lWarning.AutoSize = true;
            this.lWarning.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.lWarning.Location = new System.Drawing.Point(16, 5);
            this.lWarning.Margin = new System.Windows.Forms.Padding(16, 5, 6, 0);
            this.lWarning.MinimumSize = new System.Drawing.Size(0, 26);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(388, 26);
            this.lWarning.TabIndex = 1;
            this.lWarning.Text = "Warning: this search can be slow because it includes fields that are not indexed." +
                " Consider exporting the entire table and searching it locally.";
            // 
            // tlpButtons
            // 
            this.tlpButtons.AutoSize = true;
            this.tlpButtons.ColumnCount = 3;
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.Controls.Add(this.btClear, 2, 0);
            this.tlpButtons.Controls.Add(this.btSearch, 1, 0);
            this.tlpButtons.Controls.Add(this.btPrefill, 0, 0);
            this.tlpButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpButtons.Location = new System.Drawing.Point(14, 437);
            this.tlpButtons.Margin = new System.Windows.Forms.Padding(14, 3, 14, 3);
            this.tlpButtons.Name = "tlpButtons";
            this.tlpButtons.RowCount = 1;
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpButtons.Size = new System.Drawing.Size(402, 28);
            this.tlpButtons.TabIndex = 0;
            // 
            // btClear
            // 
            this.btClear.AutoSize = true;
            this.btClear.Location = new System.Drawing.Point(324, 3);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(75, 22);
            this.btClear.TabIndex = 2;
            this.btClear.Text = "Clear";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // btSearch
            // 
            this.btSearch.AutoSize = true;
            this.btSearch.Location = new System.Drawing.Point(243, 3);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(75, 22);
            this.btSearch.TabIndex = 1;
            this.btSearch.Text = "Search";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // btPrefill
            // 
            this.btPrefill.AutoSize = true;
            this.btPrefill.Location = new System.Drawing.Point(3, 3);
            this.btPrefill.Name = "btPrefill";
            this.btPrefill.Size = new System.Drawing.Size(75, 22);
            this.btPrefill.TabIndex = 0;
            this.btPrefill.Text = "Prefill";
            this.btPrefill.UseVisualStyleBackColor = true;
            this.btPrefill.Click += new System.EventHandler(this.btPrefill_Click);
            // 
            // tabControl
            // 
            this.tabControl.Alignment = System.Windows.Forms.TabAlignment.Top;
            this.tabControl.Controls.Add(this.tpStandard);
            this.tabControl.Controls.Add(this.tpRelated);
            this.tabControl.Controls.Add(this.tpSql);
            this.tabControl.DisplayDisabled = false;
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(15, 34);
            this.tabControl.Margin = new System.Windows.Forms.Padding(15, 3, 15, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(400, 397);
            this.tabControl.TabIndex = 2;
            this.tabControl.TabsLeftOffset = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tpStandard
            // 
            this.tpStandard.Controls.Add(this.simplifiedSearchControl);
            this.tpStandard.Location = new System.Drawing.Point(4, 23);
            this.tpStandard.Name = "tpStandard";
            this.tpStandard.Padding = new System.Windows.Forms.Padding(3);
            this.tpStandard.Size = new System.Drawing.Size(392, 370);
            this.tpStandard.TabIndex = 0;
            this.tpStandard.Text = "Standard search";
            this.tpStandard.UseVisualStyleBackColor = true;
            // 
            // simplifiedSearchControl
            // 
            this.simplifiedSearchControl.AutoSize = true;
            this.simplifiedSearchControl.BackColor = System.Drawing.SystemColors.Window;
            this.simplifiedSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.simplifiedSearchControl.Location = new System.Drawing.Point(3, 3);
            this.simplifiedSearchControl.Name = "simplifiedSearchControl";
            this.simplifiedSearchControl.Size = new System.Drawing.Size(386, 364);
            this.simplifiedSearchControl.TabIndex = 0;
            // 
            // tpRelated
            // 
            this.tpRelated.Controls.Add(this.relatedSearchControl);
            this.tpRelated.Location = new System.Drawing.Point(4, 23);
            this.tpRelated.Name = "tpRelated";
            this.tpRelated.Padding = new System.Windows.Forms.Padding(3);
            this.tpRelated.Size = new System.Drawing.Size(392, 362);
            this.tpRelated.TabIndex = 1;
            this.tpRelated.Text = "Related data";
            this.tpRelated.UseVisualStyleBackColor = true;
            // 
            // relatedSearchControl
            // 
            this.relatedSearchControl.BackColor = System.Drawing.SystemColors.Window;
            this.relatedSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.relatedSearchControl.Location = new System.Drawing.Point(3, 3);
            this.relatedSearchControl.Name = "relatedSearchControl";
            this.relatedSearchControl.Size = new System.Drawing.Size(386, 356);
            this.relatedSearchControl.TabIndex = 0;
            // 
            // tpSql
            // 
            this.tpSql.Controls.Add(this.sqlQuerySearchControl);
            this.tpSql.Location = new System.Drawing.Point(4, 23);
            this.tpSql.Name = "tpSql";
            this.tpSql.Size = new System.Drawing.Size(392, 326);
            this.tpSql.TabIndex = 2;
            this.tpSql.Text = "SQL";
            this.tpSql.UseVisualStyleBackColor = true;
            // 
            // sqlQuerySearchControl
            // 
            this.sqlQuerySearchControl.BackColor = System.Drawing.SystemColors.Window;
            this.sqlQuerySearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sqlQuerySearchControl.Location = new System.Drawing.Point(0, 0);
            this.sqlQuerySearchControl.Name = "sqlQuerySearchControl";
            this.sqlQuerySearchControl.Size = new System.Drawing.Size(192, 73);
            this.sqlQuerySearchControl.TabIndex = 0;
            // 
            // CommonSqlSearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tlpMain);
            this.Name = "CommonSqlSearchControl";
            this.Size = new System.Drawing.Size(430, 476);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.tlpButtons.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tpStandard.ResumeLayout(false);
            this.tpStandard.PerformLayout();
            this.tpRelated.ResumeLayout(false);
            this.tpSql.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        /// <summary>
        /// Mirrors whether the SQL library is initialised; Notification ignores the show and hide
        /// commands while this is false.
        /// </summary>
        public bool UseCurrentSearch
        {
            get { return UGController.IsSqlDllInited; }
        }

        /// <summary>
        /// Casts the first child of the selected tab page to the shared interface. Any failure
        /// returns null, for example when SelectedIndex is -1 or the child does not implement the
        /// interface. The event handlers compare it with sender, so a null result just makes them
        /// return.
        /// </summary>
        private ICommonSqlSearchControl CurrentSearchControl
        {
            get
            {
                try
                {
                    return (ICommonSqlSearchControl)(object)tabControl.TabPages[tabControl.SelectedIndex].Controls[0];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// InitializeComponent must run first, since the steps after it set text, hotkeys and
        /// handlers on the designer-created controls. SetWarningText runs last and reads the
        /// control on the selected tab (tab 0 from the designer).
        /// </summary>
        public CommonSqlSearchControl()
        {
            InitializeComponent();
            InitiilizeStrings();
            tabControl.WithCloseButton = false;
            // The shared buttons on this control act on whichever sub-control is selected, so
            // HideCommonControls is called on each of the three.
            simplifiedSearchControl.HideCommonControls();
            relatedSearchControl.HideCommonControls();
            sqlQuerySearchControl.HideCommonControls();
            InitializeAdvancedSearchForm();
            InitSearchesDelegates();
            Dock = DockStyle.Fill;
            SetWarningText();
        }

        /// <summary>
        /// Each tab title gets four trailing spaces. The hotkey for each tab is then taken from
        /// that title into the Keys fields that ProcessCmdKey compares against.
        /// </summary>
        private void InitiilizeStrings()
        {
            btSearch.Text = GetString("Search");
            btClear.Text = GetString("Clear");
            btPrefill.Text = GetString("Prefill");
            tpStandard.Text = String.Format("{0}    ", GetString("StandardSearchTab"));
            tpRelated.Text = String.Format("{0}    ", GetString("RelatedDataTab"));
            tpSql.Text = String.Format("{0}    ", GetString("SqsTab"));
            CommonUtils.SetHotKeyFromText(tpStandard.Text, ref _simplifiedHotKey);
            CommonUtils.SetHotKeyFromText(tpRelated.Text, ref _relatedHotKey);
            CommonUtils.SetHotKeyFromText(tpSql.Text, ref _sqlQueryHotKey);
            var toolTip = new ToolTip();
            toolTip.SetToolTip(btPrefill, GetString("PrefillToolTip"));
        }

        /// <summary>
        /// Prefixes the key with the search strings path, for example "Search" becomes
        /// "App/Strings/SearchStrings/drsql/Search", and reads it through ProductManager.
        /// </summary>
        private string GetString(string path)
        {
            var completePath = String.Format("App/Strings/SearchStrings/drsql/{0}", path);
            return ProductManager.ReadResource(completePath);
        }

        /// <summary>
        /// All three sub-controls share the same four handlers, so each handler needs the sender to
        /// tell which control raised the event.
        /// </summary>
        private void InitSearchesDelegates()
        {
            simplifiedSearchControl.AvailabilitySearchEstablished += OnAvailabilitySearchEstablished;
            relatedSearchControl.AvailabilitySearchEstablished += OnAvailabilitySearchEstablished;
            sqlQuerySearchControl.AvailabilitySearchEstablished += OnAvailabilitySearchEstablished;

            simplifiedSearchControl.AvailabilityClearEstablished += OnAvailabilityClearEstablished;
            relatedSearchControl.AvailabilityClearEstablished += OnAvailabilityClearEstablished;
            sqlQuerySearchControl.AvailabilityClearEstablished += OnAvailabilityClearEstablished;

            simplifiedSearchControl.WarningStateEstablished += OnWarningStateEstablished;
            relatedSearchControl.WarningStateEstablished += OnWarningStateEstablished;
            sqlQuerySearchControl.WarningStateEstablished += OnWarningStateEstablished;
            
            simplifiedSearchControl.HideSearchForm += OnHideSearchForm;
            relatedSearchControl.HideSearchForm += OnHideSearchForm;
            sqlQuerySearchControl.HideSearchForm += OnHideSearchForm;
        }

        /// <summary>
        /// An event from a control on a hidden tab is ignored. Its state is picked up later through
        /// SetCommonControlsState when its tab is selected.
        /// </summary>
        private void OnAvailabilitySearchEstablished(object sender, EventArgs e)
        {
            try
            {
                if (CurrentSearchControl != sender) return;
                SetButtonSearchState();
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"OnAvailabilitySearchEstablished Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void OnAvailabilityClearEstablished(object sender, EventArgs e)
        {
            try
            {
                if (CurrentSearchControl != sender) return;
                SetButtonClearState();
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"OnAvailabilityClearEstablished Error: " + ex.Message + " " + ex.StackTrace);               
            }
        }

        private void OnWarningStateEstablished(object sender, EventArgs e)
        {
            try
            {
                if (CurrentSearchControl != sender) return;
                SetWarningText();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "WarningStateChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Not filtered by sender: any of the three sub-controls can close the form, even one on a
        /// hidden tab.
        /// </summary>
        private void OnHideSearchForm(object sender, EventArgs e)
        {
            try
            {
                HideAdvancedSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"OnHideSearchForm Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes every shared element from the selected control; this runs on each tab change
        /// and before the form is shown.
        /// </summary>
        private void SetCommonControlsState()
        {
            SetButtonSearchState();
            SetButtonClearState();
            SetWarningText();
        }

        private void SetButtonSearchState()
        {
            btSearch.Enabled = CurrentSearchControl.SearchEnable;
        }

        private void SetButtonClearState()
        {
            btClear.Enabled = CurrentSearchControl.ClearEnable;
        }

        /// <summary>
        /// Prefixes the class name in brackets, so text "x" is logged as
        /// "[CommonSqlSearchControl]x".
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, String.Format("[{0}]{1}", "CommonSqlSearchControl", text), true);
        }

        /// <summary>
        /// Handles a few commands locally, then forwards every command to all three sub-controls. A
        /// return inside the switch also skips that forwarding, which happens for show and hide
        /// when UseCurrentSearch is false.
        /// </summary>
        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SetPublisher:
                        // Only the first publisher is kept; later SetPublisher commands are still
                        // forwarded to the sub-controls.
                        if (mPublisher == null)
                        {
                            mPublisher = (UGController) obj;
                        }
                        break;
                    case UGCommand.ShowAdvancedSearch:
                        if (!UseCurrentSearch) return;
                        var props = (AdvancedSearchShowProps) obj;
                        ShowAdvancedSearch(props.Location, props.Size, props.SpecificSearchId);
                        break;
                    case UGCommand.HideAdvancedSearch:
                        if (!UseCurrentSearch) return;
                        HideAdvancedSearch();
                        // After hiding, the publisher is told the search form text changed to an
                        // empty string.
                        mPublisher.Notify(UGCommand.SearchFormTextChanged, "");
                        break;
                    case UGCommand.SelectSearchControl:
                        // The standard tab gets no action here; it only receives the forwarded
                        // command below.
                        if (tabControl.SelectedTab == tpRelated) relatedSearchControl.SelectFirstControl();
                        if (tabControl.SelectedTab == tpSql) sqlQuerySearchControl.SelectFirstControl();
                        break;
                    case UGCommand.SelectNextTabInSearchControl:
                        tabControl.SelectNextPage();
                        break;
                }
                simplifiedSearchControl.Notification(command, obj, toElement);
                sqlQuerySearchControl.Notification(command, obj, toElement);
                relatedSearchControl.Notification(command, obj, toElement);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns a boxed bool for the three known commands and null for any other command, so
        /// callers must cast the result and allow for null.
        /// </summary>
        public object Query(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.IsRelatedSqlTabSelected:
                    return tabControl.SelectedTab == tpRelated;
                case UGCommand.IsSqlQueryTabSelected:
                    return tabControl.SelectedTab == tpSql;
                case UGCommand.IsSearchControlShow:
                    return AdvancedSearchForm.Visible;
            }
            return null;
        }

        /// <summary>
        /// Returns at once if the form is already visible, so an open form keeps its state.
        /// Otherwise the data is loaded and the tab chosen before the shared controls are
        /// refreshed, and all of this happens before the form is shown.
        /// </summary>
        private void ShowAdvancedSearch(Point location, Size size, object specificSearch)
        {
            Log(LogType.Info, "ShowAdvancedSearch");
            if (AdvancedSearchForm.Visible)
            {
                Log(LogType.Info,"Form is visible. Returning.");
                return;
            }
            InitSearchesControls();
            SetCommonControlsState();
            AdvancedSearchForm.Owner = Application.OpenForms[0];
            // Size (-1, -1) means use the combo box width from the publisher and keep the form's
            // current height; any other size, even one with a single -1, is applied as given.
            if (size.Width == -1 && size.Height == -1)
            {
                var width = (int)mPublisher.Request(UGCommand.GetComboBoxWidth,null);
                AdvancedSearchForm.Size = new Size(width, AdvancedSearchForm.Height);
            }
            else
            {
                AdvancedSearchForm.Size = size;
            }
            // Unlike size, location falls back to the combo box location when either coordinate is
            // -1, so (-1, 200) also uses the combo box location.
            if (location.X != -1 && location.Y != -1)
            {
                AdvancedSearchForm.Location = location;
            }
            else
            {
                var pt = (Point) mPublisher.Request(UGCommand.GetComboBoxLocation,null);
                AdvancedSearchForm.Location = pt;
            }
            simplifiedSearchControl.InitializeFieldsWidth();
            relatedSearchControl.InitializeFieldsWidth();
            
            relatedSearchControl.CheckCanSearch();
            mPublisher.Notify(UGCommand.SaveFocusedControlBeforeShowSearch, null);            
            // Runs after InitSearchesControls, so a specific search request overrides the tab
            // chosen by SelectSavedSearch.
            InitSpecificSearchTab(specificSearch);
            LoadItemInfo();
            AdvancedSearchForm.Show(Application.OpenForms[0]);
            // Focus is moved into the sub-control only when a specific search was requested.
            if (specificSearch != null)
            {
                CurrentSearchControl.FocusControl();
            }
            Logger.WriteDebug("Advanced search form shown", false);
        }

        /// <summary>
        /// The related tab stays in the tab control only while the related control has at least one
        /// entry in DifferentFKeys. It is re-inserted at index 1 so that it sits between the
        /// standard and SQL tabs. SelectSavedSearch runs after this, so it sees the final set of
        /// tabs.
        /// </summary>
        private void InitSearchesControls()
        {
            simplifiedSearchControl.LoadCurrentSearchData();
            relatedSearchControl.LoadCurrentSearchData(null, mPublisher.SqlController.SearchNode);
            sqlQuerySearchControl.LoadCurrentSearchData(mPublisher.SqlController.SearchNode);
            sqlQuerySearchControl.ClearIfNodeChanged();
            if (relatedSearchControl.DifferentFKeys.Count > 0)
            {
                if (!tabControl.TabPages.Contains(tpRelated))
                {
                    tabControl.TabPages.Insert(1, tpRelated);
                }
            }
            else
            {
                if (tabControl.TabPages.Contains(tpRelated))
                {
                    tabControl.TabPages.Remove(tpRelated);
                }
            }
            SelectSavedSearch();
            btClear.Enabled = CurrentSearchControl.ClearEnable;
        }

        /// <summary>
        /// Maps the saved search type of the active workspace to a tab. A saved related search
        /// falls back to the first tab when the related tab has been removed, and any other type
        /// also selects the first tab.
        /// </summary>
        private void SelectSavedSearch()
        {
            var workspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
            switch (workspace.SearchFormControlsSettings.SearchType)
            {
                case UGWorkspace.SearchFormSettings.TypeOfSearch.SqlSimplefield:                       
                    tabControl.SelectTab(tpStandard.Name);
                    break;
                case UGWorkspace.SearchFormSettings.TypeOfSearch.SqlRelated:                      
                    if (tabControl.TabPages.Contains(tpRelated))
                        tabControl.SelectTab(tpRelated.Name);
                    else
                        tabControl.SelectTab(0);
                    break;
                case UGWorkspace.SearchFormSettings.TypeOfSearch.SqlQuery:
                    tabControl.SelectTab(tpSql.Name);
                    break;
                default:
                    tabControl.SelectTab(0);
                    break;
            }
        }
        
        /// <summary>
        /// Null leaves the tab selection as it is. Related-search parameters open the related tab
        /// with the given key and item. An ItemInfo opens the standard tab in custom field mode
        /// with match type false and loads the item. Any other type is ignored.
        /// </summary>
        public void InitSpecificSearchTab(object obj)
        {
            if (obj == null) return;
            var relSearchParams = obj as UGSqlRelatedSearchControl.SpecificRelatedSearchParams;
            if (relSearchParams != null)
            {
                tabControl.SelectedTab = tpRelated;
                relatedSearchControl.SelectTabByFKeys(relSearchParams.Fkey);
                relatedSearchControl.LoadItem(relSearchParams.Item);
            }
            else
            {
                var item = obj as ItemInfo;
                if (item != null)
                {
                    tabControl.SelectedTab = tpStandard;
                    simplifiedSearchControl.SetFieldMode(UGSqlSimplifiedSearchControl.FieldsModes.Custom);
                    simplifiedSearchControl.SetMatchType(false);
                    simplifiedSearchControl.LoadItem(item);
                }
            }
        }

        /// <summary>
        /// Focused list item captured each time the form is shown; Prefill copies it into the
        /// selected sub-control.
        /// </summary>
        private ItemInfo _item;
        /// <summary>
        /// Hotkeys taken from the tab titles in InitiilizeStrings and combined with Alt in
        /// ProcessCmdKey.
        /// </summary>
        private Keys _simplifiedHotKey;
        private Keys _relatedHotKey;
        private Keys _sqlQueryHotKey;

        /// <summary>
        /// Asks the publisher for the owner of the active page, then for that owner's focused item.
        /// No focused item leaves _item null, which disables Prefill. Errors are logged and not
        /// thrown.
        /// </summary>
        private void LoadItemInfo()
        {
            try
            {
                var controlOwned = (ControlOwned) mPublisher.Request(UGCommand.GetActivePageControlOwned, null);
                var listItem =
                    (UGListItem)
                        mPublisher.Request(UGCommand.GetFocusedItem, null, controlOwned.ToString());
                _item = listItem != null ? listItem.ItemInfo : null;
                SetButtonPrefillState();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "LoadItemInfo Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prefill needs a captured item and is also disabled while the SQL query tab is selected.
        /// </summary>
        private void SetButtonPrefillState()
        {
            if (_item == null)
            {
                btPrefill.Enabled = false;
                return;
            }
            btPrefill.Enabled =  CurrentSearchControl != sqlQuerySearchControl;
        }

        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                StartSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"btSearch_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Public entry point used by the Search button; it does nothing until the SQL library is
        /// initialised.
        /// </summary>
        public void StartSearch()
        {
            try
            {
                if (!UGController.IsSqlDllInited) return;
                CurrentSearchControl.StartSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "StartSearch Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void btClear_Click(object sender, EventArgs e)
        {
            try
            {
                CurrentSearchControl.Clear();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "btClear_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void InitDelegates()
        {
            sqlQuerySearchControl.InitDelegates();
        }

        /// <summary>
        /// Unlike the other entry points this one has no try/catch, so errors from the sub-control
        /// reach the caller.
        /// </summary>
        public void OnSqlTextChanged(string text)
        {
            if (!UGController.IsSqlDllInited) return;
            CurrentSearchControl.OnSqlTextChanged(text);
        }
        
        /// <summary>
        /// Runs on every tab change. The shared buttons and warning are refreshed first. Then the
        /// global SqlSearchMode is taken from the new control, and after that the publisher is
        /// asked to refresh scope text, so that refresh sees the new mode.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                SetCommonControlsState();
                CurrentSearchControl.FocusControl();
                UGSearchControl.SqlSearchMode = CurrentSearchControl.SqlSearchMode;
                mPublisher.Notify(UGCommand.RefreshScopeText, null);
                SetButtonPrefillState();
                mPublisher.Notify(UGCommand.SearchFormTextChanged, "");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "tabControl_SelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the label from the warning flags. With both flags set it shows the invalid-fields
        /// text, a newline, then the slow-search text, in orange. With only SearchCanBeSlow it
        /// shows just that text, with no leading newline. When no flag is set, or the texts are
        /// empty, it shows the prompt text in the normal text colour.
        /// </summary>
        private void SetWarningText()
        {
            WarningType currentWarning = CurrentSearchControl.WarningMsgType;
            string safeWarningText = string.Empty;
            lWarning.ForeColor = Color.Orange;
            if ((currentWarning & WarningType.InvalidFields) != 0)
            {
                safeWarningText += CurrentSearchControl.InvalidFieldsText;
            }
            if ((currentWarning & WarningType.SearchCanBeSlow) != 0)
            {
                safeWarningText += (!String.IsNullOrEmpty(safeWarningText) ? Environment.NewLine : "") + CurrentSearchControl.SearchCanBeSlowText;
            }
            if (String.IsNullOrEmpty(safeWarningText))
            {
                lWarning.ForeColor = SystemColors.ControlText;
                safeWarningText = CurrentSearchControl.EnterSearchParamsText;
            }
            lWarning.Text = safeWarningText;
        }

        /// <summary>
        /// Checks _item again because the button can be clicked only when it was enabled, and the
        /// item may have changed since.
        /// </summary>
        private void btPrefill_Click(object sender, EventArgs e)
        {
            try
            {
                if (_item != null)
                {
                    CurrentSearchControl.Prefill(_item);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"btPrefill_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Alt plus a tab's hotkey selects that tab; for example, if _relatedHotKey were Keys.R,
        /// Alt+R would select the related tab. A matching key returns true even when that tab is
        /// absent, so the key is consumed. All other keys go to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                if (keyData == (Keys.Alt | _simplifiedHotKey))
                {
                    SelectTabPage(tpStandard);
                    return true;
                }
                if (keyData == (Keys.Alt | _relatedHotKey))
                {
                    SelectTabPage(tpRelated);
                    return true;
                }
                if (keyData == (Keys.Alt | _sqlQueryHotKey))
                {
                    SelectTabPage(tpSql);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ProcessCmdKey Error: " + ex.Message + " " + ex.StackTrace);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Skips tabs that are not in the tab control and the tab already selected, so no extra
        /// SelectedIndexChanged fires.
        /// </summary>
        private void SelectTabPage(TabPage tabPage)
        {
            if (tabControl.TabPages.Contains(tabPage) && tabControl.SelectedTab != tabPage)
            {
                tabControl.SelectTab(tabPage);
            }
        }

        /// <summary>
        /// Asks the publisher to hide the form unless the SQL query mode is active and the query
        /// control's autocomplete list is visible; in that case the form stays open.
        /// </summary>
        public override void OnEscapePressed()
        {
            try
            {
                if (UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Query || !sqlQuerySearchControl.AutoCompleteVisible)
                {
                    mPublisher.Notify(UGCommand.HideAdvancedSearch, null);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error,"OnEscapePressed Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
