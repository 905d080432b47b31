using System.Collections.ObjectModel;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Tree nodes by the key of their engine id.
    /// </summary>
    public class NodeMap : KeyedCollection<DataId, UGTreeNode>
    {
        public bool Contains(BaseId id)
        {
            return Contains(id.Key);
        }

        public bool Remove(BaseId id)
        {
            return Remove(id.Key);
        }

        protected override DataId GetKeyForItem(UGTreeNode item)
        {
            return item.NodeId.Key;
        }
    }
}
