namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Type of a tree object (ObjId.Type) as the engine and the injectors give it.
    /// </summary>
    public enum NodeType
    {
        Root = 0,
        Mailbox = 1,
        Folder = 2,
        SqlTable = 0x101,
        SqlSearchTab = 0x108
    }
}
