namespace AsyncClient.DataTypes.Full
{
    public class ProductFeatures
    {
        public bool OpenFile { get; set; }
        public bool SaveFile { get; set; }
        public bool SavePartition { get; set; }
    }
}
