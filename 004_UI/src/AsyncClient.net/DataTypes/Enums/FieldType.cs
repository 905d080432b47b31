using System;

namespace AsyncClient.DataTypes.Enums
{
    [Flags]
    public enum FieldType
    {
        Text = 0x1,
        Digit = 0x2,
        Icon = 0x4,
        Time = 0x8,
        FullString = 0x10
    }
}
