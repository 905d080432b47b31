namespace AsyncClient.DataTypes.Full
{
    public class BaseId
    {
        public ulong Id { get; set; }
        public ulong SubId { get; set; }
        public ulong RootId { get; set; }
        public uint Type { get; set; }

        public DataId Key
        {
            get { return new DataId(Id, SubId, RootId); }
        }

        public int IntKey
        {
            get { return Key.GetHashCode(); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as BaseId;
            return other != null && other.Id == Id && other.SubId == SubId && other.RootId == RootId;
        }

        public static bool operator ==(BaseId a, BaseId b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(BaseId a, BaseId b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Id, SubId, RootId);
        }
    }
}
