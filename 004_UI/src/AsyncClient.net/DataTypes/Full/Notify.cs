using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class Notify
    {
        public NotifyCode Code { get; set; }
        public string Description { get; set; }
    }
}
