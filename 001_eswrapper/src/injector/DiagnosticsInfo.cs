/*
 * Collects the results of connection diagnostics. The second constructor copies identity fields
 * from a ConnectionParameters and works out the effective user. All the probe flags start false
 * and the error message starts null, to be filled in by whoever runs the checks.
 */
using System.Security.Principal;


namespace injector
{
    public class DiagnosticsInfo
    {
        public string sMailboxGUID;
        public string sCurrentUser;
        public string sHost;
        public bool bADConnected;
        public bool bADMailboxFound;
        public bool bServerPinged;
        public bool bServerPingedWithPort;
        public string impersonationLevel;
        public bool bMailboxMatched;
        public string sMbUsername;
        public string sUsername;
        public string SMTP;
        public string sDomainController;

        public bool bUsingImpersonation;

        public string errMessage;

        public DiagnosticsInfo()
        {
            sMailboxGUID = null;
            sCurrentUser = null;
            sHost = null;
            bADConnected = false;
            bADMailboxFound = false;
            bServerPinged = false;
            bServerPingedWithPort = false;
            impersonationLevel = null;
            bMailboxMatched = false;
            sMbUsername = null;
            sUsername = null;
            SMTP = null;
            bUsingImpersonation = false;
            errMessage = null;
            sDomainController = null;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the fields not copied here keep its
        /// defaults. sHost is taken from the domain value.
        /// </summary>
        public DiagnosticsInfo(ConnectionParameters pars) : this()
        {
            sMailboxGUID = pars.guid;
            sUsername = pars.username;
            sMbUsername = pars.mbUsername;
            SMTP = pars.sourceName;
            sHost = pars.domain;
            bUsingImpersonation = pars.bUseImpersonation;
            // With default credentials, the Windows identity name of the running process is
            // recorded instead of the configured username.
            sCurrentUser = pars.bUseDefaultCredentials ?
                WindowsIdentity.GetCurrent().Name : pars.username;
        }
    }
}
