using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class ProgressEx
    {
        public string Action { get; set; }
        public int Percent { get; set; }
        public uint ReadAverage { get; set; }
        public List<ReportRow> Report { get; set; }
    }
}
