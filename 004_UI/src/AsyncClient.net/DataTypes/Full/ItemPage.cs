using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class ItemPage
    {
        public ObjId Id { get; set; }
        public uint PageNum { get; set; }
        public uint ItemsQnt { get; set; }
        public bool HaveNext { get; set; }
        public bool HavePrev { get; set; }
        public ObjectSourcesTypes ObjectSource { get; set; }
    }
}
