namespace AsyncClient.DataTypes.Full
{
    public struct ItemId
    {
        public ItemId(ulong id, ulong subId, ulong rootId, ulong parentId, ulong parentRootId)
        {
            Id = id;
            SubId = subId;
            RootId = rootId;
            ParentId = parentId;
            ParentRootId = parentRootId;
        }

        public ulong Id;
        public ulong SubId;
        public ulong RootId;
        public ulong ParentId;
        public ulong ParentRootId;

        public static bool operator ==(ItemId a, ItemId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ItemId a, ItemId b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ItemId))
                return false;
            var other = (ItemId)obj;
            return other.Id == Id && other.SubId == SubId && other.RootId == RootId && other.ParentId == ParentId && other.ParentRootId == ParentRootId;
        }

        public override int GetHashCode()
        {
            return (Id ^ (SubId << 16) ^ (RootId << 32) ^ (ParentId << 8) ^ (ParentRootId << 40)).GetHashCode();
        }
    }
}
