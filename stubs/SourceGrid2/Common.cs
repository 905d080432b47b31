// Stand-in for SourceGrid2.VisualModels.Common: colours, borders and image of a cell, and its drawing.
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid2.VisualModels
{
    public class Common
    {
        public Common(bool readOnly)
        {
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            FocusBackColor = SystemColors.Highlight;
            FocusForeColor = SystemColors.HighlightText;
            Border = SelectionBorder = FocusBorder = RectangleBorder.NoBorder;
        }

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color FocusBackColor { get; set; }
        public Color FocusForeColor { get; set; }
        public RectangleBorder Border { get; set; }
        public RectangleBorder SelectionBorder { get; set; }
        public RectangleBorder FocusBorder { get; set; }
        public Image Image { get; set; }

        internal Size Measure(Graphics g, string text, Font font)
        {
            Size size = TextRenderer.MeasureText(g, text, font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            if (Image != null)
            {
                size = new Size(size.Width + Image.Width + 2, System.Math.Max(size.Height, Image.Height));
            }
            return new Size(size.Width + 6, size.Height + 4);
        }

        internal void Draw(Graphics g, Rectangle rect, string text, Font font, bool selected, bool focused)
        {
            Color back = selected ? FocusBackColor : BackColor;
            if (back.A > 0)
            {
                using (Brush brush = new SolidBrush(back))
                {
                    g.FillRectangle(brush, rect);
                }
            }
            int x = rect.X + 2;
            if (Image != null)
            {
                g.DrawImage(Image, x, rect.Y + (rect.Height - Image.Height) / 2, Image.Width, Image.Height);
                x += Image.Width + 2;
            }
            TextRenderer.DrawText(g, text, font, new Rectangle(x, rect.Y, rect.Right - x, rect.Height), selected ? FocusForeColor : ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            RectangleBorder border = focused ? FocusBorder : selected ? SelectionBorder : Border;
            if (border.Width > 0)
            {
                using (Pen pen = new Pen(border.Color, border.Width))
                {
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - border.Width, rect.Height - border.Width);
                }
            }
        }
    }
}
