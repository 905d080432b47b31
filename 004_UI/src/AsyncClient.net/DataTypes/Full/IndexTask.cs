using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class IndexTask
    {
        public List<ObjId> Id { get; set; }
        public int SearchId { get; set; }
        public int IndexLevel { get; set; }
    }
}
