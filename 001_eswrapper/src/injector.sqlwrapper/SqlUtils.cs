using System.Collections.Generic;
using Microsoft.Win32;

namespace injector.sqlwrapper
{
    /// <summary>
    /// The SQL Server instances installed on this machine, as the machine registers them
    /// </summary>
    public static class SqlUtils
    {
        public static List<string> GetLocalSqlServerInstanceNames()
        {
            List<string> result = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                string[] names = key == null ? null : key.GetValue("InstalledInstances") as string[];
                if (names != null)
                {
                    result.AddRange(names);
                }
            }
            return result;
        }
    }
}
