using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using injector.sqlwrapper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using LordaRio.UI.UserControls;
using Logger = LordaRio.ServiceClasses.Logger;

namespace LordaRio.UI
{
    public class SqlInjectionController
    {
        public class InjectionDataBuffer : IDisposable
        {
            // Buffer length is 1MB (by default).
            public uint BufferSize = 1048576;
            public byte[] DataBuffer;
            private GCHandle _gch;
            public IntPtr Pointer
            {
                get { return _gch.AddrOfPinnedObject(); }
            }
            private bool _disposed;

            public InjectionDataBuffer()
            {
                AllocHandle();
            }

            ~InjectionDataBuffer()
            {
                Dispose(false);
            }

            private void AllocHandle()
            {
                try
                {
                    DataBuffer = new byte[BufferSize];
                    _gch = GCHandle.Alloc(DataBuffer, GCHandleType.Pinned);
                }
                catch( Exception e )
                {
                    Logger.Log(LogType.Error, e.Message + " " + e.StackTrace, false);
                }
            }

            public void Free()
            {
                _gch.Free();
            } 
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                if( !_disposed )
                    Free();
                _disposed = true;
            }

            public void ReinitBufferSize(uint newSize)
            {
                Free();
                BufferSize = newSize;
                AllocHandle();
            }
        }		

        public class InjectionNodeStruct
        {
            public UGTreeNode SourceNode;
            public NodeInfo CreatedNode;
            public UGTreeNode DestinationNode;
            public bool InjectionEnd;
            public bool SchemeOnly;
            public bool IsOriginal;
            public string OriginalTableName = string.Empty;
            public string ObjectNewName = string.Empty;
            public InjectionDataBuffer InjectionBuffer = new InjectionDataBuffer();
            public uint ReceivedItemsCount;
            public uint ExportedItemsCount;

            public bool UnselectSuccessfullyExportedItems;

            public ulong SourceNodeId
            { get { return SourceNode.NodeInfo.Description.Id; } }
            public ObjId SourceNodeObjId
            { get { return SourceNode.NodeInfo.Description.obj_id; } }
        }

        private bool _createObjectsIsProcessing;
        private bool _exportRowsIsProcessing;
        private bool _injectionComplete;
        private bool _abortInjection;

        private InjectionCounter _injectionCounter = new InjectionCounter();
        private List<InjectionNodeStruct> _objectsInjectionList = new List<InjectionNodeStruct>();
        public List<InjectionNodeStruct> InjectionNodes = new List<InjectionNodeStruct>();
        private readonly UGController _controller;

        private List<UGTreeNode> _notAddedSearchesList = new List<UGTreeNode>();
        private List<UGTreeNode> _unselectEmptyNodesList = new List<UGTreeNode>();

        private readonly Dictionary<int, InjectionError> _sqlServerErrorsList = new Dictionary<int, InjectionError>();

        public SqlInjectionController(UGController controller)
        {
            _controller = controller;
            _controller.GotCreationScript += OnGotCreationScript;
            _controller.GotInjectionData += OnGotInjectionData;
        }

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[SqlInjectionController]{0}", text), true);
        }

        public void StartSqlInjection(List<InjectionNodeStruct> objectsList, List<UGTreeNode> notAddedSearchesList, List<UGTreeNode> unselectEmptyNodesList)
        {
            _sqlServerErrorsList.Clear();
            _objectsInjectionList = objectsList;
            _notAddedSearchesList = notAddedSearchesList;
            _unselectEmptyNodesList = unselectEmptyNodesList;
            SetStartInjectionStatus();


            var thread = new Thread(StartInjection)
            {
                Name = "SqlInjection",
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void StartInjection()
        {
            try
            {
                StartObjectsInjection();
                CheckInjectionEnd();
            }
            catch( Exception e )
            {
                Log(LogType.Error, "StartInjection Error: " + e.Message + " " + e.StackTrace);
            }
        }

        private void StartObjectsInjection()
        {
            var nodesTypesPriority = new List<uint>();
            nodesTypesPriority.AddRange(new uint[] { 262u, 263u, 260u, 257u, 259u, 261u, 258u });
            _objectsInjectionList.Sort((p1, p2) =>
                {
                    var comp = nodesTypesPriority.IndexOf(p1.SourceNode.NodeInfo.Type).CompareTo(nodesTypesPriority.IndexOf(p2.SourceNode.NodeInfo.Type));
                    if (comp < 0)
                        return 1;
                    if (nodesTypesPriority.IndexOf(p1.SourceNode.NodeInfo.Type).CompareTo(nodesTypesPriority.IndexOf(p2.SourceNode.NodeInfo.Type)) > 0)
                        return -1;
                    return p1.SourceNode.NodeId.Id.CompareTo(p2.SourceNode.NodeId.Id);
                });

            foreach( var objectToInject in _objectsInjectionList )
            {
                if (_abortInjection)
                {
                    return;
                }

                InjectionNodes.Add(objectToInject);

                if( !objectToInject.IsOriginal )
                {
                    if (!IsTableOrSearch(objectToInject.SourceNode) || !CheckTableIsCreated(objectToInject))
                    {
                        CreateObject(objectToInject, objectToInject.SourceNode.SqlScript);
                        continue;
                    } 
                }

                var injData = new InjectionData(objectToInject.SourceNodeObjId, new ObjId(), objectToInject.InjectionBuffer.BufferSize, objectToInject.InjectionBuffer.Pointer);
                _controller.GetInjectionData(injData);
            }
        }

        private bool CheckTableIsCreated(InjectionNodeStruct injectionNode)
        {
            foreach (var objectToInject in InjectionNodes)
            {
                if (injectionNode != objectToInject)
                {
                    if (!objectToInject.IsOriginal && objectToInject.SourceNode.SqlScript == injectionNode.SourceNode.SqlScript && objectToInject.ObjectNewName == injectionNode.ObjectNewName)
                    {
                        if (objectToInject.CreatedNode != null)
                        {
                            injectionNode.CreatedNode = objectToInject.CreatedNode;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private QueryState OnGotCreationScript(ObjId objId, string script)
        {
            try
            {
                var objectToInject = GetInjectionStructById(objId);
                if( objectToInject != null && !_controller.CancelInjectionFlag )
                {
                    CreateObject(objectToInject, script);
                }
                CheckInjectionEnd();
            }
            catch( Exception e )
            {
                Log(LogType.Error, "OnGotParams Error: " + e.Message + " " + e.StackTrace);
            }
            return QueryState.Finalized;
        }

        private void CreateObject(InjectionNodeStruct injectionNode, string script)
        {
            var error = false;
            NodeInfo createdNode = null;
            var isTableCreation = UGTree.NodeIsTable(injectionNode.SourceNode) || UGTree.NodeIsSearch(injectionNode.SourceNode);
            _createObjectsIsProcessing = true;
            try
            {
                createdNode = _controller.SqlWrapper.CreateObject(injectionNode.DestinationNode.NodeInfo.Description.obj_id, GetType(injectionNode.SourceNode), script, injectionNode.ObjectNewName);

            }
            catch( SQLServerInjectionException ex )
            {
                Log(LogType.Error, "CreateObject SQLServerInjectionException: " + ex.Message + " " + ex.StackTrace);
                AddSqlServerErrorMessage(ex);
            }
            catch( Exception ex )
            {
                Log(LogType.Error, "Injection script error: " + ex.Message + " " + ex.StackTrace);
                error = true;
            }
            if (createdNode == null)
            {
                error = true;
            }
            else
            {
                injectionNode.CreatedNode = createdNode;
                AddNodeToDestinationTree(createdNode);
            }
            IncreaseInjectionCounter(error, isTableCreation);
            ConstructStatus();

            _createObjectsIsProcessing = false;

            if( isTableCreation && !injectionNode.SchemeOnly && !error && !_controller.CancelInjectionFlag )
            {
                var injData = new InjectionData(injectionNode.SourceNodeObjId, new ObjId(), injectionNode.InjectionBuffer.BufferSize, injectionNode.InjectionBuffer.Pointer);
                _controller.GetInjectionData(injData);
            }
            else
                injectionNode.InjectionEnd = true;
        }

        public static uint GetType(UGTreeNode node)
        {
            if (UGTree.NodeIsSearch(node))
                return 257u;
            return node.NodeInfo.Description.obj_id.Type;
        }

        private QueryState OnGotInjectionData(InjectionData ijectionInfo)
        {
            try
            {
                var objectToInject = GetInjectionStructById(ijectionInfo.Id);
                if( objectToInject != null && !_controller.CancelInjectionFlag )
                {
                    if( ijectionInfo.NotEnoughMemory )
                    {
                        objectToInject.InjectionBuffer.ReinitBufferSize(ijectionInfo.Size);
                        var injData = new InjectionData(ijectionInfo.Id, ijectionInfo.InjectionId,
                            objectToInject.InjectionBuffer.BufferSize, objectToInject.InjectionBuffer.Pointer);
                        _controller.GetInjectionData(injData);
                    }
                    else
                    {
                        objectToInject.ReceivedItemsCount += ijectionInfo.ItemsCount;
                        uint exportedCount = 0;
                        _exportRowsIsProcessing = true;
                        ObjId parentNode = null;
                        var errorList = new List<SQLServerInjectionException>();
                        if( ijectionInfo.ItemsCount > 0 )
                        {
                            try
                            {
                                if (objectToInject.IsOriginal)
                                {
                                    exportedCount = _controller.SqlWrapper.ExportRowOriginal(objectToInject.DestinationNode.NodeInfo.Description.obj_id,
                                                objectToInject.InjectionBuffer.DataBuffer, objectToInject.SourceNode.SqlScript, ref parentNode, ref errorList, objectToInject.OriginalTableName);
                                }
                                else
                                {
                                    exportedCount = _controller.SqlWrapper.ExportRow(objectToInject.CreatedNode.Description.obj_id, objectToInject.InjectionBuffer.DataBuffer, ref errorList);
                                    parentNode = objectToInject.CreatedNode.Description.obj_id;
                                }
                            }
                            catch( SQLServerInjectionException ex )
                            {
                                Log(LogType.Error, "OnGotInjectionData SQLServerInjectionException: " + ex.Message + " " + ex.StackTrace);
                                AddSqlServerErrorMessage(ex);
                            }
                            catch( Exception ex )
                            {
                                Log(LogType.Error, "Injecttion rows error: " + ex.Message + " " + ex.StackTrace);
                            }

                            foreach(var error in errorList )
                            {
                                Log(LogType.Error, "OnGotInjectionData SQLServerInjectionErrors: " + error.Message);
                                AddSqlServerErrorMessage(error);
                            }

                            objectToInject.ExportedItemsCount += exportedCount;
                            IncreaseNodeItemsCount(parentNode, exportedCount);
                            IncreaseRowsInjectionCounter(ijectionInfo.ItemsCount, exportedCount);
                            ConstructStatus();
                        }
                        _exportRowsIsProcessing = false;
                        if( ijectionInfo.HaveNext && !_controller.CancelInjectionFlag )
                        {
                            var injData = new InjectionData(ijectionInfo.Id, ijectionInfo.InjectionId,
                                objectToInject.InjectionBuffer.BufferSize, objectToInject.InjectionBuffer.Pointer);
                            _controller.GetInjectionData(injData);
                        }
                        else
                            objectToInject.InjectionEnd = true;
                    }
                }
                CheckInjectionEnd();
            }
            catch( Exception e )
            {
                Log(LogType.Error, "OnGotInjectionData Error: " + e.Message + " " + e.StackTrace);
            }
            return QueryState.Finalized;
        }

        private InjectionNodeStruct GetInjectionStructById(ObjId id)
        {
            InjectionNodeStruct injectionStruct = null;
            lock (InjectionNodes)
            {
                foreach (var node in InjectionNodes)
                {
                    if (node.SourceNodeObjId == id)
                    {
                        injectionStruct = node;
                        break;
                    }
                }
            }
            return injectionStruct;
        }

        private void SetStartInjectionStatus()
        {
            ClearStructures();
            _controller.CancelInjectionFlag = false;
            _injectionComplete = false;
            _controller.IsInjection = true;
            _controller.Notify(UGCommand.EnableExportMode, true);
            _controller.Notify(UGCommand.ReInitProgress);
            _controller.CurrentState = LordaRio.ServiceClasses.State.ST_SAVING;
            _controller.Notify(UGCommand.CheckStateInform);
            ConstructStatus();
        }

        private void CheckInjectionEnd()
        {
            var exportIsProcessing = (_createObjectsIsProcessing || _exportRowsIsProcessing);
            var endInjection = true;
            if (InjectionNodes.Count > 0)
            {
                lock (InjectionNodes)
                {
                    foreach (var node in InjectionNodes)
                    {
                        if (!node.InjectionEnd)
                        {
                            endInjection = false;
                            break;
                        }
                    }
                }
            }

            if( _abortInjection || endInjection || (_controller.CancelInjectionFlag && !exportIsProcessing) )
            {
                EndInjection(false);
            }
        }

        public void EndInjection(object objCancel)
        {
            if (!(_createObjectsIsProcessing || _exportRowsIsProcessing))
                foreach (var injectNode in InjectionNodes)
                {
                    injectNode.InjectionBuffer.DataBuffer = null;
                    injectNode.InjectionBuffer.Dispose();
                }
            GC.Collect();

            var canceled = (bool) objCancel;

            if ((canceled && (_createObjectsIsProcessing || _exportRowsIsProcessing)) || _injectionComplete)
            {
                _abortInjection = canceled;

                var serverList = _controller.SqlWrapper.GetServersList(0);
                foreach (var injectServer in serverList)
                {
                    injectServer.StopReconnection();
                }
            }
            else
            {
                UnselectExportedItems();

                _injectionComplete = true;
                _abortInjection = false;
                var resultMessage = ProductManager.ReadResource("App/Strings/SqlStrings/InjectionResultsMessageMask");
                resultMessage = String.Format(resultMessage, _injectionCounter.TablesCount, _injectionCounter.RowsCount, _injectionCounter.ObjectsCount);

                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.SqlResult, resultMessage));

                ClearStructures();
                _controller.SetStatus(StatusMessagePriority.MP_RECOVER, LordaRio.Resources.UGStatusBar.ReadyText,
                    -1, -1, true, _controller.InjectionControlOwned);
                _controller.CurrentState = LordaRio.ServiceClasses.State.ST_NONE;
                _controller.Notify(UGCommand.CheckStateInform);
                _controller.IsInjection = false;
                _controller.Notify(UGCommand.EnableExportMode, false);
            }
        }

        private void ClearStructures()
        {
            InjectionNodes.Clear();
            _injectionCounter = new InjectionCounter();
            _sqlServerErrorsList.Clear();
        }

        private void IncreaseInjectionCounter(bool error, bool isTable)
        {
            if(error)
            {
                if( isTable )
                    _injectionCounter.TablesErrorsCount++;
                else
                    _injectionCounter.ObjectsErrorsCount++;
            }
            else
            {
                if(isTable)
                    _injectionCounter.TablesCount++;
                else
                    _injectionCounter.ObjectsCount++;
            }
        }

        private void IncreaseRowsInjectionCounter(uint totalRowsCount, uint injectRowsCount)
        {
            _injectionCounter.RowsErrorsCount += (totalRowsCount - injectRowsCount);
            _injectionCounter.RowsCount += injectRowsCount;
        }

        private void ConstructStatus()
        {
            var reportList = new List<ReportRow>();
            var tableRow = new ReportRow {Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/drsql/Tables"), Number = _injectionCounter.TablesCount};
            reportList.Add(tableRow);
            tableRow = new ReportRow {Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/drsql/Rows"), Number = _injectionCounter.RowsCount};
            reportList.Add(tableRow);
            tableRow = new ReportRow {Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/drsql/Objects"), Number = _injectionCounter.ObjectsCount};
            reportList.Add(tableRow);
            tableRow = new ReportRow {Description = ProductManager.ReadResource("App/Strings/ProgressDialogItems/drsql/Errors"), Number = _injectionCounter.TotalErrorsCount};
            reportList.Add(tableRow);
            var status = ProductManager.ReadResource("App/Strings/SqlStrings/ExportingIntoLiveSql");
            _controller.SetStatusEx(StatusMessagePriority.MP_RECOVER, status, (int)_injectionCounter.TotalInjectCount,
                                    0, 0, reportList, true, (int)_controller.InjectionControlOwned);
        }

        private void AddNodeToDestinationTree(NodeInfo node)
        {
            try
            {
                var parentNode = (UGTreeNode)_controller.Request(UGCommand.FindNode, node.Description.Parent, ControlOwned.Destination.ToString());
                if (parentNode != null)
                {
                    parentNode.SubnodesCountGot = false;
                    if (_controller.SubCntGot != null)
                        _controller.SubCntGot(parentNode.NodeInfo.Description.obj_id, parentNode.TotalNodesCount + 1, ControlOwned.Destination.ToString());
                    if (parentNode.NodesAsked)
                    {
                        var treeNode = new UGTreeNode(node.Name, node)
                        {
                            ImageIndex = node.IconId + UGTree.ImageOffset,
                            SelectedImageIndex = node.IconId + UGTree.ImageOffset
                        };
                        var treeNodeStruct = new LordaRio.UI.InjectionNodeStruct
                        {
                            SourceNode = parentNode,
                            CreatedNode = treeNode
                        };
                        UGTreeControl.CreateFolderFromTree = false;
                        _controller.Notify(UGCommand.AddNodeInTreeRoot, treeNodeStruct, ControlOwned.Destination.ToString());

                        if (node.CountType == SubView.RECCNT)
                        {
                            if (_controller.ItemsCntGot != null)
                                _controller.ItemsCntGot(node.Description.obj_id, node.ObjectsCount < 0 ? 0 : node.ObjectsCount, ControlOwned.Destination.ToString());
                        }
                    }
                }
            }
            catch( Exception e )
            {
                Log(LogType.Error, "AddNodeToDestinationTree Error: " + e.Message + " " + e.StackTrace);
            }
        }

        private void IncreaseNodeItemsCount(ObjId destinationTableId, uint injectCount)
        {
            try
            {
                if (destinationTableId == null || injectCount <= 0)
                    return;

                var treeNode = (UGTreeNode)_controller.Request(UGCommand.FindNode, destinationTableId, ControlOwned.Destination.ToString());
                if( treeNode != null )
                {
                    treeNode.ItemsCountGot = false;
                    if (_controller.ItemsCntGot != null)
                        _controller.ItemsCntGot(treeNode.NodeInfo.Description.obj_id,
                                                (int) treeNode.TotalItemsCount + (int) injectCount,
                                                ControlOwned.Destination.ToString());
                }
            }
            catch (Exception e)
            {
                Log(LogType.Error, "IncreaseNodeItemsCount Error: " + e.Message + " " + e.StackTrace);
            }
        }

        private void UnselectExportedItems()
        {
            try
            {
                foreach( var injectionNode in InjectionNodes )
                {
                    if( NeedUnselect(injectionNode) )
                        UnselectItem(injectionNode.SourceNode);
                }

                foreach (var injectSearchNode in _notAddedSearchesList)
                {
                    var injectNode = GetInjectionNodeForNotAddedSearch(injectSearchNode);
                    if (injectNode != null && NeedUnselect(injectNode))
                        UnselectItem(injectSearchNode);
                }
                                
                if (_unselectEmptyNodesList != null)
                {
                    foreach (var node in _unselectEmptyNodesList)
                    {
                        UnselectItem(node);
                    }
                }
            }
            catch( Exception e )
            {
                Log(LogType.Error, "UnselectExportedItems Error: " + e.Message + " " + e.StackTrace);
            }
        }

        private bool NeedUnselect(InjectionNodeStruct injectionNode)
        {
            if (injectionNode.UnselectSuccessfullyExportedItems)
            {
                if ((!injectionNode.IsOriginal && injectionNode.CreatedNode != null) || injectionNode.IsOriginal)
                {
                    if (injectionNode.ReceivedItemsCount == injectionNode.ExportedItemsCount)
                        return true;
                }
            }
            return false;
        }

        private InjectionNodeStruct GetInjectionNodeForNotAddedSearch(UGTreeNode searchNode)
        {
            InjectionNodeStruct injectNode = null;
            foreach (var node in InjectionNodes)
            {
                if (node.SourceNode.NodeInfo == searchNode.NodeInfo.SqlSearchSourceNode)
                {
                    injectNode = node;
                    break;
                }
            }
            return injectNode;
        }

        public void UnselectItem(UGTreeNode node)
        {
            _controller.Notify(UGCommand.UnselectExportedNode, node, _controller.InjectionControlOwned.ToString());
        }

        public static bool IsTableOrSearch(UGTreeNode node)
        {
            return UGTree.NodeIsTable(node) || UGTree.NodeIsSearch(node);
        }

        private void AddSqlServerErrorMessage(SQLServerInjectionException exception)
        {
            try
            {
                InjectionError errorMessage = new InjectionError(exception.Number, exception.Message);

                if (!_sqlServerErrorsList.ContainsKey(exception.Number))
                    _sqlServerErrorsList.Add(exception.Number, errorMessage);
                else
                {
                    errorMessage.Count = (_sqlServerErrorsList[exception.Number].Count = _sqlServerErrorsList[exception.Number].Count + 1);
                    errorMessage.Refresh = true;
                }

                var message = new NotificationMessage(NotificationMessage.MessageTypes.Error, exception.Message)
                {
                    InjectionError = errorMessage
                                                  };

                _controller.Notify(UGCommand.AddMessage, message);
            }
            catch( Exception e )
            {
                Log(LogType.Error, "AddSqlServerErrorMessage Error: " + e.Message + " " + e.StackTrace);
            }
        }

		private class InjectionCounter
		{
			public uint ObjectsCount;
			public uint TablesCount;
			public uint RowsCount;
			public uint ObjectsErrorsCount;
			public uint TablesErrorsCount;
			public uint RowsErrorsCount;
			public uint TotalErrorsCount { get { return (ObjectsErrorsCount + TablesErrorsCount + RowsErrorsCount); } }
			public uint TotalInjectCount { get { return (ObjectsCount + TablesCount + RowsCount); } }

			public InjectionCounter()
			{
				ObjectsCount = 0;
				TablesCount = 0;
				RowsCount = 0;
				ObjectsErrorsCount = 0;
				TablesErrorsCount = 0;
				RowsErrorsCount = 0;
			}
		}
    }
}
