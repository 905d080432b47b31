using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class Init
    {
        public Init()
        {
            InitParams = new List<InitParam>();
        }

        public string Fname { get; set; }
        public bool InContainer { get; set; }
        public bool OpenExisting { get; set; }
        public bool SilentMode { get; set; }
        public bool FullScan { get; set; }
        public List<InitParam> InitParams { get; set; }
        public int LicenseVersion { get; set; }
        public string WorkDir { get; set; }
    }
}
