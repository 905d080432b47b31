namespace AsyncClient.DataTypes.Full
{
    public class IdSubId
    {
        public IdSubId()
        {
        }

        public IdSubId(ulong id, ulong subId)
        {
            Id = id;
            SubId = subId;
        }

        public ulong Id { get; set; }
        public ulong SubId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as IdSubId;
            return other != null && other.Id == Id && other.SubId == SubId;
        }

        public override int GetHashCode()
        {
            return (Id ^ (SubId << 32)).GetHashCode();
        }
    }
}
