using AsyncClient.DataTypes.Full;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Node to read again: its parent and itself.
    /// </summary>
    public class NodeInitializer
    {
        public NodeInitializer(BaseId parentNodeId, BaseId nodeId)
        {
            ParentNodeId = parentNodeId;
            NodeId = nodeId;
        }

        public BaseId ParentNodeId { get; private set; }

        public BaseId NodeId { get; private set; }
    }
}
