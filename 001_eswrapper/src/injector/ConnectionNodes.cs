/*
 * Pairs one server node with the list of root nodes under it; the constructor stores both
 * references as given.
 */
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace injector
{
    public class ConnectionNodes
    {
        public ConnectionNodes(NodeInfo server, List<NodeInfo> rootnodes)
        {
            ServerNode = server;
            RootNodes = rootnodes;
        }
        public NodeInfo ServerNode { get; set; }
        public List<NodeInfo> RootNodes { get; set; }

    }
}
