namespace LordaRio.UI.Common
{
    /// <summary>
    /// Demo state by the time left since the build was signed.
    /// </summary>
    public enum DemoModes
    {
        None = 0,
        DemoNone = None,
        Green = 1,
        Yellow = 2,
        Red = 3
    }
}
