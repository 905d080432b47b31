namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Status bar message: text and progress (-1: none, -3: unchanged, -4: one step, -5: marquee) of a workspace.
    /// </summary>
    public class UGStatusInfo
    {
        public UGStatusInfo(StatusMessagePriority priority, int progressValue, int progressRange, string text,
            bool injection = false, int id = 0, bool stopButtonVisible = true)
        {
            Priority = priority;
            ProgressValue = progressValue;
            ProgressRange = progressRange;
            Text = text;
            Injection = injection;
            WorkspaceId = id;
        }

        public StatusMessagePriority Priority { get; set; }

        public int ProgressValue { get; set; }

        public int ProgressRange { get; set; }

        public string Text { get; set; }

        public bool Injection { get; set; }

        public int WorkspaceId { get; set; }
    }
}
