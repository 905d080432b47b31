using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class DataInfo
    {
        public DataInfo()
        {
            Description = new ObjectInfo();
            Views = new List<Data>();
        }

        public ObjectInfo Description { get; set; }
        public List<Data> Views { get; set; }
        public ObjectSourcesTypes ObjectSource { get; set; }
    }
}
