/*
 * Hosts a virtual, owner-drawn item list for the current tree node, stacked in one area with a
 * slide-up filter panel, a toggle button, a "no items" panel and a "getting items" panel, and
 * swaps their z-order to show whichever state applies. Commands arrive through Notification and
 * Query and are accepted only when toElement is empty or names this control's owning side; most
 * visual changes are marshalled onto the UI thread with Invoke or BeginInvoke. Items arrive
 * through AddItem or GotSearchItem. For nodes loaded dynamically in portion mode, GetItemsNextPage
 * requests one page at a time, and OnItemPageRead, resizes and scrolls request more until a
 * vertical scrollbar appears. Filter panel placement, width and line count are recomputed on every
 * resize or scrollbar change. Drag-and-drop, the Delete key and the context menus hand injection,
 * removal and SQL-related searches to the publisher.
 */
namespace LordaRio.UI.UserControls
{
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;
    using LordaRio.UI.Controls;
    using belrara.src.UGNET.UserControls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using TranspControl;
    using Control = System.Windows.Forms.Control;
    using States = LordaRio.ServiceClasses.State;

    public class UGListControl : UGContainer
    {
        /// <summary>
        /// Pairs a column header name with its index in ItemList.Columns; InitFilterComboBox
        /// appends one entry per text-only column.
        /// </summary>
        private struct Column
        {
            public string Name;
            public int Number;
        }

        /// <summary>
        /// Escape closes and clears the filter panel in ProcessCmdKey, and InitializeStrings puts
        /// the same key name into the toggle button's hide tooltip.
        /// </summary>
        public const Keys HideFilterPanel = Keys.Escape;
        /// <summary>
        /// Milliseconds between animation ticks; the constructor assigns it after
        /// InitializeComponent, so it replaces the designer interval of 14.
        /// </summary>
        private const int AnimationTimerInterval = 40;
        /// <summary>
        /// Pixels the filter panel rises per tick. Example: with Height 263 and a 36-pixel panel,
        /// the target is 227, so a panel parked at 263 moves to 251, 239 and then 227, which takes
        /// three ticks or about 120 ms.
        /// </summary>
        private const int IncrementHeightPerTick = 12;

        /// <summary>
        /// Grows each time InitFilterComboBox rebuilds the column list; nothing in this class
        /// clears or reads it.
        /// </summary>
        private readonly List<Column> _columns = new List<Column>();

        /// <summary>
        /// Stored values behind CanDrag and CanDrop; the getters override them with false while the
        /// publisher's injection flag is set.
        /// </summary>
        private bool _canDrag = true;
        private bool _canDrop = true;

        private System.ComponentModel.IContainer components;
        public UGList ItemList;
        private Label lNoItemsForPreview;
        private Panel pNoItems;
        private Panel pGettingItems;
        private Label lGettingNodeItems;
        private FilterPanel FilterPanel;
        private ContextMenuStrip InjectionContextMenu;
        private ToolStripMenuItem removeItemToolStripMenuItem;
        private TransparentToggleButton filterToggleButton;
        private System.Windows.Forms.Timer filterPanelAnimationTimer;
        private ContextMenuStrip SearchContextMenu;
        private ToolStripMenuItem searchForSimilarDataToolStripMenuItem;
        private ToolStripMenuItem copySqlScriptToolStripMenuItem;
        private ToolStripMenuItem showSqlScriptToolStripMenuItem;

        /// <summary>
        /// Returns false while mPublisher.StandartInjectionFlag is set, whatever was stored; the
        /// setter only records the value, so it applies again once the flag clears. The getter
        /// dereferences mPublisher, so it needs the publisher to be assigned.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                if (mPublisher.StandartInjectionFlag)
                {
                    return false;
                }

                return _canDrag;
            }
            set
            {
                this._canDrag = value;
            }
        }

        /// <summary>
        /// Same rule as CanDrag: false while StandartInjectionFlag is set, otherwise the stored
        /// value; ItemList_DragDrop checks it before accepting any payload.
        /// </summary>
        public bool CanDrop
        {
            get
            {
                if (mPublisher.StandartInjectionFlag)
                {
                    return false;
                }

                return _canDrop;
            }
            set
            {
                this._canDrop = value;
            }
        }

        /// <summary>
        /// Target Y of the filter panel's top edge: flush with the bottom of the control, lifted by
        /// the horizontal scrollbar when the list shows one. Example: Height 263 and panel height
        /// 36 give 227; with a 17-pixel horizontal bar the result is 210. The animation tick and
        /// SetFilterPanelLocation both read it, so it is recomputed each time.
        /// </summary>
        private int FilterPanelLocationY
        {
            get
            {
                if (ItemList.VisibleScrollbars == ScrollBars.Both || ItemList.VisibleScrollbars == ScrollBars.Horizontal)
                {
                    return Height - FilterPanel.Height - SystemInformation.HorizontalScrollBarHeight;
                }

                return Height - FilterPanel.Height;
            }
        }

        /// <summary>
        /// Y that vertically centres the toggle button on the filter text box. Example: panel at
        /// 227, text box at offset 8 with height 20, and a 16-pixel button give 227 + 8 + (20 - 16)
        /// / 2 = 237.
        /// </summary>
        private int VisibleFilterToggleButtonLocationY
        {
            get
            {
                return FilterPanel.Location.Y + FilterPanel.FilterTextLocationY + (FilterPanel.FilterText.Height - filterToggleButton.Height) / 2;
            }
        }

        /// <summary>
        /// When false, ClearFilter keeps the filter text and checked-item count while switching
        /// nodes.
        /// </summary>
        public bool NeedClearFilter = true;
        /// <summary>
        /// Maps combo box positions after the leading "All" entry to list column indices, so combo
        /// position p selects column _columnIndex[p - 1].
        /// </summary>
        private readonly List<int> _columnIndex = new List<int>();
        /// <summary>
        /// Set and cleared by the list's focus handlers and returned by Query for GetItemListFocus.
        /// </summary>
        private bool _itemListIsFocused;
        /// <summary>
        /// True only while ProcessCmdKey moves the list selection with Up or Down.
        /// </summary>
        private bool _keyPressed;
        /// <summary>
        /// Items accepted by AddItem since the last clear; ClearCtrl, ClearList and a node change
        /// reset it to 0.
        /// </summary>
        private int _itemCounter;
        /// <summary>
        /// Highest progress percent reported for the current node; a status update is sent only
        /// when the new percent exceeds it, so progress never moves backwards.
        /// OnSetListCurNodeNotify resets it to 0.
        /// </summary>
        private int _prevStatusPercent;
        /// <summary>
        /// True until the list has been revealed for the current node, so the 100-item reveal in
        /// AddItem and GotSearchItem happens only once per node.
        /// </summary>
        private bool _needShowList = true;
        /// <summary>
        /// Set when a next page is requested and cleared in OnItemPageRead, so scrolls and resizes
        /// cannot start a second request while one is outstanding.
        /// </summary>
        private bool _pageRequested;
        /// <summary>
        /// Mirrors the last state passed to ChangeFilterButtonText; ShowFilterPanel turns filtering
        /// back on only when it is true.
        /// </summary>
        private bool _filterButtonState = true;
        /// <summary>
        /// Item under the cursor at the last right-click; the search context menu handlers read its
        /// ItemInfo.
        /// </summary>
        private UGListItem _contextMenuItem;
        /// <summary>
        /// Format string whose {0} receives the foreign key's field list; InitializeStrings
        /// replaces the default with a resource string.
        /// </summary>
        private string _relatedSearchText = "Search for data related to {0}";

        public const string DescriptorName = "UGListControl";
        /// <summary>
        /// Serialises ItemList.AddElement calls from AddItem, which can be reached from several
        /// threads through Notification.
        /// </summary>
        private readonly object _lockAddItemObject = new object();
        /// <summary>
        /// Serialises NodeCheckChanged handling so two batches of check changes cannot interleave
        /// on the list's check state.
        /// </summary>
        private readonly object _lockNodeCheckChangedObject = new object();

        /// <summary>
        /// Order matters: controls must exist before InitializeStrings sets their text, and every
        /// child, but not the filter panel's own children, is passed to AddSingleControl before the
        /// list's events are wired. The panel then starts hidden with its timer stopped, and sizing
        /// and colours are applied last.
        /// </summary>
        public UGListControl()
        {
            InitializeComponent();
            ////Initialize all containted components
            InitializeStrings();
            AddControls(Controls);
            ContainerName = "UGListControl";
            ShowAll();
            // Leaves the filter panel hidden, its animation timer stopped and the toggle button
            // unpressed at start.
            ChangeFilterVisibility(false);
            TabStop = false;

            ItemList.ListFillCompleted += this.ItemList_ListFillCompleted;
            ItemList.GotFocus += this.ItemList_GotFocus;
            ItemList.LostFocus += this.ItemList_LostFocus;
            ItemList.SizeChanged += this.ListSizeChanged;
            ItemList.VisibleScrollbarsChanged += this.ItemList_VisibleScrollbarsChanged;
            ItemList.ItemCheckChanged += this.ItemList_ItemCheckChanged;
            ItemList.FilterItemCheckEnableChange += this.ItemList_FilterItemCheckEnableChange;

            ItemList.AllowDrop = true;
            ItemList.DragDrop += this.ItemList_DragDrop;
            ItemList.DragEnter += this.ItemList_DragEnter;
            ItemList.ItemDrag += this.ItemList_ItemDrag;
            ItemList.MouseClick += ItemList_MouseClick;
            ItemList.KeyDown += ItemList_KeyDown;
            ItemList.SelectedItemRemoved += ItemListOnSelectedItemRemoved;

            // Starts with the single-line layout; ResizeFilterPanel later switches to two or four
            // lines when the width shrinks.
            FilterPanel.SetLinesCount(1);
            SetFilterPanelSize();

            filterToggleButton.SetImages(Images.Filter, Images.FilterMouseUp, Images.FilterActivate);

            SetColors();
            InitializeFilterEvents();
            // Overrides the designer interval so the slide animation runs at the
            // AnimationTimerInterval rate.
            filterPanelAnimationTimer.Interval = AnimationTimerInterval;
            // On disposal the list's item collections are cleared and the ItemPageRead
            // subscription is removed.
            Disposed += UGListControl_Disposed;
        }

        /// <summary>
        /// Connects the filter panel's close button, column combo, select-all check box, text box
        /// and filter button to this control's handlers.
        /// </summary>
        private void InitializeFilterEvents()
        {
            FilterPanel.Leave += this.FilterPanel_LostFocus;
            FilterPanel.btCloseFilter.Click += this.btCloseFilter_Click;
            FilterPanel.FilterColumns.SelectionChangeCommitted += this.FilterColumns_SelectionChangeCommitted;
            FilterPanel.FilterCheckBox.CheckedChanged += this.FilterCheckBox_CheckedChanged;
            FilterPanel.FilterText.TextChanged += this.FilterText_TextChanged;
            FilterPanel.FilterButton.Click += this.FilterButton_Click;
        }

        /// <summary>
        /// When the list removes its selected item, the preview for this side is closed; nothing
        /// happens before a publisher has been set.
        /// </summary>
        private void ItemListOnSelectedItemRemoved(object sender, EventArgs eventArgs)
        {
            if(mPublisher == null)
                return;

            mPublisher.Notify(UGCommand.ClosePreview, null, ControlOwned.ToString());
        }

        /// <summary>
        /// Prefixes each entry with the class and owning side, e.g.
        /// "[UGListControl][Destination]ListFillCompleted", without passing the third Logger flag
        /// as true.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGListControl][{0}]{1}", ControlOwned, text), false);
        }

        /// <summary>
        /// Gives the list and both placeholder panels the same background so switching between them
        /// does not flash a different colour.
        /// </summary>
        private void SetColors()
        {
            BackColor = pGettingItems.BackColor = pNoItems.BackColor = ItemList.BackColor = Colors.ListBackColor;
            ForeColor = Colors.FontColor;
        }

        /// <summary>
        /// Subscribes to page-read callbacks only for the Unknown and Destination owners, or for
        /// owners above Unknown once the SQL module is initialised; other owners never run
        /// OnItemPageRead.
        /// </summary>
        protected override void InitDelegates()
        {
            ////notification handling
            if (ControlOwned == ControlOwned.Unknown || ControlOwned == ControlOwned.Destination
                || (ControlOwned > ControlOwned.Unknown && UGController.IsSqlDllInited))
                mPublisher.ItemPageRead += OnItemPageRead;
        }

        /// <summary>
        /// Clears the list's item collections and unsubscribes from the publisher so the disposed
        /// control no longer receives pages.
        /// </summary>
        private void UGListControl_Disposed(object sender, EventArgs e)
        {
            ItemList.ClearItemsLists();
            DeInitDelegates();
        }

        /// <summary>
        /// Any exception while unsubscribing is logged instead of thrown, so disposal continues.
        /// </summary>
        protected void DeInitDelegates()
        {
            try
            {
                mPublisher.ItemPageRead -= OnItemPageRead;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "DeInitDelegates Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Pages addressed to another side are ignored, and Completed is returned in every case.
        /// For this side, the item cache is flushed only when the page belongs to the current node.
        /// The request flag is then cleared, and if the list still has no vertical scrollbar
        /// another page is requested without the loading panel. Requests therefore chain until the
        /// list can scroll or the node reports no next page.
        /// </summary>
        private AsyncClient.QueryState OnItemPageRead(ItemPage page, string toElement)
        {
            try
            {
                if (toElement != ControlOwned.ToString())
                {
                    return AsyncClient.QueryState.Completed;
                }

                if (page.Id == ItemList.CurrentNodeId)
                {
                    ItemList.FlushItemCache();
                }

                ItemList.HideLoadingPanel();
                _pageRequested = false;

                if (ItemList.VisibleScrollbars != ScrollBars.Vertical && ItemList.VisibleScrollbars != ScrollBars.Both)
                {
                    GetItemsNextPage(false);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnItemPageRead Error: " + ex.Message + " " + ex.StackTrace);
            }

            return AsyncClient.QueryState.Completed;
        }

        /// <summary>
        /// Does nothing when the DrSql product is loaded. Otherwise dragging starts only outside
        /// standard export mode, when a destination root node exists and CanDrag allows it. The
        /// object ids of all selected items are packed with the current node's mailbox into a
        /// DragDropItemsStruct and dragged with the Move effect.
        /// </summary>
        private void ItemList_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                if (UGController.InitedDll == UGController.ProductsNames.DrSql)
                {
                    return;
                }

                if (!mPublisher.StandardExportMode && mPublisher.Request(UGCommand.GetRootNode, null, ControlOwned.Destination.ToString()) != null
                    && CanDrag)
                {
                    var listItems = new List<ObjId>();

                    foreach (int index in ItemList.SelectedIndices)
                    {
                        listItems.Add(((UGListItem)ItemList.Items[index]).ItemInfo.Description.obj_id);
                    }

                    var mailboxNode = mPublisher.GetMailboxFromNode(ItemList.CurrentNode);
                    var dragDropStruct = new DragDropItemsStruct(listItems, mailboxNode);
                    DoDragDrop(dragDropStruct, DragDropEffects.Move);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ItemDrag Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ItemList_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (CanDrag)
                {
                    return;
                }

                // Only two payloads set the Move effect: a list of dragged items
                // (DragDropItemsStruct) or a whole tree node (UGTreeNode); other payloads leave
                // Effect untouched.
                if (e.Data.GetDataPresent(typeof(DragDropItemsStruct)) || e.Data.GetDataPresent(typeof(UGTreeNode)))
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "DragEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// An item-list payload is injected into this side's selected node once the publisher
        /// confirms the mailbox matches. Then, separately, a busy publisher that is not already
        /// injecting makes the drop show an "operation not available" error. Otherwise a dropped
        /// tree node starts a node injection into the selected node on a new thread. Exceptions are
        /// logged, so a failed drop leaves the UI as it was.
        /// </summary>
        private void ItemList_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (!CanDrop)
                {
                    return;
                }

                if (e.Data.GetDataPresent(typeof(DragDropItemsStruct)))
                {
                    var structure = (DragDropItemsStruct)e.Data.GetData(typeof(DragDropItemsStruct));
                    var node = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());

                    // The drop is abandoned when the mailbox the items came from does not pass the
                    // publisher's check against the target node.
                    if (!mPublisher.CheckOriginalMailboxFromNode(structure.Mailbox, node.NodeInfo.Description.obj_id))
                    {
                        return;
                    }

                    mPublisher.StartItemsInjection(node, structure.ItemsList);
                }

                // Runs even after an item-list injection has started; IsInjection keeps that case
                // out of the error message.
                if (mPublisher.CurrentState != States.Idle && !mPublisher.IsInjection)
                {
                    string message = ProductManager.ReadResource("App/Strings/ESStrings/OperationIsNotAvailable");
                    mPublisher.Notify(UGCommand.AddMessage, new LordaRio.UI.Common.NotificationMessage(NotificationMessage.MessageTypes.Error, message), "");
                }
                else if (e.Data.GetDataPresent(typeof(UGTreeNode)))
                {
                    var to = (UGTreeNode)mPublisher.Request(UGCommand.GetSelectedNode, null, ControlOwned.ToString());

                    if (to != null)
                    {
                        var from = (UGTreeNode)e.Data.GetData(typeof(UGTreeNode));

                        if (!mPublisher.CheckOriginalMailboxFromNode(from, to.NodeInfo.Description.obj_id))
                        {
                            return;
                        }

                        // DragAndDrop marks the injection as started by a drop; the source is the
                        // dragged node and the target is the node currently selected on this side.
                        var structure = new InjectionNodeStruct
                                            {
                                                DragAndDrop = true,
                                                SourceNode = from,
                                                CreatedNode = to
                                            };

                        // StartInjection runs on a named background thread in a single-threaded
                        // apartment, so the drop handler returns at once; the struct is passed as
                        // the thread's start parameter.
                        var thr = new Thread(mPublisher.StartInjection) { Name = "UGListControl.StartInjection" };
                        thr.SetApartmentState(ApartmentState.STA);
                        thr.Start(structure);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "DragDrop Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ListSizeChanged(object sender, EventArgs args)
        {
            try
            {
                ////otherwise it creates a preview image bigger than needed
                ItemList.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ListSizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A scrollbar appearing or disappearing changes the free space at the bottom and right, so
        /// the panel's position, width and the toggle button are recomputed before repainting.
        /// </summary>
        private void ItemList_VisibleScrollbarsChanged(object sender, EventArgs args)
        {
            try
            {
                SetFilterPanelLocation();
                SetFilterPanelSize();
                SetToggleButtonLocation();
                FilterPanel.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "VisibleScrollbarsChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// X offsets a negative left position so the panel stays at the visible left edge. Example:
        /// Location.X of -5 puts the panel at X 5, and any X of 0 or more puts it at 0. Y comes
        /// from FilterPanelLocationY.
        /// </summary>
        private void SetFilterPanelLocation()
        {
            int locationX = (Location.X >= 0) ? 0 : -Location.X;
            FilterPanel.Location = new Point(locationX, FilterPanelLocationY);
        }

        /// <summary>
        /// Records focus for Query and repaints the toggle button, which is drawn over the list.
        /// </summary>
        private void ItemList_GotFocus(object sender, EventArgs e)
        {
            try
            {
                _itemListIsFocused = true;
                filterToggleButton.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "GotFocus Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the focus flag read by Query and repaints the toggle button.
        /// </summary>
        private void ItemList_LostFocus(object sender, EventArgs e)
        {
            try
            {
                _itemListIsFocused = false;
                filterToggleButton.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "LostFocus Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tells the publisher this side finished filling, then redraws the header sort arrow. The
        /// arrow is drawn only when ActiveSortColumn is a valid column index, and the drawing runs
        /// on the UI thread because it uses the list's window handle.
        /// </summary>
        private void ItemList_ListFillCompleted()
        {
            try
            {
                Log(LogType.Debug, "ListFillCompleted");
                mPublisher.Notify(UGCommand.ListFillCompleted, null, ControlOwned.ToString());

                MethodInvoker mi = () =>
                {
                    if (ItemList.ActiveSortColumn >= 0 && ItemList.Columns.Count > ItemList.ActiveSortColumn)
                    {
                        UGList.SetSortIcons(ItemList.Handle, ItemList.Sorting, ItemList.PreviousSortColumn, ItemList.ActiveSortColumn, ItemList.Columns[ItemList.ActiveSortColumn].ImageIndex != -1);
                    }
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
            catch (Exception ex)
            {
                Log(LogType.Error, "ListFillCompleted Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The base handler runs first so the new size is in place. The labels are re-centred, the
        /// filter panel is reflowed and the toggle button is moved. If the larger area no longer
        /// needs a vertical scrollbar, a next page is requested with the loading panel shown, so
        /// the new space gets filled.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            try
            {
                CorrectNoItemsLabelPos();
                CorrectGettingItemsLabelPos();
                ResizeFilterPanel();
                SetToggleButtonLocation();
                filterToggleButton.Invalidate();
                SetFilterPanelSize();

                if (ItemList.VisibleScrollbars != ScrollBars.Vertical && ItemList.VisibleScrollbars != ScrollBars.Both)
                {
                    GetItemsNextPage(true);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnSizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Also runs on ReinizializeStrings, so all visible text is reloaded from resources.
        /// Tooltips gain key hints built from the Keys names, e.g. " (Ctrl + F)" for showing and "
        /// (Escape)" for hiding.
        /// </summary>
        public void InitializeStrings()
        {
            lNoItemsForPreview.Text = ProductManager.ReadResource("App/Strings/UGListControl/NoItemForObject");
            lGettingNodeItems.Text = UGStatusBar.StGetItemsText;
            ChangeFilterButtonText(ItemList.FilterActive);

            // The list uses the filter panel's loading circle as its indicator;
            // ChangeFilterVisibility hides it whenever the panel closes.
            ItemList.LoadingCircle = FilterPanel.LoadingCircle;
            removeItemToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/ESStrings/DeleteItem");

            FilterPanel.InitializeStrings();
            string showFilterText = ItemsFilter.ShowFilteringPanel;
            showFilterText += string.Format(" (Ctrl + {0})", Keys.F);
            string hideFilterText = ItemsFilter.HideFilteringPanel;
            hideFilterText += string.Format(" ({0})", Keys.Escape);

            filterToggleButton.InitializeToolTip(showFilterText, hideFilterText);

            searchForSimilarDataToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGListControl/SearchForSimilarData");
            _relatedSearchText = ProductManager.ReadResource("App/Strings/UGListControl/SearchForRelatedData");
            copySqlScriptToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGListControl/CopySqlScript");
            showSqlScriptToolStripMenuItem.Text = ProductManager.ReadResource("App/Strings/UGListControl/ShowSqlScript");
        }

        /// <summary>
        /// Showing brings the list in front of both placeholders. The filter panel is brought back
        /// when it was visible or when an active, non-empty filter exists, and the toggle button is
        /// always put on top. Hiding sends the list and filter back and raises pGettingItems last,
        /// so it ends up above pNoItems. The work runs synchronously on the UI thread.
        /// </summary>
        private void ShowItemList(bool show)
        {
            MethodInvoker mi = () =>
            {
                if (show)
                {
                    Visible = true;
                    mPublisher.Notify(UGCommand.BringToFrontPageNavigationControl, null, "");
                    pGettingItems.SendToBack();
                    pNoItems.SendToBack();

                    ItemList.BringToFront();
                    ItemList.Visible = true;

                    if (FilterPanel.Visible || (!string.IsNullOrEmpty(ItemList.FilterText) && ItemList.FilterActive))
                    {
                        FilterPanel.BringToFront();
                        ChangeFilterVisibility(true);
                    }

                    filterToggleButton.BringToFront();
                }
                else
                {
                    mPublisher.Notify(UGCommand.BringToFrontPageNavigationControl, null, "");
                    ItemList.SendToBack();
                    ItemList.Visible = false;
                    FilterPanel.SendToBack();
                    ChangeFilterVisibility(false);
                    pNoItems.BringToFront();
                    pGettingItems.BringToFront();
                }
            };

            if (InvokeRequired)
            {
                Invoke(mi);
                return;
            }

            mi();
        }

        /// <summary>
        /// Items that do not belong to the current node are dropped, as is everything when no node
        /// is set. The list is revealed once 100 items have arrived. The first item of a search
        /// node sets the preview splitter. While the publisher is stopping actions, the Unknown
        /// side skips adding and progress reporting.
        /// </summary>
        private void AddItem(ItemInfo item)
        {
            if (ItemList.CurrentNode == null || !ItemList.CheckItemParent(item, ItemList.CurrentNode))
            {
                return;
            }
            
            bool isFirstAdd = false;
            _itemCounter++;

            // The list stays behind the loading panel until 100 items have arrived or another
            // command shows it; _needShowList limits this reveal to once per node.
            if (_itemCounter >= 100 && _needShowList)
            {
                ShowItemList(true);
                _needShowList = false;
            }

            if (UGTree.NodeIsSearch(ItemList.CurrentNode.NodeInfo) && _itemCounter == 1)
            {
                var splitterStruct = UGContainer.ConstructSplitterInfo(SplitterInfo.SplitterId.Preview, 1, false);
                mPublisher.Notify(UGCommand.SetSplitterInfo, splitterStruct, ControlOwned.ToString());
            }

            if (mPublisher.NeedStopActions && ControlOwned == ControlOwned.Unknown)
            {
                return;
            }

            // AddElement sets isFirstAdd by reference, and the progress block below runs only when
            // it is true.
            lock (_lockAddItemObject)
            {
                ItemList.AddElement(item, ref isFirstAdd);
            }

            if (mPublisher.NeedStopActions && ControlOwned == ControlOwned.Unknown)
            {
                return;
            }

            if (isFirstAdd)
            {
                // Raises the node's total to at least the number of list items, so the stored
                // total is never below what is shown.
                if (ItemList.Items.Count > ItemList.CurrentNode.TotalItemsCount)
                {
                    ItemList.CurrentNode.TotalItemsCount = ItemList.Items.Count;
                }

                if (ItemList.CurrentNode.TotalItemsCount > 0)
                {
                    // Multiplication comes before division to keep integer precision. Example: 7
                    // of 30 gives 700 / 30 = 23, where dividing first would give 0. With 250 of
                    // 1000 the status is sent as 25 of 100, and only if 25 exceeds the last
                    // reported percent.
                    var percent = (int)ItemList.CurrentNode.ItemsCount * 100 / (int)ItemList.CurrentNode.TotalItemsCount;

                    if (percent > _prevStatusPercent)
                    {
                        var statusInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, percent, 100, UGStatusBar.StGetItemsText, false, (int)ControlOwned);

                        // At 100 percent, or when loaded equals total, the status is sent with -1
                        // and -1 instead of percent and 100.
                        if (percent == 100 || (ItemList.CurrentNode.TotalItemsCount == ItemList.CurrentNode.ItemsCount))
                        {
                            statusInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, -1, -1, UGStatusBar.StGetItemsText, false, (int)ControlOwned);
                        }

                        mPublisher.SetStatus(statusInfo);
                        _prevStatusPercent = percent;
                    }
                }
            }
        }

        /// <summary>
        /// Commands addressed to another side are ignored, except DspchNotifyGot, which every list
        /// control handles; an empty toElement counts as addressed to all. Each case casts obj to
        /// the type that command carries. Any exception is logged with the command name and not
        /// rethrown.
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            if (ControlOwned.ToString() != toElement && !string.IsNullOrEmpty(toElement) && command != UGCommand.DspchNotifyGot)
            {
                return;
            }

            try
            {
                switch (command)
                {
                    // obj names the container to clear; null or empty clears regardless of name.
                    // BeginInvoke queues the reset, so the caller does not wait for the UI thread.
                    case UGCommand.ClearCtrl:
                        string container = (string)obj;
                        if (string.IsNullOrEmpty(container) || string.Equals(container, ContainerName))
                        {
                            MethodInvoker miClear = () =>
                            {
                                ItemList.CurrentNode = null;
                                ItemList.ClearList();
                                _itemCounter = 0;
                                _needShowList = true;
                                ShowItemList(false);
                            };

                            if (InvokeRequired)
                            {
                                BeginInvoke(miClear);
                            }
                            else
                            {
                                miClear();
                            }
                        }
                        break;
                    // Runs on the caller's thread. The preview tab is hidden for owners above
                    // Unknown, or when the publisher says the last preview was not a node.
                    case UGCommand.ClearList:
                        ShowItemList(false);
                        ItemList.ClearList();
                        _itemCounter = 0;
                        _needShowList = true;
                        var result = mPublisher.Request(UGCommand.GetLastPreviewIsNode, null, ControlOwned.ToString());
                        if (ControlOwned > ControlOwned.Unknown || (result != null && !((bool)result)))
                        {
                            mPublisher.Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.ToString());
                        }
                        break;
                    // Copies the supplied images into a new 32-bit list sized to the list's icon
                    // size. With custom status images enabled, positions 3 and 4 are replaced by
                    // the OK and error images and the other positions are copied. The same list
                    // serves as both large and small images.
                    case UGCommand.SetImageList:
                        MethodInvoker miImages = () =>
                        {
                            ItemList.LargeImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = ItemList.IconSize };

                            for (int i = 0; i < ((ImageList)obj).Images.Count; i++)
                            {
                                if (ProductManager.UseCustomStatusImagesInList)
                                {
                                    if (i == 3)
                                    {
                                        ItemList.LargeImageList.Images.Add(Images.StatusOk);
                                    }
                                    else if (i == 4)
                                    {
                                        ItemList.LargeImageList.Images.Add(Images.StatusError);
                                    }
                                    else
                                    {
                                        ItemList.LargeImageList.Images.Add(((ImageList)obj).Images[i]);
                                    }
                                }
                                else
                                {
                                    ItemList.LargeImageList.Images.Add(((ImageList)obj).Images[i]);
                                }
                            }

                            ItemList.SmallImageList = ItemList.LargeImageList;
                        };

                        if (InvokeRequired)
                        {
                            Invoke(miImages);
                        }
                        else
                        {
                            miImages();
                        }
                        break;
                    // Column settings are restored after the node switch, because switching clears
                    // the list and its sort.
                    case UGCommand.SetListCurNode:
                        var node = (UGTreeNode)obj;
                        this.OnSetListCurNodeNotify(node);
                        ItemList.RestoreColumnsSettings();
                        break;
                    // Each entry's State 2 is skipped, 1 means checked and any other value
                    // unchecked. A change on the current node updates the list's check state
                    // directly. For owners above Unknown, the per-item check table is also updated
                    // when the changed node is the current node or passes CheckItemParent against
                    // it. The list is repainted once after the whole batch.
                    case UGCommand.NodeCheckChanged:
                        lock (_lockNodeCheckChangedObject)
                        {
                            var nodeCheckChanged = (List<NodeCheckChangedEnum>)obj;
                            foreach (NodeCheckChangedEnum nodeCheckItem in nodeCheckChanged)
                            {
                                if (nodeCheckItem.State != 2 && ItemList.CurrentNodeId != null)
                                {
                                    var check = nodeCheckItem.State == 1;

                                    if (ItemList.CurrentNodeId == nodeCheckItem.ObjId.NodeInfo.Description.obj_id)
                                    {
                                        ItemList.CurrentNodeCheckChanged(check, nodeCheckItem.ChangedItems);
                                    }

                                    if (ControlOwned > ControlOwned.Unknown)
                                    {
                                        if (ItemList.CurrentNodeId == nodeCheckItem.ObjId.NodeInfo.Description.obj_id
                                            || ItemList.CheckItemParent(nodeCheckItem.ObjId.NodeInfo.Description.obj_id, ItemList.CurrentNode))
                                        {
                                            foreach (ObjId dataIdKey in nodeCheckItem.ChangedItems.Values)
                                            {
                                                ItemList.SetHashTableCheck(dataIdKey, check);
                                            }
                                        }
                                    }
                                }
                            }

                            ItemList.Invalidate();
                        }
                        
                        break;
                    // Connection and thread failures hide the whole control and both placeholders;
                    // ConnectionClosed also forgets the current node, so later item notifications
                    // are dropped by AddItem.
                    case UGCommand.DspchNotifyGot:
                        var notify = (Notify)obj;

                        if (notify.Code == NotifyCode.ConnectionClosed
                            || notify.Code == NotifyCode.ConnectionFailure
                            || notify.Code == NotifyCode.ThreadInitializeFailed
                            || notify.Code == NotifyCode.ExceptionThrown
                            || notify.Code == NotifyCode.UnhandledErrorReceived)
                        {
                            MethodInvoker miHide = () =>
                            {
                                Visible = false;
                                pGettingItems.Visible = false;
                                pNoItems.Visible = false;
                            };

                            if (InvokeRequired)
                            {
                                Invoke(miHide);
                            }
                            else
                            {
                                miHide();
                            }

                            if (notify.Code == NotifyCode.ConnectionClosed)
                            {
                                ItemList.CurrentNode = null;
                            }
                        }

                        break;
                    // A null text falls back to the resource string. The no-items panel is raised
                    // above the hidden list, and Refresh paints it at once instead of waiting for
                    // the next paint message.
                    case UGCommand.NoItemsForPreview:

                        string text = (string)obj;

                        MethodInvoker mi1 = () =>
                        {
                            lNoItemsForPreview.Text = text ?? ProductManager.ReadResource("App/Strings/UGListControl/NoItemForObject");
                            Visible = true;
                            ItemList.SendToBack();
                            ItemList.Visible = false;
                            pNoItems.BringToFront();
                            lNoItemsForPreview.BringToFront();
                            lNoItemsForPreview.Visible = true;
                            Invalidate();
                            Refresh();
                        };

                        if (InvokeRequired)
                        {
                            Invoke(mi1);
                        }
                        else
                        {
                            mi1();
                        }

                        break;
                    // obj is the number of items on the page. The list is shown when it already
                    // holds unfiltered items or the page is not empty; otherwise the loading panel
                    // is raised and page navigation is disabled for this side.
                    case UGCommand.GotItemsForPreview:

                        MethodInvoker mi2 = () =>
                        {
                            var countOnPage = Convert.ToInt32(obj);
                            if (ItemList.ListItemsNonFilter.Count > 0 || countOnPage > 0)
                            {
                                ItemList.BringToFront();
                                ItemList.Visible = true;

                                if (FilterPanel.Visible)
                                {
                                    FilterPanel.BringToFront();
                                }

                                filterToggleButton.BringToFront();
                                mPublisher.Notify(UGCommand.BringToFrontPageNavigationControl, null, "");
                            }
                            else
                            {
                                ItemList.SendToBack();
                                ItemList.Visible = false;
                                pGettingItems.BringToFront();
                                mPublisher.Notify(UGCommand.DisablePageNavigation, null, ControlOwned.ToString());
                            }
                        };

                        if (InvokeRequired)
                        {
                            Invoke(mi2);
                        }
                        else
                        {
                            mi2();
                        }

                        break;
                    case UGCommand.NeedRefreshPreview:
                        MethodInvoker mi3 = () =>
                        {
                            ItemList.NeedRefreshPreview = true;
                        };

                        if (InvokeRequired)
                        {
                            Invoke(mi3);
                        }
                        else
                        {
                            mi3();
                        }
                        break;
                    // Acts only for this container's name; the placeholders are hidden before the
                    // base class handles HideCtrl.
                    case UGCommand.HideCtrl:
                        var container1 = (string)obj;
                        if (string.Equals(container1, ContainerName))
                        {
                            MethodInvoker mi = () =>
                            {
                                pGettingItems.Visible = false;
                                pNoItems.Visible = false;
                                base.Notification(command, obj);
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
                        break;
                    // The filter panel's visibility is read before the base handler runs; if it
                    // was hidden, it is hidden again afterwards, so showing the container does not
                    // bring the filter up. The placeholders become visible only when the publisher
                    // is not stopping actions.
                    case UGCommand.ShowCtrl:
                        var container2 = (string)obj;
                        if (string.Equals(container2, ContainerName))
                        {
                            MethodInvoker mi = () =>
                            {
                                var filterVisible = FilterPanel.Visible;
                                base.Notification(command, obj);
                                if (!filterVisible)
                                {
                                    ChangeFilterVisibility(false);
                                }

                                if (!mPublisher.NeedStopActions)
                                {
                                    pGettingItems.Visible = true;
                                    pNoItems.Visible = true;
                                }
                            };

                            if (InvokeRequired)
                            {
                                this.BeginInvoke(mi);
                            }
                            else
                            {
                                mi();
                            }
                        }
                        break;
                    // Runs on the caller's thread: the loading panel is raised, the preview tab is
                    // hidden and this container is shown, with Refresh painting immediately.
                    case UGCommand.GettingNodeItems:
                        ItemList.SendToBack();
                        ItemList.Visible = false;
                        pGettingItems.BringToFront();
                        mPublisher.Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.ToString());
                        mPublisher.Notify(UGCommand.ShowCtrl, "UGListControl", ControlOwned.ToString());
                        Invalidate();
                        Refresh();
                        break;
                    // Only the first publisher is accepted; later SetPublisher commands are
                    // ignored so the list stays bound to the first controller.
                    case UGCommand.SetPublisher:
                        if (mPublisher == null)
                        {
                            base.Notification(command, obj);
                            ItemList.SetController((UGController)obj);
                        }
                        break;
                    case UGCommand.ControllerInitialized:
                        ItemList.LoadSettings();
                        break;
                    case UGCommand.SearchItemChecked:
                        ItemList.SetItemCheck((ItemInfo)obj, true);
                        break;
                    // Accepted only when both the notification and the item carry this control's
                    // workspace id. The item is added on the caller's thread, and the reveal check
                    // runs through Invoke. At 100 unfiltered items the list is shown once, and
                    // page navigation appears for Portioning nodes. The status is then sent with
                    // -1 and -4.
                    case UGCommand.GotSearchItem:

                        var searchItem = (NotifyArgs)obj;

                        if (searchItem.WorkspaceId == WorkspaceId)
                        {
                            var searchIteminfo = (ItemInfo)searchItem.Data;
                            var isFirstAdd = false;

                            if (WorkspaceId == searchIteminfo.SearchId)
                            {
                                ItemList.AddElement(searchIteminfo, ref isFirstAdd);
                                MethodInvoker mi = () =>
                                {
                                    if (ItemList.ListItemsNonFilter.Count >= 100 && _needShowList)
                                    {
                                        ShowItemList(true);

                                        if (ItemList.CurrentNode.NodeInfo.ListMode == ListMode.Portioning)
                                        {
                                            mPublisher.Notify(UGCommand.ShowPageNavigation, null, ControlOwned.ToString());
                                        }

                                        _needShowList = false;
                                    }
                                };

                                Invoke(mi);
                                var statusInfo = new UGStatusInfo(StatusMessagePriority.MP_GETITEMS, -1, -4, UGStatusBar.StGetItemsText, false, (int)ControlOwned);
                                mPublisher.SetStatus(statusInfo);
                            }
                        }
                        break;
                    // obj is converted to an int index; focus moves to the list before selecting
                    // so the selection is visible.
                    case UGCommand.SelectListItemByIndex:

                        var index = Convert.ToInt32(obj);
                        ItemList.Focus();
                        ItemList.SelectItem(index);
                        break;
                    // Keeps an existing selection by reselecting its first index; otherwise the
                    // first item is selected.
                    case UGCommand.SelectFirstListItem:
                        ItemList.Focus();
                        if (ItemList.SelectedIndices.Count == 0)
                        {
                            ItemList.SelectFirstItem();
                        }
                        else
                        {
                            ItemList.SelectItem(ItemList.SelectedIndices[0]);
                        }
                        break;
                    case UGCommand.SaveSettings:
                        ItemList.SaveSettings();
                        break;
                    // When obj is true, at least one item must be selected, because the first
                    // selected index is scrolled into view.
                    case UGCommand.SetItemListFocus:
                        var setIndex = (bool)obj;
                        ItemList.Focus();
                        if (setIndex)
                        {
                            ItemList.NeedEnsureVisible = true;
                            ItemList.EnsureVisible(ItemList.SelectedIndices[0]);
                        }
                        break;
                    case UGCommand.ClearSelectedIndices:
                        ItemList.SelectedIndices.Clear();
                        break;
                    case UGCommand.SetItemCountOnCurrentPage:
                        var count = (int)obj;
                        ItemList.ItemsOnCurrentPage = count;
                        break;
                    // Shows the list. Page navigation appears only for Portioning nodes that are
                    // not loaded dynamically, because those pages come from scrolling through
                    // GetItemsNextPage instead.
                    case UGCommand.ListFillCompleted:
                        ShowItemList(true);
                        if (ItemList.CurrentNode.NodeInfo.ListMode == ListMode.Portioning)
                        {
                            if (!UGController.DynamicallyLoadItemsInPortionMode(ItemList.CurrentNode.NodeInfo.ObjectSource))
                                mPublisher.Notify(UGCommand.ShowPageNavigation, null, ControlOwned.ToString());
                        }
                        break;
                    // Unchecks one item. The current-node path gets a single-entry dictionary
                    // keyed by the item's DataId, and owners above Unknown also clear its entry in
                    // the check table. Both paths require the item to pass CheckItemParent against
                    // the current node.
                    case UGCommand.UnselectExportedItem:
                        var itemId = (ObjId)obj;

                        MethodInvoker mi4 = () =>
                        {
                            bool isTheSameParent = ItemList.CheckItemParent(itemId, ItemList.CurrentNode);

                            if (ItemList.CurrentNodeId != null)
                            {
                                if (isTheSameParent)
                                {
                                    ItemList.CurrentNodeCheckChanged(false, new Dictionary<DataId, ObjId>
                            { {
                                  itemId.Key, itemId
                              }  });
                                }
                            }

                            if (ControlOwned > ControlOwned.Unknown)
                            {
                                if (isTheSameParent)
                                {
                                    ItemList.SetHashTableCheck(itemId, false);
                                }
                            }
                        };

                        if (InvokeRequired)
                        {
                            BeginInvoke(mi4);
                        }
                        else
                        {
                            mi4.Invoke();
                        }
                        break;
                    case UGCommand.AddItemInListControl:
                        var addedItem = (ItemInfo)obj;
                        AddItem(addedItem);
                        break;
                    // Rechecks the list fill when no node is current or when the count belongs to
                    // the current node.
                    case UGCommand.ItemsCountGot:
                        var notifyArgs = (ItemsCountNotifyArgs)obj;
                        if(ItemList.CurrentNode == null || notifyArgs.Node.EqualsId(ItemList.CurrentNode))
                            ItemList.CheckListFill();
                        break;
                    case UGCommand.ReinizializeStrings:
                        InitializeStrings();
                        break;
                    default:
                        base.Notification(command, obj);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UGListControl_Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The control is shown when the item count is not yet known, when it is known and
        /// positive, or when the node is a table or search node. A node whose known count is 0 is
        /// hidden. Example: ItemsCountGot true and TotalItemsCount 0 on an ordinary node send
        /// HideCtrl. The list, filter, counters and sort are then reset, and items already fetched
        /// are refilled; with none, the loading panel is raised.
        /// </summary>
        private void OnSetListCurNodeNotify(UGTreeNode node)
        {
            _prevStatusPercent = 0;
            var existItems = (node.TotalItemsCount > 0
                              && node.ItemsCountGot)
                             || !node.ItemsCountGot
                             || UGTree.NodeIsTableOrSearch(node);

            // Calls its own Notification with its own name so the toElement check passes and the
            // show or hide runs synchronously.
            Notification(existItems ? UGCommand.ShowCtrl : UGCommand.HideCtrl, ContainerName, ControlOwned.ToString());

            // A node with a positive total whose count is not confirmed and that has no loaded
            // items gets the pending text in the preview label.
            if (node.TotalItemsCount > 0 && !node.ItemsCountGot && node.ItemsCount <= 0)
            {
                mPublisher.Notify(UGCommand.ShowPreviewLable, UGPreviewTab.PendingNodeText, ControlOwned.ToString());
            }

            ItemList.CurrentNode = node;
            Log(LogType.Debug, "SetListCurNode. ItemList.CurrentNode=" + ItemList.CurrentNode);
            ItemList.ClearList();
            ClearFilter();
            ClearFilterComboBox();
            _itemCounter = 0;
            _needShowList = true;
            ShowItemList(false);
            ItemList.ClearSort();
            ItemList.FillListWithGetted();

            if (ItemList.ListItemsNonFilter.Count == 0)
            {
                ItemList.SendToBack();
                ItemList.Visible = false;
                pGettingItems.BringToFront();
            }
        }

        /// <summary>
        /// Answers only GetItemListFocus and GetFocusedItem; other commands, and queries addressed
        /// to another side, return null.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            if (!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
            {
                return null;
            }

            try
            {
                switch (command)
                {
                    case UGCommand.GetItemListFocus:
                        return _itemListIsFocused;
                    case UGCommand.GetFocusedItem:
                        return ItemList.FocusedItem;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "UGListControl_Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Centres the label in the control. Example: Height 263 and label height 20 give Top (263
        /// - 20) / 2 = 121.
        /// </summary>
        private void CorrectNoItemsLabelPos()
        {
            lNoItemsForPreview.Top = (Height - lNoItemsForPreview.Height) / 2;
            lNoItemsForPreview.Left = (Width - lNoItemsForPreview.Width) / 2;
        }

        private void CorrectGettingItemsLabelPos()
        {
            lGettingNodeItems.Top = (Height - lGettingNodeItems.Height) / 2;
            lGettingNodeItems.Left = (Width - lGettingNodeItems.Width) / 2;
        }

        /// <summary>
        /// Works only while the list is visible and focused. A printable key opens the panel if
        /// needed, turns filtering on and moves focus to the filter text box. Printable means D0
        /// through Z, Backspace, NumPad0 through Divide, or OemSemicolon through OemBackslash.
        /// </summary>
        public void OnFilterChanged(Keys keyPressed)
        {
            if (!ItemList.Visible || !ItemList.Focused)
            {
                return;
            }

            if (((keyPressed >= Keys.D0) && (keyPressed <= Keys.Z)) || (keyPressed == Keys.Back) || ((keyPressed >= Keys.NumPad0) && (keyPressed <= Keys.Divide)) || ((keyPressed >= Keys.OemSemicolon) && (keyPressed <= Keys.OemBackslash)))
            {
                if (!FilterPanel.Visible)
                {
                    FilterPanel.BringToFront();
                    filterToggleButton.BringToFront();
                    ChangeFilterVisibility(true);
                }

                ChangeFilterButtonText(true);
                ItemList.FilterActive = true;
                ActiveControl = FilterPanel.FilterText;
            }
        }

        /// <summary>
        /// Does nothing when the list is hidden or the panel is already open. Filtering is
        /// re-enabled only when the filter button was last left on.
        /// </summary>
        public void ShowFilterPanel()
        {
            if (!ItemList.Visible || FilterPanel.Visible)
            {
                return;
            }

            SetFilterPanelLocation();
            FilterPanel.BringToFront();
            filterToggleButton.BringToFront();
            ChangeFilterVisibility(true);
            ActiveControl = FilterPanel.FilterText;

            if (_filterButtonState)
            {
                ItemList.FilterActive = true;
            }
        }

        /// <summary>
        /// Flips filtering, updates the button caption to match, and reapplies or removes the
        /// filter in the list.
        /// </summary>
        private void FilterButton_Click(object sender, EventArgs e)
        {
            try
            {
                ItemList.FilterActive = !ItemList.FilterActive;
                ChangeFilterButtonText(ItemList.FilterActive);
                ItemList.OnFilterChanged();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "FilterButton_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void FilterPanel_LostFocus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The text is stored lower-cased. The list refilters only while filtering is active;
        /// otherwise it just repaints.
        /// </summary>
        private void FilterText_TextChanged(object sender, EventArgs e)
        {
            try
            {
                ItemList.FilterText = FilterPanel.FilterText.Text.ToLower();
                if (ItemList.FilterActive)
                {
                    ItemList.OnFilterChanged();
                }
                else
                {
                    ItemList.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "FilterText_TextChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ignores changes the panel makes itself. Checked and Unchecked apply to every filtered
        /// item, and Indeterminate changes nothing.
        /// </summary>
        private void FilterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (FilterPanel.SkipFilterCheckBoxCheckChange)
            {
                return;
            }

            if (FilterPanel.FilterCheckBox.CheckState == CheckState.Checked)
            {
                ItemList.CheckAllFilteredItems(true);
            }
            else if (FilterPanel.FilterCheckBox.CheckState == CheckState.Unchecked)
            {
                ItemList.CheckAllFilteredItems(false);
            }
        }

        /// <summary>
        /// The list passes its aggregate check state to the select-all box.
        /// </summary>
        private void ItemList_ItemCheckChanged(int state)
        {
            FilterPanel.ChangeSelectCheckBoxState(state);
        }

        /// <summary>
        /// TextChanged is detached while the text box is emptied so clearing does not trigger a
        /// refilter, then reattached. With NeedClearFilter false, the old filter survives a node
        /// change.
        /// </summary>
        private void ClearFilter()
        {
            if (!NeedClearFilter)
            {
                return;
            }

            FilterPanel.FilterText.TextChanged -= FilterText_TextChanged;
            ItemList.FilterText = string.Empty;
            FilterPanel.FilterText.Text = string.Empty;
            ItemList.CheckedFilterItemsCount = 0;
            FilterPanel.FilterText.TextChanged += FilterText_TextChanged;
        }

        /// <summary>
        /// Opening a hidden panel parks it at Y = Height and starts the timer, which slides it up
        /// and moves the toggle button. In every other case the toggle button is placed
        /// immediately. Each call resets the column filter to all columns and builds the combo if
        /// it is empty. The select-all box is enabled only when the first item has a check box and
        /// the side is not Destination.
        /// </summary>
        private void ChangeFilterVisibility(bool visible)
        {
            var filterPanelIsVisible = true;
            if (visible)
            {
                if (!FilterPanel.Visible)
                {
                    FilterPanel.Location = new Point(FilterPanel.Location.X, this.Height);
                    filterPanelAnimationTimer.Enabled = true;
                    filterPanelIsVisible = false;
                }
            }
            else
            {
                filterPanelAnimationTimer.Enabled = false;
            }

            ItemList.HighlightsActivate = visible;
            FilterPanel.Visible = visible;
            
            FilterPanel.FilterText.Visible = visible;
            FilterPanel.FilterButton.Visible = visible;
            if (!visible)
            {
                FilterPanel.LoadingCircle.Visible = false;
            }
            
            InitFilterComboBox();
            CheckFilterColumnsWidth();
            ItemList.ColumnIndexFiltered = -1;

            if (ControlOwned == ControlOwned.Destination)
            {
                FilterPanel.FilterCheckBox.Enabled = false;
            }
            else
            {
                FilterPanel.FilterCheckBox.Enabled = ItemList.ListItems.Count > 0 && ItemList.ListItems[0].HasCheckBox;
            }
            
            filterToggleButton.ToggleState = visible;

            if (filterPanelIsVisible)
            {
                SetToggleButtonLocation();
            }
        }

        /// <summary>
        /// Each tick moves the panel up by 12 pixels, clamped at FilterPanelLocationY, which is
        /// recomputed every tick so a scrollbar change mid-slide moves the target. The toggle
        /// button only ever moves up to meet its aligned position. The timer stops when the target
        /// is reached.
        /// </summary>
        private void filterPanelAnimationTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                int newPanelY = Math.Max(FilterPanel.Location.Y - IncrementHeightPerTick, FilterPanelLocationY);
                FilterPanel.Location = new Point(FilterPanel.Location.X, newPanelY);
                FilterPanel.Invalidate();

                int toggleButtonY = VisibleFilterToggleButtonLocationY;
                if (toggleButtonY < filterToggleButton.Location.Y)
                {
                    filterToggleButton.Location = new Point(filterToggleButton.Location.X, toggleButtonY);
                }
                filterToggleButton.Invalidate();

                if (newPanelY == FilterPanelLocationY)
                {
                    filterPanelAnimationTimer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "filterPanelAnimationTimer_Tick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs only when the combo is empty and the list has columns, so one build serves a node
        /// until ClearFilterComboBox empties it. Example: columns [icon, Subject, Date], with only
        /// the last two being text-only, give entries All, Subject, Date and _columnIndex [1, 2].
        /// </summary>
        private void InitFilterComboBox()
        {
            if (FilterPanel.FilterColumns.Items.Count > 0 || ItemList.ListColumns.Count == 0)
            {
                return;
            }

            _columnIndex.Clear();
            FilterPanel.FilterColumns.Items.Add(FilterPanel.AllText);

            for (int i = 0; i < ItemList.ListColumns.Count; i++)
            {
                if (ItemList.ListColumns[i].HasText && !ItemList.ListColumns[i].HasIcon)
                {
                    _columns.Add(new Column { Name = ItemList.Columns[i].Name, Number = i });
                    FilterPanel.FilterColumns.Items.Add(ItemList.Columns[i].Name);
                    _columnIndex.Add(i);
                }
            }

            FilterPanel.FilterColumnsText = FilterPanel.AllText;
        }

        /// <summary>
        /// Emptying the combo makes the next InitFilterComboBox rebuild it for the new node's
        /// columns.
        /// </summary>
        private void ClearFilterComboBox()
        {
            try
            {
                MethodInvoker mi = () =>
                {
                    FilterPanel.FilterColumns.Items.Clear();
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
            catch (Exception ex)
            {
                Log(LogType.Error, "ClearFilterComboBox Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Position 0 means all columns (-1); a later position p filters column _columnIndex[p -
        /// 1], e.g. position 2 with [1, 2] filters column 2. The chosen name is copied to
        /// FilterColumnsText and SelectedIndex is reset to -1, so the panel shows the caption. The
        /// list refilters only while filtering is active.
        /// </summary>
        private void FilterColumns_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (FilterPanel.FilterColumns.SelectedIndex < 0)
            {
                return;
            }

            if (FilterPanel.FilterColumns.SelectedIndex > 0)
            {
                ItemList.ColumnIndexFiltered = _columnIndex[FilterPanel.FilterColumns.SelectedIndex - 1];
            }
            else
            {
                ItemList.ColumnIndexFiltered = -1;
            }

            ItemList.CurrentFilter = string.Empty;
            FilterPanel.FilterColumnsText = FilterPanel.FilterColumns.Text;
            FilterPanel.FilterColumns.SelectedIndex = -1;

            if (ItemList.FilterActive)
            {
                ItemList.OnFilterChanged();
                ItemList.Invalidate();
            }
        }

        /// <summary>
        /// Escape always clears and closes the filter and consumes the key, even with the panel
        /// hidden. Up and Down pressed while the list and column combo are unfocused move the list
        /// selection by one and then return focus to the previous control. Alt+Q and Alt+C jump to
        /// the filter text and column combo; other keys go to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                //Hide Filter Panel
                if (keyData == HideFilterPanel)
                {
                    CloseAndClearFilterPanel();
                    return true;
                }

                if ((keyData == Keys.Down || keyData == Keys.Up) && (!ItemList.Focused && !FilterPanel.FilterColumns.Focused))
                {
                    _keyPressed = true;
                    int step = 1;

                    if (keyData == Keys.Up)
                    {
                        step = -1;
                    }

                    var active = ActiveControl;
                    ItemList.SelectNextItem(step);

                    if (active != null)
                    {
                        active.Focus();
                    }

                    _keyPressed = false;
                    return true;
                }

                if (keyData == (Keys.Alt | Keys.Q))
                {
                    FilterPanel.FilterText.Focus();
                    return true;
                }

                if (keyData == (Keys.Alt | Keys.C))
                {
                    FilterPanel.FilterColumns.Focus();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ProcessCmdKey Error: " + ex.Message + " " + ex.StackTrace);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void btCloseFilter_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Debug, "FilterClose");
                CloseAndClearFilterPanel();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "btCloseFilter_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Filtering is switched off first, so clearing the text afterwards only repaints through
        /// FilterText_TextChanged instead of refiltering. Passing activate false closes the panel
        /// without moving focus to the list.
        /// </summary>
        public void CloseAndClearFilterPanel(bool activate = true)
        {
            if (ItemList.FilterActive)
            {
                ItemList.FilterActive = false;
                ItemList.OnFilterChanged();
            }

            FilterPanel.FilterText.Text = string.Empty;
            ChangeFilterVisibility(false);

            if (activate)
            {
                ActiveControl = ItemList;
            }
        }

        private void removeItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InitRemoveItemsThread();
        }

        /// <summary>
        /// Removal runs on a named background thread in a single-threaded apartment, so the UI
        /// thread is not held while each item is deleted through its injector.
        /// </summary>
        private void InitRemoveItemsThread()
        {
            var th = new Thread(RemoveItems) { Name = "RemoveItems" };
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// The selected indexes are copied on the UI thread, then removed one by one. j counts
        /// successful removals, because each one shifts later items up. Example: selected [2, 5, 6]
        /// with every removal succeeding removes positions 2, 4 and 4, the original items 2, 5 and
        /// 6. A failed removal does not shift the items, so j is not increased.
        /// </summary>
        private void RemoveItems()
        {
            try
            {
                var selectedIndexes = new List<int>();
                MethodInvoker mi = () =>
                {
                    var array = new int[ItemList.SelectedIndices.Count];
                    ItemList.SelectedIndices.CopyTo(array, 0);
                    selectedIndexes = new List<int>(array);
                };
                if (InvokeRequired)
                {
                    Invoke(mi);
                }
                else
                {
                    mi();
                }
                
                int j = 0;
                foreach (var i in selectedIndexes)
                {
                    if (ItemList.ListItems.Count > i - j && RemoveItem((UGListItem)ItemList.ListItems[i - j]))
                    {
                        j++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "RemoveItems Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The item's injector deletes it first; on refusal or an exception the method returns
        /// false and the list is unchanged. On success the preview tab is hidden, and the container
        /// too if this was the last item. The item is removed from both lists and the hash table,
        /// and the virtual size is updated on the UI thread. The Destination tree is then told
        /// which child id and sub-id to drop from the current node.
        /// </summary>
        private bool RemoveItem(UGListItem item)
        {
            try
            {
                var objId = item.ItemInfo.Description.obj_id;
                if (mPublisher.GetInjector(item.ItemInfo.ObjectSource).DeleteItem(objId))
                {
                    if (ItemList.ListItems.Count <= 1)
                    {
                        mPublisher.Notify(UGCommand.HideCtrl, "UGListControl", ControlOwned.ToString());
                    }
                    mPublisher.Notify(UGCommand.HideCtrl, "UGPreviewTab", ControlOwned.ToString());

                    MethodInvoker mi = () =>
                    {
                        ItemList.ListItems.Remove(item);
                        ItemList.ListItemsNonFilter.Remove(item);
                        ItemList.RemoveItemFromHashTable(item);
                        ItemList.SetVirtualListSize(ItemList.ListItems.Count);
                        ItemList.Invalidate();
                    };
                    if(InvokeRequired)
                    {
                        Invoke(mi);
                    }
                    else
                    {
                        mi();
                    }

                    var idSubId = new IdSubId(objId.Id, objId.SubId);
                    var structure = new UGTreeControl.RemoveItemStruct(ItemList.CurrentNode.NodeInfo.Description.obj_id, idSubId);
                    mPublisher.Notify(UGCommand.RemoveItem, structure, ControlOwned.Destination.ToString());
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "RemoveItem Error: " + ex.Message + " " + ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// On the Destination side, a right-click inside the focused item's bounds with a removable
        /// selection opens the delete menu. Otherwise the item under the cursor opens the SQL menu
        /// when the SQL module is loaded for owners at or above Unknown, or when the item's source
        /// is SQL content.
        /// </summary>
        private void ItemList_MouseClick(object sender, MouseEventArgs e)
        {
             try
            {
                if (e.Button == MouseButtons.Right)
                {
                    if (ControlOwned == ControlOwned.Destination && CanRemove())
                    {
                        if (ItemList.FocusedItem.Bounds.Contains(e.Location))
                        {
                            InjectionContextMenu.Show(Cursor.Position);
                            return;
                        }
                    }

                    _contextMenuItem = (UGListItem) ItemList.GetItemAt(e.X, e.Y);

                    if (_contextMenuItem != null)
                    {
                        if ((ControlOwned >= ControlOwned.Unknown && UGController.IsSqlDllInited) || _contextMenuItem.ItemInfo.ObjectSource == ObjectSourcesTypes.SqlContent)
                        {
                            ConstructSearchContextMenu();
                            SearchContextMenu.Show(Cursor.Position);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "MouseClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilt on every right-click. Copy and show script are always present. On the Unknown
        /// side for table nodes, the similar-data entry is added, plus one entry per distinct
        /// foreign key, whose Tag holds the matching key list for the click handler.
        /// </summary>
        private void ConstructSearchContextMenu()
        {
            SearchContextMenu.Items.Clear();
            SearchContextMenu.Items.Add(copySqlScriptToolStripMenuItem);
            SearchContextMenu.Items.Add(showSqlScriptToolStripMenuItem);

            if (ControlOwned == ControlOwned.Unknown && UGTree.NodeIsTable(ItemList.CurrentNode))
            {
                SearchContextMenu.Items.Add(searchForSimilarDataToolStripMenuItem);

                foreach (var key in mPublisher.SqlController.DifferentFKeys)
                {
                    var keys = mPublisher.SqlController.GetSameKeys(key);
                    var relatedSearchMenuItem = new ToolStripMenuItem(
                        string.Format(_relatedSearchText, UGSqlRelatedSearchControl.GetFieldsString(key.Fields))) {  Tag = keys };

                    relatedSearchMenuItem.Click += relatedSearchMenuItem_Click;
                    SearchContextMenu.Items.Add(relatedSearchMenuItem);
                }
            }
        }

        /// <summary>
        /// Combines the clicked entry's foreign keys with the right-clicked item to open a specific
        /// related search.
        /// </summary>
        void relatedSearchMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var foreignKeys = (List<SqlSearchController.ForeignKey>) ((ToolStripMenuItem) sender).Tag;
                var param = new UGSqlRelatedSearchControl.SpecificRelatedSearchParams(foreignKeys, _contextMenuItem.ItemInfo);
                mPublisher.Notify(UGCommand.ShowSpecificAdvancedSearch, param, "");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "relatedSearchMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// True only when something is selected and every selected item's id is recorded by the
        /// publisher as created under the current node's mailbox; an unknown mailbox gives false.
        /// </summary>
        private bool CanRemove()
        {
            if (ItemList.SelectedIndices.Count == 0)
            {
                return false;
            }

            var mailboxId = mPublisher.GetMailboxIdFromNode(ItemList.CurrentNode);

            if (mPublisher.CreatedObjectsIdsList.ContainsKey(mailboxId))
            {
                foreach (int i in ItemList.SelectedIndices)
                {
                    if (!mPublisher.CreatedObjectsIdsList[mailboxId].Contains(ItemList.ListItems[i].ItemInfo.Description.obj_id))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Delete key removes items only when the list has focus and every selected item may be
        /// removed.
        /// </summary>
        private void RemoveSelectedItems()
        {
            if (ItemList.Focused && CanRemove())
            {
                InitRemoveItemsThread();
            }
        }

        private void ItemList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Delete)
                {
                    RemoveSelectedItems();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "KeyDown Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Available width is the toggle button's X minus the panel's X, less the vertical
        /// scrollbar width. Example: button at 600, panel at 3 and a 17-pixel bar leave 580 pixels.
        /// One line is used if the full layout fits, two lines if the two-line layout fits, and
        /// four lines otherwise. Size and location are then recomputed because the line count
        /// changes the panel height used by FilterPanelLocationY.
        /// </summary>
        private void ResizeFilterPanel()
        {
            try
            {
                var hasVScroll = ItemList.VisibleScrollbars == ScrollBars.Both || ItemList.VisibleScrollbars == ScrollBars.Vertical;
                var width = filterToggleButton.Location.X - FilterPanel.Location.X - (hasVScroll ? SystemInformation.VerticalScrollBarWidth : 0);

                if (FilterPanel.FilterPanelFullWidth <= width)
                {
                    FilterPanel.SetLinesCount(1);
                }
                else if (FilterPanel.FilterPanelTwoLinesWidth <= width)
                {
                    FilterPanel.SetLinesCount(2);
                }
                else
                {
                    FilterPanel.SetLinesCount(4);
                }
                SetFilterPanelSize();
                SetFilterPanelLocation();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ResizeFilterPanel Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The width comes from the parent when there is one, otherwise from the space right of the
        /// panel; the system scrollbar metric is subtracted while a vertical bar shows, and the
        /// height is kept.
        /// </summary>
        private void SetFilterPanelSize()
        {
            var width = Width - FilterPanel.Location.X;
            if (Parent != null)
            {
                width = Parent.Width;
            }

            if (ItemList.VisibleScrollbars == ScrollBars.Both || ItemList.VisibleScrollbars == ScrollBars.Vertical)
            {
                width -= SystemInformation.HorizontalScrollBarHeight;
            }

            FilterPanel.Size = new Size(width, FilterPanel.Height);
        }

        /// <summary>
        /// Measures the "where" caption plus the widest entry and only ever widens the combo;
        /// widening reflows the panel, which may switch it to more lines. The Graphics object is
        /// disposed by the using block.
        /// </summary>
        private void CheckFilterColumnsWidth()
        {
            using (var g = FilterPanel.FilterColumns.CreateGraphics())
            {
                var whereWidth = (int)g.MeasureString(FilterPanel.WhereText, FilterPanel.FilterColumns.Font).Width;
                var filterColumnswidth = whereWidth + FilterPanel.GetMaxFilterItemsWidth();

                if (FilterPanel.FilterColumns.Width < filterColumnswidth)
                {
                    FilterPanel.FilterColumns.Width = filterColumnswidth;
                    ResizeFilterPanel();
                }
            }
        }

        /// <summary>
        /// Destination always keeps the select-all box disabled; other sides follow the list.
        /// </summary>
        private void ItemList_FilterItemCheckEnableChange(bool e)
        {
            try
            {
                FilterPanel.FilterCheckBox.Enabled = e && !(ControlOwned == ControlOwned.Destination);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ItemList_FilterItemCheckEnableChange Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows FilterOn or FilterOff and remembers the state for ShowFilterPanel.
        /// </summary>
        private void ChangeFilterButtonText(bool state)
        {
            try
            {
                FilterPanel.FilterButton.Text = (state) ? ItemsFilter.FilterOn : ItemsFilter.FilterOff;
                _filterButtonState = state;
            }
            catch (Exception e)
            {
                Log(LogType.Error, "ChangeFilterButtonText Error: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// The pressed state opens the panel and the released state clears and closes it; the
        /// button is then repositioned for the new layout.
        /// </summary>
        private void filterToggleButton_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (filterToggleButton.ToggleState)
                {
                    ShowFilterPanel();
                }
                else
                {
                    CloseAndClearFilterPanel();
                }
                SetToggleButtonLocation();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "filterToggleButton_StateChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Bottom-right of the list with a 3-pixel margin, pulled inward by visible scrollbars.
        /// Example: a 623 x 263 list with a 16-pixel button gives (604, 244), or X 587 with a
        /// 17-pixel vertical bar. While the panel is visible, Y aligns with the filter text
        /// instead.
        /// </summary>
        private void SetToggleButtonLocation()
        {
            try
            {
                int xPos = ItemList.Width - filterToggleButton.Width - 3;
                int yPos = ItemList.Height - filterToggleButton.Height - 3;

                if (ItemList.VisibleScrollbars == ScrollBars.Both || ItemList.VisibleScrollbars == ScrollBars.Vertical)
                {
                    xPos -= SystemInformation.VerticalScrollBarWidth;
                }

                if (ItemList.VisibleScrollbars == ScrollBars.Both || ItemList.VisibleScrollbars == ScrollBars.Horizontal)
                {
                    yPos -= SystemInformation.HorizontalScrollBarHeight;
                }

                if (FilterPanel.Visible)
                {
                    yPos = VisibleFilterToggleButtonLocationY;
                }

                filterToggleButton.Location = new Point(xPos, yPos);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "SetToggleButtonLocation Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The toggle button is repainted because it sits over scrolling content; a next page is
        /// requested, with the loading panel, when the list says it has scrolled far enough.
        /// </summary>
        private void ItemList_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                filterToggleButton.Invalidate();
                if (ItemList.NeedLoadNextPage())
                {
                    GetItemsNextPage(true);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ItemList_Scroll Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies only to nodes loaded dynamically in portion mode that report another page;
        /// _pageRequested keeps it to one outstanding request, cleared in OnItemPageRead.
        /// </summary>
        private void GetItemsNextPage(bool showLoadingPanel)
        {
            if (ItemList.CurrentNode != null)
            {
                if (UGController.DynamicallyLoadItemsInPortionMode(ItemList.CurrentNode.NodeInfo.ObjectSource))
                {
                    if (ItemList.CurrentNode.HasNextPage && !_pageRequested)
                    {
                        _pageRequested = true;
                        if (showLoadingPanel)
                        {
                            ItemList.ShowLoadingPanel();
                        }
                        mPublisher.GetItemsNextPage(ItemList.CurrentNodeId, ItemList.CurrentNode.NodeInfo.ObjectSource);
                    }
                }
            }
        }

        private void ItemList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                filterToggleButton.Invalidate();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "ItemList_SelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }


        #region Add all controls to packet events

        /// <summary>
        /// Recurses through every child control except the filter panel's children; the panel
        /// itself is still passed to AddSingleControl.
        /// </summary>
        private void AddControls(Control.ControlCollection ctrls)
        {
            foreach (Control curControl in ctrls)
            {
                AddSingleControl(curControl);

                if (curControl != FilterPanel)
                {
                    AddControls(curControl.Controls);
                }
            }
        }
        #endregion

        private void searchForSimilarDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                mPublisher.Notify(UGCommand.ShowSpecificAdvancedSearch, _contextMenuItem.ItemInfo, "");
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "searchForSimilarDataToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the item's id on the publisher's CopyItemPreviewToClipboard before requesting
        /// that item's data.
        /// </summary>
        private void copySqlScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                mPublisher.CopyItemPreviewToClipboard = _contextMenuItem.ItemInfo.Description.obj_id;
                mPublisher.GetDataItem(_contextMenuItem.ItemInfo.Description.obj_id, _contextMenuItem.ItemInfo.ObjectSource);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "copySqlScriptToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks this workspace to show the list preview, then asks the list for the right-clicked
        /// item's preview.
        /// </summary>
        private void showSqlScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                UGPreviewTab.AddShowListPreviewForWorkspace(WorkspaceId, true);
                ItemList.RequestItemPreview(_contextMenuItem.ItemInfo, true);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "showSqlScriptToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// components owns the two context menus and the animation timer, which were created with
        /// it, so disposing it releases them.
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
        /// Builds and lays out the child controls. Controls added earlier sit higher in the
        /// z-order, so the filter panel starts on top, followed by the toggle button, the list,
        /// pGettingItems and pNoItems. The list runs in virtual, owner-drawn details mode with
        /// check boxes, and its Scroll and SelectedIndexChanged events are wired here rather than
        /// in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ItemList = new UGList();
            lNoItemsForPreview = new Label();
            pNoItems = new Panel();
            pGettingItems = new Panel();
            lGettingNodeItems = new Label();
            filterToggleButton = new TransparentToggleButton();
            FilterPanel = new FilterPanel();
            InjectionContextMenu = new ContextMenuStrip(components);
            removeItemToolStripMenuItem = new ToolStripMenuItem();
            filterPanelAnimationTimer = new System.Windows.Forms.Timer(components);
            SearchContextMenu = new ContextMenuStrip(components);
            copySqlScriptToolStripMenuItem = new ToolStripMenuItem();
            showSqlScriptToolStripMenuItem = new ToolStripMenuItem();
            searchForSimilarDataToolStripMenuItem = new ToolStripMenuItem();
            pNoItems.SuspendLayout();
            pGettingItems.SuspendLayout();
            InjectionContextMenu.SuspendLayout();
            SearchContextMenu.SuspendLayout();
            SuspendLayout();

            ItemList.ActiveSortColumn = -1;
            ItemList.AllowColumnReorder = true;
            ItemList.AutoArrange = false;
            ItemList.BorderStyle = BorderStyle.None;
            ItemList.CheckBoxes = true;
            ItemList.CurrentNode = null;
            ItemList.Dock = DockStyle.Fill;
            ItemList.FullRowSelect = true;
            ItemList.GridLines = true;
            ItemList.HideSelection = false;
            ItemList.Location = new Point(2, 0);
            ItemList.Name = "ItemList";
            ItemList.NeedRefreshPreview = false;
            ItemList.OwnerDraw = true;
            ItemList.ShowItemToolTips = true;
            ItemList.Size = new Size(623, 263);
            ItemList.Sorting = SortOrder.Ascending;
            ItemList.TabIndex = 0;
            ItemList.UseCompatibleStateImageBehavior = false;
            ItemList.View = View.Details;
            ItemList.VirtualMode = true;
            ItemList.Scroll += ItemList_Scroll;
            ItemList.SelectedIndexChanged += ItemList_SelectedIndexChanged;

            lNoItemsForPreview.Dock = DockStyle.Fill;
            lNoItemsForPreview.Location = new Point(0, 0);
            lNoItemsForPreview.Name = "lNoItemsForPreview";
            lNoItemsForPreview.Size = new Size(623, 263);
            lNoItemsForPreview.TabIndex = 1;
            lNoItemsForPreview.Text = "There are no items for this object";
            lNoItemsForPreview.TextAlign = ContentAlignment.MiddleCenter;

            pNoItems.BackColor = SystemColors.Window;
            pNoItems.Controls.Add(lNoItemsForPreview);
            pNoItems.Dock = DockStyle.Fill;
            pNoItems.Location = new Point(2, 0);
            pNoItems.Name = "pNoItems";
            pNoItems.Size = new Size(623, 263);
            pNoItems.TabIndex = 2;

            pGettingItems.BackColor = SystemColors.Window;
            pGettingItems.Controls.Add(lGettingNodeItems);
            pGettingItems.Dock = DockStyle.Fill;
            pGettingItems.Location = new Point(2, 0);
            pGettingItems.Name = "pGettingItems";
            pGettingItems.Size = new Size(623, 263);
            pGettingItems.TabIndex = 3;

            lGettingNodeItems.Dock = DockStyle.Fill;
            lGettingNodeItems.Location = new Point(0, 0);
            lGettingNodeItems.Name = "lGettingNodeItems";
            lGettingNodeItems.Size = new Size(623, 263);
            lGettingNodeItems.TabIndex = 1;
            lGettingNodeItems.Text = "Populating list...";
            lGettingNodeItems.TextAlign = ContentAlignment.MiddleCenter;

            filterToggleButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            filterToggleButton.BackColor = Color.Transparent;
            filterToggleButton.BackImage = null;
            filterToggleButton.FillColor = Color.Transparent;
            filterToggleButton.ForeColor = Color.Transparent;
            filterToggleButton.GlassColor = Color.Transparent;
            filterToggleButton.GlassMode = true;
            filterToggleButton.LineWidth = 2;
            filterToggleButton.Location = new Point(600, 237);
            filterToggleButton.Name = "filterToggleButton";
            filterToggleButton.Opacity = 70;
            filterToggleButton.Size = new Size(16, 16);
            filterToggleButton.TabIndex = 2;
            filterToggleButton.TabStop = false;
            filterToggleButton.ToggleState = false;
            filterToggleButton.TranspKey = Color.White;
            filterToggleButton.StateChanged += filterToggleButton_StateChanged;

            FilterPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            FilterPanel.BackColor = SystemColors.Control;
            FilterPanel.Location = new Point(3, 226);
            FilterPanel.Name = "FilterPanel";
            FilterPanel.Size = new Size(592, 36);
            FilterPanel.TabIndex = 2;
            FilterPanel.Visible = false;

            InjectionContextMenu.Items.AddRange(new ToolStripItem[] { removeItemToolStripMenuItem });
            InjectionContextMenu.Name = "InjectionContextMenu";
            InjectionContextMenu.Size = new Size(108, 26);

            removeItemToolStripMenuItem.Name = "removeItemToolStripMenuItem";
            removeItemToolStripMenuItem.Size = new Size(107, 22);
            removeItemToolStripMenuItem.Text = "Delete";
            removeItemToolStripMenuItem.Click += removeItemToolStripMenuItem_Click;

            filterPanelAnimationTimer.Interval = 14;
            filterPanelAnimationTimer.Tick += filterPanelAnimationTimer_Tick;

            SearchContextMenu.Items.AddRange(new ToolStripItem[] { copySqlScriptToolStripMenuItem, showSqlScriptToolStripMenuItem, searchForSimilarDataToolStripMenuItem });
            SearchContextMenu.Name = "SearchContextMenu";
            SearchContextMenu.Size = new Size(220, 114);

            copySqlScriptToolStripMenuItem.Name = "copySqlScriptToolStripMenuItem";
            copySqlScriptToolStripMenuItem.Size = new Size(219, 22);
            copySqlScriptToolStripMenuItem.Text = "Copy sql script to clipboard";
            copySqlScriptToolStripMenuItem.Click += copySqlScriptToolStripMenuItem_Click;

            showSqlScriptToolStripMenuItem.Name = "showSqlScriptToolStripMenuItem";
            showSqlScriptToolStripMenuItem.Size = new Size(219, 22);
            showSqlScriptToolStripMenuItem.Text = "Show sql script";
            showSqlScriptToolStripMenuItem.Click += showSqlScriptToolStripMenuItem_Click;

            searchForSimilarDataToolStripMenuItem.Name = "searchForSimilarDataToolStripMenuItem";
            searchForSimilarDataToolStripMenuItem.Size = new Size(219, 22);
            searchForSimilarDataToolStripMenuItem.Text = "Search for similar data";
            searchForSimilarDataToolStripMenuItem.Click += searchForSimilarDataToolStripMenuItem_Click;

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Control;
            Controls.Add(FilterPanel);
            Controls.Add(filterToggleButton);
            Controls.Add(ItemList);
            Controls.Add(pGettingItems);
            Controls.Add(pNoItems);
            Name = "UGListControl";
            Padding = new Padding(2, 0, 4, 0);
            Size = new Size(629, 263);
            pNoItems.ResumeLayout(false);
            pGettingItems.ResumeLayout(false);
            InjectionContextMenu.ResumeLayout(false);
            SearchContextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
