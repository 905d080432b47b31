/*
 * A search bar made of a read-only scope label box (tSearchScope), a single-line rich text query
 * box (tSearchQuery), a start/cancel button and a mode toggle. UGController.IsSqlDllInited picks
 * one of two behaviours. In SQL mode the query is checked through mPublisher.SqlController and
 * turns red when invalid, and suggestions follow the caret. Otherwise the query text is mirrored
 * into UGSearchControl and a fixed keyword list is offered. Commands reach Notification from the
 * publisher, are handled here where needed, and are then always passed on to the owned
 * UGSearchControl; Query answers a few layout and state questions itself and delegates the rest.
 */
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using Microsoft.API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using TinyPG.Controls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Inherits mPublisher from UGContainer, so most handlers here return early while it is null.
    /// </summary>
    public class UGSearchComboBox : UGContainer
    {
        private const int ErrorMessagesDelay = 2000;
        /// <summary>
        /// Shared by the query and scope boxes. It is filled with the wrapped "search in" text when
        /// a scope is chosen and reset to the cue text when a file is opened or searches are
        /// cleared.
        /// </summary>
        readonly ToolTip _searchCueToolTip = new ToolTip();
        /// <summary>
        /// Names of the selected nodes. An empty or null value means no scope is chosen, and
        /// UpdateScope then shows the select-folders or select-mailboxes cue instead of Scope.
        /// </summary>
        string _searchInPath = "";
        /// <summary>
        /// Set by the enter and leave handlers that AttachEventHandlers places on this control and
        /// on every descendant, and reported through GetComboBoxContainsMouse.
        /// </summary>
        bool _containsMouse;
        /// <summary>
        /// True when IsEntireFileSelected says the selection covers the whole file; Scope then
        /// shows the entire-db or entire-file text instead of a path.
        /// </summary>
        bool _entireDb;
        /// <summary>
        /// Null until the controller raises Initted. After that it is a SqlAutoComplete in SQL mode
        /// and a plain AutoComplete otherwise, which several handlers rely on when they cast it.
        /// </summary>
        AutoComplete _keywordComplete;
        /// <summary>
        /// While true, ShowAdvancedSearch returns without opening the form; set only by the
        /// SetPreventShowSearchFlag command.
        /// </summary>
        bool _preventShowSearch;
        /// <summary>
        /// First node of the last SQL-mode selection. It is cleared on file open, clear and a
        /// CWJobsToDb notify, and while it is null SetMsrScopeText leaves the scope text unchanged.
        /// </summary>
        UGTreeNode _sqlSearchNode;
        /// <summary>
        /// True only while SearchFormTextChanged writes into the query box, so the SQL text handler
        /// does not push the form's own text back into the form.
        /// </summary>
        bool _textChangedFromForm;

        /// <summary>
        /// Created in the constructor; it receives every notification after this control has
        /// handled it, and every query this control does not answer.
        /// </summary>
        UGSearchControl SearchControl { get; set; }

        /// <summary>
        /// Location label appended to the scope prefix by UpdateScope; built in
        /// SetPelnerixScopeText.
        /// </summary>
        String Scope { get; set; }

        public UGSearchComboBox()
        {
            // Must run first: every child control used below is created here.
            InitializeComponent();
            
            // Set bitmap for the search button.
            bStartSearch.Image = Resources.Images.Search.ToBitmap();
            bStartSearch.FlatAppearance.BorderSize = 0;

            // These settings make the rich text box act as a one-line plain input field.
            tSearchQuery.DetectUrls = false;
            tSearchQuery.AcceptsTab = true;
            tSearchQuery.ScrollBars = RichTextBoxScrollBars.None;
            tSearchQuery.Multiline = false;

            SearchControl = new UGSearchControl();

            MouseEnter += UGComboBox_MouseEnter;
            MouseLeave += UGComboBox_MouseLeave;

            // Runs after InitializeComponent, so every child control already exists and gets the
            // mouse handlers.
            AttachEventHandlers(this);

            tSearchScope.Text = UGComboBox.SearchCueText;
            // The label is sized to its text so the query box can be placed directly to its right,
            // as SetScopeText does later.
            tSearchScope.Width = TextRenderer.MeasureText(tSearchScope.Text, tSearchScope.Font).Width;

            // The scope box never takes focus by Tab, and tSearchScope_GotFocus forwards any focus
            // it does get to the query box.
            tSearchScope.TabStop = false;

            // Both text handlers stay attached in every mode; each one returns at once in the mode
            // it does not serve.
            tSearchQuery.TextChanged += tSearchQuery_TextChanged;
            tSearchQuery.TextChanged += tSearchQuery_SqlTextChanged;
            tSearchQuery.KeyPress += TSearchQuery_OnKeyPress;
            tSearchQuery.SelectionChanged += tSearchQuery_SelectionChanged;
            tSearchQuery.SizeChanged += tSearchQuery_SizeChanged;
            tSearchScope.GotFocus += tSearchScope_GotFocus;

            bStartSearchTooltip.SetToolTip(bStartSearch, Resources.UGSearchControl.StartSearchTooltip);

            // An empty menu replaces the default edit menu of the read-only scope box.
            tSearchScope.ContextMenuStrip  = new ContextMenuStrip();
            tSearchQuery.ContextMenuStrip = UGController.TextBoxMenu;

            tSearchQuery.KeyDown += tSearchQuery_KeyDown;

            SetColors();

            // Entering, clicking or focusing the text area all open the advanced search form
            // unless it is already visible, and add the colon to the scope.
            pText.Enter += OnTextBoxEnter;
            Leave += OnLeave;

            // hide the caret of the query field when it is clicked or focused
            tSearchQuery.MouseDown += (sender, args) => HideSearchFieldCaret(true);
            // Clicking the scope box also hides the caret of the query box, not its own.
            tSearchScope.MouseDown += (sender, args) => HideSearchFieldCaret(true);
            tSearchQuery.GotFocus += (sender, args) => HideSearchFieldCaret(true);
            tSearchScope.Click += OnTextBoxEnter;
            tSearchQuery.Click += OnTextBoxEnter;
            tSearchQuery.Enter += OnTextBoxEnter;

            // Starts with the mode toggle hidden and the query box stretched up to the start
            // button.
            ChangeBtOpenSearchFormVisibility(false);

            SetSearchModImage();

            InitializeStrings();
        }

        private void InitializeStrings()
        {
            ToolTip toolTip = new ToolTip();
            // The Ctrl+M hint matches SwitchSearchMod, which flips the same toggle.
            toolTip.SetToolTip(cbSearchMod, ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SwitchSearchMod") + " (Ctrl+M)");
        }

        /// <summary>
        /// In SQL mode every caret move refreshes suggestions for the text left of the caret.
        /// Events are skipped while SqlAutoComplete sets SuspendEditorSelectionChanged, so its own
        /// edits to the box do not trigger another refresh. The cast relies on
        /// InitializeAutoComplete having built a SqlAutoComplete under the same flag.
        /// </summary>
        void tSearchQuery_SelectionChanged(object sender, EventArgs e)
        {
            if (mPublisher == null) return;

            if (UGController.IsSqlDllInited)
            {
                SqlAutoComplete sqlAutoComplete = (SqlAutoComplete)_keywordComplete;
                if (sqlAutoComplete.SuspendEditorSelectionChanged)
                    return;

                Logger.Log(LogType.Debug, "tSearchQuery.SelectionChanged.SelectionStart=" + tSearchQuery.SelectionStart);

                UpdateSqlAutoComplete();
            }
        }

        /// <summary>
        /// Auto-complete is built only when the controller signals that it is ready, not in the
        /// constructor.
        /// </summary>
        protected override void InitDelegates()
        {
            mPublisher.Initted += OnControllerInitted;
        }

        /// <summary>
        /// Rebuilds auto-complete on each Initted. Removing the FieldsChanged handler before adding
        /// it keeps a single subscription even if Initted fires more than once.
        /// </summary>
        void OnControllerInitted()
        {
            InitializeAutoComplete();
            mPublisher.SqlController.FieldsChanged -= SqlController_FieldsChanged;
            mPublisher.SqlController.FieldsChanged += SqlController_FieldsChanged;
        }

        void SqlController_FieldsChanged(object sender, EventArgs e)
        {
            // A change in the available fields refreshes the suggestion list for the current caret
            // position.
            UpdateSqlAutoComplete();
        }

        public void SearchFieldFocus()
        {
            tSearchQuery.Focus();
        }

        /// <summary>
        /// Leaving keeps everything as it is while the search form must stay open or the suggestion
        /// list is open or opening. Otherwise it allows the form to close on focus loss again and
        /// strips the colon that AddColonToScope added; SetScopeText may put it back in Edb or Olr
        /// mode.
        /// </summary>
        void OnLeave(object sender, EventArgs e)
        {
            if (SearchControl.PreventCloseOnLoseFocus)
            {
                return;
            }

            if (_keywordComplete.Visible || _keywordComplete.IsShowing)
            {
                return;
            }
            
            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, false);
            
            SetScopeText(tSearchScope.Text.TrimEnd(' ', ':'));
                    

            return;
        }
        
        /// <summary>
        /// With true, the caret is hidden only while a related-SQL or SQL-query tab is selected;
        /// with false it is always hidden.
        /// </summary>
        void HideSearchFieldCaret(bool onlyForSqlAndRelatedData = false)
        {
            if (onlyForSqlAndRelatedData)
            {
                bool isRelatedSqlTabSelected = mPublisher.IsRelatedSqlTabSelected();
                bool isSqlQueryTabSelected = mPublisher.IsSqlQueryTabSelected();

                if (isRelatedSqlTabSelected || isSqlQueryTabSelected)
                {
                    Win32.HideCaret(tSearchQuery.Handle);
                }
            }
            else
            {
                Win32.HideCaret(tSearchQuery.Handle);
            }           
        }

        void OnTextBoxEnter(object sender, EventArgs e)
        {
            // Opens the form only when it is not yet visible, but the colon is added on every
            // call.
            if (SearchControl.SearchFormVisible == false)
            {
                ShowAdvancedSearch();
            }

            AddColonToScope();
        }

        void SetColors()
        {
            bStartSearch.BackColor = Colors.ButtonBackColor;
        }

        /// <summary>
        /// Keeps the caret in view after a resize. Any exception is logged and swallowed so layout
        /// changes never fail.
        /// </summary>
        void tSearchQuery_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                tSearchQuery.ScrollToCaret();
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "UGCombobox.tSearchQuery_SizeChanged Error: " + exc.Message + " " + exc.StackTrace);
            }


        }

        /// <summary>
        /// Enter (13) starts a search only if the start button is enabled, and Esc (27) hides the
        /// advanced search. Both are ignored while the suggestion list is visible or another
        /// handler has marked the key handled, so the list can use these keys itself.
        /// </summary>
        void tSearchQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 13 && !_keywordComplete.Visible && !e.Handled)
            {
                if (bStartSearch.Enabled)
                {
                    SearchControl.StartSearch();
                }
            }
            else if (e.KeyValue == 27 && !_keywordComplete.Visible && !e.Handled)
            {
                mPublisher.Notify(UGCommand.HideAdvancedSearch);
            }
        }

        
        void keywordComplete_AutoCompleteShown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opening the suggestion list takes focus from the query box, so the controller is told
        /// not to close the search on focus loss.
        /// </summary>
        void keywordComplete_AutoCompleteShowing(object sender, EventArgs e)
        {
            if (mPublisher == null)
            {
                return;
            }
            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, true);
        }

        /// <summary>
        /// Replaces any previous instance. Its events are detached and it is unsubscribed first so
        /// it stops raising events into this control.
        /// </summary>
        void InitializeAutoComplete()
        {
            if (mPublisher == null)
            {
                return;
            }

            if (_keywordComplete != null)
            {
                _keywordComplete.AutoCompleteShowing -= keywordComplete_AutoCompleteShowing;
                _keywordComplete.AutoCompleteShown -= keywordComplete_AutoCompleteShown;
                _keywordComplete.UnsubscribeEvents();
                _keywordComplete = null;
            }

            if (UGController.IsSqlDllInited)
            {
                _keywordComplete = new SqlAutoComplete(tSearchQuery);
            }
            else
            {
                _keywordComplete = new AutoComplete(tSearchQuery);
            }
            // The query box is given the new instance so the two work together.
            tSearchQuery.AutoCompleteControl = _keywordComplete;

            _keywordComplete.AutoCompleteShowing += keywordComplete_AutoCompleteShowing;
            _keywordComplete.AutoCompleteShown += keywordComplete_AutoCompleteShown;

            // SQL mode starts with an empty list that SqlController.UpdateSqlAutoComplete fills
            // later; the other mode gets the fixed search keywords below.
            _keywordComplete.WordList.Items.Clear();
            if (!UGController.IsSqlDllInited)
            {
                _keywordComplete.WordList.Items.Add("after:");
                _keywordComplete.WordList.Items.Add("before:");
                _keywordComplete.WordList.Items.Add("from:");
                _keywordComplete.WordList.Items.Add("has:attachment");
                _keywordComplete.WordList.Items.Add("body:");
                _keywordComplete.WordList.Items.Add("newer:");
                _keywordComplete.WordList.Items.Add("older:");
                _keywordComplete.WordList.Items.Add("subject:");
                _keywordComplete.WordList.Items.Add("to:");
            }
        }

        /// <summary>
        /// Recurses through all nested children so the mouse flag stays in step while the pointer
        /// moves over any inner control.
        /// </summary>
        void AttachEventHandlers(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                child.MouseEnter += UGComboBox_MouseEnter;
                child.MouseLeave += UGComboBox_MouseLeave;

                AttachEventHandlers(child);
            }
        }

        void UGComboBox_MouseLeave(object sender, EventArgs e)
        {
            _containsMouse = false;
        }

        void UGComboBox_MouseEnter(object sender, EventArgs e)
        {
            _containsMouse = true;           
        }

        void tSearchScope_GotFocus(object sender, EventArgs e)
        {
            tSearchQuery.Focus();
        }

        /// <summary>
        /// True while tSearchQuery_TextChanged hands the text to SearchControl. If that leads back
        /// to a SearchQueryChanged notification, OnSearchQueryChangedNotify skips its own
        /// UpdateScope.
        /// </summary>
        private bool _preventQueryChanged = false;
        /// <summary>
        /// Non-SQL mode only. Trailing spaces are trimmed before the text is mirrored, for example
        /// "from:x  " becomes "from:x". The scope text is then applied again so its colon reflects
        /// whether the query is empty.
        /// </summary>
        void tSearchQuery_TextChanged(object sender, EventArgs e)
        {
            if (mPublisher == null || UGController.IsSqlDllInited)
            {
                return;
            }

            string text = tSearchQuery.Text.TrimEnd(' ');

            _preventQueryChanged = true;
            SearchControl.QueryStringPelnerix = text;
            UpdateScope();
            _preventQueryChanged = false;

            SetScopeText(tSearchScope.Text);
        }

        /// <summary>
        /// SQL mode only. With the form visible in Form mode, the text is only forwarded to the
        /// form and shown in the normal colour. In Simplified mode, and in Form mode while the form
        /// is hidden, the text is also parsed and coloured.
        /// </summary>
        private void tSearchQuery_SqlTextChanged(object sender, EventArgs e)
        {
            if (mPublisher == null || UGController.IsSqlDllInited==false)
                return;

            if (SearchControl.SearchFormVisible || UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified)
            {
                //if we conduct text changed operation on the top of the form changes there is no need to update al data in form
                if (_textChangedFromForm == false)
                    SearchControl.OnSqlTextChanged(tSearchQuery.Text);

                //nothing more to do when the built-in SQL parser is not used
                if (UGSearchControl.SqlSearchMode != UGSearchControl.SqlSearchMods.Simplified)
                {
                    tSearchQuery.ForeColor = SystemColors.ControlText;
                    return;
                }
            }

            string queryText = tSearchQuery.Text;
            
            // Every change is sent to the SqlController debug view before validation.
            mPublisher.SqlController.UpdateDebugForm(queryText);


            // An invalid query is shown in red, a valid one in the normal text colour.
            if (mPublisher.SqlController.IsValidQuery(queryText) == false)
            {
                tSearchQuery.ForeColor = Color.Red;
            }
            else
            {
                tSearchQuery.ForeColor = SystemColors.ControlText;
            }
        }

        void TSearchQuery_OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Disable a tab chars.
            if (e.KeyChar == '\t')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Skipped while the form is visible in Form mode. Only the text before the caret is passed
        /// on: for "SELECT * FR" with the caret at 6, the text is "SELECT".
        /// </summary>
        private void UpdateSqlAutoComplete()
        {
            if (SearchControl.SearchFormVisible && UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Form)
                return;

            // The substring and the control reads must run on the UI thread, because FieldsChanged
            // and selection events call this method.
            MethodInvoker update = delegate
            {
                string textLeft = tSearchQuery.Text.Substring(0, tSearchQuery.SelectionStart);
                mPublisher.SqlController.UpdateSqlAutoComplete((SqlAutoComplete)_keywordComplete, textLeft);
            };

            // Work only on the UI Thread.
            Invoke(update);
        }

        /// <summary>
        /// Builds Scope and the tooltip for the non-SQL mode. A single node, or a first node
        /// without a parent, shows its truncated path. Several nodes show the first path plus a
        /// count of the others. A whole-file selection overrides both with the entire-db or
        /// entire-file text, and a user-defined selection overrides everything.
        /// </summary>
        private void SetPelnerixScopeText(List<UGTreeNode> selectedNodes, bool isUserDefined)
        {
            UGTreeNode root = mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
            
            _searchInPath = UGPelnerixSearchControl.GetSelectedNodesNames(selectedNodes, true, UGController.IsEdbDllInited, root);
            string tooltipText;
            string entireProperty = UGController.IsEdbDllInited ? UGComboBox.SearchCueEntireDb : UGComboBox.SearchCueEntireFile;

            _entireDb = UGPelnerixSearchControl.IsEntireFileSelected(selectedNodes, root);
            // One node, no nodes, or a first node at the top of the tree (no Parent) all take the
            // single-path branch.
            if (selectedNodes.Count <= 1 || selectedNodes[0].Parent == null)
            {
                string path = "";

                // With no nodes the path stays empty and _searchInPath becomes null, so
                // UpdateScope will fall back to the select cue.
                if (selectedNodes.Count == 0)
                {
                    _searchInPath = null;

                    Scope = null;
                }
                else
                {
                    path = CommonUtils.TruncatePath(selectedNodes[0].FullPathNoRoot);
                }

                Scope = _entireDb ? entireProperty : path;

                GetScopeText(_searchInPath, false, _entireDb);
                tooltipText = string.Format("{0} {1} {2}", Resources.UGSearchControl.SearchInLabelText, _searchInPath, UGComboBox.SearchHotkey);
            }
            else
            {
                string rootText = CommonUtils.TruncatePath(selectedNodes[0].FullPathNoRoot);

                // Example: three selected nodes fill the mask with the first node's truncated path
                // and the number 2.
                Scope = _entireDb ? entireProperty : (string.Format(UGComboBox.SearchScopeMask, rootText, selectedNodes.Count - 1));
                tooltipText = string.Format("{0}: {1} {2}", Resources.UGSearchControl.SearchInLabelText, _searchInPath, UGComboBox.SearchHotkey);
            }

            if (isUserDefined)
                Scope = UGComboBox.UserDefinedLocationsText;

            
            // The scope is refreshed only when the active page has a workspace. It goes through
            // OnSearchQueryChangedNotify, so the refresh is skipped while the query text is being
            // mirrored.
            var workspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace);
            if (workspace != null)
            {
                OnSearchQueryChangedNotify();
            }

            // Each line break goes after the first whitespace character that has at least 50
            // characters before it since the previous break, so tooltip lines run slightly over 50
            // characters.
            Regex regex = new Regex("(.{50}\\s)");
            string wrappedPath = regex.Replace(tooltipText, "$1\n");

            // update tooltip text
            MethodInvoker tooltipUpdateInvoker = delegate
            {
                _searchCueToolTip.SetToolTip(tSearchQuery, wrappedPath);
                _searchCueToolTip.SetToolTip(tSearchScope, wrappedPath);
            };
            this.InvokeIfRequired(tooltipUpdateInvoker);
        }

        /// <summary>
        /// A null or empty selection keeps the previous SQL node; only the first node is used.
        /// </summary>
        private void SetMsrScopeText(List<UGTreeNode> selectedNodes)
        {
            if (selectedNodes == null || selectedNodes.Count == 0)
            {
                return;
            }

            _sqlSearchNode = selectedNodes[0];
            SetMsrScopeText();
        }

        /// <summary>
        /// Shows the node name in the localized "search in" template and turns keyword
        /// auto-complete off. The query box is editable only in Simplified mode.
        /// </summary>
        private void SetMsrScopeText()
        {
            if (null == _sqlSearchNode)
            {
                return;
            }

            _keywordComplete.Enabled = false;

            string text;
            string searchInTemplate = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SearchIn");
            text = string.Format(searchInTemplate, CommonUtils.TruncatePath(_sqlSearchNode.NodeInfo.Name));


            SetScopeText(text);

            
            tSearchQuery.ReadOnly = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified ? false : true;
        }

        /// <summary>
        /// Dispatches controller commands to this control's handlers. After any branch, the same
        /// command is always passed to SearchControl, including those already handled here. A
        /// critical error stops scope changes and field loading.
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement)
        {
            if (command == UGCommand.SetScopeText || command == UGCommand.SetScopeTextUserDefined)
            {
                if (!LordaRio.UI.Common.ProductManager.CriticalErrorOccured)
                {
                    // obj must be a List<UGTreeNode>; in SQL mode the user-defined flag is
                    // ignored.
                    var selectedNodes = (List<UGTreeNode>)obj;
                    var isUserDefined = command == UGCommand.SetScopeTextUserDefined;

                    if (mPublisher != null)
                    {
                        if (UGController.IsSqlDllInited)
                            SetMsrScopeText(selectedNodes);
                        else
                            SetPelnerixScopeText(selectedNodes, isUserDefined);
                    }
                }
            }
            else if (command == UGCommand.RefreshScopeText)
            {
                if (UGController.IsSqlDllInited)
                    SetMsrScopeText();
            }
            else if (command == UGCommand.ClearSearchStructs || command == UGCommand.ReOpenFile || command == UGCommand.OpenFile)
            {
                // A clear or a file open resets the path, query, cue text, tooltips and SQL node.
                // Clearing the text also fires both TextChanged handlers.
                _searchInPath = "";
                tSearchQuery.Text = "";
                tSearchScope.Text = UGComboBox.SearchCueText;
                _searchCueToolTip.SetToolTip(tSearchQuery, UGComboBox.SearchCueText + ' ' + UGComboBox.SearchHotkey);
                _searchCueToolTip.SetToolTip(tSearchScope, UGComboBox.SearchCueText + ' ' + UGComboBox.SearchHotkey);

                _sqlSearchNode = null;
            }
            else if (command == UGCommand.SearchQueryChanged)
            {
                OnSearchQueryChangedNotify();
            }
            else if (command == UGCommand.SetSearchControlState)
            {
                // Completed or Cancelled restores the search icon and an editable query. Any other
                // status shows the cancel icon with grey backgrounds and locks the query.
                var status = (SearchProperties.SearchStatuses)obj;

                MethodInvoker mi = delegate()
                {
                    if (status == SearchProperties.SearchStatuses.Completed || status == SearchProperties.SearchStatuses.Cancelled)
                    {
                        bStartSearch.Image = Resources.Images.Search.ToBitmap();
                        bStartSearchTooltip.SetToolTip(bStartSearch, Resources.UGSearchControl.StartSearchTooltip);
                        tSearchScope.BackColor = SystemColors.Window;
                        tSearchQuery.BackColor = SystemColors.Window;
                        BackColor = SystemColors.Window;

                        tSearchQuery.ReadOnly = false;
                    }
                    else
                    {
                        bStartSearch.Image = Resources.Images.CancelSearch.ToBitmap();
                        bStartSearchTooltip.SetToolTip(bStartSearch, UGComboBox.CancelSearchTooltip);
                        tSearchScope.BackColor = SystemColors.ButtonFace;
                        tSearchQuery.BackColor = SystemColors.ButtonFace;
                        BackColor = SystemColors.ButtonFace;

                        tSearchQuery.ReadOnly = true;
                    }

                };

                // The status may come from another thread, so the update is run on the UI thread.
                if (InvokeRequired)
                {
                    Invoke(mi);
                }
                else
                {
                    mi();
                }
            }
            else if (command == UGCommand.HideAdvancedSearch)
            {
                // In SQL mode, hiding the form also resets read-only to match the current mode.
                if (_keywordComplete != null)
                {
                    _keywordComplete.Visible = false;
                }                

                if (UGController.IsSqlDllInited)
                    tSearchQuery.ReadOnly = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified ? false : true;
            }
            else if (command == UGCommand.LoadSearchFields)
            {
                if (!LordaRio.UI.Common.ProductManager.CriticalErrorOccured)
                {
                    // SearchControl receives the query even when it is null. Only a non-empty
                    // query is written back as text, which in turn fires the text handlers.
                    var query = (FindQuery)obj;

                    SearchControl.LoadSearchFields(query);

                    if (query != null && !query.IsEmptyQuery)
                    {
                        string searchQuery = SearchControl.CreateStringFromQuery(query, false);
                        tSearchQuery.Text = searchQuery;
                    }
                }
            }
            else if (command == UGCommand.ClearSearchFields)
            {
                // Also drops the stored query on the active workspace, if there is one.
                tSearchQuery.Text = "";

                // reset search query
                var workspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace);
                if (workspace != null)
                {
                    workspace.SearchQuery = null;
                }
            }
            else if (command == UGCommand.EnableSearch)
            {
                // obj must be a boxed bool here, or the unboxing throws.
                var enabled = (bool)obj;

                if (enabled)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
            else if (command == UGCommand.CriticalError)
            {
                // Disables the control, then empties both boxes.
                Disable();
                MethodInvoker mi = delegate()
                {
                    tSearchScope.Text = "";
                    tSearchQuery.Text = "";
                };
                this.InvokeIfRequired(mi);
            }
            else if (command == UGCommand.SetPreventShowSearchFlag)
            {
                _preventShowSearch = (bool)obj;
            }
            else if (command == UGCommand.SearchFormTextChanged)
            {
                // Setting Text raises TextChanged right away, so the SQL handler sees the flag set
                // and does not send the text back to the form.
                _textChangedFromForm = true;
                tSearchQuery.Text = (string)obj;
                _textChangedFromForm = false;
            }
            else if (command == UGCommand.ShowSpecificAdvancedSearch)
            {
                if (obj != null)
                {                    
                    ShowAdvancedSearch(obj);
                }
            }
            else if (command == UGCommand.SetPublisher)
            {
                // Only SetPublisher is passed to the base implementation.
                base.Notification(command, obj, toElement);
            }
            else if (command == UGCommand.FocusSearchScope)
            {
                tSearchScope.Focus();
            }
            else if (command == UGCommand.DspchNotifyGot)
            {
                var notify = (Notify)obj;
                // After this notify, RefreshScopeText does nothing until a new SQL scope is
                // chosen.
                if (notify.Code == NotifyCode.CWJobsToDb)
                {
                    _sqlSearchNode = null;
                }                
            }
            else if (command == UGCommand.ShowAdvancedSearchInDefaultLocation)
            {
                var isContext = (bool)(obj);
                ShowAdvancedSearch(null, isContext);
            }
            else if (command == UGCommand.UpdateSearchControlText)
            {
                // Re-reads localized texts. The nested call passes UpdateSearchControlLabelsText
                // to SearchControl through the final forward, and the outer call then forwards
                // UpdateSearchControlText.
                UpdateScope();
                
                var tbMenu = (UGTextBoxContextMenu)tSearchQuery.ContextMenuStrip;
                if (tbMenu != null)
                    tbMenu.InitializeStrings();

                Notification(UGCommand.UpdateSearchControlLabelsText, null, ControlOwned.ToString());
            }

            SearchControl.Notification(command, obj, toElement);
        }

        private void OnSearchQueryChangedNotify()
        {
            if (_preventQueryChanged)
            {
                return;
            }
            UpdateScope();
            return;
        }

        /// <summary>
        /// With no path, shows the select cue for the current mode. Otherwise it joins the prefix
        /// and Scope and trims trailing colons and spaces: prefix P with Scope S gives "P S", and a
        /// null Scope gives just "P".
        /// </summary>
        private void UpdateScope()
        {
            if (String.IsNullOrEmpty(_searchInPath))
            {
                SetScopeText(UGController.IsEdbDllInited ?
                                 UGComboBox.SelectMailboxesToSearch
                                 : UGComboBox.SelectFoldersToSearch);
            }
            else
            {
                var text = string.Format("{0} {1}", UGComboBox.SearchScopePrefix, Scope);
                SetScopeText(text.TrimEnd(':', ' '));
            }
        }

        /// <summary>
        /// The text is trimmed of trailing spaces and colons. In Edb or Olr mode one colon is added
        /// back when the query has text or focus, so "X: " becomes "X:" there and "X" elsewhere.
        /// Text is reassigned only when it differs. The label is then re-measured and the query box
        /// is moved to its right edge and sized up to the toggle (or panel edge) minus 4 pixels.
        /// </summary>
        private void SetScopeText(string text)
        {
            MethodInvoker method = delegate
                                   {
                                       text = text.TrimEnd(' ', ':');

                                       bool addColon = false;
                                       if (UGController.IsEdbDllInited || UGController.IsOlrDllInited)
                                       {
                                           if (tSearchQuery.Text != string.Empty)
                                               addColon = true;
                                           else if (tSearchQuery.Focused)
                                               addColon = true;
                                       }

                                       string textToSetInField = $"{text}{(addColon ? ":" : "")}";
                                       if (tSearchScope.Text != textToSetInField)
                                           tSearchScope.Text = textToSetInField;

                                       tSearchScope.Width = TextRenderer.MeasureText(tSearchScope.Text, tSearchScope.Font).Width;


                                       tSearchQuery.Left = tSearchScope.Right;
                                       tSearchQuery.Width = (cbSearchMod.Visible ? cbSearchMod.Left : pText.Width) - tSearchQuery.Left - 4;
                                   };       
            this.InvokeIfRequired(method);
        }

        /// <summary>
        /// Builds a scope label from a path. Trailing spaces and semicolons are trimmed first.
        /// Paths over 30 characters keep their last 30, then cut after the first '/' with a ".../"
        /// prefix, or after the first ';' with a "..." prefix. Example: a 40-character path whose
        /// tail has '/' at index 5 shows ".../" plus the 24 characters after it. The search-for
        /// postfix appears only with an entire selection, a non-empty query and an untruncated
        /// path.
        /// </summary>
        private string GetScopeText(string path, bool useColon, bool entireDb)
        {
            string text;

            string searchForText = string.Empty;
            if ((entireDb) && string.IsNullOrEmpty(tSearchQuery.Text)==false)
                searchForText = UGComboBox.SearchForPostfix;

            if (string.IsNullOrEmpty(path) == false)
            {
                path = path.TrimEnd(' ', ';');                
                text = string.Format("{0}{1} {2} {3}", Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path, searchForText);

                if (path.Length > 30)
                {
                    path = path.Substring(path.Length - 30);
                    int firstPelnerixDelimeter = path.IndexOf('/');
                    if (firstPelnerixDelimeter != -1)
                    {
                        path = path.Substring(firstPelnerixDelimeter + 1);
                        text = string.Format("{0}{1} .../{2}", Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path);
                    }
                    else
                    {
                        int firstPstDelimeter = path.IndexOf(';');
                        if (firstPstDelimeter != -1)
                        {
                            path = path.Substring(firstPstDelimeter + 1);
                        }
                        text = string.Format("{0}{1} ...{2}", Resources.UGSearchControl.SearchInLabelText, useColon ? ":" : "", path);
                    }
                }
            }
            else
            {
                // With no path, the label is the select cue for the current mode plus the optional
                // postfix.
                string searchTextCue  = UGController.IsEdbDllInited ?
                                     UGComboBox.SelectMailboxesToSearch
                                     : UGComboBox.SelectFoldersToSearch;
                
                text = string.Format("{0} {1}", searchTextCue, searchForText);
            }

            return text;
        }
        
        

        /// <summary>
        /// Answers focus, text, mouse, width and location itself and delegates every other command
        /// to SearchControl. Any exception is logged and null is returned instead.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                object temp;
                switch (command)
                {
                    case UGCommand.GetSearchControl:
                        temp = SearchControl;
                        break;
                    case UGCommand.GetSearchQueryFocus:
                        temp = ContainsFocus;
                        break;
                    case UGCommand.GetSearchQuery:
                        temp = tSearchQuery.Text;
                        break;
                    case UGCommand.GetComboBoxContainsMouse:
                        temp = _containsMouse;
                        break;
                    case UGCommand.GetComboBoxWidth:
                        temp = Width;
                        break;
                    case UGCommand.GetComboBoxLocation:
                        {
                            // Screen point at the left edge of the text panel, one pixel above its
                            // bottom, where popups are anchored.
                            Point textBoxLocation = PointToScreen(new Point(pText.Left,
                                                                            pText.Bottom - 1));

                            temp = textBoxLocation;
                        }
                        break;

                    default:
                        temp = SearchControl.Query(command, obj, toElement);
                        break;
                }

                return temp;
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "UGComboBox_Query Error: " + command + " " + e.Message + " " + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Does nothing while _preventShowSearch is set. It asks the controller to show the form
        /// below the text panel, keeps it open on focus loss, then adds the scope colon.
        /// </summary>
        public void ShowAdvancedSearch(object obj = null, bool isContext = false)
        {
            if (_preventShowSearch)
            {
                return;
            }

            // Show the search form.
            Point textBoxLocation = PointToScreen(new Point(pText.Left,
                                                            pText.Bottom - 1));
            Size textBoxSize = new Size(-1, -1);

            mPublisher.Notify(UGCommand.ShowAdvancedSearch,
                              new AdvancedSearchShowProps(textBoxLocation,
                                                          textBoxSize,
                                                          isContext, obj));

            mPublisher.Notify(UGCommand.SetSearchPreventCloseOnLoseFocus, true);
            AddColonToScope();
        }

        /// <summary>
        /// Non-SQL mode only. Trimming first keeps repeated calls from stacking colons: "X:" and
        /// "X: " both become "X: ".
        /// </summary>
        private void AddColonToScope()
        {
            //add colon in end if not exist
            if (UGController.IsSqlDllInited == false)
            {
                tSearchScope.Text = tSearchScope.Text.TrimEnd(' ', ':');
                tSearchScope.Text += ": ";
            }
        }

        private void bStartSearch_Click(object sender, EventArgs e)
        {
            SearchControl.StartSearch();            
        }

        /// <summary>
        /// Clears the search control's fields as well. The scope gets the SearchCue resource read
        /// directly, not UGComboBox.SearchCueText.
        /// </summary>
        public void Clear()
        {
            SearchControl.ClearSearchFields(true);
            tSearchQuery.Text = string.Empty;
            tSearchScope.Text = ProductManager.ReadResource("App/Strings/SearchStrings/SearchCue");
        }

        public void Disable()
        {
            // Marshalled with Invoke when called off the UI thread, as in Enable.
            MethodInvoker mi = delegate()
            {
                Enabled = false;
                tSearchScope.Enabled = false;
                tSearchQuery.Enabled = false;
                tSearchScope.BackColor = SystemColors.ButtonFace;
                tSearchQuery.BackColor = SystemColors.ButtonFace;
                BackColor = SystemColors.ButtonFace;
            };

            if (InvokeRequired)
            {
                Invoke(mi);
            }
            else
            {
                mi();
            }
        }

        public void Enable()
        {
            MethodInvoker mi = delegate()
            {
                Enabled = true;
                tSearchScope.Enabled = true;
                tSearchQuery.Enabled = true;
                tSearchScope.BackColor = Colors.TextBoxBackColor;
                tSearchQuery.BackColor = Colors.TextBoxBackColor;
                BackColor = Colors.TextBoxBackColor;
            };

            if (InvokeRequired)
            {
                Invoke(mi);
            }
            else
            {
                mi();
            }
        }

        /// <summary>
        /// Makes the start button a square as tall as the text panel, at the right edge, with the
        /// text panel overlapping it by one pixel. Example: Width 456 and height 28 give a 28x28
        /// button at 428 and a text panel 429 wide.
        /// </summary>
        public void SetScalingOptions()
        {
            bStartSearch.Size = new Size(pText.Height, pText.Height);
            bStartSearch.Left = Width - bStartSearch.Width;
            pText.Width = Width - bStartSearch.Width + 1;
        }

        /// <summary>
        /// SQL mode only. It hides the form, flips SqlSearchMode, clears the query, then refreshes
        /// scope text, read-only state and icon. SqlSearchMode is read through the type, so the new
        /// mode is what every reader of that setting sees. Errors are logged.
        /// </summary>
        private void cbSearchMod_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (UGController.IsSqlDllInited)
                {
                    mPublisher.Notify(UGCommand.HideAdvancedSearch);

                    UGSearchControl.SqlSearchMode = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified ? UGSearchControl.SqlSearchMods.Form : UGSearchControl.SqlSearchMods.Simplified;
                    tSearchQuery.Text = "";

                    SetMsrScopeText();

                    SetSearchModImage();                   
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "UGSearchComboBox cbSearchMod_CheckedChanged Error:" + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Flips the toggle only when it is visible and enabled in an enabled control. Setting
        /// Checked raises CheckedChanged but not Click, so the form is not opened.
        /// </summary>
        public void SwitchSearchMod()
        {
            if (cbSearchMod.Visible && Enabled && cbSearchMod.Enabled)
            {
                cbSearchMod.Checked = !cbSearchMod.Checked;
            }
        }

        private void SetSearchModImage()
        {
            try
            {
                // The toggle icon shows the current mode: SqlOn for Simplified, SqlOff otherwise.
                cbSearchMod.Image = UGSearchControl.SqlSearchMode == UGSearchControl.SqlSearchMods.Simplified ? Resources.Images.SqlOn.ToBitmap() : Resources.Images.SqlOff.ToBitmap();
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "UGSearchComboBox SetSearchModImage Error:" + exc.Message + " " + exc.StackTrace);
            }
        }

        private void ChangeBtOpenSearchFormVisibility(bool state)
        {
            cbSearchMod.Visible = state;
            // The query box ends 4 pixels before the toggle when it is shown, or before the start
            // button when it is hidden.
            tSearchQuery.Width = (state ? cbSearchMod.Left : bStartSearch.Left) - tSearchQuery.Left - 4;
        }

        /// <summary>
        /// A mouse click on the toggle runs this after CheckedChanged. In SQL mode it focuses the
        /// query and opens the form for the mode just chosen.
        /// </summary>
        private void cbSearchMod_Click(object sender, EventArgs e)
        {
            try
            {
                if (UGController.IsSqlDllInited)
                {
                    tSearchQuery.Focus();
                    ShowAdvancedSearch();                    
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "UGSearchComboBox cbSearchMod_Click Error:" + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Draws a light grey one-pixel frame. Width and height are reduced by one so the right and
        /// bottom lines fall inside the painted area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Pen p = new Pen(Color.FromArgb(180, 180, 180));
            p.Width = 1;
            var rect = e.ClipRectangle;
            rect = new Rectangle(rect.X, e.ClipRectangle.Y, e.ClipRectangle.Width - 1, e.ClipRectangle.Height - 1);
            e.Graphics.DrawRectangle(p, rect);
        }

        /// <summary>
        /// Disposes the designer container, which owns the start button tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pText;
        private LordaRio.UI.Controls.RichTextBoxPlain tSearchQuery;
        private System.Windows.Forms.ToolTip bStartSearchTooltip;
        private System.Windows.Forms.TextBox tSearchScope;
        private System.Windows.Forms.CheckBox cbSearchMod;
        private System.Windows.Forms.Panel pStartButtonPanel;
        private System.Windows.Forms.Button bStartSearch;

        /// <summary>
        /// Designer layout: a 426-pixel text panel and a 30-pixel button panel at x 426 fill the
        /// 456x28 control. Anchors keep the button on the right while the text area stretches.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bStartSearchTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.pText = new System.Windows.Forms.Panel();
            this.cbSearchMod = new System.Windows.Forms.CheckBox();
            this.tSearchScope = new System.Windows.Forms.TextBox();
            this.tSearchQuery = new LordaRio.UI.Controls.RichTextBoxPlain();
            this.pStartButtonPanel = new System.Windows.Forms.Panel();
            this.bStartSearch = new System.Windows.Forms.Button();
            this.pText.SuspendLayout();
            this.pStartButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pText
            // 
            this.pText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pText.BackColor = System.Drawing.Color.Transparent;
            this.pText.Controls.Add(this.cbSearchMod);
            this.pText.Controls.Add(this.tSearchScope);
            this.pText.Controls.Add(this.tSearchQuery);
            this.pText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pText.Location = new System.Drawing.Point(0, 0);
            this.pText.Name = "pText";
            this.pText.Size = new System.Drawing.Size(426, 28);
            this.pText.TabIndex = 3;
            // 
            // cbSearchMod
            // 
            this.cbSearchMod.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSearchMod.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbSearchMod.FlatAppearance.BorderSize = 0;
            this.cbSearchMod.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSearchMod.Location = new System.Drawing.Point(392, 2);
            this.cbSearchMod.Name = "cbSearchMod";
            this.cbSearchMod.Size = new System.Drawing.Size(30, 20);
            this.cbSearchMod.TabIndex = 6;
            this.cbSearchMod.UseVisualStyleBackColor = true;
            this.cbSearchMod.CheckedChanged += new System.EventHandler(this.cbSearchMod_CheckedChanged);
            this.cbSearchMod.Click += new System.EventHandler(this.cbSearchMod_Click);
            // 
            // tSearchScope
            // 
            this.tSearchScope.BackColor = System.Drawing.SystemColors.Window;
            this.tSearchScope.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tSearchScope.ForeColor = System.Drawing.SystemColors.GrayText;
            this.tSearchScope.Location = new System.Drawing.Point(3, 6);
            this.tSearchScope.Name = "tSearchScope";
            this.tSearchScope.ReadOnly = true;
            this.tSearchScope.Size = new System.Drawing.Size(126, 13);
            this.tSearchScope.TabIndex = 5;
            this.tSearchScope.Text = "Seach in";
            // 
            // tSearchQuery
            // 
            this.tSearchQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tSearchQuery.AutoCompleteControl = null;
            this.tSearchQuery.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tSearchQuery.Location = new System.Drawing.Point(135, 6);
            this.tSearchQuery.Name = "tSearchQuery";
            this.tSearchQuery.Size = new System.Drawing.Size(254, 13);
            this.tSearchQuery.TabIndex = 4;
            this.tSearchQuery.Text = "";
            // 
            // pStartButtonPanel
            // 
            this.pStartButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pStartButtonPanel.BackColor = System.Drawing.Color.Transparent;
            this.pStartButtonPanel.Controls.Add(this.bStartSearch);
            this.pStartButtonPanel.Location = new System.Drawing.Point(426, 0);
            this.pStartButtonPanel.Name = "pStartButtonPanel";
            this.pStartButtonPanel.Padding = new System.Windows.Forms.Padding(1);
            this.pStartButtonPanel.Size = new System.Drawing.Size(30, 28);
            this.pStartButtonPanel.TabIndex = 4;
            // 
            // bStartSearch
            // 
            this.bStartSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bStartSearch.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.bStartSearch.FlatAppearance.BorderSize = 0;
            this.bStartSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bStartSearch.ImageIndex = 0;
            this.bStartSearch.Location = new System.Drawing.Point(1, 1);
            this.bStartSearch.Name = "bStartSearch";
            this.bStartSearch.Size = new System.Drawing.Size(28, 26);
            this.bStartSearch.TabIndex = 2;
            this.bStartSearch.UseVisualStyleBackColor = true;
            this.bStartSearch.Click += new System.EventHandler(this.bStartSearch_Click);
            // 
            // UGSearchComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pStartButtonPanel);
            this.Controls.Add(this.pText);
            this.Name = "UGSearchComboBox";
            this.Size = new System.Drawing.Size(456, 28);
            this.pText.ResumeLayout(false);
            this.pText.PerformLayout();
            this.pStartButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
