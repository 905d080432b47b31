namespace AsyncClient.DataTypes.Full
{
    public class Corruption
    {
    }
}
