using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class FindQuery
    {
        public FindQuery()
        {
            FindIn = new List<ObjId>();
        }

        public List<FindField> FindFields = new List<FindField>();

        public List<ObjId> FindIn { get; set; }
        public bool DateOrder { get; set; }
        public bool FindWholeWords { get; set; }

        public bool IsEmptyQuery
        {
            get { return FindFields.Count == 0; }
        }
    }
}
