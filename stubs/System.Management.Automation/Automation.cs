// Stand-in for System.Management.Automation (PowerShell): objects, credentials and the PowerShell class used with Exchange remote shell runspaces.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
    }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }
        public abstract object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo { }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override object Value { get; set; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        readonly List<PSNoteProperty> members;

        internal PSMemberInfoCollection(List<PSNoteProperty> members)
        {
            this.members = members;
        }

        public T this[string name]
        {
            get { return members.Find(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)) as T; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return members.ConvertAll(m => m as T).GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PSObject
    {
        readonly List<PSNoteProperty> properties = new List<PSNoteProperty>();

        public PSObject(params object[] namesAndValues)
        {
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                properties.Add(new PSNoteProperty((string)namesAndValues[i], namesAndValues[i + 1]));
        }

        public object BaseObject { get { return this; } }
        public PSMemberInfoCollection<PSMemberInfo> Members { get { return new PSMemberInfoCollection<PSMemberInfo>(properties); } }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return new PSMemberInfoCollection<PSPropertyInfo>(properties); } }
    }

    public class ErrorRecord
    {
        readonly string message;

        internal ErrorRecord(string message)
        {
            this.message = message;
        }

        public override string ToString()
        {
            return message;
        }
    }

    public class CommandNotFoundException : Exception
    {
        public CommandNotFoundException(string message) : base(message) { }
    }

    public class PSDataCollection<T> : Collection<T> { }

    public sealed class PSDataStreams
    {
        internal PSDataStreams()
        {
            Error = new PSDataCollection<ErrorRecord>();
        }

        public PSDataCollection<ErrorRecord> Error { get; private set; }
    }

    public sealed class PowerShell : IDisposable
    {
        readonly List<Command> commands = new List<Command>();

        PowerShell()
        {
            Streams = new PSDataStreams();
        }

        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; private set; }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string cmdlet)
        {
            commands.Add(new Command(cmdlet));
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> results = new Collection<PSObject>();
            foreach (Command command in commands)
                Runspace.Execute(command, results, Streams.Error);
            return results;
        }

        public void Dispose() { }
    }
}

namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : Exception
    {
        public PSRemotingTransportException(string message) : base(message) { }
    }
}
