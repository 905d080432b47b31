// Stand-in for TAFactory.IconPack.IconHelper/IconFlags: there is no shell icon store here, so a file icon is drawn for the file's extension.
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace TAFactory.IconPack
{
    [Flags]
    public enum IconFlags
    {
        Icon = 0x100
    }

    public static class IconHelper
    {
        private static readonly Color[] Colors = { Color.SteelBlue, Color.SeaGreen, Color.Firebrick, Color.DarkOrange, Color.MediumPurple, Color.Teal, Color.SlateGray };

        public static Icon GetAssociatedFileIcon(string fileName, IconFlags flags, bool smallIcon)
        {
            int size = smallIcon ? 16 : 32;
            string extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToUpperInvariant();
            using (Bitmap bitmap = new Bitmap(size, size))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    int width = size * 3 / 4;
                    int x = (size - width) / 2;
                    int fold = size / 4;
                    Point[] page = { new Point(x, 0), new Point(x + width - fold, 0), new Point(x + width - 1, fold), new Point(x + width - 1, size - 1), new Point(x, size - 1) };
                    g.FillPolygon(Brushes.White, page);
                    g.DrawPolygon(Pens.Gray, page);
                    g.DrawLines(Pens.Gray, new[] { new Point(x + width - fold, 0), new Point(x + width - fold, fold), new Point(x + width - 1, fold) });
                    if (extension.Length > 0)
                    {
                        Rectangle band = new Rectangle(0, size / 2, size, size * 3 / 8);
                        using (Brush brush = new SolidBrush(Colors[extension.Sum(c => c) % Colors.Length]))
                        using (Font font = new Font(FontFamily.GenericSansSerif, band.Height * 0.7f, FontStyle.Bold, GraphicsUnit.Pixel))
                        using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        {
                            g.FillRectangle(brush, band);
                            g.DrawString(new string(extension.Take(3).ToArray()), font, Brushes.White, band, format);
                        }
                    }
                }
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }

        public static bool DestroyIcon(IntPtr handle)
        {
            return handle != IntPtr.Zero;
        }
    }
}
