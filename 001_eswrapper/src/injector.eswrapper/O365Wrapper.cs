using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

namespace injector.eswrapper
{
    /// <summary>
    /// Office 365 mailboxes: EWS of outlook.office365.com, signed in with the full user principal name
    /// </summary>
    public class O365Wrapper : ESWrapper
    {
        public const string O365Host = "outlook.office365.com";

        public O365Wrapper(List<InitParam> initParams = null) : base(initParams)
        {
            sourceType = ObjectSourcesTypes.OST_O365;
        }

        public override ConnectionNodes Connect(string host, string username, string password, string smtp,
                                                bool bDefaultCredential = false, bool bIsPublicFolder = false, bool keepDomainInUsername = false,
                                                bool bIsOriginal = false, string sDBVersion = null)
        {
            return Connect(string.IsNullOrEmpty(host) ? O365Host : host, "", username, password, smtp, false, bIsPublicFolder, true, bIsOriginal, sDBVersion);
        }
    }
}
