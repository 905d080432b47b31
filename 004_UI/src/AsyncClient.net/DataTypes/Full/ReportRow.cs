namespace AsyncClient.DataTypes.Full
{
    public class ReportRow
    {
        public string Description { get; set; }
        public string XmlPath { get; set; }
        public uint Number { get; set; }
    }
}
