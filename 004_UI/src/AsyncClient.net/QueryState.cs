namespace AsyncClient
{
    public enum QueryState
    {
        Completed = 0,
        QsComplete = Completed,
        Done = Completed,
        Success = Completed,
        Finalized = Completed,
        qsEOF = Completed,
        Continue = 1,
        Pass = Continue,
        skip = Continue,
        DEAF = Continue,
        InterruptionRequested = 2,
        Cancelled = InterruptionRequested,
        kQueryFailure = 3,
        ReleaseWaiter = 4
    }
}
