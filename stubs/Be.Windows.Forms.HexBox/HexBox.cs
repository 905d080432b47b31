// Stand-in for Be.Windows.Forms.HexBox: shows the bytes of an IByteProvider as offsets, hex and text; scrolls and selects.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Be.Windows.Forms
{
    public class HexBox : Control
    {
        private const TextFormatFlags DrawFlags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
        private readonly VScrollBar _vScrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false, TabStop = false };
        private IByteProvider _byteProvider;
        private HexCasing _hexCasing;
        private int _bytesPerLine = 16;
        private int _charWidth = 8;
        private long _selectionAnchor = -1;
        private long _selectionStart = -1;
        private long _selectionLength;

        public HexBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            LineInfoForeColor = SystemColors.GrayText;
            ShadowSelectionColor = Color.FromArgb(100, 60, 188, 255);
            _vScrollBar.ValueChanged += (sender, e) => Invalidate();
            Controls.Add(_vScrollBar);
        }

        public IByteProvider ByteProvider
        {
            get { return _byteProvider; }
            set
            {
                _byteProvider = value;
                _selectionAnchor = _selectionStart = -1;
                _selectionLength = 0;
                _vScrollBar.Value = 0;
                UpdatePositions();
            }
        }

        public HexCasing HexCasing
        {
            get { return _hexCasing; }
            set
            {
                _hexCasing = value;
                Invalidate();
            }
        }

        public bool LineInfoVisible { get; set; }
        public bool StringViewVisible { get; set; }
        public bool VScrollBarVisible { get; set; }
        public bool ReadOnly { get; set; }
        public Color LineInfoForeColor { get; set; }
        public Color ShadowSelectionColor { get; set; }

        public void UpdatePositions()
        {
            _charWidth = Math.Max(1, TextRenderer.MeasureText("0000000000", Font, Size.Empty, DrawFlags).Width / 10);
            int width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth - HexLeft - _charWidth;
            _bytesPerLine = Math.Max(1, width / (_charWidth * (StringViewVisible ? 4 : 3)));
            long lines = LineCount;
            int visibleLines = VisibleLines;
            _vScrollBar.Visible = VScrollBarVisible && lines > visibleLines;
            if (_vScrollBar.Visible)
            {
                _vScrollBar.Maximum = (int)Math.Max(0, lines - 1);
                _vScrollBar.LargeChange = Math.Max(1, visibleLines);
                _vScrollBar.Value = Math.Min(_vScrollBar.Value, Math.Max(0, _vScrollBar.Maximum - _vScrollBar.LargeChange + 1));
            }
            else
            {
                _vScrollBar.Value = 0;
            }
            Invalidate();
        }

        private long Length
        {
            get { return _byteProvider == null ? 0 : _byteProvider.Length; }
        }

        private long LineCount
        {
            get { return (Length + _bytesPerLine - 1) / _bytesPerLine; }
        }

        private int VisibleLines
        {
            get { return Math.Max(1, ClientSize.Height / Font.Height); }
        }

        private int HexLeft
        {
            get { return 4 + (LineInfoVisible ? 10 * _charWidth : 0); }
        }

        private int StringLeft
        {
            get { return HexLeft + (_bytesPerLine * 3 + 1) * _charWidth; }
        }

        private BytePositionInfo GetBytePositionInfo(Point p)
        {
            long line = _vScrollBar.Value + Math.Max(0, p.Y) / Font.Height;
            int column;
            int characterPosition = 0;
            if (StringViewVisible && p.X >= StringLeft)
            {
                column = (p.X - StringLeft) / _charWidth;
            }
            else
            {
                int x = Math.Max(0, p.X - HexLeft);
                column = x / (3 * _charWidth);
                characterPosition = x % (3 * _charWidth) < _charWidth ? 0 : 1;
            }
            long index = line * _bytesPerLine + Math.Min(column, _bytesPerLine - 1);
            return new BytePositionInfo(Math.Max(0, Math.Min(index, Length - 1)), characterPosition);
        }

        private void SelectByte(long index, bool extend)
        {
            if (Length == 0)
            {
                return;
            }
            index = Math.Max(0, Math.Min(index, Length - 1));
            if (!extend || _selectionAnchor < 0)
            {
                _selectionAnchor = index;
            }
            _selectionStart = Math.Min(_selectionAnchor, index);
            _selectionLength = Math.Abs(index - _selectionAnchor) + 1;
            long line = index / _bytesPerLine;
            if (_vScrollBar.Visible && line < _vScrollBar.Value)
            {
                _vScrollBar.Value = (int)line;
            }
            else if (_vScrollBar.Visible && line >= _vScrollBar.Value + VisibleLines)
            {
                _vScrollBar.Value = (int)Math.Min(line - VisibleLines + 1, _vScrollBar.Maximum - _vScrollBar.LargeChange + 1);
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_byteProvider == null)
            {
                return;
            }
            string format = HexCasing == HexCasing.Lower ? "x2" : "X2";
            Color selectionBack = Focused ? SystemColors.Highlight : ShadowSelectionColor;
            Color selectionFore = Focused ? SystemColors.HighlightText : ForeColor;
            int lineHeight = Font.Height;
            for (int i = 0; i <= VisibleLines; i++)
            {
                long line = _vScrollBar.Value + i;
                long first = line * _bytesPerLine;
                if (first >= Length)
                {
                    break;
                }
                int y = i * lineHeight;
                if (LineInfoVisible)
                {
                    TextRenderer.DrawText(e.Graphics, first.ToString(HexCasing == HexCasing.Lower ? "x8" : "X8"), Font, new Point(4, y), LineInfoForeColor, DrawFlags);
                }
                for (int b = 0; b < _bytesPerLine && first + b < Length; b++)
                {
                    long index = first + b;
                    byte value = _byteProvider.ReadByte(index);
                    bool selected = index >= _selectionStart && index < _selectionStart + _selectionLength;
                    Rectangle hexRect = new Rectangle(HexLeft + b * 3 * _charWidth, y, 2 * _charWidth, lineHeight);
                    Rectangle charRect = new Rectangle(StringLeft + b * _charWidth, y, _charWidth, lineHeight);
                    if (selected)
                    {
                        using (Brush brush = new SolidBrush(selectionBack))
                        {
                            e.Graphics.FillRectangle(brush, hexRect);
                            if (StringViewVisible)
                            {
                                e.Graphics.FillRectangle(brush, charRect);
                            }
                        }
                    }
                    Color fore = selected ? selectionFore : ForeColor;
                    TextRenderer.DrawText(e.Graphics, value.ToString(format), Font, hexRect.Location, fore, DrawFlags);
                    if (StringViewVisible)
                    {
                        char c = value >= 0x20 && value < 0x7F ? (char)value : '.';
                        TextRenderer.DrawText(e.Graphics, c.ToString(), Font, charRect.Location, fore, DrawFlags);
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdatePositions();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdatePositions();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left)
            {
                SelectByte(GetBytePositionInfo(e.Location).Index, (ModifierKeys & Keys.Shift) != 0);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_vScrollBar.Visible)
            {
                int value = _vScrollBar.Value - e.Delta / 120 * 3;
                _vScrollBar.Value = Math.Max(0, Math.Min(value, _vScrollBar.Maximum - _vScrollBar.LargeChange + 1));
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.PageUp:
                case Keys.PageDown:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            long caret = _selectionStart < 0 ? 0 : _selectionAnchor == _selectionStart ? _selectionStart + _selectionLength - 1 : _selectionStart;
            long step = 0;
            switch (e.KeyCode)
            {
                case Keys.Left: step = -1; break;
                case Keys.Right: step = 1; break;
                case Keys.Up: step = -_bytesPerLine; break;
                case Keys.Down: step = _bytesPerLine; break;
                case Keys.PageUp: step = -_bytesPerLine * (long)VisibleLines; break;
                case Keys.PageDown: step = _bytesPerLine * (long)VisibleLines; break;
            }
            if (step != 0)
            {
                SelectByte(_selectionStart < 0 ? 0 : caret + step, e.Shift);
                e.Handled = true;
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
    }
}
