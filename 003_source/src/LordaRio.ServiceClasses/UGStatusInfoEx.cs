using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Status of a save or export with its read speed and the report rows of the progress dialog.
    /// </summary>
    public class UGStatusInfoEx : UGStatusInfo
    {
        public UGStatusInfoEx(uint readSpeed, List<ReportRow> report, StatusMessagePriority priority, int progressValue,
            int progressRange, string text, bool injection = false, int workspaceId = 0)
            : base(priority, progressValue, progressRange, text, injection, workspaceId)
        {
            ReadSpeed = readSpeed;
            Report = report;
        }

        public uint ReadSpeed { get; set; }

        public List<ReportRow> Report { get; set; }
    }
}
