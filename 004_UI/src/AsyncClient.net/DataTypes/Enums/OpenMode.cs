namespace AsyncClient.DataTypes.Enums
{
    public enum OpenMode
    {
    }
}
