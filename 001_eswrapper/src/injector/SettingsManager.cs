/*
 * Declares the delegate types used for callbacks: reconnection progress, item and page delivery,
 * and folder events.
 */
using System.Security;
using AsyncClient.DataTypes.Full;


namespace injector
{
    public delegate void ReconnectionDeleg(ObjId serverId, int currentNumber, int totalNumber, bool connectionLost);
    public delegate void EndReconnectingDeleg(bool isConnected);

    /// <summary>
    /// Item, page and folder callbacks return a QueryState value.
    /// </summary>
    public delegate AsyncClient.QueryState ItemDelegate(ItemInfo item);
    public delegate AsyncClient.QueryState ItemPageDelegate(ItemPage item);

    public delegate void FolderCreateDelegate(object sender, FolderCreateEventArgs args);
    public delegate AsyncClient.QueryState FolderDelegate(AsyncClient.DataTypes.Full.NodeInfo item);


}
