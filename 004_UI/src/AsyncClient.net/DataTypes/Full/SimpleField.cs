namespace AsyncClient.DataTypes.Full
{
    public class SimpleField : Field
    {
    }
}
