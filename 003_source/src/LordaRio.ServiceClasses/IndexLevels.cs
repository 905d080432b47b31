namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Depth of the real-time search index.
    /// </summary>
    public enum IndexLevels
    {
    }
}
