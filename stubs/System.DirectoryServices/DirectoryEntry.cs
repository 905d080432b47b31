// Stand-in for System.DirectoryServices (ADSI over LDAP): entries and searches answered from DirectoryStore.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes { None = 0, Secure = 1 }

    public enum SearchScope { Subtree }

    public class PropertyValueCollection : CollectionBase
    {
        internal PropertyValueCollection(IEnumerable<object> values)
        {
            foreach (object value in values)
                InnerList.Add(value);
        }

        public object this[int index] { get { return InnerList[index]; } }

        public object Value { get { return Count == 0 ? null : Count == 1 ? InnerList[0] : InnerList.ToArray(); } }
    }

    public class PropertyCollection
    {
        readonly DirectoryEntry owner;

        internal PropertyCollection(DirectoryEntry owner)
        {
            this.owner = owner;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                List<object> values;
                return new PropertyValueCollection(owner.Bind().Attributes.TryGetValue(propertyName, out values) ? values : new List<object>());
            }
        }
    }

    public class DirectoryEntry : IDisposable
    {
        public DirectoryEntry() { }

        public DirectoryEntry(string path) : this(path, null, null) { }

        public DirectoryEntry(string path, string username, string password)
        {
            Path = path;
            Username = username;
            Password = password;
        }

        public string Path { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public AuthenticationTypes AuthenticationType { get; set; }
        public PropertyCollection Properties { get { return new PropertyCollection(this); } }

        internal string Server
        {
            get
            {
                string rest = Path.Substring(Path.IndexOf("//") + 2);
                int slash = rest.IndexOf('/');
                return slash < 0 ? null : rest.Substring(0, slash);
            }
        }

        internal string DistinguishedName
        {
            get
            {
                string rest = Path.Substring(Path.IndexOf("//") + 2);
                return rest.Substring(rest.IndexOf('/') + 1);
            }
        }

        internal DirectoryStore.Entry Bind()
        {
            DirectoryStore.Check(Server, Username, Password);
            if (string.Equals(DistinguishedName, "RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                DirectoryStore.Entry rootDse = new DirectoryStore.Entry { Dn = "" };
                rootDse.Attributes["defaultNamingContext"] = new List<object> { DirectoryStore.DefaultNamingContext };
                rootDse.Attributes["configurationNamingContext"] = new List<object> { DirectoryStore.ConfigurationNamingContext };
                rootDse.Attributes["dnsHostName"] = new List<object> { DirectoryStore.DomainController };
                return rootDse;
            }
            DirectoryStore.Entry entry = DirectoryStore.Find(DistinguishedName);
            if (entry == null)
                throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
            return entry;
        }

        public void RefreshCache()
        {
            Bind();
        }

        public object Invoke(string methodName, params object[] args)
        {
            if (methodName == "GetEx")
                return InvokeGet((string)args[0]);
            Bind();
            return null;
        }

        public object InvokeGet(string propertyName)
        {
            DirectoryStore.Entry entry = Bind();
            if (propertyName == "canonicalName")
            {
                List<string> parts = new List<string>();
                foreach (string rdn in entry.Dn.Split(','))
                    parts.Add(rdn.Substring(rdn.IndexOf('=') + 1));
                int domainParts = DirectoryStore.DomainName.Split('.').Length;
                List<string> path = parts.GetRange(0, parts.Count - domainParts);
                path.Reverse();
                return DirectoryStore.DomainName + "/" + string.Join("/", path.ToArray());
            }
            List<object> values;
            if (!entry.Attributes.TryGetValue(propertyName, out values) || values.Count == 0)
                throw new COMException("The directory property cannot be found in the cache.", unchecked((int)0x8000500D));
            return values.Count == 1 ? values[0] : values.ToArray();
        }

        public void Dispose() { }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(IEnumerable<object> values)
        {
            foreach (object value in values)
                InnerList.Add(value);
        }

        public object this[int index] { get { return InnerList[index]; } }
    }

    public class ResultPropertyCollection
    {
        readonly Dictionary<string, List<object>> values = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        internal ResultPropertyCollection(DirectoryStore.Entry entry, StringCollection propertiesToLoad)
        {
            foreach (KeyValuePair<string, List<object>> pair in entry.Attributes)
            {
                if (propertiesToLoad.Count == 0 || propertiesToLoad.Contains(pair.Key.ToLowerInvariant()) || propertiesToLoad.Contains(pair.Key))
                    values[pair.Key] = pair.Value;
            }
            values["adspath"] = new List<object> { "LDAP://" + entry.Dn };
        }

        public bool Contains(string propertyName)
        {
            return values.ContainsKey(propertyName);
        }

        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                List<object> list;
                return new ResultPropertyValueCollection(values.TryGetValue(name, out list) ? list : new List<object>());
            }
        }
    }

    public class SearchResult
    {
        internal SearchResult(DirectoryStore.Entry entry, StringCollection propertiesToLoad)
        {
            Path = "LDAP://" + entry.Dn;
            Properties = new ResultPropertyCollection(entry, propertiesToLoad);
        }

        public string Path { get; private set; }
        public ResultPropertyCollection Properties { get; private set; }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(List<SearchResult> results)
        {
            InnerList.AddRange(results);
        }

        public SearchResult this[int index] { get { return (SearchResult)InnerList[index]; } }

        public void Dispose() { }
    }

    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(string filter)
        {
            Filter = filter;
            SearchScope = SearchScope.Subtree;
            PropertiesToLoad = new StringCollection();
        }

        public DirectorySearcher(DirectoryEntry searchRoot) : this((string)null)
        {
            SearchRoot = searchRoot;
        }

        public DirectoryEntry SearchRoot { get; set; }
        public string Filter { get; set; }
        public SearchScope SearchScope { get; set; }
        public StringCollection PropertiesToLoad { get; private set; }

        public SearchResultCollection FindAll()
        {
            string baseDn = SearchRoot != null ? SearchRoot.Bind().Dn : null;
            if (SearchRoot == null)
            {
                DirectoryStore.Check(null, null, null);
                baseDn = DirectoryStore.DefaultNamingContext;
            }
            List<SearchResult> results = new List<SearchResult>();
            lock (DirectoryStore.Entries)
            {
                foreach (DirectoryStore.Entry entry in DirectoryStore.Entries)
                {
                    if (InScope(entry.Dn, baseDn) && Matches(entry, Filter ?? "(objectClass=*)"))
                        results.Add(new SearchResult(entry, PropertiesToLoad));
                }
            }
            return new SearchResultCollection(results);
        }

        public SearchResult FindOne()
        {
            SearchResultCollection all = FindAll();
            return all.Count > 0 ? all[0] : null;
        }

        public void Dispose() { }

        bool InScope(string dn, string baseDn)
        {
            return dn.EndsWith("," + baseDn, StringComparison.OrdinalIgnoreCase) || string.Equals(dn, baseDn, StringComparison.OrdinalIgnoreCase);
        }

        static bool Matches(DirectoryStore.Entry entry, string filter)
        {
            int pos = 0;
            return Evaluate(entry, filter, ref pos);
        }

        // RFC 4515 filters: (&...), (|...), (!...), (attr=*) and (attr=value) with \XX escapes
        static bool Evaluate(DirectoryStore.Entry entry, string filter, ref int pos)
        {
            pos++;
            char op = filter[pos];
            bool result;
            if (op == '&' || op == '|' || op == '!')
            {
                pos++;
                result = op == '&';
                while (filter[pos] == '(')
                {
                    bool child = Evaluate(entry, filter, ref pos);
                    result = op == '&' ? result && child : op == '|' ? result || child : !child;
                }
            }
            else
            {
                int end = filter.IndexOf(')', pos);
                string[] pair = filter.Substring(pos, end - pos).Split(new[] { '=' }, 2);
                pos = end;
                List<object> values;
                result = entry.Attributes.TryGetValue(pair[0], out values) && (pair[1] == "*" || values.Exists(v => Equal(v, Unescape(pair[1]))));
            }
            pos++;
            return result;
        }

        static byte[] Unescape(string value)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\')
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
            }
            return bytes.ToArray();
        }

        static bool Equal(object value, byte[] wanted)
        {
            byte[] binary = value as byte[];
            if (binary != null)
                return binary.SequenceEqual(wanted);
            return string.Equals(Convert.ToString(value), Encoding.UTF8.GetString(wanted), StringComparison.OrdinalIgnoreCase);
        }
    }
}
