// Stand-in for Active Directory: one in-memory domain (objects, accounts, domain controller answering TCP 389) that the classes of this assembly read.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    public static class DirectoryStore
    {
        internal class Entry
        {
            public string Dn;
            public string Password;
            public Dictionary<string, List<object>> Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
        }

        internal static readonly List<Entry> Entries = new List<Entry>();
        static readonly Dictionary<IPEndPoint, TcpListener> listeners = new Dictionary<IPEndPoint, TcpListener>();

        public static string DomainName { get; private set; }
        public static string DomainController { get; private set; }
        public static string NetbiosName { get { return DomainName.Split('.')[0].ToUpperInvariant(); } }
        public static string DefaultNamingContext { get { return "DC=" + DomainName.Replace(".", ",DC="); } }
        public static string ConfigurationNamingContext { get { return "CN=Configuration," + DefaultNamingContext; } }

        /// <summary>Makes this machine a member of a fresh domain whose controller is the given host (null: no domain).</summary>
        public static void Reset(string domainName, string domainController, params string[] upnSuffixes)
        {
            lock (Entries)
            {
                Entries.Clear();
            }
            DomainName = domainName;
            DomainController = domainController;
            if (domainName == null)
                return;
            Add(DefaultNamingContext, "objectClass", "domainDNS");
            Add(ConfigurationNamingContext, "objectClass", "configuration");
            Add("CN=Partitions," + ConfigurationNamingContext, "objectClass", "crossRefContainer");
            if (upnSuffixes.Length > 0)
                Entries[Entries.Count - 1].Attributes["uPNSuffixes"] = new List<object>(upnSuffixes);
            Listen(domainController, 389);
        }

        public static void Add(string dn, params object[] attributesAndValues)
        {
            Entry entry = new Entry { Dn = dn };
            for (int i = 0; i + 1 < attributesAndValues.Length; i += 2)
            {
                object value = attributesAndValues[i + 1];
                entry.Attributes[(string)attributesAndValues[i]] = value is object[] ? new List<object>((object[])value) : new List<object> { value };
            }
            lock (Entries)
            {
                Entries.Add(entry);
            }
        }

        public static void AddUser(string sam, string password, string mail = null, Guid? mailboxGuid = null, int recipientTypeDetails = 1)
        {
            Add("CN=" + sam + ",CN=Users," + DefaultNamingContext, "objectClass", new object[] { "top", "person", "organizationalPerson", "user" },
                "objectCategory", "person", "sAMAccountName", sam, "userPrincipalName", sam + "@" + DomainName, "displayName", sam);
            Entry user = Entries[Entries.Count - 1];
            user.Password = password;
            if (mail != null)
            {
                user.Attributes["mail"] = new List<object> { mail };
                user.Attributes["msExchMailboxGuid"] = new List<object> { (mailboxGuid ?? Guid.NewGuid()).ToByteArray() };
                user.Attributes["msExchRecipientTypeDetails"] = new List<object> { (long)recipientTypeDetails };
            }
        }

        public static void AddExchangeServer(string cn, int roles)
        {
            Add("CN=" + cn + ",CN=Servers,CN=Exchange Administrative Group,CN=Administrative Groups,CN=First Organization,CN=Microsoft Exchange,CN=Services," + ConfigurationNamingContext,
                "objectCategory", "msExchExchangeServer", "cn", cn, "msExchCurrentServerRoles", roles);
        }

        public static bool CheckCredentials(string user, string password, string domain = null)
        {
            if (DomainName == null || user == null)
                return false;
            int slash = user.IndexOf('\\');
            if (slash >= 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            if (!string.IsNullOrEmpty(domain) && !IsDomain(domain))
                return false;
            lock (Entries)
            {
                return Entries.Exists(e => e.Password != null && e.Password == password &&
                    (Is(e, "sAMAccountName", user) || Is(e, "userPrincipalName", user) || Is(e, "mail", user)));
            }
        }

        public static bool IsDomain(string name)
        {
            return DomainName != null && (string.Equals(name, DomainName, StringComparison.OrdinalIgnoreCase) || string.Equals(name, NetbiosName, StringComparison.OrdinalIgnoreCase));
        }

        internal static bool IsDomainController(string server)
        {
            if (DomainName == null)
                return false;
            if (IsDomain(server) || string.Equals(server, DomainController, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                return Array.Exists(Dns.GetHostAddresses(server), a => Array.IndexOf(Dns.GetHostAddresses(DomainController), a) >= 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static Entry Find(string dn)
        {
            lock (Entries)
            {
                return Entries.Find(e => string.Equals(e.Dn, dn, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static void Check(string server, string user, string password)
        {
            if (DomainName == null || (server != null && !IsDomainController(server)))
                throw new COMException("The server is not operational.", unchecked((int)0x8007203A));
            if (user != null && !CheckCredentials(user, password))
                throw new COMException("The user name or password is incorrect.", unchecked((int)0x8007052E));
        }

        static bool Is(Entry e, string attribute, string value)
        {
            List<object> values;
            return e.Attributes.TryGetValue(attribute, out values) && values.Exists(v => string.Equals(v as string, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Opens the port on the host's addresses (the servers' reachability checks connect to it).</summary>
        public static void Listen(string host, int port)
        {
            lock (listeners)
            {
                foreach (IPAddress address in Dns.GetHostAddresses(host))
                {
                    IPEndPoint endPoint = new IPEndPoint(address, port);
                    if (address.AddressFamily != AddressFamily.InterNetwork || listeners.ContainsKey(endPoint))
                        continue;
                    TcpListener listener = new TcpListener(endPoint);
                    listener.Start();
                    listeners[endPoint] = listener;
                    AsyncCallback accept = null;
                    accept = ar => { try { listener.EndAcceptSocket(ar).Close(); listener.BeginAcceptSocket(accept, null); } catch (Exception) { } };
                    listener.BeginAcceptSocket(accept, null);
                }
            }
        }
    }
}
