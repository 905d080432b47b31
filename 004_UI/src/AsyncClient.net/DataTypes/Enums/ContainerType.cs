namespace AsyncClient.DataTypes.Enums
{
    public enum ContainerType
    {
    }
}
