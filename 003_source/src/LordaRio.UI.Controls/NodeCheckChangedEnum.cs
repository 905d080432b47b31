using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// A tree node whose check state changed, and the items whose check changed with it.
    /// </summary>
    public class NodeCheckChangedEnum
    {
        public UGTreeNode ObjId { get; set; }

        public int State { get; set; }

        public Dictionary<DataId, ObjId> ChangedItems { get; set; }
    }
}
