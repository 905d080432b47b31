namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Edge of the screen the task bar is on.
    /// </summary>
    public enum TaskBarLocation
    {
        Bottom,
        Top,
        Left,
        Right
    }
}
