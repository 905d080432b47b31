using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class FileInfo
    {
        public string Name { get; set; }
        public byte[] Body { get; set; }
        public int Size { get; set; }
        public IconID Icon { get; set; }
        public byte AType { get; set; }
    }
}
