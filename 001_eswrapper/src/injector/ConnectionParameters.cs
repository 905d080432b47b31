/*
 * Holds the credentials and mailbox target for one connection. A non-empty SMTP address switches
 * impersonation on and is kept as sourceName. The two constructors leave different defaults: only
 * the parameterless one sets IsConnected to true. Neither constructor sets casServers, so it stays
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace injector
{
    public class ConnectionParameters
    {
        /// <summary>
        /// Every string starts null and every flag false, except IsConnected, which starts true
        /// here.
        /// </summary>
        public ConnectionParameters()
        {
            domain = null;
            username = null;
            mbUsername = null;
            password = null;
            sourceName = null;
            dbVersion = null;
            bUseDefaultCredentials = false;
            bUseImpersonation = false;
            guid = null;
            IsConnected = true;
            IsPublicFolder = false;
            IsOriginal = false;
            KeepDomainInUsername = false;
        }

        /// <summary>
        /// IsConnected, IsPublicFolder and IsOriginal keep their default false here, unlike in the
        /// parameterless constructor.
        /// </summary>
        public ConnectionParameters(string domain, string username,
            string password, string smtp, bool bDefaultCredential = false, bool keepDomainInUsername = false )
        {
            this.domain = domain;
            this.username = username;
            this.password = password;

            // A null or empty smtp leaves sourceName null and impersonation off.
            if (!String.IsNullOrEmpty(smtp))
            {
                bUseImpersonation = true;
                sourceName = smtp;
            }
            else
                bUseImpersonation = false;

            bUseDefaultCredentials = bDefaultCredential;
            this.KeepDomainInUsername = keepDomainInUsername;
        }
        public bool IsConnected { get; set; }
        public bool IsPublicFolder { get; set; }
        public bool IsOriginal { get; set; }

        public string guid { get; set; }
        public string dbVersion { get; set; }
        public string domain { get; set; }
        /// <summary>
        /// Not set by either constructor, so callers must assign it before use.
        /// </summary>
        public List<string> casServers { get; set; }
        public string username { get; set; }
        public string mbUsername { get; set; }
        public string password { get; set; }
        public string sourceName { get; set; }
        public bool bUseDefaultCredentials { get; set; }
        public bool bUseImpersonation { get; set; }
        public bool KeepDomainInUsername { get; set; }

    }
}
