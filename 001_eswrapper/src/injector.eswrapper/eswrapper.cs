/*
 * Adapts Exchange Web Services mailbox access to the iInjector tree of servers, mailboxes, folders
 * and items. It finds Client Access servers and mailbox accounts through Active Directory and
 * connects through ESMailboxManager. Every node it hands out gets a ulong id from the shared
 * idCount counter. idTable maps each EWS id string to its EntityInfo, and mapIdMailbox maps a
 * mailbox's root id to the manager that serves it. Connect must run first, because every later
 * call resolves its ObjId through GetInfoByObjId and gets null or false for ids never registered.
 * Listing calls either return nodes or push them to subscribed events, and cached folder and item
 * counts are adjusted locally after creates and deletes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Security.Principal;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using injector.ExchangeWebServices;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using injector.eswrapper;
using injector.eswrapper.LZFU;
using injector.eswrapper.xmlparser;

namespace injector.eswrapper
{
	public class ESWrapper : iInjector
	{
		/// <summary>
		/// Handlers for OnGetNode. When any are attached, GetSubLayer passes each folder node to
		/// them as it is built and returns an empty list instead of collecting the nodes.
		/// </summary>
		FolderDelegate FDeleg;
        public event FolderDelegate OnGetNode
        {
            add{FDeleg = (FolderDelegate)Delegate.Combine(FDeleg, value);}
            remove{FDeleg = (FolderDelegate)Delegate.Remove(FDeleg, value);}
        }
		
		/// <summary>
		/// Handlers for OnGetItem. When any are attached, GetItems hands each item to them and its
		/// returned list stays empty.
		/// </summary>
		ItemDelegate IDeleg;
        public event ItemDelegate OnGetItem
        {
            add{IDeleg = (ItemDelegate)Delegate.Combine(IDeleg, value);}
            remove{IDeleg = (ItemDelegate)Delegate.Remove(IDeleg, value);}
        }
		
		/// <summary>
		/// Handlers for OnFolderCreate. While this is null, FolderCreationEvent returns at once and
		/// the new folder is not registered in idTable at all.
		/// </summary>
		FolderCreateDelegate FCDeleg;
        public event FolderCreateDelegate OnFolderCreate
        {
            add{FCDeleg = (FolderCreateDelegate)Delegate.Combine(FCDeleg, value);}
            remove{FCDeleg = (FolderCreateDelegate)Delegate.Remove(FCDeleg, value);}
        }
		
		ReconnectionDeleg RDeleg;
        public event ReconnectionDeleg OnReconnectionAttempt
        {
            add{RDeleg = (ReconnectionDeleg)Delegate.Combine(RDeleg, value);}
            remove{RDeleg = (ReconnectionDeleg)Delegate.Remove(RDeleg, value);}
        }
		
		EndReconnectingDeleg ERDeleg;
        public event EndReconnectingDeleg OnEndReconnecting
        {
            add{ERDeleg = (EndReconnectingDeleg)Delegate.Combine(ERDeleg, value);}
            remove{ERDeleg = (EndReconnectingDeleg)Delegate.Remove(ERDeleg, value);}
        }

		/// <summary>
		/// Static, so it is shared by all instances. Each Connect call with a non-null username
		/// overwrites it from the "+d" suffix test in IsDebugMode.
		/// </summary>
		public static bool bDebug;
		/// <summary>
		/// Used only as the initial capacity of the field list that FillDataItemInfo builds.
		/// </summary>
		protected const int FLDCNT = 7;

		/// <summary>
		/// Guards the read-modify-write of cached folder and item counts. Where both locks are
		/// taken, this one comes first with csIdCount inside it; keep that order in new code so two
		/// threads cannot wait on each other.
		/// </summary>
		protected object csIdTableLock;
		/// <summary>
		/// Guards each increment of idCount together with the registration of the newly numbered
		/// object, so two callers never receive the same id.
		/// </summary>
		protected object csIdCount;

		protected ObjectSourcesTypes sourceType;

		/// <summary>
		/// Central lookup from an EWS id string to its EntityInfo, whose ID holds the numeric id,
		/// the parent and the root (mailbox) id. Every public operation that takes an ObjId
		/// resolves it here through its EWSid.
		/// </summary>
		protected Dictionary<string, EntityInfo> idTable;
		/// <summary>
		/// Maps a host name to its server node id, so repeated connections to one host reuse a
		/// single server id.
		/// </summary>
		protected Dictionary<string, ulong> mapIdServer;
		/// <summary>
		/// Maps a mailbox root id to its ESMailboxManager. GetInfoByObjId picks the manager through
		/// an entity's ID.RootId, and a reconnect replaces the entry in place.
		/// </summary>
		protected Dictionary<ulong, ESMailboxManager> mapIdMailbox;
		/// <summary>
		/// Maps a mailbox identifier built by GetMailboxIdentifier to the EWS id of that mailbox's
		/// connection folder. A hit in Connect means the mailbox was connected before, so its
		/// existing ids are reused.
		/// </summary>
		protected Dictionary<string, string> mapNameMailboxId;
		/// <summary>
		/// Maps a mailbox GUID to a mailbox root id and is read by GetMailboxByGuid.
		/// </summary>
		protected Dictionary<string, ulong> mapGuidMailboxId;

        //***

        ItemPageDelegate IPD;
        public event ItemPageDelegate OnReadedItemsPage
        {
            add { IPD = (ItemPageDelegate)Delegate.Combine(IPD, value); }
            remove { IPD = (ItemPageDelegate)Delegate.Remove(IPD, value); }
        }

        /// <summary>
        /// Holds the last id handed out. The constructor sets it to 0 and every use increments
        /// before reading, so ids start at 1 and 0 is left for the virtual parent of server nodes.
        /// </summary>
        protected ulong idCount { get; set; }
		protected bool bShowSystemFolders{ get; set; }
		protected bool isLocalTimeZone { get; set; }
		protected bool bDumpXML { get; set; }

		/// <summary>
		/// Logs go to the system temp folder until InitLog picks another path. initParams can only
		/// switch on XML dumping (see ParseInitParams).
		/// </summary>
		public ESWrapper(List<InitParam> initParams = null)
		{
			sourceType = ObjectSourcesTypes.OST_EXMAPI;

			idTable = new Dictionary<string, EntityInfo>();
			mapIdMailbox = new Dictionary<ulong, ESMailboxManager>();
			mapNameMailboxId = new Dictionary<string, string>();
			mapGuidMailboxId = new Dictionary<string, ulong>();
			mapIdServer = new Dictionary<string, ulong>();

			bDumpXML = false;
			idCount = 0;

			isLocalTimeZone = true;
			bShowSystemFolders = false;

			csIdTableLock = new object();
			csIdCount = new object();

			Logger.SetPath(System.IO.Path.GetTempPath());

			if(initParams != null)
				ParseInitParams(initParams);
		}

        public void SetShowSystemFolders(bool bShow){ bShowSystemFolders = bShow; }
		/// <summary>
		/// The flag is set through a static member of ESMailboxManager, so it is not tied to this
		/// wrapper instance.
		/// </summary>
		public void SetIsThrowMailboxMismatchExceptionFlag(bool flag){ ESMailboxManager.SetIsThrowMailboxMismatchExceptionFlag(flag); }

		//*** iInjector methods
		public bool InitLog(string path)
		{
			// Any exception from Logger.SetPath is swallowed and reported to the caller as false.
			try
			{
				Logger.SetPath(path);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static string GetGuidFromXml(string inXML)
		{
			// Parses the item XML with no mailbox manager and the ES2016 schema version, only to
			// read the mailbox GUID stored in it. GetDBVersionFromXml does the same to read the
			// database version.
			XmlItemParser obj = new XmlItemParser(inXML, (ESMailboxManager)null, ExchangeVersion.ES2016);
			return obj.GetMailboxGUID();
		}

        public static string GetDBVersionFromXml(string inXML)
        {
            XmlItemParser obj = new XmlItemParser(inXML, (ESMailboxManager)null, ExchangeVersion.ES2016);
            return obj.GetDBVersion();
        }

        /// <summary>
		/// Request for list CAS servers from Active Directory
		/// </summary>
		/// <returns>List CAS servers or null</returns>
		public List<string> GetCasServers()
		{
			// The list comes back empty, not null, when AD lists no Exchange servers or none with
			// a client access role. Any AD or ping failure surfaces as EswADException instead.
			List<string> casServers = new List<string>();
			try
			{
				// Searches the whole configuration partition for Exchange server objects and loads
				// only their common name and role value.
				string path = ESWUtils.GetDirectoryEntry("configurationNamingContext").Path;
				DirectorySearcher findServers = new DirectorySearcher(path);
				findServers.SearchRoot = new DirectoryEntry(path);
				findServers.Filter = "(objectCategory=msExchExchangeServer)";
				findServers.SearchScope = SearchScope.Subtree;
				findServers.PropertiesToLoad.Add("cn");
				findServers.PropertiesToLoad.Add("msExchCurrentServerRoles");
				SearchResultCollection foundExchangeServers = findServers.FindAll();

				if (foundExchangeServers.Count == 0)
				{
					Logger.WriteLine("Can not to find Exchange servers in AD");
					return casServers;
				}
                //Exchange 2007
                //CAS role = 16385
                //MIB = 16439
                //Exchange 2010
                //CAS = 4 ( == 0x4)
                List<SearchResult> casResults = new List<SearchResult>();
                foreach (SearchResult sr in foundExchangeServers)
                {
                    // A server qualifies if its role value equals one of the two listed values.
                    // Otherwise it qualifies if the ClientAccess flag is set when the value is
                    // read as an ExServerRole bit mask.
                    if (sr.Properties != null && sr.Properties.Contains("msExchCurrentServerRoles") && sr.Properties["msExchCurrentServerRoles"].Count > 0)
                    {
                        if ((int)sr.Properties["msExchCurrentServerRoles"][0] == 16385 || (int)sr.Properties["msExchCurrentServerRoles"][0] == 16439)
                        {
                            casResults.Add(sr);
                        }else
                            if ((((ExServerRole)(sr.Properties["msExchCurrentServerRoles"][0])) & ExServerRole.ClientAccess) != 0)
                            {
                                casResults.Add(sr);
                            }
                    }
                }

                if (casResults.Count == 0)
				{
					Logger.WriteLine("Can not to find CAS in AD");
					return casServers;
				}

                Logger.WriteLine("CAS Count: " + casResults.Count);
				// Only servers whose role value is exactly 16385 are taken in this pass; the
				// others are used only by the fallback below.
				foreach (SearchResult sr in casResults)
				{
                    //MAPI access
                    if ((int)sr.Properties["msExchCurrentServerRoles"][0] == 16385)
					{
						string fqdn = sr.Properties["cn"][0].ToString();
						// The FQDN is the AD common name plus the DNS domain of the local machine.
						// For example, cn "EX1" on a machine in domain "corp.lan" gives
						// "EX1.corp.lan".
						fqdn = fqdn + "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;
						Logger.WriteLine("CAS FQDN: " + fqdn);
						casServers.Add(fqdn);
					}
				}

                //Не нашли мапи сервер. Заносим все найденные CAS
                if (casServers.Count == 0)
                {
                    foreach (SearchResult sr in casResults)
                    {
                        string fqdn = sr.Properties["cn"][0].ToString();
                        fqdn = fqdn + "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;
                        Logger.WriteLine("CAS FQDN: " + fqdn);
                        casServers.Add(fqdn);
                    }
                }

				//Sort by ping
				{
					List<KeyValuePair<string, long>> listPing = new List<KeyValuePair<string, long>>();

					foreach(string element in casServers)
					{
						// Each server is pinged with a timeout argument of 2500, and the returned
						// value becomes its sort key.
						long pingTime = Diagnostics.PingServer(element, 2500);
						listPing.Add(new KeyValuePair<string, long>(element, pingTime));
					}

					// The list is refilled in ascending ping order. For example, times 40 and 12
					// put the server with 12 at index 0, and callers take index 0 as the host to
					// use.
					casServers.Clear();

					//Sort by Ping
					listPing.Sort((KeyValuePair<string,long> a, KeyValuePair<string,long> b) => 
					              {
										return a.Value.CompareTo(b.Value); 
					              });

					foreach(KeyValuePair<string, long> element in listPing)
					{
						casServers.Add(element.Key);
					}
				}

			}catch(Exception error)
			{
				// Wraps every failure, including ping errors, so callers see one exception type
				// for AD problems.
				throw new EswADException("!!!AD problems with CAS", error);
			}

			return casServers;
		}

		public ConnectionParameters GetConnectionParametersByMailboxGuid(string guid, bool bCheckConnection = true, string username = null, string password = null)
		{
			// IsConnected is only ever set to false in this method. Every failure below, including
			// an AD miss, is logged, and the partly filled object is returned instead of an
			// exception.
			ConnectionParameters pars = new ConnectionParameters();
			try
			{
				Logger.WriteLine("*ConnectionParametersByMailboxGuid*");
				Logger.WriteLine("GUID: " + guid);

				// The literal "PublicFolder" skips GUID parsing and the AD lookup entirely. For
				// any other value, the Guid constructor below throws FormatException on malformed
				// input, and that lands in the general catch.
				if(guid == "PublicFolder")
				{
					return GetConnectionParametersForPublicFolder();
				}

				//Test GUID
				//If guid no valid we have exception
				new Guid(guid);

				//*** User Connection ***
				if( !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) )
				{
					// Explicit credentials are used only when both name and password are
					// non-empty; otherwise the process's own credentials are used.
					pars.username = username;
					pars.password = password;

					Logger.WriteLine("connecting username: " + pars.username);

					pars.bUseDefaultCredentials = false;
				}else{
					pars.bUseDefaultCredentials = true;
				}
				// Impersonation starts switched on. It is turned off below only when the mailbox's
				// account name equals the current Windows user.
				pars.bUseImpersonation = true;

				/*** PARAMETERS ***
				 * guid - MailboxGuid
				 * name - DisplayName
				 * username - Username mailbox
				 * domain - CAS
				 * sourceName - Mailbox@Domain
				 */

				pars.guid = guid;
				pars.sourceName = "unknown";
                //*** Request for AD ***
                string path = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
				Logger.WriteLine("aDE: " + path);

                DirectorySearcher filter = new DirectorySearcher(path);
                // ESWUtils.GetADGuidString converts the GUID into the form the msExchMailboxGuid
                // filter needs, and the search is limited to user objects.
                string Filter = "(&(objectClass=user)(msExchMailboxGuid=" + ESWUtils.GetADGuidString(guid) + "))";
				filter.Filter = Filter;
				filter.SearchScope = SearchScope.Subtree;
				filter.PropertiesToLoad.Add("mail");
				filter.PropertiesToLoad.Add("displayname");
				filter.PropertiesToLoad.Add("samaccountname");
				filter.PropertiesToLoad.Add("msExchRecipientTypeDetails");

				SearchResult userDN = filter.FindOne();

				// An AD miss throws here, and the outer catch turns it into a returned object with
				// IsConnected false.
				if (userDN == null) {
					throw new EswFindMailboxException("Can not find mailbox in AD");
				}
				
				// Each read takes the first value of the attribute and throws if the attribute is
				// absent from the search result. That exception also ends in the general catch.
				string msExchRecipientTypeDetails = userDN.Properties["msExchRecipientTypeDetails"][0].ToString();
                pars.mbUsername = userDN.Properties["samaccountname"][0].ToString();
				pars.sourceName = userDN.Properties["mail"][0].ToString();

				Logger.WriteLine("msExchRecipientTypeDetails = " + msExchRecipientTypeDetails);

				//msExchRecipientTypeDetails
				//1 - User Mailbox
				//*** Public folder ***
				//32 - Public Folder - Mailbox
				//536870912 - Public Folder - Tree
				if(msExchRecipientTypeDetails != Convert.ToString(1))
				{
					// Any recipient type other than a plain user mailbox is handled with the
					// public-folder parameters, which drop any supplied user credentials.
					Logger.WriteLine("Current Mailbox is PublicFolder mailbox");

					return GetConnectionParametersForPublicFolder();
				}

				//*** CAS parameters ***
				pars.casServers = GetCasServers();
				if(pars.casServers.Count > 0 ){
					pars.domain = pars.casServers[0];
				}else{
					pars.domain = pars.sourceName.Substring(pars.sourceName.IndexOf("@")+1);
				}

				Logger.WriteLine("username: " + pars.mbUsername);
				Logger.WriteLine("address: " + pars.sourceName);
				Logger.WriteLine("domain: " + pars.domain);
				Logger.WriteLine(string.Format("user: {0}; curUser: {1}", pars.username, ESWUtils.GetCurrentUsername()));


                if (pars.mbUsername == ESWUtils.GetCurrentUsername())
                {
                    pars.bUseImpersonation = false;
                }
					
				// A trial connection runs unless the caller opts out. Connect either returns nodes
				// or throws, and a null result or an exception both leave IsConnected false.
				if (bCheckConnection && Connect(pars) == null)
				{
					throw new EswException("Unable to connect to mailbox");
				}
			}catch(EswException error)
			{
				Logger.WriteError(error);
				pars.IsConnected = false;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				pars.IsConnected = false;
			}

			return pars;
		}

		public List<string> GetDiagnostics(ConnectionParameters pars)
		{
			return Diagnostics.GetDiagnostics(pars, this);
		}

		public string GetDiagnosticsForExpert(string domain, string username, string password, string smtp, bool bDefaultCredential = false)
		{
			ConnectionParameters pars = new ConnectionParameters(domain, username, password, smtp, bDefaultCredential);
			return Diagnostics.GetDiagnosticsForExpert(pars, this);
		}

		public string GetDiagnosticsForExpert(ConnectionParameters pars)
		{
			return Diagnostics.GetDiagnosticsForExpert(pars, this);
		}

		public ConnectionNodes Connect(ConnectionParameters connect)
		{
			// sourceName is passed as the SMTP target only when impersonation is on. Without it no
			// target address is passed, and the mailbox is named from the user name.
			return Connect(connect.domain, connect.username, connect.password, 
			               connect.bUseImpersonation ? connect.sourceName : null,
			               connect.bUseDefaultCredentials, connect.IsPublicFolder, connect.KeepDomainInUsername,
			               connect.IsOriginal, connect.dbVersion);
		}

        public bool IsDebugMode(ref string username)
        {
            // Cuts the name at the first "+d" and reports whether it was there. For example,
            // "jdoe+d" becomes "jdoe" and returns true; a name without "+d" is left unchanged.
            int debugIndex = username.IndexOf("+d");
            if(debugIndex != -1)
            {
                username = username.Substring(0, debugIndex);
                return true;
            }
            return false;
        }

        //Вытаскиваем из username домен (дополнение домена до user + domain\user необязательно)
        public virtual ConnectionNodes Connect(string host, string username, string password, string smtp,
                                               bool bDefaultCredential = false, bool bIsPublicFolder = false, bool keepDomainInUsername = false,
                                               bool bIsOriginal = false, string sDBVersion = null)
        {
            // The debug flag is recomputed on every call with a username and left as it was when
            // username is null.
            if (username != null) { bDebug = IsDebugMode(ref username); }

            //*** Get IP from domain ***
            List<string> listIps = ESWUtils.GetIPListFromDomain(host);

            //*** Extract Domain from username ***
            string userDomain = ESWUtils.ExtractDomainFromUserName(ref username, true);

            // lastException starts as a domain-name error, so an empty address list still ends in
            // a throw. It is replaced by the latest port-check exception.
            ConnectionNodes retval = null;
            Exception lastException = new EswException("@@ESDiagnostics/DomainNameError@@");

            foreach (string stringIP in listIps)
            {
                bool isPortOpen = false;

                try
                {
                    // Only addresses with TCP port 443 reachable are attempted. A port-check
                    // exception is recorded and the loop moves on to the next address.
                    isPortOpen = Diagnostics.CheckPort(stringIP, 443, false);
                }
                catch (Exception error)
                {
                    Logger.WriteError(error);
                    lastException = error;
                    isPortOpen = false;
                }

                if (isPortOpen)
                {
                    // The inner overload is called with the original host name, not the probed IP,
                    // so the probe only decides whether to try. An exception from it is not caught
                    // here and ends the loop at once.
                    retval = Connect(host, userDomain, username, password, smtp, bDefaultCredential, bIsPublicFolder, keepDomainInUsername, bIsOriginal, sDBVersion);
                }

                if(retval != null)
                    break;

                Logger.WriteLine("[WARNING] Could not connect to IP: " + stringIP);
            }

            // With no result this always throws, since lastException is never null. For example,
            // two addresses with port 443 closed and no probe exception throw the initial
            // domain-name error.
            if(retval == null && lastException != null)
            {
                throw lastException;
            }

            return retval;
        }
        public ConnectionNodes Connect(string host, string userDomain, string username, string password, string smtp,
                                       bool bDefaultCredential = false, bool bIsPubliFolder = false, bool keepDomainInUsername = false,
                                       bool bIsOriginal = false, string sDBVersion = null)
        {
            try
            {
				/*** INIT ***/
                Logger.WriteLine("ConnectToMailbox() >>");
    			Logger.WriteLine(string.Format("Host: {0}\r\nUserDomain: {1}\r\nUsername: {2}\r\nSMTP: {3}\r\nIsDefaultCredential: {4}", host, userDomain, username, smtp, bDefaultCredential ? "true" : "false"));

				// GetUserName may clear smtp through ref when it names the same account as the
				// user, which turns the connection into a non-impersonating one.
				string userName = GetUserName(username, bDefaultCredential, ref smtp, keepDomainInUsername);

				// The identifier is the key for mapNameMailboxId, so it decides between a new
				// connection and a reconnect. The display name is built separately, from the host.
				string mailboxIdentifier = GetMailboxIdentifier(userName, smtp, host, userDomain, bIsPubliFolder);

				string mailboxName = GetMailboxName(userName, smtp, host, bIsPubliFolder);

				ESMailboxManager newMailbox = null;
                NodeInfo nodeServer = new NodeInfo() { ObjectSource = sourceType };
                NodeInfo nodeMailbox = new NodeInfo() { ObjectSource = sourceType };
                List<NodeInfo> listMB = new List<NodeInfo>();

				ObjId idMailbox = null;

				EntityInfo entEWS = new EntityInfo();

				ulong idServer = 0;

				Logger.WriteLine(string.Format("Connecting to: {0}", mailboxIdentifier));
				Logger.WriteLine(string.Format("Connecting time: {0}", DateTime.Now.ToString("HH:mm:ss") ));

				Logger.WriteLine(string.Format("ConnectToMailbox: host - {0}; user domain - {1}; name - {2}; smtp - {3}", host, userDomain, userName, smtp));

				// Server ids are allocated once per host from the shared counter.
				if (!mapIdServer.TryGetValue(host, out idServer))
				{
					lock (csIdCount)
					{
						idCount++;
						idServer = idCount;
						mapIdServer.Add(host, idServer);
					}
				}

                //Создаем или получаем созданный мейлбокс
				string mailboxId;
				// First connection to this mailbox identifier: a new manager is created and
				// registered.
				if (!mapNameMailboxId.TryGetValue(mailboxIdentifier, out mailboxId))
				{
					Logger.WriteLine("Creating new connection...");

                    newMailbox = new ESMailboxManager(host, userDomain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);
					
					// The connection folder id also serves as the EWS key of the mailbox entity in
					// idTable. A null id makes Connect return null without registering anything.
					string id = newMailbox.GetConnectionFolderId();

					//Если идет подключение к original, то проверяем версию DB
					if(bIsOriginal)
					{
						// For export to an original mailbox, the server version string must
						// contain the expected database version. A missing or different version is
						// reported as a mailbox-not-found error.
						if(sDBVersion == null) throw new EswFindMailboxException("Cannot find mailbox in Active Directory");
						if(!newMailbox.ServerVersion.Contains(sDBVersion)) throw new EswFindMailboxException("Cannot find mailbox in Active Directory");
					}

					if (id == null)
						return null;

					lock (csIdCount)
					{
						// The mailbox gets the next counter value. It is used both as the
						// mapIdMailbox key and as the mailbox entity's own root id, which is how
						// GetInfoByObjId later finds this manager from any descendant's RootId.
						mapIdMailbox.Add(++idCount, newMailbox);
						mapNameMailboxId.Add(mailboxIdentifier, id);
						idMailbox = AddObjectToIdTable(idCount, idServer, idCount, id, newMailbox.GetEmailAddress());
					}
				}else{
                    // A reconnect still creates a fresh manager and swaps it into mapIdMailbox
                    // under the existing root id. ObjIds issued earlier for its folders and items
                    // therefore keep working with the new session.
                    newMailbox = new ESMailboxManager(host, userDomain, userName, password, smtp, bDefaultCredential, bIsPubliFolder);
                    string connId = newMailbox.GetConnectionFolderId();
					if (connId == null) return null;

					//Если идет подключение к original, то проверяем версию DB
					if(bIsOriginal)
					{
						if(sDBVersion == null) throw new EswFindMailboxException("Cannot find mailbox in Active Directory");
						if(!newMailbox.ServerVersion.Contains(sDBVersion))throw new EswFindMailboxException("Cannot find mailbox in Active Directory");
					}

                    Logger.WriteLine("Reconnecting to mailbox");

					SetMailboxByObjId(mailboxId, newMailbox);
					GetInfoByObjId(mailboxId, ref newMailbox, ref entEWS);

                    // The ids come from the stored mailbox entity, so the server id is the one
                    // recorded on the first connection.
                    idMailbox = entEWS.ID;
					idServer = idMailbox.Parent.Id;

				}

				Logger.WriteLine(string.Format("ServerVersion: {0}\nMailbox GUID: {1}", newMailbox.ServerVersion, newMailbox.MailboxGUID));

				//*** Events for Mailbox ***
				Logger.WriteLine("Subscribing to OnFolderCreateInMailbox event...");
				// The handler is subscribed on every call, because every call creates a new
				// manager.
				newMailbox.OnFolderCreateInMailbox += FolderCreationEvent;

                Logger.WriteLine("New connection created");

				//*** Server Info ***
                ObjId objParent = new ObjId() { Id = 0, RootId = 0 };
                // The server node's parent is the zero id. It carries the mailbox's EWS id, so
                // operations on the server node resolve to the mailbox entity and its manager.
                ObjId objServer = new ObjId() { Id = idServer, RootId = idServer, EWSid = idMailbox.EWSid };

                nodeServer.Description.DataState = DataState.DS_PARENT;
                nodeServer.Description.obj_id = objServer;
                nodeServer.Description.Parent = objParent;
                nodeServer.Description.RootId = idServer;
                nodeServer.Description.Alias = "Server";
				nodeServer.CountType = SubView.SUBVIEW_NONE;
				nodeServer.ListMode = ListMode.LM_REPLACE;
				nodeServer.IconId = 6;
                nodeServer.Type = 0;
				nodeServer.Name = host;

				// The display name is substituted only for this exact host string.
				if (nodeServer.Name == "outlook.office365.com")
				{
					nodeServer.Name = "Office 365";
				}

				//*** Mailbox Node ***
				idMailbox.Type = 1;
                nodeMailbox.Description.DataState = DataState.DS_PARENT;
                nodeMailbox.Description.obj_id = idMailbox;
                nodeMailbox.Description.Parent = objServer;
                nodeMailbox.Description.RootId = idMailbox.Id;
                nodeMailbox.Description.Alias = "Mailbox";
				nodeMailbox.CountType = SubView.SUBVIEW_NONE;
				nodeMailbox.ListMode = ListMode.LM_REPLACE;
				nodeMailbox.IconId = 9;
                nodeMailbox.Type = 1;

                listMB.Add(nodeMailbox);
				
				//*** MailboxName ***
				if(string.IsNullOrEmpty(smtp))
				{
					// Without an SMTP target the node name comes from the server's primary SMTP
					// address, marked " (PF)" for public folders. If that address is empty, the
					// user@host form is used.
					string primarySMTP = newMailbox.GetPrimarySMTP();
					
					if(bIsPubliFolder && !string.IsNullOrEmpty(primarySMTP))
					{
						primarySMTP += " (PF)";
					}
					
					nodeMailbox.Name = string.IsNullOrEmpty(primarySMTP) ? mailboxName : primarySMTP;
				}else{
					nodeMailbox.Name = mailboxName;
				}
				
				Regex regex = new Regex(@"@([\w.-]+)");
				if (regex.IsMatch(nodeMailbox.Name))
				{
					//Проставляем domain для мейлбокса, из адреса мейлбокса
                    newMailbox.UserDomain = regex.Match(nodeMailbox.Name).Groups[1].Value;
				}

                // The result is one server node with a single mailbox node under it.
                return(new ConnectionNodes(nodeServer, listMB));
			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				// Non-Esw exceptions are wrapped, so this overload only throws EswException types.
				throw new EswException(error.Message, error);
			}
		}

		public static List<FolderTypeIcon> GetFoldersTypeIcon()
		{
			// Pairs display-text tokens with the icon ids used for folder kinds. The tokens
			// between @@ markers are returned unresolved.
			List<FolderTypeIcon> result = new List<FolderTypeIcon>()
			{
				new FolderTypeIcon("@@MailAndPostText@@", IconID.IDI_FOLDER),
				new FolderTypeIcon("@@CalendarText@@", IconID.IDI_CALENDAR_FOLDER),
				new FolderTypeIcon("@@ContactText@@", IconID.IDI_CONTACT_FOLDER),
				new FolderTypeIcon("@@NoteText@@", IconID.IDI_STICKYNOTE_FOLDER),
				new FolderTypeIcon("@@TaskText@@", IconID.IDI_TASK_FOLDER),
				new FolderTypeIcon("@@JournalText@@", IconID.IDI_JOURNAL_FOLDER)
			};

			return result;
		}
		
		public ServerInfo GetServerInfo(ObjId obj)
		{
			try
			{
				// Returns null for a null id or an id not registered by an earlier Connect or
				// listing. Otherwise it copies the manager's connection settings, including its
				// password.
				if (obj == null)
					return null;

				EntityInfo entEWS = new EntityInfo();
				ESMailboxManager curMailbox = null;
				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return null;

				ServerInfo info = new ServerInfo() 
				{
					Domain = curMailbox.Domain,
					UserDomain = curMailbox.UserDomain,
					Version = curMailbox.ServerVersion,
					Password = curMailbox.Password,
					UserName = curMailbox.UserName
				};

				return info;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		//Get Folders from Node
		public List<NodeInfo> GetSubLayer(ObjId obj)
		{
			try
			{
				EntityInfo entEWS = new EntityInfo();
				ESMailboxManager curMailbox = null;
				string idFolder = null;
				// An unregistered id yields null rather than an exception, as in most methods
				// here.
				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return null;

				idFolder = entEWS.ID.EWSid;

				List<BaseFolderType> list = curMailbox.GetSubFoldersList(idFolder);

				// A null folder list from the manager is passed on as null.
				if (list == null)
					return null;

				//*** Public Folders ***
				if(obj.Id == entEWS.ID.RootId)
				{
					// The public folder root is appended only when the mailbox node itself is
					// listed (Id equal to RootId), and only if the manager can fetch it.
					BaseFolderType PFRoot = null;
					if(curMailbox.TryToGetPublicFolder(ref PFRoot))
					{
						list.Add(PFRoot);
					}
				}

				List<NodeInfo> newList = new List<NodeInfo>(list.Count);

				List<EntityInfo> entList = new List<EntityInfo>(list.Count);
				ObjId idNew = null;

				foreach (BaseFolderType current in list)
				{
					// System folders are hidden unless SetShowSystemFolders(true) was called.
					if(!bShowSystemFolders && ESMailboxManager.IsSystemFolder(current))
					{
						Logger.WriteLine(string.Format("Skip system folder \"{0}\" type \"{1}\" ", current.DisplayName, current.FolderClass));
						continue;
					}

					EntityInfo newEntity = new EntityInfo();
					ESMailboxManager newMailbox = null;

					// A folder seen before keeps its numeric id and only refreshes its counts; a
					// new one gets the next counter value. A count of -1 marks a value the server
					// did not supply, which GetItemsCnt treats as unknown.
					if (!GetInfoByObjId(current.FolderId.Id, ref newMailbox, ref newEntity))
					{
						lock (csIdCount)
						{
							idCount++;
							newEntity = new EntityInfo(idCount, obj.Id, obj.RootId, current.FolderId.Id, current.DisplayName, current.TotalCountSpecified ? current.TotalCount : -1, current.ChildFolderCountSpecified ? current.ChildFolderCount : -1, 0);
						}
					}else{
						newEntity.itemCnt = current.TotalCountSpecified ? current.TotalCount : -1;
						newEntity.folderCnt = current.ChildFolderCountSpecified ? current.ChildFolderCount : -1;
					}

					idNew = newEntity.ID;
					// This changes the ObjId held by the entity itself, tagging it with the same
					// folder type value written to the node.
					idNew.Type = 2;
					entList.Add(newEntity);

					NodeInfo tempObj = new NodeInfo() { ObjectSource = sourceType };

					tempObj.Description.DataState = DataState.DS_PARENT;
					tempObj.Description.obj_id = idNew;
					tempObj.Description.Parent = obj;
					tempObj.Description.RootId = obj.RootId;
					tempObj.Description.Alias = "Folder";
					tempObj.CountType = SubView.SUBVIEW_ALL;
					tempObj.ListMode = ListMode.LM_APPEND;
					tempObj.IconId = (int)GetIconByType(current.FolderClass);
					tempObj.Type = 2;
					tempObj.Name = current.DisplayName;
                    tempObj.Description.base_id.Id = obj.RootId;

					//Notify each node
					if(FDeleg != null){
						FDeleg(tempObj);
					}else{
						newList.Add(tempObj);
					}
				}

				// The manager can adjust the counts in entList before the entities are written to
				// idTable. AddObjectToIdTable keeps the existing ids for folders already present.
				curMailbox.UpdateSubFoldersCnt(ref entList);

				foreach (EntityInfo curEnt in entList)
				{
					AddObjectToIdTable(curEnt);
				}
				
				return (newList);
			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public int GetSubCnt(ObjId obj)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();

				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return 0;

				// Returns the cached child-folder count without a server call. The value can be -1
				// when the server did not report it, and 0 is returned for unknown ids.
				return entEWS.folderCnt;
            }catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		//***

        public List<ItemInfo> GetItems(ObjId obj)
        {
            try
            {
                ESMailboxManager curMailbox = null;
                string idFolder = null;
                List<ItemInfo> retVal = new List<ItemInfo>(100);
                EntityInfo entEWS = new EntityInfo();

                if (!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
                    return null;

                idFolder = entEWS.ID.EWSid;

                int offset = 0;
                while (true)
                {
                    // Reads pages of up to 100 items and advances offset by the size of each page;
                    // pages of 100, 100 and 37 leave offset at 237. The loop ends only when
                    // FindItems returns null, and then the collected list is returned.
                    List<ItemType> result = curMailbox.FindItems(idFolder, 100, offset);

                    if (result == null)
                        return retVal;

                    ObjId newID = null;

                    foreach (ItemType element in result)
                    {
                        // This lookup overwrites curMailbox and entEWS with the item's own entry.
                        // Items are registered with obj.RootId, so they resolve to the same
                        // manager.
                        if (!GetInfoByObjId(element.ItemId.Id, ref curMailbox, ref entEWS))
                        {
                            lock (csIdCount)
                            {
                                idCount++;
                                newID = AddObjectToIdTable(idCount, obj.Id, obj.RootId, element.ItemId.Id, element.Subject);
                            }
                        }
                        else
                        {
                            newID = entEWS.ID;
                        }

                        ItemInfo current = new ItemInfo() { ObjectSource = sourceType };

                        current.Description.Type = 3;
                        current.Description.obj_id = newID;
                        current.Description.Parent = obj;
                        current.Description.RootId = obj.RootId;
                        current.Description.Alias = GetAliasByType(element.ItemClass);
                        current.Data = FillDataItemInfo(element, curMailbox);
                        current.Name = !string.IsNullOrEmpty(element.Subject) ? element.Subject : "No subject";

                        //Notify each item
                        if (IDeleg != null)
                        {
                            // With OnGetItem handlers attached, items are handed over one by one
                            // and the returned list stays empty.
                            IDeleg(current);
                        }
                        else
                        {
                            retVal.Add(current);
                        }
                    }

                    offset += result.Count;
                }
            }
            catch (EswException error)
            {
                Logger.WriteError(error);
                throw;
            }
            catch (Exception error)
            {
                Logger.WriteError(error);
                throw new EswException(error.Message, error);
            }
        }

		public int GetItemsCnt(ObjId obj)
		{
			try{
				ESMailboxManager curMailbox = null;
				
				EntityInfo entEWS = new EntityInfo();

				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return 0;

				// A negative cached count means unknown, so the folder is counted on the server
				// instead. That result is not written back to the cache.
				if(entEWS.itemCnt < 0) {
					return GetItemsCntHard(obj);
				}

				return entEWS.itemCnt;
            }catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public DataInfo GetDataItem(ObjId obj)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				string idItem = null;
				EntityInfo entEWS = new EntityInfo();
				List<AttachmentType> atts = null;
				
				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return null;
				
				idItem = entEWS.ID.EWSid;
				ItemType item = curMailbox.GetItem(idItem);
				
				if(item == null)
					return null;
				
				DataInfo result = new DataInfo();
				// TypeView is a bit mask that every added view ORs its ViewMode into. A message
				// with attachments, an HTML body and properties therefore sets three bits.
				result.Description.TypeView = 0;
                result.Description.obj_id = entEWS.ID;
				result.Description.Parent = entEWS.ID.Parent;
				result.Description.RootId = entEWS.ID.RootId;
				result.Description.Alias = GetAliasByType(item.ItemClass);
                result.Description.DataState = DataState.DS_PARENT;
				result.ObjectSource = sourceType;

				// Attachments are fetched before the Attachments check. The list is also used to
				// rewrite image links in the body view.
				atts = curMailbox.FindAttachments(item);
				
				if(item.Attachments != null)
				{
					Data attachmentsData = new Data();
					attachmentsData.Type = ViewMode.VM_ATTACHMENTS;
					result.Description.TypeView |= (int)ViewMode.VM_ATTACHMENTS;
					attachmentsData.Caption = "@@AttachmentsPreviewMsg@@";
					
					if(atts != null){
						foreach (AttachmentType element in atts)
						{
							FileInfo att = new FileInfo();
							// AType is 1 for an attached item and 0 for a file attachment.
							att.AType = Convert.ToByte(element is ItemAttachmentType);
							att.Icon = IconID.IDI_FILE;
							att.Name = element.Name;
							att.Body = curMailbox.GetAttachmentContent(element);
							attachmentsData.Files.Add(att);
						}
					}

					result.Views.Add(attachmentsData);
				}
				
				//*** RTF ***
				if(item.Body != null )
				{
					// IPM.Note IPM.Post IPM.Appointment 			-> PR_RTF_COMPRESSED
					ExtendedPropertyType prop1 = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagRtfCompressed);
					ExtendedPropertyType prop2 = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagRtfInSync);

					bool ispropRtfHtmlSpecified = false;
					
					// The compressed RTF is used only when both the RTF and the in-sync properties
					// are present and the in-sync value parses as true.
					if ( (prop1 != null) && (prop2 != null) && Convert.ToBoolean(((string)prop2.Item)) )
					{
						// Property values arrive as base64. The bytes are decompressed with LZFu
						// and decoded with the system default code page only to test for the HTML
						// marker; the view keeps the raw RTF bytes, re-encoded as base64.
						byte[] rtfCompressed = Convert.FromBase64String(((string)prop1.Item)); 
						byte[] rtf = LZFu.decode(rtfCompressed);
						string strBody = Encoding.Default.GetString(rtf);

						ispropRtfHtmlSpecified = IsRtfBodyFormat(strBody);
						if(ispropRtfHtmlSpecified)
						{
							Data dataHTML = new Data();
							dataHTML.StringValue = Convert.ToBase64String(rtf);
							dataHTML.Type = ViewMode.VM_RTF;
							dataHTML.Caption = "@@RtfBodyPreviewMsg@@";
							result.Description.TypeView |= (int)dataHTML.Type;
							result.Views.Add(dataHTML);
						}
					}

					// The EWS body is used when RTF was absent, not in sync, or wraps HTML.
					// BodyType selects the plain or HTML view, and a null body value becomes an
					// empty string.
					if (!ispropRtfHtmlSpecified)
					{
						Data dataBody = new Data();
						dataBody.Type = GetViewModeByBodyType(item.Body.BodyType1);
						dataBody.Caption = dataBody.Type == ViewMode.VM_PLAIN ? "@@PlainTextPreviewMsg@@" : "@@HtmlBodyPreviewMsg@@";
                        if (item.Body.Value != null)
                        {
                            dataBody.StringValue = ESWUtils.ReplaceImgLinks(item.Body.Value, atts);
                        }
                        else {
                            dataBody.StringValue = item.Body.Value ?? "";
                        }
                        result.Description.TypeView |= (int)dataBody.Type;
                        result.Views.Add(dataBody);
                    }
                }

                // NDR classes get an extra empty plain-text view, also when a body view was
                // already added.
                if (item.ItemClass.Contains(".NDR"))
                {
                    Data dataBody = new Data();
                    dataBody.Type = ViewMode.VM_PLAIN;
                    dataBody.Caption = "@@PlainTextPreviewMsg@@";
                    dataBody.StringValue = "";
                    result.Description.TypeView |= (int)dataBody.Type;
                    result.Views.Add(dataBody);
                }
                
                // The property table view is always added, so even an item with no body has at
                // least one view.
                Data dataProp = new Data();
				dataProp.Type = ViewMode.VM_PROPERTIES;
				dataProp.Caption = "@@PropertiesPreviewMsg@@";
				
				dataProp.Table.Columns.Add("@@PropertyPreviewMsg@@");
				dataProp.Table.Columns.Add("@@ValuePreviewMsg@@");
				
				dataProp.Table.Data = GetAllProperties(item, curMailbox);
				result.Description.TypeView |= (int)dataProp.Type;
				result.Views.Add(dataProp);
				
				
				return result;
				
			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}

		}

        private bool IsRtfBodyFormat(string rtfBody)    //Актуально только для RTF, где PidTagRtfInSync == true
        {
            // The check looks at no more than the first 100 characters. Math.Min keeps Substring
            // in range, so a 40-character body is checked whole.
            string substring = rtfBody.Substring(0, Math.Min(100, rtfBody.Length));//Необходимо т.к. в XMLе в большом количестве присутствует \par и др.
            if (substring.Contains("\\fromhtml1"))//Это приписка в самом начале RTF-партии означает, что внутри находится HTML-данные. Не content-body
                return false;
            return true;
        }

		public DataInfo GetDataNode(ObjId obj)
		{
			try
			{
				string strBody = "";
				DataInfo DNDI = new DataInfo() {ObjectSource = sourceType};
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				
				Data data = new Data();
				
				// Folders are told apart by Id differing from RootId. Server and mailbox nodes
				// both have Id equal to RootId and are separated below by their parent id, which
				// is 0 only for server nodes.
				if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
					return null;
				
					//*** Folder Case ***
				if(obj.RootId != obj.Id)
				{
					int folderCnt = entEWS.folderCnt;
					
					// Produces a tokenised message, e.g. 3 child folders give
					// "@@H3Tag|Inbox|@@SelectFoldersMsg|3|@@". An unknown count of -1 also takes
					// the last branch.
					if(folderCnt == 0)
					{
						strBody = string.Format("@@H3Tag|{0}|@@NoItemsMsg@@", entEWS.name);
					}else if(folderCnt == 1)
					{
						strBody = string.Format("@@H3Tag|{0}|@@SelectFolderMsg|1|@@", entEWS.name);
					}else{
						strBody = string.Format("@@H3Tag|{0}|@@SelectFoldersMsg|{1}|@@", entEWS.name, folderCnt);
					}
					
					data.StringValue = strBody;
					data.Caption = "@@FolderInfoPreviewMsg@@";
				}else{
					//*** Server Case ***
					data.StringValue = string.Format("@@ESStrings/ServerInfo/ServerVersion@@: {0}<br/>@@ESStrings/ServerInfo/Host@@: {1}<br/>", curMailbox.ServerVersion, curMailbox.Domain);
					if(obj.Parent.Id != 0) //Не сервер и не папка => мейлбокс
					{
						//*** Mailbox Case ***
						if(string.IsNullOrEmpty(curMailbox.Smtp))
						{
							// Without an SMTP target, the mailbox line shows the primary address
							// fetched from the server.
							data.StringValue += string.Format("@@ESStrings/ServerInfo/Username@@: \"{0}\"<br/>", curMailbox.UserName);
							data.StringValue += string.Format("@@ESStrings/ServerInfo/Mailbox@@: {0}<br/>", curMailbox.GetPrimarySMTP());
						}else{
							// With an SMTP target, the stored target address is shown and the
							// session user is marked as impersonating.
							data.StringValue += string.Format("@@ESStrings/ServerInfo/Username@@: \"{0}\"(using Impersonation)<br/>", curMailbox.UserName);
							data.StringValue += string.Format("@@ESStrings/ServerInfo/Mailbox@@: {0} <br/>", curMailbox.Smtp, curMailbox.UserName);
						}
						data.Caption = "@@MailboxInfoPreviewMsg@@";
					}else{
						data.Caption = "@@TabPagesNames/ServerInfo@@";
					}
				}
				data.Type = ViewMode.VM_HTML;
				DNDI.Views.Add(data);
				return DNDI;
			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public bool IsOriginal(ObjId id, string inXML)
		{
			ESMailboxManager curMailbox = null;
			EntityInfo entEWS = new EntityInfo();
			
			if(!GetInfoByObjId(id.EWSid, ref curMailbox, ref entEWS))
				return false;
			
			// Delegates to the manager of the mailbox the id belongs to; unknown ids answer false.
			return curMailbox.IsOriginal(inXML);
		}

		public ItemInfo CreateItemInFolder(ObjId objFolder, string inXml, bool bCheckSid = false, bool bExportToOriginal = false) 
		{
			try
			{
				// With the dumpxml init parameter set, every input XML is logged before
				// processing.
				if (bDumpXML){ Logger.WriteInputXML(inXml); }
				// Items cannot be created on the mailbox node (Id equal to RootId) except in an
				// export to the original mailbox, where the target folder comes from the XML.
				if(objFolder.Id == objFolder.RootId && !bExportToOriginal){ throw new EswExportToMailboxRootException("Can not create item in root folder"); }
				ObjId idNew = null;
				ItemType fldNew = null;

				string path = null;
				EntityInfo entEWS = new EntityInfo();
				ItemInfo retVal = new ItemInfo() { ObjectSource = sourceType };
				ESMailboxManager curMailbox = null;
				
				if(!GetInfoByObjId(objFolder.EWSid, ref curMailbox, ref entEWS))
					return null;

                // For an original export, CreateItemPath derives the target folder from the XML;
                // otherwise the item goes into the resolved folder. The last argument is true only
                // in the normal case.
                path = bExportToOriginal ? curMailbox.CreateItemPath(inXml) : entEWS.ID.EWSid;

                fldNew = curMailbox.CreateNewItem(inXml, path, bCheckSid, !bExportToOriginal);

				if (fldNew == null)
					return null;
				
				//If we have disk export then not create new ObjId and add new created item
				if(bExportToOriginal)
				{
					// An original export returns an empty ItemInfo: no id is allocated, and the
					// cached item count stays unchanged.
					return retVal;
				}

				lock (csIdTableLock)
				{
					// The parent's item count is bumped locally instead of being re-read from the
					// server.
					entEWS.itemCnt++;
					UpdateEntityInfo(entEWS);

					lock (csIdCount)
					{
						idCount++;
						idNew = AddObjectToIdTable(idCount, objFolder.Id, objFolder.RootId, fldNew.ItemId.Id, fldNew.Subject);
					}
				}

				retVal.Description.Type = 3;
				retVal.Description.obj_id = idNew;
				retVal.Description.Parent = objFolder;
				retVal.Description.RootId = objFolder.RootId;
				retVal.Description.Alias = GetAliasByType(fldNew.ItemClass);

				retVal.Data = FillDataItemInfo(fldNew, curMailbox);

				retVal.Name = !string.IsNullOrEmpty(fldNew.Subject) ? fldNew.Subject : "No subject";

				return retVal;

			}catch(EswException error)
			{
				Logger.WriteError(error, inXml);
				// Passes the position just past "</Subject>", i.e. where the tag starts plus its
				// 10 characters. When the tag is missing this is -1 + 10 = 9.
				Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error, inXml);
				Logger.WriteInputXML(inXml, inXml.IndexOf("</Subject>") + 10);
				// Web exceptions keep their own type, so callers can tell network errors apart
				// from other errors.
				if(error is WebException){throw;}
				throw new EswException(error.Message, error);
			}
		}

		public void CreateFolderOriginal(ObjId objMailbox, string inXML)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				
				// Unlike most lookups here, an unknown id throws instead of returning false.
				if(!GetInfoByObjId(objMailbox.EWSid, ref curMailbox, ref entEWS))
					throw new EswException("CreateFolderOriginal(): can`t find mailbox by objID");

				//Save or Create Folder and save Mapping Table entry
				curMailbox.CreateItemPath(inXML);

			}catch(EswException error)
			{
				// Only the message is logged here, not the full error.
				Logger.WriteLine(error.Message);
				throw;
			}catch(Exception error)
			{
				Logger.WriteLine(error.Message);
				throw new EswException(error.Message, error);
			}
		}

		public NodeInfo CreateFolder(ObjId objFolder, string folderName, IconID iconId = IconID.IDI_FOLDER) 
		{
			try
			{
				// An empty or null name creates nothing and returns null.
				if(string.IsNullOrEmpty(folderName)) return null;
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				ObjId retVal = new ObjId();
				string folderId = null;

				// The lookup, the server call, the count update and the registration all run under
				// the table lock, so the parent's count and the new entity change together.
				lock (csIdTableLock)
				{
					if(!GetInfoByObjId(objFolder.EWSid, ref curMailbox, ref entEWS))
						return null;

					string folderType = GetFolderTypeByID(iconId);

					// folderName is passed by ref, so the node below shows the name the manager
					// returns.
					folderId = curMailbox.CreateFolder(entEWS.ID.EWSid, ref folderName, folderType);
					if (string.IsNullOrEmpty(folderId))
						return null;

					entEWS.folderCnt++;
					UpdateEntityInfo(entEWS);

					lock (csIdCount)
					{
						// 2 is the type value this class gives every folder node.
						uint typeElement = 2;

						idCount++;

						// The new folder's root comes from the parent entity's stored ID, not from
						// objFolder.
						retVal = AddObjectToIdTable(idCount, objFolder.Id, entEWS.ID.RootId, folderId, folderName, 0, 0, typeElement);
					}
				}

				NodeInfo newFolder = new NodeInfo() { ObjectSource = sourceType };

				newFolder.Description.DataState = DataState.DS_PARENT;
				newFolder.Description.obj_id = retVal;
				newFolder.Description.Parent = objFolder;
				newFolder.Description.RootId = retVal.RootId;
				newFolder.Description.Alias = "Folder";
				newFolder.CountType = SubView.SUBVIEW_ALL;
				newFolder.ListMode = ListMode.LM_APPEND;
				newFolder.IconId = (int)iconId;
				newFolder.Type = 2;
				newFolder.Name = folderName;
                newFolder.Description.base_id.Id = retVal.RootId;
                //This is workaround, because objFolder gets wrong RootID from client side

                return newFolder;
			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public bool DeleteItem(ObjId objItem)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				
				if(!GetInfoByObjId(objItem.EWSid, ref curMailbox, ref entEWS))
					return false;
				
				if(!curMailbox.DeleteItem(entEWS.ID.EWSid))
					return false;
				
				// The parent is resolved through objItem.Parent, and only its cached count is
				// decremented. The deleted item's own entry stays in idTable, and a missing parent
				// reports false after the server delete has already happened.
				if(!GetInfoByObjId(((ObjId)objItem.Parent).EWSid, ref curMailbox, ref entEWS))
					return false;

				lock (csIdTableLock)
				{
					entEWS.itemCnt--;
					UpdateEntityInfo(entEWS);
				}
				
				return true;

			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public bool DeleteFolder(ObjId objFolder)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				
				if(!GetInfoByObjId(objFolder.EWSid, ref curMailbox, ref entEWS))
					return false;
				
				if(!curMailbox.DeleteFolder(entEWS.ID.EWSid))
					return false;
				
				// Same pattern as DeleteItem: the parent's cached folder count goes down by one.
				if(!GetInfoByObjId(((ObjId)objFolder.Parent).EWSid, ref curMailbox, ref entEWS))
					return false;
				
				lock (csIdTableLock)
				{
					entEWS.folderCnt--;
					UpdateEntityInfo(entEWS);
				}
				
				return true;

			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public bool RenameFolder(ObjId objFolder, string newName)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				EntityInfo entEWS = new EntityInfo();
				
				if(!GetInfoByObjId(objFolder.EWSid, ref curMailbox, ref entEWS))
					return false;
				
				if(!curMailbox.RenameFolder(entEWS.ID.EWSid, newName))
					return false;
				
				// The cached name changes only after the server rename succeeds. Unexpected errors
				// here are wrapped in EswInternalException rather than EswException.
				entEWS.name = newName;
				UpdateEntityInfo(entEWS);
				
				return true;

			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswInternalException(error.Message, error);
			}
		}
		
		public string CreateItemXml(ObjId objItem)
		{
			try
			{
				ESMailboxManager curMailbox = null;
				string idItem = null;
				EntityInfo entEWS = new EntityInfo();
				
				if(!GetInfoByObjId(objItem.EWSid, ref curMailbox, ref entEWS))
					return null;
				
				idItem = entEWS.ID.EWSid;
				
				// Returns the manager's XML form of the item; an unknown id gives null.
				return curMailbox.CreateItemXml(idItem);

			}catch(EswException error)
			{
				Logger.WriteError(error);
				throw;
			}catch(Exception error)
			{
				Logger.WriteError(error);
				throw new EswException(error.Message, error);
			}
		}

		public void SetLocalTimeZone(bool flag)
		{
			// Affects later output only, since FillDataItemInfo and AddRowToPropTable read this
			// flag on each call.
			isLocalTimeZone = flag;
		}

		//*** Event Functions  ***
		private void FolderCreationEvent(object obj, ESMailboxManager.FolderCreateEventArgs folder)
		{
			Logger.WriteLine("FolderCreationEvent");

			// Raised by a mailbox manager when it creates a folder; without OnFolderCreate
			// handlers nothing is recorded.
			if(FCDeleg == null){
				Logger.WriteLine("OnFolderCreate == null");
				return;
			}

			ESMailboxManager curMailbox = null;
			ObjId idNew = null;
			EntityInfo entEWS = new EntityInfo();

			lock(csIdTableLock)
			{
				// The parent is found by the EWS id carried in the event. If the parent was never
				// listed, the event is dropped.
				if(!GetInfoByObjId(folder.ParentID, ref curMailbox, ref entEWS))
					return;

				entEWS.folderCnt++;
				UpdateEntityInfo(entEWS);

				lock (csIdCount)
				{
					idCount++;
					idNew = AddObjectToIdTable(idCount, entEWS.ID.Id, entEWS.ID.RootId, folder.ID, folder.Name);
					
				}
			}

            NodeInfo fldNew = new NodeInfo() { ObjectSource = sourceType };

            fldNew.Description.DataState = DataState.DS_PARENT;
			fldNew.Description.obj_id = idNew;
			fldNew.Description.Parent = entEWS.ID;
			fldNew.Description.RootId = idNew.RootId;
			fldNew.Description.Alias = "Folder";
			fldNew.CountType = SubView.SUBVIEW_ALL;
			fldNew.ListMode = ListMode.LM_APPEND;
			fldNew.IconId = (int)GetIconByType(folder.Type);
			fldNew.Type = 2;
			fldNew.Name = folder.Name;
            fldNew.Description.base_id.Id = idNew.RootId;
            // The node is raised with this wrapper as sender.
            FCDeleg(this, new FolderCreateEventArgs(fldNew));
		}

		//***

		private ObjId AddObjectToIdTable(EntityInfo ent)
		{
			EntityInfo existEnt;
			// When the EWS id is already known, the incoming entity adopts the stored ObjId and
			// replaces the stored entity. A folder first numbered 5 and later rebuilt as 12 stays
			// 5, and 12 goes unused; the ObjId that ends up stored is returned.
			if(!idTable.TryGetValue(ent.ID.EWSid, out existEnt))
			{
				idTable.Add(ent.ID.EWSid, ent);
			}else{
				ent.ID = existEnt.ID;
				UpdateEntityInfo(ent);
			}

			return ent.ID;
		}

		private ObjId AddObjectToIdTable(ulong idObj, ulong idParent, ulong idMailbox, string idEWS, string name, int cntItem = 0, int cntFolder = 0, uint typeObj = 0)
		{
            // Builds an EntityInfo from raw values, where idMailbox is the root id later used to
            // find the manager.
            return AddObjectToIdTable(new EntityInfo(idObj, idParent, idMailbox, idEWS, name, cntItem, cntFolder, typeObj));
		}

		bool SetMailboxByObjId(string idObj, ESMailboxManager outMailbox)
		{
			try
			{
				// Replaces the manager for the mailbox that owns idObj; returns false when idObj
				// was never registered.
				if (idTable.ContainsKey(idObj))
				{
					EntityInfo entObj = idTable[idObj];
					mapIdMailbox[entObj.ID.RootId] = outMailbox;
					return true;
				}

				return false;

			}catch(KeyNotFoundException){
				return false;
			}
		}

		bool GetInfoByObjId(string idObj, ref ESMailboxManager outMailbox, ref EntityInfo entInfo)
		{
			try
			{
				// Resolves in two steps: EWS id to entity, then the entity's root id to its
				// manager. Both must succeed for true, and entInfo may already be overwritten when
				// the second step fails.
				if (idTable.ContainsKey(idObj))
				{
					entInfo = idTable[idObj];
				}else
				{
					return false;
				}

				if(mapIdMailbox.ContainsKey(entInfo.ID.RootId))
				{
					outMailbox = mapIdMailbox[entInfo.ID.RootId];
				}else
				{
					return false;
				}

			}catch(KeyNotFoundException){
				return false;
			}

			return true;
		}

		bool GetMailboxByGuid(string guid, ref ESMailboxManager outMailbox)
		{
			try
			{
				// Missing keys surface as KeyNotFoundException from the indexers and become false.
				ulong idMailbox = mapGuidMailboxId[guid];
				outMailbox = mapIdMailbox[idMailbox];
			}catch(KeyNotFoundException){
				return false;
			}

			return true;
		}

		private bool UpdateEntityInfo(EntityInfo entInfo)
		{
			try
			{
				// Indexer assignment adds the entry when absent and replaces it otherwise, keyed
				// by the entity's EWS id.
				idTable[entInfo.ID.EWSid] = entInfo;
				
			}catch(KeyNotFoundException){
				return false;
			}
			return true;
		}

        IconID GetIconByType(BaseFolderType folder)
		{
			// Matches the exact runtime type only, so derived folder classes fall through to
			// IDI_NONE.
			if (folder.GetType() == typeof(FolderType)) {
				return IconID.IDI_FOLDER;
			} else if (folder.GetType() == typeof(CalendarFolderType)) {
				return IconID.IDI_CALENDAR_FOLDER;
			} else if (folder.GetType() == typeof(TasksFolderType)) {
				return IconID.IDI_TASK_FOLDER;
			} else if (folder.GetType() == typeof(ContactsFolderType)) {
				return IconID.IDI_CONTACT_FOLDER;
			}
			return IconID.IDI_NONE;
		}

        IconID GetIconByType(ItemType item)
		{
			// Maps item classes to icons by exact runtime type as well, with IDI_NONE for anything
			// else.
			if (item.GetType() == typeof(CalendarItemType)) {
				return IconID.IDI_CALENDAR_FOLDER;
			} else if (item.GetType() == typeof(MessageType)) {
				return IconID.IDI_NOTE_FOLDER;
			} else if (item.GetType() == typeof(ContactItemType)) {
				return IconID.IDI_CONTACT_FOLDER;
			}else if (item.GetType() == typeof(TaskType)) {
				return IconID.IDI_TASK_FOLDER;
			}
			return IconID.IDI_NONE;
		}

        IconID GetIconByType(string type)
		{
			// The tests run in order, so the first matching substring decides the icon.
			if(string.IsNullOrEmpty(type))
				return IconID.IDI_NONE;
			
			if(type == "IPF")
				return IconID.IDI_ROOT_FOLDER;
		
			// "IPF.Note" has no "IPM" and gets the plain folder icon, while "IPM.Note" gets the
			// note icon. "IPM.Schedule.Meeting.Request" reaches the calendar test, and "IPF" alone
			// gets the root icon.
			if( type.Contains(".Note") ){
				if(type.IndexOf("IPM") < 0)
					return IconID.IDI_FOLDER;
				else
					return IconID.IDI_NOTE_FOLDER;
			}else if( type.Contains("NOTE.FAX") )
			{
				return IconID.IDI_NOTE_FOLDER;
			}else if( type.Contains("Appointment") || type.Contains("Schedule") )
			{
				return IconID.IDI_CALENDAR_FOLDER;
			}else if( type.Contains("Contact") )
			{
				return IconID.IDI_CONTACT_FOLDER;
			}else if( type.Contains("StickyNote") || type.Contains("InkNotes") )
			{
				return IconID.IDI_STICKYNOTE_FOLDER;
			}else if( type.Contains("Task") )
			{
				return IconID.IDI_TASK_FOLDER;
			}else if( type.Contains("Journal") || type.Contains("Activity") )
			{
				return IconID.IDI_JOURNAL_FOLDER;
			}else if( type.Contains("DistList") )
			{
				return IconID.IDI_DISTLIST_FOLDER;
			}else if( type.Contains("Rss") )
			{
				return IconID.IDI_RSS_FOLDER;
			}else if( type.Contains("Post") )
			{
				return IconID.IDI_SOCIALCONNECTOR_FEED_FOLDER;
			}
		
			return IconID.IDI_NONE;
		}

		/// <summary>
		/// Builds the list-view row for an item: icon, attachment flag, subject, sender, recipients
		/// and creation time. Each field carries column mask values and a record type.
		/// </summary>
		private List<Field> FillDataItemInfo(ItemType item, ESMailboxManager mailbox)
		{
			//*** Prepare fields in Item ***
			//columnMask [1|4|8]
			List<Field> fieldList = new List<Field>(FLDCNT);

			//NOKEY
			Field icon = new Field();
			icon.Name = "@@Column1Msg@@";
			icon.Icon = (int)GetIconByType(item.ItemClass);
			icon.Type = (int)RecordType.RT_CHAR;
			icon.ColumnMask.Add(4);
			fieldList.Add(icon);

			// Attachments Field
			Field icon2 = new Field();
			icon2.Name = "@@Column6Msg@@";
			icon2.ColumnMask.Add(4);
			icon2.Type = (int)RecordType.RT_SHORT;

            // A PidTagHasAttachments extended property, when present, overrides the item's
            // HasAttachments. Its string must parse as a boolean, or bool.Parse throws.
            ExtendedPropertyType prop1 = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagHasAttachments);
            if (prop1 != null)
            {
                item.HasAttachments = bool.Parse((string)prop1.Item);
            }

            if (item.HasAttachments)
			{
				icon2.Icon = 1;
			}
			fieldList.Add(icon2);
			
			//INKEY
			Field subj = new Field();
			subj.Name = "@@Column2Msg@@";
			subj.Text = item.Subject;
			subj.ColumnMask.Add(1);
			subj.Type = (int)RecordType.RT_TEXT;
			fieldList.Add(subj);
			
			//From
			Field fromData = new Field();
			fromData.Name = "@@Column4Msg@@";
			// Messages with a From address use its name; other items fall back to the sender-name
			// extended property. Without either, the text stays unset.
			if (item is MessageType && ((MessageType)item).From != null)
			{
				fromData.Text = ((MessageType)item).From.Item.Name;
			}else{
				ExtendedPropertyType prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagSenderName);
				if(prop != null)
				{
					fromData.Text = (string)prop.Item;
				}
			}
			fromData.ColumnMask.Add(1);
			fromData.Type = (int)RecordType.RT_TEXT;
			fieldList.Add(fromData);
			
			//To
			Field toData = new Field();
			toData.Name = "@@Column5Msg@@";
			toData.Text = item.DisplayTo;
			toData.ColumnMask.Add(1);
			toData.Type = (int)RecordType.RT_TEXT;
			fieldList.Add(toData);
			
			//DateTime
			Field dateTime = new Field();
			dateTime.Name = "@@Column7Msg@@";
			dateTime.ColumnMask.Add(8);
			dateTime.ColumnMask.Add(1);
			dateTime.Type = (int)RecordType.RT_TIME;
			// The text and the time value both use local time when isLocalTimeZone is set, and
			// otherwise the value as stored on the item.
			dateTime.Text = isLocalTimeZone ? item.DateTimeCreated.ToLocalTime().ToString() : item.DateTimeCreated.ToString();
			dateTime.Time = isLocalTimeZone ? item.DateTimeCreated.ToLocalTime() : item.DateTimeCreated;
			fieldList.Add(dateTime);
			
			return fieldList;
		}

		private int GetItemsCntHard(ObjId obj)
		{
			ESMailboxManager curMailbox = null;
				
			EntityInfo entEWS = new EntityInfo();
				
			if(!GetInfoByObjId(obj.EWSid, ref curMailbox, ref entEWS))
				return 0;
			
			// Asks the server for the folder's item count; an unknown id gives 0.
			return curMailbox.GetItemsCntHard(entEWS.ID.EWSid);
		}

		string GetAliasByType(string type)
		{
			// Null, empty and unknown classes all map to the message alias. Only IPM.Schedule is
			// matched as a substring; the others need an exact class name, so "IPM.Contact.X"
			// gives "&Message".
			if(string.IsNullOrEmpty(type))
				return "&Message";
			
			if(type == "IPM.Note")
				return "&Message";
			
			if( type == "IPM.Appointment" || type.Contains("IPM.Schedule") )
				return "Appo&intment";
			
			if( type == "IPM.Contact" )
				return "Co&ntact";
			
			if( type == "IPM.StickyNote" )
				return "Stic&ky note";
			
			if( type == "IPM.Task" )
				return "&Task";
			
			return "&Message";
		}

		private ViewMode GetViewModeByBodyType(BodyTypeType bodyType)
		{
			// Any body type other than Text or HTML yields VM_NONE.
			switch(bodyType)
			{
				case BodyTypeType.Text:
					return ViewMode.VM_PLAIN;
				case BodyTypeType.HTML:
					return ViewMode.VM_HTML;
				default:
					return ViewMode.VM_NONE;
			}
		}

        private void AddRowToPropTable(ref List<List<string>> strTable, string propName, object value)
        {
			// Null values add no row, and booleans become "Yes" or "No". Dates use the "dd MMM,
			// yyyy HH:mm:ss" pattern, in local time or in UTC with " GMT" appended; other values
			// use ToString.
			if(value == null)
				return;

			if(value is bool)
			{
				AddRowToPropTable(ref strTable, new string[]{ propName, (bool)value ? "Yes" : "No" });
				return;
			}

			if(value is DateTime)
			{
				AddRowToPropTable(ref strTable, new string[] 
				                  {
					propName, 
					isLocalTimeZone ? ((DateTime)value).ToLocalTime().ToString("dd MMM, yyyy HH:mm:ss") : ((DateTime)value).ToUniversalTime().ToString("dd MMM, yyyy HH:mm:ss") + " GMT"
				});
				return;
			}

			AddRowToPropTable(ref strTable, new string[]{ propName, value.ToString() });
        }

        private void AddRowToPropTable(ref List<List<string>> strTable, string[] strVals)
        {
            List<string> strRow = new List<string> ();

            foreach(var strVal in strVals)
                strRow.Add(strVal);

            // A row needs at least two strings. It is skipped when its value is empty or the
            // identical name/value pair already exists, so repeated properties appear once.
            if ((!strTable.Exists (s => s [0] == strRow [0] && s [1] == strRow [1])) 
               && (!string.IsNullOrEmpty (strRow [1]))) {
                strTable.Add (strRow);
            }
        }

        private string GetFolderTypeByID(IconID iconID)
        {
            // Builds a folder class from the icon, e.g. IDI_CALENDAR_FOLDER gives
            // "IPF.Appointment". Unlisted icons fall back to "IPF.Note".
            string folderType = "IPF.";
            switch ( iconID )
			{
				case IconID.IDI_NOTE_FOLDER:
				case IconID.IDI_FOLDER:
					folderType += "Note";
					break;
				case IconID.IDI_CALENDAR_FOLDER:
					folderType += "Appointment";
					break;
				case IconID.IDI_CONTACT_FOLDER:
					folderType += "Contact";
					break;
				case IconID.IDI_STICKYNOTE_FOLDER:
					folderType += "StickyNote";
					break;
				case IconID.IDI_TASK_FOLDER:
					folderType += "Task";
					break;
				case IconID.IDI_JOURNAL_FOLDER:
					folderType += "Journal";
					break;
				default:
					folderType += "Note";
					break;
			}

            return folderType;
        }

        /// <summary>
        /// Builds the connection parameters for the public folder mailbox.
		/// </summary>
		/// <returns>The connection parameters for public folder.</returns>
		private ConnectionParameters GetConnectionParametersForPublicFolder()
		{
			// Public folders are reached with the process's default credentials and no
			// impersonation.
			Logger.WriteLine("*Getting connection parameters for PublicFolder*");

			ConnectionParameters pars = new ConnectionParameters();

			try	{
				pars.guid = Diagnostics.PF_GUID;
				pars.IsPublicFolder = true;

				pars.bUseDefaultCredentials = true;
				pars.bUseImpersonation = false;

				pars.casServers = GetCasServers();

				// The first CAS, the one with the lowest ping value, becomes the host. With none
				// found, the parameters are returned marked as not connected.
				if(pars.casServers.Count > 0){
					pars.domain = pars.casServers[0];
				}else{
					pars.IsConnected = false;
				}
			}catch(Exception error)
			{
				Logger.WriteError(error);
				pars.IsConnected = false;
			}

			return pars;
		}

		private void GetCalendarProperties(ref List<List<string>> strTable, CalendarItemType item)
		{
			// The MIME To, Cc and Bcc rows are built from required attendees, optional attendees
			// and resources. To and Cc fall back to the display strings when the lists are empty.
			string strTO = GetMimeList(item.RequiredAttendees);
			if(string.IsNullOrEmpty(strTO))
			{
				strTO = item.DisplayTo;
			}
			AddRowToPropTable(ref strTable, new string[]{ "MIME To", strTO });

			string strCC = GetMimeList(item.OptionalAttendees);
			if(string.IsNullOrEmpty(strCC))
			{
				strCC = item.DisplayCc;
			}
			AddRowToPropTable(ref strTable, new string[]{ "MIME Cc", strCC });

			string strBcc = GetMimeList(item.Resources);
			AddRowToPropTable(ref strTable, new string[]{ "MIME Bcc", strBcc });
			
			
			ExtendedPropertyType prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagSenderName);
			if(prop != null)
			{
				AddRowToPropTable(ref strTable, "From", (string)prop.Item);
			}
			
			if(item.RequiredAttendees != null)
			{
				string tempStr = "";
				// Each required attendee's address is followed by "; ", so the last one also ends
				// with it.
				foreach (AttendeeType country in item.RequiredAttendees)
				{
					tempStr += country.Mailbox.EmailAddress + "; ";
				}
				AddRowToPropTable(ref strTable, new string[]{ "RequiredAttendees", tempStr });
			}
			
		}

		private void GetContactProperties(ref List<List<string>> strTable, injector.ExchangeWebServices.ContactItemType item)
		{
			// Multi-valued contact fields are joined with ", " before becoming single rows.
			int i = 1;
			string strTmp;
			
			if(item.Categories != null)
			{
				strTmp = "";
				foreach (string str in item.Categories)
				{
					strTmp += str + ", ";
				}
				// TrimEnd strips every trailing comma and space, e.g. "A, B, " becomes "A, B".
				strTmp = strTmp.TrimEnd(new char[]{',', ' '});
				AddRowToPropTable(ref strTable, "Categories", strTmp);
			}

			if(item.Children != null)
			{
				strTmp = "";
				foreach (string str in item.Children)
				{
					strTmp += str + ", ";
				}
				strTmp = strTmp.TrimEnd(new char[]{',', ' '});
				AddRowToPropTable(ref strTable, "Children", strTmp);
			}

			if(item.Companies != null)
			{
				strTmp = "";
				foreach (string str in item.Companies)
				{
					strTmp += str + ", ";
				}
				strTmp = strTmp.TrimEnd(new char[]{',', ' '});
				AddRowToPropTable(ref strTable, "Companies", strTmp);
			}

			AddRowToPropTable(ref strTable, "CompanyName", item.CompanyName);

			if(item.CompleteName != null)
			{
				AddRowToPropTable(ref strTable, "FirstName", item.CompleteName.FirstName);
				AddRowToPropTable(ref strTable, "FullName", item.CompleteName.FullName);
				AddRowToPropTable(ref strTable, "Initials", item.CompleteName.Initials);
				AddRowToPropTable(ref strTable, "LastName", item.CompleteName.LastName);
				AddRowToPropTable(ref strTable, "MiddleName", item.CompleteName.MiddleName);
				AddRowToPropTable(ref strTable, "Nickname", item.CompleteName.Nickname);
				AddRowToPropTable(ref strTable, "Suffix", item.CompleteName.Suffix);
				AddRowToPropTable(ref strTable, "Title", item.CompleteName.Title);
				AddRowToPropTable(ref strTable, "YomiFirstName", item.CompleteName.YomiFirstName);
				AddRowToPropTable(ref strTable, "YomiLastName", item.CompleteName.YomiLastName);
			}

			if(item.ImAddresses != null)
			{
				foreach (ImAddressDictionaryEntryType element in item.ImAddresses)
				{
					AddRowToPropTable(ref strTable, element.Key.ToString(), element.Value);
				}
			}

			if(item.PhoneNumbers != null)
			{
				foreach (PhoneNumberDictionaryEntryType element in item.PhoneNumbers)
				{
					AddRowToPropTable(ref strTable, element.Key.ToString(), element.Value);
				}
			}

			if(item.PhysicalAddresses != null)
			{
				i = 1;
				string strKey = "BusinessAddress";
				foreach (PhysicalAddressDictionaryEntryType element in item.PhysicalAddresses)
				{
					// Addresses are labelled by position: the first is BusinessAddress, the second
					// HomeAddress, the third and any later ones OtherAddress, giving keys such as
					// BusinessAddressCity. Later entries with identical rows are dropped by the
					// duplicate check.
					if(i == 2){ strKey = "HomeAddress"; }
					if(i == 3){ strKey = "OtherAddress"; }
					
					AddRowToPropTable(ref strTable, strKey + "City", element.City);
					AddRowToPropTable(ref strTable, strKey + "CountryOrRegion", element.CountryOrRegion);
					AddRowToPropTable(ref strTable, strKey + "PostalCode", element.PostalCode);
					AddRowToPropTable(ref strTable, strKey + "State", element.State);
					AddRowToPropTable(ref strTable, strKey + "Street", element.Street);
					
					i++;
				}
			}
			// Passes the raw value, so the object overload formats it through ToString.
			ExtendedPropertyType prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagSenderName);
			if(prop != null)
			{
				AddRowToPropTable(ref strTable, "From", prop.Item);
			}
		}

		private string GetMimeList(AttendeeType[] attendees)
		{
			if(attendees == null)
				return "";

			// Each attendee becomes the quoted name followed by " <address>" when the address is
			// non-empty, then "; ". For example, A without an address and B with n@d give "\"A\";
			// \"B\" <n@d>; ".
			string MIME = "";
			foreach (AttendeeType element in attendees)
			{
				MIME += "\"" + element.Mailbox.Name + "\"";
				if(!string.IsNullOrEmpty(element.Mailbox.EmailAddress))
				{
					MIME += " <" + element.Mailbox.EmailAddress + ">";
				}
				MIME += "; ";
			}

			return MIME;
		}
		
		private string GetMimeList(EmailAddressType[] recipients)
		{
			if(recipients == null)
				return "";
			
			// Uses the same format as the attendee overload, applied to plain recipients.
			string MIME = "";
			foreach (EmailAddressType element in recipients)
			{
				MIME += "\"" + element.Name + "\"";
				if(!string.IsNullOrEmpty(element.EmailAddress))
				{
					MIME += " <" + element.EmailAddress + ">";
				}
				MIME += "; ";
			}
			
			return MIME;
		}

        private void GetItemProperties(ref List<List<string>> strTable, ItemType item)
		{
			// Messages contribute sender, topic and MIME recipient rows; other items only get a
			// sender-name row from the extended property.
			if(item is MessageType)
			{
				MessageType tempMessage = item as MessageType;
				
				if(tempMessage.Sender != null)
				{
					AddRowToPropTable(ref strTable, "From", tempMessage.Sender.Item.Name);
				}
				
				AddRowToPropTable(ref strTable, "ConversationTopic", tempMessage.ConversationTopic);
				
				//MIME To
				string mime = GetMimeList(tempMessage.ToRecipients);
				AddRowToPropTable(ref strTable, "MIME To", mime);
				
				//MIME Cc
				mime = GetMimeList(tempMessage.CcRecipients);
				AddRowToPropTable(ref strTable, "MIME Cc", mime);
				
				//MIME Bcc
				mime = GetMimeList(tempMessage.BccRecipients);
				AddRowToPropTable(ref strTable, "MIME Bcc", mime);
				
			}else{

				ExtendedPropertyType prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, (int)MapiProperty.PidTagSenderName);
				if(prop != null)
				{
					AddRowToPropTable(ref strTable, "From", (string)prop.Item);
				}
			}
		}

		private void GetTaskProperties(ref List<List<string>> strTable, TaskType item)
		{
			// Values are joined with "; ", and the trailing separator is kept.
			if(item.Companies != null)
			{
				string strTmp = "";
				foreach (string str in item.Companies)
				{
					strTmp += str + "; ";
				}
				AddRowToPropTable(ref strTable, new string[]{ "Companies", strTmp });
			}

			if(item.Contacts != null)
			{
				string strTmp = "";
				foreach (string str in item.Contacts)
				{
					strTmp += str + "; ";
				}
				AddRowToPropTable(ref strTable, new string[]{ "Contacts", strTmp });
			}

		}

		private void GetSpecialProperties(ref List<List<string>> strTable, ItemType item)
		{
			//*** CalendarItemType ***
			if(item is CalendarItemType)
			{
				// The first matching type wins; the generic item rows are added only for types not
				// handled here.
				GetCalendarProperties(ref strTable, item as CalendarItemType);
				return;
			}

			//*** ContactItemType ***
			if(item is ContactItemType)
			{
				GetContactProperties(ref strTable, item as ContactItemType);
				return;
			}

			//*** TaskType ***
			if(item is TaskType)
			{
				GetTaskProperties(ref strTable, item as TaskType);
				return;
			}

			GetItemProperties(ref strTable, item);

		}
		
        private List<List<string>> GetAllProperties(ItemType item, ESMailboxManager mailbox)
        {
			List<List<string>> propTable = new List<List<string>>(); 
			foreach (ExtendedPropertyType ep in item.ExtendedProperty)
			{
				int idMapi = 0;

				// A tag such as "0x1A" loses its first two characters and parses as hex, giving
				// 26. Named properties use their numeric id instead.
				if(ep.ExtendedFieldURI.PropertyTag != null)
				{
					idMapi = Convert.ToInt32(ep.ExtendedFieldURI.PropertyTag.Substring(2), 16);
				}else{
					idMapi = ep.ExtendedFieldURI.PropertyId; 
				} 

				string PropertySetId = ep.ExtendedFieldURI.PropertySetId;

				// Distinguished property sets are turned into their GUID string, so the lookup key
				// matches the known-properties catalogue.
				if(ep.ExtendedFieldURI.DistinguishedPropertySetIdSpecified)
				{
					PropertySetId = DefaultExtendedPropertySet.GetDefaultExtendedPropertySetByName(ep.ExtendedFieldURI.DistinguishedPropertySetId.ToString());
				}

				KnownExtendedPropertyInfo? k = KnownExtendedProperties.Instance().GetKnownExtendedPropertyInfo(new ExtendedPropertyDefinition(PropertySetId, idMapi, ep.ExtendedFieldURI.PropertyType));
				// Only properties found in KnownExtendedProperties get a row. Their canonical
				// names lose the PidLid/PidTag prefix, e.g. "PidTagMessageFlags" becomes
				// "MessageFlags", which the check below searches for.
				if (k.HasValue)
				{
					string name = k.Value.CanonicalNames.Replace("PidLid", "").Replace("PidTag", "");
					AddRowToPropTable(ref propTable, name, ep.Item);
				}
				
			}
			/********************************************************************/
			//*** DisplaysOnlyIfSet implementation ***
			//*** For For PR_ASSOCIATED_CALENDAR_ITEM -> PR_MESSAGE_FLAGS ***
			List<string> tempList = propTable.Find(x => x[0] == "MessageFlags");
			
			if(tempList != null)
			{
				// The flags row is parsed as an int. When bit 8 is set, as in 9 (9 & 8 == 8), any
				// ClientSubmitTime row is removed.
				int num = int.Parse(tempList[1]);
				
				if( (num & 8) == 8)
				{
					propTable.RemoveAll(x => x[0] == "ClientSubmitTime");
				}
			}

			AddRowToPropTable(ref propTable, "To", item.DisplayTo);
			
			
			if(item.Body != null)
			{
                // The body row uses the body type name as its label and the raw body text as its
                // value.
                AddRowToPropTable(ref propTable, new string[] { item.Body.BodyType1.ToString(), item.Body.Value });
			}

			GetSpecialProperties(ref propTable, item);
			
			return propTable;
		}
		
		private string GetUserName(string username, bool bDefaultCredential, ref string smtp, bool keepDomainInUsername)
		{
			// An empty name falls back to the current Windows user only when default credentials
			// are in use.
			string userName = ESWUtils.GetNameFromAddress(username, keepDomainInUsername);

			if(string.IsNullOrEmpty(userName))
			{
				if(bDefaultCredential)
				{
					userName = ESWUtils.GetCurrentUsername();
				}
			}
			
			// When the SMTP target names the same account as the user, ignoring case, smtp is
			// cleared through ref, so the caller connects without a separate target.
			if(userName.Equals(ESWUtils.GetNameFromAddress(smtp, keepDomainInUsername), StringComparison.OrdinalIgnoreCase))
			{
				smtp = null;
			}
			return userName;
		}
		
		private string GetMailboxName(string userName, string smtp, string domain, bool bIsPublicFolder)
		{
			string postfixForPF = bIsPublicFolder ? " (PF)" : "";
			
			if(string.IsNullOrEmpty(smtp))
			{
				// For example, user "u" on host "H" as a public folder gives "u@H (PF)"; a
				// non-empty smtp is used as is, with the same suffix.
				return userName + "@" + domain + postfixForPF;
			}else{
				return smtp + postfixForPF;
			}
		}
		
		private string GetMailboxIdentifier(string userName, string smtp, string host, string domain, bool bIsPublicFolder)
		{
			string postfixForPF = bIsPublicFolder ? " (PF)" : "";
			userName = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
			if(string.IsNullOrEmpty(smtp))
			{
				return userName + "@" + host + postfixForPF;
			}else{
				return smtp + postfixForPF;
			}
		}

        //************

        public void ParseInitParams(List<InitParam> listParams)
        {
            foreach (InitParam param in listParams)
            {
                // Only the "dumpxml" key is recognised, and it switches on input XML logging
                // regardless of its value.
                if (param.Key == "dumpxml")
                    bDumpXML = true;
            }
        }
        
        public ConnectionNodes Connect(string domain, string username, string password, bool bDefaultCredential)
        {
            // This four-argument overload always throws; the overloads that take an SMTP argument
            // do the connecting.
            throw new NotSupportedException();
        }

        //************

        //***
        public List<ItemInfo> GetItemsFirstPage(ObjId obj, ref ItemPage itemPage)
        {
            // Paged listing always throws in this class; GetItems reads all pages internally
            // instead.
            throw new NotSupportedException();
        }

        public List<ItemInfo> GetItemsNextPage(ObjId obj, ref ItemPage itemPage)
        {
            throw new NotSupportedException();
        }

    }
}
