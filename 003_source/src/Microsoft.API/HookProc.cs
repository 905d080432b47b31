using System;

namespace Microsoft.API
{
    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
}
