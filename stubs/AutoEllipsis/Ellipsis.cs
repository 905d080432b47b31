// Stand-in for AutoEllipsis' EllipsisFormat and text compacting: cuts a text to a width and ends it with "...".
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoEllipsis
{
    [Flags]
    public enum EllipsisFormat
    {
        None = 0,
        End = 1,
        Word = 8
    }

    internal static class Ellipsis
    {
        private const string EllipsisChars = "...";

        public static string Compact(string text, Font font, int width, EllipsisFormat format)
        {
            if (string.IsNullOrEmpty(text) || (format & EllipsisFormat.End) == 0 || Measure(text, font) <= width)
            {
                return text;
            }
            int low = 0;
            int high = text.Length;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (Measure(text.Substring(0, middle) + EllipsisChars, font) <= width)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            string start = text.Substring(0, low);
            if ((format & EllipsisFormat.Word) != 0)
            {
                int cut = start.LastIndexOfAny(new[] { ' ', '\t', ',', ';', '.', '-' });
                if (cut > 0)
                {
                    start = start.Substring(0, cut);
                }
            }
            return start.TrimEnd() + EllipsisChars;
        }

        private static int Measure(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding).Width;
        }
    }
}
