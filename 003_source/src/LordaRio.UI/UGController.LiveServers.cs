using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.UI.UserForms;
using injector;

namespace LordaRio.UI
{
    public partial class UGController
    {
        /// <summary>
        /// The injector that serves objects of a live server: SQL Server, Microsoft 365 or Exchange objects.
        /// </summary>
        public iInjector GetInjector(ObjectSourcesTypes source)
        {
            if (source == ObjectSourcesTypes.OST_EDB3)
                return SqlInjector;
            return source == ObjectSourcesTypes.OST_O365 ? O365Injector : EsInjector;
        }

        public iInjector GetInjector(InjectionTypes type)
        {
            return type == InjectionTypes.SqlWrapper ? SqlInjector : EsInjector;
        }

        private iInjector GetInjector(ConnectInfo ci)
        {
            if (ci.InjectionType == InjectionTypes.SqlWrapper)
                return SqlInjector;
            return IsO365Host(ci.Host) ? O365Injector : EsInjector;
        }

        private static bool IsO365Host(string host)
        {
            return string.Equals(host, injector.eswrapper.O365Wrapper.O365Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Connects to a live server and shows its nodes in the destination panel. Throws when the server refuses.
        /// </summary>
        /// <param name="ci">What the user entered; gets the server and source nodes.</param>
        /// <param name="reconnect">Connect again a source that is connected already.</param>
        /// <returns>True when no new connection is to be registered: the source is connected already, or it is the
        /// original mailbox of a standard export (not shown in the panel; it gives the export form its host and credentials).</returns>
        public bool ConnectToServer(ref ConnectInfo ci, bool reconnect)
        {
            if (!reconnect && !ci.FromOriginal && IsSourceConnected(ci))
                return true;

            var injector = GetInjector(ci);
            var parameters = new ConnectionParameters(ci.Host, ci.Username, ci.Password, ci.SourceName,
                ci.UseCurrentUserCredential, ci.KeepDomainInUsername);
            injector.InitLog(ProductManager.GetLogFolder());
            ConnectionNodes nodes = injector.Connect(parameters);

            ci.ServerNode = nodes.ServerNode.Description.obj_id;
            if (nodes.RootNodes.Count > 0)
                ci.MainSourceNode = nodes.RootNodes[0].Description.obj_id;
            if (ci.FromOriginal)
            {
                // the host and credentials for the original mailboxes: the export form matches its mailboxes again with them
                StandartInjectionHost = ci.Host;
                UGStartup.InjectionUser = ci.UseCurrentUserCredential ? "" : ci.Username;
                UGStartup.InjectionPassword = ci.UseCurrentUserCredential ? "" : ci.Password;
                Notify(UGCommand.RequestMailboxes);
                return true;
            }

            Notify(UGCommand.EnableDestinationTab);
            nodes.ServerNode.Name = Utils.ParseString(nodes.ServerNode.Name, false, false);
            if (ServerNodeGot != null)
                ServerNodeGot(nodes.ServerNode, ControlOwned.Destination.ToString());
            foreach (NodeInfo root in nodes.RootNodes)
            {
                root.Name = Utils.ParseString(root.Name, false, false);
                if (MailboxNodeGot != null)
                    MailboxNodeGot(root, ControlOwned.Destination.ToString());
                GetSubLayer(root.Description.obj_id, root.ObjectSource);
            }
            return false;
        }

        private bool IsSourceConnected(ConnectInfo ci)
        {
            if (_connectedServers == null)
                return false;
            foreach (var server in _connectedServers)
            {
                if (server.InjectionType == ci.InjectionType
                    && string.Equals(server.Host, ci.Host, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(server.SourceName ?? "", ci.SourceName ?? "", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reports a lost connection to a live server once in the message panel.
        /// </summary>
        public void CheckWebException(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e is WebException || e is SocketException)
                {
                    const string path = "App/Strings/ESStrings/ConnectionError";
                    Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ConnectionBreak,
                        NotificationMessage.MessageTypes.Error, ProductManager.ReadResource(path), path));
                    return;
                }
            }
        }

        /// <summary>
        /// A folder that the injector made in a live mailbox (an item's original path) goes into the destination tree.
        /// </summary>
        private void OnFolderCreateEs(object sender, FolderCreateEventArgs args)
        {
            try
            {
                var folder = args.Node;
                folder.Name = Utils.ParseString(folder.Name, false, false);
                var parentNode = (UGTreeNode)Request(UGCommand.FindNode, folder.Description.Parent, ControlOwned.Destination.ToString());
                if (parentNode == null)
                    return;
                AddCreatedObject(folder.Description.obj_id, parentNode);
                CreatedFoldersCount++;
                if (!parentNode.NodesAsked)
                    return;
                var createdNode = new UGTreeNode(folder.Name, folder)
                {
                    ImageIndex = folder.IconId + UGTree.ImageOffset,
                    SelectedImageIndex = folder.IconId + UGTree.ImageOffset
                };
                UserControls.UGTreeControl.CreateFolderFromTree = false;
                Notify(UGCommand.AddNodeInTreeRoot, new InjectionNodeStruct { SourceNode = parentNode, CreatedNode = createdNode },
                    ControlOwned.Destination.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "OnFolderCreateEs error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void InitInjectorLogs()
        {
            var folder = ProductManager.GetLogFolder();
            if (UsePelnerixDlls || UseOlrDlls)
                EsLogInited = EsInjector.InitLog(folder);
            if (UseDrSqlDlls)
                SqlLogInited = SqlInjector.InitLog(folder);
        }

        public void SetInjectorsTimeZone(bool local)
        {
            if (_esInjector != null)
                _esInjector.SetLocalTimeZone(local);
            if (_o365Injector != null)
                _o365Injector.SetLocalTimeZone(local);
        }

        public void RefreshMailbox(UGTreeNode mailbox)
        {
            _refreshMailboxThread = new Thread(RefreshMailbox) { Name = "RefreshMailbox", IsBackground = true };
            _refreshMailboxThread.SetApartmentState(ApartmentState.STA);
            _refreshMailboxThread.Start(mailbox);
        }

        /// <summary>
        /// The item XML that GetItemXmlData asked for: a mailbox's GUID for the standard export form or the mismatch check,
        /// the mailbox GUIDs of the root, or an item for the destination folder of the injection that wants it.
        /// </summary>
        public QueryState OnGotItemXmlData(ObjId obj, string xml)
        {
            try
            {
                UGTreeNode mailbox;
                lock (RequestMailboxes)
                {
                    mailbox = RequestMailboxes.Find(n => n.EqualsId(obj));
                    RequestMailboxes.Remove(mailbox);
                }
                if (mailbox != null)
                    Notify(UGCommand.AddMailboxInfo, new MailboxXmlStruct { Mailbox = mailbox, XmlText = xml });
                else if (obj.Id == 1)
                    ParseMailboxesGuids(xml);
                else if (WaitGuidMailboxesList.Exists(n => n.EqualsId(obj)))
                    CheckWaitGuidMailboxes(obj.Id, xml);
                else
                    InjectItemXml(obj, xml);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "OnGotItemXmlData error: " + ex.Message + "  " + ex.StackTrace);
            }
            return QueryState.Continue;
        }

        private void InjectItemXml(ObjId item, string xml)
        {
            UGTreeNode destination = null;
            InjectionNodeStruct injectionNode = null;
            var dragAndDrop = false;
            lock (DaDItems)
            {
                var dad = DaDItems.Find(d => d.Items.Contains(item));
                if (dad != null)
                {
                    destination = dad.DaDNode;
                    dragAndDrop = dad.DragAndDrop;
                    dad.Items = dad.Items.Where(i => !i.Equals(item)).ToList(); // a new list: StartItemsInjectionThread may still be walking the old one
                    if (dad.Items.Count == 0)
                        DaDItems.Remove(dad);
                }
            }
            if (destination == null)
            {
                lock (InjectionNodes)
                    injectionNode = InjectionNodes.Find(n => !n.InjectionEnd && n.SourceNode.EqualsId(item.Parent));
                if (injectionNode == null || CancelInjectionFlag)
                    return;
                destination = injectionNode.CreatedNode;
                dragAndDrop = injectionNode.DragAndDrop;
            }
            CreateItemIsProcessing = true;
            if (CreateItemInFolder(destination, xml))
            {
                if (!dragAndDrop && UnselectSuccessfullyExportedItems)
                    UnselectItemsList.Add(item);
            }
            else
                FailedIdList.Add(item);
            CreateItemIsProcessing = false;
            if (injectionNode != null && ++injectionNode.InjectedItemsCount >= injectionNode.TotalInjectItemsCount)
                injectionNode.InjectionEnd = true;
            ConstructStatus(InjectionControlOwned);
            CheckInjectionEnd();
        }

        #region Connect forms

        /// <summary>
        /// Connect to Exchange Server; with an original mailbox, the mailbox of a standard export.
        /// </summary>
        public DialogResult InitEs(string originalMailbox, string host)
        {
            return ShowModal(() => new ConnectEsForm(this, MainForm.Icon, originalMailbox, host));
        }

        public DialogResult InitSql(string database, string host)
        {
            if (string.IsNullOrEmpty(database) && string.IsNullOrEmpty(host))
                return ShowModal(() => new ConnectSqlForm(this));
            var ci = new ConnectInfo { Host = host, SourceName = database, InjectionType = InjectionTypes.SqlServer2005, UseCurrentUserCredential = true };
            return ShowModal(() => new ConnectSqlForm(this, ci));
        }

        public DialogResult InitO365()
        {
            return ShowModal(() => new ConnectO365Form(this, MainForm.Icon));
        }

        /// <summary>
        /// The wizard that creates a mailbox on Exchange Server (asked from the toolbar, or from a server node: parent).
        /// </summary>
        public DialogResult CreateMailboxForm(ObjId parent)
        {
            return ShowModal(() => new UserForms.CreateMailboxForm(this, MainForm.Icon));
        }

        private DialogResult ShowModal(Func<Form> create)
        {
            var result = DialogResult.None;
            MethodInvoker show = () =>
            {
                using (var form = create())
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                    result = form.ShowDialog(MainForm);
                }
            };
            if (MainForm.InvokeRequired)
                MainForm.Invoke(show);
            else
                show();
            return result;
        }

        #endregion
    }
}
