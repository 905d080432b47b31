using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class Control
    {
        public ControlType Type { get; set; }
        public string Text { get; set; }
        public GuiCommand CmdGui { get; set; }
        public int Cmd { get; set; }
        public bool DefaultButton { get; set; }
        public bool IsCheck { get; set; }
        public TableEx Table { get; set; }
    }
}
