namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Counts of the checked tree elements shown in the status bar.
    /// </summary>
    public class CheckedElementsCnt
    {
        public int CheckedNodes { get; set; }

        public int CheckedItemes { get; set; }

        public int CheckedMailboxes { get; set; }

        public int CheckedFolders { get; set; }

        public int ThirdstateMailboxes { get; set; }

        public int CheckObjects { get; set; }

        public bool IsEmpty
        {
            get
            {
                return CheckedNodes == 0 && CheckedItemes == 0 && CheckedMailboxes == 0 && CheckedFolders == 0 &&
                       ThirdstateMailboxes == 0 && CheckObjects == 0;
            }
        }
    }
}
