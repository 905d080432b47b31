// Stand-in for ZetaLongPaths (ZetaLongPaths.Native): the Win32 flag enums its API takes.
using System;

namespace ZetaLongPaths.Native
{
    [Flags]
    public enum FileAccess : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000
    }

    [Flags]
    public enum FileShare : uint
    {
        None = 0,
        Read = 1,
        Write = 2,
        Delete = 4
    }

    public enum CreationDisposition : uint
    {
        CreateNew = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5
    }

    [Flags]
    public enum FileAttributes : uint
    {
    }
}
