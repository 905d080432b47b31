using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;

namespace AsyncClient
{
    /// <summary>
    /// The receiver of the engine's answers (the UI controller); UGClient calls these on its worker thread.
    /// </summary>
    public interface IClientHost
    {
        int ItemsOnPage { get; }

        QueryState OnGotNotify(Notify data);
        QueryState OnGotTreeRoot(NodeInfo root, string fname);
        QueryState OnGotRootLayer();
        QueryState OnGotNode(NodeInfo node);
        QueryState OnGotNodes(List<NodeInfo> nodes);
        QueryState OnGotSubLayer(ObjId obj);
        QueryState OnGotSubCnt(ObjId obj, int count);
        QueryState OnGotItemsCnt(ObjId obj, int count);
        QueryState OnGotItem(ItemInfo item);
        QueryState OnReadedItems(ObjId obj);
        QueryState OnReadedItemsPage(ItemPage page);
        QueryState OnGotHierarchy(ObjId obj, string fullPath, List<NodeInfo> nodes);
        QueryState OnGotDataNode(ObjId obj, DataInfo data);
        QueryState OnGotDataItem(ObjId obj, DataInfo data);
        QueryState OnGotSearchItem(ItemInfo item);
        QueryState OnGotHighlightedWords(FindQuery query, HighlightedWords data);
        QueryState OnStartedSearch(Searcher searcher);
        QueryState OnEndedSearch();
        QueryState OnRealtimeIndexEnded(IndexTask task);
        QueryState OnGotParams(ParamList paramList);
        QueryState OnGotInjectionData(InjectionData injectionInfo);
        QueryState OnGotCreationScript(ObjId id, string script);
        QueryState OnGotItemXmlData(ObjId obj, string xml);
        QueryState OnProgressChanged(Progress data);
        QueryState OnProgressExChanged(ProgressEx data);
        QueryState OnRecoverFinished();
        QueryState OnShowFormGot(UserForm form, bool needShow, System.Drawing.Icon icon);
        void OnCancelFinished(bool stopParse, bool stopRecover);
    }
}
