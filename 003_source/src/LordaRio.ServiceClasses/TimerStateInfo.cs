namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Command to the status bar timer.
    /// </summary>
    public enum TimerStateInfo
    {
        ST_START,
        ST_PAUSE
    }
}
