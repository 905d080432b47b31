using System;
using System.Runtime.InteropServices;
using LordaRio.ServiceClasses;
using ORDllWrapper;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Checks that a native library of the product loads (the file and the libraries it needs are there).
    /// </summary>
    public class DependencyChecker
    {
        public bool CheckDllDependencies(string dllName)
        {
            if (string.IsNullOrEmpty(dllName))
            {
                Logger.Log(LogType.Error, "[DependencyChecker]No product library to check.");
                Utils.ShowError(Resources.Errors.ProductDllNotFoundMessage, UGStartup.RunMode);
                return false;
            }
            IntPtr module = DllImports.LoadLibrary(dllName);
            if (module == IntPtr.Zero)
            {
                Logger.Log(LogType.Error, string.Format("[DependencyChecker]{0} does not load, error {1}.", dllName, Marshal.GetLastWin32Error()));
                Utils.ShowError(string.Format(Resources.Errors.DllNotFoundMessageMask, dllName), UGStartup.RunMode);
                return false;
            }
            DllImports.FreeLibrary(module);
            return true;
        }
    }
}
