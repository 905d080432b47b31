/*
 * A WinForms filter bar: a query text box, a column drop-down, a filter button, a "select filtered
 * items" check box, two separator labels and a close picture, all placed in the table tlpMain.
 * SetLinesCount moves those same controls into one, two or four rows; the two-row form nests the
 * one-row tables that InitializePanels builds. It then sets the control's Height from the rebuilt
 * layout. The width properties give the space the one-line and two-line forms need.
 * InitializeStrings loads localized texts and sizes the button, and the two public skip flags are
 * true only while this code itself changes check state or moves focused controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.UserControls;
using IContainer = System.ComponentModel.IContainer;

namespace belrara.src.UGNET.UserControls
{
    public class FilterPanel : UserControl
    {
        /// <summary>
        /// Current row layout. It starts at 0, so the first SetLinesCount call with 1, 2 or 4
        /// always rebuilds.
        /// </summary>
        private int _filterPanelLinesCount;
        /// <summary>
        /// The grey cross is shown while the mouse is off the close picture; the MouseEnter and
        /// MouseLeave handlers swap in the black one.
        /// </summary>
        private readonly Image _closeImageInactive = Images.CrossGrey.ToBitmap();
        private readonly Image _closeImageActive = Images.CrossBlack.ToBitmap();
        /// <summary>
        /// True only while ChangeSelectCheckBoxState sets FilterCheckBox.CheckState, so a
        /// check-changed handler that reads it can ignore that change.
        /// </summary>
        public bool SkipFilterCheckBoxCheckChange;
        /// <summary>
        /// True only while SetLinesCount detaches and re-adds the controls.
        /// </summary>
        public bool SkipLostFocusEvent;

        /// <summary>
        /// Prefix drawn before FilterColumnsText in the closed column box; InitializeStrings
        /// replaces both defaults with localized text.
        /// </summary>
        public string WhereText = "Where: ";
        public string AllText = "All";

        /// <summary>
        /// Shown in the tooltips via the enum name, giving "(Alt + Q)" and "(Alt + C)".
        /// </summary>
        public const Keys FilterTextHotKey = Keys.Q;
        public const Keys FilterColumnsHotKey = Keys.C;

        /// <summary>
        /// One-row tables used only by the two-line layout, as tlpMain's two rows.
        /// </summary>
        private TableLayoutPanel _tlpFirstLine;
        private TableLayoutPanel _tlpSeccondLine;

        private IContainer components;
        public PictureBox LoadingCircle;
        public Label Border1;
        public ComboBox FilterColumns;
        public CheckBox FilterCheckBox;
        public TextBox FilterText;
        public Button FilterButton;
        private ToolTip FilterColumnsToolTip;
        private ToolTip FilterTextToolTip;
        private TableLayoutPanel tlpMain;
        public PictureBox btCloseFilter;
        public Label Border2;

        /// <summary>
        /// The designer setup must run first so the controls exist before images, the shared text
        /// menu and colors are applied to them.
        /// </summary>
        public FilterPanel()
        {
            InitializeComponent();

            btCloseFilter.Image = _closeImageInactive;
            btCloseFilter.AutoSize = true;

            FilterText.ContextMenuStrip = UGController.TextBoxMenu;
            LoadingCircle.Image = Images.LoadingCircle;            
            // Below 96 DPI the button grows to fit its text instead of keeping the designer or
            // measured width.
            if (Program.DpiX < 96)
            {
                FilterButton.AutoSize = true;
            }
            SetColors();
            InitializePanels();
        }

        /// <summary>
        /// Selects the edge on which FilterPanel_Paint draws its one-pixel line.
        /// </summary>
        public enum DrawBorderType
        {
            Top,
            Bottom,
        }

        [Category("Behavior")]
        [Description("Click filter button if Enter button was pressed.")]
        public bool ClickButtonWhenEnterPressed { get; set; }

        [Category("Design")]
        [Description("Get or set columns drop box visible state.")]
        public bool ColumnsBoxVisible
        {
            get { return FilterColumns.Visible; }
            set { FilterColumns.Visible = value; }
        }

        [Category("Design")]
        [Description("Get or set select filtered items box visible state.")]
        public bool SelectFilteredItemsBoxVisible
        {
            get { return FilterCheckBox.Visible; }
            set
            {
                FilterCheckBox.Visible = value;
                Border1.Visible = value;
            }
        }

        [Category("Design")]
        [Description("Get or set filter button text.")]
        public string FilterButtonText
        {
            get { return FilterButton.Text; }
            set { FilterButton.Text = value; }
        }

        [Category("Design")]
        [Description("Get or set which side of the border to draw.")]
        public DrawBorderType DrawBorder { get; set; }

        /// <summary>
        /// Width of the one-line layout: tlpMain's left offset plus margin, width and margin of the
        /// text box, column box, button, Border1 and check box. Border2 and the close picture are
        /// not counted. With designer sizes: 2 + 163 + 172 + 80 + 15 + 129 = 561.
        /// </summary>
        public int FilterPanelFullWidth
        {
            get
            {
                return tlpMain.Location.X
                    + FilterText.Margin.Left + FilterText.Width + FilterText.Margin.Right
                    + FilterColumns.Margin.Left + FilterColumns.Width + FilterColumns.Margin.Right
                    + FilterButton.Margin.Left + FilterButton.Width + FilterButton.Margin.Right
                    + Border1.Margin.Left + Border1.Width + Border1.Margin.Right
                    + FilterCheckBox.Margin.Left + FilterCheckBox.Width + FilterCheckBox.Margin.Right;
            }
        }

        /// <summary>
        /// Width of the two-line layout: left offset plus 3, plus the wider of line one (text box
        /// and column box) and line two (button, Border1, check box). With designer sizes: max(335,
        /// 224) + 2 + 3 = 340.
        /// </summary>
        public int FilterPanelTwoLinesWidth
        {
            get
            {
                return tlpMain.Location.X + 3 +
                       Math.Max(FilterText.Margin.Left + FilterText.Width + FilterText.Margin.Right
                                + FilterColumns.Margin.Left + FilterColumns.Width + FilterColumns.Margin.Right,
                                FilterButton.Margin.Left + FilterButton.Width + FilterButton.Margin.Right
                                + Border1.Margin.Left + Border1.Width + Border1.Margin.Right
                                + FilterCheckBox.Margin.Left + FilterCheckBox.Width + FilterCheckBox.Margin.Right);
            }
        }

        /// <summary>
        /// In two-line mode the text box lives inside _tlpFirstLine, so its Location is relative to
        /// that table; the table's top margin is added as its offset.
        /// </summary>
        public int FilterTextLocationY
        {
            get
            {
                int result = tlpMain.Location.Y + FilterText.Location.Y;
                if (_filterPanelLinesCount == 2)
                {
                    result += _tlpFirstLine.Margin.Top;
                }
                return result;
            }
        }

        /// <summary>
        /// Tags every message with "[FilterPanel]" before passing it to Logger.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[FilterPanel]{0}", text), false);
        }

        private void SetColors()
        {
            FilterButton.BackColor = Colors.ButtonBackColor;
            FilterText.ForeColor = Colors.FontColor;
            FilterColumns.ForeColor = Colors.FontColor;
            FilterButton.ForeColor = Colors.FontColor;
            FilterCheckBox.ForeColor = Colors.FontColor;
        }

        /// <summary>
        /// Loads localized captions and tooltips, e.g. the column tooltip becomes the
        /// FilterByColumns text plus " (Alt + C)". The button width is measured from its current
        /// text, so FilterButtonText must be set before this call. A text measuring 54.3 px gives a
        /// width of 54 + 15 = 69.
        /// </summary>
        public void InitializeStrings()
        {
            FilterCheckBox.Text = ItemsFilter.SelectFilteredItems;
            
            var tt = ItemsFilter.FilterByColumns;
            tt += string.Format(" (Alt + {0})", FilterColumnsHotKey);            
            FilterColumnsToolTip.SetToolTip(FilterColumns, tt);
            
            var ttt = ItemsFilter.FilterText;
            ttt += string.Format(" (Alt + {0})", FilterTextHotKey);
            FilterTextToolTip.SetToolTip(FilterText, ttt);

            using (var graphics = CreateGraphics())
            {
                var size = graphics.MeasureString(FilterButton.Text, FilterButton.Font);
                FilterButton.Width = (int)size.Width + 15;
            }

            // LoadingCircle is a child of FilterText, so it takes the text box background to blend
            // in.
            LoadingCircle.BackColor = FilterText.BackColor;
            WhereText = ItemsFilter.Where;
            AllText = ItemsFilter.All;
        }

        /// <summary>
        /// Builds the two nested tables used by SetTwoLinesFilterPanel. Line one has 4 columns
        /// (text, columns, Border2, close); line two has 3 (button, Border1, check box).
        /// GrowAndShrink from a zero size lets each table fit its content exactly.
        /// </summary>
        private void InitializePanels()
        {
            _tlpFirstLine = new TableLayoutPanel();
            _tlpSeccondLine = new TableLayoutPanel();

            _tlpFirstLine.AutoSize = true;
            _tlpFirstLine.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _tlpFirstLine.ColumnCount = 4;
            _tlpFirstLine.ColumnStyles.Add(new ColumnStyle());
            _tlpFirstLine.ColumnStyles.Add(new ColumnStyle());
            _tlpFirstLine.ColumnStyles.Add(new ColumnStyle());
            _tlpFirstLine.ColumnStyles.Add(new ColumnStyle());            
            _tlpFirstLine.Name = "tlpFirstLine";
            _tlpFirstLine.RowCount = 1;
            _tlpFirstLine.RowStyles.Add(new RowStyle());
            _tlpFirstLine.Size = new Size(0, 0);
            _tlpFirstLine.TabIndex = 0;

            _tlpSeccondLine.AutoSize = true;
            _tlpSeccondLine.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _tlpSeccondLine.ColumnCount = 3;
            _tlpSeccondLine.ColumnStyles.Add(new ColumnStyle());
            _tlpSeccondLine.ColumnStyles.Add(new ColumnStyle());
            _tlpSeccondLine.ColumnStyles.Add(new ColumnStyle());
            _tlpSeccondLine.Name = "tlpSeccondLine";
            _tlpSeccondLine.RowCount = 1;
            _tlpSeccondLine.RowStyles.Add(new RowStyle());
            _tlpSeccondLine.Size = new Size(0, 0);
            _tlpSeccondLine.TabIndex = 1;
        }

        /// <summary>
        /// Shows the active cross while the pointer is over the close picture.
        /// </summary>
        private void btCloseFilter_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                btCloseFilter.Image = _closeImageActive;
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "btCloseFilter_MouseEnter Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the inactive cross when the pointer leaves.
        /// </summary>
        private void btCloseFilter_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                btCloseFilter.Image = _closeImageInactive;
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "btCloseFilter_MouseLeave Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// FilterColumns is OwnerDrawFixed, so every item and the closed box are painted here. Item
        /// 0 gets a dashed line along its bottom edge that separates it from the rest of the list.
        /// </summary>
        private void FilterColumns_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                Color lineColor = Color.Black;

                Pen pen = new Pen(lineColor, 1);
                pen.DashStyle = DashStyle.Dash;

                e.DrawBackground();

                if (e.Index == 0)
                {
                    e.Graphics.DrawLine(
                       pen,
                       new Point(e.Bounds.Left, e.Bounds.Bottom - 1), new Point(e.Bounds.Right, e.Bounds.Bottom - 1));
                }

                // Index -1 is drawn when nothing is selected. The box then shows WhereText
                // followed by FilterColumnsText, e.g. "Where: " plus the caller's text.
                if (e.Index >= 0)
                {
                    TextRenderer.DrawText(e.Graphics, FilterColumns.Items[e.Index].ToString(), FilterColumns.Font, e.Bounds, e.ForeColor);
                }
                else if (e.Index == -1)
                {
                    TextRenderer.DrawText(e.Graphics, WhereText + FilterColumnsText, FilterColumns.Font, e.Bounds, e.ForeColor);
                }

                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "FilterColumns_DrawItem Error: " + ex.Message + " "
                    + ex.StackTrace);
            }

        }

        /// <summary>
        /// Text appended to WhereText in the closed column box when no item is selected; empty
        /// until a caller sets it.
        /// </summary>
        public string FilterColumnsText = string.Empty;

        // could not manage to draw only a frame or just Hr for this control
        // and thus I have to draw a border with this ugly bug
        private void FilterPanel_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // The line follows the top or bottom edge of the clip rectangle. The bottom case
                // lifts it by the pen width rounded up (1 px for this default pen) so the stroke
                // stays inside the painted area.
                var r = e.ClipRectangle;
                var p = new Pen(SystemColors.ControlDark);

                switch (DrawBorder)
                {
                    case DrawBorderType.Top:
                        e.Graphics.DrawLine(new Pen(SystemColors.ControlDark), r.Location,
                            new Point(r.Location.X + r.Width,
                            r.Location.Y));
                        break;
                    case DrawBorderType.Bottom:
                        e.Graphics.DrawLine(p, new Point(r.Location.X,
                            r.Location.Y + r.Height - (int)Math.Ceiling(p.Width)),
                            new Point(r.Location.X + r.Width,
                            r.Location.Y + r.Height - (int)Math.Ceiling(p.Width)));
                        break;
                }

            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "FilterPanel_Paint Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps 0 to Unchecked, 1 to Checked and 2 to Indeterminate; any other value changes
        /// nothing but still sets and clears the skip flag. From a non-UI thread the change is
        /// queued with BeginInvoke, so the method returns before the box changes. On the UI thread
        /// it runs at once.
        /// </summary>
        public void ChangeSelectCheckBoxState(int state)
        {
            UGContainer.EmptyDel del=null;
            try
            {
                del = () =>
                {
                    SkipFilterCheckBoxCheckChange = true;
                    if (state == 0)
                    {
                        FilterCheckBox.CheckState = CheckState.Unchecked;
                    }
                    else if (state == 1)
                    {
                        FilterCheckBox.CheckState = CheckState.Checked;
                    }
                    else if (state == 2)
                    {
                        FilterCheckBox.CheckState = CheckState.Indeterminate;
                    }
                    SkipFilterCheckBoxCheckChange = false;
                };
                if (InvokeRequired)
                {
                    BeginInvoke(del);
                }
                else
                {
                    del();
                }
            }
            catch (Exception ex)
            {
                // Clears the flag again in case the delegate threw after raising it.
                SkipFilterCheckBoxCheckChange = false;
                Log(LogType.FileOnly, "ChangeSelectCheckBoxState Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rearranges the controls into 1, 2 or 4 rows; repeating the current count does nothing.
        /// Any other count is stored but leaves tlpMain empty.
        /// </summary>
        public void SetLinesCount(int count)
        {
            try
            {
                if (_filterPanelLinesCount == count)
                {
                    return;
                }

                _filterPanelLinesCount = count;

                // Moving controls between tables can drop focus, so the focused child is
                // remembered and refocused after the rebuild.
                Control focusedControl = UGController.FocusedControl(this);

                SkipLostFocusEvent = true;

                // Layout is suspended so the table does not re-lay out after each removal and
                // insertion.
                tlpMain.SuspendLayout();
                _tlpFirstLine.SuspendLayout();
                _tlpSeccondLine.SuspendLayout();

                // All three tables are emptied and tlpMain's row and column styles are cleared, so
                // each layout method starts from an empty grid.
                _tlpFirstLine.Controls.Clear();
                _tlpSeccondLine.Controls.Clear();

                tlpMain.Controls.Clear();
                tlpMain.RowStyles.Clear();
                tlpMain.ColumnStyles.Clear();

                if (count == 1)
                {
                    SetOneLinesFilterPanel();
                }
                else if (count == 2)
                {
                    SetTwoLinesFilterPanel();
                }
                else if (count == 4)
                {
                    SetFourLinesFilterPanel();
                }
                if (focusedControl != null)
                {
                    focusedControl.Focus();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "SetLinesCount Error: " + ex.Message + " "
                    + ex.StackTrace);
            }

            // Layout resumes outside the try, so the tables start laying out again even if a
            // rebuild step threw.
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            _tlpFirstLine.ResumeLayout(false);
            _tlpFirstLine.PerformLayout();
            _tlpSeccondLine.ResumeLayout(false);
            _tlpSeccondLine.PerformLayout();

            // The panel height keeps tlpMain's top offset as a matching bottom gap and uses the
            // larger of the table's height and the computed height. For one line with designer
            // sizes: 2 * 2 + max(27, 27) = 31.
            Height = 2 * tlpMain.Location.Y + Math.Max(tlpMain.Height, LayoutPanelHeight());

            SkipLostFocusEvent = false;
        }

        /// <summary>
        /// Seven auto-size columns in left-to-right order; LoadingCircle is not placed here because
        /// it stays inside FilterText.
        /// </summary>
        private void SetOneLinesFilterPanel()
        {
            try
            {
                tlpMain.RowCount = 1;
                tlpMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                tlpMain.ColumnCount = 7;
                for (int i = 0; i < tlpMain.ColumnCount; i++)
                {
                    tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }

                tlpMain.Controls.Add(FilterText, 0, 0);
                tlpMain.Controls.Add(FilterColumns, 1, 0);
                tlpMain.Controls.Add(FilterButton, 2, 0);
                tlpMain.Controls.Add(Border1, 3, 0);
                tlpMain.Controls.Add(FilterCheckBox, 4, 0);
                tlpMain.Controls.Add(Border2, 5, 0);
                tlpMain.Controls.Add(btCloseFilter, 6, 0);
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "SetOneLinesFilterPanel Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// tlpMain becomes one auto-size column whose two rows are the nested tables. The close
        /// picture and Border2 go to the first line, and Border1 goes to the second with the button
        /// and check box.
        /// </summary>
        private void SetTwoLinesFilterPanel()
        {
            try
            {
                tlpMain.RowCount = 2;
                for (int i = 0; i < tlpMain.RowCount; i++)
                {
                    tlpMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                tlpMain.ColumnCount = 1;
                tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

                _tlpFirstLine.Controls.Add(FilterText, 0, 0);
                _tlpFirstLine.Controls.Add(FilterColumns, 1, 0);
                _tlpFirstLine.Controls.Add(Border2, 2, 0);
                _tlpFirstLine.Controls.Add(btCloseFilter, 3, 0);

                _tlpSeccondLine.Controls.Add(FilterButton, 0, 0);
                _tlpSeccondLine.Controls.Add(Border1, 1, 0);
                _tlpSeccondLine.Controls.Add(FilterCheckBox, 2, 0);

                tlpMain.Controls.Add(_tlpFirstLine, 0, 0);
                tlpMain.Controls.Add(_tlpSeccondLine, 0, 1);
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "SetTwoLinesFilterPanel Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// One control per row. Border1, Border2 and the close picture are not re-added after the
        /// clear, so this layout has no separators or close picture.
        /// </summary>
        private void SetFourLinesFilterPanel()
        {
            try
            {
                tlpMain.RowCount = 4;
                for (int i = 0; i < tlpMain.RowCount; i++)
                {
                    tlpMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }
                tlpMain.ColumnCount = 1;
                tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

                tlpMain.Controls.Add(FilterText, 0, 0);
                tlpMain.Controls.Add(FilterColumns, 0, 1);
                tlpMain.Controls.Add(FilterButton, 0, 2);
                tlpMain.Controls.Add(FilterCheckBox, 0, 3);
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "SetFourLinesFilterPanel Error: " + ex.Message + " "
                    + ex.StackTrace);
            }
        }

        /// <summary>
        /// Height the current layout needs from control heights with vertical margins. One line
        /// uses the tallest control; two lines add each line's tallest; four lines add all four.
        /// Two lines with designer sizes give max(26, 27) + max(27, 26, 23) = 54. Other counts or
        /// an exception return 0.
        /// </summary>
        private int LayoutPanelHeight()
        {
            try
            {
                if (_filterPanelLinesCount == 1)
                {
                    var controls = new List<Control>{ FilterText,
                        FilterColumns, FilterButton, Border1, FilterCheckBox }
                    ;
                    return GetMaxControlsHeight(controls);
                }
                if (_filterPanelLinesCount == 2)
                {
                    var controlsFirstLine = new List<Control> { FilterText, FilterColumns }
                    ;
                    var controlsSecondLine = new List<Control> { FilterButton,
                        Border1, FilterCheckBox }
                    ;

                    return GetMaxControlsHeight(controlsFirstLine) + GetMaxControlsHeight(controlsSecondLine);
                }
                if (_filterPanelLinesCount == 4)
                {
                    return GetControlHeight(FilterText) + GetControlHeight(FilterColumns) + GetControlHeight(FilterButton) +
                           GetControlHeight(FilterCheckBox);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FileOnly, "LayoutPanelHeight Error: " + ex.Message + " "
                    + ex.StackTrace);
            }

            return 0;
        }

        /// <summary>
        /// Tallest margin-inclusive height in the set; an empty set gives 0.
        /// </summary>
        private int GetMaxControlsHeight(IEnumerable<Control> controls)
        {
            int result = 0;
            foreach (var control in controls)
            {
                int tempHeight = GetControlHeight(control);
                if (tempHeight > result)
                {
                    result = tempHeight;
                }
            }
            return result;
        }

        /// <summary>
        /// Height including top and bottom margins, e.g. FilterColumns gives 3 + 21 + 3 = 27. Null
        /// counts as 0.
        /// </summary>
        private int GetControlHeight(Control ctrl)
        {
            return ctrl != null ? ctrl.Margin.Top + ctrl.Height + ctrl.Margin.Bottom : 0;
        }

        /// <summary>
        /// Widest item text in pixels, truncated to whole pixels; 0 for an empty list. The foreach
        /// casts every item to string, so each item must be a string.
        /// </summary>
        public int GetMaxFilterItemsWidth()
        {
            int itemWidthMax = 0;
            using (var graphics = FilterColumns.CreateGraphics())
            {
                foreach (string item in FilterColumns.Items)
                {
                    int tempWidth = (int) graphics.MeasureString(item, FilterColumns.Font).Width;
                    if (tempWidth > itemWidthMax)
                    {
                        itemWidthMax = tempWidth;
                    }
                }
            }
            return itemWidthMax;
        }

        // drop down item list when one of the keys: UP, DOWN, LEFT, RIGTH is pressed
        private void FilterColumns_KeyDown(object sender, KeyEventArgs e)
        {
            // Down or Right opens the list. Up or Left is marked handled while the list is closed,
            // so the closed box does not step its selection.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
            {
                if (!FilterColumns.DroppedDown)
                {
                    FilterColumns.DroppedDown = true;
                }
            }
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left)
            {
                if (!FilterColumns.DroppedDown)
                {
                    e.Handled = true;
                }
            }
        }

        private void FilterText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as '\r'. The key press is not marked handled, so the text box still
            // receives it.
            if (ClickButtonWhenEnterPressed && e.KeyChar == '\r')
            {
                FilterButton.PerformClick();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the two tooltips, so they are disposed with the panel.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The text box, button and close picture start hidden, and LoadingCircle
        /// starts hidden as a child of the text box, anchored to its right. tlpMain starts in the
        /// seven-column one-line order that SetOneLinesFilterPanel rebuilds.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(FilterPanel));
            LoadingCircle = new PictureBox();
            Border1 = new Label();
            FilterColumns = new ComboBox();
            FilterCheckBox = new CheckBox();
            FilterText = new TextBox();
            FilterButton = new Button();
            FilterColumnsToolTip = new ToolTip(components);
            FilterTextToolTip = new ToolTip(components);
            tlpMain = new TableLayoutPanel();
            btCloseFilter = new PictureBox();
            Border2 = new Label();
            ((ISupportInitialize)LoadingCircle).BeginInit();
            FilterText.SuspendLayout();
            tlpMain.SuspendLayout();
            ((ISupportInitialize)btCloseFilter).BeginInit();
            SuspendLayout();
            // 
            // LoadingCircle
            // 
            LoadingCircle.Anchor = AnchorStyles.Right;
            LoadingCircle.Image = (Image)resources.GetObject("LoadingCircle.Image");
            LoadingCircle.Location = new Point(133, 1);
            LoadingCircle.Name = "LoadingCircle";
            LoadingCircle.Size = new Size(14, 14);
            LoadingCircle.SizeMode = PictureBoxSizeMode.CenterImage;
            LoadingCircle.TabIndex = 10;
            LoadingCircle.TabStop = false;
            LoadingCircle.Visible = false;
            // 
            // Border1
            // 
            Border1.Anchor = AnchorStyles.Left;
            Border1.AutoSize = true;
            Border1.BorderStyle = BorderStyle.Fixed3D;
            Border1.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, 204);
            Border1.Location = new Point(425, 0);
            Border1.Margin = new Padding(10, 0, 3, 0);
            Border1.Name = "Border1";
            Border1.Size = new Size(2, 26);
            Border1.TabIndex = 6;
            // 
            // FilterColumns
            // 
            FilterColumns.Anchor = AnchorStyles.Left;
            FilterColumns.DrawMode = DrawMode.OwnerDrawFixed;
            FilterColumns.DropDownStyle = ComboBoxStyle.DropDownList;
            FilterColumns.Location = new Point(171, 3);
            FilterColumns.Margin = new Padding(8, 3, 3, 3);
            FilterColumns.Name = "FilterColumns";
            FilterColumns.Size = new Size(161, 21);
            FilterColumns.TabIndex = 3;
            FilterColumnsToolTip.SetToolTip(FilterColumns, "Filter by columns\r\n");
            FilterColumns.DrawItem += FilterColumns_DrawItem;
            FilterColumns.KeyDown += FilterColumns_KeyDown;
            // 
            // FilterCheckBox
            // 
            FilterCheckBox.Anchor = AnchorStyles.Left;
            FilterCheckBox.AutoSize = true;
            FilterCheckBox.Location = new Point(439, 5);
            FilterCheckBox.Margin = new Padding(9, 3, 3, 3);
            FilterCheckBox.Name = "FilterCheckBox";
            FilterCheckBox.Size = new Size(117, 17);
            FilterCheckBox.TabIndex = 5;
            FilterCheckBox.Text = "Select filtered items";
            FilterCheckBox.UseVisualStyleBackColor = true;
            // 
            // FilterText
            // 
            FilterText.Anchor = AnchorStyles.Left;
            FilterText.Controls.Add(LoadingCircle);
            FilterText.Location = new Point(8, 3);
            FilterText.Margin = new Padding(8, 3, 3, 3);
            FilterText.MaxLength = 2000;
            FilterText.Name = "FilterText";
            FilterText.Size = new Size(152, 20);
            FilterText.TabIndex = 2;
            FilterTextToolTip.SetToolTip(FilterText, "Filter query\r\n");
            FilterText.Visible = false;
            FilterText.KeyPress += FilterText_KeyPress;
            // 
            // FilterButton
            // 
            FilterButton.Anchor = AnchorStyles.Left;
            FilterButton.FlatAppearance.BorderColor = SystemColors.Highlight;
            FilterButton.FlatAppearance.BorderSize = 0;
            FilterButton.FlatAppearance.MouseDownBackColor = Color.LightSkyBlue;
            FilterButton.FlatAppearance.MouseOverBackColor = Color.LightSkyBlue;
            FilterButton.Location = new Point(343, 3);
            FilterButton.Margin = new Padding(8, 3, 3, 3);
            FilterButton.Name = "FilterButton";
            FilterButton.Size = new Size(69, 21);
            FilterButton.TabIndex = 4;
            FilterButton.Text = "Filter: On";
            FilterButton.Visible = false;
            // 
            // tlpMain
            // 
            tlpMain.AutoSize = true;
            tlpMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpMain.ColumnCount = 7;
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.Controls.Add(FilterText, 0, 0);
            tlpMain.Controls.Add(btCloseFilter, 6, 0);
            tlpMain.Controls.Add(FilterColumns, 1, 0);
            tlpMain.Controls.Add(Border2, 5, 0);
            tlpMain.Controls.Add(FilterButton, 2, 0);
            tlpMain.Controls.Add(FilterCheckBox, 4, 0);
            tlpMain.Controls.Add(Border1, 3, 0);
            tlpMain.Location = new Point(2, 2);
            tlpMain.Name = "tlpMain";
            tlpMain.RowCount = 1;
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlpMain.Size = new Size(589, 27);
            tlpMain.TabIndex = 11;
            // 
            // btCloseFilter
            // 
            btCloseFilter.Anchor = AnchorStyles.Left;
            btCloseFilter.Location = new Point(576, 8);
            btCloseFilter.Margin = new Padding(6, 3, 3, 3);
            btCloseFilter.Name = "btCloseFilter";
            btCloseFilter.Size = new Size(10, 10);
            btCloseFilter.TabIndex = 8;
            btCloseFilter.TabStop = false;
            btCloseFilter.Visible = false;
            btCloseFilter.MouseEnter += btCloseFilter_MouseEnter;
            btCloseFilter.MouseLeave += btCloseFilter_MouseLeave;
            // 
            // Border2
            // 
            Border2.Anchor = AnchorStyles.Left;
            Border2.AutoSize = true;
            Border2.BorderStyle = BorderStyle.Fixed3D;
            Border2.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, 204);
            Border2.Location = new Point(565, 0);
            Border2.Margin = new Padding(6, 0, 3, 0);
            Border2.Name = "Border2";
            Border2.Size = new Size(2, 26);
            Border2.TabIndex = 7;
            Border2.Visible = false;
            // 
            // FilterPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tlpMain);
            Name = "FilterPanel";
            Size = new Size(592, 32);
            Paint += FilterPanel_Paint;
            ((ISupportInitialize)LoadingCircle).EndInit();
            FilterText.ResumeLayout(false);
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            ((ISupportInitialize)btCloseFilter).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
