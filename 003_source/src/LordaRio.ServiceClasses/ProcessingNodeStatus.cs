namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// What the temporary node of a tree says.
    /// </summary>
    public enum ProcessingNodeStatus
    {
        Processing = InProgress,
        InProgress = 0,
        Ndr,
        NoMoreMemory,
        ConnectionBreak,
        NoSearchResults,
        Canceled
    }
}
