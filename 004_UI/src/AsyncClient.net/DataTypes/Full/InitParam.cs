namespace AsyncClient.DataTypes.Full
{
    public class InitParam
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
