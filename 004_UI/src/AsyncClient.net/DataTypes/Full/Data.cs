using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class Data
    {
        public Data()
        {
            Table = new Table();
            Files = new List<FileInfo>();
            AvailableItem = true;
        }

        public string Caption { get; set; }
        public ViewMode Type { get; set; }
        public string StringValue { get; set; }
        public byte[] ByteValue { get; set; }
        public Table Table { get; set; }
        public List<FileInfo> Files { get; set; }
        public bool AvailableItem { get; set; }
        public bool UserOptionsIsLoaded { get; set; }
    }
}
