using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class ItemInfo
    {
        public ItemInfo()
        {
            Description = new ObjectInfo();
            Data = new List<Field>();
        }

        public ObjectInfo Description { get; set; }
        public List<Field> Data { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
        public ObjectSourcesTypes ObjectSource { get; set; }
        public int SearchId { get; set; }
        public string ToolTipText { get; set; }
    }
}
