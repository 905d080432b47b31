namespace AsyncClient.DataTypes.Enums
{
    public enum RecordType
    {
        RT_TEXT = FieldType.Text,
        RT_SHORT = FieldType.Digit,
        RT_CHAR = FieldType.Icon,
        RT_TIME = FieldType.Time
    }
}
