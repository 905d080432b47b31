namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Values shared with the engine.
    /// </summary>
    public static class Globals
    {
        public const ulong MAX_U64 = ulong.MaxValue;
    }
}
