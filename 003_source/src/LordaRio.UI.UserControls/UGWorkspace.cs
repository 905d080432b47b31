/*
 * Builds one workspace: the designer nests the tree, a list above a preview tab, page navigation
 * and an info panel, and the constructor then sets colours, per-DPI offsets and focus tracking.
 * Commands and queries from mPublisher are handled only when their target is empty or matches
 * ControlOwned.ToString(); ItemPageRead results for that target show or hide the page navigation
 * and are re-announced through the publisher. The most recently entered child is remembered so
 * focus can be put back later. When disposed with disposing true, the override first calls
 * RemoveFromPublisher; base.Dispose then raises Disposed, whose handler unsubscribes ItemPageRead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using AsyncClient.DataTypes.Full;
using AsyncClient;

using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using LordaRio.Resources;

using Drawing = System.Drawing;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Class for UGWorkspace - Workspace object Group, which consists of
    /// Toolbar
    /// WinViewGroup - Object Group for displaying Windows Tree and Preview, with Page Navigation
    /// StatusBar
    /// </summary>
    public partial class UGWorkspace : UGContainer
    {
        /// <summary>
        /// Workspace number
        /// </summary>
        public int Id;

        /// <summary>
        /// FindQuery for PelnerixMain Search
        /// </summary>
        private FindQuery _searchQuery;

        /// <summary>
        /// Query For UG_Search
        /// </summary>
        public string LastUserSearchQueryString;
        /// <summary>
        /// Set and read outside this class; nothing here assigns it.
        /// </summary>
        public FindQuery LastUserSearchQuery;

        /// <summary>
        /// Store info about last focused Control (Tree, List, Preview)
        /// </summary>
        private Control _lastFocusedControl;

        #region Properties

        public PageNavigationControl PageNavigationControl
        {
            get { return pageNavigationControl; }
        }

        public UGPreviewTab PreviewTab
        {
            get { return ugPreviewTab; }
        }

        public SplitContainer PreviewSplitter
        {
            get { return splitPreview; }
        }

        public UGListControl ListControl
        {
            get  { return ugListControl; }
        }

        public SplitContainer TreeSplitter
        {
            get { return splitTree; }
        }

        public UGTreeControl TreeControl
        {
            get { return ugTreeControl; }
        }

        public FindQuery SearchQuery
        {
            get { return _searchQuery; }
            set { _searchQuery = value; }
        }

        /// <summary>
        /// Set to -1 in the constructor; nothing in this class reads or changes it afterwards.
        /// </summary>
        public int TotalItemsCount
        {
            get;
            set;
        }

        public int ViewedItemsCount
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Created with the workspace and set to null by RemoveFromPublisher when WorkspaceId is
        /// positive, so any reader after disposal may find it null.
        /// </summary>
        public SearchFormSettings SearchFormControlsSettings = new SearchFormSettings();

        #region ConstructorDestructor

        public UGWorkspace()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the child controls exist before colours, scaling
            // and event wiring touch them.
            TotalItemsCount = -1;
            SetColors();
            SetScalingOptions();
            PreviewTab.GotFocus += PreviewTabOnGotFocus;
            InitFocusEvents();
            // Component.Dispose raises Disposed after the designer's Dispose override has already
            // called RemoveFromPublisher, so the publisher entries go first and the ItemPageRead
            // handler last.
            Disposed += UGWorkspace_Disposed;
        }

        /// <summary>
        /// Takes the workspace out of the controller (Dispose, however it is reached).
        /// </summary>
        private void RemoveFromPublisher()
        {
            if (WorkspaceId > 0)
            {
                // Matching keys are gathered first and removed in a second loop, so
                // PelnerixSearchList is not changed while it is being enumerated.
                var removeKey = new List<IdSubId>();
                foreach (var pair in mPublisher.PelnerixSearchList)
                {
                    // Matches on value: every entry owned by this workspace's ControlOwned is
                    // removed, however many keys point to it.
                    if (pair.Value.Equals(ControlOwned))
                    {
                        removeKey.Add(pair.Key);
                    }
                }
                foreach (var key in removeKey)
                {
                    mPublisher.PelnerixSearchList.Remove(key);
                }
                SearchFormControlsSettings = null;
            }

            // Runs whatever WorkspaceId is; only the search-list cleanup depends on it being
            // positive.
            mPublisher.RemoveControls(this);
        }
        #endregion

        private void PreviewTabOnGotFocus(object sender, EventArgs eventArgs)
        {
            Logger.Log(LogType.Info, "PreviewGotFocus", false);
        }

        /// <summary>
        /// Set colors for for created Controls
        /// </summary>
        private void SetColors()
        {
            BackColor = Colors.FormBackColor;

            splitTree.Panel1.BackColor = Colors.TreeBackColor;
            ugTreeControl.BackColor = Colors.TreeBackColor;

            splitPreview.Panel1.BackColor = Colors.ListBackColor;
            splitPreview.Panel2.BackColor = Colors.PreviewBackColor;
            splitTree.Panel2.BackColor = splitPreview.Panel2.BackColor;

            ugListControl.BackColor = Colors.ListBackColor;
            ugPreviewTab.BackColor = Colors.PreviewBackColor;
        }

        #region UGWorkSpace_Events

        /// <summary>
        /// Set subscription to events
        /// </summary>
        protected override void InitDelegates()
        {
            // Subscribes when the owner's integer value is 0, when it is Destination, or when it
            // is positive and UGController.IsSqlDllInited is true; a negative value that is not
            // Destination never subscribes.
            if (((int) ControlOwned == 0 || ControlOwned == ControlOwned.Destination ||
                 ((int) ControlOwned > 0 && UGController.IsSqlDllInited)))
            {
                mPublisher.ItemPageRead += OnItemPageRead;   
            }
        }

        /// <summary>
        /// Deinit Events, when control is being destroyed
        /// </summary>
        private void UGWorkspace_Disposed(object sender, EventArgs e)
        {
            DeInitDelegates();
        }

        /// <summary>
        /// Delete subscription in case window 
        /// </summary>
        protected void DeInitDelegates()
        {
            try
            {
                // Removing a handler that was never added is harmless for a delegate, so this is
                // safe to run even when InitDelegates skipped the subscription.
                mPublisher.ItemPageRead -= OnItemPageRead;
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGWorkspace_DeInitDelegates Error: " + ex.Message + " " + ex.StackTrace, false);
            }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Set proper flags, when data in ListView and Node control is replaced
        /// Hide PageNavigation, when there is no Child or Before buttons
        /// </summary>
        private QueryState OnItemPageRead(AsyncClient.DataTypes.Full.ItemPage page, string toElement)
        {
            // Pages meant for other workspaces are let through untouched by returning Continue.
            if (toElement != ControlOwned.ToString())
                return QueryState.Continue;

            // An empty page hides the navigation bar and sends NoItemsForPreview with a null
            // payload to the same owner.
            if (page.ItemsQnt == 0)
            {
                Invoke(new MethodInvoker(() =>
                {
                    pageNavigationControl.Visible = false;
                    mPublisher.Notify(UGCommand.NoItemsForPreview, null, ControlOwned.ToString());
                }));
            }
            else
            {
                Invoke(new MethodInvoker(() =>
                {
                    // In portion mode the bar's visibility is left as it is; otherwise a non-empty
                    // page always shows it.
                    if (!UGController.DynamicallyLoadItemsInPortionMode(page.ObjectSource))
                    {
                        pageNavigationControl.Visible = true;
                    }
                    
                    // The item count travels as the payload, e.g. a page of 100 items sends 100
                    // with GotItemsForPreview.
                    mPublisher.Notify(UGCommand.GotItemsForPreview, page.ItemsQnt, ControlOwned.ToString());
                }));
            }

            // Invoke blocks until the UI thread has run each delegate, so the visibility change,
            // the notification and the status reset happen in that order before the handler
            // returns.
            Invoke(new MethodInvoker(() =>
            {
                // The status bar reset goes to ControlOwned.Main regardless of which workspace
                // received the page.
                mPublisher.SetStatus(StatusMessagePriority.MP_GETITEMS, UGStatusBar.ReadyText, -1, -1, false, ControlOwned.Main);
            }));

            // Always Continue, so every other ItemPageRead subscriber also sees the page.
            return QueryState.Continue;
        }

        #endregion

        #region Notification
        /// <summary>
        /// Notification 
        /// 
        /// Used by:
        ///  UGController.DoSearch
        ///  UGController_ProcessItemClick
        /// </summary>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            // An empty toElement is a broadcast; any other value must equal the owner's name
            // exactly.
            if (ControlOwned.ToString() != toElement && !string.IsNullOrEmpty(toElement))
                return;

            switch (command)
            {
                case UGCommand.SetPublisher:
                    base.Notification(command, obj, toElement);
                    break;
                case UGCommand.SetSplitterInfo:
                    {
                        var splitterInfo = obj as SplitterInfo;
                        // Anything other than a SplitterInfo is ignored without error.
                        if (splitterInfo == null)
                            return;

                        // Only the Preview splitter is handled, and only PanelNum 1 or 2; any
                        // other splitter or panel number changes nothing.
                        var del = new EmptyDel(() =>
                            {
                                if (splitterInfo.Splitter == SplitterInfo.SplitterId.Preview)
                                {
                                    if (splitterInfo.PanelNum == 1)
                                        PreviewSplitter.Panel1Collapsed = splitterInfo.Collapsed;
                                    if (splitterInfo.PanelNum == 2)
                                        PreviewSplitter.Panel2Collapsed = splitterInfo.Collapsed;
                                }
                            });

                        if (InvokeRequired)
                            Invoke(del);
                        else
                            del();
                        
                        break;
                    }

                // Shrinks the preview only while the navigation bar is visible, e.g. a 745-pixel
                // Panel2 minus a 28-pixel bar gives 717.
                case UGCommand.DisablePageNavigation:
                    if (InvokeRequired)
                        Invoke(new MethodInvoker(() =>
                        {
                            if (PageNavigationControl.Visible)
                                PreviewSplitter.Height = splitTree.Panel2.Height - PageNavigationControl.Height;
                        }));
                    else
                    {
                        if (PageNavigationControl.Visible)
                            PreviewSplitter.Height = splitTree.Panel2.Height - PageNavigationControl.Height;
                    }
                    break;

                // Unlike Disable and Show, the height is measured from the preview's Top, so the
                // preview reaches the bottom of Panel2 over the bar's area.
                case UGCommand.HidePageNavigation:
                    SetPreviewSplitterSize();
                    break;

                // Same arithmetic as DisablePageNavigation but without the visibility check.
                case UGCommand.ShowPageNavigation:
                    if (InvokeRequired)
                        Invoke(new MethodInvoker(() =>
                        {
                            PreviewSplitter.Height = splitTree.Panel2.Height - PageNavigationControl.Height;
                        }));
                    else
                        PreviewSplitter.Height = splitTree.Panel2.Height - PageNavigationControl.Height;
                    break;

                // Accepted but deliberately a no-op here; any command not listed also falls out of
                // the switch without effect.
                case UGCommand.SetPageNavigationNode:
                case UGCommand.ReOpenFile:
                    break;
            }
        }

        /// <summary>
        /// Query
        /// 
        /// UGController query GetItemsQnt
        /// </summary>
        /// <returns>Item Quantity</returns>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                if (!String.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
                    return null;

                switch (command)
                {
                    case UGCommand.ListViewPanelCollapsed:
                        // Returns a boxed bool; every other command, a mismatched target or an
                        // exception yields null.
                        return PreviewSplitter.Panel1Collapsed;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGWorkspace_Query Error: " + command + " " + ex.Message + " " + ex.StackTrace, false);

                return null;
            }

            return null;
        }
        #endregion 

        public void SetControlOwned(ControlOwned ctrlOwned)
        {
            // The owner is pushed down to the tree, its NodeTree, the list, its ItemList, the
            // preview and the navigation bar so all of them pass the same name filter.
            ControlOwned = ctrlOwned;
            TreeControl.ControlOwned = ControlOwned;
            TreeControl.NodeTree.ControlOwned = ControlOwned;
            ListControl.ControlOwned = ControlOwned;
            ListControl.ItemList.ControlOwned = ControlOwned;
            PreviewTab.ControlOwned = ControlOwned;
            PageNavigationControl.ControlOwned = ControlOwned;
            // Called last so the navigation bar decides its button visibility with the new owner
            // already set.
            PageNavigationControl.InitializeControlsVisibility();
        }

        #region Helper Functions
        private void InfoPanel_SizeChanged(object sender, EventArgs e)
        {
            // Height 0 leaves the label's height unbounded, so only the width limit makes it wrap;
            // a 968-pixel panel allows 958 pixels of text.
            InfoLable.MaximumSize = new Size(InfoPanel.Size.Width - 10, 0);
        }

        /// <summary>
        /// Set size of spliter.Panel2 (Main Preview Tab splitter)to the visible without PageNavigationControl
        /// </summary>
        public void SetPreviewSplitterSize()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(() =>
                {
                    // With Top at 0 the preview takes the full Panel2 height, e.g. 745 pixels.
                    PreviewSplitter.Height = TreeSplitter.Panel2.Height - PreviewSplitter.Top;
                }));
            else
                PreviewSplitter.Height = TreeSplitter.Panel2.Height - PreviewSplitter.Top;
        }

        public void SetScalingOptions()
        {
            // Above 96 DPI the children are pushed a few pixels past their panel edges; 144 DPI
            // gets its own offsets, any other higher value such as 120 uses the defaults below.
            // Exactly 96 keeps the designer layout.
            if (Program.DpiX > 96)
            {
                int sX = 2;
                int sY = 4;
                int cposX = -3;
                int cposY = 0;
                int cWidth = 8;
                int tWidth = -2;
                int tposY = -3;
                int tHeight = 2;

                // At 144 DPI, for example, a 300-pixel tree panel gives a 302-pixel tree that is 6
                // pixels taller than the panel.
                if (Program.DpiX == 144)
                {
                    sX = 2;
                    sY = 6;
                    cposX = -4;
                    cposY = 1;
                    cWidth = 9;
                    tWidth = -3;
                    tposY = -2;
                    tHeight = 1;
                }

                TreeControl.Location = new Point(-1, -3);
                TreeControl.Size = new Size(TreeSplitter.Panel1.Width + sX,
                    TreeSplitter.Panel1.Height + sY);

                // Each panel is shown while its size is read and its child is placed, then put
                // back to its previous collapsed state, so scaling never changes which panels the
                // user sees.
                var prevPanel1Collapsed = PreviewSplitter.Panel1Collapsed;
                PreviewSplitter.Panel1Collapsed = false;

                ListControl.Location = new Point(cposX, cposY);
                ListControl.Size = new Size(PreviewSplitter.Panel1.Width + cWidth,
                    PreviewSplitter.Panel1.Height);

                PreviewSplitter.Panel1Collapsed = prevPanel1Collapsed;

                var prevPanel2Collapsed = PreviewSplitter.Panel2Collapsed;
                PreviewSplitter.Panel2Collapsed = false;

                PreviewTab.Location = new Point(tWidth, tposY);
                PreviewTab.Size = new Size(PreviewSplitter.Panel2.Width + 4, PreviewSplitter.Panel2.Height + tHeight);

                PreviewSplitter.Panel2Collapsed = prevPanel2Collapsed;
            }

            // Below 96 DPI the workspace gets a single border and smaller overhangs, e.g. the list
            // is 5 pixels wider than its panel instead of 8.
            if (Program.DpiX < 96)
            {
                BorderStyle = BorderStyle.FixedSingle;

                TreeControl.Location = new Point(-1, -1);
                TreeControl.Size = new Size(TreeSplitter.Panel1.Width + 1,
                    TreeSplitter.Panel1.Height + 2);

                var prevPanel1Collapsed = PreviewSplitter.Panel1Collapsed;
                PreviewSplitter.Panel1Collapsed = false;

                ListControl.Location = new System.Drawing.Point(-2, 0);
                ListControl.Size = new System.Drawing.Size(PreviewSplitter.Panel1.Width + 5, PreviewSplitter.Panel1.Height);

                PreviewSplitter.Panel1Collapsed = prevPanel1Collapsed;

                var prevPanel2Collapsed = PreviewSplitter.Panel2Collapsed;
                PreviewSplitter.Panel2Collapsed = false;

                PreviewTab.Location = new Point(-2, -3);
                PreviewTab.Size = new Size(PreviewSplitter.Panel2.Width + 4, PreviewSplitter.Panel2.Height + 2);

                PreviewSplitter.Panel2Collapsed = prevPanel2Collapsed;
            }
        }

        /// <summary>
        /// Setting Control_Enter 
        /// </summary>
        private void InitFocusEvents()
        {
            TreeControl.Enter += Control_Enter;
            ListControl.Enter += Control_Enter;
            PreviewTab.Enter += Control_Enter;
        }

        /// <summary>
        /// Storing last focused control in _lastFocusedControl variable
        /// </summary>
        private void Control_Enter(object sender, EventArgs e)
        {
            try
            {
                // The cast assumes the sender is a Control; the three Enter subscriptions in
                // InitFocusEvents only attach to controls, and any other failure is logged.
                _lastFocusedControl = (Control)sender;

                if (_lastFocusedControl == PreviewTab)
                {
                    // For the preview tab the controller is asked for the inner focused control; a
                    // null answer keeps the tab itself.
                    _lastFocusedControl = UGController.FocusedControl(_lastFocusedControl) ?? _lastFocusedControl;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGWorkspace_Control_Enter Error: " + ex.Message + " " + ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Called in UGSearchDialog.SearchOnDatabase() function.
        /// Used to focus on last focused control when user opened search form without dataleakage, invalid query, no db attached.
        /// </summary>
        public void FocusedLastControl()
        {
            try
            {
                // If no child has been entered yet the field is null; the exception that follows
                // is caught and logged rather than thrown to the caller.
                _lastFocusedControl.Focus();
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "UGWorkspace_FocusedLastControl Error: " + ex.Message + " " + ex.StackTrace, false);
            }
        } 

        #endregion

        #region Private

        #region Nested type: SearchFormSettings

        /// <summary>
        /// Holds a search form's type, its controls keyed by string and the chosen tree node for
        /// this workspace; TypeOfSearch.None is the default SearchType.
        /// </summary>
        public class SearchFormSettings
        {
            public enum TypeOfSearch
            {
                None,
                PelnerixMain,
                SqlSimplefield,
                SqlRelated,
                SqlQuery
            }

            /// <summary>
            /// Get or set search type for search form
            /// </summary>
            public TypeOfSearch SearchType { get; set; }

            /// <summary>
            /// Get or set serch form controls's values
            /// </summary>
            public Dictionary<string, Control > ControlsSettings { get; set; }

            /// <summary>
            /// Get or set specific node of search panel which is selected before searching
            /// </summary>
            public UGTreeNode SearchNode { get; set; }
        }

        #endregion 

        #endregion
    }
}
