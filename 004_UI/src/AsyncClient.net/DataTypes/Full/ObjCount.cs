namespace AsyncClient.DataTypes.Full
{
    public class ObjCount
    {
        public ObjId ObjId { get; set; }
        public long Count { get; set; }
    }
}
