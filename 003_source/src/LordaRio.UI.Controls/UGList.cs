/*
 * Shows the items of the selected tree node in an owner-drawn, virtual-mode list view, with
 * filtering, sorting, checkboxes and a loading panel at the bottom. Items streamed in through
 * AddElement collect in a small cache. FlushItemCache moves them in batches into the full list
 * and, if they pass the filter, into the visible list, which UGList_RetrieveVirtualItem serves by
 * row index. Filtering, sorting and selection restore run on background threads that lock the
 * visible list and use Invoke for control changes. Check changes keep a running count of checked
 * visible items and are reported to the controller. Column order and widths are kept per node type
 * in a static settings list and saved through the XML manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Threading;
using System.Globalization;
using System.Reflection;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;
using LordaRio.ServiceClasses;
using Logger = LordaRio.ServiceClasses.Logger;
using Utils = LordaRio.ServiceClasses.Utils;
using TAFactory.IconPack;
using LordaRio.UI.Common;
using LordaRio.Resources;
using LordaRio.UI.UserControls;
using System.Xml;
using belrara.src.UGNET.UGControls;
using LordaRio;
using Microsoft.API;
using Control = System.Windows.Forms.Control;
using UGStatusBar = LordaRio.Resources.UGStatusBar;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// List view with four item stores: a cache of newly added items, ListItemsNonFilter with every
    /// loaded item, ListItems with the rows currently shown, and a key table used to find items by
    /// object id.
    /// </summary>
    public class UGList: CommonListView
    {

        /// <summary>
        /// Number of items AddElement collects in _listItemsCache before flushing. The same value
        /// is also the ColumnImageIndex and Icon marker of the checkbox column (see AddElement,
        /// UGList_DrawColumnHeader and GetItemImageIndex), so changing it changes both roles.
        /// </summary>
        public const int ListCacheSize = 100;
        /// <summary>
        /// Upper limit in pixels that ResizeColumns applies when it widens a text column to fit
        /// measured text.
        /// </summary>
        private const int MaxColumnWidth = 200;
        private const int ImageIndexOffset = 0;
        /// <summary>
        /// SetFilter shows LoadingCircle only when the list it scans holds more than this many
        /// items.
        /// </summary>
        private const int LoadingCircleItemsVisible = 2000;
        /// <summary>
        /// Used in two roles: WndProc and OnNotifyMessage treat it as a window message number to
        /// suppress, and NeedLoadNextPage treats it as the distance from the end of the vertical
        /// scroll range below which the next page is due.
        /// </summary>
        public const int LoadAfterItemsCount = 0x0014;
        /// <summary>
        /// Message number that OnColumnClick sends to the list window, with the saved horizontal
        /// scroll position as wParam.
        /// </summary>
        private const int LvmScroll = 0x1014;
        /// <summary>
        /// Mask compared with the flags returned by the header hit test. ColumnIndexUnderCursor
        /// gets a column index only when the two share a bit, and -1 otherwise.
        /// </summary>
        private const int HeaderHitTestFlags = 0x0006;
        /// <summary>
        /// Monitor that SortingThread holds for its whole run. ToggleItemCheck and OnColumnClick
        /// only probe it with TryEnter, so a click that arrives during a sort is deferred instead
        /// of blocking the UI thread.
        /// </summary>
        private Object _lockThreadObject = new Object();
        /// <summary>
        /// Column that ListSorter sorts by. With -1 the primary comparison returns 0, and the
        /// comparer falls through to comparing every column in index order.
        /// </summary>
        private int _activeSortColumn = (-1);
        /// <summary>
        /// Column whose header shows the sort arrow. SetSortIcons clears the arrow on it when
        /// another column is sorted, and OnColumnClick resets the order to ascending when the
        /// clicked column differs from it.
        /// </summary>
        public int PreviousSortColumn = (-1);
        /// <summary>
        /// Column layout per node type (display index, width, visible), keyed by icon id. It is
        /// static, so every UGList instance reads and changes the same list. LoadSettings fills it
        /// and SaveSettings writes it out.
        /// </summary>
        private static readonly List<NodeSettings> ColumnOrderSettings = new List<NodeSettings>();
        /// <summary>
        /// Field descriptors of the displayed columns, kept in the same order as Columns.
        /// SetColumns checks new fields against it so each field is added only once.
        /// </summary>
        private readonly List<Field> _columns = new List<Field>();
        /// <summary>
        /// Items added by AddElement that are not visible yet. FlushItemCache moves them as one
        /// batch, so the virtual size is reset once per batch rather than once per item.
        /// </summary>
        private readonly List<UGListItem> _listItemsCache = new List<UGListItem>();
        /// <summary>
        /// Rows currently shown, after filtering and sorting. UGList_RetrieveVirtualItem indexes it
        /// directly, so the virtual list size has to follow its Count. Background threads lock this
        /// list while they change it.
        /// </summary>
        private readonly List<UGListItem> _listItems = new List<UGListItem>();
        /// <summary>
        /// Every loaded item, whether or not it passes the filter. SetFilter rebuilds ListItems
        /// from it when the filter is widened or removed.
        /// </summary>
        public readonly List<UGListItem> ListItemsNonFilter = new List<UGListItem>();
        /// <summary>
        /// Serializes ToggleItemCheck, so two toggles cannot change the checked count at the same
        /// time.
        /// </summary>
        private readonly Object _syncObjCheck = new Object();
        /// <summary>
        /// Reflection handle to ListView's private virtualListSize field. SetVirtualListSize writes
        /// this field and sends the item-count message itself. It uses the public property when the
        /// field is not found.
        /// </summary>
        private static FieldInfo _internalVirtualListSizeField;
        private readonly Bitmap _loadingImage = Images.LoadingCircle;
        /// <summary>
        /// Sort column and order stored per node id as SortingStruct values. They are applied again
        /// when that node's list is filled again.
        /// </summary>
        private readonly Hashtable _nodesSorting = new Hashtable();
        /// <summary>
        /// Set by SelectedIndexChanged. SetSelectedItemsThread does not restore the earlier
        /// selection once the user has changed the selection during a sort.
        /// </summary>
        private bool _itemSelectionChanged;
        /// <summary>
        /// Records a checkbox toggle that arrived while a selection restore was running.
        /// SetSelectedItemsThread replays it on _listItem, or on the focused item when _listItem is
        /// null, after it finishes.
        /// </summary>
        private bool _setSelectionCheck;
        private UGListItem _listItem;
        private int _sortingThreadCount = 0;
        private bool _breakThread;
        /// <summary>
        /// Focused item id and selected item ids that SortingThread captures before sorting. They
        /// are selected again at the items' new positions afterwards.
        /// </summary>
        private ulong _focusedItemId;
        private List<ulong> _selectedItemsId;
        /// <summary>
        /// A header click deferred while the sort lock was busy. SortingThread replays it through
        /// OnColumnClick once its own sort has finished.
        /// </summary>
        private ColumnClickEventArgs _column;
        private bool _needColumnSort;
        /// <summary>
        /// Thread started by SetSelectedItems. Other paths check its ThreadState and Join it, so
        /// their work does not overlap with a selection restore.
        /// </summary>
        private Thread _setSelectedItemsThread;
        /// <summary>
        /// True while a selection restore is pending or running. ToggleItemCheck and OnColumnClick
        /// defer their work while it is set.
        /// </summary>
        private bool _selectionThread;
        /// <summary>
        /// True only inside the UI action of SortingFunc, so UpdateListview restores the horizontal
        /// scroll position only after a sort.
        /// </summary>
        private bool _isSorting;
        /// <summary>
        /// Horizontal scroll position saved before sorting; UpdateListview puts the scroll bar back
        /// there after the sort.
        /// </summary>
        private int _horzScrollPos;
        /// <summary>
        /// Guard against reentry. While it is set, OnItemSelectionChanged ignores selection events,
        /// and OnColumnClick, FillListWithGetted and SortingThread do not start another sort. Most
        /// paths that set it clear it in a finally block.
        /// </summary>
        private bool _action;
        /// <summary>
        /// Id of the item last sent for preview. SetFilter raises SelectedItemRemoved when the
        /// filter hides this item.
        /// </summary>
        private ObjId _currentPreviewedItem;
        /// <summary>
        /// Size of the checkbox glyph, measured on first use by StandardCheckBoxSize.
        /// </summary>
        private Size _checkBoxSize;
        /// <summary>
        /// Makes GetItemImageIndex recreate the window handle at most once after it drops
        /// SmallImageList.
        /// </summary>
        private bool _isHandleRecreated;
        /// <summary>
        /// When false, SetFilter shows every item and sets CurrentFilter to empty. The check-count
        /// paths also use it to decide whether ListItems already reflects the filter.
        /// </summary>
        public bool FilterActive = true;
        /// <summary>
        /// Running count of checked items that count as visible. Every check path adjusts it, and
        /// FilteredItemsCheckedCountChanged compares it with the visible and total counts to raise
        /// ItemCheckChanged.
        /// </summary>
        public int CheckedFilterItemsCount;
        /// <summary>
        /// Column that the filter text is matched against; -1 matches any column.
        /// </summary>
        public int ColumnIndexFiltered = -1;
        /// <summary>
        /// Page limit for look-in lists: AddElement flushes and reports completion once the loaded
        /// items reach it. The default int.MaxValue means this field sets no limit.
        /// </summary>
        public int ItemsOnCurrentPage = int.MaxValue;
        /// <summary>
        /// FilterText is the requested filter. SetFilter compares it with CurrentFilter, the filter
        /// last applied, to decide whether it can narrow ListItems in place or must rebuild it.
        /// </summary>
        public string FilterText = "";
        public string CurrentFilter = "";
        /// <summary>
        /// Controller that receives the check, selection, preview and splitter notifications; set
        /// through SetController. RestoreColumnsSettings does nothing while it is null.
        /// </summary>
        private UGController mPublisher;
        /// <summary>
        /// Whether a selection restore scrolls the focused row into view. A user selection sets it
        /// and vertical scrolling clears it.
        /// </summary>
        public bool NeedEnsureVisible = false;
        /// <summary>
        /// Draws filter highlights even when FilterActive is false.
        /// </summary>
        public bool HighlightsActivate = false;
        /// <summary>
        /// Pane this list belongs to. Tests against 0 and against Destination turn checkbox
        /// publishing, sorting, tree synchronization and subnode matching on or off.
        /// </summary>
        public ControlOwned ControlOwned;
        private ScrollBars _visibleScrollbars = System.Windows.Forms.ScrollBars.None;
        /// <summary>
        /// Background thread that runs SetFilter. OnFilterChanged tries to abort the previous one
        /// before it starts the next.
        /// </summary>
        private Thread _filterThread;
        /// <summary>
        /// Number of visible items after the last filter or fill. It is compared with
        /// CheckedFilterItemsCount to tell whether every visible item is checked.
        /// </summary>
        private int _lastFilteredItemsCount = 0;
        /// <summary>
        /// Progress indicator assigned from outside. SetFilter shows it for large lists and hides
        /// it at the end, so it must be assigned before filtering runs.
        /// </summary>
        public PictureBox LoadingCircle;
        /// <summary>
        /// Thread started after a fill to apply the stored sort again. SetFilter aborts it first,
        /// so the sort and the filter do not both reorder ListItems.
        /// </summary>
        private Thread _sortThread;
        /// <summary>
        /// Panel created once by InitLoadingPanel. _loadPanelVisible records that ShowLoadingPanel
        /// was called, so resize and scroll keep the panel's height and visibility up to date until
        /// HideLoadingPanel.
        /// </summary>
        private Panel _loadingPanel;
        private bool _loadingPanelInited;
        private bool _loadPanelVisible;

        //events
        public delegate void IntEventHandler(int e);
        /// <summary>
        /// Raised with 1 when all counted items are checked and with 0 otherwise. It starts with an
        /// empty delegate, so it can be raised without a null check.
        /// </summary>
        public event IntEventHandler ItemCheckChanged = delegate { };

        public delegate void BoolEventHandler(bool e);
        /// <summary>
        /// Raised after filtering with whether the first visible row has a checkbox.
        /// </summary>
        public event BoolEventHandler FilterItemCheckEnableChange;

        /// <summary>
        /// Raised by the VisibleScrollbars setter only when the set of visible scroll bars changes.
        /// </summary>
        public event EventHandler VisibleScrollbarsChanged;

        /// <summary>
        /// Raised when all expected items of the node have arrived. The constructor subscribes
        /// OnListFillCompleted, which restores the column layout and starts the sorting thread.
        /// </summary>
        public event MethodInvoker ListFillCompleted;

        /// <summary>
        /// Raised when filtering removes the item that is currently previewed.
        /// </summary>
        public event EventHandler SelectedItemRemoved = delegate { };

        /// <summary>
        /// Raised after scroll-bar, wheel and navigation-key messages have been processed.
        /// </summary>
        public event ScrollEventHandler Scroll;

        /// <summary>
        /// Sets up owner drawing in virtual mode: UGList_RetrieveVirtualItem supplies rows on
        /// demand, and the draw handlers paint them. Every event handler the class depends on is
        /// attached here.
        /// </summary>
        public UGList()
        {
            // Stored in a static field, so each new instance repeats the lookup.
            // SetVirtualListSize uses the public property when this returns null.
            _internalVirtualListSizeField = typeof(ListView).GetField("virtualListSize", BindingFlags.Instance | BindingFlags.NonPublic);
            Sorting = SortOrder.Ascending;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Needed for OnNotifyMessage to be called, which this class overrides to drop one
            // message number.
            SetStyle(ControlStyles.EnableNotifyMessage, true);
            OwnerDraw = true;
            AllowColumnReorder = true;
            ShowItemToolTips = true;
            VirtualMode = true;
            ListItemsHashTable = new Dictionary<ItemId, UGListItem>();
            DrawSubItem += UGList_DrawSubItem;
            DrawColumnHeader += UGList_DrawColumnHeader;
            ColumnReordered += OnColumnReordered;
            ColumnWidthChanging += OnColumnWidthChanging;
            ColumnWidthChanged += OnColumnWidthChanged;
            ListFillCompleted += OnListFillCompleted;
            RetrieveVirtualItem += UGList_RetrieveVirtualItem;
            MouseClick += OnMouseClick;
            // Double clicks run the same checkbox hit test as single clicks.
            MouseDoubleClick += OnMouseClick;
            ItemSelectionChanged += OnItemSelectionChanged;
            ItemCheck += OnItemCheck;
            ColumnClick += OnColumnClick;
            KeyDown += OnKeyDown;
            SelectedIndexChanged += ItemList_SelectedIndexChanged;
        }

        /// <summary>
        /// Adds the owning pane to every log line, so messages from the different list panes can be
        /// told apart.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGList][{0}]{1}", ControlOwned, text), false);
        }

        /// <summary>
        /// Column used by ListSorter; -1 leaves the primary key unset.
        /// </summary>
        public int ActiveSortColumn 
        {
            get
            {
                return _activeSortColumn;
            }
            set
            {
                _activeSortColumn = value;

            }
        }

        /// <summary>
        /// Same list object as _columns, exposed to callers.
        /// </summary>
        public List<Field> ListColumns { get { return _columns; } }

        /// <summary>
        /// Node whose items fill the list. Its icon id keys the column settings, and its id keys
        /// the stored sort.
        /// </summary>
        public UGTreeNode CurrentNode { get; set; }

        /// <summary>
        /// Column passed to InitializeColumnAutoSize and kept from shrinking by
        /// RestoreColumnsSettings: index 2 when ControlOwned is positive, 3 otherwise.
        /// </summary>
        private int AutoSizeColumnIndex
        {
            get
            {
                return ControlOwned > 0 ? 2 : 3;
            }
        }

        /// <summary>
        /// Image list index drawn over the second column's icon for items flagged DF_ITEM_HIDDEN,
        /// provided the image list has more entries than this.
        /// </summary>
        private int LogItemIconIndex
        {
            get
            {
                return 39;
            }
        }

        /// <summary>
        /// Sorting is enabled in two cases, because &amp;&amp; binds tighter than ||. The first is
        /// ControlOwned non-negative with the SQL component not initialized. The second is the
        /// destination pane whose current node's source is not GMail. The second case is evaluated
        /// only when the first is false, and it reads CurrentNode.NodeInfo.
        /// </summary>
        private bool UseSorting
        {
            get
            {
                return ControlOwned >= 0 && !UGController.IsSqlDllInited || ControlOwned == ControlOwned.Destination && CurrentNode.NodeInfo.ObjectSource != ObjectSourcesTypes.GMail ? true : false;
            }
        }

        /// <summary>
        /// Returns null when there is no node, node info or description. SortingFunc, SortingThread
        /// and AddElement read .Id from it, so they need a current node.
        /// </summary>
        public ObjId CurrentNodeId 
        {
            get
            {
                if (CurrentNode != null && CurrentNode.NodeInfo != null && CurrentNode.NodeInfo.Description != null)
                    return CurrentNode.NodeInfo.Description.obj_id;
                else
                    return null;
            }
        }
        /// <summary>
        /// Measured once from the system checkbox renderer and cached. CreateGraphics is needed for
        /// the measurement, so the first call needs a window handle.
        /// </summary>
        private Size StandardCheckBoxSize
        {
            get
            {
                if (_checkBoxSize.IsEmpty)
                {
                    using (Graphics g = CreateGraphics())
                    {
                        _checkBoxSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
                    }
                }
                return _checkBoxSize;
            }
        }
        /// <summary>
        /// Items of the current node keyed by full object key. AddItemsFromNodeToList and
        /// AddElement fill it, AddElement rejects duplicates through it, and SetHashTableCheck
        /// finds items by id in it.
        /// </summary>
        private Dictionary<ItemId, UGListItem> ListItemsHashTable { get; set; }
        public bool NeedRefreshPreview { get; set; }
        /// <summary>
        /// Same list object as _listItems, so callers that lock it share the lock with this class's
        /// threads.
        /// </summary>
        public List<UGListItem> ListItems { get { return _listItems; } }

        /// <summary>
        /// System small icon size; if its width is under 16 pixels, 16×16 is returned instead.
        /// </summary>
        public Size IconSize
        {
            get
            {
                if (SystemInformation.SmallIconSize.Width < 16)
                    return new Size(16, 16);
                return SystemInformation.SmallIconSize;
            }
        }

        #region Visible Scrollbars Support
        /// <summary>
        /// The private setter raises VisibleScrollbarsChanged only on an actual change, so a resize
        /// that keeps the same scroll bars raises nothing.
        /// </summary>
        public ScrollBars VisibleScrollbars
        {
            get
            {
                return _visibleScrollbars;
            }
            private set
            {
                if (_visibleScrollbars != value)
                {
                    _visibleScrollbars = value;
                    OnVisibleScrollbarsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// After the base resize, reads scroll-bar visibility from the window style again and
        /// resizes the loading panel to the new client area. Errors are logged, not rethrown.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                base.OnResize(e);

                VisibleScrollbars = GetVisibleScrollbars(this);

                RefreshLoadingPanel();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "OnResize Error: " + exc.Message + " " + exc.StackTrace);
            }

        }

        /// <summary>
        /// Reads WS_HSCROLL and WS_VSCROLL from the native window style, so the result is what the
        /// native control currently shows. The ScrollBars property is not used.
        /// </summary>
        private static ScrollBars GetVisibleScrollbars(Control ctl)
        {

            int wndStyle = Win32.GetWindowLong(ctl.Handle, Win32.GWL_STYLE);
            bool HSBVISIBLE = (wndStyle & Win32.WS_HSCROLL) != 0;
            bool VSBVISIBLE = (wndStyle & Win32.WS_VSCROLL) != 0;
            if (HSBVISIBLE)
                if (VSBVISIBLE)
                    return ScrollBars.Both;
                else
                    return ScrollBars.Horizontal;

            else if (VSBVISIBLE)
                return ScrollBars.Vertical;

            return ScrollBars.None;
        }

        private void OnVisibleScrollbarsChanged(EventArgs e)
        {
            if (VisibleScrollbarsChanged != null)
                VisibleScrollbarsChanged(this, e);
        }
        #endregion

        /// <summary>
        /// Only sets _itemSelectionChanged. SetSelectedItemsThread removes this handler while it
        /// sets the selection itself, so only user changes set the flag.
        /// </summary>
        private void ItemList_SelectedIndexChanged(Object sender, EventArgs e)
        {
            try
            {
                if (!_itemSelectionChanged)
                    _itemSelectionChanged = true;

            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "SelectedIndexChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Space toggles the focused row's checkbox when ControlOwned &gt;= 0. The space flag makes
        /// a deferred toggle fall back to whichever row is focused when it is replayed.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Space && ControlOwned >= 0)
                {
                    var item = (UGListItem)FocusedItem;
                    if (item.HasCheckBox)
                        ToggleItemCheck(item, true);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "ItemListOnKeyDown Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        #region Filtering Support
        /// <summary>
        /// Each filter change starts SetFilter on a new background STA thread. A filter thread
        /// whose state equals Running is aborted first.
        /// </summary>
        public void OnFilterChanged()
        {
            try
            {
                if (_filterThread != null && _filterThread.ThreadState == ThreadState.Running)
                    _filterThread.Abort();

                _filterThread = new Thread(SetFilter)
                               {
                                   Name = "FilterThread",
                                   IsBackground = true
                               };


                _filterThread.SetApartmentState(ApartmentState.STA);
                _filterThread.Start();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "OnFilterChanged Error: " + exc.Message + " " + exc.StackTrace);
            }

        }

        /// <summary>
        /// Rebuilds ListItems for the current filter. If the new text starts with CurrentFilter
        /// (case-insensitive), the filter only narrowed and rows are removed in place. Otherwise
        /// ListItems is refilled from ListItemsNonFilter. Example: going from "rep" to "repo"
        /// narrows in place, and going from "repo" to "rep" rebuilds. The list is then re-sorted,
        /// and on the UI thread the virtual size is reset and the loading circle hidden.
        /// </summary>
        private void SetFilter()
        {
            try
            {
                // Stops a sort still running from the last fill, so it cannot reorder ListItems
                // while it is rebuilt here.
                try
                {
                    if (_sortThread != null)
                        _sortThread.Abort();
                }
                catch (Exception e)
                {
                    Log(LogType.FileError, "SetFilter, thread abort error: " + e.Message + " " + e.StackTrace);
                }


                if (FilterText.Length > 0 && FilterActive)
                {
                    if (!FilterText.ToLower().StartsWith(CurrentFilter.ToLower()) || string.IsNullOrEmpty(CurrentFilter))
                    {
                        // The loading circle is shown only for large lists. It is hidden again at
                        // the end on the UI thread.
                        if (ListItemsNonFilter.Count > LoadingCircleItemsVisible)
                            SetLoadingCircleVisibility(true);

                        lock (ListItems)
                        {
                            // A full rebuild resets the checked count, and the loop below counts
                            // the checked items that pass.
                            ClearItemList();
                            foreach (UGListItem item in ListItemsNonFilter)
                                if (!CheckItemFilter(item))
                                {
                                    // Removing the previewed item raises SelectedItemRemoved.
                                    if (_currentPreviewedItem != null && item.ItemInfo.Description.obj_id.FullKey == _currentPreviewedItem.FullKey)
                                        SelectedItemRemoved(this, null);
                                }
                                else
                                {
                                    ListItems.Add(item);
                                    if (item.ItemInfo.Checked)
                                        CheckedFilterItemsCount++;
                                }
                        }


                    }
                    else
                    {
                        if (ListItems.Count > LoadingCircleItemsVisible)
                            SetLoadingCircleVisibility(true);

                        lock (ListItems)
                        {
                            // Narrowing in place: a removed checked row is subtracted from the
                            // count, and i-- checks the index again because RemoveAt shifted the
                            // next row into it.
                            for (int i = 0; i < ListItems.Count; i++)
                                if (!CheckItemFilter(ListItems[i]))
                                {
                                    if (_currentPreviewedItem != null && ListItems[i].ItemInfo.Description.obj_id.FullKey == _currentPreviewedItem.FullKey)
                                        SelectedItemRemoved(this, null);
                                    if (ListItems[i].ItemInfo.Checked)
                                        CheckedFilterItemsCount--;
                                    ListItems.RemoveAt(i);
                                    i--;
                                }
                        }
                    }
                    _lastFilteredItemsCount = ListItems.Count;
                }
                else
                {
                    // With no filter text or with filtering off, all items become visible again.
                    // ClearItemList(false) keeps the checked count instead of recounting it.
                    if (ListItemsNonFilter.Count > LoadingCircleItemsVisible && FilterActive)
                        SetLoadingCircleVisibility(true);

                    lock (ListItems)
                    {
                        ClearItemList(false);
                        foreach (var item in ListItemsNonFilter)
                            ListItems.Add(item);
                    }
                    _lastFilteredItemsCount = ListItems.Count;
                }
                // The checked state is reported and the rows are sorted before the virtual size
                // changes, so the control asks for rows only after they are in order.
                FilteredItemsCheckedCountChanged();
                SortListItems();


                // Stored so the next call can tell whether the filter only grew. It stays empty
                // while filtering is off.
                CurrentFilter = FilterActive ? FilterText : "";
                // The UI work goes through Invoke when needed, because SetFilter normally runs on
                // the filter thread.
                MethodInvoker action = delegate
                {
                    LoadingCircle.Visible = false;
                    SetVirtualListSize(ListItems.Count);

                    if (FilterItemCheckEnableChange != null)
                        FilterItemCheckEnableChange(ListItems.Count > 0 && ListItems[0].HasCheckBox);

                    this.Invalidate();
                };
                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "SetFilter Error: " + exc.Message + " " + exc.StackTrace);
            }

        }

        /// <summary>
        /// Marshals to the UI thread when needed, because SetFilter calls it from the filter
        /// thread.
        /// </summary>
        private void SetLoadingCircleVisibility(bool visible)
        {
            MethodInvoker action = delegate
            {
                LoadingCircle.Visible = visible;
            };
            if (InvokeRequired)
            {
                Invoke(action);
            }

            else
            {
                action();
            }

        }

        /// <summary>
        /// The flag lets SetFilter's no-filter path empty ListItems while keeping
        /// CheckedFilterItemsCount.
        /// </summary>
        private void ClearItemList(bool clearCheckedCount = true)
        {
            ListItems.Clear();
            if (clearCheckedCount)
                CheckedFilterItemsCount = 0;
        }
        #endregion

        /// <summary>
        /// Removes all columns, every item store and the key table on the UI thread. CurrentFilter
        /// is reset, so the next filter rebuilds from ListItemsNonFilter. The stored column
        /// settings are left unchanged.
        /// </summary>
        public void ClearList()
        {

            MethodInvoker action = delegate
            {
                Clear();
                BeginUpdate();
                ListColumns.Clear();


                VirtualListSize = 0;

                lock (ListItems)
                {
                    ClearItemList();
                }

                CurrentFilter = string.Empty;

                lock (ListItemsNonFilter)
                {
                    ListItemsNonFilter.Clear();
                }

                _listItemsCache.Clear();
                ListItemsHashTable.Clear();

                Columns.Clear();

                EndUpdate();
            };

            if (InvokeRequired)
            {
                Invoke(action);
            }

            else
            {
                action();
            }
        }

        /// <summary>
        /// After the last item arrives, applies the stored column layout and starts SortingThread
        /// in the background to apply the node's stored sort again.
        /// </summary>
        private void OnListFillCompleted()
        {
            try
            {
                RestoreColumnsSettings();

                _sortThread = new Thread(SortingThread)
                              {
                                  Name = "SortingThread",
                                  IsBackground = true
                              };
                _sortThread.Start();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "OnListFillCompleted Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Adds a header for each field of inf that has no matching column yet. A field with
        /// ColumnImageIndex set shows its image instead of text. Checkboxes are turned on if any
        /// field has HasCheck. SkipColumnWidthChanged is set meanwhile, so the generated widths are
        /// not saved as user settings.
        /// </summary>
        private void SetColumns(ItemInfo inf)
        {
            MethodInvoker action = delegate
            {
                BeginUpdate();
                SkipColumnWidthChanged = true;
                bool hasCheck = false;
                foreach (Field f in inf.Data)
                {
                    // Matching is by name, type and column mask, so a field with the same name but
                    // a different mask becomes a new column.
                    if (!IsColumnInList(f, ListColumns))
                    {
                        ListColumns.Add(f);

                        ColumnHeader c = Columns.Add(f.Name);

                        if (f.ColumnImageIndex > -1)
                        {
                            c.ImageIndex = f.ColumnImageIndex;
                            c.Text = string.Empty;
                            c.TextAlign = HorizontalAlignment.Center;

                        }
                        else
                        {
                            c.TextAlign = HorizontalAlignment.Left;
                        }

                        c.Name = f.Name;
                    }

                    if (f.HasCheck)
                    {
                        hasCheck = true;
                    }

                }



                // Virtual mode is turned off around the CheckBoxes change and turned back on
                // afterwards.
                VirtualMode = false;
                CheckBoxes = hasCheck;
                VirtualMode = true;

                // A null item resets every column to the base width; later items only widen them.
                ResizeColumns(null);
                SkipColumnWidthChanged = false;
                EndUpdate();
            };

            if (InvokeRequired)
            {
                Invoke(action);
            }

            else
            {
                action();
            }
        }

        /// <summary>
        /// Two fields match only if name, type and every entry of the column mask agree. Example:
        /// masks {1,2} and {1,4} do not match. A null argument returns false.
        /// </summary>
        private bool IsColumnInList(Field column, List<Field> columnList)
        {
            if (column == null || columnList == null)
                return false;

            foreach (Field field in columnList)
            {
                if (field.Name == column.Name && field.Type == column.Type &&
                    field.ColumnMask.Count == column.ColumnMask.Count)
                {
                    bool isSet = true;
                    for (int i = 0; i < field.ColumnMask.Count; i++)
                    {
                        if (field.ColumnMask[i] != column.ColumnMask[i])
                            isSet = false;
                    }
                    if (isSet)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the stored layout for the current node's icon id. Stored display indexes are
        /// clamped to the last column, so 7 with 5 columns becomes 4, and stored zeros leave the
        /// current value. The auto-size column only grows from a stored width; other columns take
        /// it as is. Does nothing until a controller is set.
        /// </summary>
        public void RestoreColumnsSettings()
        {
            try
            {
                if (mPublisher == null)
                    return;
                MethodInvoker action = delegate
                {
                    // GetNodeSettings creates an empty entry for a new node type, so the loop
                    // below then does nothing.
                    NodeSettings s = GetNodeSettings(CurrentNode.NodeInfo.IconId);
                    foreach (ColumnSettings columnSettings in s.ColumnsSettings)
                    {
                        // Settings are matched to headers by name; stored columns with no header
                        // are skipped.
                        ColumnHeader column = Columns[columnSettings.ColumnName];
                        if (column != null)
                        {
                            if (columnSettings.DisplayIndex != 0)
                                column.DisplayIndex = Math.Min(columnSettings.DisplayIndex, (Columns.Count - 1));

                            if (columnSettings.Width != 0)
                                if ((Columns.Count > AutoSizeColumnIndex && Columns[AutoSizeColumnIndex] != column) || column.Width < columnSettings.Width)
                                    column.Width = columnSettings.Width;
                        }
                    }
                };


                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "RestoreColumnsSettings Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// The first column cannot be resized while it is the check column: the change is cancelled
        /// and the width kept at its current value.
        /// </summary>
        private void OnColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            if (e.ColumnIndex == 0 && ListColumns[0] != null && ListColumns[0].HasCheck)
            {
                e.Cancel = true;
                e.NewWidth = Columns[e.ColumnIndex].Width;
            }
        }

        /// <summary>
        /// Saves user resizes into the settings of the current node type. Skipped without a current
        /// node, and while the code itself is resizing (SkipColumnWidthChanged).
        /// </summary>
        private void OnColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            try
            {
                if (CurrentNode == null || SkipColumnWidthChanged)
                    return;

                // Keyed by header text; GetColumnSettings creates the entry on first use.
                ColumnSettings colSettings = GetColumnSettings(CurrentNode.NodeInfo.IconId, Columns[e.ColumnIndex].Text);
                colSettings.Width = Columns[e.ColumnIndex].Width;

            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "ItemListOnColumnWidthChanged Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// While checkboxes are shown, column 0 cannot be moved from the first position or replaced
        /// there. Otherwise the display index of every column is saved. The event reports indexes
        /// from before the move, so the other columns are shifted by hand: moving a header from 1
        /// to 3 takes the columns at 2 and 3 to 1 and 2, and moving it from 3 to 1 takes those at 1
        /// and 2 to 2 and 3.
        /// </summary>
        private void OnColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            try
            {
                if (CurrentNode == null)
                    return;

                if (e.OldDisplayIndex == 0 || e.NewDisplayIndex == 0)
                {
                    if (CheckBoxes)
                    {
                        e.Cancel = true;
                        Columns[e.Header.Text].DisplayIndex = e.OldDisplayIndex;
                        return;
                    }
                }

                foreach (ColumnHeader col in Columns)
                {
                    ColumnSettings colSettings = GetColumnSettings(CurrentNode.NodeInfo.IconId, col.Text);
                    if (col == e.Header)
                    {
                        colSettings.DisplayIndex = e.NewDisplayIndex;
                    }
                    else
                    {
                        int value = col.DisplayIndex;
                        if (value > e.OldDisplayIndex && value <= e.NewDisplayIndex)
                            value--;
                        else if (value < e.OldDisplayIndex && value >= e.NewDisplayIndex)
                            value++;


                        if (colSettings.DisplayIndex != value)
                            colSettings.DisplayIndex = value;

                    }
                }

            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "OnColumnReordered Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// During a sort, moves the horizontal scroll bar back to the position saved before
        /// sorting. Window painting is locked around the move.
        /// </summary>
        private void UpdateListview()
        {
            if (_isSorting)
                if (_horzScrollPos != Win32.GetScrollPos(Handle, Win32.SB_HORZ))
                {
                    Win32.LockWindowUpdate(Handle);
                    Win32.SetScrollPos(Handle, Win32.SB_HORZ, _horzScrollPos, true);
                    Win32.LockWindowUpdate(IntPtr.Zero);
                }
        }

        public void SetController(UGController controller)
        {
            mPublisher = controller;
        }

        /// <summary>
        /// Sets every selected row to check. It works on copies of the selected indices and of
        /// ListItems, so the loop does not hold the list lock. Only rows whose state actually
        /// changes are counted, grouped by parent node. After the loop, one ItemCheckChanged
        /// notification per parent is sent, except in the destination pane.
        /// </summary>
        private void CheckSelectedGroup(bool check)
        {
            int[] indices = new int[SelectedIndices.Count];
            SelectedIndices.CopyTo(indices, 0);
            UGListItem[] items = new UGListItem[ListItems.Count];
            lock (ListItems)
            {
                ListItems.CopyTo(items, 0);
            }
            try
            {
                Dictionary<BaseId, int> checkedItems = new Dictionary<BaseId, int>();
                for (int i = 0; i < indices.Length; i++)
                {
                    if (IsDisposed)
                        return;
                    UGListItem item = null;
                    // Indices beyond the copied list are skipped.
                    if (items.Length > indices[i])
                        item = items[indices[i]];

                    if (item != null && item.ItemInfo != null && item.ItemInfo.Checked != check)
                    {
                        // The visible count changes only for items that count toward it. With
                        // filtering active that is every row, since ListItems is already filtered.
                        // With it off, only rows that match the filter text count.
                        if (FilterActive || CheckItemFilter(item))
                        {
                            if (item.ItemInfo.Checked)
                                CheckedFilterItemsCount--;
                            else
                                CheckedFilterItemsCount++;
                        }

                        item.SetChecked(!item.ItemInfo.Checked);
                        if (ControlOwned > 0)
                        {
                            mPublisher.Notify(UGCommand.SetNodeItemCheck, item.ItemInfo, ControlOwned.ToString());
                        }

                        // Changes are counted per parent. Example: three selected items of one
                        // folder produce one notification with count 3, or -3 when unchecking.
                        if (!checkedItems.ContainsKey(item.ItemInfo.Description.obj_id.Parent))
                            checkedItems.Add(item.ItemInfo.Description.obj_id.Parent, 1);
                        else
                            checkedItems[item.ItemInfo.Description.obj_id.Parent]++;
                    }
                }

                if (ControlOwned != ControlOwned.Destination)
                {
                    foreach (BaseId idNode in checkedItems.Keys)
                    {
                        ObjId nodeId = new ObjId()
                                       {
                                           Id = idNode.Id,
                                           RootId = idNode.RootId,
                                           SubId = idNode.SubId,
                                           Type = idNode.Type
                                       };
                        ItemsCheckChanged(nodeId, checkedItems[idNode], check);
                    }
                }
                FilteredItemsCheckedCountChanged();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "CheckSelectedGroup Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Sets every visible row that matches the filter to state and counts
        /// CheckedFilterItemsCount again from zero. When checking, both rows already checked and
        /// rows changed are counted, so the total is every matching row. When unchecking the count
        /// stays 0. It writes ItemInfo.Checked directly and repaints with Invalidate.
        /// </summary>
        public void CheckAllFilteredItems(bool state)
        {
            try
            {
                lock (ListItems)
                {
                    CheckedFilterItemsCount = 0;
                    Dictionary<BaseId, int> checkedItems = new Dictionary<BaseId, int>();
                    foreach (UGListItem item in ListItems)
                    {
                        if (state && item.ItemInfo.Checked && CheckItemFilter(item))
                            CheckedFilterItemsCount++;
                        if (item.ItemInfo.Checked != state && CheckItemFilter(item))
                        {
                            if (state)
                                CheckedFilterItemsCount++;
                            item.ItemInfo.Checked = state;
                            if (!checkedItems.ContainsKey(item.ItemInfo.Description.obj_id.Parent))
                                checkedItems.Add(item.ItemInfo.Description.obj_id.Parent, 1);
                            else
                                checkedItems[item.ItemInfo.Description.obj_id.Parent]++;

                            if (ControlOwned > 0)
                            {
                                mPublisher.Notify(UGCommand.SetNodeItemCheck, item.ItemInfo, ControlOwned.ToString());
                            }
                        }
                    }
                    if (ControlOwned != ControlOwned.Destination)
                    {
                        foreach (BaseId idNode in checkedItems.Keys)
                        {
                            ObjId nodeId = new ObjId()
                                       {
                                           Id = idNode.Id,
                                           RootId = idNode.RootId,
                                           SubId = idNode.SubId,
                                           Type = idNode.Type
                                       };
                            ItemsCheckChanged(nodeId, checkedItems[idNode], state);
                        }
                    }
                    Invalidate();
                    // Raises 1 or 0 directly, without the comparison made by
                    // FilteredItemsCheckedCountChanged.
                    ItemCheckChanged(state ? 1 : 0);
                }
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "CheckAllFilteredItems Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Sends a signed number of check changes for one parent node: +n when checking and -n when
        /// unchecking; 4 items unchecked gives Count = -4. Nothing is sent for the destination pane
        /// or for a zero count.
        /// </summary>
        private void ItemsCheckChanged(ObjId nodeId, int itemsCount, bool state)
        {
            if (ControlOwned != ControlOwned.Destination && itemsCount > 0)
            {
                long state2 = state ? itemsCount : -itemsCount;
                ObjCount objCount = new ObjCount() { ObjId = nodeId, Count = state2 };
                mPublisher.Notify(UGCommand.ItemCheckChanged, objCount, ControlOwned.ToString());
            }
        }

        /// <summary>
        /// Toggles one item's check, or the whole selection when the item is selected. If a sort
        /// holds the lock or a selection restore is running, the request is stored in
        /// _setSelectionCheck and _listItem and replayed later with skipChecking set, so it is not
        /// deferred again. TryEnter only tests the lock and releases it right away.
        /// </summary>
        private void ToggleItemCheck(UGListItem listItem, bool space = false, bool skipChecking = false)
        {
            lock (_syncObjCheck)
            {
                Log(LogType.Debug, "ToggleItemCheck " + listItem.Name +  " " + listItem.Selected);
                bool multiSelectLocked = Monitor.TryEnter(_lockThreadObject);
                if (!skipChecking)
                {
                    if (_selectionThread || _setSelectedItemsThread != null && _setSelectedItemsThread.ThreadState != ThreadState.Unstarted && _setSelectedItemsThread.ThreadState != ThreadState.Stopped || !multiSelectLocked)
                    {
                        if (multiSelectLocked)
                            Monitor.Exit(_lockThreadObject);
                        _setSelectionCheck = true;
                        // A request from the space key stores null, so the replay uses the row
                        // that is focused at that time.
                        _listItem = space ? null : listItem;
                        return;
                    }
                }

                if (multiSelectLocked)
                    Monitor.Exit(_lockThreadObject);


                bool state = !listItem.ItemInfo.Checked;

                if (listItem.Selected)
                    CheckSelectedGroup(state);
                else
                {
                    // Same counting rule as CheckSelectedGroup: only items that count toward the
                    // visible total change it.
                    if (FilterActive || CheckItemFilter(listItem))
                    {

                        if (listItem.ItemInfo.Checked)
                            CheckedFilterItemsCount--;
                        else
                            CheckedFilterItemsCount++;

                        FilteredItemsCheckedCountChanged();

                    }
                    // The single-item path notifies the controller first. SetItemCheck then
                    // updates the item found by key and sends a +1 or -1 change for its parent.
                    listItem.SetChecked(!listItem.ItemInfo.Checked);
                    mPublisher.Notify(UGCommand.SetNodeItemCheck, listItem.ItemInfo, ControlOwned.ToString());

                    SetItemCheck(listItem.ItemInfo.Description, listItem.ItemInfo.Checked);
                }
               this.Refresh();

            }
        }

        /// <summary>
        /// Toggles the checkbox only when the click falls in a band one glyph wide, centred at half
        /// of the second sub-item's X offset from the row's left edge. Example: second sub-item at
        /// X=40 and a 13-pixel glyph give 40/2 = 20 and 13/2 = 6, so clicks from Left+14 to Left+26
        /// toggle.
        /// </summary>
        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                UGListItem itemUnderCursor = (UGListItem)GetItemAt(e.X, e.Y);
                if (itemUnderCursor != null)
                {
                    ListViewItem.ListViewSubItem s = itemUnderCursor.SubItems[1];
                    if (itemUnderCursor.HasCheckBox)
                    {
                        if (e.X <= itemUnderCursor.Bounds.Left + s.Bounds.X / 2 + StandardCheckBoxSize.Width / 2)
                            if (e.X >= itemUnderCursor.Bounds.Left + s.Bounds.X / 2 - StandardCheckBoxSize.Width / 2)
                                ToggleItemCheck(itemUnderCursor);
                    }

                }

            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "OnMouseClick Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Tells the controller whether to collapse panel 2 of the preview splitter, or of the
        /// EsPreview splitter in the destination pane. It is collapsed when previews are off for
        /// this source type and workspace, unless ignoreFlag keeps it open.
        /// </summary>
        private void SetSplitterInfo(ObjectSourcesTypes objectSourceType, bool ignoreFlag = false)
        {
            SplitterInfo s = new SplitterInfo { Splitter = SplitterInfo.SplitterId.Preview };
            if (ControlOwned == ControlOwned.Destination)
                s.Splitter = SplitterInfo.SplitterId.EsPreview;

            s.PanelNum = 2;
            UGContainer pParent = Parent as UGContainer;
            s.Collapsed = (!UGController.ShowItemPreview(objectSourceType, pParent != null ? pParent.WorkspaceId : 0)) && !ignoreFlag;

            mPublisher.Notify(UGCommand.SetSplitterInfo, s, ControlOwned.ToString());
        }

        /// <summary>
        /// Returns true when there is no filter text, or when a text field contains FilterText
        /// after its text is lowered. Only the ColumnIndexFiltered field is checked when that index
        /// is set. Fields shorter than the filter are skipped without searching.
        /// </summary>
        private bool CheckItemFilter(UGListItem item)
        {
            if (string.IsNullOrEmpty(FilterText))
                return true;
            for (int i = 0; i < item.ItemInfo.Data.Count; i++ )
            {
                if (ColumnIndexFiltered < 0 || ColumnIndexFiltered == i)
                {
                    Field f = item.ItemInfo.Data[i];
                    if (f.HasText && f.Text.Length >= FilterText.Length)
                    {
                        string text = f.Text.ToLower();
                        if(text.Contains(FilterText))
                            {
                                return true;
                            }
                    }
                }
               
            }
            return false;
        }

        /// <summary>
        /// Serves row e.ItemIndex from ListItems. When the virtual size is ahead of the list, for
        /// example the extra row added by AddFakeItem, a blank item with one empty sub-item per
        /// column is returned instead of leaving e.Item unset.
        /// </summary>
        private void UGList_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            try
            {
                if (ListItems.Count > e.ItemIndex)
                    e.Item = ListItems[e.ItemIndex];
                else
                {

                    UGListItem i = new UGListItem();
                    for (int j = 0; j < Columns.Count; j++)
                    {
                        i.SubItems.Add("");
                    }
                    e.Item = i;
                }
                
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "RetrieveVirtualItem Error: " + exc.Message + " " + exc.StackTrace);
            }

        }

        /// <summary>
        /// Draws only headers that carry an image. The check column header, whose field 0 has
        /// ColumnImageIndex equal to ListCacheSize, gets a three-state checkbox. Other image
        /// headers get a centred 16×16 icon. Text headers use default drawing, which is also used
        /// after an error.
        /// </summary>
        private void UGList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            try
            {
                if (e.Header.ImageIndex >= 0)
                {
                    if (VisualStyleRenderer.IsSupported)
                    {
                        DrawThemedBackground(e.Graphics, e.Bounds, e.ColumnIndex, e.State == ListViewItemStates.Selected);
                    }
                    else if (e.State != ListViewItemStates.Selected)
                    {
                        e.DrawBackground();
                    }

                    if (e.Header.Index == 0 && ListColumns[0] != null && ListColumns[0].ColumnImageIndex == ListCacheSize)
                    {
                        // A 13×13 box centred in the header cell.
                        Rectangle itemBounds = new Rectangle(e.Bounds.Left + (e.Bounds.Width - 13) / 2, (e.Bounds.Height - 13) / 2, 13, 13);
                        int checkCount = 0;
                        foreach (UGListItem items in ListItems)
                        {
                            if (items.Checked)
                                checkCount++;
                        }
                        // Checked when the checked count equals Items.Count, mixed when it is
                        // above zero but lower, unchecked at zero; 3 of 10 gives Mixed. The state
                        // is stored on the field, and OnColumnClick reads it to decide which way
                        // to toggle.
                        CheckBoxState state = checkCount > 0 ? checkCount == Items.Count ? CheckBoxState.CheckedNormal : CheckBoxState.MixedNormal : CheckBoxState.UncheckedNormal;
                        ListColumns[0].CheckState = (int)state;
                        DrawCheckBox(e.Graphics, itemBounds, state);
                    }
                    else
                    {
                        Rectangle itemBounds = new Rectangle(e.Bounds.Left + (e.Bounds.Width - 16) / 2, (e.Bounds.Height - 16) / 2, 16, 16);
                        e.Graphics.DrawImage(SmallImageList.Images[e.Header.ImageIndex], itemBounds);
                    }
                }
                else
                    e.DrawDefault = true;
            }

            catch (Exception exc)
            {
                e.DrawDefault = true;
                Log(LogType.FileError, "DrawColumnHeader Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Chooses the themed header part: 2 for the first column, 3 for the last, 1 otherwise. The
        /// last-column test runs second, so it wins when there is a single column. The state is 3
        /// when selected, 2 under the cursor, 4 for the sorted column, and 1 otherwise, tested in
        /// that order.
        /// </summary>
        private void DrawThemedBackground(Graphics g, Rectangle r, int columnIndex, bool isSelected)
        {
            int left = 1;
            if (columnIndex == 0 && VisualStyleRenderer.IsElementDefined(VisualStyleElement.Header.ItemLeft.Normal))
                left = 2;

            if (columnIndex == Columns.Count - 1 && VisualStyleRenderer.IsElementDefined(VisualStyleElement.Header.ItemRight.Normal))
                left = 3;

            int headerState = 1;
            if (isSelected)
                headerState = 3;
            else if (columnIndex == ColumnIndexUnderCursor)
                headerState = 2;
            else if (columnIndex == _activeSortColumn)
                headerState = 4;

            VisualStyleRenderer renderer = new VisualStyleRenderer("HEADER", left, headerState);
            renderer.DrawBackground(g, r);
        }

        /// <summary>
        /// Converts the cursor position to client coordinates, adds the horizontal scroll offset,
        /// and hit-tests the header control. Returns -1 when the hit-test flags do not match
        /// HeaderHitTestFlags.
        /// </summary>
        private int ColumnIndexUnderCursor
        {
            get
            {
                Point lp = PointToClient(Cursor.Position);
                lp.X += Win32.GetScrollPos(Handle, Win32.SB_HORZ);
                return GetColumnUnderPoint(GetHeaderHandle(this.Handle), lp);
            }
        }

        private static IntPtr GetHeaderHandle(IntPtr hListView)
        {
            return Win32.SendMessage(hListView, Win32.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
        }

        private static int GetColumnUnderPoint(IntPtr handle, Point pt)
        {
            return HeaderControlHitTest(handle, pt, HeaderHitTestFlags);
        }

        /// <summary>
        /// The hit-test message fills in the structure; iItem is returned only if its flags share a
        /// bit with flag.
        /// </summary>
        private static int HeaderControlHitTest(IntPtr handle, Point pt, int flag)
        {
            Win32.HDHITTESTINFO hitTestInfo = new Win32.HDHITTESTINFO
                                              {
                                                  pt_x = pt.X,
                                                  pt_y = pt.Y
                                              };
            Win32.SendMessageHDHITTESTINFO(handle, Win32.HDM_HITTEST, IntPtr.Zero, hitTestInfo);
            if ((hitTestInfo.flags & flag) != 0)
            {
                return hitTestInfo.iItem;
            }
            return -1;
        }

        /// <summary>
        /// Paints one cell: a background that follows selection and focus, a checkbox in column 0
        /// when checkboxes are on, an icon for icon fields, then filter highlights and text.
        /// ItemInfo.Data is indexed by sub-item position, so it needs at least as many entries as
        /// the row has sub-items.
        /// </summary>
        private void UGList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            try
            {
                Rectangle r = e.Bounds;
                bool isDefaultDraw = false;
                UGListItem listItem = (UGListItem)e.Item;
                if (listItem.ItemInfo == null) return;
                Color textColor = SystemColors.ControlText;

                // Finds where e.SubItem sits in the row to get its index into ItemInfo.Data; if it
                // is not found, default drawing is used.
                for (int index = 0; index < e.Item.SubItems.Count; ++index)
                {
                    Field f = listItem.ItemInfo.Data[index];
                    ListViewItem.ListViewSubItem SubItem = e.Item.SubItems[index];
                    if (SubItem == e.SubItem)
                    {
                        // An icon-only cell centres its icon; a cell with text starts the icon at
                        // its left edge.
                        int x = SubItem.Bounds.Location.X + SubItem.Bounds.Width / 2 - SystemInformation.SmallIconSize.Width / 2;
                        if (f.HasText)
                        {
                            x = SubItem.Bounds.Location.X;
                        }

                        PointF iconPoint = new PointF(x, SubItem.Bounds.Location.Y);
                        
                        if (index == 0)
                        {
                            // When column 0 has been dragged away from the first position, its
                            // bounds are built from the column displayed just before it.
                            if (Columns[0].DisplayIndex != 0)
                                r = GetFirstColumnCorrectRectangle(e.Item);

                            iconPoint = new PointF(r.Left, SubItem.Bounds.Location.Y);
                        }
                        

                        
                        Color backgroundColor = BackColor;
                        if (listItem.Selected)
                        {
                            if (Focused)
                            {
                                backgroundColor = SystemColors.Highlight;
                            }
                            else if (!HideSelection)
                            {
                                backgroundColor = SystemColors.ControlDark;
                            }
                        }

                        using (Brush b = new SolidBrush(backgroundColor))
                        {
                            Rectangle rFillRect = r;
                            // Shrunk by one pixel on every side, so the fill leaves a one-pixel
                            // margin in the cell.
                            rFillRect.Inflate(-1, -1);
                            e.Graphics.FillRectangle(b, rFillRect);
                        }

                        if (f.HasIcon || f.HasCheck || (f.HasText && !string.IsNullOrEmpty(e.SubItem.Text)))
                        {
                            if (index == 0)
                            {
                                if (CheckBoxes)
                                {
                                    var state = CheckBoxState.UncheckedNormal;
                                    if (listItem.Checked)
                                        state = CheckBoxState.CheckedNormal;

                                    Rectangle bounds = DrawCheckBox(e.Graphics, r, state);
                                    // Icon and text start 5 pixels to the right of the checkbox.
                                    iconPoint = new PointF(bounds.X + bounds.Width + 5, iconPoint.Y);
                                }
                                else if (f.HasIcon)
                                    iconPoint.X += 5;
                            }

                            string text = e.SubItem.Text;

                            if (f.HasIcon)
                            {
                                using (Image image = SmallImageList.Images[GetItemImageIndex(f, listItem.ItemInfo)])
                                {
                                    e.Graphics.DrawImage(image, iconPoint);
                                }
                                // Items flagged DF_ITEM_HIDDEN get a second image drawn over the
                                // icon in column 1.
                                if ((listItem.ItemInfo.Description.DataState & DataStateMask.DF_ITEM_HIDDEN) == DataStateMask.DF_ITEM_HIDDEN && SmallImageList.Images.Count > LogItemIconIndex && index == 1)
                                {
                                    using (Image image = SmallImageList.Images[LogItemIconIndex])
                                    {
                                        e.Graphics.DrawImage(image, iconPoint);
                                    }
                                }
                            }

                            if (SubItem.ForeColor != textColor) SubItem.ForeColor = textColor;

                            using (StringFormat sf = new StringFormat())
                            {
                                sf.LineAlignment = StringAlignment.Center;
                                RectangleF rectf = new RectangleF(new PointF(iconPoint.X + SystemInformation.SmallIconSize.Width, iconPoint.Y + 1), new SizeF(SubItem.Bounds.Width - SystemInformation.SmallIconSize.Width - 1, SubItem.Bounds.Height - 2));
                                if (!f.HasIcon)
                                {
                                    // Highlights are drawn before the text, so the text appears on
                                    // top of them. With the SQL component initialized, the literal
                                    // text NULL is measured and drawn in italics.
                                    if (FilterActive || HighlightsActivate)
                                        if (ColumnIndexFiltered == -1 || ColumnIndexFiltered == index)
                                            DrawGdiTextHighlighting(e.Graphics, r, text, UGController.IsSqlDllInited && text.Equals("NULL") ? new Font(Font.FontFamily, Font.Size, FontStyle.Italic) : Font, listItem.Selected && Focused);
                                }

                                Color baseColor = SystemColors.MenuText;

                                if (e.Item.Selected)
                                {
                                    if (Focused || !HideSelection)
                                        baseColor = SystemColors.HighlightText;
                                }
                                // Icon cells draw their text with DrawString in rectf, to the
                                // right of the icon. Text-only cells use GDI text across the whole
                                // cell.
                                if (f.HasIcon)
                                {
                                    using (Brush foreColorBrush = new SolidBrush(baseColor))
                                    {
                                        e.Graphics.DrawString(text, Font, foreColorBrush, rectf, sf);
                                    }
                                }
                                else
                                    if (f.HasText)
                                    {
                                        DrawTextGdi(e.Graphics, r, text, UGController.IsSqlDllInited && text.Equals("NULL") ? new Font(Font.FontFamily, Font.Size, FontStyle.Italic) : Font, baseColor);
                                    }
                            }
                        }
                        isDefaultDraw = true;
                    }
                }
                if (!isDefaultDraw)
                    e.DrawDefault = true;
            }

            catch (Exception exc)
            {
                Log(LogType.FileError, "DrawSubItem Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Finds the column displayed just left of column 0 and returns a rectangle that starts at
        /// that column's right edge and has column 0's width. It is called only when column 0 is
        /// not displayed first, so such a column exists.
        /// </summary>
        private Rectangle GetFirstColumnCorrectRectangle(ListViewItem item)
        {
            int secondColumnIndex = 1;
            for (; secondColumnIndex < Columns.Count; secondColumnIndex++)
            {
                if (Columns[secondColumnIndex].DisplayIndex == Columns[0].DisplayIndex - 1)
                    break;
            }
            Rectangle r = item.SubItems[secondColumnIndex].Bounds;
            return new Rectangle(r.Right, item.SubItems[secondColumnIndex].Bounds.Y, Columns[0].Width,
                                 item.SubItems[secondColumnIndex].Bounds.Height);
        }

        private Rectangle DrawCheckBox(Graphics g, Rectangle r, CheckBoxState boxState)
        {
            // Calculate the bounds of the checkbox
            r = CalculateCheckBoxBounds(g, r);
            // Draw the check box
            CheckBoxRenderer.DrawCheckBox(g, r.Location, boxState);
            return r;
        }

        private Rectangle CalculateCheckBoxBounds(Graphics g, Rectangle cellBounds)
        {
            return AlignRectangle(cellBounds, new Rectangle(0, 0, StandardCheckBoxSize.Width, StandardCheckBoxSize.Height));
        }

        /// <summary>
        /// Centres inner in outer on each axis where inner is smaller, and otherwise keeps outer's
        /// edge. Example: a 13×13 glyph in a 40×20 cell at (100,5) gives X = 100 + (20 - 6) = 114
        /// and Y = 5 + (20 - 13)/2 = 8.
        /// </summary>
        protected virtual Rectangle AlignRectangle(Rectangle outer, Rectangle inner)
        {
            Rectangle result = new Rectangle(outer.Location, inner.Size);

            if (inner.Width < outer.Width)
                result.X = outer.Left + (outer.Width / 2 - inner.Width / 2);


            if (inner.Height < outer.Height)
                result.Y = outer.Top + (outer.Height - inner.Height) / 2;

            return result;
        }

        /// <summary>
        /// Single-line text, vertically centred, cut with an ellipsis when it does not fit, and
        /// with ampersands drawn literally instead of as prefixes.
        /// </summary>
        protected virtual void DrawTextGdi(Graphics g, Rectangle r, string txt, Font font,
                                           Color color)
        {
            Color backColor = Color.Transparent;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            TextRenderer.DrawText(g, txt, font, r, color,
                                  backColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsTranslateTransform);
        }

        /// <summary>
        /// For each place where FilterText occurs in the lowered text, measures the text before it
        /// and the match itself and draws a rounded frame at that spot. Each measured width is
        /// reduced by 6 pixels to allow for the padding TextRenderer.MeasureText adds. A frame that
        /// runs past the cell is cut to the cell, and the loop stops at the first match that starts
        /// beyond it.
        /// </summary>
        protected virtual void DrawGdiTextHighlighting(Graphics g, Rectangle r, string txt, Font font, bool selected)
        {
            if (string.IsNullOrEmpty(FilterText) || string.IsNullOrEmpty(txt))
                return;
            Font origFont = font;
            foreach (int i in Utils.FindSubStringIndexes(txt.ToLower(), FilterText))
            {

                CharacterRange range = new CharacterRange(i, FilterText.Length);
                Size sz = Size.Empty;

                if (range.First > 0)
                {
                    string origStr = txt.Substring(0, range.First);

                    sz = TextRenderer.MeasureText(g, origStr, origFont, r.Size, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsTranslateTransform);
                    sz.Width -= 6;
                }


                string str = txt.Substring(range.First, range.Length);

                Size strSz = TextRenderer.MeasureText(g, str, origFont, r.Size, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsTranslateTransform);
                strSz.Width -= 6;

                const int XOFFSET = 1;

                // Example: text before the match measuring 46 pixels gives 40 after the reduction,
                // so the frame starts at r.X + 41.
                float x = r.X + sz.Width + XOFFSET;
                float y = r.Top + 1;

                if (x >= r.X + r.Width)
                    return;
                if (x + strSz.Width > r.X + r.Width)
                    strSz.Width = r.X + r.Width - (int)x;
                   
                DrawSubstringFrame(g, x, y, strSz.Width, strSz.Height, selected);

            }

        }

        /// <summary>
        /// Fills and outlines the frame, in a darker colour when the row is selected and the list
        /// has focus.
        /// </summary>
        protected virtual void DrawSubstringFrame(Graphics g, float x, float y, float width,
                                                      float height, bool selected)
        {
            using (GraphicsPath pathRoundRect = GetRoundedRect(x, y, width, height, 3))
            {
                Brush highliteBrush = selected
                                          ? new SolidBrush(Color.DarkGoldenrod)
                                          : new SolidBrush(Color.Gold);
                Pen Pen = new Pen(highliteBrush);
                g.FillPath(highliteBrush, pathRoundRect);
                g.DrawPath(Pen, pathRoundRect);
                highliteBrush.Dispose();
            }
        }

        /// <summary>
        /// Produces a rounded rectangle path the given parameters.
        /// This path calls GetRoundedRect(RectangleF).
        /// </summary>
        /// <returns>Rounded rectangle path</returns>
        private GraphicsPath GetRoundedRect(float x, float y, float width, float height, float diameter)
        {
            RectangleF bounds = new RectangleF(x, y, width, height);
            return GetRoundedRect(bounds, diameter);
        }

        /// <summary>
        /// Produces a rounded rectangle path the given parameters
        /// </summary>
        /// <returns>Rounded rectangle path</returns>
        private GraphicsPath GetRoundedRect(RectangleF rect, float diameter)
        {
            GraphicsPath path = new GraphicsPath();

            // Each corner is a quarter arc of the given diameter. The arc rectangle moves
            // clockwise around the bounds, starting at the top-left. A diameter of zero or less
            // gives a plain rectangle.
            if (diameter > 0)
            {
                RectangleF arc = new RectangleF(rect.X, rect.Y, diameter, diameter);
                path.AddArc(arc, 180, 90);
                arc.X = rect.Right - diameter;
                path.AddArc(arc, 270, 90);
                arc.Y = rect.Bottom - diameter;
                path.AddArc(arc, 0, 90);
                arc.X = rect.Left;
                path.AddArc(arc, 90, 90);
                path.CloseFigure();
            }
            else
            {
                path.AddRectangle(rect);
            }

            return path;
        }

        /// <summary>
        /// A message whose number equals LoadAfterItemsCount is not passed to the base notification
        /// handler.
        /// </summary>
        protected override void OnNotifyMessage(Message m)
        {
            if (m.Msg != LoadAfterItemsCount)
            {
                base.OnNotifyMessage(m);
            }
        }

        /// <summary>
        /// Updates the checkbox of the item found by key. Then, unless tree sync is off, no
        /// controller is set or this is the destination pane, sends a single +1 or -1 change for
        /// the item's parent node. _action is cleared on every exit.
        /// </summary>
        private void SetItemCheck(ObjId objId, bool isChecked, bool synchronizeTree = true)
        {
            try
            {
                SetHashTableCheck(objId, isChecked);

                if (!synchronizeTree || mPublisher == null || ControlOwned == ControlOwned.Destination) 
                    return;

                ObjId nodeId = new ObjId()
                               {
                                   Id = objId.Parent.Id,
                                   RootId = objId.Parent.RootId,
                                   SubId = objId.Parent.SubId,
                                   Type = objId.Parent.Type
                               };
                ItemsCheckChanged(nodeId, 1, isChecked);
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "SetItemCheck error " + exc.Message + "  "+ exc.StackTrace);
            }
            finally
            {
                _action = false;
            }
        }

        /// <summary>
        /// Takes the id and check state from itemInfo.
        /// </summary>
        public void SetItemCheck(ItemInfo itemInfo, bool synchronizeTree = true)
        {
            SetItemCheck(itemInfo.Description, itemInfo.Checked, synchronizeTree);
        }

        /// <summary>
        /// If a row is already selected, runs selection handling for it again and returns false.
        /// Otherwise selects row 0 and returns true. With an empty list, asks the controller to
        /// show preview tab 0 and returns false.
        /// </summary>
        public bool SelectFirstItem()
        {
            if (ListItems.Count > 0)
            {
                lock (ListItems)
                {
                    foreach (UGListItem item in ListItems)
                    {
                        if (item.Index != -1 && SelectedIndices.Contains(item.Index))
                        {
                            OnItemSelectionChanged(this, new ListViewItemSelectionChangedEventArgs(item, item.Index, item.Selected));
                            return false;
                        }
                    }
                }
                
                SelectedIndices.Clear();
                SelectedIndices.Add(0);
                OnItemSelectionChanged(this, new ListViewItemSelectionChangedEventArgs(ListItems[0], 0, true));

                return true;
            }
            else
            {
                if(mPublisher != null)
                    mPublisher.Notify(UGCommand.SelectPreviewTabByIndex, 0, "");
            }
            return false;
        }

        /// <summary>
        /// Clears the sort column and sets the order to Descending, so the next header click
        /// switches it to Ascending.
        /// </summary>
        public void ClearSort()
        {
            ActiveSortColumn = -1;
            PreviousSortColumn = -1;
            Sorting = SortOrder.Descending;
        }

        #region Save/Load settings
        /// <summary>
        /// Writes the shared static settings, including changes made by any instance.
        /// </summary>
        public void SaveSettings()
        {
            XmlManager.SaveListSettings(ColumnOrderSettings);
        }

        /// <summary>
        /// Fills the static settings again from the user XML node UGList/ColumnsSettings. Each
        /// child becomes a NodeSettings (ID attribute), and each grandchild a ColumnSettings (Text
        /// attribute). DisplayIndex, Width and Visible elements are matched without regard to case.
        /// A value that fails to parse is logged and left at 0, 0 or true. A missing node leaves
        /// the list empty.
        /// </summary>
        public void LoadSettings()
        {
            ColumnOrderSettings.Clear();
            XmlNode columnsSettingsNode = XmlManager.GetUserNode("UGList/ColumnsSettings");
            if (columnsSettingsNode == null)
                return;
            foreach (XmlNode columnSettings in columnsSettingsNode.ChildNodes)
            {
                int nodeTypeId = Convert.ToInt32(columnSettings.Attributes["ID"].Value);
                NodeSettings nSetting = new NodeSettings(nodeTypeId);
                foreach (XmlNode columnSetting in columnSettings.ChildNodes)
                {

                    string columnName = columnSetting.Attributes["Text"].Value;
                    int displayIndex = 0;
                    int width = 0;
                    bool visible = true;
                    foreach (XmlNode columnNode in columnSetting.ChildNodes)
                    {
                        if (String.Equals(columnNode.Name, "DisplayIndex", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                displayIndex = Convert.ToInt32(columnNode.InnerText);
                            }
                            catch (FormatException e)
                            {
                                Log(LogType.FileWarn, string.Format("Load DisplayIndex for column {0} failed. {1}", columnName, e.Message));
                            }
                            
                        }

                        if (String.Equals(columnNode.Name, "Width", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                width = Convert.ToInt32(columnNode.InnerText);
                            }
                            catch (FormatException e)
                            {
                                Log(LogType.FileWarn, string.Format("Load Width for column {0} failed. {1}", columnName, e.Message));
                            }
                        }

                        if (String.Equals(columnNode.Name, "Visible", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                visible = Convert.ToBoolean(columnNode.InnerText);
                            }
                            catch (FormatException e)
                            {
                                Log(LogType.FileWarn, string.Format("Load Visible for column {0} failed. {1}", columnName, e.Message));
                            }
                        }
                    }

                    ColumnSettings setting = new ColumnSettings(columnName, displayIndex, width, visible);
                    nSetting.ColumnsSettings.Add(setting);
                }


                ColumnOrderSettings.Add(nSetting);
            }
        }

        /// <summary>
        /// Returns the settings for a node type and creates an empty entry the first time, so
        /// callers always get an object they can write to.
        /// </summary>
        private NodeSettings GetNodeSettings(int nodeTypeId)
        {

            foreach (NodeSettings setting in ColumnOrderSettings)
            {
                if(setting.NodeTypeId == nodeTypeId)
                    return setting;
            }
            NodeSettings nSetting = new NodeSettings(nodeTypeId);
            ColumnOrderSettings.Add(nSetting);
            return nSetting;
        }

        private ColumnSettings GetColumnSettings(int nodeTypeId, string columnName)
        {
            //находим NodeSetting для нужного ноды
            NodeSettings nodeSettings = GetNodeSettings(nodeTypeId);
            //внутри ищем нашу колонку
            foreach (ColumnSettings setting in nodeSettings.ColumnsSettings)
            {
                // Column names compare case-insensitively under the current culture.
                if (string.Equals(setting.ColumnName, columnName, StringComparison.CurrentCultureIgnoreCase))
                    return setting;
            }
            //если не нашли, то создаем новый внутри NodeSetting
            ColumnSettings colSettings = new ColumnSettings(columnName);
            nodeSettings.ColumnsSettings.Add(colSettings);
            return colSettings;
        }
        #endregion

        #region Sorting support

        // This class is an implementation of the 'IComparer' interface.
        private class ListSorter : IComparer<UGListItem>
        {
            /// <summary>
            /// Description alias whose items, when their check state is equal, are ordered by image
            /// index in the checkbox column.
            /// </summary>
            private const string FileAlias = "files"; 
            private readonly UGList _mList;

            public ListSorter(UGList list)
            {
                _mList = list;
            }

            /// <summary>
            /// Orders by the active sort column first, then breaks ties with each other column in
            /// index order. An exception makes the two items compare equal.
            /// </summary>
            public int Compare(UGListItem x, UGListItem y)
            {
                try
                {
                    if (_mList.Columns.Count == 0)
                        return 0;
                    int nRes = Compare(x, y, _mList.ActiveSortColumn);
                    if (nRes != 0)
                    {
                        return nRes;
                    }
                    for (int i = 0; i < _mList.Columns.Count; ++i)
                    {
                        if (i != _mList.ActiveSortColumn)
                        {
                            nRes = Compare(x, y, i);
                            if (nRes != 0)
                            {
                                return nRes;
                            }
                        }
                    }
                }
                catch
                {
                    return 0;
                }


                return 0;
            }

            /// <summary>
            /// Signed order for one column. Column 0 counts as the checkbox column when the last
            /// field in ListColumns is checkable: checked items come after unchecked ones before
            /// direction is applied. Other columns try each type bit in the column mask until
            /// CompareByParam gives a result. The helpers put larger values first, so results are
            /// negated for ascending order.
            /// </summary>
            private int Compare(UGListItem x, UGListItem y, int activeSortColumn)
            {
                try
                {
                    int nRes = 0;
                    if (activeSortColumn == -1)
                        return nRes;
                    if (activeSortColumn == 0 && _mList.ListColumns[_mList.ListColumns.Count - 1].IsCheckable)
                    {
                        bool xR = x.ItemInfo.Checked;
                        bool yR = y.ItemInfo.Checked;
                        if (xR && !yR)
                        {
                            nRes = 1;
                        }
                        else if (!xR && yR)
                        {
                            nRes = -1;
                        }
                        else
                        {
                            // Two file items with equal check state are ordered by image index,
                            // with the sort direction applied. Any other equal pair compares equal
                            // here.
                            if (String.Equals(x.ItemInfo.Description.Alias, FileAlias, StringComparison.OrdinalIgnoreCase) && String.Equals(y.ItemInfo.Description.Alias, FileAlias, StringComparison.OrdinalIgnoreCase))
                            {
                                if (x.ImageIndex > y.ImageIndex)
                                {
                                    nRes = 1;
                                }
                                else if (x.ImageIndex < y.ImageIndex)
                                {
                                    nRes = -1;
                                }
                                else
                                    nRes = 0;
                                if (_mList.Sorting == SortOrder.Ascending)
                                    return -nRes;
                                return nRes;
                            }
                            
                            return 0;
                        }

                        if (_mList.Sorting == SortOrder.Ascending)
                            return -nRes;
                        return nRes;
                    }
                    List<int> columnMask = _mList.ListColumns[activeSortColumn].ColumnMask;
                    for (int i = 0; i < columnMask.Count; ++i)
                    {
                        if (_mList.CompareByParam(columnMask[i], activeSortColumn, ref nRes, x, y))
                        {
                            if (nRes == 0)
                            {
                                // When the column compares equal, the first column with the Time
                                // bit decides, and its result is returned directly.
                                var dateTimeIndex = GetFieldIndex(FieldType.Time);
                                if (dateTimeIndex != -1)
                                {
                                    List<int> columnMask1 = _mList.ListColumns[dateTimeIndex].ColumnMask;
                                    foreach (int paramMask in columnMask1)
                                    {
                                        if (_mList.CompareByParam(paramMask, dateTimeIndex, ref nRes, x, y))
                                        {
                                            return nRes;
                                        }
                                    }
                                }
                            }
                            if (_mList.Sorting == SortOrder.Ascending)
                                return -nRes;
                            return nRes;
                        }
                    }
                    return 0;

                }
                catch
                {
                    return 0;
                }
            }

            /// <summary>
            /// Index of the first column whose Type shares any bit with type, or -1.
            /// </summary>
            private int GetFieldIndex(FieldType type)
            {
                for (int i = 0; i < _mList.ListColumns.Count; i++)
                {
                    Field column = _mList.ListColumns[i];
                    if ((column.Type & (int)type) != 0)
                        return i;
                }

                return -1;
            }
        }
        #endregion

        #region Threads
        /// <summary>
        /// Passed as the single start argument to SetSelectedItemsThread.
        /// </summary>
        private struct SelectedAndFocusItemsIds
        {
            public List<ulong> SelectedItemsId;
            public ulong FocusedItemId;
        }

        /// <summary>
        /// Reversed order: returns 1 when n1 &lt; n2 and -1 when it is greater, so an ascending
        /// sort needs the caller to negate it. Example: CompareDigit(3, 7) = 1.
        /// </summary>
        private int CompareDigit(int n1, int n2)
        {
            if (n1 < n2)
                return 1;
            if (n1 == n2)
                return 0;

            return -1;
        }

        /// <summary>
        /// Same reversed order as CompareDigit, applied to DateTime values.
        /// </summary>
        private int CompareDateTime(DateTime n1, DateTime n2)
        {
            if (n1 < n2)
                return 1;
            if (n1 == n2)
                return 0;

            return -1;
        }

        /// <summary>
        /// Compares field nCol of two items for one type bit nParam. Returns false when neither
        /// field has the bit, or nParam is not a handled type, so the caller tries the next bit. If
        /// only one field has it, that item comes first: nRes is -1 when only li1 has it, before
        /// direction is applied.
        /// </summary>
        private bool CompareByParam(int nParam, int nCol, ref int nRes, UGListItem li1, UGListItem li2)
        {
            bool bExist = false;
            bool bExist2 = false;
            if (li1.ItemInfo.Data.Count > nCol)
            {
                if ((li1.ItemInfo.Data[nCol].Type & nParam) != 0)
                    bExist = true;
            }

            if (li2.ItemInfo.Data.Count > nCol)
            {
                if ((li2.ItemInfo.Data[nCol].Type & nParam) != 0)
                    bExist2 = true;
            }


            if (nParam == (int)FieldType.Digit)
            {
                if (bExist && bExist2)
                {
                    int nDigit1 = li1.ItemInfo.Data[nCol].Digit;
                    int nDigit2 = li2.ItemInfo.Data[nCol].Digit;
                    nRes = CompareDigit(nDigit1, nDigit2);
                }
                else
                    if (!bExist && bExist2)
                        nRes = 1;
                    else
                        if (bExist)
                            nRes = -1;
                        else
                            return false;
                return true;

            }

            if (nParam == (int)FieldType.Time)
            {
                if (bExist && bExist2)
                {
                    DateTime dt1 = li1.ItemInfo.Data[nCol].Time;
                    DateTime dt2 = li2.ItemInfo.Data[nCol].Time;
                    nRes = CompareDateTime(dt1, dt2);
                }
                else
                    if (!bExist && bExist2)
                        nRes = 1;
                    else
                        if (bExist)
                            nRes = -1;
                        else
                            return false;
                return true;

            }


            if (nParam == (int)FieldType.Icon)
            {
                if (bExist && bExist2)
                {
                    int nIcon1 = li1.ItemInfo.Data[nCol].Icon;
                    int nIcon2 = li2.ItemInfo.Data[nCol].Icon;
                    nRes = CompareDigit(nIcon1, nIcon2);
                }
                else if (!bExist && bExist2)
                    nRes = 1;
                else if (bExist)
                    nRes = -1;
                else
                    return false;

                return true;
            }

            if (nParam == (int)FieldType.Text)
            {
                if (bExist && bExist2)
                {
                    string str1 = li1.ItemInfo.Data[nCol].Text;
                    string str2 = li2.ItemInfo.Data[nCol].Text;

                    // A leading "re: " or "fw: " is ignored regardless of case; both prefixes are
                    // four characters long, so one Substring length serves both. Example: "RE:
                    // Budget" and "Budget" compare equal.
                    if (str1.ToLower().StartsWith("re: ") || str1.ToLower().StartsWith("fw: "))
                        str1 = str1.Substring("re: ".Length);
                    if (str2.ToLower().StartsWith("re: ") || str2.ToLower().StartsWith("fw: "))
                        str2 = str2.Substring("re: ".Length);

                    // Negated so that, as in CompareDigit, larger strings come first before the
                    // caller applies direction.
                    nRes = -string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase);
                }
                else
                    if (!bExist && bExist2)
                        nRes = 1;
                    else
                        if (bExist)
                            nRes = -1;
                        else
                            return false;
                return true;

            }

            if (nParam == (int)FieldType.FullString)
            {
                if (bExist && bExist2)
                {
                    string str1 = li1.ItemInfo.Data[nCol].Text;
                    string str2 = li2.ItemInfo.Data[nCol].Text;
                    int nBegin1 = li1.ItemInfo.Data[nCol].Digit;
                    int nBegin2 = li2.ItemInfo.Data[nCol].Digit;

                    // Digit holds the position where the compared text starts, so it has to lie
                    // within the text.
                    str1 = str1.Substring(nBegin1);
                    str2 = str2.Substring(nBegin2);
                    nRes = -string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase);
                }
                else
                    if (!bExist && bExist2)
                        nRes = 1;
                    else
                        if (bExist)
                            nRes = -1;
                        else
                            return false;
                return true;

            }

            return false;
        }

        /// <summary>
        /// Moves the header sort arrow. If the previous column differs from the new one, both arrow
        /// flags are cleared on it. Then, unless the new column shows an image, the up arrow is set
        /// for Ascending and the down arrow otherwise. It reads and writes the header items, so
        /// their other format bits stay as they were.
        /// </summary>
        public static void SetSortIcons(IntPtr hListView, SortOrder columnSorting, int previouslySortedColumn, int newSortColumn, bool containIcon)
        {
                IntPtr hHeader = GetHeaderHandle(hListView);
                IntPtr columnIndexToAdd = new IntPtr(newSortColumn);
                IntPtr columnIndexToRemove = new IntPtr(previouslySortedColumn);
                if (previouslySortedColumn != -1 && previouslySortedColumn != newSortColumn)
                {
                    Win32.HDITEM hdItem = new Win32.HDITEM
                                          {
                                              mask = Win32.HdiFormat
                                          };

                    Win32.SendMessageHDITEM(hHeader, Win32.HDM_GETITEM, columnIndexToRemove, ref hdItem);
                    hdItem.fmt &= ~(Win32.HDF_SORTDOWN | Win32.HDF_SORTUP);
                    Win32.SendMessageHDITEM(hHeader, Win32.HDM_SETITEM, columnIndexToRemove, ref hdItem);
                }

                if (containIcon)
                {
                    return;
                }

                {
                    Win32.HDITEM hdItem = new Win32.HDITEM
                                          {
                                              mask = Win32.HdiFormat
                                          };

                    Win32.SendMessageHDITEM(hHeader, Win32.HDM_GETITEM, columnIndexToAdd, ref hdItem);
                    if (columnSorting == SortOrder.Ascending)
                    {
                        hdItem.fmt &= ~Win32.HDF_SORTDOWN;
                        hdItem.fmt |= Win32.HDF_SORTUP;
                    }
                    else
                    {
                        hdItem.fmt &= ~Win32.HDF_SORTUP;
                        hdItem.fmt |= Win32.HDF_SORTDOWN;
                    }

                    Win32.SendMessageHDITEM(hHeader, Win32.HDM_SETITEM, columnIndexToAdd, ref hdItem);
                }
        }

        /// <summary>
        /// Sort order and column stored per node in _nodesSorting.
        /// </summary>
        private struct SortingStruct
        {
            public SortOrder Sorting;
            public int ActiveSortColumn;
        }

        /// <summary>
        /// Header click handler; SortingThread also replays it with a null sender. A click on
        /// column 0 while it is the check column toggles every item. Other clicks reverse or reset
        /// the order and sort while keeping the same items selected. With sorting disabled, only
        /// column 0 is handled.
        /// </summary>
        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                Log(LogType.Debug, "OnColumnClick " + e.Column);
                if (!UseSorting && e.Column != 0)
                    return;

                // A real click that finds the sort lock taken or a selection restore running is
                // stored and replayed later. A replay passes null and skips this test, since its
                // caller already holds the lock.
                if (sender != null)
                {
                    bool bLocked = Monitor.TryEnter(_lockThreadObject);
                    if (!bLocked || _selectionThread)
                    {
                        _column = e;
                        _needColumnSort = true;
                        if (bLocked)
                            Monitor.Exit(_lockThreadObject);
                        return;
                    }
                    if (bLocked)
                        Monitor.Exit(_lockThreadObject);
                }


                try
                {
                //checkbox select all listitems
                if (e.Column == 0 && ListColumns[0] != null && ListColumns[0].HasCheck)
                {

                    MethodInvoker action = delegate
                    {
                        // Checks all rows unless the header box is fully checked, in which case it
                        // unchecks them. The parent of the first row names the node, so the list
                        // must not be empty. Rows already in the target state are first reported
                        // as changing the other way, then all rows are reported. Example: 10 rows
                        // with 4 checked, checking all, sends -4 then +10, net +6.
                        bool check = ListColumns[0].CheckState != (int)CheckBoxState.CheckedNormal;

                        ObjId objId = new ObjId();
                        objId.Id = ListItems[0].ItemInfo.Description.Parent.Id;
                        objId.RootId = ListItems[0].ItemInfo.Description.Parent.RootId;
                        objId.SubId = ListItems[0].ItemInfo.Description.Parent.SubId;
                        objId.Type = ListItems[0].ItemInfo.Description.Parent.Type;

                        int itemCount = 0;
                        foreach (var item in ListItems)
                        {
                            if (item.Checked == check)
                                itemCount++;
                        }
                        ItemsCheckChanged(objId, itemCount, !check);
                        CurrentNodeCheckChanged(check, null);
                        ItemsCheckChanged(objId, ListItems.Count, check);
                    };

                    Invoke(action);
                        return;
                }
                List<ulong> selectedIds = new List<ulong>();
                 // Selection and focus are read through Invoke, so this works on the UI thread and
                 // when replayed from the sorting thread.
                 Invoke((MethodInvoker)(() =>
                {
                    foreach (int index in SelectedIndices)
                    {
                        selectedIds.Add(ListItems[index].ItemInfo.Description.Id);
                    }
                }));

                ulong focusedId = 0;
                UGListItem focusedItem = null;

                Invoke((MethodInvoker) (() => { focusedItem = (UGListItem)FocusedItem; }));
                if (focusedItem != null)
                    focusedId = focusedItem.ItemInfo.Description.Id;

                IntPtr handle = IntPtr.Zero;
                Invoke((MethodInvoker)(() =>
                {
                    handle = Handle;
                }));

                    _horzScrollPos = Win32.GetScrollPos(handle, Win32.SB_HORZ);

                    // If another sort is already running, this click does nothing.
                    if (_action)
                        return;

                    _action = true;
                    _activeSortColumn = e.Column;

                    MethodInvoker action2 = delegate
                    {
                        // A different column starts in ascending order. The same column again, or
                        // the first sort after ClearSort, reverses the order.
                        if (_activeSortColumn != PreviousSortColumn && PreviousSortColumn != -1)
                        {
                            Sorting = SortOrder.Ascending;
                        }

                        else
                        {
                            Sorting = Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                        }
                    };

                    Invoke(action2);

                    Win32.SendMessage(Handle, LvmScroll,
                                    (IntPtr)_horzScrollPos,
                                    IntPtr.Zero);
                SortingFunc(selectedIds, focusedId);
                }
            finally
            {
                _action = false;
            }
        }
            catch (Exception exc)
            {
                Log(LogType.FileError, "ItemListOnColumnClick Error: " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// On the UI thread: sorts ListItems by the active column, updates the header arrows and
        /// stores column and order for the current node. It then reselects items by id, reading the
        /// current selection when none is passed, and restores the horizontal scroll. Returns early
        /// when sorting is disabled or the column is out of range.
        /// </summary>
        private void SortingFunc(List<ulong> selectedItemsId = null, ulong focusedItemId = 0)
        {

            if (!UseSorting)
                return;


            MethodInvoker action = delegate
            {
                if (_activeSortColumn < 0 || _activeSortColumn >= Columns.Count)
                {
                    return;
                }

                SkipColumnWidthChanged = true;
                _itemSelectionChanged = false;

                ListView.SelectedIndexCollection indexes;

                if (selectedItemsId == null)
                {
                    indexes = SelectedIndices;
                    selectedItemsId = new List<ulong>();
                    foreach (int index in indexes)
                    {
                        selectedItemsId.Add(ListItems[index].ItemInfo.Description.Id);
                    }
                }

                if (focusedItemId == 0 && FocusedItem != null)
                {
                    focusedItemId = ((UGListItem)FocusedItem).ItemInfo.Description.Id;
                }

                // A header that shows an image gets no arrow; only the old arrow is removed.
                SetSortIcons(Handle, Sorting, PreviousSortColumn, _activeSortColumn,
                            Columns[_activeSortColumn].ImageIndex != -1);

                PreviousSortColumn = _activeSortColumn;
                _isSorting = true;
                SortingStruct sort = new SortingStruct
                                     {
                                         ActiveSortColumn = _activeSortColumn,
                                         Sorting = Sorting
                                     };
                // Stored per node id, so FillListWithGetted and SortingThread can apply it again.
                if (_nodesSorting.ContainsKey(CurrentNodeId.Id))
                    _nodesSorting[CurrentNodeId.Id] = sort;
                else
                    _nodesSorting.Add(CurrentNodeId.Id, sort);
                
     
                SortListItems();

                if (selectedItemsId != null)
                    SetSelectedItems(selectedItemsId, focusedItemId);

                UpdateListview();
                Invalidate();

                _isSorting = false;
                SkipColumnWidthChanged = false;
            };

            if (InvokeRequired)
            {
                Invoke(action);
            }

            else
            {
                action();
            }
        }

        /// <summary>
        /// Sorts in place under the list lock with a new ListSorter, which reads the current column
        /// and order during the sort.
        /// </summary>
        private void SortListItems()
        {
            if (!UseSorting)
                return;

            ListSorter comparer = new ListSorter(this);
            lock (ListItems)
            {
                ListItems.Sort(comparer);
            }
            
        }

        /// <summary>
        /// Starts a foreground thread that maps the ids to their new row positions. With no ids it
        /// only clears _selectionThread.
        /// </summary>
        private void SetSelectedItems(List<ulong> selectedItemsId, ulong focusedItemId)
        {
            if (selectedItemsId.Count <= 0)
            {
                _selectionThread = false;
                return;
            }
            SelectedAndFocusItemsIds itemsIds = new SelectedAndFocusItemsIds
                                                {
                                                    SelectedItemsId = selectedItemsId,
                                                    FocusedItemId = focusedItemId
                                                };
            _setSelectedItemsThread = new Thread(SetSelectedItemsThread)
                                      {
                                          Name = "SetSelectedItemsThread"
                                      };

            _setSelectedItemsThread.Start(itemsIds);
        }

        /// <summary>
        /// Turns the stored ids into indexes in the sorted list. It gives up if the user changed
        /// the selection meanwhile. Otherwise it removes the selection handlers, sets selection and
        /// focus on the UI thread and adds the handlers back. Last, it replays a checkbox toggle
        /// deferred while it ran.
        /// </summary>
        private void SetSelectedItemsThread(object obj)
        {
            try
            {

                _selectionThread = true;
                SelectedAndFocusItemsIds selAndFocused =
                    (SelectedAndFocusItemsIds)obj;
                List<ulong> selectedItemsId = selAndFocused.SelectedItemsId;
                ulong focusedItemId = selAndFocused.FocusedItemId;

                Dictionary<ulong, int> itemsId = new Dictionary<ulong, int>();
                // For several ids, one pass builds an id-to-index map; a single id is searched
                // directly. Example: ids {7, 9} with rows in the order 9, 3, 7 give indexes 2 and
                // 0.
                if (selectedItemsId.Count > 1)
                {
                    int itemNumber = 0;
                    lock (ListItems)
                    {


                        foreach (var item in ListItems)
                        {
                            // If an id appears twice, its first position is kept.
                            if (!itemsId.ContainsKey(item.ItemInfo.Description.Id))
                                itemsId.Add(item.ItemInfo.Description.Id, itemNumber);

                            itemNumber++;
                        }

                    }
                }

                List<int> selectedItemsIndexes = new List<int>();
                foreach (ulong id in selectedItemsId)
                {
                    if (selectedItemsId.Count > 1)
                    {
                        if (itemsId.ContainsKey(id))
                        {
                            selectedItemsIndexes.Add(itemsId[id]);
                        }
                    }
                    else
                    {
                        int itemNumber = 0;
                        lock (ListItems)
                        {
                            itemNumber = ListItems.FindIndex(value =>
                                                                {
                                                                    if (value.ItemInfo.Description.Id == id)
                                                                        return true;
                                                                    return false;
                                                                });
                        }
                        if (itemNumber != -1)
                            selectedItemsIndexes.Add(itemNumber);
                    }
                }

                int focusedItemIndex = -1;
                if (focusedItemId != 0)
                    lock (ListItems)
                    {
                        focusedItemIndex = ListItems.FindIndex(value =>
                                                                  {
                                                                      if (value.ItemInfo.Description.Id == focusedItemId)
                                                                          return true;
                                                                      return false;
                                                                  });
                    }
                if (_itemSelectionChanged)
                {
                    _selectionThread = false;
                    return;
                }

                // The handlers are removed so the programmatic selection neither requests a
                // preview nor sets _itemSelectionChanged.
                ItemSelectionChanged -= OnItemSelectionChanged;
                SelectedIndexChanged -= ItemList_SelectedIndexChanged;
                MethodInvoker action = delegate
                                       {
                                           SelectedIndices.Clear();
                                           foreach (int index in selectedItemsIndexes)
                                           {
                                               SelectedIndices.Add(index);
                                           }
                                           if (focusedItemIndex != -1)
                                           {
                                               Items[focusedItemIndex].Focused = true;
                                               if (NeedEnsureVisible)
                                                   EnsureVisible(focusedItemIndex);
                                           }
                                           _itemSelectionChanged = false;

                                           Invalidate();
                                       };


                Invoke(action);
                ItemSelectionChanged += OnItemSelectionChanged;
                SelectedIndexChanged += ItemList_SelectedIndexChanged;

                _selectionThread = false;
                if (_setSelectionCheck)
                {
                    MethodInvoker methodInvoker = delegate
                                                             {
                                                                 if (_listItem != null)
                                                                    ToggleItemCheck(_listItem, false, true);
                                                                 else
                                                                     ToggleItemCheck((UGListItem)FocusedItem, false, true);
                                                             };


                    Invoke(methodInvoker);
                    _setSelectionCheck = false;
                }
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "SetSelectedItemsThread error "+ exc.Message + exc.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Requests a preview and sends the selection only when the focused row becomes selected.
        /// _action keeps the handler from running again inside itself during the request. Unlike
        /// most handlers in this class, it logs exceptions and rethrows them.
        /// </summary>
        private void OnItemSelectionChanged(Object sender, ListViewItemSelectionChangedEventArgs e)
        {

            try
            {
                if (_action)
                    return;
                _action = true;

                UGList listView = sender as UGList;
                if (listView == null)
                    return;

                NeedRefreshPreview = false;
                UGListItem item = e.Item as UGListItem;

                if ((!e.IsSelected || !e.Item.Equals(listView.FocusedItem)) && !NeedRefreshPreview)
                    return;

                if (item.ItemInfo == null)
                    return;

                Log(LogType.Debug, string.Format("OnItemSelectionChanged Getting preview for Id=0x{0:X}", item.ItemInfo.Description.Id));

                // A user selection makes the next selection restore scroll the focused row into
                // view.
                NeedEnsureVisible = true;

                RequestItemPreview(item.ItemInfo);

                mPublisher.Notify(UGCommand.ItemSelectionChanged, (object)item.ItemInfo, ControlOwned.ToString());

                NeedRefreshPreview = false;
            }
            catch(Exception ex)
            {
                Log(LogType.FileError, string.Format("Exception was raised. Message: {0};\nStack: {1}", ex.Message, ex.StackTrace));
                throw;
            }
            finally
            {
                _action = false;
            }
    }

        /// <summary>
        /// When previews are on for this source and workspace, or ignoreFlag forces it, asks the
        /// controller for a preview and focuses the list; otherwise only sends splitter info, which
        /// collapses the preview. ignoreFlag also passes true to SetSplitterInfo, so the preview
        /// panel stays open. The item is recorded as previewed in every case.
        /// </summary>
        public void RequestItemPreview(ItemInfo itemInfo, bool ignoreFlag = false)
        {
            UGContainer pParent = Parent as UGContainer;
            if (UGController.ShowItemPreview(itemInfo.ObjectSource, pParent != null ? pParent.WorkspaceId : 0) || ignoreFlag)
            {
                mPublisher.Notify(UGCommand.RequestItemPreview, (object)itemInfo, ControlOwned.ToString());
                Focus();
                if (ignoreFlag)
                    SetSplitterInfo(itemInfo.ObjectSource, true);
            }
            else
                SetSplitterInfo(itemInfo.ObjectSource);

            _currentPreviewedItem = itemInfo.Description.obj_id;
        }
       
        /// <summary>
        /// The message number LoadAfterItemsCount is changed to 0 before processing. Wheel,
        /// scroll-bar and the listed navigation-key messages are processed by the base class first
        /// and then raise Scroll, with the low word of wParam as the scroll type.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == LoadAfterItemsCount)
            {
                m.Msg = (int)IntPtr.Zero;
            }

            if (m.Msg == Win32.WM_MOUSEWHEEL || m.Msg == Win32.WM_VSCROLL || m.Msg == Win32.WM_HSCROLL || 
                (m.Msg == Win32.WM_KEYDOWN && (m.WParam == (IntPtr)Win32.VK_DOWN || m.WParam == (IntPtr)Win32.VK_END || m.WParam == (IntPtr)Win32.VK_LEFT 
                || m.WParam == (IntPtr)Win32.VK_RIGHT || m.WParam == (IntPtr)Win32.VK_PAGEDOWN|| m.WParam == (IntPtr)Win32.VK_PAGEUP)))
            
            {
                base.WndProc(ref m);
                OnScroll(new ScrollEventArgs((ScrollEventType)(m.WParam.ToInt32() & 0xFFFF), 0));
            }
            else
            {
                if (m.Msg == Win32.WM_VSCROLL || m.Msg == Win32.WM_MOUSEWHEEL)
                {
                    NeedEnsureVisible = false;
                }
                if (m.Msg == Win32.WM_HSCROLL)
                {
                    _horzScrollPos = Win32.GetScrollPos(Handle, Win32.SB_HORZ);
                }

                base.WndProc(ref m);

                
            }
        }

        /// <summary>
        /// Keeps the loading panel at the bottom of the view before notifying subscribers.
        /// </summary>
        protected virtual void OnScroll(ScrollEventArgs e)
        {
            RefreshLoadingPanel();
            if (Scroll != null)
                Scroll(this, e);
        }

        /// <summary>
        /// Shift+click leaves the check state unchanged.
        /// </summary>
        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (ModifierKeys == Keys.Shift)
                e.NewValue = e.CurrentValue;
        }

        /// <summary>
        /// Selects a single row by index, scrolls to it and focuses it if it is given. Returns
        /// false for an index outside ListItems.
        /// </summary>
        public bool SelectItem(int index, UGListItem it = null)
        {
            if (index >= 0 && index < ListItems.Count)
            {
                SelectedIndices.Clear();
                SelectedIndices.Add(index);
                EnsureVisible(index);
                if (it != null)
                    FocusedItem = it;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the item by full key and sets its check on the UI thread. Returns false when the
        /// item is not in the current list.
        /// </summary>
        public bool SetHashTableCheck(ObjId objId, bool check)
        {

            ItemId listViewItemKey = GetItemKey(objId);
            UGListItem listViewItem;
            ListItemsHashTable.TryGetValue(listViewItemKey, out listViewItem);

            if (listViewItem != null)
            {
                MethodInvoker action = delegate
                {
                    listViewItem.SetChecked(check);
                };
                if (InvokeRequired)
                {
                    Invoke(action);
                }

                else
                {
                    action();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the check state of every item matching the filter, or only of those whose key is in
        /// changedItems. With filtering on, the count is adjusted while walking ListItems; with it
        /// off, while updating ListItemsNonFilter. Each matched item adds or subtracts one.
        /// </summary>
        public void CurrentNodeCheckChanged(bool state, Dictionary<DataId, ObjId> changedItems)
		{
            if (FilterActive)
            {
                lock (ListItems)
                {
                    foreach (UGListItem item in ListItems)
                    {
                        if (changedItems == null || changedItems.ContainsKey(item.ItemInfo.Description.Key))
                        {
                            if (state)
                            {
                                CheckedFilterItemsCount++;
                            }
                            else
                            {
                                CheckedFilterItemsCount--;
                            }
                        }
                    }
                }
            }

            lock (ListItemsNonFilter)
            {
                foreach (UGListItem item in ListItemsNonFilter)
                {
                    if (changedItems == null || changedItems.ContainsKey(item.ItemInfo.Description.Key))
                        if (CheckItemFilter(item))
                        {
                            item.SetChecked(state);
                            if (!FilterActive)
                            {
                                if (state)
                                {
                                    CheckedFilterItemsCount++;
                                }
                                else
                                {
                                    CheckedFilterItemsCount--;
                                }
                            }
                        }

                }
            }
                FilteredItemsCheckedCountChanged();

		Refresh();
        }
        #region Virtual List methods

        /// <summary>
        /// Changes the row count without using the VirtualListSize setter. It writes the private
        /// field, then sends LVM_SETITEMCOUNT with LVSICF_NOSCROLL so the scroll position is kept.
        /// A negative size throws. The handle is read on the UI thread, so worker threads can call
        /// it.
        /// </summary>
        public void SetVirtualListSize(int size)
        {
            if (_internalVirtualListSizeField == null)
            {
                VirtualListSize = size;
            }
            else
            {
                IntPtr handle1 = IntPtr.Zero;
                MethodInvoker action = delegate
                                {
                                    handle1 = this.Handle;
                                };

                if (size < 0)
                {
                    throw new ArgumentException("ListViewVirtualListSizeInvalidArgument");
                }
                _internalVirtualListSizeField.SetValue(this, size);
                if ((this.InvokeRequired))
                {
                    this.Invoke(action);
                }

                else
                {
                    action();
                }
                // The message is sent only once a handle exists, in virtual mode, and outside
                // design mode.
                if (this.IsHandleCreated && (this.VirtualMode && !this.DesignMode))
                {
                    Win32.SendMessage(handle1, Win32.LVM_SETITEMCOUNT, new IntPtr(size), new IntPtr(Win32.LVSICF_NOSCROLL));
                }

            }

        }

        /// <summary>
        /// Moves selection and focus by next rows from the focused selected row. With nothing
        /// selected, next == 1 selects the first row. A move past either end does nothing. Example:
        /// focused row 4 with next = -1 selects row 3.
        /// </summary>
        public void SelectNextItem(int next)
        {

            if (ListItems.Count == 0)
                return;

            if (SelectedIndices.Count == 0)
                if (next == 1)
                {
                    ListItems[0].Focused = true;
                    ListItems[0].Selected = true;
                    ListItems[0].EnsureVisible();
                    return;
                }

            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                int val = SelectedIndices[i];
                if (ListItems[val] == FocusedItem)
                {
                    if (val + next < 0 || val + next >= ListItems.Count)
                        break;
                    SelectedIndices.Clear();
                    ListItems[val + next].Focused = true;
                    ListItems[val + next].Selected = true;
                    ListItems[val + next].EnsureVisible();
                    break;
                }
            }
        }

        #endregion
        #region Data functions
        public void RemoveItemFromHashTable(UGListItem item)
        {
            this.RemoveItemFromHashTable(item.ItemInfo);
        }

        /// <summary>
        /// Removes the entry for the item's full key, if there is one.
        /// </summary>
        private void RemoveItemFromHashTable(ItemInfo item)
        {
            if (ListItemsHashTable.ContainsKey(item.Description.FullKey))
                ListItemsHashTable.Remove(item.Description.FullKey);
        }
        #endregion

        /// <summary>
        /// True when the bottom of the visible page is fewer than LoadAfterItemsCount (20) scroll
        /// units from the end of the range. Example: nMax 100, nPos 70 and nPage 15 leave 15, so
        /// the next page is due.
        /// </summary>
        public bool NeedLoadNextPage()
        {
            Win32.SCROLLINFO vScrollInfo = new Win32.SCROLLINFO();
            Win32.GetVScrollInfo(this, ref vScrollInfo);
            if (vScrollInfo.nMax > 0 && vScrollInfo.nMax - vScrollInfo.nPos - vScrollInfo.nPage < LoadAfterItemsCount)
                return true;

            return false;
        }

        /// <summary>
        /// Adds one blank row past the end and sends two vertical scroll messages to bring it into
        /// view. The panel is then sized over it and shown only if the view reaches the end of the
        /// scroll range. Resizes and scrolls keep updating the panel until HideLoadingPanel.
        /// </summary>
        public void ShowLoadingPanel()
        {
            InitLoadingPanel();
            AddFakeItem();
            Win32.SendMessage(Handle, (uint)Win32.WM_VSCROLL, 1, 0);
            Win32.SendMessage(Handle, (uint)Win32.WM_VSCROLL, 1, 0);
            SetLoadingPanelHeight();
             _loadingPanel.Visible = NeedShowLoadingPanel();

            _loadPanelVisible = true;
        }

        /// <summary>
        /// Created once, docked at the bottom, with the loading image centred. The image is centred
        /// again whenever the panel resizes.
        /// </summary>
        private void InitLoadingPanel()
        {
            if (_loadingPanelInited)
                return;

            _loadingPanelInited = true;
            _loadingPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Visible = false
            };

            PictureBox pictureBox = new PictureBox
            {
                Image = _loadingImage,
                Size = _loadingImage.Size
            };

            _loadingPanel.Controls.Add(pictureBox);
            SetPictureBoxLocation();
            _loadingPanel.SizeChanged += _loadingPanel_SizeChanged;
            Controls.Add(_loadingPanel);
        }

        /// <summary>
        /// One row past the end of ListItems, which UGList_RetrieveVirtualItem returns as a blank
        /// item. Skipped for an empty list.
        /// </summary>
        public void AddFakeItem()
        {
            if (ListItems.Count == 0)
                return;

            SetVirtualListSize(ListItems.Count + 1);
            
        }

        void _loadingPanel_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                SetPictureBoxLocation();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "_loadingPanel_SizeChanged error " + exc.Message + "  " + exc.StackTrace);
                 
            }
        }

        private void SetPictureBoxLocation()
        {
            _loadingPanel.Controls[0].Location = new Point((_loadingPanel.Width - _loadingImage.Width) / 2,
                                   (_loadingPanel.Height - _loadingImage.Height) / 2);
        }

        /// <summary>
        /// Height of the last row plus any empty client space below it. Example: last row at Y=300
        /// and 18 high in a 400-pixel client area gives 18 + 82 = 100.
        /// </summary>
        private void SetLoadingPanelHeight()
        {
            Rectangle lastListItemBounds = GetItemRect(VirtualListSize - 1);
            _loadingPanel.Height = lastListItemBounds.Height +
                                   Math.Max(ClientSize.Height - lastListItemBounds.Y - lastListItemBounds.Height, 0);
        }

        /// <summary>
        /// True when the page extends past the end of the scroll range, which means the list is
        /// scrolled to its bottom.
        /// </summary>
        private bool NeedShowLoadingPanel()
        {
            Win32.SCROLLINFO vScrollInfo = new Win32.SCROLLINFO();
            Win32.GetVScrollInfo(this, ref vScrollInfo);
            return vScrollInfo.nPos + vScrollInfo.nPage > vScrollInfo.nMax && vScrollInfo.nMax > 0;
        }

        /// <summary>
        /// Does nothing unless ShowLoadingPanel has been called since the last HideLoadingPanel.
        /// </summary>
        private void RefreshLoadingPanel()
        {
            try
            {

                if (!_loadPanelVisible)
                    return;

                SetLoadingPanelHeight();
                _loadingPanel.Visible = NeedShowLoadingPanel();
            }
            catch (Exception exc)

            {
                Log(LogType.FileError, "RefreshLoadingPanel error " + exc.Message + "  " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing if the panel was never created; stops the resize and scroll updates.
        /// </summary>
        public void HideLoadingPanel()
        {

            try
            {
                if (_loadingPanel== null)
                    return;
                _loadPanelVisible = false;
                MethodInvoker action = () => _loadingPanel.Visible = false;

                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "HideLoadingPanel error " + exc.Message + "  " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Empties the item stores but leaves columns, counters and the virtual size as they are,
        /// and does not take the list lock.
        /// </summary>
        public void ClearItemsLists()
        {
            try
            {
                ListItems.Clear();
                ListItemsNonFilter.Clear();
                _listItemsCache.Clear();
                ListItemsHashTable.Clear();
            }
            catch (Exception exc)
            {
                Log(LogType.FileError, "ClearItemsLists error " + exc.Message + "  " + exc.StackTrace);
            }
        }

        #region Force Refresh; Clear Lists
        /// <summary>
        /// Reloads the list from the items the current node already holds, applies the node's
        /// stored sort if it has one, and repaints. The final repaint always goes through Invoke.
        /// </summary>
        public void FillListWithGetted()
        {
            ClearList();

            if (CurrentNodeId == null)
                return;

            AddItemsFromNodeToList(CurrentNode);


            if (_nodesSorting.ContainsKey(CurrentNodeId.Id) && !_action)
            {
                try
                {
                    _action = true;
                    Sorting = ((SortingStruct)_nodesSorting[CurrentNodeId.Id]).Sorting;
                    _activeSortColumn = ((SortingStruct)_nodesSorting[CurrentNodeId.Id]).ActiveSortColumn;
                    if (_activeSortColumn < Columns.Count)
                        SortingFunc();
                }
                catch (Exception exc)
                {
                    Log(LogType.FileError, "SortingFillListWithGetted Error: " + exc.Message + " " + exc.StackTrace);
                }
                finally
                {
                    _action = false;
                }
            }



            MethodInvoker updateAction = delegate
                                         {
                                             Invalidate();
                                             Refresh();
                                         };
            Invoke(updateAction);
        }

        /// <summary>
        /// Builds a row for each item of the node and adds columns when an item has a different
        /// field count. All rows are then added to both lists in the key table's order. Checked
        /// items are counted before any filtering. A progress status is sent when at least one item
        /// was added. The table's Add throws on a duplicate key.
        /// </summary>
        private void AddItemsFromNodeToList(UGTreeNode node)
        {
            foreach (var inf in node.NodeInfo.Items.Values)
            {
                if(inf.Checked)
                    CheckedFilterItemsCount++;
                if (ListColumns.Count != inf.Data.Count)
                {
                    SetColumns(inf);
                }
                UGListItem item = CreateListItem(inf);
                ResizeColumns(item);
                ListItemsHashTable.Add(GetItemKey(inf), item);
            }

            if (ListItemsHashTable.Count > 0)
            {
                UGStatusInfo status = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, ListItemsHashTable.Count, (int)node.TotalItemsCount, UGStatusBar.StGetItemsText, false, (int)ControlOwned);
                mPublisher.SetStatus(status);
            }


            lock (ListItems)
            {
                ListItems.AddRange(ListItemsHashTable.Values);
                ListItemsNonFilter.AddRange(ListItemsHashTable.Values);
            }
            SetVirtualListSize(ListItems.Count);
            _lastFilteredItemsCount = ListItemsNonFilter.Count;
            FilteredItemsCheckedCountChanged();
        }
        #endregion

        /// <summary>
        /// Entry point for items streamed from the controller. Items outside the current node, or
        /// its subnodes when ControlOwned is positive, are rejected. Duplicates are rejected by
        /// key, and only new items set added. New items go to the cache, which is flushed every
        /// ListCacheSize items and when the node's total is reached. Reaching the total also raises
        /// ListFillCompleted.
        /// </summary>
        public void AddElement(ItemInfo inf, ref bool added)
        {
            if (CurrentNode == null || !CheckItemParent(inf, CurrentNode))
            {
                Log(LogType.FileWarn, string.Format("[AddElement]item {0} doesn't belong to this list.", inf.Description.obj_id));
                return;
            }

            if (ControlOwned != ControlOwned.Destination && !UGController.IsSqlDllInited)
            {
                // Gives this field the ColumnImageIndex that UGList_DrawColumnHeader and
                // OnColumnClick treat as the checkbox column.
                Field f = new Field
                          {
                              Type = 2,
                              IsCheckable = true,
                              ColumnImageIndex = ListCacheSize,
                              CheckState = 1
                          };

                // Inserted into inf.Data itself, so the caller's item record gains the field too.
                inf.Data.Insert(0, f);
            }

                UGListItem item = CreateListItem(inf);
            UGListItem listItem;

            ListItemsHashTable.TryGetValue(item.ItemInfo.Description.FullKey, out listItem);
            if (listItem != null)
            {
                Log(LogType.FileWarn, string.Format("[AddElement]Item is already in list. {0}", inf.Description.obj_id));
                return;
            }
            added = true;

            if (ListColumns.Count != inf.Data.Count)
            {
                SetColumns(inf);
                RestoreColumnsSettings();
            }
            ListItemsHashTable.Add(item.ItemInfo.Description.FullKey, item);
            _listItemsCache.Add(item);

            //Добавление колонки для сортировки по умолчанию

            if (_listItemsCache.Count == 1 && !_nodesSorting.ContainsKey(CurrentNodeId.Id) && UseSorting)
            {
                for (int i = 0; i < item.ItemInfo.Data.Count; i++)
                {
                    if (item.ItemInfo.Data[i].HasDefaultSort)
                    {
                        try
                        {
                            _action = true;
                            Sorting = item.ItemInfo.Data[i].HasReverseSort
                                          ? SortOrder.Descending
                                          : SortOrder.Ascending;
                            _activeSortColumn = i;
                            SortingFunc();
                        }
                        catch (Exception exc)
                        {
                            Log(LogType.FileError, "SortingAddElement Error: " + exc.Message + " " + exc.StackTrace);
                        }
                        finally
                        {

                            _action = false;
                        }
                        break;
                    }
                }
            }

            // Columns are widened from each item only while the node is small: at most
            // ListCacheSize items loaded, or a known total between 1 and 1000 outside look-in
            // mode.
            if (CurrentNode.NodeInfo.Items.Count <= ListCacheSize || ((CurrentNode.ItemsCountGot && CurrentNode.TotalItemsCount <= 1000) && CurrentNode.TotalItemsCount > 0 && CurrentNode.NodeInfo.ListMode != ListMode.LookIn))
                ResizeColumns(item);

            if (_listItemsCache.Count >= ListCacheSize)
                FlushItemCache();

            // Outside look-in mode the fill ends when cached and flushed items together reach the
            // node's total.
            if (_listItemsCache.Count + ListItemsNonFilter.Count >= CurrentNode.TotalItemsCount && CurrentNode.NodeInfo.ListMode != ListMode.LookIn)
            {
                FlushItemCache();
                if (CurrentNode.TotalItemsCount > 0)
                    ListFillCompleted();
            }

            // Look-in lists end by page instead: once the loaded items for this workspace's search
            // reach the controller's items-per-page or ItemsOnCurrentPage.
            if (CurrentNode.NodeInfo.ListMode == ListMode.LookIn && ControlOwned != 0 && ControlOwned != ControlOwned.Destination)
            {
                UGContainer container = Parent as UGContainer;
                if (container != null && container.WorkspaceId == inf.SearchId)
                {
                    int itemsOnPage = (int)mPublisher.Request(UGCommand.GetItemsCountOnPage, new NotifyArgs(container.WorkspaceId, null), "");

                    if (_listItemsCache.Count + ListItemsNonFilter.Count >= itemsOnPage || _listItemsCache.Count + ListItemsNonFilter.Count >= ItemsOnCurrentPage)
                    {
                        Log(LogType.Debug, string.Format("_listItemsCache={0}; ListItemsNonFilter={1}; ItemsOnCurrentPage={2}; ListItems={3}", _listItemsCache.Count, ListItemsNonFilter.Count, ItemsOnCurrentPage, ListItems.Count));
                        FlushItemCache();
                        ListFillCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Called when loading ends. An empty source node shows a no-items preview and completes at
        /// once. Otherwise the fill completes if all expected items have arrived.
        /// </summary>
        public void CheckListFill()
        {
            if (CurrentNode == null)
                return;

            if (CurrentNode.TotalItemsCount == 0 && ControlOwned == ControlOwned.Source)
            {

                string text = string.Format("<h3>{0}</h3>{1}", CurrentNode.Name, ProductManager.ReadResource("App/Strings/DatabaseMailboxesAndFoldersPreview/NoItems"));
               mPublisher.SetPreview(text, ProductManager.ReadResource("App/Strings/TabPagesNames/FolderInfo"), ControlOwned);
                ListFillCompleted();
            }
            else
                if (_listItemsCache.Count + ListItemsNonFilter.Count >= CurrentNode.TotalItemsCount && CurrentNode.NodeInfo.ListMode != ListMode.LookIn)
                {
                    FlushItemCache();
                    if (CurrentNode.TotalItemsCount > 0)
                        ListFillCompleted();
                }
        }

        private ItemId GetItemKey(ItemInfo info)
        {
            return info.Description.obj_id.FullKey;
        }

        private ItemId GetItemKey(ObjId objId)
        {
            return objId.FullKey;
        }

        /// <summary>
        /// Moves cached items into ListItems, keeping only those that pass the filter and counting
        /// the checked ones. All of them go into ListItemsNonFilter. The virtual size is updated on
        /// the UI thread, the check state is reported, and the cache is emptied.
        /// </summary>
        public void FlushItemCache()
        {
            int itemCount;
            lock (ListItems)
            {
                foreach (UGListItem item in _listItemsCache)
                {
                    if (CheckItemFilter(item))
                    {
                        ListItems.Add(item);
                        // Every checked item added here is counted.
                        if ((FilterActive || CheckItemFilter(item)) && item.ItemInfo.Checked)
                            CheckedFilterItemsCount++;
                    }
                }
                itemCount = ListItems.Count;
            }

            MethodInvoker updateAction = () => SetVirtualListSize(itemCount);
            Invoke(updateAction);
            lock (ListItems)
            {
                ListItemsNonFilter.AddRange(_listItemsCache);
            }
            FilteredItemsCheckedCountChanged();
            _listItemsCache.Clear();
        }

        /// <summary>
        /// Raises 1 when the checked count is positive and equals either the visible count from the
        /// last filter or the total loaded count, and 0 otherwise. Example: 5 visible and 5 checked
        /// gives 1; 5 visible and 3 checked gives 0.
        /// </summary>
        private void FilteredItemsCheckedCountChanged()
        {
            if (ItemCheckChanged != null)
            {
                if (CheckedFilterItemsCount == _lastFilteredItemsCount || CheckedFilterItemsCount == ListItemsNonFilter.Count)
                {
                    if (CheckedFilterItemsCount > 0)
                    {
                        ItemCheckChanged(1);
                        return;
                    }
                }
                ItemCheckChanged(0);
            }
        }

        /// <summary>
        /// Applies the node's stored sort again after a fill. While holding _lockThreadObject it
        /// records focused and selected ids on the UI thread, sorts, restores the selection and
        /// waits for it, then replays a header click deferred during the run. _sortingThreadCount
        /// tracks overlapping runs. Once _breakThread is set, a run that is not alone returns
        /// early, and a lone run skips the id snapshot if the selection did not change.
        /// </summary>
        private void SortingThread()
        {
            if (!UseSorting)
                return;

            if (_nodesSorting.ContainsKey(CurrentNodeId.Id) && !_action)
            {
                try
                {
                    _sortingThreadCount++;
                    lock (_lockThreadObject)
                    {
                        bool breakThread = true;
                        if (_breakThread)
                        {
                            if (_sortingThreadCount == 1)
                            {
                                if (!_itemSelectionChanged)
                                    breakThread = false;
                            }
                            else
                            {
                                _sortingThreadCount--;
                                return;
                            }
                        }

                        _itemSelectionChanged = false;

                        if (breakThread)
                        {
                            _focusedItemId = 0;
                            _selectedItemsId = new List<ulong>();
                            // Waits for a running selection restore, so the snapshot reads its
                            // final selection.
                            if (_setSelectedItemsThread != null && _setSelectedItemsThread.ThreadState!= ThreadState.Unstarted && _setSelectedItemsThread.ThreadState != ThreadState.Stopped)
                                _setSelectedItemsThread.Join();
                            MethodInvoker action = delegate
                            {
                                if (FocusedItem != null)
                                    _focusedItemId = ((UGListItem)FocusedItem).ItemInfo.Description.Id;

                                ListView.SelectedIndexCollection indexes = SelectedIndices;
                                foreach (int index in indexes)
                                {
                                    _selectedItemsId.Add(ListItems[index].ItemInfo.Description.Id);
                                }
                                if (_nodesSorting.ContainsKey(CurrentNodeId.Id))
                                    Sorting = ((SortingStruct)_nodesSorting[CurrentNodeId.Id]).Sorting;
                            };

                            Invoke(action);
                        }



                        // While set, header clicks and selection handling do not start another
                        // sort.
                        _action = true;

                        if (_nodesSorting.ContainsKey(CurrentNodeId.Id))
                        {
                            _activeSortColumn = ((SortingStruct) _nodesSorting[CurrentNodeId.Id]).ActiveSortColumn;
                        }
                        else
                        {
                            return;
                        }

                        // Set before sorting, so clicks and toggles that arrive now are deferred.
                        _selectionThread = true;
                        SortListItems();
                        SetSelectedItems(_selectedItemsId, _focusedItemId);

                        if (_setSelectedItemsThread != null && _setSelectedItemsThread.ThreadState != ThreadState.Unstarted && _setSelectedItemsThread.ThreadState != ThreadState.Stopped)
                            _setSelectedItemsThread.Join();
                        _action = false;
                        if (_needColumnSort)
                        {
                            // Replayed with a null sender while this thread still holds the lock,
                            // so the deferral test in OnColumnClick is skipped.
                            OnColumnClick(null, _column);
                            _needColumnSort = false;
                        }

                        if (_setSelectedItemsThread != null && _setSelectedItemsThread.ThreadState != ThreadState.Unstarted && _setSelectedItemsThread.ThreadState != ThreadState.Stopped)
                            _setSelectedItemsThread.Join();
                        _sortingThreadCount--;
                        if (_sortingThreadCount > 1)
                            _breakThread = true;

                    }
                }
                catch (Exception exc)
                {
                    Log(LogType.FileError, "SortingThread Error: " + exc.Message + " " + exc.StackTrace);
                }
                finally
                {
                    _action = false;
                }
            }
        }

        #region Item Create  Functions

        /// <summary>
        /// An Icon value of -20 looks the icon up by file extension. The key is the extension of
        /// the field text, or of field 1 for "files" items with more than two fields. The
        /// shell-associated icon is added on first use; "report.PDF" uses the key ".PDF" and a name
        /// without a dot uses "no extension". The icon equal to ListCacheSize is returned
        /// unchanged. A field without an icon drops the image list, recreates the handle once and
        /// returns -1.
        /// </summary>
        private int GetItemImageIndex(Field f, ItemInfo inf)
        {
            int imageIndex = f.Icon;
            if (f.HasIcon)
            {
                if (f.Icon == -20)
                {
                    string name = f.Text;
                    if (inf.Description.Alias == "files" && inf.Data.Count > 2)
                        name = inf.Data[1].Text;

                    int ix = name.LastIndexOf(".");
                    string ext = "";
                    if (ix != -1)
                    {
                        ext = name.Substring(ix);
                    }
                    if (ext == "")
                        ext = "no extension";

                    if (!SmallImageList.Images.ContainsKey(ext))
                    {
                        System.Drawing.Icon icon = IconHelper.GetAssociatedFileIcon(name, IconFlags.Icon, true);
                        if (icon != null)
                            SmallImageList.Images.Add(ext, icon);
                    }
                    // IndexOfKey returns -1 when no icon could be added for this key.
                    imageIndex = SmallImageList.Images.IndexOfKey(ext);
                }
                else
                    if (f.Icon == ListCacheSize)
                        return ListCacheSize;

            }
            else
            {
                imageIndex = -1;
                MethodInvoker action = delegate
                   {
                       SmallImageList = null;
                       if(!_isHandleRecreated)
                       {
                           RecreateHandle();
                           _isHandleRecreated = true;
                       }
                   };
                Invoke(action);
            }
            return imageIndex;
        }

        /// <summary>
        /// Builds a row from the item's fields. Field 0 fills the first sub-item and the row image,
        /// and every other field adds a sub-item. Text is escaped first. Sub-item Tags hold image
        /// indexes, except for icon fields named "1" with Icon 1, whose Tag holds Digit.
        /// </summary>
        private UGListItem CreateListItem(ItemInfo info)
        {
            UGListItem listItem = new UGListItem(info);
            listItem.SubItems.Clear();
            bool firstElement = true;
            foreach (Field f in info.Data)
            {
                string str = StringEscaper.EscapeString(f.Text);
                if (firstElement)
                {
                    firstElement = false;
                    listItem.SubItems[0].Text = str;
                    if (f.HasIcon)
                    {
                        listItem.ImageIndex = GetItemImageIndex(f, info);
                        listItem.SubItems[0].Tag = listItem.ImageIndex;
                    }
                }
                else
                {
                    // Times follow the controller's time zone. With GMT they are converted to
                    // universal time and shown in RFC 1123 form with the full day name. Otherwise
                    // they show the local long date and time followed by the literal UTC and the
                    // offset, for example UTC+02:00.
                    if (f.HasTime)
                    {
                        DateTime time = f.Time;
                        if (mPublisher.TimeZone == UGController.TimeZones.Gmt)
                        {
                            time = time.ToUniversalTime();
                        }
                        string fmt = string.Format("{0} {1} UTCzzz", CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
                        if (mPublisher.TimeZone == UGController.TimeZones.Gmt)
                        {
                            fmt = CultureInfo.CurrentCulture.DateTimeFormat.RFC1123Pattern.Replace("ddd", "dddd");
                        }
                        listItem.SubItems.Add(time.ToString(fmt));
                    }
                    else
                        listItem.SubItems.Add(str);

                    if (f.HasIcon)
                    {
                        listItem.SubItems[listItem.SubItems.Count - 1].Tag = GetItemImageIndex(f, info);
                    }

                    if (f.HasIcon && f.Icon == 1 && f.Name == "1")
                    {
                        listItem.SubItems[listItem.SubItems.Count - 1].Tag = f.Digit;
                    }
                }
            }

            listItem.Checked = info.Checked;
            listItem.ToolTipText = info.ToolTipText;

            return listItem;
        }

        /// <summary>
        /// Compares against the node's object id, and for panes with positive ControlOwned also
        /// against every subnode, searched recursively.
        /// </summary>
        public bool CheckItemParent(ItemInfo info, UGTreeNode node)
        {
            return this.CheckItemParent(info.Description.obj_id, node);
        }

        public bool CheckItemParent(ObjId itemId, UGTreeNode node)
        {
            if (itemId.Parent == node.NodeInfo.Description.obj_id)
                return true;

            if (ControlOwned > 0)
                foreach (UGTreeNode n in node.Nodes)
                {
                    if (this.CheckItemParent(itemId, n))
                        return true;
                }

            return false;
        }
        #endregion

        #region Resize
        /// <summary>
        /// With no item, sets every column to 42 pixels. With an item, each text column only grows,
        /// to the larger of header width and cell width, plus icon or checkbox room and 12 pixels,
        /// capped at MaxColumnWidth. Image columns get 16/10 of the icon width, 25 pixels for
        /// 16-pixel icons. Example: a 30-pixel header and a 70-pixel cell with a 16-pixel icon give
        /// 86 + 12 = 98.
        /// </summary>
        private void ResizeColumns(UGListItem item)
        {
            MethodInvoker action = delegate
                                   {
                                       try
                                       {

                                           SkipColumnWidthChanged = true;

                                           if (item == null)
                                           {
                                               foreach (ColumnHeader column in Columns)
                                                   column.Width = 42;

                                               SkipColumnWidthChanged = false;
                                               return;
                                           }

                                           using (Graphics g = CreateGraphics())
                                           {
                                               for (int i = 0; i < Columns.Count; i++)
                                               {
                                                   if (Columns[i].ImageIndex > -1)
                                                   {
                                                       Columns[i].Width = 16 * SystemInformation.SmallIconSize.Width /
                                                                          10;
                                                       continue;
                                                   }

                                                   // Default sizes used when text measurement fails.
                                                   SizeF sizeOfHeaderCaption = new SizeF(50, 20);
                                                   SizeF sizeOfSubItem = new SizeF(50, 20);
                                                   try
                                                   {
                                                       sizeOfHeaderCaption = g.MeasureString(Columns[i].Text, Font);
                                                       sizeOfSubItem = g.MeasureString(item.SubItems[i].Text, Font);
                                                   }
                                                   catch (Exception exc)
                                                   {
                                                       Logger.WriteError("[UGList]ResizeColumns MeasureString failed. " + exc.Message + exc.StackTrace, true);
                                                   }

                                                   if (item.ItemInfo.Data[i].HasIcon)
                                                       sizeOfSubItem.Width += SystemInformation.SmallIconSize.Width;

                                                   if (item.HasCheckBox && i == 0)
                                                       sizeOfSubItem.Width += SystemInformation.SmallIconSize.Width;

                                                   int nMax = (int)Math.Max(sizeOfHeaderCaption.Width, sizeOfSubItem.Width);

                                                   nMax += 12;

                                                   int columnWidth = Columns[i].Width;

                                                   if (nMax > columnWidth)
                                                   {
                                                       if (nMax > MaxColumnWidth)
                                                           nMax = MaxColumnWidth;
                                                       columnWidth = nMax;
                                                   }

                                                   if (columnWidth > Columns[i].Width)
                                                       Columns[i].Width = columnWidth;
                                               }
                                           }

                                           SkipColumnWidthChanged = false;

                                           // The auto-size column is passed on with its width
                                           // capped at MaxColumnWidth.
                                           if (Columns.Count > AutoSizeColumnIndex)
                                               InitializeColumnAutoSize(Columns[AutoSizeColumnIndex], Columns[AutoSizeColumnIndex].Width < MaxColumnWidth ? Columns[AutoSizeColumnIndex].Width : MaxColumnWidth);
                                       }
                                       catch (Exception exc)
                                       {
                                           Log(LogType.FileError, "ResizeColumns Error: " + exc.Message + " " + exc.StackTrace);
                                       }
                                   };

            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
                action();
        }
        #endregion
    }
}
