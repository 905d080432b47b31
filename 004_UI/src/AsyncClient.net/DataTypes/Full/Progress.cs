namespace AsyncClient.DataTypes.Full
{
    public class Progress
    {
        public string Action { get; set; }
        public int Percent { get; set; }
    }
}
