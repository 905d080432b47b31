using System;

namespace Microsoft.API
{
    [Flags]
    public enum SHGetFileInfoFlags : uint
    {
        LargeIcon = 0x000000000,
        SmallIcon = 0x000000001,
        Icon = 0x000000100,
        DisplayName = 0x000000200,
        TypeName = 0x000000400,
        SHGFI_TYPENAME = TypeName
    }
}
