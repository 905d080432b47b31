using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.API
{
    /// <summary>
    /// Windows API functions, messages and structures the program calls.
    /// </summary>
    public static class Win32
    {
        #region Messages and constants

        public const int WM_KEYDOWN = 0x0100;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_HSCROLL = 0x0114;
        public const int WM_VSCROLL = 0x0115;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_HOTKEY = 0x0312;
        public const int WM_THEMECHANGED = 0x031A;
        public const int WM_NCLBUTTONDOWN = 0x00A1;

        public const int VK_PAGEUP = 0x21;
        public const int VK_PAGEDOWN = 0x22;
        public const int VK_END = 0x23;
        public const int VK_LEFT = 0x25;
        public const int VK_RIGHT = 0x27;
        public const int VK_DOWN = 0x28;

        public const int GWL_STYLE = -16;
        public const int WS_HSCROLL = 0x00100000;
        public const int WS_VSCROLL = 0x00200000;

        public const int SB_HORZ = 0;
        public const int SB_VERT = 1;
        private const int SIF_ALL = 0x17;

        public const int LVM_FIRST = 0x1000;
        public const int LVM_GETHEADER = LVM_FIRST + 31;
        public const int LVM_SETITEMCOUNT = LVM_FIRST + 47;
        public const int LVSICF_NOSCROLL = 0x2;

        public const int HDM_FIRST = 0x1200;
        public const int HDM_HITTEST = HDM_FIRST + 6;
        public const int HDM_GETITEM = HDM_FIRST + 11;
        public const int HDM_SETITEM = HDM_FIRST + 12;
        public const int HdiFormat = 0x0004;
        public const int HDF_SORTDOWN = 0x0200;
        public const int HDF_SORTUP = 0x0400;

        public const uint LOCALE_USER_DEFAULT = 0x0400;

        private const int SW_RESTORE = 9;

        public enum ScrollBarDirection
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
            SB_BOTH = 3
        }

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        public struct SCROLLINFO
        {
            public int cbSize;
            public int fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HDITEM
        {
            public int mask;
            public int cxy;
            public IntPtr pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public int fmt;
            public IntPtr lParam;
            public int iImage;
            public int iOrder;
            public uint type;
            public IntPtr pvFilter;
            public uint state;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class HDHITTESTINFO
        {
            public int pt_x;
            public int pt_y;
            public int flags;
            public int iItem;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class OpenFileName
        {
            public int structSize;
            public IntPtr dlgOwner = IntPtr.Zero;
            public IntPtr instance = IntPtr.Zero;
            public string filter;
            public string customFilter;
            public int maxCustFilter;
            public int filterIndex;
            public string file;
            public int maxFile;
            public string fileTitle;
            public int maxFileTitle;
            public string initialDir;
            public string title;
            public int flags;
            public short fileOffset;
            public short fileExtension;
            public string defExt;
            public IntPtr custData = IntPtr.Zero;
            public IntPtr hook = IntPtr.Zero;
            public string templateName;
            public IntPtr reservedPtr = IntPtr.Zero;
            public int reservedInt;
            public int flagsEx;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        #endregion

        #region user32

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, bool wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref TV_HITTESTINFO lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageHDITEM(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageHDHITTESTINFO(IntPtr hWnd, int msg, IntPtr wParam, [In, Out] HDHITTESTINFO lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll")]
        public static extern int GetScrollPos(IntPtr hWnd, int bar);

        [DllImport("user32.dll")]
        public static extern int GetScrollPos(IntPtr hWnd, Orientation bar);

        [DllImport("user32.dll")]
        public static extern int SetScrollPos(IntPtr hWnd, int bar, int pos, bool redraw);

        [DllImport("user32.dll")]
        public static extern int SetScrollPos(IntPtr hWnd, Orientation bar, int pos, bool redraw);

        [DllImport("user32.dll")]
        private static extern bool GetScrollInfo(IntPtr hWnd, int bar, ref SCROLLINFO scrollInfo);

        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, int bar, bool show);

        [DllImport("user32.dll")]
        public static extern bool LockWindowUpdate(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool HideCaret(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int key);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowsHookEx(HookType hookType, HookProc proc, IntPtr module, int threadId);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        #endregion

        #region kernel32, shell32, shlwapi, comdlg32

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetLocaleInfo(uint locale, uint lcType, StringBuilder data, int size);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(string mountPoint, StringBuilder volumeName, int bufferLength);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindFirstVolume(StringBuilder volumeName, int bufferLength);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool FindNextVolume(IntPtr findVolume, StringBuilder volumeName, int bufferLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindVolumeClose(IntPtr findVolume);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO fileInfo, uint fileInfoSize, SHGetFileInfoFlags flags);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern long StrFormatByteSize(long fileSize, StringBuilder buffer, int bufferSize);

        [DllImport("comdlg32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetOpenFileName([In, Out] OpenFileName openFileName);

        #endregion

        #region Helpers

        public static bool GetHScrollInfo(Control control, ref SCROLLINFO scrollInfo)
        {
            return GetScrollInfo(control, SB_HORZ, ref scrollInfo);
        }

        public static bool GetVScrollInfo(Control control, ref SCROLLINFO scrollInfo)
        {
            return GetScrollInfo(control, SB_VERT, ref scrollInfo);
        }

        private static bool GetScrollInfo(Control control, int bar, ref SCROLLINFO scrollInfo)
        {
            scrollInfo.cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
            scrollInfo.fMask = SIF_ALL;
            return GetScrollInfo(control.Handle, bar, ref scrollInfo);
        }

        public static bool IsKeyPushedDown(Keys key)
        {
            return (GetAsyncKeyState((int)key) & 0x8000) != 0;
        }

        public static Point GetCursorPosition()
        {
            POINT point;
            return GetCursorPos(out point) ? new Point(point.X, point.Y) : Point.Empty;
        }

        public static void ShowWindowToFront(IntPtr hWnd)
        {
            ShowWindow(hWnd, SW_RESTORE);
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Brings the window over the one that has the input now.
        /// </summary>
        public static void _ForceForegroundWindow(IntPtr hWnd)
        {
            if (GetForegroundWindow() == hWnd)
            {
                return;
            }
            BringWindowToTop(hWnd);
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Volume GUID path (\\?\Volume{...}\) of the drive the path is on; null when it has none.
        /// </summary>
        public static string GetVolumeNameFromPath(string path)
        {
            var volumeName = new StringBuilder(50);
            return GetVolumeNameForVolumeMountPoint(path, volumeName, volumeName.Capacity) ? volumeName.ToString() : null;
        }

        public static List<string> GetVolumesList()
        {
            var volumes = new List<string>();
            var volumeName = new StringBuilder(50);
            var find = FindFirstVolume(volumeName, volumeName.Capacity);
            if (find == new IntPtr(-1))
            {
                return volumes;
            }
            try
            {
                do
                {
                    volumes.Add(volumeName.ToString());
                } while (FindNextVolume(find, volumeName, volumeName.Capacity));
            }
            finally
            {
                FindVolumeClose(find);
            }
            return volumes;
        }

        #endregion
    }
}
