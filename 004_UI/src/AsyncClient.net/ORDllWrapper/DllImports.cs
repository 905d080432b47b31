using System;
using System.Runtime.InteropServices;

namespace ORDllWrapper
{
    /// <summary>
    /// Loads the native recovery libraries.
    /// </summary>
    public static class DllImports
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
