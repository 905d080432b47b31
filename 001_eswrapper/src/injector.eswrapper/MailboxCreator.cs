using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security;

using Domain = System.DirectoryServices.ActiveDirectory.Domain;

namespace injector.eswrapper
{
    public class MailboxCreator
    {
        private const string SHELL_URI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        public string Server { get; set; }
        public string ServerUserName { get; set; }
        public string ServerPassword { get; set; }
        public List<string> OrganizationalUnitList { get; set; }
        public List<string> UpnSuffixesList { get; set; }

        public string OrganizationalUnit { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
        public string Name { get; set; }
        public string UserLogonName { get; set; }
        public string UpnSuffix { get; set; }
        public string Password { get; set; }
        public bool SaveAsDefaultPassword { get; set; }
        public string Alias { get; set; }
        public string Database { get; set; }
        public string ManagedFolderMailboxPolicy { get; set; }
        public string ActiveSyncMailboxPolicy { get; set; }
        public bool DatabaseIsMounted { get; set; }

        public MailboxCreator()
        {
            SaveAsDefaultPassword = true;
            DatabaseIsMounted = true;
        }

        public bool CreateMailboxByName(string runasUsername, string runasPassword, string serverName, out string errorMsg)
        {
            try
            {
                Logger.WriteLine("Trying to create mailbox by name: " + string.Format("name: {0}, user: {1}", serverName, runasUsername));
                Uri uri = new Uri(string.Format("http://{0}/POWERSHELL", serverName));

                SecureString secureString = new SecureString();
                foreach (char c in runasPassword)
                {
                    secureString.AppendChar(c);
                }

                PSCredential credential = new PSCredential(runasUsername, secureString);

                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(uri, SHELL_URI, credential);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);

                Command cmd = new Command("New-Mailbox");
                cmd.Parameters.Add("Name", Name);
                cmd.Parameters.Add("Alias", Alias);
                cmd.Parameters.Add("UserPrincipalName", UserLogonName + "@" + UpnSuffix);
                cmd.Parameters.Add("SamAccountName", UserLogonName);
                cmd.Parameters.Add("FirstName", FirstName);
                cmd.Parameters.Add("LastName", LastName);
                cmd.Parameters.Add("Initials", Initials);
                cmd.Parameters.Add("Password", GetSecureString(Password));
                cmd.Parameters.Add("ResetPasswordOnNextLogon", !SaveAsDefaultPassword);
                cmd.Parameters.Add("OrganizationalUnit", OrganizationalUnit);
                cmd.Parameters.Add("Database", Database);

                runspace.Open();
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(cmd);
                System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> results = pipeline.Invoke();
                runspace.Dispose();
                errorMsg = "";

                if (results.Count > 0)
                {
                    Logger.WriteLine("The mailbox is created successfully.");
                    return true;
                }

                if (pipeline.Error.Count > 0)
                {
                    System.Collections.ObjectModel.Collection<System.Management.Automation.ErrorRecord> objs = ReadErrorRecords(pipeline);
                if (objs != null)
                    {
                        foreach (System.Management.Automation.ErrorRecord o in objs)
                        {
                            errorMsg += o + Environment.NewLine;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                Logger.WriteError(ex);
                return false;
            }
        }

        public bool CreateMailboxByIp(string runasUsername, string runasPassword, string serverIP, out string errorMsg)
        {
            try
            {
                Logger.WriteLine("Trying to create mailbox by ip address: " + string.Format("ip: {0}, user: {1}", serverIP, runasUsername));
                Uri uri = new Uri(string.Format("https://{0}/POWERSHELL", serverIP));

                SecureString secureString = new SecureString();
                foreach (char c in runasPassword)
                {
                    secureString.AppendChar(c);
                }

                PSCredential credential = new PSCredential(runasUsername, secureString);

                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(uri, SHELL_URI, credential);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectionInfo.SkipCACheck = true;
                connectionInfo.SkipCNCheck = true;

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);

                Command cmd = new Command("New-Mailbox");
                cmd.Parameters.Add("Name", Name);
                cmd.Parameters.Add("Alias", Alias);
                cmd.Parameters.Add("UserPrincipalName", UserLogonName + "@" + UpnSuffix);
                cmd.Parameters.Add("SamAccountName", UserLogonName);
                cmd.Parameters.Add("FirstName", FirstName);
                cmd.Parameters.Add("LastName", LastName);
                cmd.Parameters.Add("Initials", Initials);
                cmd.Parameters.Add("Password", GetSecureString(Password));
                cmd.Parameters.Add("ResetPasswordOnNextLogon", !SaveAsDefaultPassword);
                cmd.Parameters.Add("OrganizationalUnit", OrganizationalUnit);
                cmd.Parameters.Add("Database", Database);

                runspace.Open();
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(cmd);
                System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> results = pipeline.Invoke();
                runspace.Dispose();
                errorMsg = string.Empty;

                if (results.Count > 0)
                {
                    Logger.WriteLine("The mailbox is created successfully.");
                    return true;
                }

                if (pipeline.Error.Count > 0)
                {
                    System.Collections.ObjectModel.Collection<System.Management.Automation.ErrorRecord> objs = ReadErrorRecords(pipeline);
                    if (objs != null)
                    {
                        foreach (System.Management.Automation.ErrorRecord o in objs)
                        {
                            if (isHtmlError(o.ToString()))
                            {
                                break;
                            }

                            errorMsg += o + Environment.NewLine;
                        }
                        
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            Logger.WriteError(new Exception(errorMsg));
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                if (!isHtmlError(ex.Message))
                {
                    errorMsg = ex.Message;
                }
                else
                {
                    errorMsg = string.Empty;
                }
                
                Logger.WriteError(ex);
                return false;
            }
        }

        public void GetExchangeServers(string serverName, string userName, string password, out string[] servers)
        {
            try
            {
                var ur = new Uri(string.Format("http://{0}/POWERSHELL", serverName));

                string[] servs = null;

                SecureString ss = new SecureString();
                foreach (char c in password)
                {
                    ss.AppendChar(c);
                }

                PSCredential credential = new PSCredential(userName, ss);

                var defRunspace = RunspaceConfiguration.Create();
                WSManConnectionInfo conn = new WSManConnectionInfo(ur, SHELL_URI, credential) { AuthenticationMechanism = AuthenticationMechanism.Kerberos };
                using (Runspace runspace = RunspaceFactory.CreateRunspace(conn))
                {
                    runspace.Open();

                    var ps = System.Management.Automation.PowerShell.Create();
                    ps.Runspace = runspace;

                    ps.AddCommand("Get-ExchangeServer");

                    var res = ps.Invoke();

                    if (ps.Streams.Error.Count > 0)
                    {
                        runspace.Close();
                        servers = null;
                        return;
                    }

                    servs = new string[1];
                    foreach (var r in res)
                    {
                        if (servs[0] == null || servs[0].Length == 0)
                        {
                            servs[0] = r.Members["Name"].Value as string;
                        }
                        else
                        {
                            var temp = new string[servs.Length + 1];
                            servs.CopyTo(temp, 0);
                            temp[servs.Length] = r.Members["Name"].Value as string;
                            servs = temp;
                        }
                    }

                    runspace.Close();
                }

                servers = servs;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                servers = null;
            }
        }

        private SecureString GetSecureString(string input)
        {
            SecureString result = new SecureString();
            foreach (char c in input)
            {
                result.AppendChar(c);
            }
            return result;
        }

        public void LoadMailboxSettingsLists(string domain, string username, string password, ref bool isServerAvailable)
        {
            LoadUpnSuffixesList(domain, username, password, ref isServerAvailable);
        }

        private void LoadOrganizationUnitList(string domain, string username, string password)
        {
            OrganizationalUnitList = new List<string>();

            try
            {
                DirectoryEntry eDSE = new DirectoryEntry("LDAP://" + domain + "/RootDSE", username, password);
                eDSE.RefreshCache();
                string strNC = eDSE.Properties["defaultNamingContext"].Value.ToString();

                DirectoryEntry forest = new DirectoryEntry("LDAP://" + domain + "/" + strNC, username, password);

                DirectorySearcher dirSearcher = new DirectorySearcher(forest);
                dirSearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                dirSearcher.PropertiesToLoad.Add("ou");
                dirSearcher.Filter = "(objectCategory=organizationalUnit)";

                foreach (SearchResult item in dirSearcher.FindAll())
                {
                    string orgUnitName = item.Properties["ou"][0].ToString();
                    OrganizationalUnitList.Add(orgUnitName);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LoadUpnSuffixesList(string domain, string username, string password, ref bool isServerAvailable)
        {
            UpnSuffixesList = new List<string>();

            string canonicalName = string.Empty;

            try
            {
                try
                {
                    Logger.WriteLine(string.Format("Trying to connect to Exchange server and load upn suffixes: host: {0}, username: {1}", domain, username));

                    if (!Diagnostics.CheckPort(domain, 389, true))
                    {
                        Logger.WriteLine("Unable to check 389 port on host: " + domain + ". Trying to check user domain..");

                        string userDomain = ESWUtils.ExtractDomainFromUserName(ref username, false);

                        if (string.IsNullOrEmpty(userDomain))
                        {
                            Logger.WriteLine("User domain is not specified. Unable to connect to Exchange server.");
                            isServerAvailable = false;
                            return;
                        }

                        Logger.WriteLine("Detected user domain: " + userDomain + ". Getting all domain controllers..");

                        DirectoryContext dirCtx = new DirectoryContext(DirectoryContextType.Domain, userDomain, username, password);
                        Domain dirDom = Domain.GetDomain(dirCtx);

                        foreach (DomainController dc in dirDom.DomainControllers)
                        {
                            try
                            {
                                if (Diagnostics.CheckPort(dc.IPAddress, 389, false))
                                {
                                    domain = dc.IPAddress;
                                    Logger.WriteLine("Domain controller with ip " + domain + " successfully passed the test port 389.");
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteError(ex);
                            }
                        }
                    }

                    Logger.WriteLine("Connection to Exchange Server (" + domain + ") successfully.");
                    Logger.WriteLine("Trying to load upn suffixes from domain:" + domain);

                    DirectoryEntry eDSE = new DirectoryEntry("LDAP://" + domain + "/RootDSE", username, password);
                    eDSE.RefreshCache();
                    string strNC = eDSE.Properties["defaultNamingContext"].Value.ToString();
                    string configNC = eDSE.Properties["configurationNamingContext"].Value.ToString();
                    DirectoryEntry forest = new DirectoryEntry("LDAP://" + domain + "/" + strNC, username, password);
                    DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain + "/CN=Partitions," + configNC, username, password);

                    forest.Invoke("GetInfoEx", new object[] { new object[] { "canonicalName" }, 0 });
                    canonicalName = forest.InvokeGet("canonicalName").ToString();
                    canonicalName = canonicalName.Replace("/", "");

                    entry.Invoke("GetEx", new object[] { "uPNSuffixes" });

                    string[] res = (string[])entry.InvokeGet("uPNSuffixes");
                    UpnSuffixesList.AddRange(res);
                    isServerAvailable = true;
                }
                catch (COMException)
                {
                    isServerAvailable = false;
                    return;
                }
                catch (Exception)
                {
                    if (!string.IsNullOrEmpty(canonicalName))
                    {
                        UpnSuffixesList.Add(canonicalName);
                    }

                    isServerAvailable = true;
                }
            }
            finally
            {
                if (isServerAvailable)
                {
                    Logger.WriteLine("The Exchange Server is available. Upn suffixes received successfully.");
                }
                else
                {
                    Logger.WriteLine("Failed to get connection for load upn suffixes. See errors.");
                }
            }
        }

        public class MailboxDatabase
        {
            public string Name { get; set; }
            public bool IsMounted { get; set; }
        }

        public List<MailboxDatabase> GetMailboxDatabases(string domain, string username, string password)
        {
            Logger.WriteLine(string.Format("Trying to get mailbox's databases: host: {0}, username: {1}", domain, username));

            Command cmd = new Command("Get-MailboxDatabase");
            cmd.Parameters.Add(new CommandParameter("Status", true)); //-status

            List<MailboxDatabase> resList = new List<MailboxDatabase>();

            var complitedRes = CompliteCommand(domain, username, password, cmd);

            if (complitedRes != null)
            {
                foreach (var res in complitedRes)
                {
                    string name = res.Properties["Name"].Value.ToString();
                    bool isMounted = (bool)res.Properties["Mounted"].Value;
                    resList.Add(new MailboxDatabase { IsMounted = isMounted, Name = name });
                }
            }

            Logger.WriteLine("Found " + resList.Count + " bases.");

            return resList;
        }

        public List<string> GetOrganizationalUnit(string domain, string username, string password)
        {
            return CompliteCommandInStringList(domain, username, password, new Command("Get-ADOrganizationalUnit"));
        }

        public List<string> GetActiveSyncMailboxPolicy(string domain, string username, string password)
        {
            return CompliteCommandInStringList(domain, username, password, new Command("Get-ActiveSyncMailboxPolicy"));
        }

        public List<string> GetManagedFolderMailboxPolicy(string domain, string username, string password)
        {
            return CompliteCommandInStringList(domain, username, password, new Command("Get-ManagedFolderMailboxPolicy"));
        }

        private IEnumerable<System.Management.Automation.PSObject> CompliteCommand(string domain, string username, string password, Command command)
        {
            try
            {
                var uri = new Uri(string.Format("https://{0}/POWERSHELL", domain));
                SecureString ss = new SecureString();
                foreach (char c in password)
                {
                    ss.AppendChar(c);
                }

                PSCredential credential = new PSCredential(username, ss);

                WSManConnectionInfo conn = new WSManConnectionInfo(uri, SHELL_URI, credential);
                conn.AuthenticationMechanism = AuthenticationMechanism.Basic;
                conn.SkipCACheck = true;
                conn.SkipCNCheck = true;

                Runspace runspace = RunspaceFactory.CreateRunspace(conn);
                runspace.Open();
                Pipeline pipe = runspace.CreatePipeline();
                pipe.Commands.Add(command);

                System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> results = pipe.Invoke();

                runspace.Close();

                return results;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private List<string> CompliteCommandInStringList(string domain, string username, string password, Command command)
        {
            try
            {
                var complitedRes = CompliteCommand(domain, username, password, command);

                if (complitedRes != null)
                {
                    List<string> results = new List<string>();
                    foreach (var res in complitedRes)
                    {
                        string name = res.Properties["Name"].Value.ToString();
                        results.Add(name);
                    }

                    return results;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static System.Collections.ObjectModel.Collection<ErrorRecord> ReadErrorRecords(Pipeline pipeline)
        {
            var records = new System.Collections.ObjectModel.Collection<ErrorRecord>();
            foreach (object item in pipeline.Error.ReadToEnd())
            {
                PSObject wrapped = item as PSObject;
                ErrorRecord record = (wrapped != null ? wrapped.BaseObject : item) as ErrorRecord;
                if (record != null)
                {
                    records.Add(record);
                }
            }
            return records;
        }

        private bool isHtmlError(string ex)
        {
            if (!string.IsNullOrEmpty(ex) && ex.ToLower().Contains("<html>"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
