namespace AsyncClient.DataTypes.Enums
{
    public enum GuiCommand
    {
        None = 0,
        Null = None,
        CommandNop = None,
        Invalid = -1,
        Script = 1,
        CommandInit,
        CommandTest,
        CommandRecover,
        CommandCheckReady,
        CommandGetDummy,
        CommandNdrInject,
        CommandFindMsgboxes
    }
}
