using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.API
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TV_HITTESTINFO
    {
        public Point pt;
        public TreeViewHitTestInfoFlags flags;
        public IntPtr hItem;
    }
}
