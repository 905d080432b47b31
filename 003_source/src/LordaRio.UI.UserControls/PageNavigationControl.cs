/*
 * Implements a paging toolbar that moves a list through pages of items, with first, previous,
 * next, last and refresh buttons, a "Page N of M" readout and an editable items-per-page box.
 * Commands arrive from a publisher through Notification and Query, and page replies arrive through
 * the ItemPageRead event. Clicks go one of two ways. When ControlOwned is NONE they call the
 * publisher's GetItems*Page methods and OnItemPageRead updates the counters. Otherwise they send
 * GetItemsPage notifications carrying a PageRequestStruct, and ListFillCompleted re-enables the
 * buttons. SetPublisher and SetPageNavigationNode must arrive before any navigation, because every
 * request uses mPublisher and _activeNode.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Controls;
using AsyncClient;

#endregion

namespace LordaRio.UI.UserControls
{
    public partial class PageNavigationControl : UGContainer
    {
        #region Fields

        /// <summary>
        /// Node whose items are paged. SetPageNavigationNode sets it, and it goes into every page
        /// request and item-count query; navigation dereferences it, so it must be set first.
        /// </summary>
        private UGTreeNode _activeNode;

        /// <summary>
        /// Highest page reached so far. OnItemPageRead shows it as the "of N" total; it starts at 1
        /// and ResetPageNavigation returns it to 1.
        /// </summary>
        private uint _lastVisitedPageInd = 1;

        /// <summary>
        /// One-based page being shown or requested. The Go* methods change it before sending a
        /// request, so the labels show the target page while it loads.
        /// </summary>
        private uint _currentPageNum = 1;
        /// <summary>
        /// Total page count, where 0 means unknown: ResetPageNavigation sets 0, and OnItemPageRead
        /// then appends "+" to the total. UpdatePageNavigation computes it from the item count.
        /// </summary>
        private uint _pageCount;
        /// <summary>
        /// Tooltip that warns for three seconds when the typed page size exceeds the publisher's
        /// maximum.
        /// </summary>
        private ToolTip _toolTipItemsOnPage = new ToolTip();
    
        /// <summary>
        /// GoLast sets this and the other Go* methods clear it. When the final page arrives,
        /// OnItemPageRead then takes the page count from the reply instead of from _currentPageNum.
        /// </summary>
        private bool _isLastPage = false;

        /// <summary>
        /// FormatItemsOnPage raises this while it rewrites tItemsOnPage.Text, so the resulting
        /// TextChanged event does not reformat the text again.
        /// </summary>
        private bool _preventItemsOnPageTextChanged = false;
        #endregion
        #region Components designer

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ToolStrip ugToolStrip;
        private System.Windows.Forms.ToolStripButton tbFirst;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel lNextNum;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tbPrev;
        private System.Windows.Forms.ToolStripButton tbNext;
        private System.Windows.Forms.ToolStripButton tbLast;
        /// <summary>
        /// Read-only box kept out of the tab order. tPageNum_GotFocus moves focus here so the
        /// page-number box can never be edited.
        /// </summary>
        private System.Windows.Forms.TextBox fakeTextBox;
        private System.Windows.Forms.ToolStripLabel lPage;
        private System.Windows.Forms.ToolStripButton tbRefresh;
        private System.Windows.Forms.Panel panel1;
        private ToolStripLabel lPageNum;
        private ToolStripTextBox tPageNum;
        private ToolStripLabel lItemsOnPage;
        private ToolStripTextBox tItemsOnPage;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The constructor replaces the button texts and images set here with
        /// InitializeStrings and Images values. The button Text values serve as tooltips, because
        /// the buttons display only images.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageNavigationControl));
            this.ugToolStrip = new System.Windows.Forms.ToolStrip();
            this.tbFirst = new System.Windows.Forms.ToolStripButton();
            this.tbPrev = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.lPage = new System.Windows.Forms.ToolStripLabel();
            this.lPageNum = new System.Windows.Forms.ToolStripLabel();
            this.tPageNum = new System.Windows.Forms.ToolStripTextBox();
            this.lNextNum = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tbNext = new System.Windows.Forms.ToolStripButton();
            this.tbLast = new System.Windows.Forms.ToolStripButton();
            this.tbRefresh = new System.Windows.Forms.ToolStripButton();
            this.lItemsOnPage = new System.Windows.Forms.ToolStripLabel();
            this.tItemsOnPage = new System.Windows.Forms.ToolStripTextBox();
            this.fakeTextBox = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ugToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // ugToolStrip
            // 
            this.ugToolStrip.AutoSize = false;
            this.ugToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.ugToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.ugToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbFirst,
            this.tbPrev,
            this.toolStripSeparator1,
            this.lPage,
            this.lPageNum,
            this.tPageNum,
            this.lNextNum,
            this.toolStripSeparator2,
            this.tbNext,
            this.tbLast,
            this.tbRefresh,
            this.lItemsOnPage,
            this.tItemsOnPage});
            this.ugToolStrip.Location = new System.Drawing.Point(0, 0);
            this.ugToolStrip.Name = "ugToolStrip";
            this.ugToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ugToolStrip.Size = new System.Drawing.Size(562, 27);
            this.ugToolStrip.TabIndex = 0;
            this.ugToolStrip.Text = "toolStrip1";
            // 
            // tbFirst
            // 
            this.tbFirst.AutoSize = false;
            this.tbFirst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbFirst.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbFirst.Name = "tbFirst";
            this.tbFirst.Size = new System.Drawing.Size(26, 22);
            this.tbFirst.Text = "First Page (Alt+Up)";
            this.tbFirst.Click += new System.EventHandler(this.tbFirst_Click);
            // 
            // tbPrev
            // 
            this.tbPrev.AutoSize = false;
            this.tbPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbPrev.Name = "tbPrev";
            this.tbPrev.Size = new System.Drawing.Size(26, 22);
            this.tbPrev.Text = "Previous Page (Alt+Left)";
            this.tbPrev.Click += new System.EventHandler(this.tbPrev_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // lPage
            // 
            this.lPage.Name = "lPage";
            this.lPage.Size = new System.Drawing.Size(33, 24);
            this.lPage.Text = "Page";
            // 
            // lPageNum
            // 
            this.lPageNum.Name = "lPageNum";
            this.lPageNum.Size = new System.Drawing.Size(13, 24);
            this.lPageNum.Text = "1";
            // 
            // tPageNum
            // 
            this.tPageNum.AutoSize = false;
            this.tPageNum.BackColor = System.Drawing.SystemColors.Control;
            this.tPageNum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tPageNum.Name = "tPageNum";
            this.tPageNum.ReadOnly = true;
            this.tPageNum.Size = new System.Drawing.Size(35, 23);
            this.tPageNum.Text = "1";
            this.tPageNum.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lNextNum
            // 
            this.lNextNum.Name = "lNextNum";
            this.lNextNum.Size = new System.Drawing.Size(27, 24);
            this.lNextNum.Text = "of 1";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // tbNext
            // 
            this.tbNext.AutoSize = false;
            this.tbNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbNext.Name = "tbNext";
            this.tbNext.Size = new System.Drawing.Size(26, 22);
            this.tbNext.Text = "Next Page (Alt+Right)";
            this.tbNext.Click += new System.EventHandler(this.tbNext_Click);
            // 
            // tbLast
            // 
            this.tbLast.AutoSize = false;
            this.tbLast.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbLast.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbLast.Name = "tbLast";
            this.tbLast.Size = new System.Drawing.Size(26, 22);
            this.tbLast.Text = "Last Page (Alt+Down)";
            this.tbLast.Click += new System.EventHandler(this.tbLast_Click);
            // 
            // tbRefresh
            // 
            this.tbRefresh.AutoSize = false;
            this.tbRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tbRefresh.Image")));
            this.tbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRefresh.Name = "tbRefresh";
            this.tbRefresh.Size = new System.Drawing.Size(26, 22);
            this.tbRefresh.Text = "Refresh";
            this.tbRefresh.Click += new System.EventHandler(this.tbRefresh_Click);
            // 
            // lItemsOnPage
            // 
            this.lItemsOnPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.lItemsOnPage.Name = "lItemsOnPage";
            this.lItemsOnPage.Size = new System.Drawing.Size(107, 24);
            this.lItemsOnPage.Text = "messages per page";
            // 
            // tItemsOnPage
            // 
            this.tItemsOnPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tItemsOnPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tItemsOnPage.Name = "tItemsOnPage";
            this.tItemsOnPage.Size = new System.Drawing.Size(50, 27);
            this.tItemsOnPage.Text = "100";
            this.tItemsOnPage.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tItemsOnPage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tItemsOnPage_KeyPress);
            // 
            // fakeTextBox
            // 
            this.fakeTextBox.Location = new System.Drawing.Point(129, 31);
            this.fakeTextBox.Name = "fakeTextBox";
            this.fakeTextBox.ReadOnly = true;
            this.fakeTextBox.Size = new System.Drawing.Size(100, 20);
            this.fakeTextBox.TabIndex = 1;
            this.fakeTextBox.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(562, 10);
            this.panel1.TabIndex = 4;
            // 
            // PageNavigationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.fakeTextBox);
            this.Controls.Add(this.ugToolStrip);
            this.Name = "PageNavigationControl";
            this.Size = new System.Drawing.Size(562, 57);
            this.ugToolStrip.ResumeLayout(false);
            this.ugToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Page size. It divides the item count in UpdatePageNavigation and answers
        /// GetItemsCountOnPage queries; the constructor sets it to 100 and SetPublisher may replace
        /// it with the publisher's value.
        /// </summary>
        public int ItemsOnPage { get; set; }

        public PageNavigationControl()
        {
            // The designer controls must exist before InitializeStrings writes their texts.
            InitializeComponent();
            InitializeStrings();
            ContainerName = "PageNavigation";
            ItemsOnPage = 100;
            // Both the hidden box and the visible label hold the page number; every later update
            // writes both.
            tPageNum.Text = "1";
            lPageNum.Text = "1";
            lPage.Text = PageNavigation.PageText;
            lNextNum.Text = String.Format("{0} 1", PageNavigation.OfText);
            // Initialize image buttons
            tbFirst.Image = Images.FirstPage;
            tbPrev.Image = Images.PreviousPage;
            tbNext.Image = Images.NextPage;
            tbLast.Image = Images.LastPage;
            tbRefresh.Image = Images.Refresh;
            // Handlers are attached in code, not in InitializeComponent. tItemsOnPage commits its
            // value on focus loss, and its TextChanged handler reformats the typed digits as the
            // user types.
            tPageNum.GotFocus += tPageNum_GotFocus;
            tItemsOnPage.LostFocus += new EventHandler(tItemsOnPage_LostFocus);
            tItemsOnPage.TextChanged += new EventHandler(tItemsOnPage_TextChanged);
            tItemsOnPage.KeyDown += new KeyEventHandler(tItemsOnPage_KeyDown);
            tItemsOnPage.TextBox.ContextMenuStrip = new UGTextBoxContextMenu();
            tPageNum.TextBox.ContextMenuStrip = new UGTextBoxContextMenu();
            // The page number is shown only through lPageNum; the text box stays hidden.
            tPageNum.Visible = false;
            SizeChanged += PageNavigationControl_SizeChanged;
            // Disposal unsubscribes from the publisher event, so a disposed control receives no
            // more page replies.
            Disposed += PageNavigationControl_Disposed;
        }

        void PageNavigationControl_SizeChanged(object sender, EventArgs e)
        {
            // Only under a non-unit scale factor is panel1 resized to the control's width;
            // otherwise its size is left to its anchor.
            if (Program.ScaleFactor != 1.0f)
            {
                panel1.Width = Width;
            }
        }

        /// <summary>
        /// Makes Backspace and Delete remove a digit together with an adjacent group separator. The
        /// handler only widens the selection, and the key then deletes that selection. Example:
        /// "12,345" with the caret at 3 selects "2," on Backspace, giving "1345", which TextChanged
        /// reformats to "1,345".
        /// </summary>
        void tItemsOnPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete)
            {
                return;
            }
            int len = tItemsOnPage.SelectionLength;
            int pos = tItemsOnPage.SelectionStart;

            // pos > 1 ensures index pos - 2 exists. A selection that is already present is
            // extended by one character to the left.
            if (e.KeyCode == Keys.Back && pos > 1)
            {
                char previousChar = tItemsOnPage.Text[pos - 1];
                if (previousChar.ToString() == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator)
                {
                    tItemsOnPage.SelectionStart = pos - 2;
                    tItemsOnPage.SelectionLength = len == 0 ? 2 : len + 1;
                }
            }

            // Example: "1,000" with the caret at 1 selects ",0", which leaves "100". An existing
            // selection keeps its length.
            if (e.KeyCode == Keys.Delete && pos > 0 && tItemsOnPage.Text.Length > pos)
            {
                char nextChar = tItemsOnPage.Text[pos];
                if (nextChar.ToString() == CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator)
                {
                    tItemsOnPage.SelectionLength = len == 0 ? 2 : len;
                }
            }
        }

        void tItemsOnPage_TextChanged(object sender, EventArgs e)
        {
            if (_preventItemsOnPageTextChanged)
            {
                return;
            }
            FormatItemsOnPage();
        }

        /// <summary>
        /// Parses the box with thousands separators allowed, after trimming separator characters
        /// from both ends. Any value that fails to parse or is not positive leaves the text alone.
        /// Otherwise the box is rewritten in grouped N0 form and the caret is restored.
        /// </summary>
        private void FormatItemsOnPage()
        {
            int val;
            int.TryParse(tItemsOnPage.Text.Trim(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator[0]), NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out val);
            if (val <= 0)
            {
                return;
            }
            int selectionStart = tItemsOnPage.SelectionStart;
            int oldLength = tItemsOnPage.Text.Length;

            _preventItemsOnPageTextChanged = true;
            // Assigning Text fires TextChanged again; the flag makes that nested call return at
            // once.
            tItemsOnPage.Text = val.ToString("N0", CultureInfo.CurrentCulture);
            _preventItemsOnPageTextChanged = false;

            int newLength = tItemsOnPage.Text.Length;
            // If formatting lengthened the text, a separator was inserted, so the caret moves
            // right by one unless it is at the start. Example: "1000" with the caret at 4 becomes
            // "1,000" with the caret at 5.
            if (newLength - oldLength >= 1 && selectionStart > 0)
            {
                selectionStart++;
            }
            tItemsOnPage.SelectionStart = selectionStart;
        }

        /// <summary>
        /// Loads localized texts from PageNavigation resources. The constructor and
        /// ResetPageNavigation both call it.
        /// </summary>
        private void InitializeStrings()
        {
            lPage.Text = PageNavigation.PageText;
            tbFirst.Text = PageNavigation.BtnFirstTooltip;
            tbPrev.Text = PageNavigation.BtnPrevTooltip;
            tbNext.Text = PageNavigation.BtnNextTooltip;
            tbLast.Text = PageNavigation.BtnLastTooltip;
            tbRefresh.Text = PageNavigation.BtnRefreshTooltip;
            lItemsOnPage.Text = PageNavigation.MessagesPerPageText;
        }

        /// <summary>
        /// Losing focus commits the page size the same way Enter does.
        /// </summary>
        void tItemsOnPage_LostFocus(object sender, EventArgs e)
        {
            UpdateItemsOnPageCount();
        }

        void tPageNum_GotFocus(object sender, EventArgs e)
        {
            fakeTextBox.Focus();
        }

        protected override void InitDelegates()
        {
            // Subscribes to page replies only for owner NONE or Destination, or for a higher owner
            // once IsSqlDllInited is set. SetPublisher calls this after mPublisher is assigned.
            if (ControlOwned == ControlOwned.NONE || ControlOwned == ControlOwned.Destination || 
                (ControlOwned > ControlOwned.NONE && UGController.IsSqlDllInited))
                {
                mPublisher.ItemPageRead += OnItemPageRead;
            }
        }

        private void PageNavigationControl_Disposed(object sender, EventArgs e)
        {
            DeInitDelegates();

        }

        protected void DeInitDelegates()
        {
            // Any exception here, such as one from a publisher that was never set, is logged
            // rather than thrown during disposal.
            try
            {
                mPublisher.ItemPageRead -= OnItemPageRead;
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "DeInitDelegates Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a page reply and always returns DEAF. Replies addressed to another owner are
        /// ignored. The update runs on the UI thread through Invoke, which blocks the caller until
        /// it finishes. Errors are logged.
        /// </summary>
        private QueryState OnItemPageRead(ItemPage page, string toElement)
        {
            if (toElement != ControlOwned.ToString())
            {
                return QueryState.DEAF;
            }

            MethodInvoker method = null;
            try
            {
                method = delegate
                {
                    if (page != null)
                    {
                        // In portion-loading mode the button states are left as they are.
                        // Otherwise the control is re-enabled (the NONE path of Go* disabled it)
                        // and the buttons follow HaveNext and HavePrev.
                        if (!UGController.DynamicallyLoadItemsInPortionMode(page.ObjectSource))
                        {
                            Enabled = true;
                            tbNext.Enabled = page.HaveNext;
                            tbLast.Enabled = page.HaveNext;
                            tbPrev.Enabled = page.HavePrev;
                            tbFirst.Enabled = page.HavePrev;
                        }
                        tPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                        lPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                        // Pages reached by stepping forward raise the known maximum.
                        if (_currentPageNum > _lastVisitedPageInd)
                        {
                            _lastVisitedPageInd = _currentPageNum;
                        }
                        // Final page reached. After GoLast the reply's PageNum becomes the total
                        // and the current page. After stepping forward the current page is the
                        // total. Example: Next from 4 to 5 with no further pages sets _pageCount
                        // to 5.
                        if (!page.HaveNext && page.HavePrev)
                        {
                            if (_isLastPage)
                            {
                                _pageCount = page.PageNum;
                                _currentPageNum = _pageCount;
                            }
                            else
                            {
                                _pageCount = _currentPageNum;
                            }
                            _lastVisitedPageInd = _currentPageNum;
                            tPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                            lPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                        }
                        else if (!page.HaveNext && !page.HavePrev)
                        {
                            //source log is empty
                            _pageCount = 1;
                            _currentPageNum = 1;
                            _lastVisitedPageInd = 1;
                            tPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                            lPageNum.Text = _currentPageNum.ToString(CultureInfo.CurrentCulture);
                        }

                        // Until the total is known, the label reads, for example, "of 3+" after
                        // visiting pages 1 to 3.
                        lNextNum.Text = "of " + _lastVisitedPageInd.ToString(CultureInfo.CurrentCulture);
                        if (_pageCount == 0)
                        {
                            lNextNum.Text += "+";
                        }

                    }
                    // The status update runs even when page is null.
                    mPublisher.SetStatus(StatusMessagePriority.MP_GETITEMS, UGStatusBar.StGetItemsText, -1, -4, false, ControlOwned);
                };
                Invoke(method);
            }
            catch (Exception e)
            {
                Log(LogType.ERROR, "OnItemPageRead Error: " + e.Message + " " + e.StackTrace);
            }
            return QueryState.DEAF;
        }
        
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            // An empty toElement addresses every owner; a non-empty one must match ControlOwned.
            if (!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
            {
                return;
            }
            switch (command)
            {
                case UGCommand.SetPublisher:
                    // The publisher is set only once; later SetPublisher commands are ignored.
                    if (mPublisher != null)
                    {
                        return;
                    }
                    mPublisher = (UGController)obj;
                    InitDelegates();
                    if (ControlOwned > ControlOwned.NONE)
                    {
                        MethodInvoker method = delegate
                        {
                            tItemsOnPage.Visible = lItemsOnPage.Visible = true;
                            // A publisher page size of 0 keeps the local value.
                            ItemsOnPage = mPublisher.ItemsOnPage == 0 ? ItemsOnPage : mPublisher.ItemsOnPage;
                            tItemsOnPage.Text = ItemsOnPage.ToString("N0", CultureInfo.CurrentCulture);
                        };
                        // The update runs directly when already on the UI thread and is marshalled
                        // otherwise.
                        if (InvokeRequired)
                        {
                            Invoke(method);
                            return;
                        }
                        method();
                    }
                    break;
                case UGCommand.SetPageNavigationNode:
                    _activeNode = (UGTreeNode)obj;
                    return;
                case UGCommand.ShowPageNavigation:
                    {
                        MethodInvoker method = delegate
                        {
                            BringToFront();

                            Visible = true;
                        };
                        Invoke(method);
                        return;
                    }
                case UGCommand.HidePageNavigation:
                    {

                        MethodInvoker method = delegate
                        {
                            Visible = false;
                        };
                        Invoke(method);
                        return;
                    }
                case UGCommand.DisablePageNavigation:
                    {
                        MethodInvoker method = delegate
                        {
                            EnableNavigation(false);
                            tItemsOnPage.Enabled = false;
                        };
                        Invoke(method);
                        return;
                    }
                // The total becomes unknown (0) and both page counters return to 1. The texts are
                // reloaded and the readout becomes "of 1" on page 1.
                case UGCommand.ResetPageNavigation:
                    {
                        MethodInvoker method = delegate
                        {
                            _pageCount = 0;
                            _lastVisitedPageInd = 1;
                            _currentPageNum = 1;
                            InitializeStrings();
                            lNextNum.Text = string.Format("{0} {1}", PageNavigation.OfText,
                                _lastVisitedPageInd.ToString("N0", CultureInfo.CurrentCulture));
                            tPageNum.Text = _currentPageNum.ToString("N0", CultureInfo.CurrentCulture);
                            lPageNum.Text = _currentPageNum.ToString("N0", CultureInfo.CurrentCulture);
                        };
                        Invoke(method);
                        return;
                    }
                case UGCommand.BringToFrontPageNavigationControl:
                    BringToFront();
                    break;
                case UGCommand.ListFillCompleted:
                {
                    // A null count means nothing is known, so the buttons stay as they are.
                    var count = mPublisher.Request(UGCommand.GetSearchItemsCountForNode, _activeNode,
                        ControlOwned.ToString());
                    if (count == null) return;
                    int itemCount = (int) count;
                    // Navigation is enabled only when items exceed one page. Example: 250 items at
                    // 100 per page enables it, and UpdateButtons then trims the button states to
                    // the current page. BeginInvoke does not wait for the UI thread.
                    Action method = delegate
                    {
                        EnableNavigation(itemCount > ItemsOnPage);
                        tItemsOnPage.Enabled = true;
                        UpdateButtons();
                    };
                    BeginInvoke(method);
                }
                    break;
                case UGCommand.GetItemsFirstPage:
                case UGCommand.UpdatePageNavigation:
                {
                    var itemCount = mPublisher.Request(UGCommand.GetSearchItemsCountForNode, _activeNode, ControlOwned.ToString());
                    if (itemCount == null)
                        return;
                    // Example: 250 items at 100 per page gives ceil(2.5) = 3 pages, and 0 items
                    // gives 0. Recomputing the total clears any pending refresh.
                    _pageCount = (uint)Math.Ceiling((double)((int)itemCount) / ItemsOnPage);
                    lPage.Text = PageNavigation.PageText;
                    lNextNum.Text = string.Format("{0} {1}", PageNavigation.OfText, _pageCount.ToString("N0", CultureInfo.CurrentCulture));
                    tbRefresh.Enabled = false;
                }
                    break;
                case UGCommand.EnablePageRefresh:
                    {
                        // Enabling refresh marks the total with "*". The existing "*" is trimmed
                        // first so repeated calls leave a single one; RefreshList removes it.
                        bool state = (bool) obj;
                        tbRefresh.Enabled = state;
                        if (state)
                        {
                            lNextNum.Text = lNextNum.Text.TrimEnd(new[] {'*'});
                            lNextNum.Text += "*";
                        }
                        return;
                    }
                default:
                    // Unlisted commands go to the base container without toElement.
                    base.Notification(command, obj);
                    break;
            }
        }

        #region Page Navigation

        /// <summary>
        /// Toggles the four page buttons together with the hidden page box; the page-size box is
        /// handled separately by callers.
        /// </summary>
        void EnableNavigation(bool enable)
        {
            tbFirst.Enabled = enable;
            tbPrev.Enabled = enable;
            tbNext.Enabled = enable;
            tbLast.Enabled = enable;
            tPageNum.Enabled = enable;
        }

        private void tbNext_Click(object sender, EventArgs e)
        {
            GoNext();
        }

        /// <summary>
        /// Goes one page forward, only when the Next button is enabled and the control is visible.
        /// A pending refresh first recomputes the total through UpdatePageNavigation. For owner
        /// NONE the whole control is disabled until OnItemPageRead re-enables it. For other owners
        /// the list and requested items are cleared and GetItemsPage is sent for the new page.
        /// </summary>
        public void GoNext()
        {
            if (!tbNext.Enabled || !Visible)
            {
                return;
            }
            Log(LogType.INFO, string.Format("GoNext currentPage={0}", _currentPageNum));
            if (tbRefresh.Enabled)
            {
                mPublisher.Notify(UGCommand.UpdatePageNavigation, null, ControlOwned.ToString());
            }
            _isLastPage = false;
            if (ControlOwned == ControlOwned.NONE)
            {
                _currentPageNum++;
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                Enabled = false;
                mPublisher.GetItemsNextPage(_activeNode.NodeInfo.Description.obj_id, _activeNode.NodeInfo.ObjectSource);
            }
            else
            {
                ++_currentPageNum;
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString()); 
                tItemsOnPage.Enabled = false;
                // UpdateButtons is kept for its label update; EnableNavigation(false) right after
                // disables all four buttons until ListFillCompleted.
                UpdateButtons();
                mPublisher.Notify(UGCommand.ClearRequestedItems, ControlOwned);
                EnableNavigation(false);
                mPublisher.Notify(UGCommand.GetItemsPage,
                 new NotifyArgs(WorkspaceId,
                        new PageRequestStruct((int)_currentPageNum, _activeNode)));
            }
        }

        private void tbLast_Click(object sender, EventArgs e)
        {
            GoLast();
        }

        /// <summary>
        /// Jumps to _pageCount. On the NONE path the total may still be 0, unknown; _isLastPage
        /// then lets OnItemPageRead take the real number from the reply.
        /// </summary>
        public void GoLast()
        {
            if (!tbLast.Enabled || !Visible)
            {
                return;
            }
            Log(LogType.INFO, string.Format("GoLast currentPage={0}", _currentPageNum));
            if (tbRefresh.Enabled)
            {
                mPublisher.Notify(UGCommand.UpdatePageNavigation, null, ControlOwned.ToString());
            }
            _isLastPage = true;
            _currentPageNum = _pageCount;
            if (ControlOwned == ControlOwned.NONE)
            {
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                Enabled = false;
                mPublisher.GetItemsLastPage(_activeNode.NodeInfo.Description.obj_id);
            }
            else
            {
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString()); 
                tItemsOnPage.Enabled = false;
                UpdateButtons();
                mPublisher.Notify(UGCommand.ClearRequestedItems, ControlOwned);
                EnableNavigation(false);
                mPublisher.Notify(UGCommand.GetItemsPage,
                 new NotifyArgs(WorkspaceId,
                        new PageRequestStruct((int)_currentPageNum, _activeNode)));
            }

        }

        private void tbPrev_Click(object sender, EventArgs e)
        {
            GoPrev();
        }

        /// <summary>
        /// Mirrors GoNext but steps back one page and asks for the previous page.
        /// </summary>
        public void GoPrev()
        {
            if (!tbPrev.Enabled || !Visible)
            {
                return;
            }
            Log(LogType.INFO, string.Format("GoPrev currentPage={0}", _currentPageNum));
            if (tbRefresh.Enabled)
            {
                mPublisher.Notify(UGCommand.UpdatePageNavigation, null, ControlOwned.ToString());
            }
            _isLastPage = false;
            if (ControlOwned == ControlOwned.NONE)
            {
                _currentPageNum--;
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                Enabled = false;
                mPublisher.GetItemsPrevPage(_activeNode.NodeInfo.Description.obj_id);
            }
            else
            {
                --_currentPageNum;
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                tItemsOnPage.Enabled = false;
                UpdateButtons();
                mPublisher.Notify(UGCommand.ClearRequestedItems, ControlOwned);
                EnableNavigation(false);
                tItemsOnPage.Enabled = false;
                mPublisher.Notify(UGCommand.GetItemsPage,
                 new NotifyArgs(WorkspaceId,
                        new PageRequestStruct((int)_currentPageNum, _activeNode)));
            }
        }

        private void tbFirst_Click(object sender, EventArgs e)
        {
            GoFirst();
        }

        /// <summary>
        /// Sets page 1 before either request path runs. The NONE path passes the object source, as
        /// GoNext does.
        /// </summary>
        public void GoFirst()
        {
            if (!tbFirst.Enabled || !Visible)
            {
                return;
            }
            Log(LogType.INFO, string.Format("GoFirst currentPage={0}", _currentPageNum));
            if (tbRefresh.Enabled)
            {
                mPublisher.Notify(UGCommand.UpdatePageNavigation, null, ControlOwned.ToString());
            }
            _isLastPage = false;
            _currentPageNum = 1;
            if (ControlOwned == ControlOwned.NONE)
            {
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                Enabled = false;
                mPublisher.GetItemsFirstPage(_activeNode.NodeInfo.Description.obj_id, _activeNode.NodeInfo.ObjectSource);
            }
            else
            {
                mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                tItemsOnPage.Enabled = false;
                UpdateButtons();
                mPublisher.Notify(UGCommand.ClearRequestedItems, ControlOwned);
                EnableNavigation(false);
                tItemsOnPage.Enabled = false;
                mPublisher.Notify(UGCommand.GetItemsPage,
                 new NotifyArgs(WorkspaceId,
                        new PageRequestStruct((int)_currentPageNum, _activeNode)));
            }
        }

        /// <summary>
        /// Answers the page size only for the caller's own workspace, and the current page as a
        /// boxed uint. Any other command, a mismatched owner, or an exception such as a wrong
        /// argument type yields null.
        /// </summary>
        public override object Query(UGCommand command, object obj, string toElement="")
        {
            try
            {
                if (!string.IsNullOrEmpty(toElement) && ControlOwned.ToString() != toElement)
                {
                    return null;
                }
                switch (command)
                {
                    case UGCommand.GetItemsCountOnPage:
                        if (((NotifyArgs) obj).WorkspaceId == WorkspaceId)
                        {
                            return ItemsOnPage;
                        }
                        break;
                    case UGCommand.GetCurrentNavigationControlPage:
                        return _currentPageNum;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Refreshes the page labels and enables or disables the buttons by position; a button that
        /// matches no condition keeps its state. Example: page 3 of 3 disables Next and Last and
        /// enables Previous and First. Page 1 of 1 disables all four. Page 2 with the total unknown
        /// (0) enables only Previous and First.
        /// </summary>
        private void UpdateButtons()
        {
            tPageNum.Text = _currentPageNum.ToString("N0", CultureInfo.CurrentCulture);
            lPageNum.Text = _currentPageNum.ToString("N0", CultureInfo.CurrentCulture);

            if (_currentPageNum < _pageCount)
            {
                tbNext.Enabled = true;
                tbLast.Enabled = true;
            }
            if (_currentPageNum > 1)
            {
                tbPrev.Enabled = true;
                tbFirst.Enabled = true;
            }
            if (_currentPageNum == _pageCount)
            {
                tbNext.Enabled = false;
                tbLast.Enabled = false;
            }
            if (_currentPageNum == 1)
            {
                tbPrev.Enabled = false;
                tbFirst.Enabled = false;
            }
        }
        #endregion Page Navigation

        #region tbToolBar-related stuff

        /// <summary>
        /// Enter commits the typed page size; other keys pass through unchanged.
        /// </summary>
        private void tItemsOnPage_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (Char)Keys.Enter)
            {
                return;
            }
            UpdateItemsOnPageCount();
        }

        /// <summary>
        /// Commits a typed page size. A value that fails to parse or is zero restores the current
        /// size. A value above the publisher maximum restores the text, shows the tooltip and
        /// clamps to the maximum. Parsing as ulong handles long inputs before the comparison.
        /// </summary>
        private void UpdateItemsOnPageCount()
        {
            ulong userSelectedItemsOnPages;
            ulong.TryParse(tItemsOnPage.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out userSelectedItemsOnPages);
            if (userSelectedItemsOnPages > 0)
            {
                if (userSelectedItemsOnPages > (ulong)mPublisher.MaxMessagesOnPage)
                {
                    tItemsOnPage.Text = ItemsOnPage.ToString("N0", CultureInfo.CurrentCulture);
                    _toolTipItemsOnPage.Show(string.Format(PageNavigation.MaxItemsOnPageTooltipMask, mPublisher.MaxMessagesOnPage), tItemsOnPage.TextBox, 3000);
                    userSelectedItemsOnPages = (uint)mPublisher.MaxMessagesOnPage;
                }
                // Only an actual change reloads the list. Example: with a maximum of 1,000 and
                // 5,000 typed, the size clamps to 1,000. If it was 100, the publisher is told the
                // new size, and the list is cleared, reset and reloaded from page 1.
                if (ItemsOnPage != (int) userSelectedItemsOnPages)
                {
                    ItemsOnPage = (int) userSelectedItemsOnPages;
                    tItemsOnPage.Text = ItemsOnPage.ToString("N0", CultureInfo.CurrentCulture);
                    mPublisher.ItemsOnPage = ItemsOnPage;
                    mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
                    mPublisher.Notify(UGCommand.ResetPageNavigation, null, ControlOwned.ToString());
                    mPublisher.Notify(UGCommand.GetItemsFirstPage, new NotifyArgs(WorkspaceId, _activeNode),
                        ControlOwned.ToString());
                }
            }
            else
            {
                tItemsOnPage.Text = ItemsOnPage.ToString("N0", CultureInfo.CurrentCulture);
            }
        }

        private void tbRefresh_Click(object sender, EventArgs e)
        {
            RefreshList();
        }

        /// <summary>
        /// Reloads from page 1 by clearing the list, resetting the counters and requesting the
        /// first page. It does nothing unless refresh is enabled and the control is visible.
        /// </summary>
        public void RefreshList()
        {
            if (!tbRefresh.Enabled || !Visible)
                return;

            mPublisher.Notify(UGCommand.ClearList, null, ControlOwned.ToString());
            mPublisher.Notify(UGCommand.ResetPageNavigation, null, ControlOwned.ToString());
            mPublisher.Notify(UGCommand.GetItemsFirstPage, new NotifyArgs((int)ControlOwned, _activeNode), ControlOwned.ToString());
            tbRefresh.Enabled = false;
            // Removes the pending-refresh "*" added by EnablePageRefresh.
            lNextNum.Text = lNextNum.Text.TrimEnd(new[] {'*'});
        }

        public void SetItemsOnPageFocus()
        {
            if (!Visible)
            {
                return;
            }
            tItemsOnPage.Focus();
        }
        #endregion tbToolBar-related stuff

        #region Support

        /// <summary>
        /// Prefixes each entry with a component tag and the owner, so entries from several
        /// instances can be told apart.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[PageNavigation][{0}]{1}", ControlOwned, text), false);
        }

        public void InitializeControlsVisibility()
        {
            // For owner NONE or lower, refresh and the page-size box are hidden and disabled;
            // other owners are left unchanged.
            if (ControlOwned <= ControlOwned.NONE)
            {
                tbRefresh.Enabled = tbRefresh.Visible = false;
                tItemsOnPage.Enabled = tItemsOnPage.Visible = false;
                lItemsOnPage.Enabled = lItemsOnPage.Visible = false;
            }
        }
        #endregion Support

        /// <summary>
        /// Payload of GetItemsPage notifications: the one-based page number and the node whose
        /// items are requested.
        /// </summary>
        public struct PageRequestStruct
        {
            public readonly int PageNumber;
            public readonly UGTreeNode Node;

            public PageRequestStruct(int pageNumber, UGTreeNode node)
            {
                PageNumber = pageNumber;
                Node = node;
            }
        }
    }
}
