namespace injector.eswrapper
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    using System.Net.NetworkInformation;
    #endregion

    internal static class Diagnostics
    {
        public static string PF_GUID = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";

        /// <summary>
        /// [Soft check]
        /// Diagnostics()
        /// Get diagnostics List of strings.
        /// Return object is (pairA(exist)|pairB(not exists)..)
        /// where pairA = param/text|value
        /// and   pairB = param/text
        /// </summary>
        /// <returns>Diagnostics List of strings</returns>
        public static List<string> GetDiagnostics(ConnectionParameters pars, ESWrapper mailbox)
        {
            var ci = new DiagnosticsInfo(pars);

            try
            {
                Logger.WriteLine("*Getting Diagnostics*");
                // Guid
                Logger.WriteLine("GUID: " + pars.guid);
                var ignore = new Guid(pars.guid);

                Logger.WriteLine("**Looking for domain controller");
                var dirCtx = new DirectoryContext(DirectoryContextType.Domain);
                var domain = Domain.GetDomain(dirCtx);
                var dc = domain.FindDomainController();
                if (dc != null)
                {
                    ci.sDomainController = dc.Name;
                }

                // does not check AD nor mailbox if PFGUID
                if (pars.guid != PF_GUID)
                {
                    // look into AD
                    Logger.WriteLine("**Looking for AD");
                    string defaultNamingContext = ESWUtils.GetDirectoryEntry("defaultNamingContext").Path.ToString();
                    Logger.WriteLine("aDE: " + defaultNamingContext);
                    ci.bADConnected = true;

                    // hunt the mailbox in AD (by GUID)
                    Logger.WriteLine("**Looking for Mailbox in AD");
                    ci.bADMailboxFound = FindmailboxInAD(defaultNamingContext, pars.guid);
                    Logger.WriteLine("username: " + pars.username);
                    Logger.WriteLine("address: " + pars.sourceName);
                    Logger.WriteLine("domain: " + pars.domain);
                }

                // try to ping host
                Logger.WriteLine("**Pinging server");
                ci.bServerPinged = PingServer(pars.domain);

                // check 443
                Logger.WriteLine("**Pinging 443 port");
                ci.bServerPingedWithPort = CheckPort(pars.domain, 443);
                if (ci.bServerPingedWithPort)
                {
                    ci.bServerPinged = true;
                }

                // try to connect mailbox
                Logger.WriteLine("**Trying to connect to Mailbox");
                if (mailbox.Connect(pars) == null)
                {
                    throw new EswException("@@##RUnableToConnectToMailboxText@@");
                }
                ci.bMailboxMatched = true;
            }
            catch (EswADException exAD)
            {
                ci.bADConnected = false;
                ci.errMessage = exAD.Message;
                Logger.WriteError(exAD);
            }
            catch (EswException exEws)
            {
                ci.errMessage = exEws.Message;
                Logger.WriteError(exEws);
            }
            catch (Exception ex)
            {
                ci.errMessage = ex.Message;
                Logger.WriteError(ex);
            }

            return GetString(ci);
        }

        /// <summary>
        /// [Hard check]
        /// Get diagnostics with string objects for Expert mode ReceiveAnItem
        /// checks > domain name, ping, port 443, connection to ews
        /// In return:
        /// If there is no error, return NULL.
        /// If there is an error, return error text
        /// </summary>
        /// <param name="CP">Connection parameters</param>
        /// <param name="mailbox">Instance of ESWrapper</param>
        /// <returns>NULL of there is no error or error text if there is an error</returns>
        public static string GetDiagnosticsForExpert(ConnectionParameters CP, ESWrapper mailbox)
        {
            Logger.WriteLine("*Getting Diagnostics for Expert mode*");
            Logger.WriteLine("username: " + CP.username);
            Logger.WriteLine("address: " + CP.sourceName);
            Logger.WriteLine("domain: " + CP.domain);
            // do hard checks
            try
            {
                string errorText = null;
                HardCheckDomainName(CP.domain);
                try
                {
                    HardCheckPingServer(CP.domain);
                }
                catch (EswException exPing)
                {
                    errorText = exPing.Message;
                }
                try
                {
                    HardCheck443Port(CP.domain);
                }
                catch (EswException exPort)
                {
                    if (!String.IsNullOrEmpty(errorText))
                    {
                        return errorText;
                    }
                    return exPort.Message;
                }
                HardCheckImpersonationAndConnection(CP, mailbox);
            }
            catch (EswException ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Get diagnostics with string objects.
        /// With error messages
        /// If diagnostics has an error, put error detail
        /// For NULL paramaters return empty string
        /// </summary>
        /// <param name="ci">DiagnosticInfo</param>
        /// <returns>String objects</returns>
        private static List<string> GetString(DiagnosticsInfo ci)
        {
            var ret = new List<string>();
            try
            {
                ret.Add(String.Format("@@ESDiagnostics/CurrentUserText|{0}@@", ci.sCurrentUser));

                if (ci.sMailboxGUID != PF_GUID)
                {
                    ret.Add(String.Format("@@ESDiagnostics/MailboxGUIDText|{0}@@", ci.sMailboxGUID));
                }

                // active directory connection status
                if (ci.sMailboxGUID != PF_GUID)
                {
                    if (ci.bADConnected)
                    {
                        ret.Add("@@ESDiagnostics/ADConnectionText@@@@ESDiagnostics/OkMsg@@");
                    }
                    else
                    {
                        ret.Add(
                            "@@ESDiagnostics/ADConnectionText@@@@##RESDiagnostics/FailText@@"
                        );
                        throw new Exception();
                    }
                }

                if (String.IsNullOrEmpty(ci.sDomainController))
                {
                    ret.Add(
                        "@@ESDiagnostics/DomainControllerFoundInADText@@"
                        + "@@##RESDiagnostics/UnavailableText@@");
                }
                else
                {
                    ret.Add(String.Format(
                        "@@ESDiagnostics/DomainControllerFoundInADParamText|{0}@@",
                        ci.sDomainController));
                }

                if (ci.sMailboxGUID != PF_GUID)
                {
                    // mailbox guid matched in active directory?
                    if (ci.bADMailboxFound)
                    {
                        ret.Add(
                            "@@ESDiagnostics/MailboxFoundInADText@@@@ESDiagnostics/YesMsg@@");
                    }
                    else
                    {
                        ret.Add(
                            "@@ESDiagnostics/MailboxFoundInADText@@@@##RESDiagnostics/NoMsg@@");
                        throw new Exception();
                    }

                    ret.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", ci.sHost));
                    ret.Add(
                        String.Format(
                            "@@ESDiagnostics/MailboxUsernameText|{0}@@",
                            ci.sMbUsername));
                    ret.Add(
                        String.Format(
                            "@@ESDiagnostics/MailboxSMTPText|{0}@@",
                            ci.SMTP));
                }
                else
                {
                    ret.Add(String.Format("@@ESDiagnostics/HostText|{0}@@", ci.sHost));
                }

                // check for pinging server
                if (ci.bServerPinged)
                {
                    ret.Add(
                        @"@@ESDiagnostics/PingServer@@@@ESDiagnostics/SuccessText@@");
                }
                else
                {
                    ret.Add(
                        @"@@ESDiagnostics/PingServer@@@@##RESDiagnostics/FailText@@");
                    throw new Exception();
                }

                // check for port
                if (ci.bServerPingedWithPort)
                {
                    ret.Add(
                        @"@@ESDiagnostics/PortResponding@@@@ESDiagnostics/YesMsg@@");
                }
                else
                {
                    ret.Add(
                        @"@@ESDiagnostics/PortResponding@@@@##RESDiagnostics/NoMsg@@");

                    throw new Exception();
                }

                // check for mailbox matching
                if (ci.bMailboxMatched)
                {
                    ret.Add("@@ESDiagnostics/MailboxFoundInES@@@@ESDiagnostics/YesMsg@@");
                }
                else
                {
                    ret.Add(
                        "@@ESDiagnostics/MailboxFoundInES@@@@##RESDiagnostics/NoMsg@@");
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                if (!ci.errMessage.StartsWith("@"))
                {
                    ret.Add(
                        String.Format("@@##RESDiagnostics/ErrorMessageParamText|{0}@@",
                            GetErrorMessage(ci.errMessage)));
                }
                else
                {
                    ret.Add("@@##RESDiagnostics/ErrorMessageText@@" + GetErrorMessage(ci.errMessage));
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets error message from exception message
        /// </summary>
        /// <param name="errMsg">Exception message</param>
        /// <returns>Error message</returns>
        private static string GetErrorMessage(string errMsg)
        {
            // preserve all text in @@
            Regex r = new Regex("\\@\\@([^\\@]+)\\@\\@");
            int Diff = 0;
            foreach (Match m in r.Matches(errMsg))
            {
                if (!m.Groups[1].Value.StartsWith("##R"))
                {
                    int tStr = m.Groups[1].Index;
                    errMsg = errMsg.Insert(tStr + Diff, "##R");
                    Diff += "##R".Length;
                }
            }

            if (errMsg.Contains("System.Web.Services"))
            {
                int startIndex = errMsg.IndexOf(':');
                int endIndex = errMsg.IndexOf("at Microsoft", StringComparison.Ordinal);
                int length = endIndex - startIndex;

                if (startIndex >= 0 && length >= 0)
                {
                    return errMsg.Substring(startIndex, length);
                }
            }
            if (errMsg.Contains("401"))
            {
                return "@@ESDiagnostics/LoginError@@";
            }
            if (errMsg.Contains("/EWS"))
            {
                return "@@ESDiagnostics/EWSUnavailableError@@";
            }
            return errMsg;
        }

        /// <summary>
        /// Ping server. Returns false, 
        /// if target server doesn't respond or status isn't success.
        /// </summary>
        /// <param name="host">HostName or IPv4 Address to Ping</param>
        /// <returns>Pinged successfully without errors?</returns>
        public static bool PingServer(string host)
        {
            if (String.IsNullOrEmpty(host))
            {
                return false;
            }
            host = host.Trim();
            Ping p = new Ping();
            Logger.WriteLine("Pinging IP: " + host);
            PingReply pr = p.Send(host, 10000);
            if (pr.Status == IPStatus.Success)
            {
                Logger.WriteLine("Pinged Successfully");
                return true;
            }

            if (pr.Status == IPStatus.TimedOut)
            {
                Logger.WriteLine("[WARNING] PingServer: TimeOut");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Ping server with timeout. Returns Int64.MaxValue, 
        /// if target server doesn't respond or status isn't success.
        /// Otherwise returns Roundtrip time.
        /// </summary>
        /// <param name="host">HostName or IPv4 Address to Ping</param>
        /// <param name="timeout">milliseconds</param>
        /// <returns>Pinged successfully without errors</returns>
        public static long PingServer(string host, int timeout)
        {
            if (String.IsNullOrEmpty(host))
            {
                return Int64.MaxValue;
            }
            host = host.Trim();
            Ping p = new Ping();
            Logger.WriteLine("Pinging IP: " + host);
            PingReply pr = p.Send(host, timeout);
            if (pr.Status == IPStatus.Success)
            {
                Logger.WriteLine("Pinged Successfully (" + pr.RoundtripTime + " ms)");
                return pr.RoundtripTime;
            }

            if (pr.Status == IPStatus.TimedOut)
            {
                Logger.WriteLine("[WARNING] PingServer: TimeOut");
                return Int64.MaxValue;
            }
            return Int64.MaxValue;
        }

        /// <summary>
        /// Checks if port accepts connections
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <param name="catchException">Catch exceptions</param>
        /// <returns>Is port responding?</returns>
        public static bool CheckPort(string host, int port, bool catchException = false)
        {
            try
            {
                if (String.IsNullOrEmpty(host))
                {
                    return false;
                }
                IPAddress ipAddress = null;
                IPAddress[] hostAddresses = Dns.GetHostAddresses(host);
                foreach (IPAddress address in hostAddresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = address;
                        break;
                    }
                }

                if (ipAddress == null)
                {
                    return false;
                }

                using (Socket s = new Socket(
                                    AddressFamily.InterNetwork,
                                    SocketType.Stream,
                                    ProtocolType.Tcp))
                {
                    s.Connect(ipAddress, port);

                    return s.Connected;
                }
            }
            catch (Exception)
            {
                if (catchException)
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Find an user (mailbox) from directory entry 
        /// which selected with GUID search parameter.
        /// </summary>
        /// <param name="DE">Active Directory entry</param>
        /// <param name="mailboxGUID">GUID of a mailbox</param>
        /// <returns>Found a mailbox in the Active Directory?</returns>
        private static bool FindmailboxInAD(string DE, string mailboxGUID)
        {
            DirectorySearcher deSearch = new DirectorySearcher(DE);

            String mGUID = "(&(objectClass=user)(msExchMailboxGuid=" +
                           ESWUtils.GetADGuidString(mailboxGUID) + "))";
            deSearch.Filter = mGUID;
            deSearch.SearchScope = SearchScope.Subtree;
            deSearch.PropertiesToLoad.Add("mail");
            deSearch.PropertiesToLoad.Add("displayname");
            deSearch.PropertiesToLoad.Add("samaccountname");
            SearchResult er = deSearch.FindOne();
            if (er == null)
            {
                throw new EswFindMailboxException("@@##RCanNotFindMailboxInADText@@");
            }

            return true;
        }

        /// <summary>
        /// Domain name hard check.
        /// Hard check: Check if domain name exist, network is reachable
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <returns>Check completed without errors?</returns>
        private static bool HardCheckDomainName(string domain)
        {
            try
            {
                if (String.IsNullOrEmpty(domain))
                {
                    throw (new EswException("@@ESDiagnostics/DomainNameError@@"));
                }

                if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    domain = Dns.GetHostName();
                }

                List<string> hostIPs = ESWUtils.GetIPListFromDomain(domain);
                if (hostIPs.Count < 1)
                {
                    throw (
                        new EswException("@@ESDiagnostics/DomainNameError@@"));
                }
                return true;
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EswException("@@ESDiagnostics/DomainNameError@@", e);
            }
        }

        /// <summary>
        /// Pinging server
        /// Hard check: machine can ping name
        /// </summary>
        /// <param name="name">Domain name or IP address</param>
        /// <returns>Check completed without errors?</returns>
        private static bool HardCheckPingServer(string name)
        {
            try
            {
                if (PingServer(name))
                {
                    return true;
                }

                throw (new EswException("@@ESDiagnostics/PingError@@"));
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EswException("@@ESDiagnostics/PingError@@", e);
            }
        }

        /// <summary>
        /// 443 port hard check
        /// Hard check: is port 443 responding?
        /// </summary>
        /// <param name="name">Domain name or IP Address</param>
        /// <returns>Check completed without errors?</returns>
        private static bool HardCheck443Port(string name)
        {
            try
            {
                if (CheckPort(name, 443))
                {
                    return true;
                }

                throw new EswException("@@ESDiagnostics/Ping433Error@@");
            }
            catch (EswException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EswException("@@ESDiagnostics/Ping433Error@@", e);
            }
        }

        /// <summary>
        /// Get text from exception
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>error text</returns>
        private static string GetEwsExceptionText(Exception ex)
        {
            if (ex.Message.Contains("401"))
            {
                return "@@ESDiagnostics/LoginError@@";
            }
            if (ex.Message.Contains("/EWS"))
            {
                return "@@ESDiagnostics/EWSUnavailableError@@";
            }
            return "@@ESDiagnostics/UnknownError@@";
        }

        /// <summary>
        /// Impersonation check
        /// Hard check: tries to connecto to ews with impersonation and without it
        /// </summary>
        /// <param name="CP">Connection parameters</param>
        /// <param name="mailbox">Instance of class ESWrapper</param>
        /// <returns>Check completed without errors?</returns>
        private static bool HardCheckImpersonationAndConnection(ConnectionParameters CP, ESWrapper mailbox)
        {
            EswException rethrowEx = null;
            try
            {
                //1st try, with impersonation
                if (mailbox.Connect(CP) != null)
                {
                    return true;
                }
            }
            catch (EswException ex)
            {
                // first connect with impersonation failed, don't throw immediately
                // only if there is a certinaty that the failure is not caused by impersonation.
                // we need to try without impersonation to determine the problem exactly
                if (CP.sourceName == null)
                {
                    string e = GetEwsExceptionText(ex);
                    if (!("@@ESDiagnostics/UnknownError@@".Equals(e)))
                    {
                        throw new EswException(e, ex);
                    }
                }
                rethrowEx = ex;
            }
            catch (Exception ex)
            {
                string e = GetEwsExceptionText(ex);
                throw new EswException(e, ex);
            }

            // impersonation test
            try
            {
                CP.sourceName = null;
                if (mailbox.Connect(CP) != null)
                {
                    throw (new EswException("@@ESDiagnostics/ImpersonationError@@"));
                }
                throw (new EswException("@@ESDiagnostics/LoginError@@"));
            }
            catch (EswException ex)
            {
                if (rethrowEx != null
                    && ex.Message != "@@ESDiagnostics/ImpersonationError@@"
                    && ex.Message != "@@ESDiagnostics/LoginError@@")
                {
                    throw rethrowEx;
                }
                throw;
            }
        }
    }
}
