// Stand-in for SourceGrid2.Grid: a grid of cells drawn, focused, selected and scrolled in managed WinForms code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;

namespace SourceGrid2
{
    public class Grid : Control
    {
        private ICell[,] _cells = new ICell[0, 0];
        private readonly List<int> _rowHeights = new List<int>();
        private readonly List<int> _colWidths = new List<int>();
        private readonly List<int> _naturalWidths = new List<int>();
        private readonly ToolTip _toolTip = new ToolTip();
        private Position _focus;
        private ICell _mouseCell;
        private MouseEventArgs _lastMouseDown;
        private VScrollBar _vScrollBar;
        private int _lastScrollValue;

        public Grid()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            Selection = new Selection(this);
            Rows = new RowInfoCollection(this);
            AutoSizeMinHeight = 10;
            AutoSizeMinWidth = 10;
            SpecialKeys = GridSpecialKeys.Ctrl_C | GridSpecialKeys.Arrows | GridSpecialKeys.Enter;
            BackColor = SystemColors.Window;
        }

        public event EventHandler<PositionCancelEventArgs> CellGotFocus;
        public event EventHandler<ScrollPositionChangedEventArgs> VScrollPositionChanged;

        public Selection Selection { get; }
        public RowInfoCollection Rows { get; }
        public int AutoSizeMinHeight { get; set; }
        public int AutoSizeMinWidth { get; set; }
        public bool AutoStretchColumnsToFitWidth { get; set; }
        public bool AutoStretchRowsToFitHeight { get; set; }
        public ContextMenuStyle ContextMenuStyle { get; set; }
        public bool CustomSort { get; set; }
        public FocusStyle FocusStyle { get; set; }
        public bool GridToolTipActive { get; set; }
        public GridSpecialKeys SpecialKeys { get; set; }
        public bool ChangeHScrollPosWhenCellFocused { get; set; }

        public bool VScrollHidden { get; set; }

        public VScrollBar VScrollBar
        {
            get { return _vScrollBar; }
        }

        public int RowsCount
        {
            get { return _cells.GetLength(0); }
        }

        public int ColumnsCount
        {
            get { return _cells.GetLength(1); }
        }

        public int CellsRows
        {
            get { return RowsCount; }
        }

        public int CellsCols
        {
            get { return ColumnsCount; }
        }

        public ICell FocusCell
        {
            get { return _focus == null ? null : this[_focus.Row, _focus.Column]; }
        }

        public ICell MouseCell
        {
            get { return _mouseCell; }
        }

        public ICell this[int row, int column]
        {
            get { return row >= 0 && row < RowsCount && column >= 0 && column < ColumnsCount ? _cells[row, column] : null; }
            set
            {
                _cells[row, column] = value;
                (value as Cell)?.BindToGrid(this);
                Invalidate();
            }
        }

        public void Redim(int rows, int columns)
        {
            ICell[,] cells = new ICell[rows, columns];
            for (int r = 0; r < Math.Min(rows, RowsCount); r++)
            {
                for (int c = 0; c < Math.Min(columns, ColumnsCount); c++)
                {
                    cells[r, c] = _cells[r, c];
                }
            }
            _cells = cells;
            Resize(_rowHeights, rows, AutoSizeMinHeight);
            Resize(_colWidths, columns, Math.Max(AutoSizeMinWidth, 50));
            Resize(_naturalWidths, columns, Math.Max(AutoSizeMinWidth, 50));
            if (_focus != null && !IsValid(_focus))
            {
                _focus = null;
            }
            Selection.Trim();
            UpdateScrollBar();
            Invalidate();
        }

        public void AutoSizeAll()
        {
            using (Graphics g = CreateGraphics())
            {
                for (int c = 0; c < ColumnsCount; c++)
                {
                    int width = AutoSizeMinWidth;
                    for (int r = 0; r < RowsCount; r++)
                    {
                        if (_cells[r, c] != null)
                        {
                            width = Math.Max(width, _cells[r, c].VisualModel.Measure(g, _cells[r, c].DisplayText, Font).Width);
                        }
                    }
                    _colWidths[c] = _naturalWidths[c] = width;
                }
                for (int r = 0; r < RowsCount; r++)
                {
                    int height = AutoSizeMinHeight;
                    for (int c = 0; c < ColumnsCount; c++)
                    {
                        if (_cells[r, c] != null)
                        {
                            height = Math.Max(height, _cells[r, c].VisualModel.Measure(g, _cells[r, c].DisplayText, Font).Height);
                        }
                    }
                    _rowHeights[r] = height;
                }
            }
            UpdateScrollBar();
            Invalidate();
        }

        public void StretchColumnsToFitWidth()
        {
            int total = _naturalWidths.Sum();
            int extra = CellAreaWidth - total;
            for (int c = 0; c < ColumnsCount; c++)
            {
                _colWidths[c] = _naturalWidths[c] + (extra > 0 ? extra / ColumnsCount + (c == ColumnsCount - 1 ? extra % ColumnsCount : 0) : 0);
            }
            Invalidate();
        }

        public Position PositionAtPoint(Point point)
        {
            int y = -ScrollOffset;
            for (int r = 0; r < RowsCount; r++)
            {
                if (point.Y >= y && point.Y < y + _rowHeights[r])
                {
                    int x = 0;
                    for (int c = 0; c < ColumnsCount; c++)
                    {
                        if (point.X >= x && point.X < x + _colWidths[c])
                        {
                            return new Position(r, c);
                        }
                        x += _colWidths[c];
                    }
                    return null;
                }
                y += _rowHeights[r];
            }
            return null;
        }

        public bool SetFocusCell(Position position)
        {
            ICell cell = position == null ? null : this[position.Row, position.Column];
            if (cell == null)
            {
                _focus = null;
                ContextMenu = null;
                Invalidate();
                return position == null;
            }
            if (position.Equals(_focus))
            {
                return true;
            }
            PositionCancelEventArgs args = new PositionCancelEventArgs(position, cell);
            CellGotFocus?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            _focus = position;
            Selection.Clear();
            Selection.Add(position);
            UpdateContextMenu(cell as Cell);
            EnsureVisible(position);
            return true;
        }

        public void SetFocusOnCells()
        {
            Focus();
            if (_focus != null)
            {
                Selection.Add(_focus);
            }
        }

        public void InvalidateCells()
        {
            Invalidate();
        }

        internal bool IsValid(Position position)
        {
            return position.Row >= 0 && position.Row < RowsCount && position.Column >= 0 && position.Column < ColumnsCount;
        }

        private int ScrollOffset
        {
            get { return _vScrollBar == null ? 0 : _vScrollBar.Value; }
        }

        private int CellAreaWidth
        {
            get { return ClientSize.Width - (_vScrollBar != null && _vScrollBar.Visible ? _vScrollBar.Width : 0); }
        }

        private static void Resize(List<int> sizes, int count, int size)
        {
            if (sizes.Count > count)
            {
                sizes.RemoveRange(count, sizes.Count - count);
            }
            while (sizes.Count < count)
            {
                sizes.Add(size);
            }
        }

        private void UpdateScrollBar()
        {
            int total = _rowHeights.Sum();
            int view = ClientSize.Height;
            if (total > view && view > 0)
            {
                if (_vScrollBar == null)
                {
                    _vScrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = !VScrollHidden, TabStop = false };
                    _vScrollBar.ValueChanged += VScrollBarValueChanged;
                    Controls.Add(_vScrollBar);
                }
                _vScrollBar.Maximum = total;
                _vScrollBar.LargeChange = view;
                _vScrollBar.SmallChange = Math.Max(1, AutoSizeMinHeight);
                if (_vScrollBar.Value > total - view)
                {
                    _vScrollBar.Value = total - view;
                }
            }
            else if (_vScrollBar != null)
            {
                Controls.Remove(_vScrollBar);
                _vScrollBar.Dispose();
                _vScrollBar = null;
                _lastScrollValue = 0;
            }
        }

        private void VScrollBarValueChanged(object sender, EventArgs e)
        {
            int oldValue = _lastScrollValue;
            _lastScrollValue = _vScrollBar.Value;
            Invalidate();
            VScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs(_lastScrollValue, oldValue));
        }

        private void ScrollTo(int value)
        {
            if (_vScrollBar != null)
            {
                _vScrollBar.Value = Math.Max(0, Math.Min(value, _vScrollBar.Maximum - _vScrollBar.LargeChange + 1));
            }
        }

        private void EnsureVisible(Position position)
        {
            int top = _rowHeights.Take(position.Row).Sum();
            if (top < ScrollOffset)
            {
                ScrollTo(top);
            }
            else if (top + _rowHeights[position.Row] > ScrollOffset + ClientSize.Height)
            {
                ScrollTo(top + _rowHeights[position.Row] - ClientSize.Height);
            }
        }

        private void UpdateContextMenu(Cell cell)
        {
            if ((ContextMenuStyle & ContextMenuStyle.CellContextMenu) == 0 || cell == null || cell.ContextMenuItems == null || cell.ContextMenuItems.Count == 0)
            {
                ContextMenu = null;
                return;
            }
            ContextMenu menu = new ContextMenu();
            foreach (MenuItem item in cell.ContextMenuItems)
            {
                item.Parent?.MenuItems.Remove(item);
                menu.MenuItems.Add(item);
            }
            ContextMenu = menu;
        }

        private void MoveFocus(int rowStep, int columnStep)
        {
            if (_focus == null)
            {
                return;
            }
            for (int r = _focus.Row + rowStep, c = _focus.Column + columnStep; IsValid(new Position(r, c)); r += rowStep, c += columnStep)
            {
                if (_cells[r, c] != null)
                {
                    SetFocusCell(new Position(r, c));
                    return;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = -ScrollOffset;
            for (int r = 0; r < RowsCount && y < ClientSize.Height; r++)
            {
                if (y + _rowHeights[r] > 0)
                {
                    int x = 0;
                    for (int c = 0; c < ColumnsCount; c++)
                    {
                        ICell cell = _cells[r, c];
                        if (cell != null)
                        {
                            Position position = new Position(r, c);
                            cell.VisualModel.Draw(e.Graphics, new Rectangle(x, y, _colWidths[c], _rowHeights[r]), cell.DisplayText, Font,
                                Selection.Contains(position), position.Equals(_focus) && Focused);
                        }
                        x += _colWidths[c];
                    }
                }
                y += _rowHeights[r];
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
            if (AutoStretchColumnsToFitWidth)
            {
                StretchColumnsToFitWidth();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _lastMouseDown = e;
            base.OnMouseDown(e);
            Focus();
            Position position = PositionAtPoint(e.Location);
            _mouseCell = position == null ? null : this[position.Row, position.Column];
            if (position != null && (e.Button == MouseButtons.Left || !Selection.Contains(position)))
            {
                SetFocusCell(position);
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e as MouseEventArgs ?? _lastMouseDown ?? e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Position position = PositionAtPoint(e.Location);
            ICell cell = position == null ? null : this[position.Row, position.Column];
            if (cell != _mouseCell)
            {
                _mouseCell = cell;
                if (GridToolTipActive)
                {
                    _toolTip.SetToolTip(this, (cell as Cell)?.ToolTipText);
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseCell = null;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTo(ScrollOffset - e.Delta / 120 * 3 * Math.Max(1, AutoSizeMinHeight));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return (SpecialKeys & GridSpecialKeys.Arrows) != 0 || base.IsInputKey(keyData);
                case Keys.Enter:
                    return (SpecialKeys & GridSpecialKeys.Enter) != 0 || base.IsInputKey(keyData);
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            if ((SpecialKeys & GridSpecialKeys.Arrows) != 0 && e.Modifiers == Keys.None)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up: MoveFocus(-1, 0); break;
                    case Keys.Down: MoveFocus(1, 0); break;
                    case Keys.Left: MoveFocus(0, -1); break;
                    case Keys.Right: MoveFocus(0, 1); break;
                }
            }
            if ((SpecialKeys & GridSpecialKeys.Ctrl_C) != 0 && e.KeyData == (Keys.Control | Keys.C) && Selection.Count > 0)
            {
                Clipboard.SetText(string.Join(Environment.NewLine, Selection.GetCells().OfType<ICell>().Select(c => c.DisplayText)));
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            Invalidate();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
