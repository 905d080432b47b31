using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using LordaRio.UI;
using LordaRio.UI.Controls;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Items dropped on a destination node, to be exported there.
    /// </summary>
    public class DaDInjectionStruct
    {
        public bool DragAndDrop { get; set; }

        public UGTreeNode DaDNode { get; set; }

        public List<ObjId> Items { get; set; }

        public ControlOwned ControlOwned { get; set; }
    }
}
