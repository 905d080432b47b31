namespace AsyncClient.DataTypes.Enums
{
    public enum ControlType
    {
        Static = 0,
        Label = Static,
        ControlTypeLabel = Static,
        Button = 1,
        TButton = Button,
        ControlTypeButton = Button,
        ControlTable = 2
    }
}
