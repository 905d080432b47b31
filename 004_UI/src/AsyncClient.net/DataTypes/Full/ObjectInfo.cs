using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class ObjectInfo
    {
        public ObjectInfo()
        {
            obj_id = new ObjId();
        }

        public ObjId obj_id { get; set; }

        /// <summary>
        /// The base id: a copy of the object's id (what is written into it is not kept).
        /// </summary>
        public BaseId base_id
        {
            get { return new BaseId { Id = obj_id.Id, SubId = obj_id.SubId, RootId = obj_id.RootId, Type = obj_id.Type }; }
        }

        public ulong Id
        {
            get { return obj_id.Id; }
            set { obj_id.Id = value; }
        }

        public ulong SubId
        {
            get { return obj_id.SubId; }
            set { obj_id.SubId = value; }
        }

        public ulong RootId
        {
            get { return obj_id.RootId; }
            set { obj_id.RootId = value; }
        }

        public uint Type
        {
            get { return obj_id.Type; }
            set { obj_id.Type = value; }
        }

        public BaseId Parent
        {
            get { return obj_id.Parent; }
            set { obj_id.Parent = value; }
        }

        public DataId Key
        {
            get { return obj_id.Key; }
        }

        public ItemId FullKey
        {
            get { return obj_id.FullKey; }
        }

        public string Alias { get; set; }
        public DataState DataState { get; set; }
        public int TypeView { get; set; }

        public static implicit operator ObjId(ObjectInfo info)
        {
            return info == null ? null : info.obj_id;
        }
    }
}
