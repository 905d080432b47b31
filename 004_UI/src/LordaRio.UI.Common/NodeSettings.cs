using System.Collections.Generic;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// List column settings kept for one node type.
    /// </summary>
    public class NodeSettings
    {
        public NodeSettings(int nodeTypeId)
        {
            NodeTypeId = nodeTypeId;
            ColumnsSettings = new List<ColumnSettings>();
        }

        public int NodeTypeId { get; private set; }

        public List<ColumnSettings> ColumnsSettings { get; private set; }
    }
}
