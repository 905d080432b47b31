/*
 * Shows one mail item inside a single scrolling area: header text boxes (subject, sender, date,
 * To, Cc, Bcc), a body control supplied from outside (a web browser or rich text box), and an
 * optional grid of attachments on the right. UpdateControlsPosition lays everything out from top
 * to bottom and ends in UpdateScrollInfo, which sets the range of the one vertical scroll bar
 * vScrollBar1 from the body's scroll info, the header height and the attachment grid. Moving that
 * bar first slides the header out of view, then passes the remaining offset to the body and the
 * grid. Flags such as _skipBodyScrollEvent and _needPerformGridScrollEvent stop these controls
 * from echoing scroll changes back to each other. Attachment actions, closing and focus moves go
 * out through mPublisher.Notify, and commands come back in through Notification. A search panel
 * slides down from above on a timer and sends the query and the words to highlight to the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AutoEllipsis;
using Microsoft.API;
using belrara.src.UGNET.UserControls;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using TAFactory.IconPack;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using FileInfo=AsyncClient.DataTypes.Full.FileInfo;
using RichTextBox=LordaRio.UI.Common.RichTextBox50W;
using ScrollInfo=Microsoft.API.Win32.SCROLLINFO;
using UGCommand=LordaRio.ServiceClasses.UGCommand;
using Data=AsyncClient.DataTypes.Full.Data;
using DevAgeCommon=SourceGrid2.VisualModels.Common;
using ICell=SourceGrid2.Cells.ICell;
using ICellVirtual=SourceGrid2.Cells.ICellVirtual;
using Control = System.Windows.Forms.Control;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Displays item's content such as sender, recipients, subject, and body. 
    /// </summary>
    public class UGItemPreview : UGContainer
    {
        #region fields
        private const int AnimationTimerInterval = 40;
        /// <summary>
        /// Pixels the search panel moves down on each animation tick. The panel starts one panel
        /// height (34) above panel1 and stops 2 pixels below its top, so it travels 36 pixels: -22,
        /// -10, then +2, which is three ticks.
        /// </summary>
        private const int IncrementHeightPerTick = 12;
        public const Keys HideFilterPanel = Keys.Escape;

        private System.ComponentModel.IContainer components;
        private Button bExpand;
        private Panel panel1;
        private Label lTo;
        private Label lDate;
        private Button bCollapse;
        private TextBoxEllipsis tSubject;
        private ContextMenuStrip textboxCtxMenu;
        private ToolStripMenuItem menuCopy;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuSelectAll;
        private TextBoxEllipsis tFrom;
        private TextBoxEllipsis tDateValue;
        private TextBoxEllipsis tToList;
        private Panel BodyPanel;
        private Panel AttachPanel;
        private PictureBox bCloseControl;
        private Label lFrom;
        private Panel MainPanel;
        private Panel LeftScrollPanel;
        private Panel HeaderPanel;
        private Grid attachmentsGrid;
        private VScrollBar vScrollBar1;
        private Label lBcc;
        private TextBoxEllipsis tBccList;
        private Label lCc;
        private TextBoxEllipsis tCcList;
        /// <summary>
        /// Body control seen through its interface, and the same body as a plain control. When no
        /// body may be shown, the BodyControl setter puts placeholders in both so the scroll code
        /// can still use them.
        /// </summary>
        public IBodyControl IBodyControl;
        public Control _bodyControl;
        private ToolTip buttonToolTip;
        private TranspControl.TransparentToggleButton filterToggleButton;
        private belrara.src.UGNET.UserControls.FilterPanel FilterPanel;
        private System.Windows.Forms.Timer filterPanelAnimationTimer;
        /// <summary>
        /// Expanded header state: the header text boxes become multiline without ellipsis, and the
        /// main scroll bar stays active even when nothing else needs it.
        /// </summary>
        private bool _isMaximized;
        /// <summary>
        /// Set by LoadAttachments when a file view with at least one file is found; it decides
        /// whether the left area gets three quarters of the width and whether AttachPanel is shown.
        /// </summary>
        private bool _hasAttachments;
        /// <summary>
        /// Number of file rows added by LoadAttachments; UpdateScrollInfo starts its padded row
        /// count from it.
        /// </summary>
        private int _attachmentsCount;
        /// <summary>
        /// Screen position of the cursor at mouse-down in the grid. MouseMove compares it with
        /// Cursor.Position so a drag starts only after the pointer has actually moved.
        /// </summary>
        private Point _attachMousePosition;
        private int _originalSubjTop;
        /// <summary>
        /// True while SetBodyControlSize resizes a body whose scroll bar is visible.
        /// BodyControlScrollInfoChanged waits on _preventScrollInfoChangedWaitHandle while it is
        /// set.
        /// </summary>
        private bool _preventScrollInfoChanged;
        /// <summary>
        /// Set just before the body is scrolled from code, so the next body scroll event is
        /// swallowed instead of being fed back into vScrollBar1.
        /// </summary>
        private bool _skipBodyScrollEvent;
        /// <summary>
        /// Body scroll bar visibility as last seen by CheckPanelResize, so only changes in
        /// visibility trigger a resize.
        /// </summary>
        private bool _lastSbVisibility;
        /// <summary>
        /// Set by vScrollBar1_ValueChanged so the next UpdateScrollInfo skips resizing the
        /// attachment rows once, then clears the flag itself.
        /// </summary>
        private bool _skipReInitAttachmentsRows;
        /// <summary>
        /// Reentry guard: resizing the body can toggle the rich text box scroll bar, which would
        /// otherwise call SetBodyControlSize again from its change event.
        /// </summary>
        private bool _skipVScrollVisibilityChangeEvent;
        /// <summary>
        /// Last query sent by SendSearchQuery. The expand and collapse handlers send it again so
        /// highlights follow the relaid header.
        /// </summary>
        private string _lastFilterQuery;

        public string ErrorTextMsg = "Error: Message body missing.";
        /// <summary>
        /// Error box shown above the subject. UpdateControlsPosition adds it to panel1 only once
        /// its text is non-empty.
        /// </summary>
        private readonly TextBox tbError = new TextBox
                                               {
                                                   BackColor = SystemColors.Window,
                                                   BorderStyle = BorderStyle.None,
                                                   ReadOnly = true,
                                                   ForeColor = Color.Red,
                                                   TabIndex = 0
                                               };
        /// <summary>
        /// Extra width given to the body control when its own scroll bar is visible. That scroll
        /// bar then lies past BodyPanel's right edge and is clipped, so only vScrollBar1 shows.
        /// </summary>
        private readonly int _bodyPanelScrollOffset = SystemInformation.VerticalScrollBarWidth;
        private string _attachmentsText = "attachment(s): ";
        private string _saveText = "Save";
        private string _saveAllText = "Save all";
        /// <summary>
        /// Cleared while SetAttachmentsGridScrollPos moves the grid, so the grid's scroll event
        /// does not drive vScrollBar1 back.
        /// </summary>
        private bool _needPerformGridScrollEvent = true;
        private string _noneText = "None";
        /// <summary>
        /// Focus colors for attachment cells: highlight colors while the grid has focus, control
        /// colors when it or the main form loses focus.
        /// </summary>
        private readonly Color _focusedAttachActiveBackColor = SystemColors.Highlight;
        private readonly Color _focusedAttachInactiveBackColor = SystemColors.Control;
        private readonly Color _focusedAttachActiveForeColor = SystemColors.HighlightText;
        private readonly Color _focusedAttachInactiveForeColor = SystemColors.MenuText;
        /// <summary>
        /// Every file added by LoadAttachments; Save all and the SaveAllAttachments command send
        /// this whole list.
        /// </summary>
        public List<FileInfo> AttachmentsList = new List<FileInfo>();
        /// <summary>
        /// File cells only (never the title row); SetCellsColors changes their focus colors.
        /// </summary>
        private readonly List<Cell> _attachmentFileCells = new List<Cell>();
        /// <summary>
        /// Auto-reset event set after a body resize, releasing a waiting
        /// BodyControlScrollInfoChanged; a wait times out after 500 ms if it is not set.
        /// </summary>
        private readonly EventWaitHandle _preventScrollInfoChangedWaitHandle = new AutoResetEvent(false);
        #endregion

        /// <summary>
        /// Which side drives SetMainScrollPos: Left is the body control, Right is the attachment
        /// grid.
        /// </summary>
        private enum ScrollControl
        {
            Left = 0,
            Right = 1
        }

        #region constructor
        /// <summary>
        /// InitializeComponent must run first because every later step uses the designer-created
        /// controls. InitializeStrings then overwrites the designer texts, and the header boxes are
        /// emptied so the first layout hides the date, Cc and Bcc rows.
        /// </summary>
        public UGItemPreview(UGController controller, ControlOwned co)
        {
            InitializeComponent();
            CanShowBody = true;
            bCloseControl.AutoSize = true;
            bCloseControl.Image = Resources.Images.CrossGrey.ToBitmap();
            // mPublisher is the controller used afterwards for settings such as ShowPreviewBody,
            // for Notify and for logging.
            mPublisher = controller;
            mPublisher.AddOneControl(this);
            ControlOwned = co;
            InitializeStrings();
            tCcList.Text = string.Empty;
            tBccList.Text = string.Empty;
            tToList.Text = string.Empty;
            tFrom.Text = string.Empty;
            tSubject.Text = string.Empty;
            // The grid's own vertical scroll bar stays hidden; vScrollBar1 scrolls it through
            // SetAttachmentsGridScrollPos.
            attachmentsGrid.VScrollHidden = true;
            attachmentsGrid.ChangeHScrollPosWhenCellFocused = false;
            filterToggleButton.SetImages(Resources.Images.SearchNormal, Resources.Images.SearchMouseEnter, Resources.Images.SearchActivate);
            attachmentsGrid.MouseDown += attachmentsGrid_MouseDown;
            vScrollBar1.VisibleChanged += vScrollBar1_VisibleChanged;
            FilterPanel.FilterButton.Click += FilterButtonOnClick;
            // Scroll bar width follows the system metric, so the layout math in
            // UpdateControlsPosition matches the system's scroll bars.
            vScrollBar1.Width = SystemInformation.VerticalScrollBarWidth;
            SetColors();
            bExpand.Image = Resources.Images.Expand;
            bCollapse.Image = Resources.Images.Collapse;
            ChangeFilterVisibility(false);
            SetFilterPanelSize();
        }

        /// <summary>
        /// Finalizer only writes a debug log line; it releases nothing.
        /// </summary>
        ~UGItemPreview()
        {
            Logger.Log(LogType.DEBUG, "UGItemPreview disposed", false);
        }

        /// <summary>
        /// Disposes the designer component container (tooltip, context menu, timer) before the base
        /// control.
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
        /// Paints the header and its text boxes and the grid with the preview header color,
        /// replacing the designer's window color.
        /// </summary>
        private void SetColors()
        {
            BackColor = Resources.Colors.PreviewHeaderBackColor;
            panel1.BackColor = Resources.Colors.PreviewHeaderBackColor;
            MainPanel.BackColor = Resources.Colors.PreviewHeaderBackColor;
            tSubject.BackColor = Resources.Colors.PreviewHeaderBackColor;
            HeaderPanel.BackColor = Resources.Colors.PreviewHeaderBackColor;
            tFrom.BackColor = tToList.BackColor = tDateValue.BackColor = tCcList.BackColor = tBccList.BackColor = Resources.Colors.PreviewHeaderBackColor;
            attachmentsGrid.BackColor = Resources.Colors.PreviewHeaderBackColor;
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Designer layout; most positions and sizes set here are only starting values, because
        /// UpdateControlsPosition recalculates them on every resize. The search panel starts at y =
        /// -34, fully above the visible area.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UGItemPreview));
            bExpand = new Button();
            panel1 = new Panel();
            FilterPanel = new belrara.src.UGNET.UserControls.FilterPanel();
            bCollapse = new Button();
            bCloseControl = new PictureBox();
            filterToggleButton = new TranspControl.TransparentToggleButton();
            tSubject = new TextBoxEllipsis();
            textboxCtxMenu = new ContextMenuStrip(components);
            menuCopy = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            menuSelectAll = new ToolStripMenuItem();
            MainPanel = new Panel();
            LeftScrollPanel = new Panel();
            HeaderPanel = new Panel();
            lBcc = new Label();
            tBccList = new TextBoxEllipsis();
            lCc = new Label();
            tCcList = new TextBoxEllipsis();
            lFrom = new Label();
            lTo = new Label();
            tDateValue = new TextBoxEllipsis();
            tToList = new TextBoxEllipsis();
            lDate = new Label();
            tFrom = new TextBoxEllipsis();
            BodyPanel = new Panel();
            vScrollBar1 = new VScrollBar();
            AttachPanel = new Panel();
            attachmentsGrid = new Grid();
            buttonToolTip = new ToolTip(components);
            filterPanelAnimationTimer = new System.Windows.Forms.Timer(components);
            panel1.SuspendLayout();
            ((ISupportInitialize)(bCloseControl)).BeginInit();
            textboxCtxMenu.SuspendLayout();
            MainPanel.SuspendLayout();
            LeftScrollPanel.SuspendLayout();
            HeaderPanel.SuspendLayout();
            AttachPanel.SuspendLayout();
            SuspendLayout();
            // 
            // bExpand
            // 
            bExpand.BackColor = SystemColors.Window;
            bExpand.FlatAppearance.BorderSize = 0;
            bExpand.FlatStyle = FlatStyle.Flat;
            bExpand.Image = ((Image)(resources.GetObject("bExpand.Image")));
            bExpand.Location = new Point(289, 16);
            bExpand.Name = "bExpand";
            bExpand.Size = new Size(16, 16);
            bExpand.TabIndex = 2;
            bExpand.UseVisualStyleBackColor = false;
            bExpand.Click += bExpand_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(FilterPanel);
            panel1.Controls.Add(bCollapse);
            panel1.Controls.Add(bExpand);
            panel1.Controls.Add(bCloseControl);
            panel1.Controls.Add(filterToggleButton);
            panel1.Controls.Add(tSubject);
            panel1.Controls.Add(MainPanel);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(633, 277);
            panel1.TabIndex = 0;
            // 
            // FilterPanel
            // 
            FilterPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            FilterPanel.BackColor = SystemColors.Control;
            FilterPanel.ClickButtonWhenEnterPressed = true;
            FilterPanel.ColumnsBoxVisible = false;
            FilterPanel.DrawBorder = belrara.src.UGNET.UserControls.FilterPanel.DrawBorderType.Bottom;
            FilterPanel.FilterButtonText = "Find";
            FilterPanel.Location = new Point(0, -34);
            FilterPanel.Name = "FilterPanel";
            FilterPanel.SelectFilteredItemsBoxVisible = false;
            FilterPanel.Size = new Size(630, 34);
            FilterPanel.TabIndex = 3;
            FilterPanel.Visible = false;
            // 
            // bCollapse
            // 
            bCollapse.BackColor = SystemColors.Window;
            bCollapse.FlatAppearance.BorderSize = 0;
            bCollapse.FlatStyle = FlatStyle.Flat;
            bCollapse.Image = ((Image)(resources.GetObject("bCollapse.Image")));
            bCollapse.Location = new Point(291, 16);
            bCollapse.Name = "bCollapse";
            bCollapse.Size = new Size(16, 16);
            bCollapse.TabIndex = 3;
            bCollapse.UseVisualStyleBackColor = false;
            bCollapse.Click += bCollapse_Click;
            // 
            // bCloseControl
            // 
            bCloseControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            bCloseControl.Location = new Point(619, 6);
            bCloseControl.Name = "bCloseControl";
            bCloseControl.Size = new Size(10, 10);
            bCloseControl.TabIndex = 20;
            bCloseControl.TabStop = false;
            bCloseControl.Click += bCloseControl_Click;
            bCloseControl.MouseEnter += bCloseControl_MouseEnter;
            bCloseControl.MouseLeave += bCloseControl_MouseLeave;
            // 
            // filterToggleButton
            // 
            filterToggleButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            filterToggleButton.BackColor = Color.Transparent;
            filterToggleButton.BackImage = null;
            filterToggleButton.FillColor = Color.Transparent;
            filterToggleButton.ForeColor = Color.Transparent;
            filterToggleButton.GlassColor = Color.Transparent;
            filterToggleButton.GlassMode = true;
            filterToggleButton.LineWidth = 2;
            filterToggleButton.Location = new Point(590, 8);
            filterToggleButton.Name = "filterToggleButton";
            filterToggleButton.Opacity = 70;
            filterToggleButton.Size = new Size(16, 16);
            filterToggleButton.TabIndex = 3;
            filterToggleButton.TabStop = false;
            filterToggleButton.ToggleState = false;
            filterToggleButton.TranspKey = Color.White;
            filterToggleButton.StateChanged += filterToggleButton_StateChanged;
            // 
            // tSubject
            // 
            tSubject.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tSubject.BackColor = SystemColors.Window;
            tSubject.BorderStyle = BorderStyle.None;
            tSubject.ContextMenuStrip = textboxCtxMenu;
            tSubject.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            tSubject.Location = new Point(3, 2);
            tSubject.MinimumSize = new Size(0, 18);
            tSubject.Name = "tSubject";
            tSubject.ReadOnly = true;
            tSubject.ScrollBars = RichTextBoxScrollBars.None;
            tSubject.ShowToolTipWhenMaximized = false;
            tSubject.Size = new Size(579, 18);
            tSubject.TabIndex = 1;
            tSubject.Text = "Message Subject";
            // 
            // textboxCtxMenu
            // 
            textboxCtxMenu.Items.AddRange(new ToolStripItem[] { menuCopy, toolStripSeparator1, menuSelectAll });
            textboxCtxMenu.Name = "textboxCtxMenu";
            textboxCtxMenu.Size = new Size(123, 54);
            // 
            // menuCopy
            // 
            menuCopy.Name = "menuCopy";
            menuCopy.Size = new Size(122, 22);
            menuCopy.Text = "Copy";
            menuCopy.Click += menuCopy_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(119, 6);
            // 
            // menuSelectAll
            // 
            menuSelectAll.Name = "menuSelectAll";
            menuSelectAll.Size = new Size(122, 22);
            menuSelectAll.Text = "Select All";
            menuSelectAll.Click += menuSelectAll_Click;
            // 
            // MainPanel
            // 
            MainPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            MainPanel.AutoScroll = false;
            MainPanel.Controls.Add(LeftScrollPanel);
            MainPanel.Controls.Add(vScrollBar1);
            MainPanel.Controls.Add(AttachPanel);
            MainPanel.Location = new Point(0, 34);
            MainPanel.Name = "MainPanel";
            MainPanel.Size = new Size(635, 242);
            MainPanel.TabIndex = 4;
            // 
            // LeftScrollPanel
            // 
            LeftScrollPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            LeftScrollPanel.BackColor = SystemColors.Window;
            LeftScrollPanel.Controls.Add(HeaderPanel);
            LeftScrollPanel.Controls.Add(BodyPanel);
            LeftScrollPanel.Location = new Point(0, 0);
            LeftScrollPanel.Name = "LeftScrollPanel";
            LeftScrollPanel.Size = new Size(474, 239);
            LeftScrollPanel.TabIndex = 0;
            // 
            // HeaderPanel
            // 
            HeaderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            HeaderPanel.BackColor = SystemColors.Window;
            HeaderPanel.Controls.Add(lBcc);
            HeaderPanel.Controls.Add(tBccList);
            HeaderPanel.Controls.Add(lCc);
            HeaderPanel.Controls.Add(tCcList);
            HeaderPanel.Controls.Add(lFrom);
            HeaderPanel.Controls.Add(lTo);
            HeaderPanel.Controls.Add(tDateValue);
            HeaderPanel.Controls.Add(tToList);
            HeaderPanel.Controls.Add(lDate);
            HeaderPanel.Controls.Add(tFrom);
            HeaderPanel.Location = new Point(0, 0);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new Size(474, 101);
            HeaderPanel.TabIndex = 0;
            // 
            // lBcc
            // 
            lBcc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lBcc.AutoSize = true;
            lBcc.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lBcc.ForeColor = SystemColors.ControlDarkDark;
            lBcc.Location = new Point(3, 77);
            lBcc.Name = "lBcc";
            lBcc.Size = new Size(33, 15);
            lBcc.TabIndex = 8;
            lBcc.Text = "Bcc: ";
            // 
            // tBccList
            // 
            tBccList.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tBccList.BackColor = SystemColors.Window;
            tBccList.BorderStyle = BorderStyle.None;
            tBccList.ContextMenuStrip = textboxCtxMenu;
            tBccList.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            tBccList.Location = new Point(42, 77);
            tBccList.MinimumSize = new Size(0, 16);
            tBccList.Name = "tBccList";
            tBccList.ReadOnly = true;
            tBccList.ScrollBars = RichTextBoxScrollBars.None;
            tBccList.ShowToolTipWhenMaximized = false;
            tBccList.Size = new Size(420, 16);
            tBccList.TabIndex = 9;
            tBccList.Text = "recipients";
            // 
            // lCc
            // 
            lCc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lCc.AutoSize = true;
            lCc.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lCc.ForeColor = SystemColors.ControlDarkDark;
            lCc.Location = new Point(3, 60);
            lCc.Name = "lCc";
            lCc.Size = new Size(27, 15);
            lCc.TabIndex = 6;
            lCc.Text = "Cc: ";
            // 
            // tCcList
            // 
            tCcList.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tCcList.BackColor = SystemColors.Window;
            tCcList.BorderStyle = BorderStyle.None;
            tCcList.ContextMenuStrip = textboxCtxMenu;
            tCcList.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            tCcList.Location = new Point(42, 60);
            tCcList.MinimumSize = new Size(0, 16);
            tCcList.Name = "tCcList";
            tCcList.ReadOnly = true;
            tCcList.ScrollBars = RichTextBoxScrollBars.None;
            tCcList.ShowToolTipWhenMaximized = false;
            tCcList.Size = new Size(420, 16);
            tCcList.TabIndex = 7;
            tCcList.Text = "recipients";
            // 
            // lFrom
            // 
            lFrom.AutoSize = true;
            lFrom.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lFrom.ForeColor = SystemColors.ControlDarkDark;
            lFrom.Location = new Point(3, 4);
            lFrom.Name = "lFrom";
            lFrom.Size = new Size(39, 15);
            lFrom.TabIndex = 0;
            lFrom.Text = "From:";
            // 
            // lTo
            // 
            lTo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lTo.AutoSize = true;
            lTo.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lTo.ForeColor = SystemColors.ControlDarkDark;
            lTo.Location = new Point(3, 43);
            lTo.Name = "lTo";
            lTo.Size = new Size(27, 15);
            lTo.TabIndex = 4;
            lTo.Text = "To: ";
            // 
            // tDateValue
            // 
            tDateValue.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tDateValue.BackColor = SystemColors.Window;
            tDateValue.BorderStyle = BorderStyle.None;
            tDateValue.ContextMenuStrip = textboxCtxMenu;
            tDateValue.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            tDateValue.Location = new Point(42, 26);
            tDateValue.MinimumSize = new Size(0, 16);
            tDateValue.Name = "tDateValue";
            tDateValue.ReadOnly = true;
            tDateValue.ScrollBars = RichTextBoxScrollBars.None;
            tDateValue.ShowToolTipWhenMaximized = false;
            tDateValue.Size = new Size(221, 16);
            tDateValue.TabIndex = 3;
            tDateValue.Text = "date";
            // 
            // tToList
            // 
            tToList.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tToList.BackColor = SystemColors.Window;
            tToList.BorderStyle = BorderStyle.None;
            tToList.ContextMenuStrip = textboxCtxMenu;
            tToList.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            tToList.Location = new Point(42, 43);
            tToList.MinimumSize = new Size(0, 16);
            tToList.Name = "tToList";
            tToList.ReadOnly = true;
            tToList.ScrollBars = RichTextBoxScrollBars.None;
            tToList.ShowToolTipWhenMaximized = false;
            tToList.Size = new Size(420, 16);
            tToList.TabIndex = 5;
            tToList.Text = "recipients";
            // 
            // lDate
            // 
            lDate.AutoSize = true;
            lDate.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lDate.ForeColor = SystemColors.ControlDarkDark;
            lDate.Location = new Point(3, 25);
            lDate.Name = "lDate";
            lDate.Size = new Size(36, 15);
            lDate.TabIndex = 2;
            lDate.Text = "Date:";
            // 
            // tFrom
            // 
            tFrom.AutoEllipsis = EllipsisFormat.End | EllipsisFormat.Word;
            tFrom.BackColor = SystemColors.Window;
            tFrom.BorderStyle = BorderStyle.None;
            tFrom.ContextMenuStrip = textboxCtxMenu;
            tFrom.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            tFrom.Location = new Point(42, 4);
            tFrom.MinimumSize = new Size(0, 18);
            tFrom.Name = "tFrom";
            tFrom.ReadOnly = true;
            tFrom.ScrollBars = RichTextBoxScrollBars.None;
            tFrom.ShowToolTipWhenMaximized = false;
            tFrom.Size = new Size(254, 18);
            tFrom.TabIndex = 1;
            tFrom.Text = "Sender";
            // 
            // BodyPanel
            // 
            BodyPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            BodyPanel.AutoScroll = false;
            BodyPanel.Location = new Point(2, 97);
            BodyPanel.Name = "BodyPanel";
            BodyPanel.Size = new Size(472, 175);
            BodyPanel.TabIndex = 1;
            // 
            // vScrollBar1
            // 
            vScrollBar1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            vScrollBar1.Location = new Point(616, 0);
            vScrollBar1.Name = "vScrollBar1";
            vScrollBar1.Size = new Size(17, 239);
            vScrollBar1.TabIndex = 26;
            vScrollBar1.ValueChanged += vScrollBar1_ValueChanged;
            // 
            // AttachPanel
            // 
            AttachPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            AttachPanel.Controls.Add(attachmentsGrid);
            AttachPanel.Location = new Point(476, 1);
            AttachPanel.Name = "AttachPanel";
            AttachPanel.Size = new Size(145, 238);
            AttachPanel.TabIndex = 1;
            // 
            // attachmentsGrid
            // 
            attachmentsGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            attachmentsGrid.AutoSizeMinHeight = 10;
            attachmentsGrid.AutoSizeMinWidth = 10;
            attachmentsGrid.AutoStretchColumnsToFitWidth = false;
            attachmentsGrid.AutoStretchRowsToFitHeight = false;
            attachmentsGrid.ContextMenuStyle = ContextMenuStyle.None;
            attachmentsGrid.CustomSort = false;
            attachmentsGrid.FocusStyle = SourceGrid2.FocusStyle.None;
            attachmentsGrid.GridToolTipActive = true;
            attachmentsGrid.Location = new Point(4, -1);
            attachmentsGrid.Name = "attachmentsGrid";
            attachmentsGrid.Size = new Size(141, 271);
            attachmentsGrid.SpecialKeys = GridSpecialKeys.Ctrl_C | GridSpecialKeys.Arrows | GridSpecialKeys.Enter;
            attachmentsGrid.TabIndex = 0;
            attachmentsGrid.TabStop = true;
            attachmentsGrid.VScrollHidden = false;
            attachmentsGrid.CellGotFocus += attachmentsGrid_CellGotFocus;
            attachmentsGrid.MouseMove += attachmentsGrid_MouseMove;
            attachmentsGrid.DoubleClick += attachmentsGrid_DoubleClick;
            attachmentsGrid.KeyDown += attachmentsGrid_KeyDown;
            attachmentsGrid.VScrollPositionChanged += attachmentsGrid_VScrollPositionChanged;
            attachmentsGrid.Enter += attachmentsGrid_Enter;
            attachmentsGrid.Leave += attachmentsGrid_Leave;
            attachmentsGrid.Resize += attachmentsGrid_Resize;
            // 
            // filterPanelAnimationTimer
            // 
            filterPanelAnimationTimer.Interval = 14;
            filterPanelAnimationTimer.Tick += filterPanelAnimationTimer_Tick;
            // 
            // UGItemPreview
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Window;
            Controls.Add(panel1);
            Name = "UGItemPreview";
            Size = new Size(633, 277);
            SizeChanged += UGPreviewHeader_SizeChanged;
            panel1.ResumeLayout(false);
            ((ISupportInitialize)(bCloseControl)).EndInit();
            textboxCtxMenu.ResumeLayout(false);
            MainPanel.ResumeLayout(false);
            LeftScrollPanel.ResumeLayout(false);
            HeaderPanel.ResumeLayout(false);
            HeaderPanel.PerformLayout();
            AttachPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        #region private events
        /// <summary>
        /// The grid's width depends on whether the main scroll bar is visible, so it is resized
        /// whenever that visibility changes.
        /// </summary>
        private void vScrollBar1_VisibleChanged(object sender, EventArgs e)
        {
            SetAttachControlSize();
        }

        /// <summary>
        /// Stored in screen coordinates, to match Cursor.Position in attachmentsGrid_MouseMove.
        /// </summary>
        private void attachmentsGrid_MouseDown(object sender, MouseEventArgs e)
        {
            _attachMousePosition = Cursor.Position;
        }
        #endregion

        public Grid AttachmentsGrid { get { return attachmentsGrid; }}

        /// <summary>
        /// Gets/Sets the object id of current message object.
        /// </summary>
        public ObjId CurrentObjId { get; set; }

        /// <summary>
        /// Together with the controller's ShowPreviewBody, decides whether a real body control is
        /// accepted; the constructor sets it to true.
        /// </summary>
        public bool CanShowBody { get; set; }

        /// <summary>
        /// True only when the controller shows attachments and this item has any; ProcessCmdKey
        /// uses it for Tab navigation.
        /// </summary>
        private bool HasAttachmentsPanel
        {
            get { return mPublisher.ShowPreviewAttachments && _hasAttachments; }
        }

        /// <summary>
        /// True when the controller shows bodies and this preview allows it; gates Tab handling,
        /// body focus and the focus color changes.
        /// </summary>
        private bool HasBodyPanel
        {
            get { return mPublisher.ShowPreviewBody && CanShowBody; }
        }

        /// <summary>
        /// Y position that centers the toggle button on the search text box. For example, a text
        /// box 20 high and a 16-high button give an offset of (20 - 16) / 2 = 2 below the text box
        /// top.
        /// </summary>
        private int VisibleFilterToggleButtonLocationY
        {
            get
            {
                return FilterPanel.Location.Y + FilterPanel.FilterTextLocationY +
                       (FilterPanel.FilterText.Height - filterToggleButton.Height)/2;
            }
        }

        /// <summary>
        /// True when the main bar is visible and within one pixel of its end. For example, Maximum
        /// 500, LargeChange 200 and Value 299 give 299 + 200 + 1 = 500 &gt;= 500. Errors are logged
        /// and read as false.
        /// </summary>
        private bool VScrollMaxValueState
        {
            get
            {
                try
                {
                    if (vScrollBar1.Visible && vScrollBar1.Value + vScrollBar1.LargeChange + 1 >= vScrollBar1.Maximum)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log(LogType.FILE, "VScrollMaxValueState Error: " + ex.Message + " " + ex.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// Removes all attached event handlers.
        /// </summary>
        public void RemoveEventHandlers()
        {
            // Searches the whole control tree for the first ListView and removes the wheel handler
            // from it; when there is none, that step is skipped.
            ListView attachListView = GetAttachListView(this);
            if (attachListView != null)
            {
                attachListView.MouseWheel -= OnMouseWheel;
            }

            attachmentsGrid.CellGotFocus -= attachmentsGrid_CellGotFocus;
            attachmentsGrid.MouseMove -= attachmentsGrid_MouseMove;
            attachmentsGrid.DoubleClick -= attachmentsGrid_DoubleClick;
            attachmentsGrid.KeyDown -= attachmentsGrid_KeyDown;
            attachmentsGrid.VScrollPositionChanged -= attachmentsGrid_VScrollPositionChanged;
            attachmentsGrid.Resize -= attachmentsGrid_Resize;
            attachmentsGrid.MouseDown -= attachmentsGrid_MouseDown;

            tSubject.TextToolTip.RemoveAll();
            tFrom.TextToolTip.RemoveAll();
            tDateValue.TextToolTip.RemoveAll();
            tToList.TextToolTip.RemoveAll();
            tCcList.TextToolTip.RemoveAll();
            tBccList.TextToolTip.RemoveAll();

            buttonToolTip.RemoveAll();

            // IBodyControl is dereferenced here without a check, so this expects AddBodyControl
            // (or the placeholder branch of BodyControl) to have run.
            IBodyControl.VScrollEvent -= _bodyControl_VScroll;
            IBodyControl.ScrollInfoChanged -= BodyControlScrollInfoChanged;
            IBodyControl.RemoveEventHandlers();

            // Only a rich text box body was subscribed to VisibleVScrollChanged in the BodyControl
            // setter, so only that type is unsubscribed.
            if (_bodyControl != null && _bodyControl.GetType() == typeof(RichTextBox))
            {
                ((RichTextBox)_bodyControl).VisibleVScrollChanged -= RichTextBox50W_VisibleVScrollChanged;
            }
        }
        #region MessageReader

        /// <summary>
        /// Loads the localized texts. Header labels get a trailing space, and the filter tooltips
        /// get the shortcut appended, giving " (Ctrl + D)" and " (Escape)". The ReinizializeStrings
        /// command calls it again and then relays out.
        /// </summary>
        private void InitializeStrings()
        {
            menuCopy.Text = ProductManager.ReadResource("App/Strings/ItemPreview/MenuCopy");
            menuSelectAll.Text = ProductManager.ReadResource("App/Strings/ItemPreview/MenuSelectAll");
            lFrom.Text = ProductManager.ReadResource("App/Strings/ItemPreview/From") + " ";
            lTo.Text = ProductManager.ReadResource("App/Strings/ItemPreview/To") + " ";
            lCc.Text = ProductManager.ReadResource("App/Strings/ItemPreview/Cc") + " ";
            lBcc.Text = ProductManager.ReadResource("App/Strings/ItemPreview/Bcc") + " ";
            lDate.Text = ProductManager.ReadResource("App/Strings/ItemPreview/Date") + " ";
            _attachmentsText = ProductManager.ReadResource("App/Strings/ItemPreview/Attachments") + " ";
            _saveText = ProductManager.ReadResource("App/Strings/ItemPreview/SaveAttachments");
            _saveAllText = ProductManager.ReadResource("App/Strings/ItemPreview/SaveAllAttachments");
            ErrorTextMsg = ProductManager.ReadResource("App/Strings/ItemPreview/Error");
            _noneText = ProductManager.ReadResource("App/Strings/ItemPreview/None");
            buttonToolTip.SetToolTip(bCloseControl, ProductManager.ReadResource("App/Strings/ItemPreview/CloseToolTip"));
            buttonToolTip.SetToolTip(bExpand, ProductManager.ReadResource("App/Strings/ItemPreview/ExpandToolTip"));
            buttonToolTip.SetToolTip(bCollapse, ProductManager.ReadResource("App/Strings/ItemPreview/CollapseToolTip"));
            string updateFilterString = ItemsFilter.ShowSearchPanel;
            updateFilterString += string.Format(" (Ctrl + {0})", Keys.D);
            string unFilterString = ItemsFilter.HideSearchPanel;
            unFilterString += string.Format(" ({0})", Keys.Escape);
            filterToggleButton.InitializeToolTip(updateFilterString, unFilterString);
            FilterPanel.FilterButtonText = ProductManager.ReadResource("App/Strings/UGListControl/ItemsFilter/FilterFind");
        }

        /// <summary>
        /// Full top-to-bottom layout: error box, subject, expand/collapse buttons, then MainPanel
        /// with header rows, body and attachments. It finishes by recalculating the scroll range
        /// and the toggle position. It runs on resize, on expand and collapse, on filter shifts and
        /// on string reloads.
        /// </summary>
        private void UpdateControlsPosition()
        {
            // Pins the main scroll bar to the right edge; the strip to its right,
            // rightScrollPanelWidth, is therefore its width.
            vScrollBar1.Location = new Point(ClientSize.Width - vScrollBar1.Width, vScrollBar1.Location.Y);
            int leftScrollPanelWidth;
            int rightScrollPanelWidth = ClientSize.Width - vScrollBar1.Location.X;
            // With attachments, the left side gets three quarters of the width, for example 633 *
            // 3 / 4 = 474 pixels; without them, it reaches up to the scroll bar.
            if (_hasAttachments)
            {
                leftScrollPanelWidth = ClientSize.Width*3/4;
            }
            else
            {
                leftScrollPanelWidth = vScrollBar1.Location.X - LeftScrollPanel.Location.X;
            }
            // Multiline and ellipsis must be switched before the heights are measured, because
            // UpdateTextBoxHeight counts lines only for multiline boxes.
            SetEllipsisState();
            UpdateTextBoxHeight(tSubject);
            // The error box is placed 10 pixels below the subject's old position the first time,
            // and the subject is then kept 10 pixels below the error box on every pass.
            if (!string.IsNullOrEmpty(tbError.Text))
            {
                if (!panel1.Controls.Contains(tbError))
                {
                    panel1.Controls.Add(tbError);
                    tbError.Location = new Point(tSubject.Location.X, tSubject.Location.Y + 10);
                }
                tSubject.Location = new Point(tSubject.Location.X, tbError.Location.Y + tbError.Height + 10);
                tbError.Size = new Size(Width * 9/10, tbError.Size.Height);
            }
            tSubject.Size = new Size(Width * 9/10, tSubject.Size.Height);
            // Expand and collapse share one centered spot under the subject. MainPanel starts
            // below them when either was visible after the previous pass, because their visibility
            // is set further down in this method.
            bCollapse.Location = new Point(Width/2 - bCollapse.Width/2,
                                           tSubject.Location.Y + tSubject.Height);
            bExpand.Location = new Point(Width/2 - bExpand.Width/2, tSubject.Location.Y + tSubject.Height);
            MainPanel.Location = new Point(MainPanel.Location.X,
                                                 bCollapse.Visible || bExpand.Visible
                                                     ? bCollapse.Location.Y + bCollapse.Height
                                                     : bCollapse.Location.Y);
            MainPanel.Size = new Size(Width, ClientSize.Height - MainPanel.Location.Y);
            LeftScrollPanel.Size = new Size(leftScrollPanelWidth, MainPanel.Height);
            // Left edge of the value column: label x plus the widest label that has a value, plus
            // 4. For example, 3 + 39 + 4 = 46.
            int cc = lFrom.Location.X + MaxLableWidth + 4;
            lDate.Location = new Point(lDate.Location.X, lFrom.Location.Y);
            tFrom.Location = new Point(cc, lFrom.Location.Y);
            // Each value box stretches to the right edge of the left area, and its height is then
            // recalculated for the new width.
            tFrom.Size = new Size(leftScrollPanelWidth - tFrom.Location.X, tFrom.Size.Height);
            UpdateTextBoxHeight(tFrom);
            lDate.Location = new Point(lDate.Location.X, tFrom.Location.Y + tFrom.Height + 7);
            // An empty date hides the date label and value; otherwise the date row is placed and
            // the To row goes 3 pixels below it.
            if (string.IsNullOrEmpty(tDateValue.Text))
            {
                lDate.Visible = false;
                tDateValue.Visible = false;
                lTo.Location = new Point(lTo.Location.X, lFrom.Location.Y);
            }
            else
            {
                lDate.Visible = true;
                tDateValue.Visible = true;
                tDateValue.Location = new Point(cc, lDate.Location.Y);
                tDateValue.Size = new Size(leftScrollPanelWidth - tDateValue.Location.X, tDateValue.Size.Height);
                UpdateTextBoxHeight(tDateValue);
                lTo.Location = new Point(lTo.Location.X, tDateValue.Location.Y + tDateValue.Height + 3);
            }
            tToList.Location = new Point(cc, lTo.Location.Y);
            tToList.Size = new Size(leftScrollPanelWidth - tToList.Location.X, tToList.Size.Height);
            UpdateTextBoxHeight(tToList);
            lCc.Location = new Point(lCc.Location.X, tToList.Location.Y + tToList.Height + 3);
            // Header height follows the last visible row plus 6 pixels; the Cc and Bcc branches
            // raise it when those rows are shown.
            int headerHeight = tToList.Location.Y + tToList.Height + 6;
            if (string.IsNullOrEmpty(tCcList.Text))
            {
                lCc.Visible = false;
                tCcList.Visible = false;
                // With no Cc, the Bcc row moves up into the Cc slot.
                lBcc.Location = new Point(lBcc.Location.X, lCc.Location.Y);
            }
            else
            {
                lCc.Visible = true;
                tCcList.Visible = true;
                tCcList.Location = new Point(cc, lCc.Location.Y);
                tCcList.Size = new Size(leftScrollPanelWidth - tCcList.Location.X, tCcList.Size.Height);
                UpdateTextBoxHeight(tCcList);
                lBcc.Location = new Point(lBcc.Location.X, tCcList.Location.Y + tCcList.Height + 3);
                headerHeight = tCcList.Location.Y + tCcList.Height + 6;
            }
            if (string.IsNullOrEmpty(tBccList.Text))
            {
                lBcc.Visible = false;
                tBccList.Visible = false;
            }
            else
            {
                lBcc.Visible = true;
                tBccList.Visible = true;
                tBccList.Location = new Point(cc, lBcc.Location.Y);
                tBccList.Size = new Size(leftScrollPanelWidth - tBccList.Location.X, tBccList.Size.Height);
                UpdateTextBoxHeight(tBccList);
                headerHeight = tBccList.Location.Y + tBccList.Height + 6;
            }
            HeaderPanel.Size = new Size(LeftScrollPanel.Width, headerHeight);
            // The body starts one pixel above the header's bottom. For example, a header at 0 that
            // is 101 high gives an offset of 100, and a 239-high left area leaves 239 - 100 + 1 =
            // 140 for the body.
            int headerBodyOffset = HeaderPanel.Height + HeaderPanel.Location.Y - 1;
            BodyPanel.Size = new Size(LeftScrollPanel.Width, LeftScrollPanel.Height - headerBodyOffset + 1);
            BodyPanel.Location = new Point(0, headerBodyOffset);

            // The body control is sized only after BodyPanel has its final size, because it takes
            // that size.
            SetBodyControlSize();
            if (_hasAttachments)
            {
                AttachPanel.Visible = true;
                // Attachment panel width is a quarter of the client width minus the scroll bar
                // strip. For example, 633 / 4 - 17 = 141, placed one pixel right of the left area.
                AttachPanel.Size = new Size(ClientSize.Width/4 - rightScrollPanelWidth, MainPanel.Height + 1);
                AttachPanel.Location = new Point(LeftScrollPanel.Location.X + LeftScrollPanel.Width + 1,
                                                 AttachPanel.Location.Y);
                SetAttachControlSize();
            }
            else
            {
                AttachPanel.Visible = false;
            }
            // Expand is offered when any header text is cut off by ellipsis; collapse is offered
            // while expanded and some box wraps to more than one line. Otherwise both buttons are
            // hidden.
            if (IsEllipsis || (_isMaximized && HasMultipleLines))
            {
                if (_isMaximized)
                {
                    bCollapse.Visible = true;
                    bExpand.Visible = false;
                }
                else
                {
                    bExpand.Visible = true;
                    bCollapse.Visible = false;
                }
            }
            else
            {
                bExpand.Visible = false;
                bCollapse.Visible = false;
            }
            // Runs after all sizes are final, because UpdateScrollInfo reads HeaderPanel,
            // MainPanel and the body's scroll info.
            vScrollBar1.Height = MainPanel.Height + 1;
            UpdateScrollInfo();
            UpdateToggleButtonLocation();
        }
        /// <summary>
        /// Expanded mode: each header box becomes multiline with no ellipsis. Collapsed mode:
        /// single line, cut at a word with an ellipsis at the end.
        /// </summary>
        private void SetEllipsisState()
        {
            tSubject.Multiline = _isMaximized;
            tToList.Multiline =_isMaximized;
            tFrom.Multiline =_isMaximized;
            tDateValue.Multiline =_isMaximized;
            tCcList.Multiline =_isMaximized;
            tBccList.Multiline =_isMaximized;

            tSubject.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
            tFrom.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
            tDateValue.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
            tToList.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
            tCcList.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
            tBccList.AutoEllipsis = _isMaximized ? EllipsisFormat.None : EllipsisFormat.End | EllipsisFormat.Word;
        }

        /// <summary>
        /// Depth-first search that returns the control itself if it is a ListView, else the first
        /// ListView among its descendants, or null.
        /// </summary>
        private ListView GetAttachListView(Control parent)
        {
            if (parent is ListView)
            {
                return parent as ListView;
            }

            foreach (Control control in parent.Controls)
            {
                ListView listView = GetAttachListView(control);
                if (listView != null)
                {
                    return listView;
                }
            }

            return null;
        }


        #region Subject Property

        /// <summary>
        /// Gets/Sets the subject text box.
        /// </summary>
        public TextBoxEllipsis Subject
        {
            // Exposes the subject text box itself, so callers can change its text, font or tab
            // order directly.
            get { return tSubject; }
            set { tSubject = value; }
        }

        /// <summary>
        /// Returns the header panel which contain viewable controls
        ///     Used for ordering controls taborder.
        /// </summary>
        public Panel Header
        {
            get { return HeaderPanel; }
        }

        #endregion

        #region Methods

        public void SetSubject(string subject)
        {
            // Line breaks become spaces so the subject stays one logical line; "a\r\nb" becomes "a
            // b".
            tSubject.Text = subject.Replace('\n', ' ').Replace('\r', ' ');
            UpdateTextBoxHeight(tSubject);
        }

        public void SetFrom(string from)
        {
            // Only the text is set here; the sender box is resized on the next
            // UpdateControlsPosition.
            tFrom.Text = from;
        }

        public void SetTo(string to)
        {
            tToList.Text = to;
            UpdateTextBoxHeight(tToList);
        }

        public void SetCc(string cc)
        {
            tCcList.Text = cc;
            UpdateTextBoxHeight(tCcList);
        }

        public void SetBcc(string bcc)
        {
            tBccList.Text = bcc;
            UpdateTextBoxHeight(tBccList);
        }

        /// <summary>
        /// Height is the height of one line of the box's font times the line count, plus the border
        /// (bounds height minus client height), plus 2. For example, 15 * 3 + 0 + 2 = 47 for three
        /// lines. A single-line box always counts as one line, and a null box is ignored.
        /// </summary>
        private void UpdateTextBoxHeight(TextBoxBase tb)
        {
            if (tb == null)
            {
                return;
            }

            int lineCount = 1;
            if (tb.Multiline)
            {
                lineCount = tb.GetLineFromCharIndex(tb.TextLength) + 1;
            }
            int padding = tb.Bounds.Height - tb.ClientSize.Height;
            int heigth = TextRenderer.MeasureText(" ", tb.Font).Height*lineCount + padding + 2;
            tb.Height = heigth;
        }

        public void SetDate(string date)
        {
            try
            {
                // Parsed with the current culture, then rounded to the nearest minute: 10:15:29
                // becomes 10:15:00 and 10:15:30 becomes 10:16:00.
                DateTime dateTimeSent = DateTime.Parse(date, CultureInfo.CurrentCulture);
                dateTimeSent = dateTimeSent.Second < 30
                                   ? dateTimeSent.AddSeconds(-dateTimeSent.Second)
                                   : dateTimeSent.AddSeconds(60 - dateTimeSent.Second);
                //First default format is RFC 822 UTC(GMT) format
                if (mPublisher.TimeZone == UGController.TimeZones.Gmt)
                {
                    dateTimeSent = dateTimeSent.ToUniversalTime();
                }
                // Local format: long date, long time, then the literal "UTC" followed by the
                // offset from "zzz", for example "... UTC+02:00".
                string timeFormat = string.Format("{0} {1} UTCzzz",
                                                  CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern,
                                                  CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
                if (mPublisher.TimeZone == UGController.TimeZones.Gmt)
                {
                    timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.RFC1123Pattern.Replace("ddd", "dddd"); 
                }
                tDateValue.Text = dateTimeSent.ToString(timeFormat);
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "SetDate Error: " + ex.Message + " " + ex.StackTrace);
                tDateValue.Text = date;
            }
        }

        public void SetNoneDate()
        {
            try
            {
                // Shows the localized "None" text in place of a date; an empty date would instead
                // hide the date row in UpdateControlsPosition.
                tDateValue.Text = _noneText;
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SetNoneDate Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void LoadAttachments(DataInfo data)
        {
            // Builds the attachment grid from the first view of type BODY_FILEPROP that has files.
            // Row 0 is a title such as "3 attachment(s): ", and rows 1..N are the files sorted by
            // name. Later views are ignored because of the break at the end. Any exception is
            // logged and leaves the grid as far as it got.
            try
            {
                _hasAttachments = false;
                // Without attachments shown by the controller, no grid is built and
                // _hasAttachments stays false.
                if (mPublisher.ShowPreviewAttachments) // work only if attach panel inits
                {
                    foreach (Data view in data.Views)
                    {
                        if (view.Type == ViewMode.BODY_FILEPROP && view.Files.Count > 0)
                        {
                            _hasAttachments = true;

                            // One extra row for the title; a single column.
                            int rowCount = view.Files.Count + 1;
                            attachmentsGrid.Redim(rowCount, 1);
                            DevAgeCommon filesCountModel = new DevAgeCommon(false)
                                                               {
                                                                   Border = RectangleBorder.NoBorder,
                                                                   BackColor = attachmentsGrid.BackColor
                                                               };
                            // The count uses group separators from the current culture, for
                            // example 1234 becomes "1,234".
                            string filesCount = string.Format(CultureInfo.CurrentCulture, "{0:N0}", view.Files.Count);
                            Cell cellTitle = new Cell(string.Format("{0} {1}", filesCount, _attachmentsText), null,
                                                                     filesCountModel);
                            attachmentsGrid[0, 0] = cellTitle;
                            cellTitle.RowSpan = 1;
                            DevAgeCommon WindowModel = new DevAgeCommon(false)
                                                           {
                                                               Border = RectangleBorder.NoBorder,
                                                               ForeColor = SystemColors.ControlDarkDark,
                                                               FocusForeColor = SystemColors.ControlDarkDark,
                                                               SelectionBorder = RectangleBorder.NoBorder,
                                                               BackColor = attachmentsGrid.BackColor,
                                                               FocusBorder = RectangleBorder.NoBorder
                                                           };
                            WindowModel.FocusBackColor = WindowModel.BackColor;
                            // The title cell has no Tag; attachmentsGrid_CellGotFocus uses that to
                            // refuse focus to it, and the save handlers skip it.
                            cellTitle.VisualModel = WindowModel;
                            int rowIndex = 1;
                            // Save all is disabled when any file is an OLE attachment.
                            bool hasOleAttach = false;
                            foreach (FileInfo file in view.Files)
                            {
                                if (IsOleAttach(file))
                                {
                                    hasOleAttach = true;
                                    break;
                                }
                            }
                            // One Save all item is shared by every file cell's menu; each cell
                            // gets its own Save item carrying the file name in its Tag.
                            MenuItem menuSaveAll = new MenuItem(_saveAllText);
                            menuSaveAll.Enabled = !hasOleAttach;
                            menuSaveAll.Click += menuSaveAll_Click;
                            menuSaveAll.Shortcut = Shortcut.CtrlShiftA;
                            // Sorts view.Files in place, so the caller's list order changes too.
                            view.Files.Sort(CompareAttachments);
                            foreach (FileInfo file in view.Files)
                            {
                                MenuCollection cellMenu = new MenuCollection();
                                MenuItem menuSave = new MenuItem(_saveText);
                                menuSave.Click += menuSave_Click;
                                menuSave.Tag = file.Name;
                                menuSave.Shortcut = Shortcut.CtrlShiftS;
                                cellMenu.Add(menuSave);
                                cellMenu.Add(menuSaveAll);
                                _attachmentsCount++;
                                AttachmentsList.Add(file);
                                string displayName = file.Name;
                                StringBuilder sbSize = new StringBuilder();
                                // Size text comes from the Win32 byte formatter, for example "12.5
                                // KB"; it is cleared for embedded and OLE attachments.
                                Win32.StrFormatByteSize((long)file.Size, sbSize, 100);
                                if (IsEmbeddedAttach(file))
                                {
                                    string embeddedMsgStr = ProductManager.ReadResource("App/Strings/ItemPreview/EmbeddedMessageString");
                                    displayName = string.Format("{0} ({1})", displayName, embeddedMsgStr);
                                }

                                if (IsEmbeddedAttach(file) || IsOleAttach(file))
                                {
                                    sbSize.Remove(0, sbSize.Length);
                                }

                                // Cell text: a normal file shows "name, size"; an embedded item
                                // shows the name plus a localized suffix; an OLE item shows only a
                                // localized name. The tooltip repeats the cell text.
                                string cellText = displayName;
                                if (!IsEmbeddedAttach(file) && !IsOleAttach(file))
                                {
                                    cellText = string.Format("{0}, {1}", displayName, sbSize);
                                }

                                if (IsOleAttach(file))
                                {
                                     cellText = ProductManager.ReadResource("App/Strings/ItemPreview/OleAttachName");
                                }

                                // The Tag holds the FileInfo; save, open and drag handlers read
                                // files back from this Tag.
                                Cell cell = new Cell(cellText, null, filesCountModel) {Tag = file, ToolTipText = cellText};
                                attachmentsGrid[rowIndex, 0] = cell;
                                _attachmentFileCells.Add(cell);
                                cell.RowSpan = 1;
                                cell.ContextMenuItems = cellMenu;
                                DevAgeCommon model = new DevAgeCommon(false)
                                                         {
                                                             BackColor = attachmentsGrid.BackColor,
                                                             FocusBackColor = SystemColors.Highlight,
                                                             Border = RectangleBorder.NoBorder,
                                                             SelectionBorder = RectangleBorder.NoBorder,
                                                             FocusBorder = RectangleBorder.NoBorder
                                                         };
                                // For normal files with icon value -20, the shell icon associated
                                // with the file name is fetched, copied into a bitmap, and then
                                // its handle is destroyed and the icon disposed.
                                if (!IsOleAttach(file) && !IsEmbeddedAttach(file))
                                {
                                    int icon = (int)file.Icon;
                                    if (icon == -20)
                                    {
                                        Icon associatedIcon = IconHelper.GetAssociatedFileIcon(
                                            file.Name,
                                            IconFlags.Icon,
                                            true);
                                        try
                                        {
                                            model.Image = associatedIcon.ToBitmap();
                                            IconHelper.DestroyIcon(associatedIcon.Handle);
                                        }
                                        finally
                                        {
                                            if (associatedIcon != null)
                                                ((IDisposable) associatedIcon).Dispose();
                                        }
                                    }
                                }
                                cell.VisualModel = model;
                                rowIndex++;
                            }
                            // Rows at least 20 high, sized to content, with the single column
                            // stretched to the grid width. The grid's own scroll bar is hidden
                            // because vScrollBar1 drives it.
                            attachmentsGrid.AutoSizeMinHeight = 20;
                            attachmentsGrid.AutoSizeAll();
                            attachmentsGrid.AutoStretchColumnsToFitWidth = true;
                            attachmentsGrid.StretchColumnsToFitWidth();
                            attachmentsGrid.ContextMenuStyle = ContextMenuStyle.CellContextMenu;
                            if (attachmentsGrid.VScrollBar != null)
                            {
                                attachmentsGrid.VScrollBar.Visible = false;
                            }
                            break;
                        }
                    }
                }

                // Without attachments, the To box is widened to the client width minus two scroll
                // bar widths.
                if (!_hasAttachments)
                {
                    tToList.Width = ClientSize.Width - tToList.Left - SystemInformation.VerticalScrollBarWidth*2;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "LoadAttachments Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// An embedded item is a file with zero size, AType 1 and no body; null input is not
        /// embedded.
        /// </summary>
        public static bool IsEmbeddedAttach(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                return false;
            }

            return fileInfo.Size == 0 && fileInfo.AType == 1 && fileInfo.Body == null;
        }

        /// <summary>
        /// An OLE item has zero size, AType 2 and no body; null input is not OLE.
        /// </summary>
        public static bool IsOleAttach(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                return false;
            }

            return fileInfo.Size == 0 && fileInfo.AType == 2 && fileInfo.Body == null;
        }

        //Event handler for mouse wheel event
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Turns wheel notches into line scrolls on the parent tab page; the parent must be a
            // TabPage or the cast throws. For example, a delta of -240 with 3 wheel lines sends 2
            // * 3 = 6 WM_VSCROLL line-down messages.
            TabPage page = (TabPage) Parent;
            ScrollDirection scrollDirection = GetScrollDirection(e.Delta);
            switch (scrollDirection)
            {
                case ScrollDirection.Up:
                    for (int i = 0; i < Math.Abs(e.Delta / 120) * SystemInformation.MouseWheelScrollLines; i++)
                    {
                        const uint WM_VSCROLL = 0x115;
                        const int LINEUP = 0;
                        Win32.SendMessage(page.Handle, WM_VSCROLL, LINEUP, 0);
                    }
                    break;
                case ScrollDirection.Down:
                    for (int i = 0; i < Math.Abs(e.Delta / 120) * SystemInformation.MouseWheelScrollLines; i++)
                    {
                        const uint WM_VSCROLL = 0x115;
                        const int LINEDOWN = 1;
                        Win32.SendMessage(page.Handle, WM_VSCROLL, LINEDOWN, 0);
                    }
                    break;
            }
        }

        private void bExpand_Click(object sender, EventArgs e)
        {
            try
            {
                // Expand: relayout with multiline header boxes, restart the scroll position at the
                // top, move focus off the expand button that is about to hide, and send the search
                // highlights again.
                _isMaximized = true;
                UpdateControlsPosition();
                UpdateScrollInfo();
                vScrollBar1.Value = 0;
                SetEmptyFocus();
                UpdateSearchResultInExpandedHeader();
            }
            catch(Exception ex)
            {
                mPublisher.Log(LogType.FILE,"bExpand_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bCollapse_Click(object sender, EventArgs e)
        {
            try
            {
                // Collapse mirrors expand with single-line ellipsis boxes; the order of steps is
                // the same.
                _isMaximized = false;
                UpdateControlsPosition();
                UpdateScrollInfo();
                vScrollBar1.Value = 0;
                SetEmptyFocus();
                UpdateSearchResultInExpandedHeader();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "bCollapse_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void UpdateSearchResultInExpandedHeader()
        {
            // Sends the last query again, but highlights only the header fields (From, To, Sent,
            // Bcc, Cc), and only while the search panel is open and a query exists.
            if (FilterPanel.Visible && !string.IsNullOrEmpty(_lastFilterQuery))
            {
                FindQuery query = new FindQuery
                                      {
                                          FindIn = new List<ObjId> { CurrentObjId },
                                          FindFields = new List<FindField> { new FindField { FieldName = "HaveWords", FindString = _lastFilterQuery } }
                                      };

                HighlightedWords highlightedWords = new HighlightedWords();
                highlightedWords.FoundInFrom.Add(_lastFilterQuery);
                highlightedWords.FoundInTo.Add(_lastFilterQuery);
                highlightedWords.FoundInSent.Add(_lastFilterQuery);
                highlightedWords.FoundInBcc.Add(_lastFilterQuery);
                highlightedWords.FoundInCc.Add(_lastFilterQuery);
                highlightedWords.ResultsFoundIn = 992;
                mPublisher.OnGotFilteredWords(query, highlightedWords, ControlOwned.ToString());
            }
         }

        private void SetEmptyFocus()
        {
            // Focus goes to the first visible header label in From, Date, To order, or else to the
            // body control.
            if (lFrom.Visible)
            {
                lFrom.Focus();
                return;
            }
            if (lDate.Visible)
            {
                lDate.Focus();
                return;
            }
            if (lTo.Visible)
            {
                lTo.Focus();
                return;
            }
            _bodyControl.Focus();
        }

        /// <summary>
        /// Depth-first search that returns the given control if it is a preview, else the first
        /// preview among its descendants, or null.
        /// </summary>
        public static UGItemPreview GetPreviewHeader(Control parent)
        {
            if (parent is UGItemPreview)
            {
                return parent as UGItemPreview;
            }

            foreach (Control control in parent.Controls)
            {
                UGItemPreview tabPage = GetPreviewHeader(control);
                if (tabPage != null)
                {
                    return tabPage;
                }
            }

            return null;
        }

        #region Textbox context menu

        private void menuCopy_Click(object sender, EventArgs e)
        {
            // The clicked item's owner strip tells which text box the menu was opened on, through
            // SourceControl.
            ToolStripItem toolStripItem = sender as ToolStripItem;
            if (toolStripItem == null)
            {
                return;
            }
            
            ContextMenuStrip parentContextMenuStrip = toolStripItem.Owner as ContextMenuStrip;
            if (parentContextMenuStrip == null)
            {
                return;
            }

            if (parentContextMenuStrip.SourceControl is TextBox)
            {
                TextBox textbox = parentContextMenuStrip.SourceControl as TextBox;
                // Only a non-empty selection is copied, because Clipboard.SetText throws on an
                // empty string.
                if (!string.IsNullOrEmpty(textbox.SelectedText))
                {
                    Clipboard.SetText(textbox.SelectedText);
                }
            }
            else if (parentContextMenuStrip.SourceControl is System.Windows.Forms.RichTextBox)
            {
                System.Windows.Forms.RichTextBox rtb = parentContextMenuStrip.SourceControl as System.Windows.Forms.RichTextBox;
                if (!string.IsNullOrEmpty(rtb.SelectedText))
                {
                    Clipboard.SetText(rtb.SelectedText);
                }
            }
        }

        private void menuSelectAll_Click(object sender, EventArgs e)
        {
            // Selects all text in whichever text box base class opened the menu; Select comes
            // first so the box has focus and the selection is visible.
            ToolStripItem toolStripItem = sender as ToolStripItem;
            if (toolStripItem == null)
            {
                return;
            }

            ContextMenuStrip parentContextMenuStrip = toolStripItem.Owner as ContextMenuStrip;
            if (parentContextMenuStrip == null)
            {
                return;
            }

            TextBoxBase textbox = parentContextMenuStrip.SourceControl as TextBoxBase;
            if (textbox == null)
            {
                return;
            }

            textbox.Select();
            textbox.SelectAll();
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            try
            {
                SaveSelectedAttachments();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE,"menuSave_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SaveSelectedAttachments()
        {
            // Gathers the FileInfo tags of the selected grid cells; the title cell has no tag and
            // is skipped. Nothing is sent when the list ends up empty.
            List<FileInfo> attachesList = new List<FileInfo>();
            if (attachmentsGrid.Selection != null && (attachmentsGrid.Selection.SelectedRows.Length > 0))
            {
                foreach (ICellVirtual cellVitrual in attachmentsGrid.Selection.GetCells())
                {
                    ICell cell = cellVitrual as ICell;
                    if (cell != null && cell.Tag != null)
                    {
                        FileInfo attach = cell.Tag as FileInfo;
                        if (attach != null)
                        {
                            attachesList.Add(attach);
                        }
                    }
                }

                if (attachesList.Count > 0)
                {
                    mPublisher.Notify(UGCommand.SaveAttachments, attachesList, ControlOwned.ToString());
                }
            }
        }

        private void menuSaveAll_Click(object sender, EventArgs e)
        {
            try
            {
                // Sends every file from AttachmentsList, whatever is selected.
                mPublisher.Notify(UGCommand.SaveAttachments, AttachmentsList, ControlOwned.ToString());
            }
            catch(Exception ex)
            {
                Log(LogType.FILE,"menuSaveAll_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void AddBodyControl(Control ctrl)
        {
            // Only exact UGWebBrowser or rich text box types are taken, since GetType is compared,
            // not assignability. The setter installs the control, and InitDelegate then subscribes
            // to its scroll events and relays out.
            if (ctrl.GetType() == typeof(UGWebBrowser) ||
                ctrl.GetType() == typeof(RichTextBox))
            {
                BodyControl = ctrl;
                InitDelegate();
            }
        }

        #endregion
        #endregion
        #endregion

        #region update
        private void UGPreviewHeader_SizeChanged(object sender, EventArgs e)
        {
            // Relayout first; the minimum heights (font height + 4) set afterwards take effect
            // from the next layout.
            UpdateControlsPosition();
            tSubject.MinimumSize = new Size(0, tSubject.Font.Height + 4);
            tFrom.MinimumSize = new Size(0, tFrom.Font.Height + 4);
            tToList.MinimumSize = new Size(0, tToList.Font.Height + 4);
            tDateValue.MinimumSize = new Size(0, tDateValue.Font.Height + 4);
        }

        private bool IsEllipsis
        {
            get
            {
                // True when any of the six header boxes currently shows an ellipsis.
                if (tSubject.IsEllipsis || tFrom.IsEllipsis || tDateValue.IsEllipsis || tToList.IsEllipsis || tCcList.IsEllipsis || tBccList.IsEllipsis)
                {
                    return true;
                }
                else return false;
            }
        }

        private bool HasMultipleLines
        {
            get
            {
                const uint EM_GETLINECOUNT = 0xBA;
                // Sends EM_GETLINECOUNT to each header box's native handle and returns true on the
                // first box with more than one line.
                if (Win32.SendMessage(tSubject.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                {
                    return true;
                }

                 if (Win32.SendMessage(tFrom.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                 {
                    return true;
                 }

                if (Win32.SendMessage(tDateValue.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                {
                    return true;
                }

                if (Win32.SendMessage(tToList.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                {
                    return true;
                }

                if (Win32.SendMessage(tCcList.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                {
                    return true;
                }

                if (Win32.SendMessage(tBccList.Handle, EM_GETLINECOUNT, 0, 0).ToInt32() > 1)
                {
                    return true;
                }

                return false;
            }
        }

        private int MaxLableWidth
        {
            get
            {
                // Widest label among From, Date and To whose value is non-empty; Cc and Bcc are
                // not measured. It is 0 when all three are empty.
                List<int> lableswidth = new List<int>();
                
                if(!string.IsNullOrEmpty(tFrom.Text))
                {
                    lableswidth.Add(lFrom.Width);
                }

                if (!string.IsNullOrEmpty(tDateValue.Text))
                {
                    lableswidth.Add(lDate.Width);
                }

                if (!string.IsNullOrEmpty(tToList.Text))
                {
                    lableswidth.Add(lTo.Width);
                }

                return GetMaxValue(lableswidth);
            }
        }

        private int GetMaxValue(List<int> array)
        {
            // Largest value in the list, or 0 when the list is empty or holds only values of 0 or
            // below.
            int result = 0;
            for (int i = 0; i < array.Count; i++) 
            {
                if (array[i] > result)
                {
                    result = array[i];
                }
            }
            return result;
        }
        #endregion
        #region Event handlers
        public string BodyPanelName
        {
            get { return BodyPanel.Name; }
        }
        private void bCloseControl_Click(object sender, EventArgs e)
        {
            try
            {
                mPublisher.Log(LogType.CONSOLE, "[UGPreview] Close Click");
                // Asks the controller to close this preview, addressed to its owner.
                mPublisher.Notify(UGCommand.ClosePreview, null, ControlOwned.ToString());
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "bCloseControl_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        private void bCloseControl_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                // Swaps in the dark cross while hovered; MouseLeave restores the grey cross set in
                // the constructor.
                bCloseControl.Image = Resources.Images.CrossBlack.ToBitmap();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "bCloseControl_MouseEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bCloseControl_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                bCloseControl.Image = Resources.Images.CrossGrey.ToBitmap();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "bCloseControl_MouseLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion

        #region IBodyControl

        /// <summary>
        /// handles body control assigment
        /// </summary>
        private Control BodyControl
        {
            set
            {
                // When the body may be shown, the control is sized by hand (anchor None), given
                // first tab position and made the only child of BodyPanel. A rich text box also
                // reports scroll bar visibility changes.
                if (mPublisher.ShowPreviewBody && CanShowBody)
                {
                    _bodyControl = value;
                    _bodyControl.Anchor = AnchorStyles.None;
                    IBodyControl = _bodyControl as IBodyControl;
                    SetBodyControlSize();
                    _bodyControl.TabIndex = 0;
                    _bodyControl.TabStop = true;
                    BodyPanel.Controls.Clear();
                    BodyPanel.Controls.Add(_bodyControl);
                    if (_bodyControl.GetType() == typeof(RichTextBox))
                    {
                        ((RichTextBox) _bodyControl).VisibleVScrollChanged += RichTextBox50W_VisibleVScrollChanged;
                    }
                }
                else
                {
                    // When the body is hidden, an empty non-tab-stop control and a zero-height
                    // rich text box stand in, so scroll code can still call IBodyControl; the
                    // given control is not used.
                    _bodyControl = new Control { TabStop = false };
                    IBodyControl = new RichTextBox { Height = 0 };
                }
            }
        }

        /// <summary>
        /// will shift focus to message body
        /// </summary>
        public void FocusBodyControl()
        {
            // Focuses the body only when one exists and body display is allowed.
            if (_bodyControl != null && mPublisher.ShowPreviewBody && CanShowBody)
            {
                _bodyControl.Focus();
            }
        }

        private void InitDelegate()
        {
            // Subscribe before recalculating, so scroll changes made during the first layout
            // already reach this control.
            IBodyControl.VScrollEvent += _bodyControl_VScroll;
            IBodyControl.ScrollInfoChanged += BodyControlScrollInfoChanged;
            UpdateScrollInfo();
            UpdateControlsPosition();
        }

        public void ReInitDelegate()
        {
            // Only unsubscribes; InitDelegate has to run again to resume syncing.
            IBodyControl.VScrollEvent -= _bodyControl_VScroll;
            IBodyControl.ScrollInfoChanged -= BodyControlScrollInfoChanged;
        }

        private void BodyControlScrollInfoChanged(object sender, EventArgs e)
        {
            // While a body resize is in progress, waits up to 500 ms for SetBodyControlSize to
            // signal, then rebuilds the scroll range and repaints the body.
            if (_preventScrollInfoChanged)
            {
                _preventScrollInfoChangedWaitHandle.WaitOne(500);
            }
            UpdateScrollInfo();
            _bodyControl.Invalidate();
        }

        /// <summary>
        /// handles body control scrool position changed 
        /// </summary>
        private void _bodyControl_VScroll(object sender, EventArgs e)
        {
            // A user scroll in the body moves vScrollBar1 to match. A scroll caused by
            // SetBodyControlScrollPos arrives with the flag set and is only consumed.
            if (!_skipBodyScrollEvent)
            {
                SetMainScrollPos(ScrollControl.Left);
                return;
            }

            _skipBodyScrollEvent = false;
        }

        private void SetBodyControlSize(bool vScrollVisibility = false)
        {
            if (_bodyControl != null)
            {
                _skipVScrollVisibilityChangeEvent = true;
                _bodyControl.Anchor = AnchorStyles.None;
                _bodyControl.Location = new Point(0, 0);
                // When the body's scroll bar is visible (or forced), the body is made wider than
                // BodyPanel by one scroll bar width so that bar is clipped. A web browser body on
                // a display above 96 DPI uses a fixed 17 pixels.
                if (IBodyControl.VerticalScrollBarVisible || vScrollVisibility)
                {
                    int bodyPanelScrollWidth = _bodyPanelScrollOffset;
                    if (_bodyControl.GetType() == typeof(UGWebBrowser) && Program.DpiX > 96)
                    {
                        bodyPanelScrollWidth = 17;
                    }
                    // The flag and the event let a ScrollInfoChanged raised during this resize
                    // wait until the new size is applied.
                    _preventScrollInfoChanged = true;
                    _bodyControl.Size = new Size(BodyPanel.Width + bodyPanelScrollWidth, BodyPanel.Height);
                    _preventScrollInfoChanged = false;
                    _preventScrollInfoChangedWaitHandle.Set();
                }
                else
                {
                    // After shrinking to the panel width, the text may reflow and show a scroll
                    // bar. If it does, the method runs once more with the width forced on, and
                    // that second run cannot recurse again.
                    _bodyControl.Size = new Size(BodyPanel.Width, BodyPanel.Height);
                    if (IBodyControl.VerticalScrollBarVisible)
                    {
                        SetBodyControlSize(true);
                    }
                }
                _skipVScrollVisibilityChangeEvent = false;
            }
        }

        private void RichTextBox50W_VisibleVScrollChanged(object sender, EventArgs e)
        {
            // The guard drops changes caused by SetBodyControlSize itself; a real change resizes
            // the body once.
            if (_skipVScrollVisibilityChangeEvent)
            {
                return;
            }
            _skipVScrollVisibilityChangeEvent = true;
            SetBodyControlSize();
            _skipVScrollVisibilityChangeEvent = false;
        }

        private void SetAttachControlSize()
        {
            if (_hasAttachments)
            {
                // Only with attachments: the grid fills AttachPanel, one scroll bar width wider
                // when the main bar is visible, so that extra strip falls outside the panel.
                attachmentsGrid.Location = new Point(0, 0);
                int attachGridWidth = vScrollBar1.Visible ? AttachPanel.Width + SystemInformation.VerticalScrollBarWidth : AttachPanel.Width;
                attachmentsGrid.Size = new Size(attachGridWidth, AttachPanel.Height - 1);
            }
        }

        private int SmallChange
        {
            get
            {
              // One small scroll step equals one line of the body's font.
              return _bodyControl.Font.Height;
            }
        }

        private void SetPanelSize(int width)
        {
            // Sets the body panel width and resizes the body control to fit it.
            BodyPanel.Size = new Size(width, BodyPanel.Height);
            SetBodyControlSize();
        }

        private bool CheckPanelResize()
        {
            // Resizes the body only when its scroll bar visibility flips, and returns true so
            // UpdateScrollInfo reads the scroll info again after the width change.
            if (IBodyControl.VerticalScrollBarVisible && !_lastSbVisibility)
            {
                SetPanelSize(BodyPanel.Width);
                _lastSbVisibility = true;
                return true;
            }
            if (!IBodyControl.VerticalScrollBarVisible && _lastSbVisibility)
            {
                SetPanelSize(BodyPanel.Width);
                _lastSbVisibility = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the scroll info. Recaculate all necessary controls.
        /// Have to call to correctly init verticalscrollbar control after resize events.
        /// </summary>
        private void UpdateScrollInfo()
        {
            // Recalculates vScrollBar1 from the body's SCROLLINFO, the header height and the
            // attachment grid. Errors are logged, leaving the bar as it was.
            if (mPublisher == null)
            {
                return;
            }
            try
            {
                // Nothing can scroll (no attachments shown, no body, header not expanded), so the
                // bar is hidden.
                if (!(mPublisher.ShowPreviewAttachments && _hasAttachments) &&
                    !mPublisher.ShowPreviewBody && !_isMaximized)
                {
                    vScrollBar1.Visible = false;
                    return;
                }
                ScrollInfo scrollInfo = new ScrollInfo();
                // When the body is shown but its scroll info cannot be read, nothing is changed.
                if (!mPublisher.ShowPreviewBody || IBodyControl.GetScrollInfo(ref scrollInfo))
                {
                    if (CheckPanelResize() && mPublisher.ShowPreviewBody)
                    {
                        IBodyControl.GetScrollInfo(ref scrollInfo);
                    }

                    // The bar is hidden when the body has no scroll bar, the header is fully
                    // visible, no attachment grid scroll bar applies and the header is not
                    // expanded.
                    if ((!mPublisher.ShowPreviewBody || !IBodyControl.VerticalScrollBarVisible) &&
                        HeaderPanel.Location.Y == 0 &&
                        (!_hasAttachments || attachmentsGrid.VScrollBar == null || !mPublisher.ShowPreviewAttachments ) &&
                        !_isMaximized)
                    {
                        vScrollBar1.Visible = false;
                    }
                    else
                    {
                        vScrollBar1.Visible = true;
                        if (_hasAttachments)
                        {
                            if (!_skipReInitAttachmentsRows)
                            {
                                // Pads the grid with empty rows until rows × row height reach both
                                // the body's nMax and the grid's client height, so both sides
                                // scroll over a similar range. For example, row height 20, 3
                                // files, nMax 400 and client height 238: the count starts at 5
                                // (100 < 400) and grows to 20, because 400 >= 400 and 400 >= 238.
                                int rowHeight = attachmentsGrid.Rows.Grid.AutoSizeMinHeight;
                                int testRowCount = _attachmentsCount + 2;
                                if (IBodyControl.VerticalScrollBarVisible && ((long) testRowCount*rowHeight < scrollInfo.nMax))
                                {
                                    while (true)
                                    {
                                        ++testRowCount;
                                        if ((long) testRowCount*rowHeight >= scrollInfo.nMax)
                                        {
                                            if ((long) testRowCount*rowHeight >= attachmentsGrid.ClientSize.Height)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    attachmentsGrid.Redim(testRowCount, attachmentsGrid.ColumnsCount);
                                    if (attachmentsGrid.VScrollBar != null)
                                    {
                                        attachmentsGrid.VScrollBar.Visible = false;
                                    }
                                }
                            }
                            else
                            {
                                _skipReInitAttachmentsRows = false;
                            }
                        }
                        vScrollBar1.Minimum = 0;
                        // The range is the body length plus the header height, unless the grid's
                        // scroll bar reaches further; the body value is used only while its scroll
                        // bar is visible.
                        bool useWebsMax = (attachmentsGrid.VScrollBar == null || scrollInfo.nMax + HeaderPanel.Height > attachmentsGrid.VScrollBar.Maximum)
                            && IBodyControl.VerticalScrollBarVisible;
                        if (attachmentsGrid.VScrollBar != null)
                        {
                            vScrollBar1.Maximum = useWebsMax ? scrollInfo.nMax + HeaderPanel.Height : attachmentsGrid.VScrollBar.Maximum;
                        }
                        else
                        {
                            vScrollBar1.Maximum = scrollInfo.nMax + HeaderPanel.Height;
                        }

                        vScrollBar1.SmallChange = SmallChange;
                        // One page is the body page plus the visible part of the header (its Y is
                        // 0 or negative), capped at MainPanel height. For example, 140 + 101 - 40
                        // = 201 against 242 gives 201. A negative result falls back to MainPanel
                        // height, and a larger grid page wins.
                        int largeChange = Math.Min((int)scrollInfo.nPage + HeaderPanel.Height + HeaderPanel.Location.Y,
                                                   MainPanel.Height);
                        if (largeChange < 0)
                        {
                            largeChange = MainPanel.Height;
                        }
                        vScrollBar1.LargeChange = attachmentsGrid.VScrollBar == null || largeChange > attachmentsGrid.VScrollBar.LargeChange
                            ? largeChange : attachmentsGrid.VScrollBar.LargeChange;
                        // The bar is hidden when one page covers the whole range and the main
                        // panel is at least as tall as that range.
                        if (vScrollBar1.LargeChange == vScrollBar1.Maximum && MainPanel.Height >= vScrollBar1.Maximum)
                        {
                            vScrollBar1.Visible = false;
                        }
                        if (attachmentsGrid.VScrollBar != null && attachmentsGrid.VScrollBar.Visible)
                        {
                            attachmentsGrid.VScrollBar.Visible = false;
                        }
                        SetFilterPanelSize();
                    }
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "UpdateScrollInfo Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetMainScrollPos(ScrollControl scrollControl)
        {
            if (scrollControl == ScrollControl.Left)
            {
                // Maps a body position to the main bar by adding the hidden part of the header.
                // For example, body position 50 with the header at -101 gives 151.
                vScrollBar1.Value = IBodyControl.VerticalPosition - HeaderPanel.Location.Y;
            }
            else
            {
                vScrollBar1.Value = attachmentsGrid.VScrollBar.Value;
            }
        }

        #endregion

        private void vScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            // Stops the next UpdateScrollInfo from padding grid rows again while the user is
            // scrolling.
            _skipReInitAttachmentsRows = true;
            // Within the header height, the header moves up by the value and the body follows just
            // below it, growing taller while it stays at its top. For example, header 101 and
            // value 40 put the header at -40 and the body at 61.
            if (vScrollBar1.Value < HeaderPanel.Height)
            {
                BodyPanel.Invalidate();
                HeaderPanel.Location = new Point(HeaderPanel.Location.X, -vScrollBar1.Value);
                BodyPanel.Location = new Point(BodyPanel.Location.X, HeaderPanel.Height - vScrollBar1.Value);
                BodyPanel.Size = new Size(BodyPanel.Width, LeftScrollPanel.Height - HeaderPanel.Height - HeaderPanel.Location.Y + 1);
                SetBodyControlScrollPos(0);
            }
            else
            {   
                // Past the header, the header sits fully above, the body fills the area and
                // scrolls by the rest. For example, value 250 with a 101-high header scrolls the
                // body to 149.
                HeaderPanel.Location = new Point(HeaderPanel.Location.X, -HeaderPanel.Height);
                BodyPanel.Location = new Point(BodyPanel.Location.X, 0);
                BodyPanel.Size = new Size(BodyPanel.Width, LeftScrollPanel.Height + 1);
                SetBodyControlScrollPos(vScrollBar1.Value - HeaderPanel.Height);
            }
            // The grid follows the new value, and the body is resized because the BodyPanel height
            // just changed.
            SetAttachmentsGridScrollPos();
            SetBodyControlSize();
            _bodyControl.Invalidate();
            filterToggleButton.Invalidate();
        }

        private void SetBodyControlScrollPos(int value)
        {
            // Marks the body's resulting scroll event as self-caused before moving it.
            _skipBodyScrollEvent = true;
            IBodyControl.VerticalPosition = value;
        }

        private void SetAttachmentsGridScrollPos()
        {
            try
            {
                if (attachmentsGrid.VScrollBar != null)
                {
                    _needPerformGridScrollEvent = false;
                    // The grid normally takes the main bar's value; when the main bar is at its
                    // end and the grid's last page starts further down, the grid jumps to that
                    // last page instead.
                    int maxValue = attachmentsGrid.VScrollBar.Maximum - attachmentsGrid.VScrollBar.LargeChange;
                    attachmentsGrid.VScrollBar.Value = VScrollMaxValueState && (maxValue > vScrollBar1.Value) 
                        ? maxValue 
                        : vScrollBar1.Value;
                    _needPerformGridScrollEvent = true;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SetListGridScrollPos Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void attachmentsGrid_VScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
        {
            // Grid scrolling drives the main bar, except while the grid is being moved from the
            // main bar.
            if (!_needPerformGridScrollEvent)
            {
                return;
            }
            SetMainScrollPos(ScrollControl.Right);
         }

        public VScrollBar VerticalScrollBar
        {
            get { return vScrollBar1; }
        }

        private void attachmentsGrid_Resize(object sender, EventArgs e)
        {
            // The grid can show its own scroll bar again after a resize, so it is hidden each
            // time.
            if (attachmentsGrid.VScrollBar != null)
            {
                attachmentsGrid.VScrollBar.Visible = false;
            }
        }

        private void attachmentsGrid_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                // Opens the file under the mouse on a left double-click, when that cell's tag is a
                // FileInfo whose text is non-empty.
                if (e.GetType() == typeof(MouseEventArgs))
                {
                    if (((MouseEventArgs)e).Button == MouseButtons.Left)
                    {
                        Grid g = (Grid)sender;
                        if (g.MouseCell != null && g.MouseCell.Tag != null
                            && g.MouseCell.Tag.GetType() == typeof(FileInfo) && !string.IsNullOrEmpty(g.MouseCell.Tag.ToString()))
                        {
                            mPublisher.Notify(UGCommand.OpenAttachment, g.MouseCell.Tag, ControlOwned.ToString());
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "attachmentsGrid_DoubleClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void attachmentsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter opens the focused file cell through the controller; errors are logged.
                if (e.KeyCode == Keys.Return)
                {
                    ICell cell = attachmentsGrid.FocusCell;
                    if (cell != null && cell.Tag.GetType() == typeof(FileInfo) && !string.IsNullOrEmpty(cell.Tag.ToString()))
                    {
                        mPublisher.Notify(UGCommand.OpenAttachment, cell.Tag, ControlOwned.ToString());
                    }
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "attachmentsGrid_KeyDown Error: " + ex.Message + " " + ex.StackTrace);
            }
       }
        private static int CompareAttachments(FileInfo x, FileInfo y)
        {
            // If either name is null the two compare equal; otherwise the tree's node sorter
            // decides the order.
            if (x.Name == null || y.Name == null)
            {
                return 0;
            }
            return UGTreeControl.NodeSorter.Compare(x.Name, y.Name);
        }

        private void attachmentsGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Starts only with the left button held and after the cursor has moved since
                // mouse-down. An unselected cell under the mouse replaces the selection, and then
                // all selected files are handed to the controller for drag and drop.
                if (e.Button != MouseButtons.Left || _attachMousePosition == Cursor.Position)
                {
                    return;
                }
                Position mouseCell = attachmentsGrid.PositionAtPoint(new Point(e.X, e.Y));
                if (!attachmentsGrid.Selection.Contains(mouseCell))
                {
                    attachmentsGrid.SetFocusCell(null);
                    attachmentsGrid.Selection.Clear();
                    attachmentsGrid.Selection.Add(mouseCell);
                }
                List<FileInfo> selectedAttachs = new List<FileInfo>();
                if (attachmentsGrid.Selection != null && (attachmentsGrid.Selection.SelectedRows.Length > 0))
                {
                    foreach (ICellVirtual cellVitrual in attachmentsGrid.Selection.GetCells())
                    {
                        ICell cell = cellVitrual as ICell;
                        if (cell != null && cell.Tag != null)
                        {
                            FileInfo attach = cell.Tag as FileInfo;
                            if (attach != null)
                            {
                                selectedAttachs.Add(attach);
                            }
                        }
                    }
                }
                if (selectedAttachs.Count > 0)
                {
                    mPublisher.Notify(UGCommand.DoDragDropAttachments, selectedAttachs, ControlOwned.ToString());
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE,"attachmentsGrid_MouseMove Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void attachmentsGrid_CellGotFocus(object sender, PositionCancelEventArgs e)
        {
            try
            {
                ICell cell = e.Cell as ICell;
                // The title row has no tag, so focus on it is refused and, when nothing is focused
                // yet, the first file row is focused instead.
                if (cell != null && cell.Tag == null) // title cell
                {
                    e.Cancel = true;
                    if (attachmentsGrid.FocusCell == null)
                    {
                        attachmentsGrid.SetFocusCell(new Position(1, 0));
                    }
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE,"attachmentsGrid_CellGotFocus Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        #region IObserver

        /// <summary>
        /// Messaging system
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="obj">object to perform command with</param>
        /// <param name="toElement">object id to perform command with</param>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // A command addressed to another owner is ignored; an empty target counts as a
                // broadcast.
                if (ControlOwned.ToString() != toElement && !string.IsNullOrEmpty(toElement))
                {
                    return;
                }
                switch (command)
                {
                    case UGCommand.SaveSelectedAttachments:
                        SaveSelectedAttachments();
                        break;
                    case UGCommand.SaveAllAttachments:
                        // Save all is sent only while this preview is visible and has files.
                        if (Visible && AttachmentsList.Count > 0)
                        {
                            mPublisher.Notify(UGCommand.SaveAttachments, AttachmentsList, ControlOwned.ToString());
                        }
                        break;
                    case UGCommand.MainFormActivated:
                        // Form activation brings back the highlight colors only if the grid holds
                        // focus; deactivation always switches to the inactive colors. Both happen
                        // only when the body panel is shown.
                        if (HasBodyPanel && attachmentsGrid.ContainsFocus)
                        {
                            SetFocusedAttachGridColors();
                        }
                        break;
                    case UGCommand.MainFormDeactivate:
                        if (HasBodyPanel)
                        {
                            SetUnfocusedAttachGridColors();
                        }
                        break;
                    case UGCommand.ReinizializeStrings:
                        InitializeStrings();
                        UpdateControlsPosition();
                        break;
                    // Anything not handled here goes to the base container.
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void SetErrorText(string text)
        {
            // Only stores the text; the next UpdateControlsPosition shows the box and pushes the
            // subject below it.
            tbError.Text = text;
        }
        #endregion
        #region Control methods

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            try
            {
                // Escape always runs CloseAndClearFilterPanel and consumes the key.
                if (keyData == Keys.Escape)
                {
                    CloseAndClearFilterPanel();
                    return true;	
                }
                // Shift+Tab from the first focusable header control hands focus back to the item
                // list.
                if (keyData == (Keys.Shift | Keys.Tab))
                {
                    Control firstHeaderControl = FirstHeaderControl();
                    if (firstHeaderControl != null && firstHeaderControl.Focused)
                    {
                        mPublisher.Notify(UGCommand.FocusItemList, null, ControlOwned.ToString());
                        return true;
                    }
                }

                if (keyData == Keys.Tab)
                {
                    Control lastHeaderControl = LastHeaderControl();
                    // Tab leaves the preview for the tree when focus is on its last part: the last
                    // header box with no body or attachments, the body with no attachments, or the
                    // grid.
                    if ((lastHeaderControl != null && lastHeaderControl.Focused && !HasBodyPanel && !HasAttachmentsPanel)
                        || (HasBodyPanel && _bodyControl.Focused && !HasAttachmentsPanel)
                        || (HasAttachmentsPanel && UGController.ControlIsFocused(attachmentsGrid)))
                    {
                        mPublisher.SelectTreeAfterTab(ControlOwned);
                        return true;
                    }

                    // Tab from the body enters the grid, focusing the first file row when nothing
                    // is focused or selected yet.
                    if (HasBodyPanel && _bodyControl.Focused)
                    {
                        if (HasAttachmentsPanel)
                        {
                            if (attachmentsGrid.FocusCell == null && attachmentsGrid.Selection.Count == 0)
                            {
                                attachmentsGrid.SetFocusCell(new Position(1, 0));
                            }
                            attachmentsGrid.SetFocusOnCells();
                        }
                        else
                        {
                            mPublisher.SelectTreeAfterTab(ControlOwned);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "ProcessCmdKey Error: " + ex.Message + " " + ex.StackTrace);
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private Control FirstHeaderControl()
        {
            // First focusable header control, in this order: error box with text, subject, expand,
            // collapse, then the visible non-label header control with the lowest TabIndex; null
            // when none is found.
            try
            {
                if (!string.IsNullOrEmpty(tbError.Text) && tbError.Visible)
                {
                    return tbError;
                }
                if (tSubject.Visible)
                {
                    return tSubject;
                }
                if (bExpand.Visible)
                {
                    return bExpand;
                }
                if (bCollapse.Visible)
                {
                    return bCollapse;
                }
                Control firstControl = null;
                int controlIndex = int.MaxValue;
                foreach (Control control in HeaderPanel.Controls)
                {
                    if (control.GetType() != typeof (Label) && control.TabIndex < controlIndex && control.Visible)
                    {
                        firstControl = control;
                        controlIndex = control.TabIndex;
                    }
                }
                return firstControl;
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "LastHeaderControl Error: " + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }

        private Control LastHeaderControl()
        {
            try
            {
                // Visible non-label header control with the highest TabIndex, or null.
                Control lastControl = null;
                int controlIndex = -1;
                foreach (Control control in HeaderPanel.Controls)
                {
                    if (control.GetType() != typeof (Label) && control.TabIndex > controlIndex && control.Visible)
                    {
                        lastControl = control;
                        controlIndex = control.TabIndex;
                    }
                }
                return lastControl;
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "LastHeaderControl Error: " + ex.Message + " " + ex.StackTrace);
            }
            return null;
        }

        private void attachmentsGrid_Leave(object sender, System.EventArgs e)
        {
            try
            {
                // Leaving the grid switches its file cells to the inactive focus colors.
                SetUnfocusedAttachGridColors();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "attachmentsGrid_Leave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void attachmentsGrid_Enter(object sender, System.EventArgs e)
        {
            try
            {
                // Entering the grid switches its file cells to the active focus colors.
                SetFocusedAttachGridColors();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "attachmentsGrid_Enter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetFocusedAttachGridColors()
        {
            try
            {
                SetCellsColors(_focusedAttachActiveBackColor, _focusedAttachActiveForeColor);
                attachmentsGrid.InvalidateCells();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "SetFocusedAttachGridColors Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetUnfocusedAttachGridColors()
        {
            try
            {
                // Inactive colors: control background with menu text.
                SetCellsColors(_focusedAttachInactiveBackColor, _focusedAttachInactiveForeColor);
                attachmentsGrid.InvalidateCells();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "SetUnfocusedAttachGridColors Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetCellsColors(Color backColor, Color foreColor)
        {
            // The file cells' visual models are always the common model created in
            // LoadAttachments, so the cast matches; only the focus colors change.
            foreach (Cell cell in _attachmentFileCells)
            {
                ((DevAgeCommon) cell.VisualModel).FocusBackColor = backColor;
                ((DevAgeCommon) cell.VisualModel).FocusForeColor = foreColor;
            }
        }

        #endregion

        private void filterToggleButton_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // Pressing the toggle opens the search panel; releasing it closes the panel,
                // clears the highlights and forgets the query.
                if (filterToggleButton.ToggleState)
                {
                    ShowFilterPanel();
                }
                else
                {
                    CloseAndClearFilterPanel();
                    _lastFilterQuery = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "filterToggleButton_StateChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void CloseAndClearFilterPanel(bool activate=true)
        {
            // Hides the panel, moves the content back up by the panel height, sends an empty query
            // to clear highlights, empties the search box and puts the toggle back. It then
            // focuses this control unless activate is false.
            ChangeFilterVisibility(false);
            ShiftBasicControl(-FilterPanel.Height);
            SendSearchQuery(string.Empty);
            FilterPanel.FilterText.Text = string.Empty;
            UpdateToggleButtonLocation();
            if (activate)
            {
                ActiveControl = this;
            }
        }

        private void filterPanelAnimationTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Moves the panel down 12 pixels per tick, capped at 2 pixels below panel1's top;
                // the toggle moves with it only downward. The timer stops once the cap is reached.
                int tmpFilterPanelLocationY = Math.Min(FilterPanel.Location.Y + IncrementHeightPerTick, panel1.Location.Y + 2);
                FilterPanel.Location = new Point(FilterPanel.Location.X, tmpFilterPanelLocationY);
                FilterPanel.Invalidate();
                if (VisibleFilterToggleButtonLocationY > filterToggleButton.Location.Y)
                {
                    filterToggleButton.Location = new Point(filterToggleButton.Location.X, VisibleFilterToggleButtonLocationY);
                }
                filterToggleButton.Invalidate();

                if (tmpFilterPanelLocationY == panel1.Location.Y + 2)
                {
                    filterPanelAnimationTimer.Enabled = false;
                }
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "filterPanelAnimationTimer_Tick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void UpdateToggleButtonLocation()
        {
            try
            {
                // With the panel hidden, the toggle sits 10 pixels left of the close button, 4
                // pixels below panel1's top. With it shown, the toggle sits 6 pixels from the
                // panel's right edge, centered on the search text.
                int tmpLocationX = bCloseControl.Location.X - filterToggleButton.Width - 10;
                int tmpLocationY = panel1.Location.Y + 4;
                if (FilterPanel.Visible)
                {
                    tmpLocationX = FilterPanel.Width - filterToggleButton.Width - 6;
                    tmpLocationY = VisibleFilterToggleButtonLocationY;
                }
                filterToggleButton.Location = new Point(tmpLocationX, tmpLocationY);
                filterToggleButton.BringToFront();
                filterToggleButton.Invalidate();
            }
            catch(Exception ex)
            {
                Log(LogType.FILE, "UpdateToggleButtonLocation Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ChangeFilterVisibility(bool visible)
        {
            // Does nothing when the panel is already in the requested state.
            if (visible == FilterPanel.Visible)
            {
                return;
            }
            bool autoChange = true;
            // Showing places the panel just above panel1 and starts the slide; the toggle position
            // is then left to the timer. Hiding stops the timer and the loading indicator.
            if (visible && !FilterPanel.Visible)
            {
                FilterPanel.Location = new Point(FilterPanel.Location.X, panel1.Location.Y - FilterPanel.Height);
                filterPanelAnimationTimer.Enabled = true;
                autoChange = false;
            }
            if (!visible)
            {
                filterPanelAnimationTimer.Enabled = false;
            }
            FilterPanel.Visible = visible;
            FilterPanel.FilterText.Visible = visible;
            FilterPanel.FilterButton.Visible = visible;
            if (!visible)
            {
                FilterPanel.LoadingCircle.Visible = false;
            }
            filterToggleButton.ToggleState = visible;
            if (autoChange)
            {
                UpdateToggleButtonLocation();
            }
        }

        public void ShowFilterPanel()
        {
            // Does nothing while the preview is hidden or the panel is open. The panel is placed
            // and started, the content is pushed down by its height, and the search box gets
            // focus.
            if (!Visible || FilterPanel.Visible)
            {
                return;
            }

            SetFilterPanelLocation();
            ChangeFilterVisibility(true);
            ShiftBasicControl(FilterPanel.Height);
            FilterPanel.BringToFront();
            FilterPanel.FilterText.Focus();
            UpdateToggleButtonLocation();
        }

        private void ShiftBasicControl(int height)
        {
            // Moves the subject, main panel and close button by the given height, then relays out;
            // later layout passes keep the shift because they position from the subject.
            tSubject.Location = new Point(tSubject.Location.X, tSubject.Location.Y + height);
            MainPanel.Location = new Point(MainPanel.Location.X, MainPanel.Location.Y + height);
            bCloseControl.Location = new Point(bCloseControl.Location.X, bCloseControl.Location.Y + height);
            UpdateControlsPosition();
        }

        private void SetFilterPanelLocation()
        {
            // Moves the panel to panel1's top-left; ChangeFilterVisibility then lifts it one panel
            // height for the slide.
            FilterPanel.Location = new Point(panel1.Location.X, panel1.Location.Y);
        }

        private void SetFilterPanelSize()
        {
            // Panel width follows panel1 and its height is kept.
            FilterPanel.Size = new Size(panel1.Width, FilterPanel.Height);
        }

        private void Log(LogType type, string text)
        {
            // Log lines carry a prefix and the owner, for example
            // "[UGPreviewHeader][owner]message".
            Logger.Log(type, string.Format("[UGPreviewHeader][{0}]{1}", ControlOwned, text), true);
        }

        private void FilterButtonOnClick(object sender, EventArgs eventArgs)
        {
            // An empty search box sends nothing; clearing is done by closing the panel.
            string filterTxt = FilterPanel.FilterText.Text;
            if (!string.IsNullOrEmpty(filterTxt))
            {
                SendSearchQuery(filterTxt);
            }
        }

        private void SendSearchQuery(string query)
        {
            // Searches only the current item, with the words in the "HaveWords" field. Every
            // field, including subject, attachment names and body, is marked for highlighting, and
            // the query is kept for expand and collapse.
            FindQuery tbackFindQuery = new FindQuery
            {
                FindIn = new List<ObjId> { CurrentObjId },
                FindFields = new List<FindField> { new FindField { FieldName = "HaveWords", FindString = query } }
            };

            HighlightedWords hws = new HighlightedWords();
            hws.FoundInFrom.Add(query);
            hws.FoundInTo.Add(query);
            hws.FoundInSubject.Add(query);
            hws.FoundInAttachName.Add(query);
            hws.FoundInBody.Add(query);
            hws.FoundInSent.Add(query);
            hws.FoundInBcc.Add(query);
            hws.FoundInCc.Add(query);
            hws.ResultsFoundIn = 1015;
            mPublisher.OnGotFilteredWords(tbackFindQuery, hws, ControlOwned.ToString());
            _lastFilterQuery = query;
        }
    }
}
