using System;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Command line switches given, in the order the console adds them to its parameter list.
    /// </summary>
    [Flags]
    public enum CmdArgs
    {
        FileMaskPath = 1,
        OutputDir = 1 << 1,
        S = 1 << 2,
        Sflat = 1 << 3,
        RecoverToCommonDir = 1 << 4,
        RunDemo = 1 << 5,
        Pwd = 1 << 6,
        Replace = 1 << 7,
        LogPath = 1 << 8,
        InputFormat = 1 << 9,
        TempDir = 1 << 10,
        Report = 1 << 11,
        Hash = 1 << 12
    }
}
