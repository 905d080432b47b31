/*
 * Event arguments carrying the NodeInfo of a newly created folder, exposed as a read-only field.
 */
using System;
using AsyncClient.DataTypes.Full;

namespace injector
{
    public class FolderCreateEventArgs : EventArgs
    {
        public readonly NodeInfo Node;
        public FolderCreateEventArgs(NodeInfo node)
        {
            Node = node;
        }
    }
}
