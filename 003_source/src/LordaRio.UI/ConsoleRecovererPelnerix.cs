/*
 * Runs a console mode, entered with /auto, that opens one source file through UGController and,
 * depending on a single mode token, lists nodes or messages, prints folder details, sends recover
 * requests into an output directory, extracts attachments or runs a query search. CheckCmdParams
 * parses the switches into fields, then StartRecover subscribes callbacks, starts three worker
 * threads and blocks, polling _operationCompleted. Meanwhile controller callbacks grow a tree of
 * TreeNodeStruct under one root node and queue follow-up requests. CheckEndOperation or the save
 * and search handlers decide when the work is done and set _pelnerixResult, which becomes the
 * return code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserControls;
using ZetaLongPaths;
using ItemInfo = AsyncClient.DataTypes.Full.ItemInfo;
using NodeInfo = AsyncClient.DataTypes.Full.NodeInfo;
using ObjId = AsyncClient.DataTypes.Full.ObjId;
using SearchResultInfo = AsyncClient.DataTypes.Full.SearchResultInfo;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI
{
    /// <summary>
    /// Overrides CheckCmdParams and StartRecover; when the /auto path is not taken, both fall back
    /// to the ConsoleRecoverer implementations.
    /// </summary>
    class ConsoleRecovererPelnerix : ConsoleRecoverer
    {
        /// <summary>
        /// Compared against a node's Description.Id to recognise the root node. ParseItem also
        /// accepts an /items entry whose integer equals it as the request to treat the root folder
        /// as an item.
        /// </summary>
        private const int RootId = 1;
        /// <summary>
        /// /auto must be the token at the position PrepareParams leaves, and everything after it
        /// goes to CheckPelnerixParametrs. The short names that follow are mode tokens, of which
        /// only one may appear. The names starting with '/' are switches, and most take a value
        /// after exactly one separator character, as in /itemscount=10.
        /// </summary>
        public static readonly string AutoParam = "/auto";
        public static readonly string LhParam = "lh";
        public static readonly string LmParam = "lm";
        public static readonly string FdParam = "fd";
        /// <summary>
        /// Matched by exact equality, unlike the other mode tokens, which use StartsWith. As a
        /// result "ea" falls through to its own branch instead of being taken as this mode.
        /// </summary>
        public static readonly string EParam = "e";
        public static readonly string EaParam = "ea";
        public static readonly string PmParam = "pm";
        public static readonly string SPelnerixParam = "s";
        public static readonly string ItemsParam = "/items";
        public static readonly string RParam = "/r";
        public static readonly string ItemsCountParam = "/itemscount";
        public static readonly string IndexModeParam = "/indexmode";
        public static readonly string QueryParam = "/query";
        public static readonly string PstEncodingParam = "/pstencoding";
        public static readonly string OutDirParam = "/outdir";
        public static readonly string OutputFileParam = "/outputfile";

        // Query parametrs
        public static readonly string HasWords = "has_words";
        /// <summary>
        /// ParseQueryParam matches query keys against the same literal strings in its switch, not
        /// against these fields, so renaming one here does not change parsing.
        /// </summary>
        public static readonly string NoWords = "no_words";
        public static readonly string HasAttach = "has_attach";
        public static readonly string From = "from";
        public static readonly string To = "to";
        public static readonly string Subject = "subject";
        public static readonly string DateFrom = "datefrom";
        public static readonly string DateTo = "dateto";

        /// <summary>
        /// Created in CheckPelnerixParametrs with the parsed license. In demo mode
        /// CheckDemoLimitation assigns a new instance before InitPelnerixController attaches its
        /// handlers.
        /// </summary>
        private UGController _controller;
        /// <summary>
        /// Buffers every line written while _pelnerixOutFile is still empty; the /outputfile branch
        /// replays it into the file once the file is known.
        /// </summary>
        private readonly List<string> _messagesList = new List<string>();
        /// <summary>
        /// The items named by /items, plus the root when requested. Callbacks on several threads
        /// read and change it, so access locks on the list itself. Because ItemStruct is a struct,
        /// each change is made on a copy and stored back by index.
        /// </summary>
        private readonly List<ItemStruct> _pelnerixItems = new List<ItemStruct>();
        /// <summary>
        /// Only the first node OnGetNode receives is added here; every later node hangs off it
        /// through SubNodes. An empty list therefore means no root has arrived yet.
        /// </summary>
        private readonly List<TreeNodeStruct> _nodeList = new List<TreeNodeStruct>();
        /// <summary>
        /// Reused to time each phase in turn (opening, indexing, saving). A phase calls Reset and
        /// Start, and WriteTime stops it and prints the elapsed time.
        /// </summary>
        private readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Ids sent in Pm mode: email items whose data check returned views, plus every item
        /// received for a requested folder. StartPmSaving copies from the front of this list.
        /// </summary>
        private readonly List<ObjId> _pmItems = new List<ObjId>();
        /// <summary>
        /// Serialises the display pass in CheckEndOperation so that two callbacks reaching
        /// completion together print results once.
        /// </summary>
        private readonly object _lockObj = new object();

        private string _pelnerixOutDir;
        private string _pelnerixOutFile;
        private bool _parametrIsSet;
        private bool _isRecursive;
        /// <summary>
        /// Polled every 100 ms by RecoverPelnerix. Setting it from a callback or from a parse error
        /// ends the run.
        /// </summary>
        private bool _operationCompleted;
        /// <summary>
        /// Set when realtime indexing ends. Pm saving starts only once this is set and item
        /// collection is complete.
        /// </summary>
        private bool _indexCompleted;
        /// <summary>
        /// Lets StartPmSaving print the start-saving line for the first batch only.
        /// </summary>
        private bool _isFirstSaving = true;
        /// <summary>
        /// Cleared by the first printed node, message or folder line. If it is still set when a
        /// list mode completes, ItemsNotFound is printed.
        /// </summary>
        private bool _isNoResults = true;
        /// <summary>
        /// Taken from /itemscount and used as the total number of ids Pm saving sends.
        /// _remainingItemsCount starts equal to it and counts down batch by batch.
        /// </summary>
        private int _itemsCount;
        private int _remainingItemsCount;
        /// <summary>
        /// In S mode the run ends once the search loop has finished and the received count equals
        /// the found count.
        /// </summary>
        private int _searchFoundCount;
        private int _searchReceivedCount;
        private bool _isSearchCompleted;
        /// <summary>
        /// StartIndexing adds requested folder ids to FindIn, and StartSearch rebuilds FindFields
        /// from the parsed query.
        /// </summary>
        private readonly FindQuery _searchQuery = new FindQuery();
        /// <summary>
        /// Holds a ConsoleResult as an int and starts at 0. Each assignment overwrites the previous
        /// one, so the last warning or error set decides the return code.
        /// </summary>
        private int _pelnerixResult;
        /// <summary>
        /// Set when /items contains the root id; OnGetNode then adds the root node as a Folder
        /// item.
        /// </summary>
        private bool _needAddRootItem;
        /// <summary>
        /// Ids of email items whose first data reply is handled as an existence check in
        /// OnGotDataInfo rather than as regular data.
        /// </summary>
        private readonly List<ObjId> _checkEmailItemsStruct = new List<ObjId>();
        /// <summary>
        /// Each of these flags keeps its message to one print per run. The first two also suppress
        /// the ItemListNotSet message in RecoverPelnerix.
        /// </summary>
        private bool _incorrectItemMsgShown;
        private bool _cannotUseEmailMsgShown;
        private bool _invalidSearchQueryParamMsgShown;
        /// <summary>
        /// A DateTime cannot be null, so these flags distinguish a parsed date from the default
        /// value.
        /// </summary>
        private bool _isDateFromSet;
        private bool _isDateToSet;
        private bool _itemsNotFountMsgShown;
        /// <summary>
        /// Holds the default value Lh (0) until a mode token is parsed.
        /// </summary>
        private PelnerixParametrs _pelnerixParameter;
        private QueryStruct _searchFields;

        // Get subLayer properties
        private readonly EventWaitHandle _getSubLayersWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// The worker queue pattern: callers append to _getSubLayerList and Set
        /// _getSubLayersWaitHandle. The worker takes the head, stores it in _requestedSubLayerItem,
        /// sends the request and waits on _subLayerRequestedWaitHandle until OnGotSubLayer sees the
        /// reply for that id. Only then is the head removed, so at most one request of this kind is
        /// outstanding.
        /// </summary>
        private readonly List<ObjId> _getSubLayerList = new List<ObjId>();
        private Thread _getSubLayersThread;
        /// <summary>
        /// Read by the worker loop between requests; RecoverPelnerix sets it after the run ends.
        /// </summary>
        private bool _getSubLayerBreakFlag;
        private readonly EventWaitHandle _subLayerRequestedWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ObjId _requestedSubLayerItem;

        // Get subCount properties
        private readonly EventWaitHandle _getSubCntWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Same queue pattern, fed by GetSubCnt(ObjId) and released by OnSubCntGot when the reply
        /// matches _requestedSubCntItem.
        /// </summary>
        private readonly List<ObjId> _getSubCntList = new List<ObjId>();
        private Thread _getSubCntThread;
        private bool _getSubCntBreakFlag;
        private readonly EventWaitHandle _subCntRequestedWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ObjId _requestedSubCntItem;

        // Get itemsCount properties
        private readonly EventWaitHandle _getItemsCntWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Same queue pattern, fed by GetItemsCnt(ObjId) and released by OnItemsCntGot when the
        /// reply matches _requestedItemsCntItem.
        /// </summary>
        private readonly List<ObjId> _getItemsCntList = new List<ObjId>();
        private Thread _getItemsCntThread;
        private bool _getItemsCntBreakFlag;
        private readonly EventWaitHandle _itemsCntRequestedWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private ObjId _requestedItemsCntItem;

        public ConsoleRecovererPelnerix(string[] args) : base(args)
        {
        }

        /// <summary>
        /// All handlers are attached before ConnectConsoleRecoverer so that the root node and the
        /// open notification find them in place. TreeRootGot and NodeGot share OnGetNode, which
        /// treats the first node it ever sees as the root.
        /// </summary>
        private void InitPelnerixController()
        {
            _controller.ConsoleRecoverer = true;
            _controller.TreeRootGot += OnGetNode;
            _controller.NodeGot += OnGetNode;
            _controller.SubCntGot += OnSubCntGot;
            _controller.ItemsCntGot += OnItemsCntGot;
            _controller.ItemGot += ItemGot;
            _controller.NotifyGot += OnGotNotify;
            _controller.RecoverFinished += OnRecoverFinished;
            _controller.DataPreviewGot += OnGotDataInfo;
            _controller.StartedSearch += OnStartedSearch;
            _controller.SearchItemGot += SearchItemGot;
            _controller.UseOpenCache = true;
            _controller.RealtimeIndexEnded += OnRealtimeIndexEnded;
            _controller.SubLayerGot += OnGotSubLayer;

            // Only Pm starts the stopwatch here. StartIndexing prints its open time with
            // WriteTime, so in other modes that figure comes from a stopwatch that has not run.
            if (_pelnerixParameter == PelnerixParametrs.Pm)
            {
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/StartOpenEDB") + DateTime.Now);
                _stopWatch.Reset();
                _stopWatch.Start();
            }

            _controller.ConnectConsoleRecoverer(FilePaths[0]);
            _controller.SetFilter(0, ObjectSourcesTypes.osLocal);

            // Each worker must have its apartment state set before Start. They are background
            // threads, so one still blocked in WaitOne does not keep the process alive after
            // RecoverPelnerix returns.
            _getSubLayersThread = new Thread(GetSubLayer) { IsBackground = true };
            _getSubLayersThread.SetApartmentState(ApartmentState.STA);
            _getSubLayersThread.Start();

            _getSubCntThread = new Thread(GetSubCnt) { IsBackground = true };
            _getSubCntThread.SetApartmentState(ApartmentState.STA);
            _getSubCntThread.Start();

            _getItemsCntThread = new Thread(GetItemsCnt) { IsBackground = true };
            _getItemsCntThread.SetApartmentState(ApartmentState.STA);
            _getItemsCntThread.Start();
        }

        /// <summary>
        /// Prints the indexing time measured since StartIndexing restarted the stopwatch. S mode
        /// starts the query search here. Pm rechecks collection here because the calls from ItemGot
        /// could not start saving while _indexCompleted was false.
        /// </summary>
        private AsyncClient.QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            _indexCompleted = true;
            
            WriteTime(Resources.CommandLine.IndexingTimeMsg);
            if (_pelnerixParameter == PelnerixParametrs.S)
            {
                StartSearch();
            }
            if (_pelnerixParameter == PelnerixParametrs.Pm && _pmItems.Count > 0)
            {
                CheckPmEndCollection();
            }

            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Blocks until a callback or a validation step sets _operationCompleted, then stops the
        /// workers, closes the controller and returns the accumulated result. The validations below
        /// set the flag themselves, so the wait loop ends at once when they fail.
        /// </summary>
        private int RecoverPelnerix()
        {
            // No item list is an error unless S mode, which searches instead, or the root flag,
            // which adds the root later in OnGetNode. The generic message is skipped when
            // ParseItem already explained why an entry was dropped.
            if (_pelnerixItems.Count == 0 && _pelnerixParameter != PelnerixParametrs.S && !_needAddRootItem)
            {
                if (!_incorrectItemMsgShown && !_cannotUseEmailMsgShown)
                {
                    WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/ItemListNotSet"));
                }
                _operationCompleted = true;
                _pelnerixResult = (int)ConsoleResult.InitializingError;
            }

            // E, Ea and Pm write files, so they need an existing output directory.
            if ((_pelnerixParameter == PelnerixParametrs.E || _pelnerixParameter == PelnerixParametrs.Ea || _pelnerixParameter == PelnerixParametrs.Pm)
                && (string.IsNullOrEmpty(_pelnerixOutDir) || !ZlpIOHelper.DirectoryExists(_pelnerixOutDir)))
                {
                    WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/SetOutputPath"));
                    _operationCompleted = true;
                    _pelnerixResult = (int)ConsoleResult.InitializingError;
                }
            while (!_operationCompleted)
            {
                Thread.Sleep(100);
            }
            // The workers see these flags only between requests; a worker blocked on its wait
            // handle stays blocked.
            _getSubLayerBreakFlag = true;
            _getSubCntBreakFlag = true;
            _getItemsCntBreakFlag = true;

            _controller.Close();
            return _pelnerixResult;
        }

        /// <summary>
        /// On DB_OPENED, CheckEmailItems runs first so the email ids are registered as checks
        /// before E or Ea issue their own requests. After that, indexing starts. INDEX_RESTORE ends
        /// the run with Errors.
        /// </summary>
        private AsyncClient.QueryState OnGotNotify(Notify data)
        {
            try
            {
                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.DB_OPENED)
                {
                    CheckEmailItems();
                    if (_pelnerixParameter == PelnerixParametrs.E)
                    {
                        // E sends one recover request covering every item id into the output
                        // directory and then waits for OnRecoverFinished.
                        Recover recoverInfo = new Recover()
                        {
                            Fname = _pelnerixOutDir,
                            Items = GetItemsIdList(),
                        };
                        UGController.SetEncoding(ref recoverInfo, _controller);
                        _controller.Client.Recover(recoverInfo);
                    }
                    else if (_pelnerixParameter == PelnerixParametrs.Ea)
                    {
                        // Ea requests data for each email item. The first reply for each id is
                        // consumed as the existence check and a later reply goes to attachment
                        // extraction in OnGotDataInfo.
                        lock (_pelnerixItems)
                        {
                            foreach (ItemStruct item in _pelnerixItems)
                            {
                                if (item.Type == ItemType.Email)
                                {
                                    _controller.GetDataItem(item.Id, ObjectSourcesTypes.osLocal);
                                }
                            }
                        }
                    }
                }

                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.DB_OPENED)
                {
                    StartIndexing();
                }

                if (data.Code == AsyncClient.DataTypes.Enums.NotifyCode.INDEX_RESTORE)
                {
                    // The resource text contains literal backslash-n sequences: doubled ones
                    // become a space and single ones are removed, so the text fits on one console
                    // line.
                    WriteText(Resources.Dialogs.NdrFormText.Replace("\\n\\n", " ").Replace("\\n", ""));
                    WriteText(ProductManager.SiteUrl);
                    _pelnerixResult = (int)ConsoleResult.Errors;
                    _operationCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and the callback still returns qsEOF.
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnGotNotify error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Prints the open time, then starts realtime indexing for S and Pm only. With no node
        /// received the run ends at once with Warnings.
        /// </summary>
        private void StartIndexing()
        {
            WriteTime(ProductManager.ReadResource("App/Strings/CommandLine/Testing/OpenEDBTime"));
            
            if (_nodeList.Count == 0)
            {
                WriteText("No nodes received.");
                _operationCompleted = true;
                _pelnerixResult = (int)ConsoleResult.Warnings;
                return;
            }

            TreeNodeStruct node = _nodeList[0];
            // Fixes the root's child count to the children received so far and marks it known, so
            // CheckAllNodesGot and the Lh check can treat the root as complete.
            node.Node.TotalNodesCount = node.SubNodes.Count;
            node.Node.SubnodesCountGot = true;
            
            if (_pelnerixParameter != PelnerixParametrs.S && _pelnerixParameter != PelnerixParametrs.Pm)
            {
                return;
            }

            // Only Folder items become search and index scopes; email items are handled by the
            // data check instead.
            if (_pelnerixParameter == PelnerixParametrs.Pm || _pelnerixParameter == PelnerixParametrs.S)
            {
                foreach (ItemStruct item in _pelnerixItems)
                {
                    if (item.Type == ItemType.Folder)
                    {
                        _searchQuery.FindIn.Add(item.Id);
                    }
                }
            }

            // Id gets a copy of FindIn, so later changes to the query do not alter the task
            // already sent.
            IndexTask task = new IndexTask()
                {
                    Id = new List<ObjId>(_searchQuery.FindIn),
                    IndexLevel = 1,
                    SearchId = 1
                };
            WriteText(Resources.CommandLine.StartingIndexingMsg + DateTime.Now);
            _stopWatch.Reset();
            _stopWatch.Start();
            _controller.StartRealtimeSearch(task);
        }

        /// <summary>
        /// Stops the stopwatch and appends hh:mm:ss.cc to the label. For example, 83,456 ms gives 1
        /// minute, 23 seconds and 456 ms, and 456 / 10 = 45, so the result is "00:01:23.45". Hours
        /// are the TimeSpan component, so whole days are not shown.
        /// </summary>
        private void WriteTime(string action)
        {
            _stopWatch.Stop(); 
            TimeSpan ts = _stopWatch.Elapsed;
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            WriteText(action + elapsedTime);
        }

        /// <summary>
        /// Snapshot of every item id taken under the list lock, so a concurrent removal in
        /// OnGotDataInfo cannot break the enumeration.
        /// </summary>
        private List<ObjId> GetItemsIdList()
        {
            lock (_pelnerixItems)
            {
                List<ObjId> resultList = new List<ObjId>();

                foreach (ItemStruct item in _pelnerixItems)
                {
                    resultList.Add(item.Id);
                }

                return resultList;
            }
        }

        /// <summary>
        /// E finishes after its single request. Pm keeps sending batches until _remainingItemsCount
        /// reaches 0, then prints the save time. Other modes ignore this event.
        /// </summary>
        private AsyncClient.QueryState OnRecoverFinished()
        {
            try
            {
                Logger.Log(ServiceClasses.LogType.Info, "[ConsoleRecoverer]OnRecoverFinished");
                if (_pelnerixParameter == PelnerixParametrs.E)
                {
                    _operationCompleted = true;
                }
                else if (_pelnerixParameter == PelnerixParametrs.Pm)
                {
                    if (_remainingItemsCount == 0)
                    {
                        WriteTime(ProductManager.ReadResource("App/Strings/CommandLine/Testing/SaveTimeConsole"));
                        _operationCompleted = true;
                    }
                    else
                    {
                        StartPmSaving();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnRecoverFinished error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// The first node ever received becomes the root. Every later node is attached under its
        /// parent, matched through Description.Parent, and queued for sub-node and item counts.
        /// </summary>
        private AsyncClient.QueryState OnGetNode(NodeInfo node, string toElement)
        {
            try
            {
                Logger.Log(ServiceClasses.LogType.Info, string.Format("[ConsoleRecoverer]OnGetNode {0}", node.Name));
                if (_nodeList.Count == 0)
                {
                    // Set by an /items entry equal to RootId; the root is then added as a Folder
                    // item so the normal completion checks cover it.
                    if (_needAddRootItem)
                    {
                        ItemStruct rootItem = new ItemStruct()
                        {
                            Id = node.Description.obj_id,
                            Type = ItemType.Folder,
                        };
                        _pelnerixItems.Add(rootItem);
                    }
                    // The root is marked as having its item count known with zero items, so the
                    // Lm, Fd and Ea checks never wait for items directly in it.
                    TreeNodeStruct rootNode = new TreeNodeStruct()
                    {
                        Node = new UGTreeNode(node.Name, node)
                        {
                            ItemsCountGot = true,
                            TotalItemsCount = 0,
                        }
                    };
                    _nodeList.Add(rootNode);

                    CheckNodeIsItem(rootNode);
                    // Sent straight to the controller rather than through the GetSubCnt queue, so
                    // it does not occupy the worker.
                    _controller.GetSubCnt(node.Description.obj_id, ObjectSourcesTypes.osLocal);
                }
                else
                {
                    // A node whose parent is not yet in the tree is not stored.
                    TreeNodeStruct parentNode = FindNode(node.Description.Parent, _nodeList);

                    if (parentNode != null)
                    {
                        lock (parentNode.SubNodes)
                        {
                            // Duplicate deliveries of the same obj_id are ignored, so counts and
                            // queued requests are not repeated.
                            if (!ContainNode(parentNode.SubNodes, node.Description.obj_id))
                            {
                                TreeNodeStruct newItem = new TreeNodeStruct() {Node = new UGTreeNode(node.Name, node) };
                                parentNode.SubNodes.Add(newItem);
                                // Counts the root's children one by one as they arrive;
                                // StartIndexing later fixes the total to this count.
                                if (parentNode.Node != null && parentNode.Node.NodeInfo.Description.Id == RootId)
                                {
                                    parentNode.Node.TotalNodesCount++;
                                }
                                
                                CheckNodeIsItem(newItem);
                                // Both requests go through the worker queues, so only one of each
                                // kind is outstanding at a time.
                                GetSubCnt(node.Description.obj_id);
                                GetItemsCnt(node.Description.obj_id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnGetNode error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Matches on the obj_id Id, RootId and SubId; Type and Parent are not compared.
        /// </summary>
        private bool ContainNode(List<TreeNodeStruct> nodes, ObjId id)
        {
            foreach (TreeNodeStruct node in nodes)
            {
                if (node.Node.NodeInfo.Description.obj_id.Id == id.Id
                    && node.Node.NodeInfo.Description.obj_id.RootId == id.RootId
                    && node.Node.NodeInfo.Description.obj_id.SubId == id.SubId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Links a newly added node to every item entry with the same Id, SubId and RootId, storing
        /// the updated struct back by index. The loop does not stop at the first match, so
        /// duplicate entries all get the node.
        /// </summary>
        private bool CheckNodeIsItem(TreeNodeStruct node)
        {
            lock (_pelnerixItems)
            {
                bool resultvalue = false;
                for (int i = 0; i < _pelnerixItems.Count; i++)
                {
                    ItemStruct item = _pelnerixItems[i];
                    if (item.Id.Id == node.Node.NodeInfo.Description.Id
                        && item.Id.SubId == node.Node.NodeInfo.Description.SubId
                        && item.Id.RootId == node.Node.NodeInfo.Description.RootId)
                    {
                        item.Item = node;
                        _pelnerixItems[i] = item;
                        resultvalue = true;
                    }
                }
                return resultvalue;
            }
        }

        /// <summary>
        /// Handles data replies. A reply for an id registered by CheckEmailItems is treated as the
        /// existence check; any other reply is processed as regular data and, in Ea mode, used for
        /// attachment extraction.
        /// </summary>
        private AsyncClient.QueryState OnGotDataInfo(ObjId obj, DataInfo data, bool isNode, string toElement)
        {
            try
            {
                bool itemFounded = true;
                lock (_checkEmailItemsStruct)
                {
                    // The id is removed on its first reply, so any further reply for the same id
                    // is treated as regular data.
                    if (_checkEmailItemsStruct.Contains(obj))
                    {
                        itemFounded = false;
                        _checkEmailItemsStruct.Remove(obj);
                        // No views means the email was not found. The entry is dropped with a
                        // single warning message, and the method returns before CheckEndOperation.
                        if (data.Views.Count == 0)
                        {
                            lock (_pelnerixItems)
                            {
                                for (int i = 0; i < _pelnerixItems.Count; i++)
                                {
                                    if (_pelnerixItems[i].Id == obj)
                                    {
                                        if (!_itemsNotFountMsgShown)
                                        {
                                            WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/SomeItemNoteFound"));
                                        }
                                        _itemsNotFountMsgShown = true;
                                        _pelnerixResult = (int)ConsoleResult.Warnings;
                                        _pelnerixItems.RemoveAt(i);
                                        return AsyncClient.QueryState.qsEOF;
                                    }
                                }
                            }
                        }
                        else if (_pelnerixParameter == PelnerixParametrs.Pm)
                        {
                            _pmItems.Add(obj);
                        }
                    }
                }

                // A check reply never reaches this block, so attachments are extracted only from a
                // second reply or from items fetched through requested folders.
                if (itemFounded)
                {
                    if (_pelnerixParameter == PelnerixParametrs.Ea)
                    {
                        foreach (Data view in data.Views)
                        {
                            // Every file of every Attachment view is saved into the output
                            // directory under its name after CommonUtils.GetValidFileName.
                            if (view.Type == AsyncClient.DataTypes.Enums.ViewMode.Attachment)
                            {
                                foreach (FileInfo file in view.Files)
                                {
                                    string fileName = file.Name;
                                    fileName = CommonUtils.GetValidFileName(fileName);
                                    string savePath = Path.Combine(_pelnerixOutDir, fileName);
                                    UGController.SaveAttachFile(file, savePath, _controller);
                                }
                            }
                        }

                        // A reply for a requested email marks that entry completed. Any other
                        // reply is counted against its parent folder, and CheckParams compares
                        // that count with the folder's item total.
                        bool emailItemFounded = false;

                        lock (_pelnerixItems)
                        {
                            for (int i = 0; i < _pelnerixItems.Count; i++)
                            {
                                ItemStruct itemStruct = _pelnerixItems[i];
                                if (itemStruct.Type == ItemType.Email
                                    && itemStruct.Id.Id == obj.Id
                                    && itemStruct.Id.RootId == obj.RootId
                                    && itemStruct.Id.SubId == obj.SubId)
                                {
                                    itemStruct.IsCompleted = true;
                                    _pelnerixItems[i] = itemStruct;
                                    emailItemFounded = true;
                                    break;
                                }
                            }
                        }
                        if (!emailItemFounded)
                        {
                            TreeNodeStruct parentNode = FindNode(obj.Parent, _nodeList);
                            if (parentNode != null)
                            {
                                parentNode.ItemsAttachExtract++;
                            }
                        }
                    }
                }

                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnGotDataInfo error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// The worker is released first, even when the node is unknown, so the queue keeps moving.
        /// The node's sub-node count is then recorded, except for a node whose Description.Id
        /// equals RootId.
        /// </summary>
        private AsyncClient.QueryState OnSubCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                if (obj == _requestedSubCntItem)
                {
                    _subCntRequestedWaitHandle.Set();
                }

                TreeNodeStruct node = FindNode(obj, _nodeList);
                if (node != null && node.Node.NodeInfo.Description.Id != RootId)
                {
                    node.Node.SubnodesCountGot = true;
                    node.Node.TotalNodesCount = count;
                    // In S mode the tree is not descended further, because search does not need
                    // the folder tree. When a branch needs no more layers and the whole tree is
                    // complete, items that never matched a node are flagged.
                    if (count > 0 && _pelnerixParameter != PelnerixParametrs.S)
                    {
                        node.Node.NodesAsked = true;
                        GetSubLayer(obj);
                    }
                    else if (CheckAllNodesGot(_nodeList))
                    {
                        CheckExistsItems();
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnSubCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Only releases the sub-layer worker; the child nodes themselves arrive through NodeGot
        /// and OnGetNode.
        /// </summary>
        private AsyncClient.QueryState OnGotSubLayer(ObjId obj)
        {
            if (obj == _requestedSubLayerItem)
            {
                _subLayerRequestedWaitHandle.Set();
            }

            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Recursively true only when every node knows its sub-node count and has received that
        /// many children. For example, a root with TotalNodesCount 2 but one SubNode returns false.
        /// </summary>
        private bool CheckAllNodesGot(List<TreeNodeStruct> nodeList)
        {
            lock (nodeList)
            {
                foreach (TreeNodeStruct treeNode in nodeList)
                {
                    if (!treeNode.Node.SubnodesCountGot || treeNode.SubNodes.Count != treeNode.Node.TotalNodesCount)
                    {
                        return false;
                    }
                    if (!CheckAllNodesGot(treeNode.SubNodes))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs once the tree is complete. Any non-email item still without a node is marked
        /// ItemNotFind, which makes CheckEndOperation skip it, and produces the warning once.
        /// </summary>
        private void CheckExistsItems()
        {
            lock (_pelnerixItems)
            {
                for (int i = 0; i < _pelnerixItems.Count; i++)
                {
                    ItemStruct itemStruct = _pelnerixItems[i];
                    if (itemStruct.Type != ItemType.Email && itemStruct.Item == null)
                    {
                        itemStruct.ItemNotFind = true;
                        _pelnerixItems[i] = itemStruct;
                        if (!_itemsNotFountMsgShown)
                        {
                            WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/SomeItemNoteFound"));
                        }
                        _itemsNotFountMsgShown = true;
                        _pelnerixResult = (int)ConsoleResult.Warnings;
                    }
                }

            }
        }

        /// <summary>
        /// The worker is released first. Only the first count for a node is recorded, and items are
        /// fetched only for nodes within a requested folder, and not in S mode.
        /// </summary>
        private AsyncClient.QueryState OnItemsCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                if (obj == _requestedItemsCntItem)
                {
                    _itemsCntRequestedWaitHandle.Set();
                }

                TreeNodeStruct node = FindNode(obj, _nodeList);
                if (node != null && !node.Node.ItemsCountGot)
                {
                    node.Node.ItemsCountGot = true;
                    node.Node.TotalItemsCount = count;
                    if (count > 0 && ItemInItemsList(obj) && _pelnerixParameter != PelnerixParametrs.S)
                    {
                        _controller.GetItems(obj, ObjectSourcesTypes.osLocal);
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnItemsCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Attaches the item to its parent node, which the Lm display and Pm collection count. In
        /// Ea mode it also requests the item's data; in Pm mode it queues the id and rechecks
        /// whether collection is complete.
        /// </summary>
        private AsyncClient.QueryState ItemGot(ItemInfo item, string toElement)
        {
            try
            {

                TreeNodeStruct node = FindNode(item.Description.Parent, _nodeList);
                if (node != null)
                {
                    node.Items.Add(item);
                    if (_pelnerixParameter == PelnerixParametrs.Ea)
                    {
                        _controller.GetDataItem(item.Description.obj_id, ObjectSourcesTypes.osLocal);
                        
                    }
                    if (_pelnerixParameter == PelnerixParametrs.Pm)
                    {
                        _pmItems.Add(item.Description.obj_id);
                        CheckPmEndCollection();
                    }
                }

                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] ItemGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Collection is complete when every non-email item has a node whose received items reach
        /// its item total. The inner if is the body of the outer one, so email entries never block
        /// completion.
        /// </summary>
        private void CheckPmEndCollection()
        {
            lock (_pelnerixItems)
            {
                bool collectionCompleted = true;
                foreach (var item in _pelnerixItems)
                {
                    if (item.Item == null || item.Item.Items.Count < item.Item.Node.TotalItemsCount)
                        if (item.Type != ItemType.Email)
                        {
                            collectionCompleted = false;
                            break;
                        }
                }

                // Restarts the stopwatch so that the save time printed in OnRecoverFinished covers
                // saving only.
                if (collectionCompleted && _indexCompleted)
                {
                    _stopWatch.Reset();
                    _stopWatch.Start();
                    StartPmSaving();
                }
            }
        }

        /// <summary>
        /// Chooses the next batch size. For example, with _itemsCount 10 and 4 collected ids: the
        /// first batch sends 4 and leaves 6, the second sends 4 and leaves 2, the third sends the
        /// first 2 and leaves 0. With _itemsCount 3 and 5 ids, one batch of 3 finishes the run.
        /// </summary>
        private void StartPmSaving()
        {
            // A zero or negative /itemscount, or nothing collected, ends the run with
            // NoItemForSaving and Warnings.
            if (_pmItems.Count == 0 || _itemsCount <= 0)
            {
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/NoItemForSaving"));
                _pelnerixResult = (int)ConsoleResult.Warnings;
                _operationCompleted = true;
                return;
            }

            if (_isFirstSaving)
            {
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/StartSaving") + DateTime.Now);
                _isFirstSaving = false;
            }

            if (_pmItems.Count >= _itemsCount)
            {
                _remainingItemsCount = 0;
                StartPmSaving(_itemsCount);
            }
            else
            {
                if (_remainingItemsCount >= _pmItems.Count)
                {
                    StartPmSaving(_pmItems.Count);
                    _remainingItemsCount = _remainingItemsCount - _pmItems.Count;
                }
                else
                {
                    StartPmSaving(_remainingItemsCount);
                    _remainingItemsCount = 0;
                }
            }
        }

        /// <summary>
        /// Sends the first itemsCount ids of _pmItems; ToArray takes a snapshot, so items added
        /// meanwhile do not affect this batch.
        /// </summary>
        private void StartPmSaving(int itemsCount)
        {
            ObjId[] itemsId = new ObjId[itemsCount];
            Array.Copy(_pmItems.ToArray(), itemsId, itemsCount);

            Recover recoverInfo = new Recover()
            {
                Fname = _pelnerixOutDir,
                Items = new List<ObjId>(itemsId),
            };
            UGController.SetEncoding(ref recoverInfo, _controller);
            _controller.Client.Recover(recoverInfo);
        }

        /// <summary>
        /// Depth-first search by the base_id Id, RootId and SubId, locking each child list while it
        /// is walked. Returns null when no node matches.
        /// </summary>
        private TreeNodeStruct FindNode(BaseId nodeId, List<TreeNodeStruct> nodes)
        {
            lock (nodes)
            {
                foreach (TreeNodeStruct node in nodes)
                {
                    if (node.Node.NodeInfo.Description.base_id.Id == nodeId.Id
                        && node.Node.NodeInfo.Description.base_id.RootId == nodeId.RootId
                        && node.Node.NodeInfo.Description.base_id.SubId == nodeId.SubId)
                    {
                        return node;
                    }
                    TreeNodeStruct subNode = FindNode(nodeId, node.SubNodes);
                    if (subNode != null)
                    {
                        return subNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Produces the textual id that the list modes print and ParseItem reads back. For example,
        /// Id 26, RootId 2, SubId 3, Type 4, a parent of 1, 2, 3, 4 and message false gives
        /// "1A-2-3-4-0:1-2-3-4". The fifth field is the email flag.
        /// </summary>
        private string ConstructID(ObjId objId, bool message = false)
        {
            int isMessage = 0;
            if (message)
            {
                isMessage = 1;
            }
            return string.Format("{0:X}-{1:X}-{2:X}-{3:X}-{8}:{4:X}-{5:X}-{6:X}-{7:X}", objId.Id, objId.RootId, objId.SubId, objId.Type, objId.Parent.Id, objId.Parent.RootId, objId.Parent.SubId, objId.Parent.Type, isMessage);
        }

        /// <summary>
        /// Works on a copy of Arguments because PrepareParams takes the array by ref.
        /// </summary>
        public override ConsoleResult CheckCmdParams(bool initConsole)
        {
            string[] args = new string[Arguments.Length];
            Array.Copy(Arguments, args, Arguments.Length);

            int pos = 0;
            ConsoleResult result = PrepareParams(ref args, initConsole, ref pos);
            if (result != ConsoleResult.Successfully)
            {
                return result;
            }

            // The tokens after /auto are rejoined with single spaces, so ParsePelnerixParametrs
            // can split them again with its own rules for switches and braces.
            if (args.Length > pos && args[pos].StartsWith(AutoParam))
            {
                string parametrs = "";
                for (int i = pos + 1; i < args.Length; i++)
                {
                    parametrs = parametrs + args[i] + " ";
                }

                result = CheckPelnerixParametrs(parametrs);
            }
            else
            {
                result = ProcessParams(ref args, ref pos);
            }
            return result;
        }

        /// <summary>
        /// Parses the /auto tokens into mode, items and switches, and sets PelnerixRecoverer so
        /// that StartRecover takes this path. It returns InputError when no mode or more than one
        /// mode is given, InvalidCommand for an unknown token, and Successfully otherwise.
        /// </summary>
        private ConsoleResult CheckPelnerixParametrs(string parametrs)
        {
            try
            {
                _controller = new UGController { License = (int)License };
                PelnerixRecoverer = true;

                string[] args = ParsePelnerixParametrs(parametrs);
                if (args.Length == 0)
                {
                    return ConsoleResult.InputError;
                }
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].ToLower().StartsWith(LhParam))
                    {
                        // A second mode token is rejected.
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.Lh;
                    }
                    else if (args[i].ToLower().StartsWith(LmParam))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.Lm;
                    }
                    else if (args[i].ToLower().StartsWith(FdParam))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.Fd;
                    }
                    else if (args[i].ToLower() == EParam)
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.E;
                    }
                    else if (args[i].ToLower().StartsWith(EaParam))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.Ea;
                    }
                    else if (args[i].ToLower().StartsWith(PmParam))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.Pm;
                    }
                    else if(args[i].ToLower().StartsWith(SPelnerixParam))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.InputError;
                        }
                        _parametrIsSet = true;
                        _pelnerixParameter = PelnerixParametrs.S;
                        if (SearchFieldsIsNull())
                        {
                            string format = ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalitQueryParametr");
                            format = string.Format(format, QueryParam);
                            WriteText(format);
                        }
                    }
                    else if (args[i].ToLower().StartsWith(ItemsParam) && !args[i].ToLower().StartsWith(ItemsCountParam))
                    {
                        // Skips the switch and one separator character, strips the braces and
                        // splits on commas. For example, "/items={1, 1A-2-3-4-0:1-2-3-4}" yields
                        // "1" and "1A-2-3-4-0:1-2-3-4".
                        string arg = args[i].Substring(ItemsParam.Length + 1);
                        arg = arg.TrimStart('{');
                        arg = arg.TrimEnd('}');
                        while (true)
                        {
                            int itemEnd = arg.IndexOf(",");
                            if (itemEnd == -1)
                            {
                                break;
                            }
                            ParseItem(arg.Substring(0, itemEnd));
                            arg = arg.Substring(itemEnd + 1).TrimStart(' ');
                        }
                        ParseItem(arg);
                    }
                    else if (args[i].ToLower().StartsWith(RParam))
                    {
                        _isRecursive = true;
                    }

                    else if (args[i].ToLower().StartsWith(ItemsCountParam))
                    {
                        // A value that does not parse is only logged. The count then stays 0, and
                        // Pm later ends with NoItemForSaving.
                        try
                        {
                            string arg = args[i].Substring(ItemsCountParam.Length + 1);
                            _itemsCount = Convert.ToInt32(arg);
                            _remainingItemsCount = _itemsCount;
                        }
                        catch(Exception ex)
                        {
                            Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] _ItemsCount error. " + ex.StackTrace + "  " + ex.Message);
                        }
                    }
                    else if(args[i].ToLower().StartsWith(IndexModeParam) || args[i].ToLower().StartsWith(QueryParam))
                    {
                        continue;
                    }

                    else if (args[i].ToLower().StartsWith(PstEncodingParam))
                    {
                        try
                        {
                            string arg = args[i].Substring(PstEncodingParam.Length + 1);
                            if (arg.ToLower() == PelnerixEncoding.Ansi.ToString().ToLower())
                            {
                                _controller.PstEncoding = 1;
                            }
                            else if (arg.ToLower() == PelnerixEncoding.Unicode.ToString().ToLower())
                            {
                                _controller.PstEncoding = 2;
                            }
                            else
                            {
                                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] _PstEncoding error.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] _PstEncoding error. " + ex.StackTrace + "  " + ex.Message);
                        }
                    }
                    else if (args[i].ToLower().StartsWith(OutDirParam))
                    {
                        if (args[i].Length > OutDirParam.Length + 1)
                        {
                            _pelnerixOutDir = args[i].Substring(OutDirParam.Length + 1);
                        }
                        if (!ZlpIOHelper.DirectoryExists(_pelnerixOutDir))
                        {
                            try
                            {
                                ZlpIOHelper.CreateDirectory(_pelnerixOutDir);
                            }
                            catch (Exception ex)
                            {
                                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalitOutDirParametr"));
                                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] CreateOutDir error. " + ex.StackTrace + "  " + ex.Message);
                                _pelnerixResult = (int)ConsoleResult.InitializingError;
                                _operationCompleted = true;
                            }
                        }
                    }
                    else if (args[i].ToLower().StartsWith(OutputFileParam))
                    {
                        string outputFileName = "";

                        if (args[i].Length > OutputFileParam.Length + 1)
                        {
                            outputFileName = args[i].Substring(OutputFileParam.Length + 1);
                        }
                        if (!string.IsNullOrEmpty(outputFileName))
                        {
                            if (!ZlpIOHelper.FileExists(outputFileName))
                            {
                                try
                                {
                                    File.Create(outputFileName).Dispose();
                                    _pelnerixOutFile = outputFileName;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] _OutputFile error. " + ex.StackTrace + "  " + ex.Message);
                                }
                            }
                            else
                            {
                                _pelnerixOutFile = outputFileName;
                            }

                            foreach (string text in _messagesList)
                            {
                                WriteFile(text);
                            }
                        }
                    }
                    else
                    {
                        ErrorParameter = args[i];
                        return ConsoleResult.InvalidCommand;
                    }

                }
                if (!_parametrIsSet)
                {
                    return ConsoleResult.InputError;
                }
                return ConsoleResult.Successfully;
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] CheckPelnerixParametrs error. " + ex.StackTrace + "  " + ex.Message);
                return ConsoleResult.InvalidCommand;
            }
        }

        /// <summary>
        /// In demo mode a blocked source returns Warnings before anything else runs. Without /auto
        /// the base recovery runs.
        /// </summary>
        public override int StartRecover()
        {
            if (CheckDemoLimitation())
            {
                return (int)ConsoleResult.Warnings;
            }

            if (PelnerixRecoverer)
            {
                InitPelnerixController();
                return RecoverPelnerix();
            }
            return base.StartRecover();
        }

        /// <summary>
        /// Outside demo mode this returns false. In demo mode it returns true for an extension in
        /// the configured list; otherwise it opens the source with a temporary license-0 controller
        /// and asks it for CheckDemoLimitations.
        /// </summary>
        private bool CheckDemoLimitation()
        {
            if (!ProductManager.IsDemo)
            {
                return false;
            }

            List<string> supportedExtensions = new List<string>(ProductManager.ReadResourceDefault("Options/OlrExtensionsList", "pst;ost").ToLower().Split(new[] { ';' }));
            string path = FilePaths[0];
            string extension = ZlpPathHelper.GetExtension(path).TrimStart('.').ToLower();
            if (supportedExtensions.Contains(extension))
            {
                string errorMessage = string.Format(Dialogs.DemoLimitMessageText, ProductManager.OrderUrl);
                Console.WriteLine(errorMessage);
                return true;
            }

            // TreeRootGot asks for the version. The loop waits for the controller's
            // ExchangeVersion to be filled and afterwards waits for IsConnected to clear after
            // Close.
            _controller = new UGController { License = 0 };
            _controller.TreeRootGot += TreeRootGot;
            _controller.ConnectConsoleRecoverer(FilePaths[0]);
            while (string.IsNullOrEmpty(_controller.ExchangeVersion))
            {
                Thread.Sleep(100);
            }

            bool checkResult = _controller.CheckDemoLimitations();
            _controller.Close();
            while (_controller.IsConnected)
            {
                Thread.Sleep(100);
            }
            return checkResult;
        }

        private AsyncClient.QueryState TreeRootGot(NodeInfo node, string toElement)
        {
            _controller.GetExchangeVersion();
            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// True when no text field was given and neither date parsed; a has_attach value counts as
        /// given.
        /// </summary>
        private bool SearchFieldsIsNull()
        {
            if (string.IsNullOrEmpty(_searchFields.HasWords)
                && string.IsNullOrEmpty(_searchFields.NoWords)
                && string.IsNullOrEmpty(_searchFields.HasAttach)
                && string.IsNullOrEmpty(_searchFields.From)
                && string.IsNullOrEmpty(_searchFields.To)
                && string.IsNullOrEmpty(_searchFields.Subject)
                && !_isDateFromSet
                && !_isDateToSet)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the joined arguments at switches and consumes the first /query block. For
        /// example, "lh /items={1} /r" yields "lh", "/items={1}" and "/r". Text before the first
        /// switch becomes one token, and the last piece is always added, so the array is never
        /// empty.
        /// </summary>
        private string[] ParsePelnerixParametrs(string parametrs)
        {
            bool queryParametrIsSet = false;
            List<string> argsList = new List<string>();
            parametrs = parametrs.TrimEnd(' ');
            parametrs = parametrs.TrimStart(' ');
            while (true)
            {
                int argumentPosition = IndexOfSwitch(parametrs);
                if (argumentPosition != -1)
                {
                    // Cuts out the braced query. For "s /query={from=a|subject=b}" it parses
                    // "from=a|subject=b" and leaves "s /query", so "/query" stays as a bare token
                    // that the caller skips. The query ends at the first '}'.
                    if (parametrs.Substring(argumentPosition).ToLower().StartsWith(QueryParam) && !queryParametrIsSet)
                    {
                        string queryString = parametrs.Substring(argumentPosition + QueryParam.Length + 2);
                        int endPosition = queryString.IndexOf("}");
                        if (endPosition != -1)
                        {
                            queryString = queryString.Substring(0, endPosition);
                            ParseQueryParam(queryString);
                            queryParametrIsSet = true;
                            parametrs = parametrs.Substring(0, argumentPosition + QueryParam.Length)
                                + parametrs.Substring(argumentPosition + QueryParam.Length + 3 + queryString.Length);
                        }
                    }
                }
                // When the text starts with a switch, the search restarts after its slash to find
                // where that switch ends.
                if (argumentPosition == 0)
                {
                    argumentPosition = IndexOfSwitch(parametrs.Substring(1));
                    if (argumentPosition != -1)
                    {
                        argumentPosition++;
                    }
                }
                if (argumentPosition == -1)
                {
                    argsList.Add(parametrs);
                    break;
                }
                
                argsList.Add(parametrs.Substring(0, argumentPosition).TrimStart(' ').TrimEnd(' '));
                parametrs = parametrs.Substring(argumentPosition);
            }
            return argsList.ToArray();
        }

        // a switch starts the string or follows a blank; a '/' inside a value (a path) does not start one
        private static int IndexOfSwitch(string parametrs)
        {
            // Returns the first '/' that starts the text or follows a space. For example, "a/b /r"
            // returns 4, and -1 means none.
            int position = parametrs.IndexOf("/");
            while (position > 0 && parametrs[position - 1] != ' ')
            {
                position = parametrs.IndexOf("/", position + 1);
            }
            return position;
        }

        // format: 'paremetrName1=value1 | paremetrName2=value2'
        private void ParseQueryParam(string str)
        {
            // Each part is trimmed of spaces and semicolons, and empty parts are skipped. Any bad
            // part sets Warnings and prints the message once.
            string[] paramsArray = str.Split('|');
            foreach (string param in paramsArray)
            {
                string parametr = param;
                parametr = parametr.Trim(' ');
                parametr = parametr.Trim(';');
                if (!string.IsNullOrEmpty(parametr))
                {
                    // A value containing '=' splits into more than two parts and is rejected.
                    string[] pair = parametr.Split('=');
                    if (pair.Length != 2)
                    {
                        if (!_invalidSearchQueryParamMsgShown)
                        {
                            WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidQueryParametr"));
                        }
                        _invalidSearchQueryParamMsgShown = true;
                        _pelnerixResult = (int)ConsoleResult.Warnings;
                    }
                    else
                    {
                        switch (pair[0].ToLower())
                        {
                            case "has_words":
                                _searchFields.HasWords = pair[1];
                                break;
                            case "no_words":
                                _searchFields.NoWords = pair[1];
                                break;
                            // Only values starting with true or false are accepted, stored as "1"
                            // or "0".
                            case "has_attach":
                                if (pair[1].ToLower().StartsWith("true"))
                                {
                                    _searchFields.HasAttach = "1";
                                }
                                else if (pair[1].ToLower().StartsWith("false"))
                                {
                                    _searchFields.HasAttach = "0";
                                }
                                else
                                {
                                    if (!_invalidSearchQueryParamMsgShown)
                                    {
                                        WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidQueryParametr"));
                                    }
                                    _invalidSearchQueryParamMsgShown = true;
                                    _pelnerixResult = (int)ConsoleResult.Warnings;
                                }
                                break;
                            case "from":
                                _searchFields.From = pair[1];
                                break;
                            case "to":
                                _searchFields.To = pair[1];
                                break;
                            case "subject":
                                _searchFields.Subject = pair[1];
                                break;
                            // Parsed with the current culture. On failure the date is reset to
                            // MinValue and its set flag is left unchanged.
                            case "datefrom":
                                try
                                {
                                    _searchFields.DateFrom = DateTime.Parse(pair[1]);
                                    _isDateFromSet = true;
                                }
                                catch
                                {
                                    _searchFields.DateFrom = DateTime.MinValue;
                                    if (!_invalidSearchQueryParamMsgShown)
                                    {
                                        WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidQueryParametr"));
                                    }
                                    _invalidSearchQueryParamMsgShown = true;
                                    _pelnerixResult = (int)ConsoleResult.Warnings;
                                }
                                break;
                            case "dateto":
                                try
                                {
                                    _searchFields.DateTo = DateTime.Parse(pair[1]);
                                    _isDateToSet = true;
                                }
                                catch
                                {
                                    _searchFields.DateTo = DateTime.MinValue;
                                    if (!_invalidSearchQueryParamMsgShown)
                                    {
                                        WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidQueryParametr"));
                                    }
                                    _invalidSearchQueryParamMsgShown = true;
                                    _pelnerixResult = (int)ConsoleResult.Warnings;
                                }
                                break;
                            default:
                                if (!_invalidSearchQueryParamMsgShown)
                                {
                                    WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidQueryParametr"));
                                }
                                _invalidSearchQueryParamMsgShown = true;
                                _pelnerixResult = (int)ConsoleResult.Warnings;
                                break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Reads one /items entry in the ConstructID format. The first four fields and the four
        /// parent fields are hex, and the fifth is decimal: 1 means Email, anything else Folder.
        /// For example, "1A-2-3-4-1:1-2-3-4" gives Id 26 and an email item. An entry without ':'
        /// must equal RootId.
        /// </summary>
        private void ParseItem(string item)
        {
            try
            {
                int indexOf = item.IndexOf(":");
                if (indexOf > 0)
                {
                    ObjId objId = new ObjId();
                    string[] itemIds = item.Substring(0, indexOf).Split('-');
                    string[] parentIds = item.Substring(indexOf + 1).Split('-');
                    // At least five item fields and four parent fields are needed; extra fields
                    // are ignored.
                    if (itemIds.Length < 5 || parentIds.Length < 4)
                    {
                        throw new Exception();
                    }

                    objId.Id = UInt64.Parse(itemIds[0], NumberStyles.HexNumber);
                    objId.RootId = UInt64.Parse(itemIds[1], NumberStyles.HexNumber);
                    objId.SubId = UInt64.Parse(itemIds[2], NumberStyles.HexNumber);
                    objId.Type = UInt32.Parse(itemIds[3], NumberStyles.HexNumber);
                    objId.Parent.Id = UInt64.Parse(parentIds[0], NumberStyles.HexNumber);
                    objId.Parent.RootId = UInt64.Parse(parentIds[1], NumberStyles.HexNumber);
                    objId.Parent.SubId = UInt64.Parse(parentIds[2], NumberStyles.HexNumber);
                    objId.Parent.Type = UInt32.Parse(parentIds[3], NumberStyles.HexNumber);
                    ItemStruct pelnerixItem = new ItemStruct() {Id = objId};

                    int itemType = Int32.Parse(itemIds[4]);
                    if (itemType == (int)ItemType.Email)
                    {
                        // Email entries are refused in the list modes, which work on folders. The
                        // check reads the mode parsed so far, which is Lh before any mode token.
                        if (_pelnerixParameter == PelnerixParametrs.Lh
                            || _pelnerixParameter == PelnerixParametrs.Lm
                            || _pelnerixParameter == PelnerixParametrs.Fd)
                        {
                            if (!_cannotUseEmailMsgShown)
                            {
                                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/BadItem"));
                            }
                            _cannotUseEmailMsgShown = true;
                            _pelnerixResult = (int)ConsoleResult.Warnings;
                            return;
                        }
                        pelnerixItem.Type = ItemType.Email;
                    }
                    else
                    {
                        pelnerixItem.Type = ItemType.Folder;
                    }

                    // An entry equal to one already in the list is not added again.
                    if (!_pelnerixItems.Contains(pelnerixItem))
                    {
                        _pelnerixItems.Add(pelnerixItem);
                    }
                }
                else
                {
                    int rootFolder = Int32.Parse(item);
                    if (rootFolder == RootId)
                    {
                        _needAddRootItem = true;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] Creating xml report error. " + item + "  " + ex.StackTrace + "  " + ex.Message);
                _incorrectItemMsgShown = true;
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/ParseItemError"));
                _pelnerixResult = (int)ConsoleResult.Warnings;
            }
        }

        /// <summary>
        /// Decides completion for Lh, Lm, Fd and Ea and returns whether the run is done. The other
        /// modes return false, because their completion is handled by the save and search handlers.
        /// </summary>
        private bool CheckEndOperation()
        {
            try
            {
                if (_pelnerixParameter == PelnerixParametrs.Lh
                    || _pelnerixParameter == PelnerixParametrs.Lm
                    || _pelnerixParameter == PelnerixParametrs.Fd)
                {
                    
                    lock (_pelnerixItems)
                    {
                        foreach (ItemStruct pelnerixItem in _pelnerixItems)
                        {
                            // An item is finished when it is completed, flagged as not found, or
                            // its node passes CheckParams for the mode. One unfinished item
                            // postpones everything.
                            if (!pelnerixItem.IsCompleted && !pelnerixItem.ItemNotFind && !CheckParams(pelnerixItem.Item))
                            {
                                return false;
                            }
                        }
                        lock (_lockObj)
                        {
                            foreach (ItemStruct pelnerixItem in _pelnerixItems)
                            {
                                if (!pelnerixItem.ItemNotFind)
                                {
                                    DisplayResults(pelnerixItem.Item);
                                }
                            }
                            // DisplayResults returns early once _operationCompleted is set, and
                            // this flag is set inside the same lock, so a later call prints
                            // nothing.
                            if (_isNoResults && !_operationCompleted)
                            {
                                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/ItemsNotFound"));
                            }
                            _operationCompleted = true;
                        }
                    }
                    return true;
                }
                if (_pelnerixParameter == PelnerixParametrs.Ea)
                {
                    lock (_pelnerixItems)
                    {
                        foreach (ItemStruct pelnerixItem in _pelnerixItems)
                        {
                            if (!pelnerixItem.IsCompleted)
                            {
                                // A pending email entry is finished only when its data arrives; a
                                // folder is finished when every item's data has been counted.
                                if (pelnerixItem.Type != ItemType.Folder || !CheckParams(pelnerixItem.Item))
                                {
                                    return false;
                                }
                            }
                        }
                        _operationCompleted = true;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] CheckEndOperation error. " + ex.StackTrace + "  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Reports whether a node, and its subtree when recursive, has received everything the mode
        /// needs. A null node means the item has not been matched yet.
        /// </summary>
        private bool CheckParams(TreeNodeStruct item)
        {
            try
            {
                if (item == null)
                {
                    return false;
                }
                bool isSet = false;

                if (_pelnerixParameter == PelnerixParametrs.Lh)
                {
                    // Lh needs all children, Lm needs all items and Ea needs an extraction count
                    // equal to the item total. Each also needs the relevant count to be known.
                    isSet = item.SubNodes.Count >= item.Node.TotalNodesCount && item.Node.SubnodesCountGot;
                }
                else if (_pelnerixParameter == PelnerixParametrs.Lm)
                {
                    isSet = item.Items.Count == item.Node.TotalItemsCount && item.Node.ItemsCountGot;
                }
                else if (_pelnerixParameter == PelnerixParametrs.Fd && item.Node.ItemsCountGot)
                {
                    return true;
                }
                else if (_pelnerixParameter == PelnerixParametrs.Ea)
                {
                    isSet = item.ItemsAttachExtract == item.Node.TotalItemsCount && item.Node.ItemsCountGot;
                }

                // In recursive mode Lm also needs the node's children before descending. A node
                // that UGTree.NodeIsMailbox accepts and that has no children yet counts as
                // unfinished.
                if (isSet)
                {
                    if (!_isRecursive)
                    {
                        return true;
                    }

                    if (_pelnerixParameter == PelnerixParametrs.Lm)
                    {
                        if (item.SubNodes.Count < item.Node.TotalNodesCount || !item.Node.SubnodesCountGot)
                        {
                            return false;
                        }
                    }
                    
                    lock (item.SubNodes)
                    {
                        if (UGTree.NodeIsMailbox(item.Node) && item.SubNodes.Count == 0)
                        {
                            return false;
                        }
                        foreach (TreeNodeStruct node in item.SubNodes)
                        {
                            if (!CheckParams(node))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] CheckParams error. " + ex.StackTrace + "  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Prints one node's results. Lh writes a line per child and recurses when recursive, Lm
        /// writes a line per item and recurses, and Fd writes a single line for the node itself.
        /// </summary>
        private void DisplayResults(TreeNodeStruct item)
        {
            try
            {
                if (_operationCompleted)
                {
                    return;
                }

                if (_pelnerixParameter == PelnerixParametrs.Lh)
                {
                    lock (item.SubNodes)
                    {
                        foreach (TreeNodeStruct subNode in item.SubNodes)
                        {
                            _isNoResults = false;
                            // The line holds the child's id, its name and the parent's id,
                            // tab-separated, with the ids in the ConstructID format.
                            WriteText(String.Format("{0}\t{1}\t{2}", ConstructID(subNode.Node.NodeInfo.Description.obj_id), subNode.Node.NodeInfo.Name, ConstructID(item.Node.NodeInfo.Description.obj_id)));
                            if (_isRecursive)
                            {
                                DisplayResults(subNode);
                            }
                        }
                    }
                }
                else if (_pelnerixParameter == PelnerixParametrs.Lm)
                {
                    foreach (ItemInfo itemInfo in item.Items)
                    {
                        WriteMessage(itemInfo);
                    }
                    if (_isRecursive)
                    {
                        lock (item.SubNodes)
                        {
                            foreach (TreeNodeStruct subNode in item.SubNodes)
                            {
                                DisplayResults(subNode);
                            }
                        }
                    }
                }
                else if (_pelnerixParameter == PelnerixParametrs.Fd)
                {
                    _isNoResults = false;
                    // The line holds the id, name, item count and folder type. An IconId not
                    // defined in FolderType prints as its number.
                    string result = String.Format("{0}\t{1}\t{2}\t{3}", ConstructID(item.Node.NodeInfo.Description.obj_id), item.Node.NodeInfo.Name, item.Node.TotalItemsCount, (FolderType)item.Node.NodeInfo.IconId);
                    WriteText(result);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] DisplayResults error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The subject is the third Data entry when there are more than two entries, cast to
        /// SimpleField. The id is printed with the message flag set to 1.
        /// </summary>
        private void WriteMessage(ItemInfo itemInfo)
        {
            _isNoResults = false;
            string itemSubject = "";
            if (itemInfo.Data.Count > 2)
            {
                itemSubject = ((SimpleField)itemInfo.Data[2]).Text;
            }

            string str = String.Format("{0}\t{1}", ConstructID(itemInfo.Description.obj_id, true), itemSubject);
            WriteText(str);
        }

        /// <summary>
        /// Tells OnItemsCntGot whether a node belongs to a requested folder (or lies below one when
        /// recursive), so items are fetched only there.
        /// </summary>
        private bool ItemInItemsList(ObjId objId)
        {
            try
            {
                lock (_pelnerixItems)
                {
                    foreach (ItemStruct item in _pelnerixItems)
                    {
                        if (item.Type == ItemType.Folder && ItemInList(item.Item, objId))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] ItemInItemsList error. " + ex.StackTrace + "  " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Matches on Description Id, RootId and SubId, descending into children only when /r was
        /// given.
        /// </summary>
        private bool ItemInList(TreeNodeStruct item, ObjId objId)
        {
            if (item == null)
            {
                return false;
            }

            if (item.Node.NodeInfo.Description.Id == objId.Id && item.Node.NodeInfo.Description.RootId == objId.RootId && item.Node.NodeInfo.Description.SubId == objId.SubId)
            {
                return true;
            }

            if (_isRecursive)
            {
                lock (item.SubNodes)
                {
                    foreach (TreeNodeStruct subNode in item.SubNodes)
                    {
                        if (ItemInList(subNode, objId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registers every email item for the existence check and requests its data; OnGotDataInfo
        /// consumes the reply.
        /// </summary>
        private void CheckEmailItems()
        {
            lock (_pelnerixItems)
            {
                foreach (ItemStruct pelnerixItem in _pelnerixItems)
                {
                    if (pelnerixItem.Type == ItemType.Email)
                    {
                        lock (_checkEmailItemsStruct)
                        {
                            _checkEmailItemsStruct.Add(pelnerixItem.Id);
                        }
                        _controller.GetDataItem(pelnerixItem.Id, ObjectSourcesTypes.osLocal);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds FindFields from the parsed query, adds the dates only when they pass the
        /// checks, then asks the controller to start the search. The controller answers through
        /// OnStartedSearch.
        /// </summary>
        private void StartSearch()
        {
            _searchQuery.FindFields.Clear();
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.DoesntHaveWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.From);
            AddSearchField(ref _searchQuery.FindFields, SearchField.To);
            AddSearchField(ref _searchQuery.FindFields, SearchField.Subject);
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasAttach);
            bool isDateValid = true;

            // Counts how many date texts are empty. Exactly one gives the date-format warning;
            // with both empty, a DateTo earlier than DateFrom gives the range warning.
            int dateResult = 0;
            if (string.IsNullOrEmpty(GetSearchFieldText(SearchField.DateTo)))
            {
                dateResult++;
            }
            if (string.IsNullOrEmpty(GetSearchFieldText(SearchField.DateFrom)))
            {
                dateResult++;
            }

            if (dateResult == 1)
            {
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidDateFormatConsole"));
                _pelnerixResult = (int)ConsoleResult.Warnings;
                isDateValid = false;
            }
            else if (dateResult == 2 && _searchFields.DateTo < _searchFields.DateFrom)
            {
                WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/InvalidDateRangeConsole"));
                _pelnerixResult = (int)ConsoleResult.Warnings;
                isDateValid = false;
            }

            if (isDateValid)
            {
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateFrom);
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateTo);
            }
            _controller.StartSearch();
        }

        /// <summary>
        /// Returns Error when the control has no name for the field, NotAdded for empty text, and
        /// Added after appending the field.
        /// </summary>
        private AsfResult AddSearchField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = UGPelnerixSearchControl.GetSearchFieldName(field);
            string fieldText = GetSearchFieldText(field);

            if (!string.IsNullOrEmpty(fieldName))
            {
                if (!string.IsNullOrEmpty(fieldText))
                {
                    FindField fld = new FindField { FieldName = fieldName, FindString = fieldText };
                        fieldList.Add(fld);

                        return AsfResult.Added;
                }

                return AsfResult.NotAdded;
            }
            return AsfResult.Error;
        }

        /// <summary>
        /// Null and "*" both mean no filter for the text fields. A date is returned as dd.MM.yyyy
        /// text only when it was set and the other date is not MinValue.
        /// </summary>
        private string GetSearchFieldText(SearchField field)
        {
            switch (field)
            {
                case SearchField.HasWords:
                    if (_searchFields.HasWords == null || _searchFields.HasWords == "*")
                    {
                        return string.Empty;
                    }
                    return _searchFields.HasWords;
                case SearchField.DoesntHaveWords:
                    if (_searchFields.NoWords == null || _searchFields.NoWords == "*")
                    {
                        return string.Empty;
                    }
                    return _searchFields.NoWords;
                case SearchField.From:
                    if (_searchFields.From == null || _searchFields.From == "*")
                    {
                        return string.Empty;
                    }
                    return _searchFields.From;
                case SearchField.To:
                    if (_searchFields.To == null || _searchFields.To == "*")
                    {
                        return string.Empty;
                    }
                    return _searchFields.To;
                case SearchField.Subject:
                    if (_searchFields.Subject == null || _searchFields.Subject == "*")
                    {
                        return string.Empty;
                    }
                    return _searchFields.Subject;

                case SearchField.DateFrom:
                    if (!_isDateFromSet)
                    {
                        return string.Empty;
                    }
                    if (_searchFields.DateTo != DateTime.MinValue)
                    {
                        return _searchFields.DateFrom.ToString("dd.MM.yyyy");
                    }
                    return string.Empty;

                case SearchField.DateTo:
                    if (!_isDateToSet)
                    {
                        return string.Empty;
                    }
                    if (_searchFields.DateFrom != DateTime.MinValue)
                    {
                        return _searchFields.DateTo.ToString("dd.MM.yyyy");
                    }
                    return string.Empty;
                case SearchField.HasAttach:
                    if (_searchFields.HasAttach == null)
                    {
                        return string.Empty;
                    }
                    return _searchFields.HasAttach;
            }
            return "";
        }

        /// <summary>
        /// Reparses the dd.MM.yyyy text and stores it as eight digits, yyyyMMdd, with the year
        /// padded to four digits and the month and day to two. Text that does not parse is not
        /// added.
        /// </summary>
        private AsfResult AddSearchDateField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = UGPelnerixSearchControl.GetSearchFieldName(field);
            string fieldText = GetSearchFieldText(field);

            if (string.IsNullOrEmpty(fieldName))
            {
                return AsfResult.Error;
            }

            if (string.IsNullOrEmpty(fieldText))
            {
                return AsfResult.NotAdded;
            }

            DateTime date;
            if (DateTime.TryParseExact(fieldText, "dd.MM.yyyy", new DateTimeFormatInfo(), DateTimeStyles.None, out date))
            {
                FindField fld = new FindField { FieldName = fieldName, FindString = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00") };
                fieldList.Add(fld);

                return AsfResult.Added;
            }

            return AsfResult.NotAdded;
        }

        /// <summary>
        /// Runs the query on the searcher and requests every result item, counting them. With no
        /// results the run ends with ItemsNotFound and Warnings.
        /// </summary>
        private AsyncClient.QueryState OnStartedSearch(Searcher searcher)
        {
            try
            {
                _searchQuery.DateOrder = false;
                searcher.DoSearch(_searchQuery);
                SearchResultInfo item = null;
                while (searcher.GetNextSearchValue(ref item))
                {
                    _searchFoundCount++;
                    _controller.GetSearchItem(item);
                }
                _isSearchCompleted = true;
                if (_searchFoundCount == 0)
                {
                    WriteText(ProductManager.ReadResource("App/Strings/CommandLine/Testing/ItemsNotFound"));
                    _pelnerixResult = (int)ConsoleResult.Warnings;
                    _operationCompleted = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }

            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// In S mode each received item is printed as a message line. In other modes it is handled
        /// as a normal ItemGot.
        /// </summary>
        private AsyncClient.QueryState SearchItemGot(ItemInfo item, string toElement)
        {
            try
            {
                _searchReceivedCount++;
                if (_pelnerixParameter != PelnerixParametrs.S)
                {
                    return ItemGot(item, toElement);
                }

                WriteMessage(item);
                if (_isSearchCompleted && _searchFoundCount == _searchReceivedCount)
                {
                    _operationCompleted = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }

            return AsyncClient.QueryState.qsEOF;
        }

        /// <summary>
        /// Each line goes to the console and, through WriteFile, to the output file or the buffer.
        /// </summary>
        private void WriteText(string text)
        {
            Console.WriteLine(text);
            WriteFile(text);
        }

        /// <summary>
        /// Appends with "\n" once the output file is known; until then the line is buffered for the
        /// /outputfile replay.
        /// </summary>
        private void WriteFile(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(_pelnerixOutFile))
                {
                    File.AppendAllText(_pelnerixOutFile, text + "\n");
                }
                else
                {
                    _messagesList.Add(text);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] WriteFile error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Enqueues the id and wakes the worker.
        /// </summary>
        private void GetSubLayer(ObjId obj)
        {
            try
            {
                lock (_getSubLayerList)
                {
                    _getSubLayerList.Add(obj);
                }
                _getSubLayersWaitHandle.Set();
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetSubLayer error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Worker loop for sub layers; see the field comment for the handshake. It waits on the
        /// wait handle whenever the queue is empty.
        /// </summary>
        private void GetSubLayer()
        {
            try
            {
                while (!_getSubLayerBreakFlag)
                {
                    ObjId obj = null;
                    lock (_getSubLayerList)
                    {
                        if (_getSubLayerList.Count > 0)
                        {
                            obj = _getSubLayerList[0];
                        }
                    }
                    if (obj == null)
                    {
                        _getSubLayersWaitHandle.WaitOne();
                        continue;
                    }
                    _requestedSubLayerItem = obj;

                    _controller.GetSubLayer(_requestedSubLayerItem, ObjectSourcesTypes.osLocal);
                    // Blocks until OnGotSubLayer sees the reply for this id. The id stays at the
                    // head of the queue until then.
                    _subLayerRequestedWaitHandle.WaitOne();

                    lock (_getSubLayerList)
                    {
                        _getSubLayerList.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetSubLayerThread error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Enqueues the id and wakes the sub-count worker.
        /// </summary>
        private void GetSubCnt(ObjId obj)
        {
            try
            {
                lock (_getSubCntList)
                {
                    _getSubCntList.Add(obj);
                }
                _getSubCntWaitHandle.Set();
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetSubCnt error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Worker loop for sub-node counts, released by OnSubCntGot when the reply matches the
        /// requested id.
        /// </summary>
        private void GetSubCnt()
        {
            try
            {
                while (!_getSubCntBreakFlag)
                {
                    ObjId obj = null;
                    lock (_getSubCntList)
                    {
                        if (_getSubCntList.Count > 0)
                        {
                            obj = _getSubCntList[0];
                        }
                    }
                    if (obj == null)
                    {
                        _getSubCntWaitHandle.WaitOne();
                        continue;
                    }
                    _requestedSubCntItem = obj;

                    _controller.GetSubCnt(_requestedSubCntItem, ObjectSourcesTypes.osLocal);
                    _subCntRequestedWaitHandle.WaitOne();

                    lock (_getSubCntList)
                    {
                        _getSubCntList.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetSubCntThread error. " + ex.StackTrace + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Enqueues the id and wakes the item-count worker.
        /// </summary>
        private void GetItemsCnt(ObjId obj)
        {
            try
            {
                lock (_getItemsCntList)
                {
                    _getItemsCntList.Add(obj);
                }
                _getItemsCntWaitHandle.Set();
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetItemsCntThread error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Worker loop for item counts, released by OnItemsCntGot when the reply matches the
        /// requested id.
        /// </summary>
        private void GetItemsCnt()
        {
            try
            {
                while (!_getItemsCntBreakFlag)
                {
                    ObjId obj = null;
                    lock (_getItemsCntList)
                    {
                        if (_getItemsCntList.Count > 0)
                        {
                            obj = _getItemsCntList[0];
                        }
                    }
                    if (obj == null)
                    {
                        _getItemsCntWaitHandle.WaitOne();
                        continue;
                    }
                    _requestedItemsCntItem = obj;
                    _controller.GetItemsCnt(_requestedItemsCntItem, ObjectSourcesTypes.osLocal);
                    _itemsCntRequestedWaitHandle.WaitOne();

                    lock (_getItemsCntList)
                    {
                        _getItemsCntList.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ServiceClasses.LogType.Fatal, "[ConsoleRecovererPelnerix] GetItemsCntThread error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A class, so the same instance is shared by the tree and by ItemStruct.Item. Items and
        /// SubNodes also serve as lock objects. ItemsAttachExtract counts the data replies received
        /// for this node's items in Ea mode.
        /// </summary>
        private class TreeNodeStruct
        {
            public UGTreeNode Node;
            public readonly List<ItemInfo> Items;
            public readonly List<TreeNodeStruct> SubNodes;
            public int ItemsAttachExtract;

            public TreeNodeStruct()
            {
                SubNodes = new List<TreeNodeStruct>();
                Items = new List<ItemInfo>();
            }
        }

        /// <summary>
        /// The values match the fifth field of an /items entry and the flag written by ConstructID.
        /// </summary>
        private enum ItemType
        {
            Folder = 0,
            Email = 1,
        }

        /// <summary>
        /// A struct, so any change must be written back into _pelnerixItems by index. Item links
        /// the matched tree node; IsCompleted and ItemNotFind both release the entry in
        /// CheckEndOperation.
        /// </summary>
        private struct ItemStruct
        {
            public ObjId Id;
            public ItemType Type;
            public TreeNodeStruct Item;
            public bool IsCompleted;
            public bool ItemNotFind;
        }

        /// <summary>
        /// Only the member names are used, in the /pstencoding comparison; the values sent to the
        /// controller are set separately.
        /// </summary>
        private enum PelnerixEncoding
        {
            Unicode = 0,
            Ansi = 1,
        }
        /// <summary>
        /// Used only to print a node's IconId as a name in Fd output.
        /// </summary>
        private enum FolderType
        {
            Calendar = 2,
            Contact = 5,
            Database = 6,
            Folder = 7,
            Journal = 8,
            Mailbox = 9,
            StickyNote = 11,
            Task = 13,
        }

        /// <summary>
        /// _pelnerixParameter is assigned one of the first seven members by the mode tokens.
        /// </summary>
        private enum PelnerixParametrs
        {
            Lh = 0,
            Lm = 1,
            Fd = 2,
            E = 3,
            Ea = 4,
            Pm = 5,
            S = 6,
            Items = 7,
            R = 8,
            ItemsCount = 9,
            IndexMode = 10,
            Query = 11,
            PstEncoding = 12,
            OutDir = 13,
        }

        /// <summary>
        /// Filled by ParseQueryParam, where null means not given. The dates need the separate set
        /// flags because DateTime has no null.
        /// </summary>
        private struct QueryStruct
        {
            public string HasWords;
            public string NoWords;
            public string HasAttach;
            public string From;
            public string To;
            public string Subject;
            public DateTime DateFrom;
            public DateTime DateTo;
        }
    }

    
}
