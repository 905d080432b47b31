namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// State of the controller. Callers spell the idle state several ways
    /// (the declaration order makes ST_NONE the name of the value).
    /// </summary>
    public enum State
    {
        ST_IDLING = ST_NONE,
        ST_STARTED = ST_NONE,
        Idle = ST_NONE,
        Closed = ST_NONE,
        ItemSelected = ST_NONE,
        ST_NONE = 0,
        ST_PARSING,
        ST_SAVING,
        ST_PARSINGSAVING,
        ST_WAITING,
        ST_WORK
    }
}
