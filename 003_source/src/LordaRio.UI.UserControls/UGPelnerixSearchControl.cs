using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Mail search (EDB/PST/OST): the query of the quick search box ("from:x subject:y has:attachment ...") and the
    /// advanced search form, both kept as one FindQuery; starts the search through the controller (index, searcher,
    /// found items) and shows the found items in a search tab of their own.
    /// </summary>
    public class UGPelnerixSearchControl : MiddleSearchControlClass
    {
        #region Search state

        private class SearchState
        {
            public SearchProperties Props;
            public bool FromSearchForm;
            public bool Enumerated;
            public int Received;
            public readonly List<FoundItem> Items = new List<FoundItem>();
        }

        private class FoundItem
        {
            public ItemInfo Item;
            public DataId ParentKey;
            public readonly List<DataId> Ancestors = new List<DataId>();
        }

        private static readonly Dictionary<string, SearchField> KeywordFields = new Dictionary<string, SearchField>
        {
            { "from", SearchField.From },
            { "to", SearchField.To },
            { "subject", SearchField.Subject },
            { "body", SearchField.Body },
            { "after", SearchField.DateFrom },
            { "newer", SearchField.DateFrom },
            { "before", SearchField.DateTo },
            { "older", SearchField.DateTo }
        };

        private static readonly Regex RelativeDate = new Regex(@"^(\d+)([dmy])$", RegexOptions.IgnoreCase);

        private readonly object _sync = new object();
        private readonly Dictionary<int, SearchState> _searches = new Dictionary<int, SearchState>();
        private readonly Queue<SearchState> _startQueue = new Queue<SearchState>();
        private readonly Dictionary<DataId, Queue<int>> _requestedItems = new Dictionary<DataId, Queue<int>>();
        private readonly List<ItemInfo> _waitingItems = new List<ItemInfo>();
        private readonly List<BaseId> _requestedHierarchies = new List<BaseId>();
        private List<UGTreeNode> _selectedNodes = new List<UGTreeNode>();
        private int _searchCounter;
        private string _queryString = string.Empty;
        private bool _loadingFields;

        #endregion

        #region UI

        private TableLayoutPanel tlpMain;
        private Label lScope;
        private LinkLabel llScope;
        private Label lFrom, lTo, lSubject, lHasWords, lNoWords, lBody, lAfter, lBefore;
        private TextBox tFrom, tTo, tSubject, tHasWords, tNoWords, tBody;
        private DateTimePicker dtAfter, dtBefore;
        private CheckBox cbHasAttachment;
        private Label lWarning;
        private Button bSearch, bClear;

        #endregion

        public UGPelnerixSearchControl()
        {
            InitializeComponent();
            InitializeStrings();
            InitializeAdvancedSearchForm();
        }

        #region Properties

        public string QueryString
        {
            get { return _queryString; }
            set
            {
                value = value ?? string.Empty;
                if (value == _queryString)
                    return;
                _queryString = value;
                Dictionary<SearchField, string> fields;
                string error = ParseQuery(value, out fields);
                if (error == null)
                    LoadFieldsToForm(fields);
                ShowWarning(error);
            }
        }

        public bool IncludeAdditionalMailboxes { get; set; }

        public bool IsScopeUserDefined { get; private set; }

        #endregion

        #region Initialization

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGPelnerixSearchControl]{0}", text), false);
        }

        private void InitializeComponent()
        {
            Size = new Size(434, 330);
            tlpMain = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            lScope = new Label { AutoSize = true, Anchor = AnchorStyles.Left, AutoEllipsis = true };
            llScope = new LinkLabel { AutoSize = true, Anchor = AnchorStyles.Left };
            llScope.LinkClicked += llScope_LinkClicked;
            AddRow(lScope, llScope);

            tFrom = AddTextRow(out lFrom);
            tTo = AddTextRow(out lTo);
            tSubject = AddTextRow(out lSubject);
            tHasWords = AddTextRow(out lHasWords);
            tNoWords = AddTextRow(out lNoWords);
            tBody = AddTextRow(out lBody);
            dtAfter = AddDateRow(out lAfter);
            dtBefore = AddDateRow(out lBefore);

            cbHasAttachment = new CheckBox { AutoSize = true };
            cbHasAttachment.CheckedChanged += OnFormFieldChanged;
            AddRow(new Label(), cbHasAttachment);

            lWarning = new Label { AutoSize = true, ForeColor = Color.Orange, Dock = DockStyle.Fill };
            tlpMain.Controls.Add(lWarning, 0, tlpMain.RowCount);
            tlpMain.SetColumnSpan(lWarning, 2);
            tlpMain.RowCount++;

            var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            bClear = new Button { AutoSize = true };
            bClear.Click += (s, e) => ClearSearchFields(false);
            bSearch = new Button { AutoSize = true };
            bSearch.Click += (s, e) => StartSearch(true);
            buttons.Controls.Add(bClear);
            buttons.Controls.Add(bSearch);
            tlpMain.Controls.Add(buttons, 0, tlpMain.RowCount);
            tlpMain.SetColumnSpan(buttons, 2);
            tlpMain.RowCount++;

            Controls.Add(tlpMain);
            Dock = DockStyle.Fill;
        }

        private void AddRow(Control label, Control control)
        {
            tlpMain.Controls.Add(label, 0, tlpMain.RowCount);
            tlpMain.Controls.Add(control, 1, tlpMain.RowCount);
            tlpMain.RowCount++;
        }

        private TextBox AddTextRow(out Label label)
        {
            label = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
            var textBox = new TextBox { Dock = DockStyle.Fill };
            textBox.TextChanged += OnFormFieldChanged;
            AddRow(label, textBox);
            return textBox;
        }

        private DateTimePicker AddDateRow(out Label label)
        {
            label = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
            var picker = new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = UGSearchControl.DateFormat,
                ShowCheckBox = true,
                Checked = false,
                Width = 120
            };
            picker.ValueChanged += OnFormFieldChanged;
            AddRow(label, picker);
            return picker;
        }

        private void InitializeStrings()
        {
            lFrom.Text = GetFieldString("From");
            lTo.Text = GetFieldString("To");
            lSubject.Text = GetFieldString("Subject");
            lHasWords.Text = GetFieldString("HasWords");
            lNoWords.Text = GetFieldString("NoWords");
            lBody.Text = GetFieldString("Body");
            cbHasAttachment.Text = GetFieldString("HasAttachment");
            lAfter.Text = Resources.UGSearchControl.SearchDateAfterText;
            lBefore.Text = Resources.UGSearchControl.SearchDateBeforeText;
            bSearch.Text = Resources.UGSearchControl.BStartSearchText;
            bClear.Text = Resources.UGSearchControl.ClearAll;
            lScope.Text = Resources.UGComboBox.AdvancedSearchScopePrefix;
            UpdateScopeLink();
        }

        private static string GetFieldString(string name)
        {
            return ProductManager.ReadResource("App/Strings/SearchStrings/Fields/" + name);
        }

        #endregion

        #region Controller events

        public void OnControllerInited()
        {
            InvokeIfRequired(InitializeStrings);
        }

        /// <summary>
        /// The engine has indexed the scope of a search: the search itself can start.
        /// </summary>
        public QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            SearchState state;
            lock (_sync)
            {
                if (task == null || !_searches.TryGetValue(task.SearchId, out state) || state.Props.RealtimeIndexFinished)
                    return QueryState.Completed;
                state.Props.RealtimeIndexFinished = true;
                if (state.Props.BreakFlag)
                    return QueryState.Completed;
                _startQueue.Enqueue(state);
            }
            mPublisher.StartSearch();
            return QueryState.Completed;
        }

        /// <summary>
        /// The engine gives the searcher of the next started search: runs the query and asks for each found item.
        /// </summary>
        public QueryState OnStartedSearch(Searcher searcher)
        {
            SearchState state;
            lock (_sync)
            {
                if (_startQueue.Count == 0)
                    return QueryState.Completed;
                state = _startQueue.Dequeue();
            }
            try
            {
                if (state.Props.BreakFlag)
                    return QueryState.Completed;

                FindQuery dllQuery = CreateQueryForDll(state.Props.Query, mPublisher.TimeZone);
                dllQuery.DateOrder = false;
                searcher.DoSearch(dllQuery);
                SearchResultInfo result = null;
                while (!state.Props.BreakFlag && searcher.GetNextSearchValue(ref result))
                {
                    lock (_sync)
                    {
                        state.Props.TotalFound++;
                        Queue<int> ids;
                        if (!_requestedItems.TryGetValue(result.Key, out ids))
                        {
                            ids = new Queue<int>();
                            _requestedItems.Add(result.Key, ids);
                        }
                        ids.Enqueue(state.Props.SearchId);
                    }
                    mPublisher.GetSearchItem(result);
                    result = null;
                }
            }
            catch (Exception ex)
            {
                state.Props.Error = ex.Message;
                Log(LogType.Error, "OnStartedSearch Error: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                mPublisher.EndSearch();
                lock (_sync)
                {
                    state.Enumerated = true;
                }
                CheckSearchCompleted(state);
            }
            return QueryState.Completed;
        }

        /// <summary>
        /// Info of an item that a search has found: goes to that search's tab.
        /// </summary>
        public QueryState OnSearchItemFound(ItemInfo item, string toElement)
        {
            try
            {
                SearchState state = null;
                lock (_sync)
                {
                    Queue<int> ids;
                    if (item == null || !_requestedItems.TryGetValue(item.Description.Key, out ids))
                        return QueryState.Completed;
                    int id = ids.Dequeue();
                    if (ids.Count == 0)
                        _requestedItems.Remove(item.Description.Key);
                    if (!_searches.TryGetValue(id, out state) || state.Props.Status != SearchProperties.SearchStatuses.InProgress)
                        return QueryState.Completed;
                    state.Received++;
                    item.SearchId = id;
                }
                AddFoundItem(state, item, false);
                CheckSearchCompleted(state);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnSearchItemFound Error: " + ex.Message + " " + ex.StackTrace);
            }
            return QueryState.Completed;
        }

        private void AddFoundItem(SearchState state, ItemInfo item, bool hierarchyGot)
        {
            int id = state.Props.SearchId;
            BaseId parentId = item.Description.Parent;
            var folder = mPublisher.Request(UGCommand.FindNode, parentId, ControlOwned.Main.ToString()) as UGTreeNode;
            if (folder == null && !hierarchyGot)
            {
                // the folder is not in the tree yet: its path comes first (AfterGetHierarchy → OnSearchItemFound)
                bool request;
                lock (_sync)
                {
                    _waitingItems.Add(item);
                    request = !_requestedHierarchies.Contains(parentId);
                    if (request)
                        _requestedHierarchies.Add(parentId);
                }
                if (request)
                    mPublisher.GetHierarchy(new ObjId { Id = parentId.Id, SubId = parentId.SubId, RootId = parentId.RootId, Type = parentId.Type });
                return;
            }

            var found = new FoundItem { Item = item, ParentKey = parentId.Key };
            for (TreeNode node = folder; node != null; node = node.Parent)
            {
                var treeNode = node as UGTreeNode;
                if (treeNode != null && treeNode.NodeInfo != null)
                    found.Ancestors.Add(treeNode.NodeInfo.Description.Key);
            }
            if (found.Ancestors.Count == 0)
                found.Ancestors.Add(found.ParentKey);
            int count;
            lock (_sync)
            {
                state.Items.Add(found);
                count = state.Items.Count;
            }

            string toTab = ((ControlOwned)id).ToString();
            if (folder != null)
                mPublisher.Notify(UGCommand.AddSearchNode, folder, toTab);
            mPublisher.Notify(UGCommand.GotSearchItem, new NotifyArgs(id, item), "");
            if (count % 50 == 1)
                mPublisher.Notify(UGCommand.UpdateSearchTabFoundCount, count, toTab);
        }

        /// <summary>
        /// The path of a found item's folder came: it goes into the main tree first, so that the search tabs
        /// (AfterGetHierarchy → OnSearchItemFound) find the folder there.
        /// </summary>
        private QueryState OnHierarchyGot(ObjId obj, string fullPath, List<NodeInfo> nodes)
        {
            lock (_sync)
            {
                if (!_requestedHierarchies.Remove(obj))
                    return QueryState.Completed;
            }
            foreach (NodeInfo node in nodes)
                mPublisher.OnGotNodes(new List<NodeInfo> { node });
            return QueryState.Completed;
        }

        private void CheckSearchCompleted(SearchState state)
        {
            lock (_sync)
            {
                if (!state.Enumerated || state.Received < state.Props.TotalFound ||
                    _waitingItems.Exists(i => i.SearchId == state.Props.SearchId) ||
                    state.Props.Status != SearchProperties.SearchStatuses.InProgress)
                    return;
            }
            FinishSearch(state, SearchProperties.SearchStatuses.Completed);
        }

        private void FinishSearch(SearchState state, SearchProperties.SearchStatuses status)
        {
            int id = state.Props.SearchId;
            int count;
            lock (_sync)
            {
                if (state.Props.Status != SearchProperties.SearchStatuses.InProgress)
                    return;
                state.Props.Status = status;
                state.Props.BreakFlag = status == SearchProperties.SearchStatuses.Cancelled;
                count = state.Items.Count;
                state.Props.PreviousFoundCnt = count;
                _waitingItems.RemoveAll(i => i.SearchId == id);
                foreach (DataId key in new List<DataId>(_requestedItems.Keys))
                {
                    var ids = new Queue<int>(Array.FindAll(_requestedItems[key].ToArray(), i => i != id));
                    if (ids.Count > 0)
                        _requestedItems[key] = ids;
                    else
                        _requestedItems.Remove(key);
                }
            }

            string toTab = ((ControlOwned)id).ToString();
            if (count == 0)
                mPublisher.Notify(UGCommand.AddNoSearchResultsNode, null, toTab);
            mPublisher.Notify(UGCommand.UpdateSearchTabFoundCount, count, toTab);
            mPublisher.Notify(UGCommand.SearchFinished, null, toTab);
            mPublisher.Notify(UGCommand.DisableMessage, (NotificationMessage.MessageId)(int.MinValue + id), "");

            string statusText;
            if (count > 0)
                statusText = string.Format(state.FromSearchForm ? Resources.UGSearchControl.AdvancedSearchCompleteStatusMask : Resources.UGSearchControl.SearchCompleteStatusMask, count);
            else
                statusText = state.FromSearchForm ? Resources.UGSearchControl.AdvancedSearchCompleteNoMatchStatusText : Resources.UGSearchControl.SearchCompleteNoMatchStatusText;
            mPublisher.SetStatus(new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -1, -1, statusText, false, id));

            string messageMask = status == SearchProperties.SearchStatuses.Cancelled
                                     ? Resources.UGSearchControl.SearchCancelledMessageMask
                                     : Resources.UGSearchControl.SearchCompletedMessageMask;
            mPublisher.Notify(UGCommand.AddMessage,
                              new NotificationMessage((NotificationMessage.MessageId)(10000 + id),
                                                      NotificationMessage.MessageTypes.MT_INFORMATION,
                                                      string.Format(messageMask, id, count),
                                                      string.Empty, true, true), "");
        }

        #endregion

        #region Start and cancel

        public override void CheckStartSearch()
        {
            if (SearchFormVisible && bSearch.Enabled)
                StartSearch(true);
        }

        public override void OnEscapePressed()
        {
            mPublisher.Notify(UGCommand.HideAdvancedSearch, null);
        }

        /// <summary>
        /// Starts the search of the current query in the selected folders (the whole file when none is selected) in a
        /// new search tab; in the tab of a running search it cancels that search instead.
        /// </summary>
        public void StartSearch(bool fromExtendedSearchForm)
        {
            try
            {
                if (UGController.IsSqlDllInited || mPublisher == null)
                    return;

                int activeId = GetActiveWorkspaceId();
                SearchState running;
                lock (_sync)
                {
                    _searches.TryGetValue(activeId, out running);
                }
                if (running != null && running.Props.Status == SearchProperties.SearchStatuses.InProgress)
                {
                    CancelSearch(activeId);
                    return;
                }

                string text = fromExtendedSearchForm ? FormToQueryString() : _queryString;
                Dictionary<SearchField, string> fields;
                string error = ParseQuery(text, out fields);
                if (error == null && fields.Count == 0)
                    error = Resources.UGSearchControl.SearchWithoutParameters;
                if (error != null)
                {
                    ShowWarning(error);
                    mPublisher.SetStatus(new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -1, -1, error, false, activeId));
                    return;
                }

                var root = mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
                var scope = new List<UGTreeNode>(_selectedNodes);
                if (scope.Count == 0 && root != null)
                    scope.Add(root);
                if (scope.Count == 0)
                    return;

                FindQuery query = CreateQuery(fields);
                foreach (UGTreeNode node in scope)
                    query.FindIn.Add(node.NodeInfo.Description.obj_id);

                int id;
                SearchState state;
                lock (_sync)
                {
                    id = ++_searchCounter;
                    var task = new IndexTask { Id = new List<ObjId>(query.FindIn), SearchId = id, IndexLevel = (int)mPublisher.IndexLevel };
                    state = new SearchState
                    {
                        Props = new SearchProperties(id, query, task, false, IsScopeUserDefined, scope),
                        FromSearchForm = fromExtendedSearchForm
                    };
                    _searches[id] = state;
                }

                var workspace = mPublisher.Request(UGCommand.AddSearchTab, new NotifyArgs(id, query), "") as UGWorkspace;
                if (workspace != null)
                {
                    workspace.LastUserSearchQuery = query;
                    workspace.LastUserSearchQueryString = text;
                }
                mPublisher.Notify(UGCommand.SelectTab, id, "");
                RunSearch(state, root);

                PreventCloseOnLoseFocus = false;
                HideAdvancedSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "StartSearch Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the search tab's tree root and asks the engine to index the scope (OnRealtimeIndexEnded starts the search).
        /// </summary>
        private void RunSearch(SearchState state, UGTreeNode root)
        {
            int id = state.Props.SearchId;
            string toTab = ((ControlOwned)id).ToString();
            if (root != null)
            {
                mPublisher.Notify(UGCommand.AddSearchRoot, new NotifyArgs(id, root), "");
                var searchRoot = mPublisher.Request(UGCommand.GetRootNode, null, toTab) as UGTreeNode;
                if (searchRoot != null)
                {
                    searchRoot.SearchNodes.Clear();
                    searchRoot.SearchNodes.AddRange(state.Props.SearchInNodes);
                    searchRoot.IsSearchScopeUserDefined = state.Props.IsScopeUserDefined;
                }
            }
            mPublisher.Notify(UGCommand.SearchStarted, null, toTab);
            mPublisher.Notify(UGCommand.SetSearchControlState, SearchProperties.SearchStatuses.InProgress, "");

            string scopeNames = GetSelectedNodesNames(state.Props.SearchInNodes, false, UGController.IsEdbDllInited, root);
            mPublisher.SetStatus(new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -5, -5,
                                                  string.Format(Resources.UGSearchControl.SearchStatusScopeMask, scopeNames), false, id));
            string progressText = string.Format("{0} <a href=\"cancelSearch{1}\">{2}</a>", Resources.UGSearchControl.SearchingText, id,
                                                Resources.UGSearchControl.CancelSearchButtonText);
            mPublisher.Notify(UGCommand.AddMessage,
                              new NotificationMessage((NotificationMessage.MessageId)(int.MinValue + id),
                                                      NotificationMessage.MessageTypes.MT_INFORMATION,
                                                      progressText, string.Empty, true, true), "");

            mPublisher.StartRealtimeSearch(state.Props.IndexTask);
        }

        private void CancelSearch(int id)
        {
            SearchState state;
            lock (_sync)
            {
                if (!_searches.TryGetValue(id, out state))
                    return;
                state.Props.BreakFlag = true;
            }
            FinishSearch(state, SearchProperties.SearchStatuses.Cancelled);
        }

        /// <summary>
        /// Runs the search of a search tab again in the same tab.
        /// </summary>
        private void RefreshSearch(int id)
        {
            SearchState old;
            lock (_sync)
            {
                if (!_searches.TryGetValue(id, out old) || old.Props.Status == SearchProperties.SearchStatuses.InProgress)
                    return;
            }
            var props = old.Props;
            var task = new IndexTask { Id = new List<ObjId>(props.Query.FindIn), SearchId = id, IndexLevel = (int)mPublisher.IndexLevel };
            var state = new SearchState
            {
                Props = new SearchProperties(id, props.Query, task, false, props.IsScopeUserDefined, props.SearchInNodes),
                FromSearchForm = old.FromSearchForm
            };
            lock (_sync)
            {
                _searches[id] = state;
            }
            string toTab = ((ControlOwned)id).ToString();
            mPublisher.Notify(UGCommand.ClearCtrl, "UGTreeControl", toTab);
            mPublisher.Notify(UGCommand.ClearList, null, toTab);
            RunSearch(state, mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode);
        }

        private void ResetSearches()
        {
            lock (_sync)
            {
                foreach (SearchState state in _searches.Values)
                    state.Props.BreakFlag = true;
                _searches.Clear();
                _startQueue.Clear();
                _requestedItems.Clear();
                _waitingItems.Clear();
                _requestedHierarchies.Clear();
                _searchCounter = 0;
            }
            ClearSearchFields(true);
        }

        private int GetActiveWorkspaceId()
        {
            var workspace = mPublisher.Request(UGCommand.GetActivePageWorkspace, null) as UGWorkspace;
            return workspace != null ? workspace.Id : 0;
        }

        private static int GetSearchId(object controlOwned)
        {
            if (controlOwned == null)
                return -1;
            int id;
            string text = controlOwned.ToString();
            if (int.TryParse(text, out id))
                return id;
            try
            {
                return Convert.ToInt32(Enum.Parse(typeof(ControlOwned), text));
            }
            catch
            {
                return -1;
            }
        }

        #endregion

        #region Notification and Query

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
                            mPublisher.AfterGetHierarchy += OnHierarchyGot;
                        }
                        break;
                    case UGCommand.ShowAdvancedSearch:
                        if (!UGController.IsSqlDllInited)
                            ShowAdvancedSearch((AdvancedSearchShowProps)obj);
                        break;
                    case UGCommand.HideAdvancedSearch:
                        if (!UGController.IsSqlDllInited)
                        {
                            PreventCloseOnLoseFocus = false;
                            InvokeIfRequired(HideAdvancedSearch);
                        }
                        break;
                    case UGCommand.SetSearchPreventCloseOnLoseFocus:
                        PreventCloseOnLoseFocus = (bool)obj;
                        break;
                    case UGCommand.SetSelectedNodes:
                    case UGCommand.SetSelectedNodesUserDefined:
                        var nodesParams = (SetSelectedNodesParams)obj;
                        _selectedNodes = new List<UGTreeNode>(nodesParams.SelectedNodes);
                        IsScopeUserDefined = command == UGCommand.SetSelectedNodesUserDefined;
                        mPublisher.Notify(IsScopeUserDefined ? UGCommand.SetScopeTextUserDefined : UGCommand.SetScopeText,
                                          new List<UGTreeNode>(_selectedNodes), "");
                        InvokeIfRequired(UpdateScopeLink);
                        break;
                    case UGCommand.CancelRealTimeSearch:
                        CancelSearch(GetSearchId(obj));
                        break;
                    case UGCommand.RefreshSearch:
                        RefreshSearch(GetSearchId(obj));
                        break;
                    case UGCommand.OnSearchItemFound:
                        OnWaitingItemHierarchyGot((ItemInfo)obj);
                        break;
                    case UGCommand.ClearSearchStructs:
                        ResetSearches();
                        break;
                    case UGCommand.ClearSearchPanel:
                    case UGCommand.ResetSearchControl:
                        InvokeIfRequired(() => ClearSearchFields(true));
                        break;
                    case UGCommand.UpdateSearchControlLabelsText:
                        InvokeIfRequired(InitializeStrings);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        public object Query(UGCommand command, object obj, string toElement = "")
        {
            switch (command)
            {
                case UGCommand.GetSearchProperties:
                    return GetState(GetSearchId(obj)) == null ? null : GetState(GetSearchId(obj)).Props;
                case UGCommand.GetSearchItemsCountForNode:
                    {
                        List<FoundItem> items = GetNodeItems(toElement, obj as UGTreeNode, true);
                        return items == null ? (object)null : items.Count;
                    }
                case UGCommand.GetSearchItemsIdsList:
                case UGCommand.GetRecursiveSearchItemsIdsList:
                    {
                        List<FoundItem> items = GetNodeItems(toElement, obj as UGTreeNode, command == UGCommand.GetRecursiveSearchItemsIdsList);
                        return items == null ? null : items.ConvertAll(i => i.Item.Description.obj_id);
                    }
                case UGCommand.GetSearchNodesCheckList:
                    return GetNodesCheckList(toElement);
                case UGCommand.GetWaitingItemPos:
                    lock (_sync)
                    {
                        var folderId = obj as BaseId;
                        return _waitingItems.FindIndex(i => i.Description.Parent.Equals(folderId));
                    }
                case UGCommand.GetWaitingItem:
                    lock (_sync)
                    {
                        int pos = (int)obj;
                        return pos >= 0 && pos < _waitingItems.Count ? _waitingItems[pos] : null;
                    }
                case UGCommand.CreateSearchQueryForDll:
                    return obj == null ? null : CreateQueryForDll((FindQuery)obj, mPublisher.TimeZone);
                case UGCommand.GetPreventCloseSearchFlag:
                    return PreventCloseOnLoseFocus;
                case UGCommand.GetAdditionalMailboxesState:
                    return IncludeAdditionalMailboxes;
                case UGCommand.GetAdditionalMailboxes:
                    {
                        // the checked mailboxes that the search takes in beside the selected folders
                        var mailboxes = new List<UGTreeNode>();
                        var root = mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
                        if (IncludeAdditionalMailboxes && root != null)
                        {
                            foreach (TreeNode node in root.Nodes)
                            {
                                if (node.StateImageIndex == 1)
                                    mailboxes.Add((UGTreeNode)node);
                            }
                        }
                        return mailboxes;
                    }
            }
            return null;
        }

        private SearchState GetState(int id)
        {
            lock (_sync)
            {
                SearchState state;
                return _searches.TryGetValue(id, out state) ? state : null;
            }
        }

        /// <summary>
        /// Found items of the search tab in the node (and its sub folders when recursive); the tab's root holds all.
        /// </summary>
        private List<FoundItem> GetNodeItems(string toElement, UGTreeNode node, bool recursive)
        {
            SearchState state = GetState(GetSearchId(toElement));
            if (state == null || node == null)
                return null;
            DataId key = node.NodeInfo.Description.Key;
            lock (_sync)
            {
                if (node.Parent == null)
                    return new List<FoundItem>(state.Items);
                return state.Items.FindAll(i => recursive ? i.Ancestors.Contains(key) : i.ParentKey.Equals(key));
            }
        }

        private Dictionary<DataId, Dictionary<ObjId, bool>> GetNodesCheckList(string toElement)
        {
            SearchState state = GetState(GetSearchId(toElement));
            if (state == null)
                return null;
            var result = new Dictionary<DataId, Dictionary<ObjId, bool>>();
            lock (_sync)
            {
                foreach (FoundItem found in state.Items)
                {
                    Dictionary<ObjId, bool> items;
                    if (!result.TryGetValue(found.ParentKey, out items))
                    {
                        items = new Dictionary<ObjId, bool>();
                        result.Add(found.ParentKey, items);
                    }
                    items[found.Item.Description.obj_id] = found.Item.Checked;
                }
            }
            return result;
        }

        /// <summary>
        /// The path of a waiting item's folder came: its items of that folder go to their search tabs.
        /// </summary>
        private void OnWaitingItemHierarchyGot(ItemInfo item)
        {
            List<ItemInfo> items;
            lock (_sync)
            {
                items = _waitingItems.FindAll(i => i.Description.Parent.Equals(item.Description.Parent));
                _waitingItems.RemoveAll(items.Contains);
            }
            foreach (ItemInfo waiting in items)
            {
                SearchState state = GetState(waiting.SearchId);
                if (state == null || state.Props.Status != SearchProperties.SearchStatuses.InProgress)
                    continue;
                AddFoundItem(state, waiting, true);
                CheckSearchCompleted(state);
            }
        }

        #endregion

        #region Advanced search form

        private void ShowAdvancedSearch(AdvancedSearchShowProps props)
        {
            if (AdvancedSearchForm.Visible)
                return;
            if (props.Size.Width == -1 && props.Size.Height == -1)
                AdvancedSearchForm.Size = new Size((int)mPublisher.Request(UGCommand.GetComboBoxWidth, null), AdvancedSearchForm.Height);
            else
                AdvancedSearchForm.Size = props.Size;
            AdvancedSearchForm.Location = props.Location.X != -1 && props.Location.Y != -1
                                              ? props.Location
                                              : (Point)mPublisher.Request(UGCommand.GetComboBoxLocation, null);
            AdvancedSearchForm.Owner = Application.OpenForms[0];
            mPublisher.Notify(UGCommand.SaveFocusedControlBeforeShowSearch, null);
            UpdateScopeLink();
            AdvancedSearchForm.Show(Application.OpenForms[0]);
        }

        private void UpdateScopeLink()
        {
            var root = mPublisher == null ? null : mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Main.ToString()) as UGTreeNode;
            string names = GetSelectedNodesNames(_selectedNodes, false, UGController.IsEdbDllInited, root);
            if (string.IsNullOrEmpty(names))
                names = UGController.IsEdbDllInited ? Resources.UGComboBox.SelectMailboxesForAdvancedSearch : Resources.UGComboBox.SelectFoldersForAdvancedSearch;
            llScope.Text = names;
        }

        private void llScope_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PreventCloseOnLoseFocus = true;
            mPublisher.Notify(UGCommand.ShowTreeDialog, null, ControlOwned.Main.ToString());
        }

        private void OnFormFieldChanged(object sender, EventArgs e)
        {
            if (_loadingFields)
                return;
            string text = FormToQueryString();
            Dictionary<SearchField, string> fields;
            ShowWarning(ParseQuery(text, out fields));
            if (text == _queryString)
                return;
            _queryString = text;
            mPublisher?.Notify(UGCommand.SearchFormTextChanged, text);
        }

        private void ShowWarning(string text)
        {
            MethodInvoker show = () =>
            {
                lWarning.Text = text ?? string.Empty;
                bSearch.Enabled = text == null;
            };
            InvokeIfRequired(show);
        }

        private void InvokeIfRequired(MethodInvoker method)
        {
            if (InvokeRequired)
                Invoke(method);
            else
                method();
        }

        private Dictionary<SearchField, string> FormToFields()
        {
            var fields = new Dictionary<SearchField, string>();
            AddField(fields, SearchField.HasWords, tHasWords.Text.Trim());
            AddField(fields, SearchField.DoesntHaveWords, tNoWords.Text.Trim());
            AddField(fields, SearchField.From, tFrom.Text.Trim());
            AddField(fields, SearchField.To, tTo.Text.Trim());
            AddField(fields, SearchField.Subject, tSubject.Text.Trim());
            AddField(fields, SearchField.Body, tBody.Text.Trim());
            if (dtAfter.Checked)
                AddField(fields, SearchField.DateFrom, dtAfter.Value.ToString(UGSearchControl.DateFormat, CultureInfo.InvariantCulture));
            if (dtBefore.Checked)
                AddField(fields, SearchField.DateTo, dtBefore.Value.ToString(UGSearchControl.DateFormat, CultureInfo.InvariantCulture));
            if (cbHasAttachment.Checked)
                AddField(fields, SearchField.HasAttach, "1");
            return fields;
        }

        private string FormToQueryString()
        {
            return FieldsToString(FormToFields());
        }

        private void LoadFieldsToForm(Dictionary<SearchField, string> fields)
        {
            MethodInvoker load = () =>
            {
                _loadingFields = true;
                try
                {
                    tHasWords.Text = GetField(fields, SearchField.HasWords);
                    tNoWords.Text = GetField(fields, SearchField.DoesntHaveWords);
                    tFrom.Text = Unquote(GetField(fields, SearchField.From));
                    tTo.Text = Unquote(GetField(fields, SearchField.To));
                    tSubject.Text = Unquote(GetField(fields, SearchField.Subject));
                    tBody.Text = Unquote(GetField(fields, SearchField.Body));
                    LoadDate(dtAfter, GetField(fields, SearchField.DateFrom));
                    LoadDate(dtBefore, GetField(fields, SearchField.DateTo));
                    cbHasAttachment.Checked = GetField(fields, SearchField.HasAttach) == "1";
                }
                finally
                {
                    _loadingFields = false;
                }
            };
            InvokeIfRequired(load);
        }

        private static void LoadDate(DateTimePicker picker, string value)
        {
            DateTime date;
            picker.Checked = TryParseDate(value, DateTime.Now, out date);
            if (picker.Checked)
                picker.Value = date;
        }

        public void LoadSearchFields(FindQuery query)
        {
            _queryString = QueryToString(query);
            LoadFieldsToForm(QueryToFields(query));
            ShowWarning(null);
        }

        public void ClearSearchFields(bool clearScope)
        {
            _queryString = string.Empty;
            LoadFieldsToForm(new Dictionary<SearchField, string>());
            ShowWarning(null);
            if (clearScope)
            {
                _selectedNodes = new List<UGTreeNode>();
                IsScopeUserDefined = false;
                InvokeIfRequired(UpdateScopeLink);
            }
        }

        #endregion

        #region Query text ⇄ FindQuery

        public static string GetSearchFieldName(SearchField field)
        {
            return field == SearchField.HasWords ? "HaveWords" : field.ToString();
        }

        public bool IsValidQuery(string queryString)
        {
            Dictionary<SearchField, string> fields;
            return ParseQuery(queryString, out fields) == null;
        }

        /// <summary>
        /// True when the query uses keywords ("from:", "has:attachment", "-word") and not only plain words.
        /// </summary>
        public bool IsComplexQuery(string query)
        {
            foreach (string token in Tokenize(query))
            {
                if (token.StartsWith("-") || token.IndexOf(':') > 0)
                    return true;
            }
            return false;
        }

        public FindQuery CreateQueryFromString(string queryString, bool searchWithIncorrectQuery)
        {
            Dictionary<SearchField, string> fields;
            string error = ParseQuery(queryString, out fields);
            if (error != null && !searchWithIncorrectQuery)
                return null;
            return CreateQuery(fields);
        }

        public string CreateStringFromQuery(FindQuery query, bool searchWithIncorrectQuery = true)
        {
            string text = QueryToString(query);
            if (!searchWithIncorrectQuery && !IsValidQuery(text))
                return string.Empty;
            return text;
        }

        /// <summary>
        /// The query as the engine takes it: dates (absolute or "newer:2d") as yyyyMMdd.
        /// </summary>
        public FindQuery CreateQueryForDll(FindQuery query, UGController.TimeZones timeZone)
        {
            DateTime now = timeZone == UGController.TimeZones.Local ? DateTime.Now : DateTime.UtcNow;
            var result = new FindQuery
            {
                FindIn = new List<ObjId>(query.FindIn),
                DateOrder = query.DateOrder,
                FindWholeWords = query.FindWholeWords
            };
            foreach (FindField field in query.FindFields)
            {
                string value = field.FindString;
                DateTime date;
                if ((field.FieldName == GetSearchFieldName(SearchField.DateFrom) || field.FieldName == GetSearchFieldName(SearchField.DateTo)) &&
                    TryParseDate(value, now, out date))
                {
                    value = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }
                result.FindFields.Add(new FindField { FieldName = field.FieldName, FindString = value });
            }
            return result;
        }

        private static FindQuery CreateQuery(Dictionary<SearchField, string> fields)
        {
            var query = new FindQuery();
            foreach (KeyValuePair<SearchField, string> field in fields)
                query.FindFields.Add(new FindField { FieldName = GetSearchFieldName(field.Key), FindString = field.Value });
            return query;
        }

        private static Dictionary<SearchField, string> QueryToFields(FindQuery query)
        {
            var fields = new Dictionary<SearchField, string>();
            if (query == null)
                return fields;
            foreach (FindField findField in query.FindFields)
            {
                foreach (SearchField field in Enum.GetValues(typeof(SearchField)))
                {
                    if (GetSearchFieldName(field) == findField.FieldName)
                        AddField(fields, field, findField.FindString);
                }
            }
            return fields;
        }

        private static string QueryToString(FindQuery query)
        {
            return FieldsToString(QueryToFields(query));
        }

        private static string FieldsToString(Dictionary<SearchField, string> fields)
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<SearchField, string> field in fields)
            {
                string value = field.Value;
                switch (field.Key)
                {
                    case SearchField.HasWords:
                        text.Append(' ').Append(value);
                        break;
                    case SearchField.DoesntHaveWords:
                        foreach (string word in Tokenize(value))
                            text.Append(" -").Append(word);
                        break;
                    case SearchField.HasAttach:
                        text.Append(" has:attachment");
                        break;
                    case SearchField.DateFrom:
                    case SearchField.DateTo:
                        bool relative = RelativeDate.IsMatch(value);
                        text.Append(field.Key == SearchField.DateFrom ? (relative ? " newer:" : " after:") : (relative ? " older:" : " before:")).Append(value);
                        break;
                    default:
                        text.Append(' ').Append(field.Key.ToString().ToLowerInvariant()).Append(':').Append(Quote(value));
                        break;
                }
            }
            return text.ToString().Trim();
        }

        private static string Quote(string value)
        {
            return value.IndexOf(' ') >= 0 && !value.StartsWith("\"") ? "\"" + value + "\"" : value;
        }

        private static string Unquote(string value)
        {
            return value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"") ? value.Substring(1, value.Length - 2) : value;
        }

        private static void AddField(Dictionary<SearchField, string> fields, SearchField field, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            string old;
            fields[field] = fields.TryGetValue(field, out old) && field <= SearchField.Body ? old + " " + value : value;
        }

        private static string GetField(Dictionary<SearchField, string> fields, SearchField field)
        {
            string value;
            return fields.TryGetValue(field, out value) ? value : string.Empty;
        }

        /// <summary>
        /// Words of the query, a "quoted phrase" (also after a keyword) being one of them.
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            var token = new StringBuilder();
            bool quoted = false;
            foreach (char c in text ?? string.Empty)
            {
                if (c == '"')
                    quoted = !quoted;
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (token.Length > 0)
                        tokens.Add(token.ToString());
                    token.Length = 0;
                    continue;
                }
                token.Append(c);
            }
            if (token.Length > 0)
                tokens.Add(token.ToString());
            return tokens;
        }

        /// <summary>
        /// Reads the query text into its search fields; returns the message of the first error, null when it is valid.
        /// </summary>
        private static string ParseQuery(string text, out Dictionary<SearchField, string> fields)
        {
            fields = new Dictionary<SearchField, string>();
            foreach (string token in Tokenize(text))
            {
                int colon = token.IndexOf(':');
                if (token.StartsWith("-") && token.Length > 1)
                {
                    AddField(fields, SearchField.DoesntHaveWords, token.Substring(1));
                    continue;
                }
                string key = colon > 0 ? token.Substring(0, colon).ToLowerInvariant() : null;
                string value = colon > 0 ? Unquote(token.Substring(colon + 1)) : null;
                SearchField field;
                if (key == "has")
                {
                    if (!string.Equals(value, "attachment", StringComparison.OrdinalIgnoreCase))
                        return Resources.UGSearchControl.InvalidQueryMessage;
                    AddField(fields, SearchField.HasAttach, "1");
                }
                else if (key != null && KeywordFields.TryGetValue(key, out field))
                {
                    DateTime date;
                    if (string.IsNullOrEmpty(value))
                        return Resources.UGSearchControl.InvalidQueryMessage;
                    if ((field == SearchField.DateFrom || field == SearchField.DateTo) && !TryParseDate(value, DateTime.Now, out date))
                        return Resources.UGSearchControl.InvalidDateFormatText;
                    AddField(fields, field, field == SearchField.Subject || field == SearchField.From || field == SearchField.To || field == SearchField.Body
                                                ? Quote(value) : value);
                }
                else
                {
                    AddField(fields, SearchField.HasWords, token);
                }
            }

            DateTime from, to;
            if (TryParseDate(GetField(fields, SearchField.DateFrom), DateTime.Now, out from) &&
                TryParseDate(GetField(fields, SearchField.DateTo), DateTime.Now, out to) && from > to)
                return Resources.UGSearchControl.InvalidDateRange;
            string hasWords = GetField(fields, SearchField.HasWords);
            if (hasWords.Length > 0 && string.Equals(hasWords, GetField(fields, SearchField.DoesntHaveWords), StringComparison.OrdinalIgnoreCase))
                return Resources.UGSearchControl.HasWordsEqualsNotHasWords;
            return null;
        }

        /// <summary>
        /// A date of the query: dd.MM.yyyy (or yyyy-MM-dd, yyyy/MM/dd), or a time back from now: 3d, 2m, 1y.
        /// </summary>
        private static bool TryParseDate(string value, DateTime now, out DateTime date)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrEmpty(value))
                return false;
            Match match = RelativeDate.Match(value);
            if (match.Success)
            {
                int count = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                switch (char.ToLowerInvariant(match.Groups[2].Value[0]))
                {
                    case 'd': date = now.Date.AddDays(-count); break;
                    case 'm': date = now.Date.AddMonths(-count); break;
                    default: date = now.Date.AddYears(-count); break;
                }
                return true;
            }
            return DateTime.TryParseExact(value, new[] { UGSearchControl.DateFormat, "yyyy-MM-dd", "yyyy/MM/dd" },
                                          CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        #endregion

        #region Captions and scope

        public static string GetSearchTabCaption(int searchId, FindQuery query)
        {
            return GetSearchTabCaption(searchId, query, -1);
        }

        public static string GetSearchTabCaption(int searchId, FindQuery query, int foundCount)
        {
            string caption = GetSearchQueryCaption(query, searchId, false);
            if (foundCount >= 0)
                caption += " " + string.Format(Resources.UGSearchControl.FoundCountMask, foundCount);
            return caption;
        }

        /// <summary>
        /// "Search 2: from:john has:attachment", shortened to 50 characters when truncateQuery.
        /// </summary>
        public static string GetSearchQueryCaption(FindQuery query, int searchId, bool truncateQuery)
        {
            string caption = string.Format("{0} {1}", Resources.UGSearchControl.Search, searchId);
            string text = QueryToString(query);
            if (text.Length > 0)
                caption += ": " + text;
            if (truncateQuery && caption.Length > 50)
                caption = caption.Substring(0, 47) + "...";
            return caption;
        }

        /// <summary>
        /// Names of the selected folders ("; " after each), or the "entire database/file" text when all is selected.
        /// </summary>
        public static string GetSelectedNodesNames(List<UGTreeNode> selectedNodes, bool fullPath, bool isEdb, UGTreeNode root)
        {
            if (selectedNodes == null || selectedNodes.Count == 0)
                return string.Empty;
            if (IsEntireFileSelected(selectedNodes, root))
                return isEdb ? Resources.UGSearchControl.EntireDbText : Resources.UGSearchControl.EntireDbTextPst;
            var names = new StringBuilder();
            foreach (UGTreeNode node in selectedNodes)
                names.Append(fullPath ? node.FullPathNoRoot : node.Text).Append("; ");
            return names.ToString();
        }

        /// <summary>
        /// True when the selection is the whole file: its root, or every folder right under the root.
        /// </summary>
        public static bool IsEntireFileSelected(List<UGTreeNode> selectedNodes, UGTreeNode root)
        {
            if (selectedNodes == null || selectedNodes.Count == 0)
                return false;
            foreach (UGTreeNode node in selectedNodes)
            {
                if (node == root || node.Parent == null)
                    return true;
            }
            if (root == null || root.Nodes.Count == 0)
                return false;
            foreach (TreeNode child in root.Nodes)
            {
                var childNode = child as UGTreeNode;
                if (childNode != null && !childNode.IsFake && !selectedNodes.Contains(childNode))
                    return false;
            }
            return true;
        }

        #endregion
    }
}
