using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class NodeInfo
    {
        public NodeInfo()
        {
            Description = new ObjectInfo();
            Items = new Dictionary<IdSubId, ItemInfo>();
            UnselectItems = new List<ObjId>();
            InjectionItemsList = new List<ObjId>();
        }

        /// <summary>
        /// A copy of a node (a search tab's node): the same object, with items of its own.
        /// </summary>
        public NodeInfo(NodeInfo other) : this()
        {
            Name = other.Name;
            Description = other.Description;
            Type = other.Type;
            IconId = other.IconId;
            ObjectsCount = other.ObjectsCount;
            CountType = other.CountType;
            ListMode = other.ListMode;
            ObjectSource = other.ObjectSource;
            NoFolderNode = other.NoFolderNode;
            SearchId = other.SearchId;
            SearchNode = other.SearchNode;
            SqlSearchSourceNode = other.SqlSearchSourceNode;
            PreviewText = other.PreviewText;
        }

        public string Name { get; set; }
        public ObjectInfo Description { get; set; }
        public uint Type { get; set; }
        public int IconId { get; set; }
        public int ObjectsCount { get; set; }
        public SubView CountType { get; set; }
        public ListMode ListMode { get; set; }
        public ObjectSourcesTypes ObjectSource { get; set; }
        public bool NoFolderNode { get; set; }
        public int SearchId { get; set; }
        public bool SearchNode { get; set; }
        public NodeInfo SqlSearchSourceNode { get; set; }
        public string PreviewText { get; set; }
        public Dictionary<IdSubId, ItemInfo> Items { get; set; }
        public List<ObjId> UnselectItems { get; set; }
        public List<ObjId> InjectionItemsList { get; set; }
    }
}
