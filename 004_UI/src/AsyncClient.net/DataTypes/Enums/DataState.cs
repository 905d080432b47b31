using System;

namespace AsyncClient.DataTypes.Enums
{
    [Flags]
    public enum DataState
    {
        DS_GOOD = 0,
        DS_PARENT = 0x1,
        ContentNotLoaded = 0x2,
        Offline = 0x4,
        DF_ITEM_HIDDEN = 0x100
    }
}
