/*
 * Provides a simplified SQL search form: the user types values into SqlField controls, picks which
 * fields take part with four mode buttons and joins them with AND or OR. Field loading and all SQL
 * work go through the publisher's SqlController, so SetPublisher must arrive through Notification
 * before LoadCurrentSearchData, Clear or a search runs. Field edits, check and condition changes,
 * mode and match-type changes all end in CheckRequestComplexity, which rebuilds the query text,
 * enables Search and Clear, and sets the warning label. StartSearch rebuilds the same query, sends
 * it as a SqlSearchRequest, stores the control settings in the workspace for LoadCurrentSearchData
 * to restore, then hides the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes.Full;
using TinyPG.Sql;
using Control = System.Windows.Forms.Control;


namespace LordaRio.UI.UserControls
{
	public sealed partial class UGSqlSimplifiedSearchControl : MiddleSearchControlClass, ICommonSqlSearchControl
	{
        /// <summary>
        /// Field-selection modes mirrored by the four mode buttons; None is the state before any
        /// mode is applied and makes SetFieldsMode apply whichever button is checked. SetFieldMode
        /// ignores None.
        /// </summary>
        public enum FieldsModes
        {
            None,
            AllIndexed,
            CustomIndexed,
            Custom,
            AllFilelds
        }

        /// <summary>
        /// Item last passed to LoadItem, kept so its values can be written into the loaded fields;
        /// null means nothing to prefill.
        /// </summary>
        private ItemInfo _item;
        /// <summary>
        /// Mode last applied to the fields; SetFieldsMode compares against it so that a repeated
        /// CheckedChanged does not reset check boxes the user has set.
        /// </summary>
        private FieldsModes _currentFieldsMode;
        /// <summary>
        /// True while values are written in bulk (Clear, SetFieldsText) so each field's
        /// ValueChanged does not run CheckRequestComplexity; one check runs after the loop instead.
        /// </summary>
        private bool _skipSqlFieldValueChanged;
        private CommonSqlSearchControl.WarningType _warningType;

        /// <summary>
        /// Constant true, so the UseCurrentSearch checks in SetFieldsText and StartSearch always
        /// pass.
        /// </summary>
        public bool UseCurrentSearch => true;

        /// <summary>
        /// Raised inside SetButtonSearchState after btSearch.Enabled changes, so handlers read the
        /// new value through SearchEnable; the Clear event below works the same way.
        /// </summary>
        public event EventHandler AvailabilitySearchEstablished;
        public event EventHandler AvailabilityClearEstablished;
        /// <summary>
        /// Raised by SetWarningText after the label text and WarningMsgType have been updated.
        /// </summary>
        public event EventHandler WarningStateEstablished;
        /// <summary>
        /// If a handler is attached, StartSearch raises this instead of calling HideAdvancedSearch.
        /// </summary>
        public event EventHandler HideSearchForm;

        /// <summary>
        /// Mirrors the Search button, which CheckRequestComplexity enables only when the built
        /// query is non-empty.
        /// </summary>
        public bool SearchEnable => btSearch.Enabled;
	    public bool ClearEnable => btClear.Enabled;
	    public CommonSqlSearchControl.WarningType WarningMsgType => _warningType;
        public bool CanPrefill => true;
        public UGSearchControl.SqlSearchMods SqlSearchMode => UGSearchControl.SqlSearchMods.Simplified;
	    public string EnterSearchParamsText => _enterSearchParameters;
        public string SearchCanBeSlowText => _searchCanBeSlow;
        public string InvalidFieldsText => _invalidFields;

        /// <summary>
        /// English defaults; the constructor replaces all three with resource strings through
        /// InitiilizeStrings, since field initializers run before the constructor body.
        /// </summary>
        private string _enterSearchParameters = "Please enter search parameters.";
        private string _searchCanBeSlow = "Warning: this search can be slow because it includes fields that are not indexed. Consider exporting the entire table and searching it locally.";
        private string _invalidFields = "Warning: the values of the marked fields do not satisfy the formats or data types established for them. These fields will be excluded from the search.";

        /// <summary>
        /// Strings are loaded before SetWarningText(None) so the first prompt in the label is the
        /// resource text. The fields panel gets condition combo boxes and dynamic height before
        /// LoadCurrentSearchData loads any fields.
        /// </summary>
        public UGSqlSimplifiedSearchControl()
		{
			InitializeComponent();
            InitiilizeStrings();
		    SetWarningText(CommonSqlSearchControl.WarningType.None);
            InitializeAdvancedSearchForm();
		    gbFields.FieldsPanel.ConditionsComboBoxVisible = true;
		    gbFields.SetDinamicallyHeight = true;
		    Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Prefixes every message with "[UGSqlSearchControl]" before passing it to Logger.
        /// </summary>
        private void Log(LogType type, string text)
		{
			Logger.Log(type, $"[UGSqlSearchControl]{text}", true);
		}

        /// <summary>
        /// Names under the SimplifiedSearch folder are read through GetString; the two button
        /// captions come from the parent drsql folder instead.
        /// </summary>
        private void InitiilizeStrings()
        {
            _enterSearchParameters = GetString("EnterSearchParameters");
            _searchCanBeSlow = GetString("SearchCanBeSlow");
            _invalidFields = GetString("InvalidFields");
            
            gbMode.Text = GetString("FieldsToSearch"); //Fields to search:
            rbAllIndexed.Text = GetString("AllIndexed"); // All indexed fields
            rbCustomIndexed.Text = GetString("CustomIndexed"); // Custom (indexed only)
            rbCustom.Text = GetString("Custom"); // Custom
            rbAll.Text = GetString("AllFields"); // All fields
            
            gbMatchType.Text = GetString("MatchType"); // Multiple field match type:
            rbOr.Text = GetString("OrMatchType"); // OR, records with one or more matching fields
            rbAnd.Text = GetString("AndMatchType"); // AND, records with matches in all searched fields

            gbFields.Text = GetString("Fields"); // Fields

            btSearch.Text = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/Search");
            btClear.Text = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/Clear");

            gbFields.SetGroupBoxText(GetString("Fields"));
        }

        /// <summary>
        /// Example: GetString("Custom") reads
        /// "App/Strings/SearchStrings/drsql/SimplifiedSearch/Custom".
        /// </summary>
        private string GetString(string path)
	    {
	        string resourcePath = $"App/Strings/SearchStrings/drsql/SimplifiedSearch/{path}";
	        return ProductManager.ReadResource(resourcePath);
	    }

        /// <summary>
        /// Builds the label from the flag bits, invalid-field text first. Example: InvalidFields |
        /// SearchCanBeSlow gives the invalid-field text, a newline, then the slow-search text, in
        /// orange; None gives the enter-parameters prompt in ControlText colour.
        /// </summary>
        private void SetWarningText(CommonSqlSearchControl.WarningType type)
        {
            _warningType = type;
            string warning = string.Empty;
            // Orange is the default; it is switched back to ControlText only when no warning bit
            // produced text.
            lWarning.ForeColor = System.Drawing.Color.Orange;
            if ((type & CommonSqlSearchControl.WarningType.InvalidFields) != 0)
            {
                warning += _invalidFields;
            }
            if ((type & CommonSqlSearchControl.WarningType.SearchCanBeSlow) != 0)
            {
                // The newline is added only after a preceding warning, so a single warning has no
                // leading blank line.
                warning += (!string.IsNullOrEmpty(warning) ? Environment.NewLine : "") + _searchCanBeSlow;
            }
            if (string.IsNullOrEmpty(warning))
            {
                lWarning.ForeColor = System.Drawing.SystemColors.ControlText;
                warning = _enterSearchParameters;
            }
            lWarning.Text = warning;
            WarningStateEstablished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only SetPublisher is handled, and only the first time: a later SetPublisher with another
        /// controller is ignored, as are all other commands. A failed cast is logged rather than
        /// thrown.
        /// </summary>
        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SetPublisher:
                        if (mPublisher == null)
                        {
                            mPublisher = (UGController)obj;
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, $"Notification Error: {command} {exc.Message} {exc.StackTrace}");
            }
        }

        /// <summary>
        /// Requires mPublisher. Fields are reloaded only when the controller's search node differs
        /// from PreviousLoadedNode; reloading resets _currentFieldsMode to None so SetFieldsMode
        /// reapplies the checked mode to the new field controls.
        /// </summary>
        public void LoadCurrentSearchData()
        {
            if (!Equals(PreviousLoadedNode, mPublisher.SqlController.SearchNode))
            {
                gbFields.FieldsPanel.LoadFields(mPublisher.SqlController.FieldsObject, SqlField_ValueChanged, SqlField_CheckChanged, SqlField_ContiotionChanged);
                _currentFieldsMode = FieldsModes.None;
                SetFieldsMode();
            }

            // Saved control settings are restored only when the workspace's stored search type is
            // SqlSimplefield, the type StartSearch writes, so settings from another search form
            // are not applied here.
            UGWorkspace currentWorkspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
		    if(currentWorkspace.SearchFormControlsSettings.SearchType == UGWorkspace.SearchFormSettings.TypeOfSearch.SqlSimplefield)
            {
                RestoreControlsSettings(this, currentWorkspace.SearchFormControlsSettings.ControlsSettings);
            }
            // Runs after the restore so buttons and warning reflect the restored values;
            // PreviousLoadedNode is set last so the next call with the same node skips the reload.
            CheckRequestComplexity();
            PreviousLoadedNode = mPublisher.SqlController.SearchNode;
        }

        public void InitializeFieldsWidth()
        {
            gbFields.FieldsPanel.InitializeFieldsWidth();
        }

        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                StartSearch();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "btSearch_Click Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void btClear_Click(object sender, EventArgs e)
        {
            try
            {
                Clear();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "btClear_Click Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Fields are cleared with ValueChanged suppressed, then the publisher is told to clear
        /// search fields and a single complexity check updates buttons and warning.
        /// </summary>
        public void Clear()
        {
            _skipSqlFieldValueChanged = true;
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.Clear();
            }
            _skipSqlFieldValueChanged = false;
            mPublisher.Notify(UGCommand.ClearSearchFields, null);
            CheckRequestComplexity();
        }

        public void FocusControl()
        {
            Focus();
        }

        /// <summary>
        /// Setting Checked raises RbFields_CheckedChanged, which applies the mode; None leaves the
        /// current selection unchanged.
        /// </summary>
        public void SetFieldMode(FieldsModes mode)
        {
            if (mode == FieldsModes.AllIndexed)
            {
                rbAllIndexed.Checked = true;
            }
            else if (mode == FieldsModes.AllFilelds)
            {
                rbAll.Checked = true;
            }
            else if (mode == FieldsModes.CustomIndexed)
            {
                rbCustomIndexed.Checked = true;
            }
            else if (mode == FieldsModes.Custom)
            {
                rbCustom.Checked = true;
            }
        }

        /// <summary>
        /// Setting Checked raises MatchType_CheckedChanged, which re-runs CheckRequestComplexity
        /// with the new AND/OR choice.
        /// </summary>
        public void SetMatchType(bool or)
        {
            if (or)
            {
                rbOr.Checked = true;
            }
            else
            {
                rbAnd.Checked = true;
            }
        }

        /// <summary>
        /// Bound to all four mode buttons, so it may run for both the button being checked and the
        /// one being unchecked; the _currentFieldsMode guard in SetFieldsMode keeps a repeated pass
        /// from reapplying. With setIfEmpty true, SetFieldsText writes no field text and only
        /// re-runs the complexity check.
        /// </summary>
        private void RbFields_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				SetFieldsMode();
                string query = (string)mPublisher.Request(UGCommand.GetSearchQuery, null);
			    SetFieldsText(query, true);
            }
			catch (Exception exc)
			{
				Log(LogType.Error, "RbFields_CheckedChanged Error: " + exc.Message + " " + exc.StackTrace);
			}
		}

		/// <summary>
		/// Applies the checked mode only when it differs from _currentFieldsMode, then records it.
		/// </summary>
		private void SetFieldsMode()
		{
			try
			{
                if (rbAllIndexed.Checked)
                {
                    if (_currentFieldsMode != FieldsModes.AllIndexed)
                    {
                        SetAllIndexedMode();
                        _currentFieldsMode = FieldsModes.AllIndexed;
                    }
                }
                else if (rbCustomIndexed.Checked)
                {
                    if (_currentFieldsMode != FieldsModes.CustomIndexed)
                    {
                        SetCustomIndexedMode();
                        _currentFieldsMode = FieldsModes.CustomIndexed;
                    }
                }
                else if (rbCustom.Checked)
                {
                    if (_currentFieldsMode != FieldsModes.Custom)
                    {
                        SetCustomMode();
                        _currentFieldsMode = FieldsModes.Custom;
                    }
                }
                else if (rbAll.Checked)
                {
                    if (_currentFieldsMode != FieldsModes.AllFilelds)
                    {
                        SetAllMode();
                        _currentFieldsMode = FieldsModes.AllFilelds;
                    }
                }
                else
                {
                    // No mode button is checked at design time, so the first call lands here;
                    // checking rbAllIndexed raises RbFields_CheckedChanged, which re-enters this
                    // method and applies AllIndexed.
                    rbAllIndexed.Checked = true;
                }
            }
			catch (Exception exc)
			{
				Log(LogType.Error, "SetFieldsMode Error: " + exc.Message + " " + exc.StackTrace);
			}
		}

		/// <summary>
		/// Fields are locked and checked exactly when their key field is indexed, and conditions
		/// return to their default. Example: of three fields with only the first indexed, only the
		/// first is checked and none can be toggled.
		/// </summary>
		private void SetAllIndexedMode()
		{
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.SetEnableState(false);
                sqlField.SetCheckState(sqlField.KeyField.Indexed);
                sqlField.ResetCondition();
            }
        }

        /// <summary>
        /// Only indexed fields can be toggled, and all start unchecked.
        /// </summary>
        private void SetCustomIndexedMode()
        {
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.SetEnableState(sqlField.KeyField.Indexed);
                sqlField.SetCheckState(false);
            }
        }

        /// <summary>
        /// Every field can be toggled, non-indexed ones included; all start unchecked.
        /// </summary>
        private void SetCustomMode()
		{
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.SetEnableState(true);
                sqlField.SetCheckState(false);
            }
        }

		/// <summary>
		/// Every field is checked and locked and conditions are reset, so indexed and non-indexed
		/// fields alike take part.
		/// </summary>
		private void SetAllMode()
		{
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.SetEnableState(false);
                sqlField.SetCheckState(true);
                sqlField.ResetCondition();
            }
        }

        /// <summary>
        /// Logs instead of throwing, so a failure here does not reach the caller.
        /// </summary>
        public void OnSqlTextChanged(string text)
        {
            try
            {
                SetFieldsText(text);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "OnSqlTextChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// With setIfEmpty false every field receives the same text; with true the loop changes
        /// nothing. ValueChanged is suppressed during the loop and one complexity check follows.
        /// </summary>
        private void SetFieldsText(string text, bool setIfEmpty = false)
        {
            try
            {
                if (!UseCurrentSearch)
                {
                    return;
                }
                _skipSqlFieldValueChanged = true;
                foreach (SqlField field in gbFields.FieldsPanel.ControlsList)
                {
                    if (!setIfEmpty)
                    {
                        field.SetText(text);
                    }
                }
                _skipSqlFieldValueChanged = false;
                CheckRequestComplexity();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "SetFieldsText Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

	    /// <summary>
	    /// Same as LoadItem(itemInfo).
	    /// </summary>
	    public void Prefill(ItemInfo itemInfo)
	    {
            LoadItem(itemInfo);
	    }

        /// <summary>
        /// Ignored while a bulk update has set _skipSqlFieldValueChanged; otherwise each edit
        /// re-checks the query.
        /// </summary>
        private void SqlField_ValueChanged(object sender, EventArgs e)
	    {
	        try
	        {
                if (_skipSqlFieldValueChanged)
                {
                    return;
                }
                CheckRequestComplexity();
	        }
	        catch (Exception exc)
	        {
	            Log(LogType.Error, "SqlField_ValueChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Fields are revalidated before the check so HasInvalidCheckedFields sees current validity
        /// after a check box changes.
        /// </summary>
        private void SqlField_CheckChanged(object sender, EventArgs e)
        {
            try
            {
                ValidateFields();
                CheckRequestComplexity();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "SqlField_CheckChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void SqlField_ContiotionChanged(object sender, EventArgs e)
        {
            try
            {
                CheckRequestComplexity();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "SqlField_ContiotionChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// The query is built with AND when rbAnd is checked, otherwise OR, and goes to the debug
        /// form even when empty; parsing runs only on non-empty text. The local queryIsSimple holds
        /// the negated QueryIsSimple result, so it is true when the controller reports the query as
        /// not simple, which yields the SearchCanBeSlow warning.
        /// </summary>
        public void CheckRequestComplexity()
		{
            string query = gbFields.FieldsPanel.CreateRequest(rbAnd.Checked);
            mPublisher.SqlController.UpdateDebugForm(query);
	        bool queryIsSimple = false;
            if (!string.IsNullOrEmpty(query))
	        {
	            ParseTree tree = mPublisher.SqlController.SqlParser.Parse(query);
	            queryIsSimple = !mPublisher.SqlController.QueryIsSimple(tree);
	        }
            // The two tests differ: Search follows the built query, while Clear follows any
            // non-empty field value whether or not that field is checked.
            SetButtonSearchState(!string.IsNullOrEmpty(query));
	        SetButtonClearState(HasNotEmptyFields());
            bool hasInvalidCheckedFields = HasInvalidCheckedFields();
		    CommonSqlSearchControl.WarningType wType;
		    // Example: an invalid checked field plus a non-simple query give both flags; an
		    // invalid field alone gives InvalidFields; neither gives None.
		    if (hasInvalidCheckedFields && queryIsSimple != false)
		    {
		        wType = CommonSqlSearchControl.WarningType.SearchCanBeSlow | CommonSqlSearchControl.WarningType.InvalidFields;
		    }
		    else if (hasInvalidCheckedFields)
		    {
		        wType = CommonSqlSearchControl.WarningType.InvalidFields;
		    }
		    else if (queryIsSimple)
		    {
		        wType = CommonSqlSearchControl.WarningType.SearchCanBeSlow;
		    }
		    else
		    {
		        wType = CommonSqlSearchControl.WarningType.None;
		    }
            SetWarningText(wType);
		}
        
        private void ValidateFields()
        {
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                sqlField.ValidateField();
            }
        }

        /// <summary>
        /// Only checked fields count, so an invalid unchecked field raises no warning; returns at
        /// the first match.
        /// </summary>
        private bool HasInvalidCheckedFields()
        {
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                if (sqlField.Checked && !sqlField.IsValid())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks at every field's Value regardless of its check box.
        /// </summary>
        private bool HasNotEmptyFields()
        {
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                if(!string.IsNullOrEmpty(sqlField.Value))
                {
                    return true;
                }
            }
            return false;
        }

        private void MatchType_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                CheckRequestComplexity();
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "MatchType_CheckedChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Starts only when the last complexity check enabled Search, that is when the built query
        /// was non-empty.
        /// </summary>
        public override void CheckStartSearch()
        {
            if (btSearch.Enabled)
            {
                StartSearch();
            }
        }

        /// <summary>
        /// The query is rebuilt from the current fields rather than reused from the last check; an
        /// empty query is logged and nothing is sent.
        /// </summary>
        public void StartSearch()
        {
            try
            {
                if (!UseCurrentSearch)
                {
                    return;
                }
                string query = gbFields.FieldsPanel.CreateRequest(rbAnd.Checked);
                if (!string.IsNullOrEmpty(query))
                {
                    ParseTree searchTree = mPublisher.SqlController.CreateTreeForBackEnd(query);
                    // SearchNode.Description must hold an ObjId; the request carries the criterion
                    // list built from the back-end tree and the raw query text.
                    SqlSearchRequest sqlRequest = new SqlSearchRequest((ObjId)mPublisher.SqlController.SearchNode.Description, mPublisher.SqlController.CreateSqlSearchCriterionsList(searchTree), query);
                    
                    UGWorkspace currentWorkspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
                    // Workspaces owned at SimpleSearch or below get a new search tab and the
                    // workspace for the current SearchCounter; otherwise the existing tree for
                    // that counter is cleared and the current workspace is reused.
                    if (currentWorkspace.ControlOwned <= ControlOwned.SimpleSearch)
                    {
                        mPublisher.SqlController.AddSearchTab();
                        currentWorkspace = (UGWorkspace)mPublisher.Request(UGCommand.GetWorkspace, mPublisher.SqlController.SearchCounter);
                    }
                    else
                    {
                        mPublisher.Notify(UGCommand.ClearCtrl, "UGTreeControl", mPublisher.SqlController.SearchCounter.ToString());
                    }
                    // Read after the tab branch, so the id is the counter as it stands after any
                    // AddSearchTab call, matching the workspace fetched above.
                    sqlRequest.SqlRequestId = mPublisher.SqlController.SearchCounter;
                    // Stored with type SqlSimplefield so a later LoadCurrentSearchData on this
                    // workspace restores these settings.
                    Dictionary<string, Control> controlsDictionary = CollectControlsSettings(this);
                    currentWorkspace.SearchFormControlsSettings = new UGWorkspace.SearchFormSettings
                    {
                        ControlsSettings = controlsDictionary,
                        SearchType = UGWorkspace.SearchFormSettings.TypeOfSearch.SqlSimplefield,
                        SearchNode = (UGTreeNode)mPublisher.Request(UGCommand.GetNodeById, ((ObjId)mPublisher.SqlController.SearchNode.Description).FullKey.Id, ControlOwned.Main.ToString())
                    };
                    // The resource string is formatted with the search counter as argument 0.
                    string statusStr = string.Format(ProductManager.ReadResource(@"App/Strings/SearchStrings/drsql/SqlSearch/SearchInProgress"),
                        mPublisher.SqlController.SearchCounter);
                    UGStatusInfo status = new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -5, -5, statusStr, false, mPublisher.SqlController.SearchCounter);
		            mPublisher.SetStatus(status);
		            mPublisher.StartSqlSearch(sqlRequest);
                    UGCommonSearchControl.PreventCloseOnLoseFocus = false;
                    // Hosts that handle HideSearchForm hide the form themselves; otherwise
                    // HideAdvancedSearch is used.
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
                    Log(LogType.Error, "StartSearch Error: empty request.");
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "StartSearch Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// May be called off the UI thread; then the change is posted with BeginInvoke and happens
        /// later, so SearchEnable can still show the old state right after this returns. The event
        /// fires inside the delegate, after the button changes.
        /// </summary>
        private void SetButtonSearchState(bool enable)
        {
            MethodInvoker mi = delegate {
                btSearch.Enabled = enable;
                AvailabilitySearchEstablished?.Invoke(this, EventArgs.Empty);
            };
            if (InvokeRequired)
            {
                BeginInvoke(mi);
            }
            else
            {
                mi();
            }
        }

        /// <summary>
        /// Same marshalling as SetButtonSearchState, for the Clear button and its event.
        /// </summary>
        private void SetButtonClearState(bool enable)
	    {
            MethodInvoker mi = delegate {
                btClear.Enabled = enable;
                AvailabilityClearEstablished?.Invoke(this, EventArgs.Empty);
            };
            if (InvokeRequired)
            {
                BeginInvoke(mi);
            }
            else
            {
                mi();
            }
        }

        /// <summary>
        /// Hides the warning label and the button row; searching and clearing remain reachable
        /// through StartSearch, Clear and CheckStartSearch.
        /// </summary>
        public void HideCommonControls()
        {
            lWarning.Visible = false;
            tlpButtons.Visible = false;
        }

        /// <summary>
        /// The item is stored in _item before being applied.
        /// </summary>
        public void LoadItem(ItemInfo item)
        {
            _item = item;
            LoadItem();
        }

        /// <summary>
        /// For each field the first item field with the same name wins (case-sensitive string
        /// equality); its text is escaped with StringEscaper before being written. Fields without a
        /// match keep their value, and a matching item field that is not a SimpleField makes the
        /// cast throw.
        /// </summary>
        private void LoadItem()
        {
            if (_item == null)
            {
                return;
            }
            foreach (SqlField sqlField in gbFields.FieldsPanel.ControlsList)
            {
                foreach (Field f in _item.Data)
                {
                    if(sqlField.FieldName == f.Name)
                    {
                        string txt = StringEscaper.EscapeString(((SimpleField)f).Text);
                        sqlField.Value = txt;
                        break;
                    }
                }
            }
        }
    }
}
