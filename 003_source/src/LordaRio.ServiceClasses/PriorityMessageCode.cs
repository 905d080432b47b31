namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Special progress values of a status message.
    /// </summary>
    public enum PriorityMessageCode
    {
        MarqueeMode = -5,
        CrashOccured = -6
    }
}
