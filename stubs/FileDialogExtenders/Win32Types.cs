// Stand-in for FileDialogExtenders' Win32Types (NativeMethods, RECT, POINT, FolderViewMode), answered from the managed controls behind the handles.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Win32Types
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public uint Width
        {
            get { return (uint)Math.Abs(right - left); }
        }

        public uint Height
        {
            get { return (uint)Math.Abs(bottom - top); }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    public enum FolderViewMode
    {
        Details = 4
    }

    public static class NativeMethods
    {
        public static bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            Rectangle bounds = control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
            rect = new RECT { left = bounds.Left, top = bounds.Top, right = bounds.Right, bottom = bounds.Bottom };
            return true;
        }

        public static bool ScreenToClient(IntPtr hWnd, ref POINT point)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            Point client = control.PointToClient(new Point(point.x, point.y));
            point.x = client.X;
            point.y = client.Y;
            return true;
        }

        public static bool DestroyIcon(IntPtr hIcon)
        {
            return hIcon != IntPtr.Zero;
        }
    }
}
