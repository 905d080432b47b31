// Stand-in for PowerShell remoting to the Exchange management shell: cmdlets run against the in-memory ExchangeServer and DirectoryStore.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Management.Automation.Remoting;
using System.Runtime.InteropServices;
using System.Security;
using injector.ExchangeWebServices;

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Default, Basic, Negotiate, NegotiateWithImplicitCredential, Credssp, Digest, Kerberos }

    public sealed class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; private set; }
        public string ShellUri { get; private set; }
        public PSCredential Credential { get; private set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
    }

    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create()
        {
            return new RunspaceConfiguration();
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
        {
            return new Runspace(connectionInfo);
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }

        internal object this[string name]
        {
            get
            {
                foreach (CommandParameter parameter in this)
                    if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase))
                        return parameter.Value;
                return null;
            }
        }
    }

    public sealed class CommandCollection : Collection<Command> { }

    public abstract class PipelineReader<T>
    {
        public abstract int Count { get; }
        public abstract T Read();
        public abstract Collection<T> ReadToEnd();
    }

    class ErrorReader : PipelineReader<object>
    {
        internal readonly List<ErrorRecord> Errors = new List<ErrorRecord>();

        public override int Count { get { return Errors.Count; } }

        public override object Read()
        {
            ErrorRecord next = Errors[0];
            Errors.RemoveAt(0);
            return next;
        }

        public override Collection<object> ReadToEnd()
        {
            Collection<object> all = new Collection<object>(Errors.ConvertAll(e => (object)e));
            Errors.Clear();
            return all;
        }
    }

    public class Pipeline
    {
        readonly Runspace runspace;
        readonly ErrorReader error = new ErrorReader();

        internal Pipeline(Runspace runspace)
        {
            this.runspace = runspace;
            Commands = new CommandCollection();
        }

        public CommandCollection Commands { get; private set; }
        public PipelineReader<object> Error { get { return error; } }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> results = new Collection<PSObject>();
            foreach (Command command in Commands)
                runspace.Execute(command, results, error.Errors);
            return results;
        }
    }

    public class Runspace : IDisposable
    {
        readonly WSManConnectionInfo connection;
        ExchangeServer server;

        internal Runspace(WSManConnectionInfo connection)
        {
            this.connection = connection;
        }

        public void Open()
        {
            string host = connection.ConnectionUri.Host;
            server = ExchangeServer.Find(host);
            if (server == null)
                throw new PSRemotingTransportException("Connecting to remote server " + host + " failed with the following error message : The WinRM client cannot complete the operation within the time specified.");
            if (!DirectoryStore.CheckCredentials(connection.Credential.UserName, Plain(connection.Credential.Password)))
                throw new PSRemotingTransportException("Connecting to remote server " + host + " failed with the following error message : Access is denied.");
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }

        public void Close()
        {
            server = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal void Execute(Command command, Collection<PSObject> results, IList<ErrorRecord> errors)
        {
            if (server == null)
                throw new InvalidOperationException("The runspace is not opened.");
            CommandParameterCollection p = command.Parameters;
            switch (command.CommandText)
            {
                case "Get-ExchangeServer":
                    DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry("LDAP://" + DirectoryStore.ConfigurationNamingContext)) { Filter = "(objectCategory=msExchExchangeServer)" };
                    foreach (SearchResult found in searcher.FindAll())
                        results.Add(new PSObject("Name", found.Properties["cn"][0], "ServerRole", found.Properties["msExchCurrentServerRoles"][0]));
                    break;
                case "Get-MailboxDatabase":
                    foreach (KeyValuePair<string, bool> db in server.Databases)
                        results.Add(new PSObject("Name", db.Key, "Mounted", p["Status"] != null ? (object)db.Value : null));
                    break;
                case "Get-ActiveSyncMailboxPolicy":
                    results.Add(new PSObject("Name", "Default"));
                    break;
                case "New-Mailbox":
                    string sam = (string)p["SamAccountName"], database = (string)p["Database"];
                    bool mounted;
                    if (server.Mailboxes.Exists(m => string.Equals(m.Sam, sam, StringComparison.OrdinalIgnoreCase)))
                        errors.Add(new ErrorRecord("The object '" + sam + "' already exists."));
                    else if (database != null && !server.Databases.TryGetValue(database, out mounted))
                        errors.Add(new ErrorRecord("Couldn't find database \"" + database + "\"."));
                    else
                    {
                        Mailbox mailbox = server.AddMailbox(sam, Plain((SecureString)p["Password"]), p["Alias"] + "@" + DirectoryStore.DomainName);
                        results.Add(new PSObject("Name", p["Name"], "Alias", p["Alias"], "PrimarySmtpAddress", mailbox.Smtp, "ExchangeGuid", mailbox.Guid, "Database", database));
                    }
                    break;
                default:
                    throw new CommandNotFoundException("The term '" + command.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            }
        }

        static string Plain(SecureString secure)
        {
            IntPtr bstr = Marshal.SecureStringToBSTR(secure);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
    }
}
