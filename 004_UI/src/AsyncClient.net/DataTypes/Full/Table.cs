using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class Table
    {
        public Table()
        {
            Columns = new List<string>();
            Data = new List<List<string>>();
        }

        public List<string> Columns { get; set; }
        public List<List<string>> Data { get; set; }
    }
}
