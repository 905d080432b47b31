namespace AsyncClient.DataTypes.Full
{
    public class DataId
    {
        public DataId()
        {
        }

        public DataId(ulong id, ulong subId, ulong rootId)
        {
            Id = id;
            SubId = subId;
            RootId = rootId;
        }

        public ulong Id { get; set; }
        public ulong SubId { get; set; }
        public ulong RootId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as DataId;
            return other != null && other.Id == Id && other.SubId == SubId && other.RootId == RootId;
        }

        public override int GetHashCode()
        {
            return (Id ^ (SubId << 16) ^ (RootId << 32)).GetHashCode();
        }
    }
}
