using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class ObjectInfo
    {
        private ObjId _objId;

        public ObjectInfo()
        {
            base_id = new BaseId();
            obj_id = new ObjId();
        }

        /// <summary>
        /// The object's id; setting it also gives the base id its values.
        /// </summary>
        public ObjId obj_id
        {
            get { return _objId; }
            set
            {
                _objId = value;
                if (value != null)
                {
                    base_id.Id = value.Id;
                    base_id.SubId = value.SubId;
                    base_id.RootId = value.RootId;
                    base_id.Type = value.Type;
                }
            }
        }

        /// <summary>
        /// The base id: the object's own id unless the source sets it apart.
        /// </summary>
        public BaseId base_id { get; private set; }

        public ulong Id
        {
            get { return obj_id.Id; }
            set { obj_id.Id = base_id.Id = value; }
        }

        public ulong SubId
        {
            get { return obj_id.SubId; }
            set { obj_id.SubId = base_id.SubId = value; }
        }

        public ulong RootId
        {
            get { return obj_id.RootId; }
            set { obj_id.RootId = base_id.RootId = value; }
        }

        public uint Type
        {
            get { return obj_id.Type; }
            set { obj_id.Type = base_id.Type = value; }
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
