namespace AsyncClient.DataTypes.Full
{
    public class FindField
    {
        public string FieldName { get; set; }
        public string FindString { get; set; }
    }
}
