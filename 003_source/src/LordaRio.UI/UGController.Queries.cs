/*
 * Passes requests from the UI to a backing Client or to injector objects, and passes their replies
 * back to the UI as notifications and events. Calls for the main object source go straight to
 * Client, and many of them return early while StopActions is set. Calls for any other source start
 * a new STA thread, which asks the injector returned by GetInjector and raises events tagged with
 * ControlOwned.Destination. The OnGot callbacks always return QsComplete, and they pass data to
 * their handler fields only when StopActions is clear. Version, table-key and SQL-search queries
 * are each packed into a ParamList and sent through GetParams, while the injectors and the SQL
 * injection controller are built lazily on first property access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using ContainerType = AsyncClient.DataTypes.Enums.ContainerType;
using OpenMode = AsyncClient.DataTypes.Enums.OpenMode;
using TAFactory.IconPack;
using injector;
using Attachment = AsyncClient.DataTypes.Full.Attachment;
using Control = AsyncClient.DataTypes.Full.Control;

namespace LordaRio.UI
{
    public partial class UGController
    {
        #region Enums
        /// <summary>
        /// Local is 0 and UTC is 1. Gmt is assigned UTC, so it is the same value. The injector
        /// properties test only for Local, so UTC and Gmt behave alike.
        /// </summary>
        public enum TimeZones
        {
            Local,
            UTC,
            Gmt = UTC
        }
        #endregion

        #region Actions

        #region Gui Commands

        /// <summary>
        /// Turns a GUI command into a fixed sequence of Notify and SetStatus calls. A command with
        /// no case is ignored, and so is CommandGetDummy.
        /// </summary>
        protected void ExecuteGuiCommand(Control ctrl, UserForm form)
        {
            switch (ctrl.CmdGui)
            {
                case GuiCommand.CommandFindMsgboxes:
                    {
                        // Expects the form's second control to be a table whose selected row holds
                        // a file name in its second column (index 1).
                        Control ctr = form.Controls[1];
                        if (ctr.Type == ControlType.ControlTable)
                        {
                            TableEx table = ctr.Table;
                            FieldTable tbl = (FieldTable)table;
                            // SelectedRow must index an existing row. A negative or out-of-range
                            // value makes the list indexer throw.
                            List<SimpleField> row = tbl.Rows[table.SelectedRow];
                            string str = row[1].Text;
                            if (str.Length > 0)
                            {
                                // The Init object is kept in _mInit and is also handed to
                                // OpenContainer. It names the selected file with every flag off,
                                // so the container is not opened as an existing, silent or
                                // full-scan one.
                                _mInit = new Init
                                    {
                                        InContainer = false,
                                        OpenExisting = false,
                                        SilentMode = false,
                                        FullScan = false,
                                        Fname = str
                                    };
                                Notify(UGCommand.OpenContainer, _mInit, "");
                            }
                        }

                        break;
                    }
                case GuiCommand.CommandNop:
                    {
                        // Reopens the file and clears the status bar control, then shows the
                        // parse-text status with progress 0 of 100.
                        Notify(UGCommand.ReOpenFile, null, "");
                        Notify(UGCommand.ClearCtrl, "~UGStatusBar", "");
                        SetStatus(StatusMessagePriority.MP_PARSE, UGStatusBar.StGetFileText, 0, 100, false);
                        break;
                    }
                case GuiCommand.CommandTest:
                    Notify(UGCommand.ClearCtrl, null, "");
                    Notify(UGCommand.CloseFile, null, "");
                    SetStatus(StatusMessagePriority.MP_NORMAL, UGStatusBar.ReadyText, -1, -1, false);
                    // Blocks the calling thread for 500 ms after the close and the ready status
                    // have been sent.
                    Thread.Sleep(500);
                    break;
                case GuiCommand.CommandRecover:
                    // Recover passes true to RunRecover, while CommandCheckReady passes false
                    // after checking the tree root.
                    Notify(UGCommand.RunRecover, true, "");
                    SetStatus(StatusMessagePriority.MP_RECOVER, "",-1, -1, false);
                    break;
                case GuiCommand.CommandCheckReady:
                    Notify(UGCommand.TreeCheckRoot, null, "");
                    Notify(UGCommand.RunRecover, false, "");
                    break;
                case GuiCommand.CommandInit:
                    Notify(UGCommand.ClearCtrl, null, "");
                    break;
                case GuiCommand.CommandGetDummy:
                    break;
                case GuiCommand.CommandNdrInject:
                    // Notify here is the data type, which is separate from the Notify method
                    // called on the next line.
                    Notify notif = new Notify
                                             {
                                                 Code = NotifyCode.NdrInject,
                                                 Description = "NDR"
                                             };
                    Notify(UGCommand.DspchNotifyGot, notif, "");
                    break;
            }
        }
        #endregion

        #region Event delegates

        /// <summary>
        /// Called when an indexing is finished in Realtime Engine
        /// </summary>
        /// <param name="task">The IndexTask object of finished indexing</param>
        /// <returns>The status of the query: complete/in progress/etc.</returns>
        public QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            // Returns QsComplete on every path. StopActions only decides whether nj is invoked
            // with the task.
            if (StopActions) return QueryState.QsComplete;
            if (nj != null) nj(task);
            return QueryState.QsComplete;
        }

        ///<summary>
        /// Received Init Params (Currently only version)
        /// </summary>
        /// <param name="paramList">The params collection</param>
        /// <returns>The status of the query</returns>
        public QueryState OnGotParams(ParamList paramList)
        {
            if (StopActions) return QueryState.QsComplete;

            foreach (InitParam param in paramList.Params)
            {
                // A "Version" param, such as the reply to GetExchangeVersion, is stored in
                // ExchangeVersion. The else-if compares the key with "switchlist" (the literal
                // without its slash, lower-cased) and prints that value to the console.
                if (param.Key == "Version")
                {
                    ExchangeVersion = param.Value;
                }
                else if (param.Key == "/switchlist".Substring(1).ToLower())
                {
                    Console.WriteLine(param.Value); ;
                }
            }

            // nk receives the whole list, including the keys handled above.
            if (nk != null) nk(paramList);
            return QueryState.QsComplete;
        }

        /// <summary>
        /// Called when the plugin is asking for a folder's owner
        /// </summary>
        /// <param name="objId">The object's Id of the requested folder</param>
        /// <returns>The relevant owned destination</returns>
        public ControlOwned GetControlOwned(BaseId objId)
        {
            UGTreeNode node = null;
            // Both lookups use the object's Id and SubId pair as the key.
            var key = new IdSubId(objId.Id, objId.SubId);

            //check the search lists
            if (PelnerixSearchList.ContainsKey(key))
                return PelnerixSearchList[key];
            // Entries in PelnerixSearchList are returned before SqlSearchList is checked.
            // SqlSearchList holds tree nodes, whose own ControlOwned value is returned.
            if (SqlSearchList.ContainsKey(key))
            {
                node = SqlSearchList[key];
            }

            if (node != null)
                return node.ControlOwned;
            // An id found in neither list belongs to Main.
            return ControlOwned.Main;
        }

        /// <summary>
        /// Received Query Injection Data
        /// </summary>
        /// <param name="injectionInfo">The injection query result</param>
        /// <returns>The status of the query</returns>
        public QueryState OnGotInjectionData(InjectionData injectionInfo)
        {
            if (StopActions) return QueryState.QsComplete;

            if (nl != null) nl(injectionInfo);
            return QueryState.QsComplete;
        }

        /// <summary>
        /// Got the creation script for table
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="script">The script</param>
        /// <returns>The status of process</returns>
        public QueryState OnGotCreationScript(ObjId id, string script)
        {
            if (StopActions) return QueryState.QsComplete;

            if (nm != null) nm(id, script);
            return QueryState.QsComplete;
        }

        #endregion

        #region Querying (SendingMessagesTo Core)

        /// <summary>
        /// Get the supported file extensions by the core
        /// </summary>
        /// <returns>The file extension</returns>
        public virtual List<string> GetExtensions()
        {
            return Client.GetFileExtensions();
        }

        public virtual ProductFeatures GetProductFeature()
        {
            return Client.GetProductFeature();
        }

        /// <summary>
        /// Get the icon set for the Gui override to support other icons
        /// </summary>
        public virtual void GetIconList()
        {
            Logger.Log(LogType.FileOnly, "[UGController]GetIconList start...");
            var il = Client.GetIconList();
            // Each call builds a fresh 32-bit image list, which replaces the previous one.
            _imageList = new ImageList {ColorDepth = ColorDepth.Depth32Bit};

            var ie = new IconExtractor(_dllName);
            if (il != null)
                for (int q = 0; q < il.Count; q++)
                {
                    // Negative ids and icons that fail to load are skipped, so images are packed
                    // together. For example, ids [3, -1, 5] put icon 3 at index 0 and icon 5 at
                    // index 1.
                    if (il[q] >= 0)
                    {
                        System.Drawing.Icon ic = ie.GetIconById(il[q]);
                        if (ic != null)
                            _imageList.Images.Add(ic);
                    }
                }
            // Sent even when the client returns no id list, in which case the UI gets an empty
            // image list.
            Notify(UGCommand.SetImageList, _imageList, "");
            Logger.Log(LogType.FileOnly, "[UGController]GetIconListEnd...");
        }

        /// <summary>
        /// Return the partitions list supported by the Gui
        /// </summary>
        /// <param name="table">The partitions list</param>
        public virtual void GetPartitions(ref TableEx table)
        {
            Client.GetPartitions(ref table);
        }

        /// <summary>
        /// Set the Id flags filter (for further lookups)
        /// </summary>
        /// <param name="filter">The flags for object id</param>
        /// <param name="source">The source injector</param>
        public virtual void SetFilter(ulong filter, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            // Filters apply only to the main source. Calls for other sources are dropped silently.
            if (StopActions || source != ObjectSourcesTypes.OstMain) return;
            Client.SetFilter(filter);
        }

        /// <summary>
        /// Come back with the ul;ttimately requested object's next-level flags
        /// </summary>
        /// <param name="obj">The object to query for</param>
        /// <param name="source">The source injector</param>
        public virtual void GetSubLayer(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            // StopActions blocks only the main source. Other sources still get a worker thread.
            if (StopActions && source == ObjectSourcesTypes.OstMain)
                return;
            if (source == ObjectSourcesTypes.OstMain)
                Client.GetSubLayer(obj);
            else
            {
                // Each call starts its own thread and returns without waiting for it. The result
                // arrives later through NodesGot, raised on that worker thread.
                var connectionThread = new Thread(GetSubLayerConnection)
                {
                    Name = "GetSubLayerConnection"
                };
                // The worker thread is marked single-threaded apartment before it starts, as all
                // the connection threads here are.
                connectionThread.SetApartmentState(ApartmentState.STA);
                connectionThread.Start(new ConnectionThreadParams(obj, source));
            }
        }

        public void GetSubLayerConnection(object obj)
        {
            var threadParams = (ConnectionThreadParams)obj;
            try
            {
                var nodes = GetInjector(threadParams.Source).GetSubLayer(threadParams.ObjId);
                // The node is looked up after a successful fetch so that a web error flag left by
                // an earlier failure is cleared.
                var node = (UGTreeNode)Request(UGCommand.FindNode, threadParams.ObjId, "");
                if (node != null && node.GotWebException)
                {
                    node.GotWebException = false;
                }
                // A null or empty result raises no NodesGot event, so the UI receives nothing for
                // it.
                if (nodes != null && nodes.Count > 0) 
                    if (NodesGot != null) NodesGot(nodes, ControlOwned.Destination.ToString());
            }
            catch (Exception oEx)
            {
                // Only a WebException wrapped as the inner exception marks the node and goes
                // through CheckWebException. Every exception is logged.
                if (oEx.InnerException is WebException)
                {
                    var node = (UGTreeNode)Request(UGCommand.FindNode, threadParams.ObjId, "");
                    if (node != null) node.GotWebException = true;
                    CheckWebException(oEx);
                }
                Logger.Log(LogType.ErrorsOnly, "GetSubLayerES Error: " + oEx.Message+ " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Come back with the ultimately requested object's next-level flags count
        /// </summary>
        /// <param name="obj">The object to query for</param>
        /// <param name="source">The source injector</param>
        public virtual void GetSubCnt(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain)
                return;

            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetSubCnt(obj);
                return;
            }
            var connectionThread = new Thread(GetSubCntConnection) {Name = "GetSubCntConnection"};
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
        }

        public void GetSubCntConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                // The injector call is an argument inside the if, so with no SubCntGot subscriber
                // the injector is never queried.
                if (SubCntGot != null) SubCntGot(threadParams.ObjId, GetInjector(threadParams.Source).GetSubCnt(threadParams.ObjId), ControlOwned.Destination.ToString());
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetSubCntES Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Get the level-specific items list
        /// </summary>
        /// <param name="obj">The requested object to query for</param>
        /// <param name="source">The source injector</param>
        public virtual void GetItems(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain)
                return;

            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetItems(obj);
                return;
            }
            var connectionThread = new Thread(GetItemsConnection) {Name = "GetItemsConnection"};
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
            
        }

        public void GetItemsConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                // The list returned by GetItems is not used here.
                GetInjector(threadParams.Source).GetItems(threadParams.ObjId);
            }
            catch (Exception oEx)
            {
                // On failure, the preview gets the "not responding" resource text before the
                // exception is checked and logged.
                Notify(UGCommand.NoItemsForPreview, LordaRio.Resources.Common.EsNotResponding, ControlOwned.Destination.ToString());
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetItemsES Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Get the level-specific items list count
        /// </summary>
        /// <param name="obj">The requested object to query for</param>
        /// <param name="source">The source injector</param>
        public virtual void GetItemsCnt(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain)
                return;

            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetItemsCnt(obj);
                return;
            }
            var connectionThread = new Thread(GetItemsCntConnection) {Name = "GetItemsCntConnection"};
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
        }

        public void GetItemsCntConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                // As with SubCntGot, the count is fetched only when ItemsCntGot has a subscriber.
                if (ItemsCntGot != null) ItemsCntGot(threadParams.ObjId, GetInjector(threadParams.Source).GetItemsCnt(threadParams.ObjId), ControlOwned.Destination.ToString());
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetItemsCntES Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Get a specific items keywords highlit spans in an html document
        /// </summary>
        /// <param name="obj">The item to query for</param>
        public virtual void GetSearchItem(ObjId obj)
        {
            if (StopActions) return;
            Client.GetSearchItem(obj);
        }

        /// <summary>
        /// Send Recover Request
        /// </summary>
        /// <param name="recover">The recovery info</param>
        public virtual void Recover(Recover recover)
        {
            // Both stop flags are cleared first, so an earlier stop does not block a new recovery.
            StopActions = false;
            StopSaving = false;
            if (StopActions) return;
            // The start time is local time and is recorded before the request is sent.
            RecoveryStartTime = DateTime.Now;
            Client.Recover(recover);
        }

        /// <summary>
        /// Query For Data Node Info
        /// </summary>
        /// <param name="obj">The node to query</param>
        /// <param name="needRefresh">true if needed</param>
        /// <param name="fake">Obsolete: true if is a fake request</param>
        /// <param name="source">The source injector</param>
        public virtual void GetDataNode(ObjId obj, bool needRefresh = false, bool fake = false, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            // Main-source requests are skipped while StopActions is set or when the same object is
            // already previewed and no refresh is asked. For example, with {Id 7, SubId 0}
            // previewed, a repeat request for {7, 0} only re-enables the tab, but Id 1 is always
            // fetched again. Other sources are never skipped.
            if (source == ObjectSourcesTypes.OstMain && (StopActions || (!needRefresh && CurrentPreviewedObject != null && obj.Id == CurrentPreviewedObject.Id &&
                    obj.SubId == CurrentPreviewedObject.SubId && obj.Id != 1)))
            {
                Notify(UGCommand.EnableCtrl, "UGPreviewTab", "");
                return;
            }
            // A fake request sends nothing and leaves CurrentPreviewedObject unchanged.
            if (!fake)
            {
                if (source == ObjectSourcesTypes.OstMain)
                {
                    Client.GetDataNode(obj);
                }
                else
                {
                    var connectionThread = new Thread(GetDataNodeConnection) {Name = "GetDataNodeConnection"};
                    connectionThread.SetApartmentState(ApartmentState.STA);
                    connectionThread.Start(new ConnectionThreadParams(obj, source));
                }
                // Set right after dispatch, so for a background source it is updated before the
                // data has arrived.
                CurrentPreviewedObject = obj;
            }
        }

        public void GetDataNodeConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                var dataInfo = GetInjector(threadParams.Source).GetDataNode(threadParams.ObjId);
                // The second argument is the negation of CheckServerCoreOs. ne is called with true
                // here, whereas GetDataItemConnection passes false.
                var dinfo = ParseDataInfo(dataInfo, !CommonUtils.CheckServerCoreOs());
                if (ne != null) ne(threadParams.ObjId, dinfo, true, ControlOwned.Destination.ToString());
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetDataNodeES Error: " + oEx.Message+ " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Query For Data Item Info
        /// </summary>
        /// <param name="obj">The item to query</param>
        /// <param name="source">The source injector</param>
        public virtual void GetDataItem(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain) return;
            // Recorded before dispatch for every source, unlike GetDataNode, which sets it
            // afterwards.
            CurrentPreviewedObject = obj;

            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetDataItem(obj);
                return;
            }
            var connectionThread = new Thread(GetDataItemConnection) { Name = "GetDataItemConnection" };
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
        }

        /// <summary>
        /// Query For Data Item keywords
        /// </summary>
        /// <param name="obj">The item to query</param>
        /// <param name="source">The source injector</param>
        public virtual void GetHighlightedWords(FindQuery obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            // Keyword highlighting is supported only for the main source.
            if (StopActions || source != ObjectSourcesTypes.OstMain)
                return;
            Client.GetHighlightedWords(obj);
        }

        public void GetDataItemConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                DataInfo dinfo = ParseDataInfo(GetInjector(threadParams.Source).GetDataItem(threadParams.ObjId), false);
                // If the clipboard check takes the item, ne is not raised.
                if (CheckForCopyToClipboard(threadParams.ObjId, dinfo))
                    return;
                if (ne != null) 
                    ne(threadParams.ObjId, dinfo, false, ControlOwned.Destination.ToString());
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetDataItemES Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Query For Sub Item Raw Data
        /// </summary>
        /// <param name="obj">The sub item to query</param>
        public virtual void GetItemXmlData(ObjId obj)
        {
            Client.GetItemXMLData(obj);
        }

        /// <summary>
        /// Get Items First page
        /// </summary>
        /// <param name="obj">The folder</param>
        /// <param name="source">The source injector</param>
        public virtual void GetItemsFirstPage(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain)
                return;

            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetItemsFirstPage(obj);
                return;
            }

            var connectionThread = new Thread(GetItemsFirstPageConnection) {Name = "GetItemsFirstPageConnection"};
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
            
        }

        public void GetItemsFirstPageConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                var itemPage = new ItemPage{ObjectSource = threadParams.Source};
                // itemPage goes in by reference, tagged with its source, so the injector can fill
                // in the paging state. That state is then reported after the items.
                var items = GetInjector(threadParams.Source).GetItemsFirstPage(threadParams.ObjId, ref itemPage);
                ProcessConnectionItemsPage(items, itemPage);
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetItemsFirstPageConnection Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Get Items Next page
        /// </summary>
        /// <param name="obj">The folder</param>
        /// <param name="source">The source injector</param>
        public virtual void GetItemsNextPage(ObjId obj, ObjectSourcesTypes source = ObjectSourcesTypes.OstMain)
        {
            if (StopActions && source == ObjectSourcesTypes.OstMain) return;
            if (source == ObjectSourcesTypes.OstMain)
            {
                Client.GetItemsNextPage(obj);  
                return;
            }
            var connectionThread = new Thread(GetItemsNextPageConnection) {Name = "GetItemsNextPageConnection"};
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start(new ConnectionThreadParams(obj, source));
        }

        public void GetItemsNextPageConnection(object obj)
        {
            try
            {
                var threadParams = (ConnectionThreadParams)obj;
                var itemPage = new ItemPage{ObjectSource = threadParams.Source};
                var items = GetInjector(threadParams.Source).GetItemsNextPage(threadParams.ObjId, ref itemPage);
                ProcessConnectionItemsPage(items, itemPage);
            }
            catch (Exception oEx)
            {
                CheckWebException(oEx);
                Logger.Log(LogType.ErrorsOnly, "GetItemsNextPageConnection Error: " + oEx.Message + " " + oEx.StackTrace);
            }
        }

        public void ProcessConnectionItemsPage(List<ItemInfo> items, ItemPage itemPage)
        {
            // Raises ItemGot once per parsed item and then ItemPageRead once, so page state always
            // follows its items. A null list throws, and the calling connection method catches and
            // logs that.
            for(int i = 0; i < items.Count; ++i)
            {
                var info = ParseItemInfo(items[i]);
                if (ItemGot != null) 
                    ItemGot(info, ControlOwned.Destination.ToString());
            }
            if (ItemPageRead != null) 
                ItemPageRead(itemPage, ControlOwned.Destination.ToString());
        }

        /// <summary>
        /// Get Items Last page
        /// </summary>
        /// <param name="obj">The folder</param>
        public virtual void GetItemsLastPage(ObjId obj)
        {
            if (StopActions) return;
            Client.GetItemsLastPage(obj);
        }

        /// <summary>
        /// Get Items Prev page
        /// </summary>
        /// <param name="obj">The folder</param>
        public virtual void GetItemsPrevPage(ObjId obj)
        {
            if (StopActions) return;
            Client.GetItemsPrevPage(obj);
        }

        /// <summary>
        /// Requests for hierarchy info
        /// </summary>
        /// <param name="obj">The object to get the hierarchy info on</param>
        public virtual void GetHierarchy(ObjId obj)
        {
            if (StopActions) return;
            Client.GetHierarchy(obj);
        }

        /// <summary>
        /// Start search on serials (Starts Direct Search)
        /// </summary>
        public virtual void StartSearch()
        {
            if (StopActions) return;
            Client.StartSearch();
        }

        /// <summary>
        /// End search on serials
        /// </summary>
        public virtual void EndSearch()
        {
            if (StopActions) return;
            Client.EndSearch();
        }

        /// <summary>
        /// Start indexing in Realtime Engine
        /// </summary>
        public virtual void StartRealtimeSearch(IndexTask task)
        {
            if (StopActions) return;
            Client.StartRealtimeIndex(task);
        }

        ///<summary>
        /// Get Init Params
        /// </summary>
        /// <param name="paramList">The params list</param>
        public virtual void GetParams(ParamList paramList)
        {
            if (StopActions) return;
            Client.GetParams(paramList);
        }

        /// <summary>
        /// Return the version of Exchange the ESE file was originated from
        /// </summary>
        public void GetExchangeVersion()
        {
            // The old value is cleared so that it cannot be read while a new reply is pending.
            if (!String.IsNullOrEmpty(ExchangeVersion))
            {
                ExchangeVersion = String.Empty;
            }
            // For any other product, the value becomes "NotEdb" and no query is sent.
            if (InitedDll != ProductsNames.DrExchange)
            {
                ExchangeVersion = "NotEdb";
                return;
            }
            var paramList = new ParamList();
            var version = new InitParam { Key = "Version", Value = "" };
            paramList.Params = new List<InitParam> { version };
            // GetParams drops the request while StopActions is set, which leaves ExchangeVersion
            // empty.
            GetParams(paramList);
        }

        public void GetTableKeys(ObjId objId)
        {
            if (!IsSqlDllInited)
                return;

            var paramList = new ParamList();
            // The key carries the table id, so Id 42 gives "keys42" with an empty value.
            var version = new InitParam { Key = String.Format("keys{0}", objId.Id), Value = "" };
            paramList.Params = new List<InitParam> { version };
            GetParams(paramList);
        }

        public void StartDrSqlSearch(string searchXml)
        {
            // Nothing is sent when the SQL library is not initialised or the search XML is null or
            // empty.
            if (!IsSqlDllInited || String.IsNullOrEmpty(searchXml))
                return;

            var paramList = new ParamList();
            var search = new InitParam { Key = StartSearchParam, Value = searchXml };
            paramList.Params = new List<InitParam> { search };
            GetParams(paramList);
        }

        /// <summary>
        /// Start sql search in engine
        /// </summary>
        /// <param name="search">The sql search query</param>
        public virtual void StartSqlSearch(SqlSearchRequest search)
        {
            if (StopActions) return;

            // The node is looked up in the Main tree by the request's full key id, only to add its
            // name to the message.
            var node = (UGTreeNode)Request(UGCommand.GetNodeById, search.Id.FullKey.Id, ControlOwned.Main.ToString());
            // For example, SearchCounter 3 and a node named Orders put "3 (Orders)" into the
            // resource's placeholder. With no node, only "3" is used.
            var searchInProgress = String.Format(ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SqlSearch/SearchInProgress"),
                SqlController.SearchCounter + (node != null ? " (" + node.Name + ")" : ""));

            // The message id is int.MinValue plus SqlRequestId, so request 5 gets -2147483643, one
            // id per request.
            Notify(UGCommand.AddMessage, new NotificationMessage((NotificationMessage.MessageId)(int.MinValue + search.SqlRequestId), NotificationMessage.MessageTypes.MessageInfo, searchInProgress, "", true), "");
            Client.StartSqlSearch(search);
        }

        /// <summary>
        /// Static, so the value is shared by every controller instance.
        /// </summary>
        public static bool IsDestinationOpened { get; set; }

        /// <summary>
        /// Retrieve Injection data from the plugin
        /// </summary>
        /// <param name="injectionData">The injection.state of the objects to query for</param>
        public virtual void GetInjectionData(InjectionData injectionData)
        {
            if (StopActions) return;
            Client.GetInjectionData(injectionData);
        }

        /// <summary>
        /// Get the creation script for table
        /// </summary>
        /// <param name="objId">The table id</param>
        public virtual void GetSqlCreationScript(ObjId objId)
        {
            if(!IsSqlDllInited)
                return;
            Client.GetCreationScript(objId);
        }

        #endregion

        #endregion

        public iInjector EsInjector
        {
            get
            {
                // Created on first access and reused after that.
                if (_esInjector == null)
                { 
                    List<InitParam> iParams = new List<InitParam>();
                    // A new list seeded with the startup params is passed to the factory.
                    iParams.AddRange(UGStartup.InitParams);
                    _esInjector = InjectorFactory.CreateInjector(iParams, InjectorType.Es);
                    // Local time is enabled only for Local. UTC and Gmt both pass false.
                    _esInjector.SetLocalTimeZone(TimeZone == TimeZones.Local);
                    // The Es and Microsoft365 injectors feed the same item and folder-creation
                    // handlers.
                    _esInjector.OnGetItem += OnGotItemConnection;
                    _esInjector.OnFolderCreate += OnFolderCreateEs;
                }
                return _esInjector;
            }
        }

        public iInjector O365Injector
        {
            get
            {
                if (_o365Injector == null)
                {
                    List<InitParam> iParams = new List<InitParam>();
                    iParams.AddRange(UGStartup.InitParams);
                    _o365Injector = InjectorFactory.CreateInjector(iParams, InjectorType.Microsoft365);
                    _o365Injector.SetLocalTimeZone(TimeZone == TimeZones.Local);
                    _o365Injector.OnGetItem += OnGotItemConnection;
                    _o365Injector.OnFolderCreate += OnFolderCreateEs;
                }
                return _o365Injector;
            }
        }

        #region Sql injector

        public iInjector SqlInjector
        {
            get
            {
                if (_sqlInjector == null)
                {
                    List<InitParam> iParams = new List<InitParam>();
                    iParams.AddRange(UGStartup.InitParams);
                    _sqlInjector = InjectorFactory.CreateInjector(iParams, InjectorType.ExternalSQL);
                    // The SQL injector subscribes to reconnection events instead, and no time zone
                    // is set here.
                    _sqlInjector.OnReconnectionAttempt += SqlInjectorOnOnReconnectionAttempt;
                    _sqlInjector.OnEndReconnecting += SqlInjectorOnOnEndReconnecting;
                }
                return _sqlInjector;
            }
        }
        private void SqlInjectorOnOnEndReconnecting(bool isConnected)
        {
            // Shows an info message when the connection is back, or an error message when
            // reconnecting ends without a connection.
            if (isConnected)
            {
                string message = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionRestored");
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.MessageInfo, message, ""), "");
            }
            else
            {
                string message = ProductManager.ReadResource("App/Strings/ESStrings/ConnectionError");
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.MessageError, message, ""), "");
            }
        }

        private void SqlInjectorOnOnReconnectionAttempt(ObjId serverId, int currentNumber, int totalNumber, bool connectionLost)
        {
            string message = ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionIsLost");
            // The counts are filled in only when both placeholders exist. For example, attempt 2
            // of 5 fills {0} and {1}, and a resource missing either placeholder is shown
            // unchanged.
            if (message.Contains("{0}") && message.Contains("{1}"))
                message = String.Format(message, currentNumber, totalNumber);
            Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.MessageError, message, ""), "");
        }

        public injector.sqlwrapper.SQLWrapper SqlWrapper
        {
            // Reading this creates the SQL injector if needed, and the cast throws
            // InvalidCastException if the factory returned another type.
            get { return (injector.sqlwrapper.SQLWrapper)SqlInjector; }
        }

        #endregion


        public SqlInjectionController SqlInjectionController
        {
            // Created once, on first access, with this controller passed in.
            get { return _sqlInjectionController ?? (_sqlInjectionController = new SqlInjectionController(this)); }
        }
    }
}
