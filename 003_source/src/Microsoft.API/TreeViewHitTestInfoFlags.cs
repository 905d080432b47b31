using System;

namespace Microsoft.API
{
    [Flags]
    public enum TreeViewHitTestInfoFlags
    {
        Nowhere = 0x0001,
        OnItemIcon = 0x0002,
        OnItemLabel = 0x0004,
        OnItemIndent = 0x0008,
        OnItemButton = 0x0010,
        OnItemRight = 0x0020,
        OnItemStateImage = 0x0040,
        Above = 0x0100,
        Below = 0x0200,
        ToRight = 0x0400,
        ToLeft = 0x0800
    }
}
