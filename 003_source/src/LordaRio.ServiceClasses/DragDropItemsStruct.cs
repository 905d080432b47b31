using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using LordaRio.UI;
using LordaRio.UI.Controls;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// List items dragged to the destination tree, with the mailbox they come from.
    /// </summary>
    public class DragDropItemsStruct
    {
        public DragDropItemsStruct(List<ObjId> itemsList, UGTreeNode mailbox)
        {
            ItemsList = itemsList;
            Mailbox = mailbox;
        }

        public List<ObjId> ItemsList { get; private set; }

        public UGTreeNode Mailbox { get; private set; }
    }
}
