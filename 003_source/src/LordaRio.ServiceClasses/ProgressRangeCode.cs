namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Special progress range of a status message.
    /// </summary>
    public enum ProgressRangeCode
    {
        NotChange = -3
    }
}
