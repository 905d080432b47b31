// Stand-in for System.DirectoryServices.ActiveDirectory: the domain and its controller, read from DirectoryStore.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType { Domain, Forest, DirectoryServer, ConfigurationSet, ApplicationPartition }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType) : this(contextType, null, null, null) { }

        public DirectoryContext(DirectoryContextType contextType, string name) : this(contextType, name, null, null) { }

        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            ContextType = contextType;
            Name = name;
            UserName = username;
            Password = password;
        }

        public DirectoryContextType ContextType { get; private set; }
        public string Name { get; private set; }
        public string UserName { get; private set; }
        internal string Password { get; private set; }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class DomainController
    {
        internal DomainController(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string IPAddress
        {
            get { return Array.Find(Dns.GetHostAddresses(Name), a => a.AddressFamily == AddressFamily.InterNetwork).ToString(); }
        }
    }

    public class Domain
    {
        public string Name { get; private set; }

        public IEnumerable<DomainController> DomainControllers
        {
            get { return new[] { FindDomainController() }; }
        }

        public static Domain GetDomain(DirectoryContext context)
        {
            if (DirectoryStore.DomainName == null || (context.Name != null && !DirectoryStore.IsDomain(context.Name)))
                throw new ActiveDirectoryObjectNotFoundException("Current security context is not associated with an Active Directory domain or forest.");
            if (context.UserName != null && !DirectoryStore.CheckCredentials(context.UserName, context.Password))
                throw new AuthenticationException("The user name or password is incorrect.");
            return new Domain { Name = DirectoryStore.DomainName };
        }

        public DomainController FindDomainController()
        {
            return new DomainController(DirectoryStore.DomainController);
        }
    }
}
