using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

namespace injector
{
    public interface iInjector
    {
        event ItemDelegate OnGetItem;
        event FolderCreateDelegate OnFolderCreate;
        event ReconnectionDeleg OnReconnectionAttempt;
        event EndReconnectingDeleg OnEndReconnecting;
        event ItemPageDelegate OnReadedItemsPage;

        bool InitLog(string path);
        void SetLocalTimeZone(bool flag);

        ConnectionNodes Connect(ConnectionParameters connect);
        ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential);
        ConnectionNodes Connect(string host, string username, string password, string smtp, bool bDefaultCredential = false, bool bIsPublicFolder = false,
                                bool keepDomainInUsername = false, bool bIsOriginal = false, string sDBVersion = null);

        List<NodeInfo> GetSubLayer(ObjId obj);
        int GetSubCnt(ObjId obj);
        List<ItemInfo> GetItems(ObjId obj);
        int GetItemsCnt(ObjId obj);
        List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage);
        List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage);
        DataInfo GetDataNode(ObjId obj);
        DataInfo GetDataItem(ObjId obj);

        ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false);
        NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconId = IconID.IDI_FOLDER);
        bool RenameFolder(ObjId objFolder, string newName);
        bool DeleteFolder(ObjId objFolder);
        bool DeleteItem(ObjId objItem);
        bool IsOriginal(ObjId id, string inXML);

        List<string> GetCasServers();
        ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null, string password = null);
        List<string> GetDiagnostics(ConnectionParameters pars);
        string GetDiagnosticsForExpert(ConnectionParameters pars);
    }
}
