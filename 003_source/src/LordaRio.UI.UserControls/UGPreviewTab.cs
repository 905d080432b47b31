using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using Be.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    
    public class UGPreviewTab : UGContainer
    {
        public const string DescriptorName = "UGPreviewTab";

        public bool LastPreviewIsNode { get; private set; }

        public static string PendingItemText = "Loading preview...";
        public static string PendingNodeText = "Node preview pending collecting necessary data";
        public static string NoPreviewNodeText = "Node preview not available";

        private const int TABLE_TAB_ID = 1127;
        private const int HTML_TAB_ID = 1128;
        private const int TEXT_TAB_ID = 1129;
        private const int RTFA_TAB_ID = 1130;
        private const int RTFW_TAB_ID = 1131;
        private const int ATTACH_TAB_ID = 1132;
        private const int HEX_TAB_ID = 1137;
        private const int IMAGE_TAB_ID = 1146;

        #region Private members
        private ObjId _mCurObj;
        private ObjId _mViewedObj;
        private int _mLastIndex;
        private int _mPrevIndex;
        private readonly List<string> _mAttachFiles = new List<string>();
        private readonly string _tempPath = Path.GetTempPath();
        private readonly List<ViewMode> _mViews = new List<ViewMode>();
        private bool _mShowByIndex = true;
        private readonly object _syncObjPreview = new object();
        private readonly object _syncObjFillTabControl = new object();
        private UGTabPage page;
        private struct Range
        {
            public int Start;
            public int End;

            public Range(int start, int end)
            {
                Start = start;
                End = end;
            }
        }

        [Flags]
        private enum FoundInParts
        {
            None = 0x00,
            InBody = 0x1,
            InSubject = 0x2,
            InProperties = 0x4,
            InAttach = 0x8,
            InAttachName = 0x10,
            InFrom = 0x20,
            InTo = 0x40,
            InSent = 0x80,
            InCc = 0x100,
            InBcc = 0x200
        }
        #endregion

        public IntPtr MainFormHandle;
        private ObjId _lastTreePreview;
        private DataInfo _lastTreePreviewData;
        private bool _needRefreshPreview;

        public static bool ShowTreePreview  = false;

        public static Dictionary<int, bool> ShowListPreviewBySearchId = new Dictionary<int, bool>();

        public static void AddShowListPreviewForWorkspace(int workspaceId, bool isShow)
        {
            if (ShowListPreviewBySearchId.ContainsKey(workspaceId))
            {
                ShowListPreviewBySearchId[workspaceId] = isShow;
            }
            else
            {
                ShowListPreviewBySearchId.Add(workspaceId, isShow);
            }
        }

        public static void RemoveShowListPreviewForWorkspace(int workspaceId)
        {
            if (ShowListPreviewBySearchId.ContainsKey(workspaceId))
            {
                ShowListPreviewBySearchId.Remove(workspaceId);
            }
        }


        public static bool ClearningTabPages = false;

        Control _htmlPreviewControl;

        /// <summary>
        /// Html preview control.
        /// </summary>
        private LordaRio.UI.Common.UGWebBrowser _htmlPreviewCtrl;

        #region Constructor
        public UGPreviewTab()
        {
            this.ContainerName = "UGPreviewTab";

            this.InitializeComponent();

            this.InitializeStrings();


            this.PreviewLabel.AutoSize = false;
            this.PreviewLabel.Dock = DockStyle.Fill;
            this.PreviewLabel.TextAlign = ContentAlignment.MiddleCenter;

            _textPreviewCtrl.LinkClicked += TextPreviewCtrlLinkClicked;

            _tablePreviewCtrl.HideSelection = false;
            _tablePreviewCtrl.GotFocus += this.PreviewTableOnGotFocus;

            _filesPreviewCtrl.GotFocus += this.m_listfile_GotFocus;

            this.Enter += UGPreviewTab_Enter;

            this.ShowAll();
            this.ControlFiller();

            this.UGTabCtrl.Enter += UGTabCtrl_Enter;
            
            _tablePreviewCtrl.PreviewKeyDown += this.OnPreviewKeyDown;
            _filesPreviewCtrl.PreviewKeyDown += this.OnPreviewKeyDown;
            _hexPreviewCtrl.PreviewKeyDown += this.OnPreviewKeyDown;

            _textPreviewCtrl.ContextMenuStrip = ctxMenuText;
            _rtfaPreviewCtrl.ContextMenuStrip = ctxMenuText;
            _rtfwPreviewCtrl.ContextMenuStrip = ctxMenuText;

            _filesPreviewCtrl.ContextMenuStrip = ctxMenuAttach;
            _tablePreviewCtrl.ContextMenuStrip = ctxMenuTable;
            _tablePreviewCtrl.MultiSelect = true;

            ctxMenuAttach.Opening += ctxMenuAttach_Opening;
            ctxMenuTable.Opening += this.PreviewCtxMenuOnOpening;
            ctxMenuText.Opening += this.PreviewCtxMenuOnOpening;
            UGTabCtrl.SelectedIndexChanged += SelectedIndexChanged;
            UGTabCtrl.WithCloseButton = false;
            _textPreviewCtrl.WordWrap = true;
            _rtfaPreviewCtrl.WordWrap = true;
            _rtfwPreviewCtrl.WordWrap = true;
            _rtfwPreviewCtrl.OnCloseButtonClick += Preview_OnCloseButtonClick;
            _rtfaPreviewCtrl.OnCloseButtonClick += Preview_OnCloseButtonClick;
            _textPreviewCtrl.OnCloseButtonClick += Preview_OnCloseButtonClick;
            this.InitWebBrowser();
            var c = Colors.PreviewBackColor;
            this.BackColor = this.UGTabCtrl.BackColor = c;
            this.Disposed += UGPreviewTab_Disposed;
        }

        public UGItemPreview CurrentItemPreview { get { return _itemPreview; } }
        private UGItemPreview _itemPreview;

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGPreviewTab][{0}]{1}", this.ControlOwned, text), true);
        }

        private void InitWebBrowser()
        {
            if (!CommonUtils.CheckServerCoreOs())
            {
                _htmlPreviewCtrl = new LordaRio.UI.Common.UGWebBrowser
                {
                    IsWebBrowserContextMenuEnabled = false,
                    Location = new Point(0, 0),
                    Name = "m_web",
                    ScriptErrorsSuppressed = true,
                    Size = new Size(250, 250),
                    TabIndex = 32,
                    Url = new Uri("", UriKind.Relative),
                    VerticalPosition = 0,
                    Visible = false
                };
                _htmlPreviewCtrl.Navigating += HtmlPreviewCtrlNavigating;
                _htmlPreviewCtrl.ContextMenuStrip = this.ctxMenuText;
                _htmlPreviewCtrl.DocumentCompleted += this.OnDocumentCompleted;
            }
        }

        void ctxMenuAttach_Opening(object sender, CancelEventArgs e)
        {
            var ctrlMenu = sender as ContextMenuStrip;
            if (ctrlMenu == null)
                return;
            var listControl = ctrlMenu.SourceControl as UGListView;
            if (listControl == null)
                return;
            this.mSaveAttach.Enabled = false;
            this.mSaveAllAttaches.Enabled = true;
            if (listControl.SelectedItems.Count > 0)
            {
                this.mSaveAttach.Enabled = true;
            }
        }

        /// <summary>
        /// After web browser control document completed. 
        /// </summary>
        private void OnDocumentCompleted(object sender, EventArgs e)
        {
            MethodInvoker invoker = null;
            try
            {
                this.UGTabCtrl.Enabled = true;

                this.InjectDisableScript();

                this._htmlPreviewCtrl.Document.Body.Style = this.LastPreviewIsNode
                                                                ? "overflow:auto;"
                                                                : "overflow-x:auto; overflow-y:auto;";

                this._htmlPreviewCtrl.Document.Body.Id = "maincontent";

                if (invoker == null)
                {
                    invoker = delegate
                    {
                        var innerHtmlStr = this._htmlPreviewCtrl.Document.Body.InnerHtml == null
                                                ? "null"
                                                : this._htmlPreviewCtrl.Document.Body.InnerHtml.Length.ToString();
                        
                        if (innerHtmlStr == "null" && LastPreviewIsNode && mPublisher != null)
                        {
                            this.ParentForm.Focus();
                            this.mPublisher.Notify(UGCommand.FocusTree, null, ControlOwned.ToString());
                        }
                        foreach (TabPage page in this.UGTabCtrl.TabPages)
                        {
                            this.UpdateControlPosition(page);
                        }
                    };
                }
                
                Invoke(invoker);

                _htmlPreviewCtrl.Document.Body.DragOver += WebBrowser_DragOver;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnDocumentCompleted: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void InjectDisableScript()
        {
            HtmlDocument doc = _htmlPreviewCtrl.Document;

            var head = doc.GetElementsByTagName("head");
            var scriptEl = doc.CreateElement("SCRIPT");
            
            const string s = "function noError() {\r\n              return true;\r\n           }\r\n        window.onerror = noError;";
            
            scriptEl.SetAttribute("type", "text/javascript");

            scriptEl.SetAttribute("text", s);

            foreach (HtmlElement element in head)
            {
                var s1 = element;
                s1.AppendChild(scriptEl);
            }
        }

        const string NoScrollScript = "\r\n<script type=\"text/javascript\">\r\nfunction wheel(e)\r\n{\r\n    return false; \r\n}\r\nwindow.onmousewheel=wheel;\r\ndocument.onmousewheel=wheel;\r\n</script>";

        public void InitializeStrings()
        {
            PendingItemText = ProductManager.ReadResource("App/Strings/DatabaseMailboxesAndFoldersPreview/PendingItem");
            PendingNodeText = ProductManager.ReadResource("App/Strings/DatabaseMailboxesAndFoldersPreview/PendingNode");
            NoPreviewNodeText = ProductManager.ReadResource("App/Strings/DatabaseMailboxesAndFoldersPreview/NoPreviewNode");
            mSaveAttach.Text = ProductManager.ReadResource("App/Strings/ItemPreview/SaveAttachments");
            mSaveAllAttaches.Text = ProductManager.ReadResource("App/Strings/ItemPreview/SaveAllAttachments");
            tsmiCopyText.Text = tsmiCopyTable.Text = ProductManager.ReadResource("App/Strings/ItemPreview/MenuCopy");
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (UGTabCtrl.SelectedIndex != -1)
                {
                    _lastTabPageName = UGTabCtrl.TabPages[UGTabCtrl.SelectedIndex].Name;
                }

            }
            catch (Exception exc)
            {
                Log(LogType.Error, "SelectedIndexChanged: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void PreviewCtxMenuOnOpening(object sender, CancelEventArgs e)
        {
            try
            {
                var ctxMenu = (ContextMenuStrip)sender;
                int res = HasSelectedText(ctxMenu.SourceControl);
                if (res == 2)
                {
                    e.Cancel = true;
                    return;
                }
                foreach (ToolStripMenuItem item in ctxMenu.Items)
                {
                    item.Enabled = res == 1;
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewCtxMenuOnOpening: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private int HasSelectedText(Control sourceControl)
        {
            string selectedText = "";
            var rtbControl = sourceControl as RichTextBox;
            if (rtbControl != null)
            {
                selectedText = rtbControl.SelectedText;
            }
            var htmlControl = sourceControl as UGWebBrowser;
            if (htmlControl != null)
            {
                selectedText = htmlControl.GetSelectedBrowserText();
            }
            var tableControl = sourceControl as UGListView;
            if (tableControl != null)
            {
                selectedText = tableControl.GetSelectedText();
            }
            if (!String.IsNullOrEmpty(selectedText))
                return 1;
            return 0;
        }

        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            try
            {
                if (e.Shift && e.KeyData == (Keys.LButton | Keys.Back | Keys.Shift))
                {
                    mPublisher.Notify(UGCommand.FocusItemList, null, ControlOwned.ToString());
                }

                if (e.KeyData == Keys.Tab)
                {
                    e.IsInputKey = true;
                    mPublisher.SelectTreeAfterTab(ControlOwned);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "UGTabCtrlOnPreviewKeyDown: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void m_listfile_GotFocus(object sender, EventArgs e)
        {
            try
            {
                this.SelectFirstItem(_filesPreviewCtrl);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Preview_m_listfile_GotFocus: " + exc.Message + " " + exc.StackTrace);
            }

        }

        private void UGTabCtrl_Enter(object sender, EventArgs e)
        {
        }

        void UGPreviewTab_Enter(object sender, EventArgs e)
        {
            MethodInvoker invoker = null;
            try
            {
                if (_mViews.Count == 0)
                {
                    if (invoker == null)
                    {
                        invoker = delegate
                        {
                            mPublisher.Notify(UGCommand.FocusTree, null, ControlOwned.ToString());
                        };
                    }

                    BeginInvoke(invoker);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UGPreviewTab_Enter: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void PreviewTableOnGotFocus(object sender, EventArgs e)
        {
            try
            {
                SelectFirstItem((ListView)sender);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewTableOnGotFocus: " + exc.Message + " " + exc.StackTrace);
            }
        }
        ~UGPreviewTab()
        {
            if (_mAttachFiles.Count > 0)
            {
                foreach (var path in _mAttachFiles)
                {
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.Trace, "~Remove attachment error: " + ex.Message + " " + ex.StackTrace);
                    }
                }
                _mAttachFiles.Clear();
            }
        }
        #endregion

        protected override void InitDelegates()
        {
            mPublisher.DataPreviewGot += OnGotDataPreview;
            if (WorkspaceId > 0)
            {
                mPublisher.HighlightedWordsGot += OnGotHighlightedWords;
            }
            else
            {
                mPublisher.FilteredWordsGot += OnGotHighlightedWords;
            }
        }

        private void UGPreviewTab_Disposed(object sender, EventArgs e)
        {
            _rtfwPreviewCtrl.Dispose();
            _rtfaPreviewCtrl.Dispose();
            _textPreviewCtrl.Dispose();
            _hexPreviewCtrl.Dispose();
            if (_htmlPreviewCtrl != null)
                _htmlPreviewCtrl.Dispose();
            DeInitDelegates();
        }

        protected void DeInitDelegates()
        {
            try
            {
                mPublisher.DataPreviewGot -= OnGotDataPreview;
                if (WorkspaceId > 0)
                {
                    mPublisher.HighlightedWordsGot -= OnGotHighlightedWords;
                }
                else
                {
                    mPublisher.FilteredWordsGot -= OnGotHighlightedWords;
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "DeInitDelegates: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private QueryState OnGotDataPreview(ObjId obj, DataInfo data, bool isNode, string toElement)
        {
            MethodInvoker invoker = null;
            MethodInvoker invoker1 = null;
            MethodInvoker invoker2 = null;
            try
            {
                if ((!String.IsNullOrEmpty(toElement) && !ControlOwned.ToString().Equals(toElement)) ||
                    (isNode && (int) this.ControlOwned > 0 && !UGController.IsSqlDllInited))
                {
                    return QueryState.ReleaseWaiter;
                }

                if (obj == null || data == null)
                    return QueryState.ReleaseWaiter;
                if (IsDisposed)
                {
                    Log(LogType.Trace, "OnGotDataPreview return_1");
                    return QueryState.ReleaseWaiter;
                }
                if (_lastTreePreview == obj)
                {
                    _lastTreePreviewData = data;
                }

                Log(LogType.Trace, String.Format("OnGotDataPreview obj.Id=0x{0:X}, is_node={1}", obj.Id, isNode));
                lock (_syncObjPreview)
                {
                    if (((obj == _mViewedObj) && ((int) ControlOwned <= 0)) || (obj != _mCurObj))
                    {
                        if (!_needRefreshPreview)
                        {
                            if (isNode && !UGController.ShowItemPreview(data.ObjectSource, WorkspaceId))
                            {
                                var splitterInfo = new SplitterInfo
                                {
                                    Splitter = SplitterInfo.SplitterId.Preview
                                };
                                if (ControlOwned == ControlOwned.Destination)
                                {
                                    splitterInfo.Splitter = SplitterInfo.SplitterId.EsPreview;
                                }

                                splitterInfo.PanelNum = 2;
                                splitterInfo.Collapsed = false;
                                mPublisher.Notify(UGCommand.SetSplitterInfo, splitterInfo, ControlOwned.ToString());
                            }
                            Log(LogType.Trace, "OnGotDataPreview return_2");
                            return QueryState.ReleaseWaiter;
                        }
                    }
                    if (mPublisher.FormClosing)
                    {
                        Log(LogType.Trace, "OnGotDataPreview return_3");
                        return QueryState.ReleaseWaiter;
                    }

                    Log(LogType.Trace, String.Format("OnGotDataPreview: Showing preview. id={0}; Views={1};", obj.Id, data.Views.Count));
                    _mViewedObj = obj;
                    if (isNode)
                    {
                        var selectedNode =
                            (UGTreeNode)
                            mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());

                        var selectedNodeHasItems = false;
                        if (selectedNode != null && selectedNode.HasItems)
                            selectedNodeHasItems = true;

                        if ((data.Views.Count != 0) && (!selectedNodeHasItems) && (!UGTree.NodeIsTableOrSearch(selectedNode)))
                        {
                            mPublisher.Notify(UGCommand.CollapsListPanel, null, ControlOwned.ToString());
                        }

                        mPublisher.Notify(UGCommand.SaveLastDisplayedTreeView, obj, ControlOwned.ToString());
                    }

                    if (_mAttachFiles.Count > 0)
                    {
                        foreach (string path in _mAttachFiles)
                        {
                            try
                            {
                                if (File.Exists(path))
                                    File.Delete(path);
                            }
                            catch (Exception ex)
                            {
                                Log(LogType.Trace, "Remove attachment error: " + ex.Message + " " + ex.StackTrace);
                            }
                        }
                        _mAttachFiles.Clear();
                    }

                    _mViews.Clear();
                    if (data.Description.TypeView == -1)
                    {
                        // Hide this tab container from analyzing tabs in future.
                        Notification(UGCommand.HideCtrl, ContainerName, ControlOwned.ToString());
                    }

                    if (!isNode) 
                    {
                        if (invoker == null)
                        {
                            invoker =
                                delegate
                                    {
                                        var item =
                                            (UGListItem)
                                            mPublisher.Request(UGCommand.GetFocusedItem, null, ControlOwned.ToString());

                                        if (item != null && !AvailableItem(item))
                                        {
                                            var data1 = new Data
                                                            {
                                                                Type = ViewMode.None,
                                                                AvailableItem = false
                                                            };
                                            var table = new AsyncClient.DataTypes.Full.Table
                                                            {
                                                                Columns = new List<string>() {"", ""}
                                                            };

                                            table.Data.Add(new List<string> {"Subject", item.ItemInfo.Name});

                                            foreach (Field field in item.ItemInfo.Data)
                                            {
                                                if (field.Name ==
                                                    ProductManager.ReadResource("App/Strings/Columns/Column4"))
                                                {
                                                    table.Data.Add(new List<string>
                                                                       {
                                                                           "From",
                                                                           ((SimpleField)field).Text
                                                                       });
                                                }

                                                if (field.Name ==
                                                    ProductManager.ReadResource("App/Strings/Columns/Column5"))
                                                {
                                                    table.Data.Add(new List<string>
                                                                       {
                                                                           "MIME To",
                                                                           ((SimpleField)field).Text
                                                                       });
                                                }

                                                if (field.Name ==
                                                    ProductManager.ReadResource("App/Strings/Columns/Column7"))
                                                {
                                                    table.Data.Add(new List<string>
                                                                       {
                                                                           "ClientSubmitTime",
                                                                           ((SimpleField)field).Text
                                                                       });
                                                }
                                            }
                                            data1.Table = table;
                                            data.Views.Add(data1);
                                        }
                                    };
                        }
                        Invoke(invoker);
                    }

                    if (data.Views.Count == 0)
                    {
                        if (isNode)
                        {
                            if (invoker1 == null)
                            {
                                invoker1 = delegate
                                               {
                                                   var ugNode =
                                                       (UGTreeNode)
                                                       mPublisher.Request(UGCommand.GetSelectedNode, null,
                                                                          ControlOwned.ToString());
                                                   if (ugNode != null && ugNode.TotalItemsCount == 0)
                                                   {
                                                       string previewNoItems = String.Format("<h3>{0}</h3>{1}",
                                                                                             ugNode.NodeInfo.Name,
                                                                                             ProductManager.ReadResource
                                                                                                 (
                                                                                                     "App/Strings/DatabaseMailboxesAndFoldersPreview/NoItems")
                                                           );

                                                       mPublisher.SetPreview(previewNoItems,
                                                                             ProductManager.ReadResource(
                                                                                 "App/Strings/TabPagesNames/FolderInfo"),
                                                                             ControlOwned);
                                                       _needRefreshPreview = false;
                                                   }
                                               };
                            }
                            Invoke(invoker1);
                            Log(LogType.Trace, "OnGotDataPreview After invoking no preview");
                            return QueryState.ReleaseWaiter;
                        }
                    }

                    Notification(UGCommand.ShowCtrl, ContainerName, ControlOwned.ToString());
                    _mLastIndex = _mPrevIndex;

                    if (obj.Id == 1)
                    {
                        Data d = data.Views[0];
                        if (d.Type == ViewMode.Html)
                        {
                            if ((mPublisher.ParseTime.Hours != 0) || (mPublisher.ParseTime.Minutes != 0) ||
                                (mPublisher.ParseTime.Seconds != 0))
                            {
                                if (((int) ControlOwned == 0) &&
                                    (!d.StringValue.Contains("<div>" + LordaRio.Resources.Common.LoadTime)))
                                    d.StringValue += string.Format("<div>" + LordaRio.Resources.Common.LoadTime + " {0:d2}:{1:d2}:{2:d2}</div>",
                                                            mPublisher.ParseTime.Hours,
                                                            mPublisher.ParseTime.Minutes,
                                                            mPublisher.ParseTime.Seconds);
                            }
                            if (!d.UserOptionsIsLoaded)
                            {
                                d.StringValue = AddOptionsStateHtmlString(d.StringValue);
                                d.UserOptionsIsLoaded = true;
                            }
                        }
                        _needRefreshPreview = false;
                    }

                    if (invoker2 == null)
                    {
                        invoker2 =
                            delegate
                                {
                                    try
                                    {
                                        UGTabCtrl.SelectedIndexChanged -= SelectedIndexChanged;
                                        _lastPreviewObjId = obj;
                                        _lastPreviewDataInfo = data;
                                        LastPreviewIsNode = isNode;
                                        FillTabControl(data, isNode);
                                        foreach (TabPage page in UGTabCtrl.TabPages)
                                        {
                                            UpdateControlPosition(page);
                                            if (page.Name == _lastTabPageName)
                                            {
                                                bool isItemFocus =
                                                    (bool)
                                                    mPublisher.Request(UGCommand.GetItemListFocus, null,
                                                                       ControlOwned.ToString());
                                                UGTabCtrl.SelectedTab = page;
                                                if (isItemFocus)
                                                {
                                                    mPublisher.Notify(UGCommand.SetItemListFocus, false,
                                                                      ControlOwned.ToString());
                                                }
                                            }
                                        }
                                        UGTabCtrl.SelectedIndexChanged += SelectedIndexChanged;
                                        this.PreviewLabel.Visible = false;
                                        UGTabCtrl.Visible = true;
                                        _needRefreshPreview = false;
                                    }
                                    catch (Exception exc)
                                    {
                                        Log(LogType.Error, String.Format("OnGotDataPreview error: {0}\n{1}", exc.Message, exc.StackTrace));
                                        throw;
                                    }
                                };
                    }
                    Invoke(invoker2);
                    Log(LogType.Trace, "OnGotDataPreview After FillTabControl");
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnGotDataPreview error: " + ex.Message + " " + ex.StackTrace);
            }

            return QueryState.ReleaseWaiter;
        }

        /// <summary>
        /// Adds options state string in HTML.
        /// </summary>
        private string AddOptionsStateHtmlString(string input)
        {
            if (UGController.IsSqlDllInited || (this.ControlOwned == ControlOwned.Destination))
            {
                return input;
            }

            var usePelnerixDlls = ((int) UGController.InitedDll) == 0 &&
                         UGController.UsePelnerixDlls;

            try
            {
                input += "<br>";

                string timeOption = String.Empty;

                switch (mPublisher.TimeZone)
                {
                    case UGController.TimeZones.Gmt:
                        timeOption = RemoveHotKeyFromString(MenuStrings.TimeGmt);
                        break;
                    case UGController.TimeZones.Local:
                        timeOption = RemoveHotKeyFromString(MenuStrings.TimeLocal);
                        break;
                }

                if (!String.IsNullOrEmpty(timeOption))
                {
                    input += "<div>" + RemoveHotKeyFromString(MenuStrings.Time) + ": " + timeOption + "</div>";
                }

                if (usePelnerixDlls)
                {
                    // Show PST Encoding.
                    string pstEncoding = String.Empty;

                    switch (mPublisher.PstEncoding)
                    {
                        case (int) UGController.PstEncodings.ANSI:
                            pstEncoding = RemoveHotKeyFromString(MenuStrings.PstEncodingAnsiText);
                            break;
                        case (int) UGController.PstEncodings.Unicode:
                            pstEncoding = RemoveHotKeyFromString(MenuStrings.PstEncodingUnicodeText);
                            break;
                    }

                    if (!String.IsNullOrEmpty(pstEncoding))
                    {
                        input += "<div>" + RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/PSTEncoding")) + ": " +
                                 pstEncoding + "</div>";
                    }


                    // Show deleted items option.
                    string showDeletedItemsOption = String.Empty;

                    switch (mPublisher.ShowDeletedItems)
                    {
                        case UGController.ShowDeletedItemsMode.Both:
                            showDeletedItemsOption = RemoveHotKeyFromString(MenuStrings.ShowBoth);
                            break;
                        case UGController.ShowDeletedItemsMode.DeletedOnly:
                            showDeletedItemsOption = RemoveHotKeyFromString(MenuStrings.ShowDeletedOnly);
                            break;
                        case UGController.ShowDeletedItemsMode.NonDeletedOnly:
                            showDeletedItemsOption = RemoveHotKeyFromString(MenuStrings.ShowNonDeletedOnly);
                            break;
                        case UGController.ShowDeletedItemsMode.None:
                            showDeletedItemsOption = String.Empty;
                            break;
                    }

                    if (!String.IsNullOrEmpty(showDeletedItemsOption))
                    {
                        input += "<div>" + RemoveHotKeyFromString(MenuStrings.ShowDeletedItems) + ": " + showDeletedItemsOption + "</div>";
                    }

                    if (ProductManager.ShowIncompleteMessagesMenu)
                    {
                        // Show incomplete messages option.
                        var incompleteMessagesOption = mPublisher.ShowIncompleteMessages
                                                          ? RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessagesShow"))
                                                          : RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessagesHide"));
                        input += "<div>" + RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/IncompleteMessages")) + ": " +
                                 incompleteMessagesOption + "</div>";
                    }
                }

                if (ProductManager.ShowSearchByAttachmentsMenu)
                {
                    input += "<div>" + RemoveHotKeyFromString(MenuStrings.SearchByAttachments) + ": " +
                         (mPublisher.SearchByAttachmentsEnabled ? RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/On")) : RemoveHotKeyFromString(ProductManager.ReadResource("App/Strings/MenuStrings/OptionsMenu/Off"))) + "</div>";
                }
                return input;
            }
            catch (Exception)
            {
                return input;
            }
        }

        /// <summary>
        /// Removes hot key from string.
        /// </summary>
        private string RemoveHotKeyFromString(string str)
        {
            return str.Replace("&", "");
        }

        private QueryState OnGotHighlightedWords(FindQuery query, HighlightedWords data, string toElement)
        {
            if (!String.IsNullOrEmpty(toElement) && !ControlOwned.ToString().Equals(toElement))
                return QueryState.ReleaseWaiter;

            if (query == null || query.FindIn.Count == 0)
            {
                return QueryState.ReleaseWaiter;
            }
            ObjId obj = query.FindIn[0];
            if (_mCurObj == null || !_mCurObj.Equals(obj))
            {
                return QueryState.ReleaseWaiter;
            }

            FoundInParts foundInParts = (FoundInParts)data.ResultsFoundIn;

            if (IsDisposed)
            {
                Log(LogType.Trace, "OnGotHighlightedWords. Tab is disposed, return_1");
                return QueryState.ReleaseWaiter;
            }
            Log(LogType.Trace, String.Format("OnGotHighlightedWords obj.Id=0x{0:X}", obj.Id));
            lock (_syncObjPreview)
            {
                if (mPublisher.FormClosing)
                {
                    Log(LogType.Trace, "OnGotHighlightedWords. Form closing, return_3");
                    return QueryState.ReleaseWaiter;
                }
                MethodInvoker invoker = delegate
                {
                    HighlightFoundWordsInControls(data);
                };

                Invoke(invoker);
            }
            return QueryState.ReleaseWaiter;
        }

        /// <summary>
        /// Decodes an encoded string using Base64 encoding.
        /// </summary>
        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            string returnValue = System.Text.Encoding.Unicode.GetString(encodedDataAsBytes);
            return returnValue;
        }


        /// <summary>
        /// Inserts no-scroll script into head section of HTML.
        /// </summary>
        private void InsertNoScrollScript(ref string html)
        {
            int pos = html.IndexOf("<head>");
            if (pos != -1)
            {
                html = html.Insert(pos + "<head>".Length, NoScrollScript);
            }
        }

        /// <summary>
        /// Inserts custom style into head section of HTML.
        /// </summary>
        private void InsertCustomStyle(ref string html)
        {
            int pos = html.IndexOf("</head>");
            if (pos != -1)
            {
                html = html.Insert(pos, LordaRio.Resources.Common.HtmlPreviewStyle);
            }
        }

        /// <summary>
        /// Strip off html tags.
        /// </summary>
        private string StripHTML(string source)
        {
            try
            {
                string result;

                // Replace all carriage returns, lines feeds, and tabs with spaces.
                result = source.Replace("\r", " ");
                result = result.Replace("\n", " ");
                result = result.Replace("\t", string.Empty);

                // Collapse all multiple spaces into single spaces.
                result = Regex.Replace(result, @"( )+", " ");

                // Remove all <head></head> tags.
                result = Regex.Replace(result, @"<( )*head([^>])*>", @"<head>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*head( )*>)", @"</head>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<head>).*(</head>)", string.Empty, RegexOptions.IgnoreCase);

                // Remove all <script></script> tags.
                result = Regex.Replace(result, @"<( )*script([^>])*>", @"<script>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*script( )*>)", @"</script>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<script>).*(</script>)", string.Empty, RegexOptions.IgnoreCase);

                // Remove all <style></style> tags.
                result = Regex.Replace(result, @"<( )*style([^>])*>", @"<style>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<( )*(/)( )*style( )*>)", @"</style>", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(<style>).*(</style>)", string.Empty, RegexOptions.IgnoreCase);

                // Replace all <td> tags with "\t"
                result = Regex.Replace(result, @"<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase);

                // Replace all <br> tags with "\r"
                result = Regex.Replace(result, @"<( )*br( )*>", "\r", RegexOptions.IgnoreCase);

                // Replace all <li> tags with "\r"
                result = Regex.Replace(result, @"<( )*li( )*>", "\r", RegexOptions.IgnoreCase);

                // Replace all <div> tags with "\r\r"
                result = Regex.Replace(result, @"<( )*div([^>])*>", "\r\r", RegexOptions.IgnoreCase);

                // Replace all <tr> tags with "\r\r"
                result = Regex.Replace(result, @"<( )*tr([^>])*>", "\r\r", RegexOptions.IgnoreCase);

                // Replace all <p> tags with "\r\r"
                result = Regex.Replace(result, @"<( )*p([^>])*>", "\r\r", RegexOptions.IgnoreCase);

                // Remove all html tags (<>)
                result = Regex.Replace(result, @"<[^>]*>", string.Empty, RegexOptions.IgnoreCase);

                // Replace character entities
                result = Regex.Replace(result, @" ", " ", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&bull;", " * ", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&lsaquo;", "<", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&rsaquo;", ">", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&trade;", "(tm)", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&frasl;", "/", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&lt;", "<", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&gt;", ">", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&copy;", "(c)", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&reg;", "(r)", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"&(.{2,6});", string.Empty, RegexOptions.IgnoreCase);

                result = result.Replace("\n", "\r");

                result = Regex.Replace(result, @"(\r)( )+(\r)", "\r\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\t)", "\t\t", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\r)", "\t\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)( )+(\t)", "\r\t", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)(\t)+(\r)", "\r\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase);

                return result;
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, String.Format("StripHTML failed. {0}", ex.Message), false);
                return source;
            }
        }

        private void FillTabControl(DataInfo data, bool isNode)
        {
            Log(LogType.Trace, String.Format("FillTabControl Id=0x{0:X}; Views.Count={1}", data.Description.Id, data.Views.Count));
            lock (_syncObjFillTabControl)
            {
                Log(LogType.Trace, "Locked _syncObjFillTabControl");
                UGTabCtrl.Enabled = false;

                List<TabPage> pages = new List<TabPage>();

                var hotKeys = new UGHotKeys(MainFormHandle);

                hotKeys.UnregisterPreviewHotkeys();

                bool webBrowserDocumentCompletedNotTriggered = false;

                ClearAndHideControls();

                if (this._itemPreview != null)
                {
                    this.mPublisher.RemoveControl(this._itemPreview);
                    this._itemPreview.RemoveEventHandlers();
                    if (this._itemPreview.AttachmentsList.Count > 0)
                    {
                        this._itemPreview.AttachmentsList.Clear();
                    }
                    this._itemPreview = null;
                }

                UGTabCtrl.TabStop = isNode;

                List<Data> dataViews = SortDataViews(data.Views);
                
                bool showRtf = false;

                foreach (var val in dataViews)
                {
                    if (val.Type != ViewMode.Unknown)
                    {
                        string tabCaption;
                        if (isNode || (((this.ControlOwned != ControlOwned.Destination) && UGController.IsSqlDllInited)
                                       || (this.ControlOwned == ControlOwned.Destination && data.ObjectSource == ObjectSourcesTypes.PST)))
                        {
                            tabCaption = val.Caption;

                        }
                        else if (val.Type == ViewMode.Html || val.Type == ViewMode.RTFa || val.Type == ViewMode.RTFw ||
                                 val.Type == ViewMode.Property || !val.AvailableItem)
                        {
                            tabCaption = LordaRio.Resources.UGPreviewTab.PreviewTabCaption;
                        }
                        else
                        {
                            tabCaption = val.Caption;
                        }

                        page = new UGTabPage
                                   {
                                       Text = tabCaption,
                                       Name = val.Caption,
                                       BackColor = Colors.PreviewBackColor,
                                       TabStop = false,
                                       AutoScroll = false
                                   };

                        int hot_key = hotKeys.GetHotkeyFromString(page.Text);

                        if (val.Type == ViewMode.Image)
                        {
                            var fInfo = new System.IO.FileInfo(val.StringValue.TrimEnd('\0'));
                            if (fInfo.Length == 0)
                            {
                                val.Type = ViewMode.Html;
                                val.StringValue = "<html><body style=\"font-size: 0.8em;\"><center>Preview is not available</center></body></html>";
                            }
                        }

                        if (val.Type == ViewMode.Html)
                        {
                            if (!CommonUtils.CheckServerCoreOs())
                            {
                                var browser = this._htmlPreviewCtrl;
                                this._htmlPreviewControl = browser;
                                var str = val.StringValue;

                                if (isNode)
                                {
                                    Color previewBackColor = Colors.PreviewBackColor;
                                    string previewBackColorStr = ServiceClasses.Utils.GetHexColor(previewBackColor);
                                    var html
                                    = string.Format("<html><head>{0}{2}</head><body bgcolor=\"{3}\"><font face=\"Arial\">{1}</font></body></html>",
                                        LordaRio.Resources.Common.NodePreviewStyle,
                                        str,
                                        NoScrollScript,
                                        previewBackColorStr);
                                    InitializeBrowser(browser, html);
                                }
                                else
                                {
                                    InsertNoScrollScript(ref str);
                                    InsertCustomStyle(ref str);
                                    InitializeBrowser(browser, str);
                                }

                                browser.Visible = true;
                                webBrowserDocumentCompletedNotTriggered = true;

                                hotKeys.SetPreviewHotkey(HTML_TAB_ID, hot_key);

                                if (!isNode)
                                {
                                    browser.TabStop = true;
                                    this._itemPreview = GetPreviewHeader(data);
                                    this._itemPreview.AddBodyControl(browser);
                                    SetPreviewHeader(this._itemPreview, data);
                                    page.Controls.Add(_itemPreview);
                                }
                                else
                                {
                                    browser.TabStop = false;
                                    page.Controls.Add(browser);
                                    AddTransparentPanel(page);
                                }
                            }
                            else
                            {
                                Log(LogType.Trace, "HTML preview on ServerCore. Showing RTF...");
                                var control = new LordaRio.UI.Common.RichTextBox50W();
                                this._htmlPreviewControl = control;
                                Log(LogType.Trace, "Created RIchTextBox50W");

                                hotKeys.SetPreviewHotkey(HTML_TAB_ID, hot_key);

                                if (!isNode)
                                {
                                    this._itemPreview = GetPreviewHeader(data);
                                    Log(LogType.Trace, "Got preview header");
                                    if (ProductManager.ShowHtmlOnServerCore)
                                    {
                                        Log(LogType.Trace, "ShowHtmlOnServerCore");
                                        this._itemPreview.CanShowBody = true;
                                        var errStr = ProductManager.ReadResource("App/Strings/ItemPreview/ServerCoreHtmlWarning");
                                        this._itemPreview.SetErrorText(errStr);

                                        control.Font = new Font(control.Font.FontFamily, 11);
                                        control.DetectUrls = false;
                                        control.ReadOnly = true;
                                        control.BackColor = SystemColors.Window;
                                        control.Visible = true;
                                        control.BorderStyle = BorderStyle.None;

                                        var trippedText = this.StripHTML(val.StringValue);
                                        control.Text = trippedText;
                                    }
                                    else
                                    {
                                        this._itemPreview.CanShowBody = false;
                                        var errStr = ProductManager.ReadResource("App/Strings/ItemPreview/HtmlNotAvailable");
                                        this._itemPreview.SetErrorText(errStr);
                                    }
                                    this._itemPreview.AddBodyControl(control);
                                    SetPreviewHeader(this._itemPreview, data);
                                    page.Controls.Add(_itemPreview);
                                }
                                else
                                {
                                    control.Font = new Font(control.Font.FontFamily, 11);
                                    control.DetectUrls = false;
                                    control.ReadOnly = true;
                                    control.BackColor = SystemColors.Window;
                                    control.Visible = true;
                                    control.BorderStyle = BorderStyle.None;

                                    if (this.ControlOwned == ControlOwned.Destination)
                                    {
                                        control.AllowDrop = true;
                                        control.DragEnter += this.previewCtrl_DragEnter;
                                    }

                                    SetRtfTextFromHml(control, val.StringValue);

                                    page.Controls.Add(control);
                                    AddTransparentPanel(page);
                                }
                            }
                        }

                        if (val.Type == ViewMode.RTFa)
                        {
                            LordaRio.UI.Common.RichTextBox50W control = _rtfaPreviewCtrl;
                            control.BackColor = Colors.RtfPreviewBackColor;
                            control.ScrollBars = RichTextBoxScrollBars.Both;
                            control.WordWrap = false;

                            UnicodeEncoding encoding = new UnicodeEncoding();
                            control.Dock = DockStyle.None;
                            var decoder = new Base64Decoder(ASCIIEncoding.ASCII.GetString(encoding.GetBytes(val.StringValue)).ToCharArray());
                            byte[] rfBytes = decoder.GetDecoded();
                            var stream = new MemoryStream();
                            stream.Write(rfBytes, 0, rfBytes.Length);
                            stream.Position = 0;
                            control.LoadFile(stream, RichTextBoxStreamType.RichText);
                            stream.Close();
                            stream.Dispose();

                            control.Visible = true;
                            control.BorderStyle = BorderStyle.None;

                            hotKeys.SetPreviewHotkey(RTFA_TAB_ID, hot_key);

                            this._itemPreview = GetPreviewHeader(data);
                            this._itemPreview.AddBodyControl(control);
                            SetPreviewHeader(this._itemPreview, data);
                            page.Controls.Add(this._itemPreview);
                        }

                        if (val.Type == ViewMode.RTFw)
                        {
                            LordaRio.UI.Common.RichTextBox50W control = _rtfwPreviewCtrl;
                            control.BackColor = Colors.RtfPreviewBackColor;
                            control.ScrollBars = RichTextBoxScrollBars.Both;
                            control.WordWrap = false;
                            control.BorderStyle = BorderStyle.None;
                            control.Dock = DockStyle.None;
                            var decoder = new Base64Decoder(val.StringValue.ToCharArray());
                            byte[] bytes = decoder.GetDecoded();
                            var stream = new MemoryStream();
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Position = 0;
                            control.LoadFile(stream, RichTextBoxStreamType.RichText);
                            stream.Close();
                            stream.Dispose();

                            control.Visible = true;
                            hotKeys.SetPreviewHotkey(RTFW_TAB_ID, hot_key);

                            this._itemPreview = GetPreviewHeader(data);
                            this._itemPreview.AddBodyControl(control);
                            SetPreviewHeader(this._itemPreview, data);
                            page.Controls.Add(this._itemPreview);
                        }

                        if (val.Type == ViewMode.Property)
                        {
                            // Text property.
                            LordaRio.UI.Common.RichTextBox50W control = _textPreviewCtrl;
                            control.BackColor = Colors.RtfPreviewBackColor;
                            control.BorderStyle = BorderStyle.None;
                            control.ScrollBars = RichTextBoxScrollBars.Both;
                            control.Location = new Point(0, 0);
                            control.Text = System.Text.Encoding.Unicode.GetString(val.ByteValue);
                            control.DetectUrls = data.Views.Count != 1;
                            control.Visible = true;
                            hotKeys.SetPreviewHotkey(TEXT_TAB_ID, hot_key);
                            if (!isNode && UsePreviewHeader(data))
                            {
                                control.Dock = DockStyle.None;
                                this._itemPreview = GetPreviewHeader(data);
                                this._itemPreview.AddBodyControl(control);
                                SetPreviewHeader(this._itemPreview, data);
                                page.Controls.Add(this._itemPreview);
                            }
                            else
                            {
                                showRtf = true;
                                control.Dock = DockStyle.Fill;
                                page.Controls.Add(control);
                                this.SetCloseButtonVisibility(control, isNode);
                            }
                        }

                        

                        if (val.Type == ViewMode.Table)
                        {
                            var control = _tablePreviewCtrl;

                            // Add columns.
                            var c = val.Table.Columns.Count;

                            for (var i = 0; i < c; i++)
                            {
                                control.Columns.Add(val.Table.Columns[i]);
                            }

                            // Add items.
                            foreach (List<string> list in val.Table.Data)
                            {
                                var listItem = new ListViewItem();
                                for (var j = 0; j < c; j++)
                                {
                                    if (j == 0)
                                        listItem.SubItems[0].Text = list[j];
                                    else
                                        listItem.SubItems.Add(list[j]);
                                }

                                control.Items.Add(listItem);
                            }

                            page.Controls.Add(control);
                            control.Visible = true;
                            hotKeys.SetPreviewHotkey(TABLE_TAB_ID, hot_key);
                        }

                        if (val.Type == ViewMode.Attachment)
                        {
                            if (dataViews.Count > 2)
                                continue;

                            var control = this._filesPreviewCtrl;
                            control.View = View.LargeIcon;
                            control.SmallImageList.ImageSize = new Size(16, 16);
                            control.LargeImageList.ImageSize = new Size(32, 32);
                            control.Scrollable = true;

                            foreach (FileInfo f in val.Files)
                            {
                                var item = new ListViewItem(f.Name) { Tag = f };
                                var index = (int)f.Icon;
                                if (index == -20)
                                {
                                    // Icon is associated with file name.
                                    Icon icon = (TAFactory.IconPack.IconHelper.GetAssociatedFileIcon(f.Name, TAFactory.IconPack.IconFlags.Icon, false));
                                    if (icon != null)
                                    {
                                        control.SmallImageList.Images.Add(icon);
                                        control.LargeImageList.Images.Add(icon);
                                    }
                                    index = control.LargeImageList.Images.Count - 1;
                                }
                                item.ImageIndex = index;
                                control.Items.Add(item);
                            }

                            control.Height -= 17; // fix for view details.
                            control.Visible = true;
                            control.MouseMove += ItemsListView_MouseMove;

                            page.Controls.Add(control);
                            hotKeys.SetPreviewHotkey(ATTACH_TAB_ID, hot_key);
                        }

                        if (val.Type == ViewMode.Hex)
                        {
                            HexBox control = this._hexPreviewCtrl;
                            control.LineInfoForeColor = Color.LightGray;
                            control.LineInfoVisible = true;
                            control.VScrollBarVisible = true;
                            control.ByteProvider = new DynamicByteProvider(val.ByteValue);
                            control.Visible = true;
                            page.Controls.Add(control);

                            control.UpdatePositions();
                            hotKeys.SetPreviewHotkey(HEX_TAB_ID, hot_key);
                        }

                        if (val.Type == ViewMode.Image)
                        {
                            var control = this.mImage;
                            var path = val.StringValue.TrimEnd('\0');
                            try
                            {
                                control.OpenImage(path);
                            }
                            catch (Exception ex)
                            {
                                val.Type = ViewMode.Html;
                                val.StringValue = "<html><body style=\"font-size: 0.8em;\"><center>Preview is not available</center></body></html>";
                                _htmlPreviewCtrl.DocumentText = val.StringValue;
                                this._htmlPreviewCtrl.Visible = true;
                                this.page.Controls.Add(this._htmlPreviewCtrl);
                                webBrowserDocumentCompletedNotTriggered = true;
                                pages.Add(page);
                                _mViews.Add(val.Type);
                                hotKeys.SetPreviewHotkey(HTML_TAB_ID, hot_key);
                                Log(LogType.Error, "Unable to load image preview " + ex.Message + ex.StackTrace);
                                continue;
                            }
                            control.Visible = true;
                            page.Controls.Add(control);
                            hotKeys.SetPreviewHotkey(IMAGE_TAB_ID, hot_key);
                        }

                        if (val.Type == ViewMode.None)
                        {
                            this._itemPreview = GetPreviewHeader(data);
                            this._itemPreview.CanShowBody = false;
                            this._itemPreview.SetErrorText(this._itemPreview.ErrorTextMsg);
                            this._itemPreview.AddBodyControl(new LordaRio.UI.Common.RichTextBox50W());
                            SetPreviewHeader(this._itemPreview, data, false);
                            page.Controls.Add(this._itemPreview);
                        }

                        page.Padding = new Padding(0, 0, 0, 0);
                        pages.Add(page);
                        _mViews.Add(val.Type);
                    }
                }

                ClearningTabPages = true;

                Control ctrl = UGController.GetFocusedControl();

                UGTabCtrl.TabPages.Clear();

                ClearningTabPages = false;


                pages.Reverse();

                UGTabCtrl.TabPages.AddRange(pages.ToArray());

                if (UGTabCtrl.TabPages.Count > 0 && UGTabCtrl.TabPages[0].Controls.Count > 0)
                {
                    UGTabCtrl.TabPages[0].Controls[0].Size = UGTabCtrl.TabPages[0].Size;
                }

                if (showRtf)
                {
                    _textPreviewCtrl.ScrollBars = RichTextBoxScrollBars.None;
                    _textPreviewCtrl.ScrollBars = RichTextBoxScrollBars.Both;
                }

                if (_mShowByIndex && UGTabCtrl.TabPages.Count > _mLastIndex)
                {
                    UGTabCtrl.SelectTab(UGTabCtrl.TabPages[_mLastIndex]);
                }

                if (!webBrowserDocumentCompletedNotTriggered)
                {
                    UGTabCtrl.Enabled = true;
                }

                SetActiveControl(ctrl);

                var highlightedTabPage = mPublisher.Request(UGCommand.GetCurrentTabPage, null, "");

                if(highlightedTabPage != null && this._mCurObj != null && this._mCurObj.Type != 0)
                {
                    var tempTabPage = (TabPage) highlightedTabPage;
                    var tag = tempTabPage.Tag as FindQuery;
                    if (tag != null)
                    {
                        for (var i = 0; i < tag.FindFields.Count; i++)
                        {
                            if (tag.FindFields[i].FieldName == "HaveWords" && tag.FindFields[i].FindString.Contains("has:"))
                            {
                                tag.FindFields[i].FindString = Regex.Replace(tag.FindFields[i].FindString, @"\bhas:\w+\b", string.Empty, RegexOptions.IgnoreCase).Trim();
                                break;
                            }
                        }
                        var findQuery = new FindQuery { FindIn = new List<ObjId>() { _mCurObj}, DateOrder = tag.DateOrder, FindFields = tag.FindFields, FindWholeWords = tag.FindWholeWords};

                        var findQuery2 = (FindQuery)mPublisher.Request(UGCommand.CreateSearchQueryForDll, findQuery, "");
                        mPublisher.GetHighlightedWords(findQuery2, ObjectSourcesTypes.None);
                    }
                }
    
            }
            Log(LogType.Trace, "FillTabControl end");
        }

        private void HighlightFoundWordsInControls(HighlightedWords data)
        {
            try
            {
                if (_itemPreview == null || _mViewedObj == null)
                {
                    return;
                }
                if (data != null)
                {
                    FoundInParts foundInParts = (FoundInParts)data.ResultsFoundIn;

                    if ((foundInParts & FoundInParts.InSent) > 0) // FoundInSent
                    {
                        List<String> foundInSent = data.FoundInSent;
                        if (foundInSent != null && _itemPreview.Header != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Header, foundInSent, System.Drawing.Color.Yellow,
                                                            "tDateValue");
                        }
                    }
                    if ((foundInParts & FoundInParts.InFrom) > 0) // FoundInFrom
                    {
                        List<String> foundInFrom = data.FoundInFrom;
                        if (foundInFrom != null && _itemPreview.Header != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Header, foundInFrom, System.Drawing.Color.Yellow,
                                                        "tFrom");
                        }
                    }
                    if ((foundInParts & FoundInParts.InTo) > 0) // FoundInTo
                    {
                        List<String> foundInTo = data.FoundInTo;
                        if (foundInTo != null && _itemPreview.Header != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Header, foundInTo, System.Drawing.Color.Yellow,
                                                        "tToList");
                        }
                    }
                    if ((foundInParts & FoundInParts.InCc) > 0) // FoundInCc
                    {
                        List<String> foundInCc = data.FoundInCc;
                        if (foundInCc != null && _itemPreview.Header != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Header, foundInCc, System.Drawing.Color.Yellow,
                                                        "tCcList");
                        }
                    }
                    if ((foundInParts & FoundInParts.InBcc) > 0) // FoundInBcc
                    {
                        List<String> foundInBcc = data.FoundInBcc;
                        if (foundInBcc != null && _itemPreview.Header != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Header, foundInBcc, System.Drawing.Color.Yellow,
                                                        "tBccList");
                        }
                    }
                    if ((foundInParts & FoundInParts.InSubject) > 0) // FoundInSubject
                    {
                        List<String> foundInSubject = data.FoundInSubject;
                        if (foundInSubject != null && _itemPreview.Subject != null)
                        {
                            this.HighlightTextInControl(_itemPreview.Subject, foundInSubject, System.Drawing.Color.Yellow);
                        }
                    }
                    if ((foundInParts & FoundInParts.InAttach) > 0 && _itemPreview.AttachmentsGrid != null && _itemPreview.AttachmentsGrid.CellsCols != 0 && _itemPreview.AttachmentsGrid.CellsRows != 0)
                    {
                        _itemPreview.AttachmentsGrid[0, 0].VisualModel.BackColor = System.Drawing.Color.Yellow;
                        _itemPreview.AttachmentsGrid[0, 0].Invalidate();
                    }
                    if ((foundInParts & FoundInParts.InAttachName) > 0) // FoundInAttachName
                    {
                        List<String> foundInAttachName = data.FoundInAttachName;
                        if (foundInAttachName != null && _itemPreview.AttachmentsGrid != null)
                        {
                            this.HighlightTextInControl(_itemPreview.AttachmentsGrid, foundInAttachName, System.Drawing.Color.Yellow);
                        }
                    }
                    if ((foundInParts & FoundInParts.InBody) > 0) // FoundInBody
                    {
                        List<String> foundInBody = data.FoundInBody;
                        if (foundInBody != null && _itemPreview._bodyControl != null)
                        {
                            this.HighlightTextInControl(_itemPreview._bodyControl, foundInBody, System.Drawing.Color.Yellow);
                        }
                    }
                    if ((foundInParts & FoundInParts.InProperties) > 0) // FoundInProperties
                    {
                        List<String> foundInProperties = data.FoundInProperties;
                        if (foundInProperties != null && _tablePreviewCtrl != null)
                        {
                            this.HighlightTextInControl(_tablePreviewCtrl, foundInProperties, System.Drawing.Color.Yellow);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Error highlight text: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void HighlightTextInControl(Control ctrl, IEnumerable<string> words, Color color, string controlName = "")
        {
            try
            {

                if (ctrl == null || words == null)
                {
                    return;
                }
                if (ctrl is WebBrowser)
                {
                    WebBrowser browser = (WebBrowser)ctrl;
                    if (browser.Document != null)
                    {
                        string html = browser.DocumentText;
                        string highlightStartTag = String.Format("<span style='background-color: rgb({0}, {1}, {2});'>", color.R, color.G, color.B);
                        string highlightEndTag = "</span>";
                        string cleanPattern = Regex.Escape(highlightStartTag) + "(.*?)" + Regex.Escape(highlightEndTag);
                        html = Regex.Replace(html, cleanPattern, "$1");
                        foreach (string word in words)
                        {
                            if (!String.IsNullOrEmpty(word))
                            {
                                List<Range> fontRanges = new List<Range>();
                                string fontPattern = string.Format("<[^>]*{0}[^<]*>", Regex.Escape(word));
                                MatchCollection lstFonts = Regex.Matches(html, fontPattern, RegexOptions.IgnoreCase);
                                foreach (Match fontMatch in lstFonts)
                                {
                                    fontRanges.Add(new Range(fontMatch.Index, fontMatch.Index + fontMatch.Value.Length));
                                }
                                int indexLength = 0;
                                string bodyPattern = string.Format(@"((^|[ \/\(\)\[\]!\?,#']*|&)({0})(^|[ \/\(\)\[\]!\?,#']*|&))", Regex.Escape(word));
                                MatchCollection lstOccurences = Regex.Matches(html, bodyPattern, RegexOptions.IgnoreCase);
                                foreach (Match match in lstOccurences)
                                {
                                    var insideFont = false;
                                    foreach (Range range in fontRanges)
                                    {
                                        if (match.Groups[3].Index >= range.Start && match.Groups[3].Index <= range.End)
                                        {
                                            insideFont = true;
                                            break;
                                        }
                                    }
                                    if (!insideFont)
                                    {
                                        string textToInsert = string.Format("<span style='background-color: rgb({0}, {1}, {2});'>" + match.Groups[3].Value + "</span>", color.R, color.G, color.B);
                                        html = html.Insert(indexLength + match.Groups[3].Index, textToInsert);
                                        html = html.Remove(indexLength + match.Groups[3].Index + textToInsert.Length, match.Groups[3].Value.Length);
                                        indexLength += textToInsert.Length - match.Groups[3].Value.Length;
                                    }
                                }
                            }
                        }
                        browser.Document.OpenNew(false);
                        browser.Document.Write(html);
                        browser.DocumentText = html;
                    }
                }
                else if (ctrl is RichTextBox)
                {
                    RichTextBox rtbControl = (RichTextBox)ctrl;


                    var extTextbox = default(AutoEllipsis.TextBoxEllipsis);


                    if (ctrl is AutoEllipsis.TextBoxEllipsis)
                    {
                        extTextbox = (AutoEllipsis.TextBoxEllipsis)ctrl;
                        extTextbox.HighlightedColor = color;
                    }

                    if (extTextbox != null)
                    {
                        extTextbox.HighlightedWords.Clear();
                    }

                    rtbControl.SelectAll();
                    rtbControl.SelectionBackColor = System.Drawing.Color.White;
                    foreach (string word in words)
                    {
                        if (!String.IsNullOrEmpty(word))
                        {
                            if (extTextbox != null)
                            {
                                extTextbox.HighlightedWords.Add(word);
                            }

                            var regExp = new Regex(String.Format(@"((^|[ \/\(\)\[\]!\?,#']*|&)({0})(^|[ \/\(\)\[\]!\?,#']*|&))", Regex.Escape(word)), RegexOptions.IgnoreCase);
                            MatchCollection matches = regExp.Matches(rtbControl.Text);

                            foreach (Match match in matches)
                            {
                                Group group = match.Groups[3];
                                rtbControl.Find(group.Value, group.Index, group.Index + group.Length, RichTextBoxFinds.None);
                                rtbControl.SelectionBackColor = color;
                            }
                        }
                    }
                    rtbControl.DeselectAll();

                }
                else if (ctrl is ListView)
                {
                    ListView listViewControl = (ListView)ctrl;
                    foreach (string word in words)
                    {
                        if (!String.IsNullOrEmpty(word))
                        {
                            foreach (ListViewItem item in listViewControl.Items)
                            {
                                ListViewItem.ListViewSubItem subItem = item.SubItems[1];
                                if (Regex.IsMatch(subItem.Text, String.Format(@"((^|[ \/\(\)\[\]!\?,#']*|&)({0})(^|[ \/\(\)\[\]!\?,#']*|&))", Regex.Escape(word)), RegexOptions.IgnoreCase))
                                {
                                    subItem.BackColor = color;
                                    item.UseItemStyleForSubItems = false;
                                }
                            }
                        }
                    }
                }
                else if (ctrl is SourceGrid2.Grid)
                {
                    SourceGrid2.Grid grid = (SourceGrid2.Grid)ctrl;
                    for (int i = 1; i < grid.RowsCount; i++)
                    {
                        foreach (string word in words)
                        {
                            if (grid[i, 0] != null)
                            {
                                grid[i, 0].VisualModel.BackColor = System.Drawing.Color.White;
                                grid[i, 0].Invalidate();
                                if (!String.IsNullOrEmpty(word) && Regex.IsMatch(grid[i, 0].DisplayText, String.Format(@"((^|[ \/\(\)\[\]!\?,#']*|&)({0})(^|[ \/\(\)\[\]!\?,#']*|&))", Regex.Escape(word)), RegexOptions.IgnoreCase))
                                {
                                    grid[i, 0].VisualModel.BackColor = color;
                                    grid[i, 0].Invalidate();
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (ctrl is Panel)
                {
                    Panel panel = (Panel)ctrl;
                    foreach (Control item in panel.Controls)
                    {
                        if (String.IsNullOrEmpty(controlName) || controlName.Equals(item.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            HighlightTextInControl(item, words, color, controlName);
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Error highlight text: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void SetActiveControl(Control ctrl)
        {
            if ((ctrl != null) && !(ctrl is UGProgressDialog) && !(ctrl.Parent is UGProgressDialog) && (mPublisher != null))
            {
                try
                {
                    mPublisher.Notify(UGCommand.SetPreventShowSearchFlag, true);
                    mPublisher.Notify(UGCommand.SetActiveControl, ctrl);
                    mPublisher.Notify(UGCommand.SetPreventShowSearchFlag, false);
                }
                catch (ArgumentException) { }
            }
        }

        private void InitializeBrowser(UGWebBrowser browser, string html)
        {
            RemoveCommentsFromHtml(ref html);
            UGTabCtrl.Enabled = false;
            browser.Navigate("about:blank");
            browser.Document.OpenNew(false);
            
            browser.Document.Write(html);

            browser.DocumentText = html;
        }

        /// <summary>
        /// Removes comments from HTML
        /// </summary>
        private void RemoveCommentsFromHtml(ref string html)
        {
            try
            {
                html = Regex.Replace(html, "<!--.*?-->", "", RegexOptions.Singleline);
            }
            catch (Exception exc)
            {
                Log(LogType.Warning, "Error RemoveCommentFromHtml: " + exc.Message);
            }
        }

        private UGItemPreview GetPreviewHeader(DataInfo data)
        {
            UGItemPreview header = new UGItemPreview(this.mPublisher, this.ControlOwned)
                                       {
                                           CurrentObjId = this._mCurObj,
                                           Dock = DockStyle.None,
                                           Anchor =
                                               ((AnchorStyles)
                                                (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) |
                                                 AnchorStyles.Right))
                                       };
            header.LoadAttachments(data);
            header.TabIndex = 0;
            return header;
        }

        private void SetPreviewHeader(UGItemPreview header, DataInfo data, bool availableItem = true)
        {
            if (header == null)
                return;

            foreach (var val in data.Views)
            {
                if (val.Type == ViewMode.Table || !availableItem)
                {
                    var table = val.Table;
                    bool clientSubmitTime = false;
                    foreach (List<string> list in table.Data)
                    {
                        switch (list[0])
                        {
                            case "Subject":
                                header.SetSubject(list[1]);
                                break;
                            case "From":
                                header.SetFrom(list[1]);
                                break;
                            case "MIME To":
                                header.SetTo(list[1]);
                                break;
                            case "ClientSubmitTime":
                                clientSubmitTime = true;
                                header.SetDate(list[1]);
                                break;
                            case "MIME Cc":
                                header.SetCc(list[1]);
                                break;
                            case "MIME Bcc":
                                header.SetBcc(list[1]);
                                break;
                        }
                    }
                    if (!clientSubmitTime)
                        header.SetNoneDate();
                    break;
                }
            }
        }

        private void ItemsListView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.None)
                {
                    return;
                }
                Log(LogType.Trace, "MouseMove");
                List<FileInfo> attachments = new List<FileInfo>();
                foreach (ListViewItem item in ((ListView)sender).SelectedItems)
                {
                    if (item.Tag != null)
                    {
                        FileInfo fileInfo = item.Tag as FileInfo;
                        if (fileInfo != null)
                        {
                            attachments.Add(fileInfo);
                        }
                    }
                }
                DoDragDropAttachments(attachments);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "ItemsListView_MouseMove Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Starts dragging the given attachments as a list of virtual files.
        /// </summary>
        private void DoDragDropAttachments(List<FileInfo> attachments)
        {
            try
            {
                if (attachments == null || attachments.Count == 0)
                {
                    return;
                }

                int i = 0;
                var inputVal = new DataObjectEx.DragFileInfo[attachments.Count];

                foreach (var fileInfo in attachments)
                {
                    byte[] attachmentBytes = fileInfo.Body ?? new byte[0];
                    inputVal[i++] = new DataObjectEx.DragFileInfo(fileInfo.Name, attachmentBytes);
                }

                var data = new DataObjectEx();

                data.SetFileList(inputVal);

                DoDragDrop(data, DragDropEffects.All);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "DoDragDropAttachments Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private List<Data> SortDataViews(List<Data> originalViews)
        {
            var list = new List<Data>();

            bool hasHtml = false;

            foreach (var d in originalViews)
            {
                if (d.Type == ViewMode.Html && !CommonUtils.CheckServerCoreOs())
                {
                    list.Add(d);
                    hasHtml = true;
                    break;
                }
            }

            if (!hasHtml)
            {
                foreach (var d in originalViews)
                {
                    if (d.Type == ViewMode.RTFa || d.Type == ViewMode.RTFw)
                    {
                        list.Add(d);
                        hasHtml = true;
                        break;
                    }
                }
            }

            if (!hasHtml)
            {
                foreach (var d in originalViews)
                {
                    if (d.Type == ViewMode.Property)
                    {
                        list.Add(d);
                        hasHtml = true;
                        break;
                    }
                }
            }

            if (CommonUtils.CheckServerCoreOs() && !hasHtml)
            {
                foreach (var d in originalViews)
                {
                    if (d.Type == ViewMode.Html)
                    {
                        list.Add(d);
                        hasHtml = true;
                        break;
                    }
                }
            }

            foreach (var d in originalViews)
            {
                if (d.Type == ViewMode.None && !hasHtml && !d.AvailableItem)
                {
                    list.Add(d);
                    break;
                }
            }

            foreach (var d in originalViews)
            {
                if (d.Type == ViewMode.Attachment)
                {
                    list.Add(d);
                }
            }

            foreach (var d in originalViews)
            {
                if (d.Type == ViewMode.Table)
                {
                    list.Add(d);
                }
            }

            foreach (var d in originalViews)
            {
                if (d.Type == ViewMode.Hex || d.Type == ViewMode.Image)
                {
                    list.Add(d);
                }
            }
            list.Reverse();
            return list;
        }

        public UGTabControl GetTabControl()
        {
            return this.UGTabCtrl;
        }

        public void ActivateTab(int tabId)
        {
            switch (tabId)
            {
                case TABLE_TAB_ID: //Table
                    ActivateTab(_tablePreviewCtrl);
                    break;

                case ATTACH_TAB_ID:
                    ActivateTab(_filesPreviewCtrl);
                    break;

                case HEX_TAB_ID:
                    ActivateTab(_hexPreviewCtrl);
                    break;

                case HTML_TAB_ID: //Html
                    if (!ActivatePreviewTab())
                        ActivateTab(_htmlPreviewControl);
                    break;

                case IMAGE_TAB_ID:
                    ActivateTab(mImage);
                    break;

                case RTFA_TAB_ID: //RTFa
                    if (!ActivatePreviewTab())
                        ActivateTab(_rtfaPreviewCtrl);
                    break;

                case RTFW_TAB_ID: //RTFw
                    if (!ActivatePreviewTab())
                        ActivateTab(_rtfwPreviewCtrl);
                    break;

                case TEXT_TAB_ID: //Text
                case 1150:
                    if (!ActivatePreviewTab())
                        ActivateTab(_textPreviewCtrl);
                    break;
            }
        }

        private void ActivateTab(Control pageCtrl)
        {
            if (pageCtrl == null)
            {
                return;
            }
            foreach (TabPage page in UGTabCtrl.TabPages)
            {
                foreach (Control ctrl in page.Controls)
                {
                    if (ctrl == pageCtrl)
                    {
                        UGTabCtrl.SelectedTab = page;
                        pageCtrl.Focus();
                        var list = ctrl as ListView;
                        if (list != null && list.Items.Count > 0)
                        {
                            if (list.SelectedItems.Count == 0)
                            {
                                list.Items[0].Selected = true;
                            }
                            list.Focus();
                        }
                        return;
                    }
                }
            }
        }

        private bool ActivatePreviewTab()
        {
            foreach (TabPage page in UGTabCtrl.TabPages)
            {
                foreach (Control ctrl in page.Controls)
                {
                    if (ctrl.GetType() == typeof(UGItemPreview))
                    {
                        var itemPreview = (UGItemPreview)ctrl;
                        UGTabCtrl.SelectedTab = page;
                        itemPreview.FocusBodyControl();
                        return true;
                    }
                }
            }
            return false;
        }

        private void UpdateControlPosition(TabPage page)
        {
            if (page == null || page.Controls.Count == 0)
            {
                return;
            }
            foreach (Control ctrl in page.Controls)
            {
                var listView = ctrl as ListView;
                if (listView != null)
                {
                    var x = -1;
                    var j = 1;
                    
                    
                    if (Program.DpiX == 144f)
                    {
                        x = 0;
                        j = 0;
                    }
                    listView.Location = new Point(x, -1);
                    listView.Size = new Size(page.Width + j, page.Height + 2);
                    listView.BorderStyle = BorderStyle.None;
                    foreach (ColumnHeader column in listView.Columns)
                    {
                        column.Width = (listView.Width - 20) / listView.Columns.Count;
                    }
                }
                var browser = ctrl as UGWebBrowser;
                if (browser != null)
                {
                    browser.Dock = DockStyle.Fill;
                }
            }
        }

        private void OpenAttachFile(string filename)
        {
            Log(LogType.Trace, "OpenAttach " + filename);

            Process.Start(filename);
        }

        private void HtmlPreviewCtrlNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                if (e.Url.Scheme == "about" && e.Url.LocalPath == "blank")
                {
                    return;
                }

                string str = e.Url.AbsolutePath.Replace("\"", "");
                if (str.Contains("refresh_search_results"))
                {
                    mPublisher.Notify(UGCommand.DisableMessage, NotificationMessage.MessageId.SearchInProgress);
                    mPublisher.Notify(UGCommand.RefreshSearch, ControlOwned);
                    e.Cancel = true;
                    return;
                }
                e.Cancel = true;
                if (!IsWebLink(e.Url))
                {
                    Log(LogType.Trace, "Navigation ignored: " + e.Url.Scheme);
                    return;
                }
                Process.Start(e.Url.AbsoluteUri);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Preview_m_web_Navigating Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void TextPreviewCtrlLinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                Log(LogType.Trace, "TextPreviewCtrlLinkClicked " + e.LinkText);
                Uri uri;
                if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri))
                {
                    Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + e.LinkText, UriKind.Absolute, out uri);
                }
                if (!IsWebLink(uri))
                {
                    return;
                }
                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Preview_m_text_LinkClicked: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private static bool IsWebLink(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ||
                    uri.Scheme == Uri.UriSchemeMailto);
        }

        private void ItemFileActivate(object sender, EventArgs e)
        {
            try
            {
                var ctrl = sender as ListView;
                var item = ctrl.FocusedItem;

                if (item.Tag != null)
                {
                    var fileInfo = item.Tag as FileInfo;
                    if (fileInfo != null)
                    {
                        OpenAttach(fileInfo);
                    }
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewItemFileActivate: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void OpenAttach(FileInfo fileInfo)
        {
            try
            {
                Log(LogType.Trace, "OpenAttach: " + fileInfo);


                var f = fileInfo;

                if (UGItemPreview.IsEmbeddedAttach(fileInfo) || UGItemPreview.IsOleAttach(fileInfo))
                    return;


                var attachmentBytes = f.Body ?? new byte[0];
                string fileName = CommonUtils.GetValidFileName(fileInfo.Name);

                if (string.IsNullOrEmpty(fileName))
                    return;

                Directory.CreateDirectory(_tempPath);
                var fileAlreadyOpened = false;
                string filePath = this._tempPath + fileName;
                if (File.Exists(filePath))
                {
                    if (CheckAttach(filePath, attachmentBytes))
                    {
                        fileAlreadyOpened = true;
                        OpenAttachFile(filePath);
                    }
                }
                if (!fileAlreadyOpened)
                {
                    int i = 2;
                    do
                    {
                        bool hasException = false;
                        try
                        {
                            using (var objProcessPSI = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                objProcessPSI.Write(attachmentBytes, 0, attachmentBytes.Length);
                                objProcessPSI.Close();
                            }
                        }
                        catch
                        {
                            hasException = true;
                            Log(LogType.Error, "WriteAttachError " + filePath);
                        }
                        if (!hasException)
                        {
                            this._mAttachFiles.Add(filePath);

                            OpenAttachFile(filePath);
                            return;
                        }
                        string dirPath = Path.GetFileNameWithoutExtension(fileName) + string.Format(" ({0})", i++) + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(this._tempPath + dirPath))
                        {
                            Directory.CreateDirectory(this._tempPath + dirPath);
                        }

                        filePath = this._tempPath + dirPath + fileName;
                    } while (!CheckAttach(filePath, attachmentBytes));
                    OpenAttachFile(filePath);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "OpenAttach: " + exc.Message + " " + exc.StackTrace);
            }
        }



        private bool CheckAttach(string filePath, byte[] atfileBody)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return false;
                }
                using (FileStream objFileStream = File.OpenRead(filePath))
                {
                    var contentsOfAttachFile = new byte[objFileStream.Length];
                    objFileStream.Read(contentsOfAttachFile, 0, Convert.ToInt32(objFileStream.Length));
                    return ByteArraysEqual(contentsOfAttachFile, atfileBody);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CheckAttach error: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        public bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == b2) return true;
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i]) return false;
            }
            return true;
        }

        private void KeyFileUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Return)
                {
                    ItemFileActivate(sender, null);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewKeyFileUp: " + exc.Message + " " + exc.StackTrace);
            }
        }
        private void ClearAndHideControls()
        {
            if (!CommonUtils.CheckServerCoreOs())
            {
                _htmlPreviewCtrl.Visible = false;
                _htmlPreviewCtrl.Size = new Size(1, 1);
            }

            _rtfwPreviewCtrl.Text = "";
            _rtfwPreviewCtrl.Visible = false;
            _rtfwPreviewCtrl.Size = new Size(1, 1);

            _rtfaPreviewCtrl.Text = "";
            _rtfaPreviewCtrl.Visible = false;
            _rtfaPreviewCtrl.Size = new Size(1, 1);

            _textPreviewCtrl.Text = "";
            _textPreviewCtrl.Visible = false;
            _textPreviewCtrl.Size = new Size(1, 1);

            _tablePreviewCtrl.Clear();
            _tablePreviewCtrl.Visible = false;

            _filesPreviewCtrl.Clear();
            _filesPreviewCtrl.Visible = false;

            this._hexPreviewCtrl.Visible = false;
            this._hexPreviewCtrl.ByteProvider = null;

            mImage.Clear();
            mImage.Visible = false;
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                if (ControlOwned.ToString() != toElement && !String.IsNullOrEmpty(toElement))
                    return;
                switch (command)
                {
                    case UGCommand.ClearCtrl:
                        var name = (string)obj;
                        if (string.IsNullOrEmpty(name) || string.Equals(name, ContainerName))
                        {
                            if (!this.IsDisposed && this.IsHandleCreated)
                            {
                                EmptyDel function = delegate
                                                               {
                                           _mViewedObj = null;
                                           _mCurObj = null;
                                           this.PreviewLabel.Visible = false;
                                           UGTabCtrl.Enabled = false;
                                           var ctrl = UGController.GetFocusedControl();
                                           UGTabCtrl.TabPages.Clear();
                                           SetActiveControl(ctrl);
                                           UGTabCtrl.Enabled = true;
                                                               
                                           ClearAndHideControls();
                                       };

                                if (this.InvokeRequired)
                                {
                                    this.Invoke(function);
                                }
                                else
                                {
                                    function();
                                }
                            }
                        }
                        break;

                    case UGCommand.SetImageList:
                        EmptyDel function1 = delegate
                                                  {
                                  UGTabCtrl.ImageList = new ImageList
                                                            {
                                                                ColorDepth = ColorDepth.Depth32Bit
                                                            };
                                  _filesPreviewCtrl.LargeImageList = new ImageList
                                                                         {
                                                                             ImageSize = new Size(32, 32),
                                                                             ColorDepth = ColorDepth.Depth32Bit
                                                                         };
                                  foreach (Image im in ((ImageList)obj).Images)
                                  {
                                      UGTabCtrl.ImageList.Images.Add(im);
                                      _filesPreviewCtrl.LargeImageList.Images.Add(im);
                                  }
                                  _filesPreviewCtrl.SmallImageList = _filesPreviewCtrl.LargeImageList;
                              };
                        if (this.InvokeRequired)
                        {
                            this.Invoke(function1);
                        }
                        else
                            function1();
                        break;

                    case UGCommand.GettingPreviewNode:
                        {
                            var objId = (ObjId)obj;
                            lock(UGTabCtrl)
                            {
                                if ((objId != _mCurObj))
                                {
                                    PreviewLabel.Text = PendingNodeText;
                                    GettingPreviewPreparation(objId, true);
                                }
                            }
                        }
                        break;

                    case UGCommand.RequestItemPreview:
                        {
                            lock (UGTabCtrl)
                            {
                                ThreadStart th = null;
                                if (obj == null)
                                {
                                    return;
                                }
                                var itemInfo = (ItemInfo) obj;

                                if (itemInfo.Description.obj_id != _mCurObj)
                                {
                                    PreviewLabel.Text = PendingItemText;
                                    GettingPreviewPreparation(itemInfo.Description.obj_id, false);
                                }
                                // Delete indexes of processed ITEMs of Search result.
                                var bytes =
                                    new IdSubId(itemInfo.Description.obj_id.Id, itemInfo.Description.obj_id.SubId);
                                if (mPublisher.PelnerixSearchList.ContainsKey(bytes))
                                {
                                    mPublisher.PelnerixSearchList.Remove(bytes);
                                }
                                // Add indexes of ITEMs which was getting risk to go to
                                // "for waiting" list.
                                if (WorkspaceId > 0)
                                {
                                    mPublisher.PelnerixSearchList.Add(bytes, ControlOwned);
                                }
                                if (_lastPreviewObjId != itemInfo.Description.obj_id)
                                {
                                    _lastRequestedItem = itemInfo.Description.obj_id;
                                    if (th == null)
                                    {
                                        th = delegate
                                                 {
                                                     Thread.Sleep(300);
                                                     if (itemInfo.Description.obj_id == _lastRequestedItem)
                                                     {
                                                         mPublisher.GetDataItem(itemInfo.Description.obj_id,
                                                                                itemInfo.ObjectSource);
                                                     }
                                                 };
                                    }
                                    var th2 = new Thread(th);
                                    th2.SetApartmentState(ApartmentState.STA);
                                    th2.IsBackground = true;
                                    th2.Start();
                                }
                                else
                                {
                                    var th2 = new Thread(ThreadProcShowLastPreview) {Name = "ThreadProcShowLastPreview"};
                                    th2.SetApartmentState(ApartmentState.STA);
                                    th2.Start(itemInfo.Description.obj_id);
                                }
                            }
                        }
                        break;

                    case UGCommand.RequestHighlightedWords:
                        if (obj != null)
                        {
                            var findQuery = (FindQuery)obj;
                            mPublisher.GetHighlightedWords(findQuery, ObjectSourcesTypes.None);
                        }
                        break;

                    case UGCommand.DspchNotifyGot:
                        {
                            var v = (Notify)obj;
                            if (v.Code == NotifyCode.IndexingStarted)
                            {
                                _mShowByIndex = true;
                            }
                            if (v.Code == NotifyCode.IndexingFinished)
                            {
                                _mShowByIndex = false;
                            }
                        }
                        break;

                    case UGCommand.SelectPreviewTabByIndex:
                        {
                            if (UGTabCtrl.Visible)
                            {
                                this.Focus();
                                UGTabCtrl.Focus();
                                var num = Convert.ToInt32(obj);
                                UGTabCtrl.ActivatePage(num);
                            }
                        }
                        break;

                    case UGCommand.SaveTreePreview:
                        _lastTreePreview = (ObjId)obj;
                        break;

                    case UGCommand.SetTreePreview:
                        var thread = new Thread(SetTreePreview) {IsBackground = true};
                        thread.Start();
                        break;

                    case UGCommand.RefreshRootNodePreview:
                        var currentNode =(UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());

                        var rootNode = (UGTreeNode)mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.ToString());

                        if (currentNode != null && rootNode != null && currentNode == rootNode)
                        {
                            _needRefreshPreview = true;
                            mPublisher.GetDataNode(rootNode.NodeInfo.Description, false, false,
                                                    ObjectSourcesTypes.None);
                        }
                        break;

                    case UGCommand.ShowPreview:
                        var data = (DataInfo) obj;

                        MethodInvoker invoker = delegate
                                                    {
                                                        this.UGTabCtrl.SelectedIndexChanged -=
                                                            this.SelectedIndexChanged;
                                                        FillTabControl(data,true);

                                                        foreach (TabPage page in UGTabCtrl.TabPages)
                                                        {
                                                            this.UpdateControlPosition(page);
                                                            if (page.Name == _lastTabPageName)
                                                            {
                                                                bool isItemFocus =
                                                                    (bool)
                                                                    mPublisher.Request(
                                                                        UGCommand.GetItemListFocus, null,
                                                                        ControlOwned.ToString());
                                                                UGTabCtrl.SelectedTab = page;
                                                                if (isItemFocus)
                                                                {
                                                                    mPublisher.Notify(UGCommand.SetItemListFocus, false,
                                                                                      ControlOwned.ToString());
                                                                }
                                                            }
                                                        }

                                                        UGTabCtrl.SelectedIndexChanged += SelectedIndexChanged;
                                                        this.PreviewLabel.Visible = false;
                                                        UGTabCtrl.Visible = true;
                                                    };

                        Invoke(invoker);
                        break;

                    case UGCommand.ClearCurrentPreviewId:
                        _mViewedObj = null;
                        break;

                    case UGCommand.SaveAttachments:
                        {
                            var attachments = (List<FileInfo>) obj;
                            SaveAttaches(attachments);
                        }
                        break;

                    case UGCommand.OpenAttachment:
                        OpenAttach((FileInfo)obj);
                        break;

                    case UGCommand.DoDragDropAttachments:
                        var attachmentsForDragDrop = (List<FileInfo>) obj;
                        DoDragDropAttachments(attachmentsForDragDrop);
                        break;

                    case UGCommand.SaveSelectedAttachments:
                        SaveAttaches(_filesPreviewCtrl);
                        break;

                    case UGCommand.SaveAllAttachments:
                        SaveAllAttaches(_filesPreviewCtrl);
                        break;

                    case UGCommand.ShowPreviewLable:
                        if (obj == null)
                        {
                            PreviewLabel.Visible = false;
                        }
                        else
                        {
                            PreviewLabel.Visible = true;
                            PreviewLabel.Text = (string) obj;
                        }
                        break;

                    case UGCommand.ClosePreview:
                        ClosePreview();
                        break;

                    case UGCommand.NeedRefreshPreview:
                        this._needRefreshPreview = true;
                        break;
                    default:
                        base.Notification(command, obj);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                if (!String.IsNullOrEmpty(toElement) && !ControlOwned.ToString().Equals(toElement))
                    return null;
                switch (command)
                {
                    case UGCommand.GetLastPreviewIsNode:
                        return this.LastPreviewIsNode;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }
        void ThreadProcShowLastPreview(object objId)
        {
            var objectId = (ObjId) objId;
            OnGotDataPreview(objectId, this._lastPreviewDataInfo, this.LastPreviewIsNode, ControlOwned.ToString());
        }


        private void SetTreePreview()
        {
            try
            {
                Log(LogType.Trace, "SetTreePreview Start");

                OnGotDataPreview(_lastTreePreview, _lastTreePreviewData, true, ControlOwned.ToString());

                Log(LogType.Trace, "SetTreePreview End");
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "Preview_SetTreePreviewThread Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void GettingPreviewPreparation(ObjId obj, bool isNode)
        {
            
            if (!isNode)
            {
                Notification(UGCommand.ShowCtrl, ContainerName, ControlOwned.ToString());
            }
            SuspendLayout();
            _mCurObj = obj;
            _mViewedObj = null;
            var num = UGTabCtrl.SelectedIndex;
            if (num != -1)
            {
                _mPrevIndex = num;
            }
            UGTabCtrl.Enabled = false;
            UGTabCtrl.Visible = false;
            ClearAndHideControls();
            this.PreviewLabel.Visible = true;
            ResumeLayout(false);
            PerformLayout();
        }

        private void UGPreviewTab_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                UGTabCtrl.Location = new Point(-2, -1);
                UGTabCtrl.Size = new Size(Width + 4, Height + 1);

                foreach (TabPage page in UGTabCtrl.TabPages)
                {
                    this.UpdateControlPosition(page);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "SizeChanged: " + exc.Message + " " + exc.StackTrace);
            }
        }

        public ListView GetListtab()
        {
            return this._tablePreviewCtrl;
        }

        public bool SelectFirstItem(ListView lv)
        {
            if (lv.Items.Count > 0)
            {
                foreach (ListViewItem item in lv.Items)
                {
                    if (item.Selected)
                    {
                        return false;
                    }
                }
                lv.Items[0].Selected = true;
                lv.Items[0].Focused = true;
                lv.Select();
                return true;
            }
            return false;
        }

        public void SetImageList(ImageList imList)
        {
            UGTabCtrl.ImageList = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit
            };
            this._filesPreviewCtrl.LargeImageList =
                new ImageList {ImageSize = new Size(32, 32), ColorDepth = ColorDepth.Depth32Bit};
            foreach (Image image in imList.Images)
            {
                UGTabCtrl.ImageList.Images.Add(image);
                this._filesPreviewCtrl.LargeImageList.Images.Add(image);
            }
            this._filesPreviewCtrl.SmallImageList = this._filesPreviewCtrl.LargeImageList;
        }

        private void tsmiCopyText_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Trace, "tsmiCopyText_Click");
                CopyText(((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewtsmiCopyText_Click: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void CopyText(Control sourceControl)
        {
            string textToCopy = string.Empty;
            var rtbControl = sourceControl as RichTextBox;
            if (rtbControl != null)
            {
                textToCopy = rtbControl.SelectedText;
            }
            var htmlControl = sourceControl as UGWebBrowser;
            if (htmlControl != null)
            {
                textToCopy = htmlControl.GetSelectedBrowserText();
            }
            var tableControl = sourceControl as UGListView;
            if (tableControl != null)
            {
                textToCopy = tableControl.GetSelectedText();
            }
            if (!String.IsNullOrEmpty(textToCopy))
            {
                try
                {
                    Clipboard.SetText(textToCopy);
                }
                catch { }
            }
        }

        private void tsmiCopyTable_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Trace, "tsmiCopyTable_Click");
                CopyTable(((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewtsmiCopyTable_Click: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void CopyTable(Control sourceControl)
        {
            var tableControl = sourceControl as UGListView;
            if (tableControl != null)
            {
                string textToCopy = tableControl.GetSelectedText();
                if (!String.IsNullOrEmpty(textToCopy))
                {
                    try
                    {
                        Clipboard.SetText(textToCopy);
                    }
                    catch { }
                }
            }
        }

        private void tsmiSaveAttach_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Trace, "tsmiSaveAttach_Click");
                SaveAttaches(((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl);
            }
            catch (Exception exc)
            {
                Log(LogType.Error, "PreviewtsmiSaveAttach_Click: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void SaveAttaches(Control sourceControl)
        {
            var listControl = sourceControl as UGListView;
            if (listControl != null)
            {
                List<FileInfo> attachments = new List<FileInfo>();
                foreach (ListViewItem item in listControl.SelectedItems)
                {
                    if (item.Tag != null)
                    {
                        FileInfo fileInfo = item.Tag as FileInfo;
                        if (fileInfo != null)
                        {
                            attachments.Add(fileInfo);
                        }
                    }
                }
                SaveAttaches(attachments);
            }
        }

        private void SaveAllAttaches(Control sourceControl)
        {
            var listControl = sourceControl as UGListView;
            if (listControl != null)
            {
                List<FileInfo> attachments = new List<FileInfo>();
                foreach (ListViewItem item in listControl.Items)
                {
                    if (item.Tag != null)
                    {
                        FileInfo fileInfo = item.Tag as FileInfo;
                        if (fileInfo != null)
                        {
                            attachments.Add(fileInfo);
                        }
                    }
                }
                SaveAttaches(attachments);
            }
        }

        private void SaveAttaches(List<FileInfo> attachments)
        {
            if (attachments == null || attachments.Count == 0)
            {
                Log(LogType.ErrorsOnly, "SaveAttaches failed. Attachment list is null or empty.");
                return;
            }
            if (mPublisher.CheckDemoLimitations())
            {
                return;
            }
            UGFolderBrowser folder
                = new UGFolderBrowser();
            string text = ProductManager.ReadResource("App/Strings/OpenFileDialog/AttachText");

            var outputFolder = folder.SelectFolder(LordaRio.Resources.FolderBrowser.SelectDestinationFolder, ProductManager.LastSaveDirectory, this.Handle, text,
                UGController.PstEncodings.None, true);
            if (outputFolder == null)
                return;
            int i = 0;
            var space_th = new Thread(delegate()
                        {
                            try
                            {
                                foreach (FileInfo fileInfo in attachments)
                                {
                                    if (UGItemPreview.IsEmbeddedAttach(fileInfo) ||
                                        UGItemPreview.IsOleAttach(fileInfo))
                                    {
                                        continue;
                                    }

                                    var attachName = CommonUtils.GetValidFileName(fileInfo.Name);
                                    var fileNameWithoutExt = Path.GetFileNameWithoutExtension(attachName);
                                    var fileNameExt = Path.GetExtension(attachName);
                                    var outputPath = Path.Combine(outputFolder, attachName);
                                    var duplicateCount = 0;
                                    while (File.Exists(outputPath))
                                    {
                                        duplicateCount++;
                                        outputPath = Path.Combine(outputFolder, string.Format("{0}({1}){2}", fileNameWithoutExt, duplicateCount, fileNameExt));
                                    }
                                    Log(LogType.Trace, "SaveAttach " + fileInfo.Name + " " + Path.Combine(outputFolder, outputPath));
                                    UGController.SaveAttachFile(fileInfo, outputPath, this.mPublisher);
                                    i++;
                                    this.mPublisher.SetStatus(StatusMessagePriority.MP_NORMAL,
                                                              ProductManager.ReadResource(
                                                                  "App/Strings/ProgressDialogStatuses/SavingFiles"), i,
                                                              attachments.Count,
                                                              false, ControlOwned.Main);
                                    if (attachments.Count == 1)
                                    {
                                        var notificationMsg =
                                            ProductManager.ReadResource(
                                                "App/Strings/NotificationPanelOperationMessages/SavedOneAttachMsgMask");
                                        var msg = string.Format(notificationMsg, attachName, outputPath);

                                        NotificationMessage nc = new NotificationMessage(NotificationMessage.MessageTypes.Info, msg, "");
                                        mPublisher.Notify(UGCommand.AddMessage,nc,"");
                                    }
                                }
                                if (attachments.Count > 1)
                                {
                                    var notificationMsg =
                                        ProductManager.ReadResource(
                                            "App/Strings/NotificationPanelOperationMessages/SavedManyAttachesMsgMask");
                                    var msg = string.Format(notificationMsg, attachments.Count, outputFolder);

                                    NotificationMessage nc = new NotificationMessage(NotificationMessage.MessageTypes.Info, msg, "");
                                    mPublisher.Notify(UGCommand.AddMessage, nc, "");
                                }
                                this.mPublisher.SetStatus(StatusMessagePriority.MP_NORMAL,
                                                              LordaRio.Resources.UGStatusBar.ReadyText,
                                                              -1,
                                                              -1,
                                                              false,
                                                              ControlOwned.Main);
                            }
                            catch (Exception exc)
                            {
                                Log(LogType.Error, "Preview_saveThread Error: " + exc.Message + " " + exc.StackTrace);
                            }
                        })
                                {Name = "SaveAttachThread", IsBackground = true};
            space_th.Start();
        }

        private void AddTransparentPanel(TabPage page)
        {
            try
            {
                if (!FromEs)
                    return;
                _transparentPanel = new TransparentPanel();
                page.Controls.Add(_transparentPanel);
                _transparentPanel.Dock = DockStyle.Fill;
                _transparentPanel.AllowDrop = true;
                _transparentPanel.DragEnter += Panel_DragEnter;
                _transparentPanel.DragLeave += Panel_DragLeave;
                _transparentPanel.MouseLeave += Panel_MouseLeave;
                _transparentPanel.DragDrop += Panel_DragDrop;
                _transparentPanel.SendToBack();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " AddTransparentPanel Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private TransparentPanel _transparentPanel;

        private void Panel_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (!FromEs)
                    return;

                UGTreeNode destinationNode = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());
                var listOfId = (List<ulong>)mPublisher.Request(UGCommand.GetTreeRootIdList, null, ControlOwned.ToString());
                var serverNodesIdList = (List<ulong>)mPublisher.Request(UGCommand.GetServerNodesIdList, null, ControlOwned.ToString());

                if (UGTreeControl.CanDropInNode(destinationNode, listOfId, serverNodesIdList, e.Data))
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " Panel_DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void Panel_DragLeave(object sender, EventArgs e)
        {
            try
            {
                if (_transparentPanel != null)
                    _transparentPanel.SendToBack();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " NodeTree_DragLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void previewCtrl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (_transparentPanel != null)
                    _transparentPanel.BringToFront();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " previewCtrl_DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void WebBrowser_DragOver(object sender, HtmlElementEventArgs e)
        {
            try
            {
                if (_transparentPanel != null)
                    _transparentPanel.BringToFront();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " WebBrowser_DragOver Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void Panel_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                if (_transparentPanel != null)
                    _transparentPanel.SendToBack();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " Panel_MouseLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void Panel_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (!FromEs)
                    return;
                mPublisher.Notify(UGCommand.DoDropInNode, e.Data, ControlOwned.ToString());
            }
            catch (Exception ex)
            {
                Log(LogType.Error, Name + " Panel_DragDrop Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void SaveSelectedAttachments()
        {
            try
            {
                mPublisher.Notify(UGCommand.SaveSelectedAttachments, null, ControlOwned.ToString());
            }
            catch (Exception exc)
            {
                Log(LogType.Error, Name + " SaveSelectedAttachments error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        public void SaveAllAttachments()
        {
            try
            {
                mPublisher.Notify(UGCommand.SaveAllAttachments, null, ControlOwned.ToString());
            }
            catch (Exception exc)
            {
                Log(LogType.Error, Name + " SaveAllAttachments error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void mSaveAllAttaches_Click(object sender, EventArgs e)
        {
            SaveAllAttaches(_filesPreviewCtrl);
        }

        public bool AvailableItem(UGListItem item)
        {
            foreach (var field in item.ItemInfo.Data)
            {
                if (field.Name == ProductManager.ReadResource("App/Strings/Columns/Column1") && UGController.UnavailableItemIconIndexes.Contains(((SimpleField)field).Icon))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets rtf text from hml.
        /// </summary>
        private void SetRtfTextFromHml(LordaRio.UI.Common.RichTextBox50W rtb, string htmlText)
        {

            htmlText = htmlText.Replace("<div>", Environment.NewLine);
            htmlText = htmlText.Replace("</div>", "");

            htmlText = htmlText.Replace("<br>", Environment.NewLine);
            htmlText = htmlText.Replace("<br/>", Environment.NewLine);

            htmlText = htmlText.TrimEnd(Environment.NewLine.ToCharArray());
            var firstHeaderIndex = htmlText.IndexOf("<h3>");
            var secondHeaderIndex = htmlText.IndexOf("</h3>");

            if (firstHeaderIndex != -1 && secondHeaderIndex != -1 && firstHeaderIndex < secondHeaderIndex)
            {
                var firstHeaderText = htmlText.Substring(firstHeaderIndex + "<h3>".Length, secondHeaderIndex - firstHeaderIndex - "<h3>".Length);
                rtb.AppendText(firstHeaderText, rtb.ForeColor, -1, false, true);
                rtb.AppendText(Environment.NewLine);

                var secondHeaderText = htmlText.Substring(secondHeaderIndex + "</h3>".Length);
                rtb.AppendText(secondHeaderText, rtb.ForeColor, -1, false, false);

                return;
            }

            htmlText = htmlText.Replace("<h3>", "");
            htmlText = htmlText.Replace("</h3>", Environment.NewLine);

            rtb.AppendText(htmlText);
        }

        private bool UsePreviewHeader(DataInfo data)
        {
            if ((int) this.ControlOwned >= 0)
                return ((int) UGController.InitedDll == 0) || (UGController.InitedDll == UGController.ProductsNames.Olr);
            if (ControlOwned == ControlOwned.Destination && data.ObjectSource == ObjectSourcesTypes.PST )
                return false;
            return true;
            
        }

        private string _lastTabPageName;
        private ObjId _lastPreviewObjId, _lastRequestedItem;
        private DataInfo _lastPreviewDataInfo;

        private void Preview_OnCloseButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (LastPreviewIsNode)
                {
                    UGPreviewTab.ShowTreePreview = false;
                }
                else
                {
                    AddShowListPreviewForWorkspace(this.WorkspaceId, false);
                }

                this.ClosePreview();
            }
            catch(Exception exc)
            {
                Log(LogType.Error, "Preview_OnCloseButtonClick error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void SetCloseButtonVisibility(Common.RichTextBox50W richTextBox, bool isNode)
        {
            try
            {
                bool closeButtonVisible = false;

                UGTreeNode selectedNode = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());

                if (selectedNode != null)
                {
                    if ((((int)ControlOwned >= 0) && UGController.IsSqlDllInited) ||
                         (selectedNode.NodeInfo.ObjectSource == ObjectSourcesTypes.PST))
                    {
                        if (!isNode)
                        {
                            closeButtonVisible = true;
                        }
                        else if (UGTree.NodeIsTable(selectedNode) || UGTree.NodeIsSearch(selectedNode))
                        {
                            closeButtonVisible = true;
                        }
                    }
                }

                richTextBox.CloseButtonVisible = closeButtonVisible;
            }
            catch (Exception exc)
            {
                Log(LogType.Error, Name + " SetCloseButtonVisibility error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        public void ClosePreview()
        {
            var splitterInfo = new SplitterInfo
            {
                Splitter = SplitterInfo.SplitterId.Preview
            };
            if (ControlOwned == ControlOwned.Destination)
            {
                splitterInfo.Splitter = SplitterInfo.SplitterId.EsPreview;
            }

            splitterInfo.PanelNum = 2;
            splitterInfo.Collapsed = true;

            mPublisher.Notify(UGCommand.SetSplitterInfo, splitterInfo, ControlOwned.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Controls
        private Label PreviewLabel;
        private Common.RichTextBox50W _rtfwPreviewCtrl;
        private Common.RichTextBox50W _rtfaPreviewCtrl;
        private Common.RichTextBox50W _textPreviewCtrl;
        private UGListView _tablePreviewCtrl;
        private UGListView _filesPreviewCtrl;
        private HexBox _hexPreviewCtrl;
        private UGTabControl UGTabCtrl;
        private TabPage tabPage5;
        private TabPage tabPage4;
        private TabPage tabPage6;
        private UGImageViewer mImage;
        private ContextMenuStrip ctxMenuText;
        private ToolStripMenuItem tsmiCopyText;
        private ContextMenuStrip ctxMenuTable;
        private ToolStripMenuItem tsmiCopyTable;
        private ContextMenuStrip ctxMenuAttach;
        private ToolStripMenuItem mSaveAttach;
        private ToolStripMenuItem mSaveAllAttaches;

        #endregion
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._rtfwPreviewCtrl = new LordaRio.UI.Common.RichTextBox50W();
            this._rtfaPreviewCtrl = new LordaRio.UI.Common.RichTextBox50W();
            this._textPreviewCtrl = new LordaRio.UI.Common.RichTextBox50W();
            this._tablePreviewCtrl = new LordaRio.UI.Controls.UGListView(this.components);
            this._filesPreviewCtrl = new LordaRio.UI.Controls.UGListView(this.components);
            this.PreviewLabel = new System.Windows.Forms.Label();
            this.UGTabCtrl = new UGTabControl();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this._hexPreviewCtrl = new Be.Windows.Forms.HexBox();
            this.mImage = new UGImageViewer();
            this.ctxMenuText = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiCopyText = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiCopyTable = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuAttach = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mSaveAttach = new System.Windows.Forms.ToolStripMenuItem();
            this.mSaveAllAttaches = new System.Windows.Forms.ToolStripMenuItem();
            this.UGTabCtrl.SuspendLayout();
            this.ctxMenuText.SuspendLayout();
            this.ctxMenuTable.SuspendLayout();
            this.ctxMenuAttach.SuspendLayout();
            this.SuspendLayout();
            // 
            // _rtfwPreviewCtrl
            // 
            this._rtfwPreviewCtrl.BackColor = System.Drawing.SystemColors.Window;
            this._rtfwPreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._rtfwPreviewCtrl.Name = "_rtfwPreviewCtrl";
            this._rtfwPreviewCtrl.ReadOnly = true;
            this._rtfwPreviewCtrl.Size = new System.Drawing.Size(100, 96);
            this._rtfwPreviewCtrl.TabIndex = 33;
            this._rtfwPreviewCtrl.Text = "";
            this._rtfwPreviewCtrl.VerticalPosition = 0;
            this._rtfwPreviewCtrl.Visible = false;
            // 
            // _rtfaPreviewCtrl
            // 
            this._rtfaPreviewCtrl.BackColor = System.Drawing.SystemColors.Window;
            this._rtfaPreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._rtfaPreviewCtrl.Name = "_rtfaPreviewCtrl";
            this._rtfaPreviewCtrl.ReadOnly = true;
            this._rtfaPreviewCtrl.Size = new System.Drawing.Size(100, 96);
            this._rtfaPreviewCtrl.TabIndex = 34;
            this._rtfaPreviewCtrl.Text = "";
            this._rtfaPreviewCtrl.VerticalPosition = 0;
            this._rtfaPreviewCtrl.Visible = false;
            // 
            // _textPreviewCtrl
            // 
            this._textPreviewCtrl.BackColor = System.Drawing.SystemColors.Window;
            this._textPreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._textPreviewCtrl.Name = "_textPreviewCtrl";
            this._textPreviewCtrl.ReadOnly = true;
            this._textPreviewCtrl.Size = new System.Drawing.Size(100, 96);
            this._textPreviewCtrl.TabIndex = 35;
            this._textPreviewCtrl.Text = "";
            this._textPreviewCtrl.VerticalPosition = 0;
            this._textPreviewCtrl.Visible = false;
            // 
            // _tablePreviewCtrl
            // 
            this._tablePreviewCtrl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._tablePreviewCtrl.ColumnSorting = System.Windows.Forms.SortOrder.None;
            this._tablePreviewCtrl.FullRowSelect = true;
            this._tablePreviewCtrl.GridLines = true;
            this._tablePreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._tablePreviewCtrl.MultiSelect = false;
            this._tablePreviewCtrl.Name = "_tablePreviewCtrl";
            this._tablePreviewCtrl.Size = new System.Drawing.Size(121, 97);
            this._tablePreviewCtrl.TabIndex = 36;
            this._tablePreviewCtrl.UseCompatibleStateImageBehavior = false;
            this._tablePreviewCtrl.View = System.Windows.Forms.View.Details;
            this._tablePreviewCtrl.Visible = false;
            // 
            // _filesPreviewCtrl
            // 
            this._filesPreviewCtrl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._filesPreviewCtrl.ColumnSorting = System.Windows.Forms.SortOrder.None;
            this._filesPreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._filesPreviewCtrl.Name = "_filesPreviewCtrl";
            this._filesPreviewCtrl.Size = new System.Drawing.Size(121, 97);
            this._filesPreviewCtrl.TabIndex = 37;
            this._filesPreviewCtrl.UseCompatibleStateImageBehavior = false;
            this._filesPreviewCtrl.Visible = false;
            this._filesPreviewCtrl.ItemActivate += new System.EventHandler(this.ItemFileActivate);
            this._filesPreviewCtrl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyFileUp);
            // 
            // PreviewLabel
            // 
            this.PreviewLabel.AutoSize = true;
            this.PreviewLabel.Location = new System.Drawing.Point(63, 143);
            this.PreviewLabel.Name = "PreviewLabel";
            this.PreviewLabel.Size = new System.Drawing.Size(0, 13);
            this.PreviewLabel.TabIndex = 38;
            this.PreviewLabel.Visible = false;
            // 
            // UGTabCtrl
            // 
            this.UGTabCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.UGTabCtrl.Controls.Add(this.tabPage5);
            this.UGTabCtrl.Controls.Add(this.tabPage4);
            this.UGTabCtrl.Controls.Add(this.tabPage6);
            this.UGTabCtrl.Location = new System.Drawing.Point(-1, -1);
            this.UGTabCtrl.Margin = new System.Windows.Forms.Padding(0);
            this.UGTabCtrl.Name = "UGTabCtrl";
            this.UGTabCtrl.Padding = new System.Drawing.Point(0, 0);
            this.UGTabCtrl.SelectedIndex = 0;
            this.UGTabCtrl.Size = new System.Drawing.Size(531, 359);
            this.UGTabCtrl.TabIndex = 39;
            this.UGTabCtrl.TabStop = false;
            this.UGTabCtrl.Visible = false;
            // 
            // tabPage5
            // 
            this.tabPage5.BackColor = System.Drawing.Color.Transparent;
            this.tabPage5.Location = new System.Drawing.Point(4, 4);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(523, 332);
            this.tabPage5.TabIndex = 40;
            this.tabPage5.Text = "tabPage5";
            // 
            // tabPage4
            // 
            this.tabPage4.Location = new System.Drawing.Point(4, 4);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(523, 299);
            this.tabPage4.TabIndex = 41;
            this.tabPage4.Text = "tabPage4";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // tabPage6
            // 
            this.tabPage6.Location = new System.Drawing.Point(4, 4);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(523, 299);
            this.tabPage6.TabIndex = 42;
            this.tabPage6.Text = "tabPage6";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // _hexPreviewCtrl
            // 
            this._hexPreviewCtrl.AllowDrop = true;
            this._hexPreviewCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._hexPreviewCtrl.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._hexPreviewCtrl.HexCasing = Be.Windows.Forms.HexCasing.Lower;
            this._hexPreviewCtrl.LineInfoForeColor = System.Drawing.Color.Gray;
            this._hexPreviewCtrl.LineInfoVisible = true;
            this._hexPreviewCtrl.Location = new System.Drawing.Point(0, 0);
            this._hexPreviewCtrl.Name = "_hexPreviewCtrl";
            this._hexPreviewCtrl.ReadOnly = true;
            this._hexPreviewCtrl.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this._hexPreviewCtrl.Size = new System.Drawing.Size(0, 0);
            this._hexPreviewCtrl.StringViewVisible = true;
            this._hexPreviewCtrl.TabIndex = 31;
            this._hexPreviewCtrl.VScrollBarVisible = true;
            // 
            // mImage
            // 
            this.mImage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mImage.Location = new System.Drawing.Point(66, 63);
            this.mImage.Name = "mImage";
            this.mImage.Size = new System.Drawing.Size(343, 225);
            this.mImage.TabIndex = 0;
            // 
            // ctxMenuText
            // 
            this.ctxMenuText.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiCopyText});
            this.ctxMenuText.Name = "ctxMenuText";
            this.ctxMenuText.Size = new System.Drawing.Size(103, 26);
            // 
            // tsmiCopyText
            // 
            this.tsmiCopyText.Name = "tsmiCopyText";
            this.tsmiCopyText.Size = new System.Drawing.Size(102, 22);
            this.tsmiCopyText.Text = "Copy";
            this.tsmiCopyText.Click += new System.EventHandler(this.tsmiCopyText_Click);
            // 
            // ctxMenuTable
            // 
            this.ctxMenuTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiCopyTable});
            this.ctxMenuTable.Name = "ctxMenuTable";
            this.ctxMenuTable.Size = new System.Drawing.Size(103, 26);
            // 
            // tsmiCopyTable
            // 
            this.tsmiCopyTable.Name = "tsmiCopyTable";
            this.tsmiCopyTable.Size = new System.Drawing.Size(102, 22);
            this.tsmiCopyTable.Text = "Copy";
            this.tsmiCopyTable.Click += new System.EventHandler(this.tsmiCopyTable_Click);
            // 
            // ctxMenuAttach
            // 
            this.ctxMenuAttach.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mSaveAttach,
            this.mSaveAllAttaches});
            this.ctxMenuAttach.Name = "ctxMenuAttach";
            this.ctxMenuAttach.Size = new System.Drawing.Size(197, 48);
            // 
            // mSaveAttach
            // 
            this.mSaveAttach.Name = "mSaveAttach";
            this.mSaveAttach.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.mSaveAttach.Size = new System.Drawing.Size(196, 22);
            this.mSaveAttach.Text = "Save...";
            this.mSaveAttach.Click += new System.EventHandler(this.tsmiSaveAttach_Click);
            // 
            // mSaveAllAttaches
            // 
            this.mSaveAllAttaches.Name = "mSaveAllAttaches";
            this.mSaveAllAttaches.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.A)));
            this.mSaveAllAttaches.Size = new System.Drawing.Size(196, 22);
            this.mSaveAllAttaches.Text = "Save all...";
            this.mSaveAllAttaches.Click += new System.EventHandler(this.mSaveAllAttaches_Click);
            // 
            // UGPreviewTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.PreviewLabel);
            this.Controls.Add(this.UGTabCtrl);
            this.Name = "UGPreviewTab";
            this.Size = new System.Drawing.Size(527, 359);
            this.SizeChanged += new System.EventHandler(this.UGPreviewTab_SizeChanged);
            this.UGTabCtrl.ResumeLayout(false);
            this.ctxMenuText.ResumeLayout(false);
            this.ctxMenuTable.ResumeLayout(false);
            this.ctxMenuAttach.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }        
    }
}
