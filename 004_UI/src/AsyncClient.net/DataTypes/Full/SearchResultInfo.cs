namespace AsyncClient.DataTypes.Full
{
    public class SearchResultInfo : ObjId
    {
    }
}
