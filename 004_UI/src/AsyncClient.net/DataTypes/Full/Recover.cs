using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class Recover
    {
        public Recover()
        {
            Items = new List<ObjId>();
            ExcludeItems = new List<ObjId>();
        }

        public string Fname { get; set; }
        public List<ObjId> Items { get; set; }
        public List<ObjId> ExcludeItems { get; set; }
        public byte[] Additional { get; set; }
    }
}
