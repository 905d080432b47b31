// Stand-in for MyVisualStyleApp's uxtheme helpers (NativeMethods, RECT): this system has no uxtheme, so no theme is active or opened.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MyVisualStyleApp
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(Rectangle rectangle)
        {
            Left = rectangle.Left;
            Top = rectangle.Top;
            Right = rectangle.Right;
            Bottom = rectangle.Bottom;
        }
    }

    public static class NativeMethods
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        public static int IsThemeActive()
        {
            return 0;
        }

        public static IntPtr OpenThemeData(IntPtr hwnd, string classList)
        {
            return IntPtr.Zero;
        }

        public static int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref RECT rect, ref RECT clipRect)
        {
            return E_FAIL;
        }
    }
}
