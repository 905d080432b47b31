namespace AsyncClient.DataTypes.Full
{
    public class Attachment
    {
    }
}
