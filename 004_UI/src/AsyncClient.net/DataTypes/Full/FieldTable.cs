using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class FieldTable
    {
        public FieldTable()
        {
            Rows = new List<List<SimpleField>>();
        }

        public List<List<SimpleField>> Rows { get; set; }
    }
}
