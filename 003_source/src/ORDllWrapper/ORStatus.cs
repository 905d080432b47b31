namespace ORDllWrapper
{
    /// <summary>
    /// Status the recovery engine library returns.
    /// </summary>
    public enum ORStatus
    {
        OR_OK = 0
    }
}
