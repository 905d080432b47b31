namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Type of a tree object (ObjId.Type) looked for up and down the tree.
    /// </summary>
    public enum ObjectType
    {
        GroupGCN = NodeType.Root,
        AddressList = NodeType.Mailbox,
        Application = 0x200
    }
}
