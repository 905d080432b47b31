using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LordaRio.UI.Controls;
using LordaRio.UI.Common;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    public class UGSqlRelatedSearchControl : MiddleSearchControlClass, ICommonSqlSearchControl
    {
        #region fields and properties

        private const int MaxFieldsCount = 3;
        private const int MinTablesCount = 5;

        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel tlpButtons;
        private Button btSearch;
        private Button btClose;
        private LinkLabel uncheckAll;
        private LinkLabel checkAll;
        private DynamicallyControlsGroupBox gbTable;
        private DynamicallyControlsGroupBox gbFields;
        private TableLayoutPanel tlpMain;
        private Label lForeignKeys;
        private ComboBox cmbForeignKeys;

        private ItemInfo _item;
        private List<SqlSearchController.ForeignKey> _fKeys;
        private NodeInfo _sourceNode;
        public List<List<SqlSearchController.ForeignKey>> DifferentFKeys = new List<List<SqlSearchController.ForeignKey>>();
        private readonly List<SqlTableFieldsPanel.TableId> _tablesList = new List<SqlTableFieldsPanel.TableId>();

        private Keys _allHotKey;
        private Keys _noneHotKey;
        private bool _preeventMainResize = false;
        private bool _skipSqlFieldValueChanged = false;

        public event EventHandler AvailabilitySearchEstablished;
        public event EventHandler AvailabilityClearEstablished;
        public event EventHandler WarningStateEstablished;  // isn't used
        public event EventHandler HideSearchForm;

        private string _enterSearchParameters = "Please enter search parameters.";
        private string _searchCanBeSlow = "Warning: this search can be slow because it includes fields that are not indexed. Consider exporting the entire table and searching it locally.";
        private string _invalidFields = "Warning: the values of the marked fields do not satisfy the formats or data types established for them. These fields will be excluded from the search.";

        public bool SearchEnable { get { return btSearch.Enabled; } }
        private bool _clearEnable = false;
        public bool ClearEnable { get { return _clearEnable; } }

        public CommonSqlSearchControl.WarningType WarningMsgType { get { return CommonSqlSearchControl.WarningType.None; } }
        public bool CanPrefill { get { return true; } }
        public UGSearchControl.SqlSearchMods SqlSearchMode { get { return UGSearchControl.SqlSearchMods.Related; } }
        public string EnterSearchParamsText { get { return _enterSearchParameters; } }
        public string SearchCanBeSlowText { get { return _searchCanBeSlow; } }
        public string InvalidFieldsText { get { return _invalidFields; } }

        #endregion

        #region form

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lForeignKeys = new System.Windows.Forms.Label();
            this.cmbForeignKeys = new System.Windows.Forms.ComboBox();
            this.gbFields = new DynamicallyControlsGroupBox();
            this.gbTable = new DynamicallyControlsGroupBox();
            this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
            this.btSearch = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.uncheckAll = new System.Windows.Forms.LinkLabel();
            this.checkAll = new System.Windows.Forms.LinkLabel();
            this.tlpMain.SuspendLayout();
            this.tlpButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.AutoSize = true;
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.lForeignKeys, 0, 0);
            this.tlpMain.Controls.Add(this.cmbForeignKeys, 0, 1);
            this.tlpMain.Controls.Add(this.gbFields, 0, 2);
            this.tlpMain.Controls.Add(this.gbTable, 0, 3);
            this.tlpMain.Controls.Add(this.tlpButtons, 0, 4);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 5;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.Size = new System.Drawing.Size(541, 357);
            this.tlpMain.TabIndex = 0;
            this.tlpMain.Resize += new System.EventHandler(this.tlpMain_Resize);
            // 
            // lForeignKeys
            // 
            this.lForeignKeys.AutoSize = true;
            this.lForeignKeys.Location = new System.Drawing.Point(10, 10);
            this.lForeignKeys.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
            this.lForeignKeys.Name = "lForeignKeys";
            this.lForeignKeys.Size = new System.Drawing.Size(95, 13);
            this.lForeignKeys.TabIndex = 0;
            this.lForeignKeys.Text = "Select foreign key:";
            // 
            // cmbForeignKeys
            // 
            this.cmbForeignKeys.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbForeignKeys.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbForeignKeys.FormattingEnabled = true;
            this.cmbForeignKeys.Location = new System.Drawing.Point(10, 29);
            this.cmbForeignKeys.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.cmbForeignKeys.Name = "cmbForeignKeys";
            this.cmbForeignKeys.Size = new System.Drawing.Size(521, 21);
            this.cmbForeignKeys.TabIndex = 1;
            this.cmbForeignKeys.SelectedIndexChanged += new System.EventHandler(this.cmbForeignKeys_SelectedIndexChanged);
            // 
            // gbFields
            // 
            this.gbFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbFields.Location = new System.Drawing.Point(10, 63);
            this.gbFields.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
            this.gbFields.Name = "gbFields";
            this.gbFields.PanelType = DynamicallyControlsGroupBox.PanelsType.SqlSimpleFields;
            this.gbFields.Size = new System.Drawing.Size(521, 99);
            this.gbFields.TabIndex = 2;
            // 
            // gbTable
            // 
            this.gbTable.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            this.gbTable.Location = new System.Drawing.Point(10, 168);
            this.gbTable.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.gbTable.Name = "gbTable";
            this.gbTable.PanelType = DynamicallyControlsGroupBox.PanelsType.SqlTables;
            this.gbTable.Size = new System.Drawing.Size(521, 148);
            this.gbTable.TabIndex = 3;
            // 
            // tlpButtons
            // 
            this.tlpButtons.AutoSize = true;
            this.tlpButtons.ColumnCount = 4;
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpButtons.Controls.Add(this.btSearch, 2, 0);
            this.tlpButtons.Controls.Add(this.btClose, 3, 0);
            this.tlpButtons.Controls.Add(this.uncheckAll, 1, 0);
            this.tlpButtons.Controls.Add(this.checkAll, 0, 0);
            this.tlpButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpButtons.Location = new System.Drawing.Point(3, 322);
            this.tlpButtons.Margin = new System.Windows.Forms.Padding(3, 3, 8, 6);
            this.tlpButtons.Name = "tlpButtons";
            this.tlpButtons.RowCount = 1;
            this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpButtons.Size = new System.Drawing.Size(530, 29);
            this.tlpButtons.TabIndex = 4;
            // 
            // btSearch
            // 
            this.btSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btSearch.AutoSize = true;
            this.btSearch.Enabled = false;
            this.btSearch.Location = new System.Drawing.Point(292, 3);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(115, 23);
            this.btSearch.TabIndex = 2;
            this.btSearch.Text = "&Search";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.AutoSize = true;
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(413, 3);
            this.btClose.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(115, 23);
            this.btClose.TabIndex = 3;
            this.btClose.Text = "&Close";
            this.btClose.UseVisualStyleBackColor = true;
            // 
            // uncheckAll
            // 
            this.uncheckAll.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.uncheckAll.AutoSize = true;
            this.uncheckAll.LinkColor = System.Drawing.Color.Black;
            this.uncheckAll.Location = new System.Drawing.Point(46, 8);
            this.uncheckAll.Margin = new System.Windows.Forms.Padding(10, 0, 3, 0);
            this.uncheckAll.Name = "uncheckAll";
            this.uncheckAll.Size = new System.Drawing.Size(33, 13);
            this.uncheckAll.TabIndex = 1;
            this.uncheckAll.TabStop = true;
            this.uncheckAll.Text = "&None";
            this.uncheckAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uncheckAll_LinkClicked);
            // 
            // checkAll
            // 
            this.checkAll.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkAll.AutoSize = true;
            this.checkAll.LinkColor = System.Drawing.Color.Black;
            this.checkAll.Location = new System.Drawing.Point(15, 8);
            this.checkAll.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.checkAll.Name = "checkAll";
            this.checkAll.Size = new System.Drawing.Size(18, 13);
            this.checkAll.TabIndex = 0;
            this.checkAll.TabStop = true;
            this.checkAll.Text = "&All";
            this.checkAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.checkAll_LinkClicked);
            // 
            // UGSqlRelatedSearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tlpMain);
            this.Name = "UGSqlRelatedSearchControl";
            this.Size = new System.Drawing.Size(541, 357);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.tlpButtons.ResumeLayout(false);
            this.tlpButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Init

        public UGSqlRelatedSearchControl()
        {
            InitializeComponent();
            InitializeStrings();

            gbFields.SetDinamicallyHeight = true;
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGSqlRelatedSearchControl]{0}", text), true);
        }

        private void InitializeStrings()
        {
            _enterSearchParameters = GetString("EnterSearchParameters");
            _searchCanBeSlow = GetString("SearchCanBeSlow");
            _invalidFields = GetString("InvalidFields");
            btSearch.Text = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/Search");
            btClose.Text = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/Close");

            gbFields.SetGroupBoxText(GetString("Fields"));
            gbTable.SetGroupBoxText(GetString("Tables"));

            checkAll.Text = GetString("All");
            uncheckAll.Text = GetString("None");

            lForeignKeys.Text = GetString("SelectForeignKey");

            CommonUtils.SetHotKeyFromText(checkAll.Text, ref _allHotKey);
            CommonUtils.SetHotKeyFromText(uncheckAll.Text, ref _noneHotKey);
        }

        private string GetString(string path)
        {
            string key = String.Format("App/Strings/SearchStrings/drsql/RelatedSearch/{0}", path);
            return ProductManager.ReadResource(key);
        }

        #endregion

        #region Load

        public void LoadCurrentSearchData(ItemInfo item, NodeInfo sourceNode)
        {
            _item = item;
            _sourceNode = sourceNode;

            if (!Equals(PreviousLoadedNode, sourceNode))
            {
                LoadKeys();
                SetControlsVisibility();
            }

            if (!Equals(PreviousLoadedNode, sourceNode) || item != null)
            {
                LoadSearchDataByKey();
            }

            UGWorkspace ws = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
            if (ws.SearchFormControlsSettings.SearchType == UGWorkspace.SearchFormSettings.TypeOfSearch.SqlRelated)
                RestoreControlsSettings(this, ws.SearchFormControlsSettings.ControlsSettings);

            PreviousLoadedNode = sourceNode;
        }

        private void LoadSearchDataByKey()
        {
            if (_fKeys != null && _fKeys.Count > 0)
            {
                InitializeTablesList();

                gbTable.ControlsPanel.LoadFields(_tablesList.ConvertAll(obj => (object)obj), null, TableField_CheckChanged, null);
                gbFields.ControlsPanel.LoadFields(_fKeys[0].Fields.ConvertAll(obj => (object)obj), SqlField_ValueChanged, null, null);
                gbTable.ControlsPanel.CheckAllFields(true);

                gbFields.ControlsPanel.FieldsCountOnPage = Math.Min(GetMaxFieldsCountFromKeys(), MaxFieldsCount);

                LoadItem();
            }
        }

        private void LoadItem()
        {
            ((SqlSimpleFieldsPanel)gbFields.ControlsPanel).LoadValues(_item);
        }

        public void InitializeFieldsWidth()
        {
            gbTable.ControlsPanel.InitializeFieldsWidth();
            gbFields.ControlsPanel.InitializeFieldsWidth();
        }

        public void LoadKeys()
        {
            DifferentFKeys = new List<List<SqlSearchController.ForeignKey>>();

            cmbForeignKeys.Items.Clear();
            foreach (SqlSearchController.ForeignKey fKey in mPublisher.SqlController.DifferentFKeys)
            {
                List<SqlSearchController.ForeignKey> sameKeys = mPublisher.SqlController.GetSameKeys(fKey);
                if (sameKeys.Count > 0)
                {
                    DifferentFKeys.Add(sameKeys);
                    cmbForeignKeys.Items.Add(GetFieldsString(fKey.Fields));
                }
            }

            if (DifferentFKeys.Count > 0)
            {
                _fKeys = DifferentFKeys[0];
                cmbForeignKeys.SelectedIndex = 0;
            }
        }

        public static string GetFieldsString(IEnumerable<SqlSearchController.RefKeyField> fields)
        {
            string text = string.Empty;

            bool first = true;
            foreach (SqlSearchController.RefKeyField field in fields)
            {
                if (first)
                {
                    text = string.Format("[{0}]", field.SourceField.Name);
                    first = false;
                }
                else
                {
                    text += ", " + string.Format("[{0}]", field.SourceField.Name);
                }
            }
            return text;
        }

        public int GetMaxFieldsCountFromKeys()
        {
            int fieldsCount = 0;
            foreach (var keys in DifferentFKeys)
            {
                if (keys[0].Fields.Count > fieldsCount)
                    fieldsCount = keys[0].Fields.Count;
            }

            return fieldsCount;
        }

        public void LoadItem(ItemInfo item)
        {
            _item = item;
            LoadItem();
        }

        private void SetControlsVisibility()
        {
            bool visible = DifferentFKeys.Count != 1;
            lForeignKeys.Visible = visible;
            cmbForeignKeys.Visible = visible;
        }

        private void InitializeTablesList()
        {
            _tablesList.Clear();
            foreach (SqlSearchController.ForeignKey fKey in _fKeys)
            {
                UGTreeNode node = (UGTreeNode)mPublisher.Request(UGCommand.GetNodeById, fKey.TableId, ControlOwned.Main.ToString());
                if (node != null)
                {
                    SqlTableFieldsPanel.TableId tableId = new SqlTableFieldsPanel.TableId(fKey.TableId, node.NodeInfo.Name);
                    tableId.FieldsNames.Add(fKey.Fields);

                    bool found = false;
                    foreach (SqlTableFieldsPanel.TableId existing in _tablesList)
                    {
                        if (existing.Equals(tableId))
                        {
                            existing.FieldsNames.Add(fKey.Fields);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        _tablesList.Add(tableId);
                }
            }
        }

        #endregion

        #region ICommonSqlSearchControl
        public void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SetPublisher:
                        if (mPublisher == null)
                            mPublisher = (UGController)obj;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SqlField_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (_skipSqlFieldValueChanged) return;
                CheckCanSearch();
                CheckClearState();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "SqlField_ValueChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CheckClearState()
        {
            _clearEnable = HasNotEmptyFields();

            if (AvailabilityClearEstablished != null)
                AvailabilityClearEstablished(this, EventArgs.Empty);
        }

        private void TableField_CheckChanged(object sender, EventArgs e)
        {
            try
            {
                CheckCanSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "TableField_CheckChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void CheckCanSearch()
        {
            bool canSearch = HasValidFields() && HasCheckedTables();
            SetButtonsState(canSearch);
        }

        private bool HasValidFields()
        {
            foreach (SqlSimpleField field in gbFields.ControlsPanel.ControlsList)
            {
                if (field.IsValid())
                    return true;
            }
            return false;
        }

        private bool HasCheckedTables()
        {
            foreach (SqlTableField field in gbTable.ControlsPanel.ControlsList)
            {
                if (field.IsChecked)
                    return true;
            }
            return false;
        }

        private bool HasNotEmptyFields()
        {
            foreach (SqlSimpleField field in gbFields.ControlsPanel.ControlsList)
            {
                if (!String.IsNullOrEmpty(field.Value))
                    return true;
            }
            return false;
        }

        private void SetButtonsState(bool enable)
        {
            MethodInvoker setButtonsState = delegate
            {
                btSearch.Enabled = enable;
                if (AvailabilitySearchEstablished != null)
                    AvailabilitySearchEstablished(this, EventArgs.Empty);
            };

            if (InvokeRequired)
                BeginInvoke(setButtonsState);
            else
                setButtonsState();
        }

        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                StartSearch();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "StartSearch Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private SqlSearchRequest CreateRequest(List<SqlSearchController.ForeignKey> fKeys, bool searchInSourceNode = false)
        {
            List<SqlSearchCriterion> sqlSearchCriterions = new List<SqlSearchCriterion>();
            ObjId nodeObjId = searchInSourceNode ? _sourceNode.Description.obj_id : ((UGTreeNode)mPublisher.Request(UGCommand.GetNodeById, fKeys[0].TableId, ControlOwned.Main.ToString())).NodeInfo.Description.obj_id;
            SqlSearchRequest request = new SqlSearchRequest
            {
                Id = nodeObjId,
                SqlSearchCriterions = sqlSearchCriterions
            };

            string sqlText = "";
            for (int i = 0; i < fKeys.Count; i++)
            {
                SqlSearchController.ForeignKey fKey = fKeys[i];
                SqlSearchCriterion sqlSearchColection = new SqlSearchCriterion
                {
                    Criterions = new List<mSqlSearchCriterion>()
                };

                string sql = "";
                for (int j = 0; j < fKey.Fields.Count; j++)
                {
                    string value = ((SqlSimpleFieldsPanel)gbFields.ControlsPanel).GetFieldValue(fKey.Fields[j]);
                    value = StringEscaper.UnescapeString(value);

                    mSqlSearchCriterion sqlSearchCriterion = new mSqlSearchCriterion
                    {
                        condition = SqlSearchController.Conditions.Equals.Value,
                        fieldId = searchInSourceNode ? fKey.Fields[j].SourceField.Id : fKey.Fields[j].RefId.ToString(),
                        value = value
                    };
                    sqlSearchColection.Criterions.Add(sqlSearchCriterion);

                    if (j > 0)
                    {
                        sql += string.Format(" {0} ", TinyPG.Sql.TokenType.AND);
                    }
                    sql += string.Format("{0}{1}{2}", searchInSourceNode ? fKey.Fields[j].SourceField.Name : fKey.Fields[j].RefName, SqlSearchController.Conditions.Equals.Value, value);
                }
                sqlSearchCriterions.Add(sqlSearchColection);

                if (i > 0)
                {
                    sqlText += string.Format(" {0} ", TinyPG.Sql.TokenType.OR);
                }
                sqlText += String.Format("({0})", sql);
            }

            request.SqlRequest = sqlText;

            return request;
        }

        private bool TableIsChecked(SqlSearchController.ForeignKey fKey)
        {
            return ((SqlTableFieldsPanel)gbTable.ControlsPanel).TableIsChecked(fKey);
        }
        #endregion

        private void checkAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                gbTable.ControlsPanel.CheckAllFields(true);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "checkAll_LinkClicked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void uncheckAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                gbTable.ControlsPanel.CheckAllFields(false);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "uncheckAll_LinkClicked Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                if (!tlpButtons.Visible)
                {
                    if (keyData == (Keys.Control | _allHotKey))
                    {
                        gbTable.ControlsPanel.CheckAllFields(true);
                        return true;
                    }
                    if (keyData == (Keys.Control | _noneHotKey))
                    {
                        gbTable.ControlsPanel.CheckAllFields(false);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "ProcessCmdKey Error: " + ex.Message + " " + ex.StackTrace);
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void tlpMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (_preeventMainResize) return;

                _preeventMainResize = true;
                Height = tlpMain.Height + tlpMain.Location.Y + (Height - ClientSize.Height);
                _preeventMainResize = false;
            }
            catch (Exception ex)
            {
                _preeventMainResize = false;
                Log(LogType.FILE_AND_VIEW, "tlpMain_Resize Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void HideCommonControls()
        {
            tlpButtons.Visible = false;
        }

        public override void CheckStartSearch()
        {
            if (btSearch.Enabled)
                StartSearch();
        }

        public void StartSearch()
        {
            if (!UGController.IsSqlDllInited) return;

            List<SqlSearchRequest> requests = new List<SqlSearchRequest>();

            SqlSearchController.RelatedSearch relatedSearch = new SqlSearchController.RelatedSearch
                                                                  {
                                                                      SourceNode = _sourceNode,
                                                                      RequestsList = requests
                                                                  };

            mPublisher.SqlController.RelatedWaitSearch = relatedSearch;

            requests.Add(CreateRequest(new List<SqlSearchController.ForeignKey> { _fKeys[0] }, true));

            List<List<SqlSearchController.ForeignKey>> tablesKeysList = mPublisher.SqlController.GetSameTablesKeysList(_fKeys);
            foreach (List<SqlSearchController.ForeignKey> fKeys in tablesKeysList)
            {
                if (TableIsChecked(fKeys[0]))
                {
                    SqlSearchRequest request = CreateRequest(fKeys);
                    requests.Add(request);
                }
            }

            if (requests.Count > 0)
            {
                UGWorkspace newworkspace = (UGWorkspace)mPublisher.Request(UGCommand.GetActivePageWorkspace, null);
                if (newworkspace.ControlOwned <= 0)
                {
                    mPublisher.SqlController.AddSearchTab();
                    newworkspace = (UGWorkspace)mPublisher.Request(UGCommand.GetWorkspace, mPublisher.SqlController.SearchCounter);
                }
                else
                {
                    mPublisher.Notify(UGCommand.ClearCtrl, "UGTreeControl", mPublisher.SqlController.SearchCounter.ToString());
                }

                Dictionary<string, Control> dictionary = CollectControlsSettings(this);
                newworkspace.SearchFormControlsSettings = new UGWorkspace.SearchFormSettings
                                                              {
                                                                  ControlsSettings = dictionary,
                                                                  SearchType = UGWorkspace.SearchFormSettings.TypeOfSearch.SqlRelated,
                                                                  SearchNode =
                                                                      (UGTreeNode)
                                                                      mPublisher.Request(UGCommand.GetNodeById, mPublisher.SqlController.SearchNode.Description.FullKey.Id, ControlOwned.Main.ToString())
                                                              };

                string textTemplate = ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SqlSearch/SearchInProgress");
                string statusText = string.Format(textTemplate, mPublisher.SqlController.SearchCounter);
                var info = new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -5, -5, statusText, stopButtonVisible: false, id: mPublisher.SqlController.SearchCounter);
                mPublisher.SetStatus(info);
            }

            foreach (SqlSearchRequest request in requests)
            {
                request.SqlRequestId = mPublisher.SqlController.SearchCounter;
                mPublisher.SqlController.RelatedSearchQueryIntKeys.Add(request.Id.IntKey);
                mPublisher.StartSqlSearch(request);
            }

            UGCommonSearchControl.PreventCloseOnLoseFocus = false;
            if (HideSearchForm != null)
                HideSearchForm(this, EventArgs.Empty);
            else // search form process
                HideAdvancedSearch();
        }

        public void Clear()
        {
            _skipSqlFieldValueChanged = true;
            foreach (SqlSimpleField field in gbFields.ControlsPanel.ControlsList)
            {
                field.Clear();
            }
            _skipSqlFieldValueChanged = false;
            CheckCanSearch();
            CheckClearState();
        }

        public void FocusControl()
        {
            Focus();
        }

        public void OnSqlTextChanged(string text)
        {
        }

        public void Prefill(ItemInfo itemInfo)
        {
            LoadItem(itemInfo);
        }

        private void cmbForeignKeys_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbForeignKeys.SelectedIndex < 0 || cmbForeignKeys.SelectedIndex >= DifferentFKeys.Count)
                    return;

                if (!ReferenceEquals(_fKeys, DifferentFKeys[cmbForeignKeys.SelectedIndex]))
                {
                    _fKeys = DifferentFKeys[cmbForeignKeys.SelectedIndex];
                    LoadSearchDataByKey();
                    InitializeFieldsWidth();
                    CheckCanSearch();
                    CheckClearState();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE_AND_VIEW, "cmbForeignKeys_SelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void SelectTabByFKeys(List<SqlSearchController.ForeignKey> fKeys)
        {
            for (int i = 0; i < DifferentFKeys.Count; i++)
            {
                if (DifferentFKeys[i].Count == fKeys.Count)
                {
                    bool key = true;
                    for (int j = 0; j < fKeys.Count; j++)
                    {
                        if (!fKeys[j].Equals(DifferentFKeys[i][j]))
                        {
                            key = false;
                            break;
                        }
                    }
                    if (key)
                    {
                        cmbForeignKeys.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        public void SelectFirstControl()
        {
            if (gbFields.ControlsPanel.ControlsList.Count > 0)
                gbFields.ControlsPanel.ControlsList[0].Focus();
        }

        public class SpecificRelatedSearchParams
        {
            public List<SqlSearchController.ForeignKey> Fkey;
            public ItemInfo Item;

            public SpecificRelatedSearchParams(List<SqlSearchController.ForeignKey> fKey, ItemInfo item)
            {
                Fkey = fKey;
                Item = item;
            }
        }
    }
}
