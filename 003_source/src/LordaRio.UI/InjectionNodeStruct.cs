using LordaRio.UI.Controls;

namespace LordaRio.UI
{
    /// <summary>
    /// Source node exported (injected) into a destination node: the folder created for it and how to go on.
    /// </summary>
    public class InjectionNodeStruct
    {
        public InjectionNodeStruct()
        {
        }

        public InjectionNodeStruct(InjectionNodeStruct other)
        {
            SourceNode = other.SourceNode;
            CreatedNode = other.CreatedNode;
            DestinationNode = other.DestinationNode;
            RootNode = other.RootNode;
            DontCreateFolder = other.DontCreateFolder;
            InjectionEnd = other.InjectionEnd;
            DragAndDrop = other.DragAndDrop;
            UseChecks = other.UseChecks;
            TotalInjectItemsCount = other.TotalInjectItemsCount;
            RequestSubLayerCountAfterInjection = other.RequestSubLayerCountAfterInjection;
            ControlOwned = other.ControlOwned;
        }

        public UGTreeNode SourceNode { get; set; }

        public UGTreeNode CreatedNode { get; set; }

        public UGTreeNode DestinationNode { get; set; }

        public bool RootNode { get; set; }

        public bool DontCreateFolder { get; set; }

        public bool InjectionEnd { get; set; }

        public bool DragAndDrop { get; set; }

        public bool UseChecks { get; set; }

        public int TotalInjectItemsCount { get; set; }

        public int InjectedItemsCount { get; set; }

        public bool RequestSubLayerCountAfterInjection { get; set; }

        public ControlOwned ControlOwned { get; set; }
    }
}
