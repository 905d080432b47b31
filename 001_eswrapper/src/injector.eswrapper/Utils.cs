/*
 * Holds stateless helpers shared across the wrapper. They name and classify an Exchange server
 * from its version numbers, look up Active Directory entries, split user names, addresses and
 * domains, resolve IPv4 addresses, find extended properties by id and rewrite inline image links
 * in HTML bodies. ReplaceImgLinks is the only method that calls another member: it uses
 * SaveAttachment to write each referenced file attachment into an attachments folder under the
 * temp directory. Failures differ by method: some throw wrapper exceptions, others trace and
 * return an empty list, false or null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using System.Net.Sockets;
using injector.ExchangeWebServices;
using System.IO;
using System.Xml.Serialization;

namespace injector.eswrapper
{
    static class ESWUtils
    {
        /// <summary>
        /// Matches the major version, then the minor version, then the build numbers against known
        /// releases. A major of 8 or 14 with a minor above 3, a major of 15 with a minor other than
        /// 0 or 1, and any other major all fall through to the 2007 name at the end.
        /// </summary>
        public static string GetESProductName(injector.ExchangeWebServices.ServerVersionInfo info)
        {
            if (info.MajorVersion == 8) // 2007             
            {
                if (info.MinorVersion == 0)
                    return "Microsoft Exchange Server 2007";
                else if (info.MinorVersion == 1)
                    return "Microsoft Exchange Server 2007 SP1";
                else if (info.MinorVersion == 2)
                    return "Microsoft Exchange Server 2007 SP2";
                else if (info.MinorVersion == 3)
                    return "Microsoft Exchange Server 2007 SP3";
            }
            else if (info.MajorVersion == 14) // 2010
            {
                if (info.MinorVersion == 0)
                    return "Microsoft Exchange Server 2010";
                else if (info.MinorVersion == 1)
                    return "Microsoft Exchange Server 2010 SP1";
                else if (info.MinorVersion == 2)
                    return "Microsoft Exchange Server 2010 SP2";
                else if (info.MinorVersion == 3)
                    return "Microsoft Exchange Server 2010 SP3";
            }
            else if (info.MajorVersion == 15) {
                if (info.MinorVersion == 0)
                {
                    // Builds not listed fall back to the plain 2013 name, so 15.0.1263 returns
                    // "Microsoft Exchange Server 2013".
                    if (info.MajorBuildNumber == 466)
                        return "Microsoft Exchange Server 2013 Preview";
                    else if (info.MajorBuildNumber == 516)
                        return "Microsoft Exchange Server 2013 RTM";
                    else if (info.MajorBuildNumber == 620)
                        return "Exchange Server 2013 Cumulative Update 1 (CU1)";
                    else if (info.MajorBuildNumber == 712)
                    {
                        // Any minor build other than 22 is reported as the second CU2 release.
                        if (info.MinorBuildNumber == 22)
                            return "Exchange Server 2013 Cumulative Update 2 (CU2)";
                        else//MinorBuildNumber == 24
                            return "Exchange Server 2013 Cumulative Update 2 (CU2-v2)";
                    }
                    else if (info.MajorBuildNumber == 775)
                        return "Exchange Server 2013 Cumulative Update 3 (CU3)";
                    else if (info.MajorBuildNumber == 847)
                        return "Exchange Server 2013 Service Pack 1 (SP1) (CU4)";
                    else if (info.MajorBuildNumber == 913)
                        return "Exchange Server 2013 Service Pack 1 (SP1) (CU5)";
                    else if (info.MajorBuildNumber == 995)
                        return "Exchange Server 2013 Service Pack 1 (SP1) (CU6)";
                    else if (info.MajorBuildNumber == 1044)
                        return "Exchange Server 2013 Service Pack 1 (SP1) (CU7)";
                    else if (info.MajorBuildNumber == 1076)
                        return "Exchange Server 2013 Service Pack 1 (SP1) (CU8)";
                    else if (info.MajorBuildNumber == 1104)
                        return "Exchange Server 2013 (CU9)";
                    else if (info.MajorBuildNumber == 1130)
                        return "Exchange Server 2013 (CU10)";
                    else if (info.MajorBuildNumber == 1156)
                        return "Exchange Server 2013 (CU11)";
                    else if (info.MajorBuildNumber == 1178)
                        return "Exchange Server 2013 (CU12)";
                    else if (info.MajorBuildNumber == 1210)
                        return "Exchange Server 2013 (CU13)";
                    else if (info.MajorBuildNumber == 1236)
                        return "Exchange Server 2013 (CU14)";
                    else
                        return "Microsoft Exchange Server 2013";
                }
                else if (info.MinorVersion == 1)
                {
                    if (info.MajorBuildNumber == 225)
                    {
                        // Build 225 with minor build 16 is named as the preview, and any other
                        // minor build of 225 as RTM. Unlisted builds of 15.1 reach the generic
                        // 2016 name.
                        if (info.MinorBuildNumber == 16)
                        return "Microsoft Exchange Server 2016 Preview";
                        else
                            return "Microsoft Exchange Server 2016 RTM";
                    }
                    else if (info.MajorBuildNumber == 396)
                        return "Microsoft Exchange Server 2016 (CU1)";
                    else if (info.MajorBuildNumber == 466)
                        return "Microsoft Exchange Server 2016 (CU2)";
                    else if (info.MajorBuildNumber == 544)
                        return "Microsoft Exchange Server 2016 (CU3)";
                    else if (info.MajorBuildNumber == 669)
                        return "Microsoft Exchange Server 2016 (CU4)";

                    return "Microsoft Exchange Server 2016";
                    }
            }

            return "Microsoft Exchange Server 2007";
        }

        /// <summary>
        /// Unknown majors, and major 15 with a minor other than 0 or 1, return ES2016.
        /// </summary>
        public static ExchangeVersion GetExchangeVersion(ServerVersionInfo version)
        {
             if (version.MajorVersion == 15 )
             {
                 if (version.MinorVersion == 1 )
                     return ExchangeVersion.ES2016;
                 else if (version.MinorVersion == 0)
                 {
                     // Build 847 is where GetESProductName starts naming SP1, so 15.0.847 and
                     // later map to ES2013SP1 while 15.0.775 maps to ES2013.
                     if (version.MajorBuildNumber >= 847)
                         return ExchangeVersion.ES2013SP1;
                     else
                         return ExchangeVersion.ES2013;
                 }
             }
            else if (version.MajorVersion == 14)
            {
                 if (version.MinorVersion == 3)
                     return ExchangeVersion.ES2010SP3;
                 else if (version.MinorVersion == 2)
                     return ExchangeVersion.ES2010SP2;
                 else if (version.MinorVersion == 1)
                     return ExchangeVersion.ES2010SP1;
                 else
                     return ExchangeVersion.ES2010;

            }
            else if (version.MajorVersion == 8)
            {
                 if (version.MinorVersion == 3)
                     return ExchangeVersion.ES2007SP3;
                 else if (version.MinorVersion == 2)
                     return ExchangeVersion.ES2007SP2;
                 else if (version.MinorVersion == 1)
                     return ExchangeVersion.ES2007SP1;
                 else
                     return ExchangeVersion.ES2007;
            }

            return ExchangeVersion.ES2016;
        }

        /// <summary>
        /// Turns a GUID string into the backslash-escaped byte form used for binary values in LDAP
        /// filters. Guid.ToByteArray stores the first three fields little-endian, so
        /// "01020304-0506-0708-090a-0b0c0d0e0f10" becomes
        /// "\04\03\02\01\06\05\08\07\09\0A\0B\0C\0D\0E\0F\10". A malformed string throws from the
        /// Guid constructor.
        /// </summary>
        public static string GetADGuidString(string guid)
        {
            string adGuid = "";
            Guid a = new Guid(guid);
            byte[] b = a.ToByteArray();
            foreach (byte b1 in b)
            {
                adGuid = adGuid + "\\" + String.Format("{0:X2}", b1);
            }
            return adGuid;
        }

        /// <summary>
        /// Reads one attribute of RootDSE, by default the naming context, and returns an entry for
        /// that path with AuthenticationTypes.None. Errors while reading RootDSE, including a
        /// missing attribute, are rewrapped as EswADException. The returned entry binds only when
        /// first used, so its own errors surface at the caller.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(string propName = "defaultNamingContext")
        {
            try
            {
                Logger.WriteLine("GetDirectoryEntry propName: " + propName);
                DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");
                
                string domain = (string)root.Properties[propName][0];
                Logger.WriteLine("GetDirectoryEntry path: " + domain);
                DirectoryEntry rootDSE = new DirectoryEntry
                {
                    Path = "LDAP://" + domain,
                    AuthenticationType = AuthenticationTypes.None,
                };
                return rootDSE;
            }
            catch (Exception e)
            {
                throw new EswADException (e.Message, e);
            }

        }

        /// <summary>
        /// Drops any "DOMAIN\" prefix from the Windows identity name. With no backslash,
        /// LastIndexOf gives -1, so the whole name is kept.
        /// </summary>
        public static string GetCurrentUsername()
        {
            string username = WindowsIdentity.GetCurrent().Name;
            username = username.Substring(username.LastIndexOf('\\') + 1);
            return username;
        }

        public static string GetNameFromAddress(string address, bool keepDomainInUsername)
        {
            if (keepDomainInUsername == true)
            {
                return address;
            }

            if (address == null)
            {
                return null;
            }

            int index = address.IndexOf('@');

            string username = "";
            if (index > 0)
            {
                username = address.Substring(0, index);
            }
            else
            {
                username = address;
            }

            return username;
        }

        /// <summary>
        /// Logs every resolved address but returns only IPv4 ones. An empty or null name throws
        /// EswException, and a lookup failure is traced and yields an empty list.
        /// </summary>
        public static List<string> GetIPListFromDomain(string domain)
        {
            List<string> lstIP = new List<string>();
            if (string.IsNullOrEmpty(domain))
            {
                throw new EswException("@@ESDiagnostics/DomainNameError@@");
            }

            if (domain.Equals("localhost", StringComparison.OrdinalIgnoreCase) == true)
            {
                domain = System.Net.Dns.GetHostName();
                Logger.WriteLine("LocalHost name: " + domain);
            }

            try
            {
                IPHostEntry host = Dns.GetHostEntry(domain);
                Logger.WriteLine("Address List for: " + domain);
                foreach (IPAddress ip in host.AddressList)
                {
                    Logger.WriteLine("ADDRESS " + ip.ToString());
                    //only IP4
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        lstIP.Add(ip.ToString());
                    }
                }
                Logger.WriteLine("**************");
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return lstIP;
        }

        // Summary:
        // Extracts the domain from the input UPN [User Principal Name]
        // Parameters:
        // username - [In/Out] - Full UPN. If successful, the user name will be removed from returned value and just the domain will be returned.
        // Return value - string - is the domain name.

        public static string ExtractDomainFromUserName(ref string username, bool returnCurrentDomainByDefault = true)
        {
            string domain = returnCurrentDomainByDefault ? Environment.UserDomainName : string.Empty;

            if (!string.IsNullOrEmpty(username))
            {
                // Check for "user@domain" notation
                int atPos = username.IndexOf("@");
                if (atPos != -1)
                {
                    domain = username.Substring(atPos + 1);
                    username = username.Substring(0, atPos);
                    return domain;
                }
                // Check for "domain\user" notation
                int slashPos = username.IndexOf("\\");
                if (slashPos != -1)
                {
                    domain = username.Substring(0, slashPos);
                    username = username.Substring(slashPos + 1);
                }
            }

            return domain;
        }

        /// <summary>
        /// Returns the first property whose tag, or whose PropertyId when the tag is absent, equals
        /// ID. It returns null if nothing matches or the array is null.
        /// </summary>
        public static ExtendedPropertyType GetExtendedPropertyByID(ExtendedPropertyType[] extProps, int ID)
        {
            if (extProps == null)
            {
                Logger.WriteLine("GetExtendedPropertyByID: No extProps[]!!!");
                return null;
            }
            foreach (ExtendedPropertyType prop in extProps)
            {
                if (prop.ExtendedFieldURI.PropertyTag != null)
                {
                    // The tag is read as hex after its first two characters are dropped, so
                    // "0x3001" becomes 12289 and matches an ID of 12289.
                    string hexID = prop.ExtendedFieldURI.PropertyTag.Substring(2);
                    if (Convert.ToInt32(hexID, 16) != ID)
                    {
                        continue;
                    }
                    return prop;
                }
                else
                {
                    if (prop.ExtendedFieldURI.PropertyId == ID)
                    {
                        return prop;
                    }
                }
            }
            Logger.WriteLine("GetExtendedPropertyByID: Didn't find prop --> " + ID.ToString());
            return null;
        }

        public static string ReplaceImgLinks(string htmlBody, List<AttachmentType> attachments)
        {
            if (htmlBody == null || attachments == null || attachments.Count == 0)
                return htmlBody;

            Dictionary<string, FileAttachmentType> dic = new Dictionary<string, FileAttachmentType>();
            foreach (AttachmentType att in attachments)
            {
                // Entries with an empty ContentId or "unk" are skipped. Two file attachments
                // sharing a ContentId make Dictionary.Add throw ArgumentException.
                if (att as FileAttachmentType != null && !string.IsNullOrEmpty(att.ContentId) && att.ContentId != "unk")
                {
                    dic.Add(att.ContentId, att as FileAttachmentType);
                }
            }

            // GetTempPath ends with a separator, so this gives the attachments subfolder with a
            // trailing backslash, which lets the cid follow AttachPath directly.
            string path = Path.GetTempPath()+"attachments"+ "\\";

            // "<img" ... src="cid:" ... "  OR  ">" || alt="
            string AttachPath = "src=\"file:///" + path;
            string temp = htmlBody;

            int posIMG = 0;
            int posStart = 0;
            int posEnd = 0;

            do
            {
                posIMG = temp.IndexOf("<img", posStart);
                if (posIMG < 0)
                    break;

                posIMG = temp.IndexOf("src=\"cid:", posIMG);
                if (posIMG < 1)
                    break;

                // 9 is the length of src="cid:, so posStart points at the first character of the
                // content id.
                posStart = posIMG + 9; // "src=\"cid:"
                posEnd = temp.IndexOf('"', posStart);
                string cid = temp.Substring(posStart, posEnd - posStart); // Get the name of attachment
                FileAttachmentType fileAttach;
                // SaveAttachment runs only for a known id, and a failed save leaves that tag as it
                // was.
                if (dic.TryGetValue(cid, out fileAttach) == true && fileAttach != null && SaveAttachment(fileAttach, path) == true)
                {
                    temp = temp.Remove(posIMG, posStart - posIMG);
                    temp = temp.Insert(posIMG, AttachPath);

                    // Scanning resumes at the next "> after the tag, and without one the loop
                    // stops. For an unknown id, posStart stays just after cid:, so the search
                    // continues from there.
                    posStart = temp.IndexOf("\">", posIMG); //"\">"
                    if (posStart < 0)
                        break;
                }
            } while (posStart > 0);

            return temp;
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively. With no match, including a null string,
        /// it returns the value 0 of T, so "file" for a type with a File member yields 0, not File.
        /// </summary>
        public static T GetEnumByName<T>(string strValue)
        {
            foreach (string temp in Enum.GetNames(typeof(T)))
            {
                if (strValue == temp)
                {
                    return (T)Enum.Parse(typeof(T), temp);
                }
            }
            return (T)Enum.ToObject(typeof(T),0);
        }

        /// <summary>
        /// Writes the content to a file named by the ContentId under path, overwriting any existing
        /// file. It reports success as a bool so that ReplaceImgLinks can keep the original link on
        /// failure.
        /// </summary>
        private static bool SaveAttachment(FileAttachmentType attachment, System.String path)
        {
            try
            {
                string basePath = Path.GetFullPath(path);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                string filePath = Path.GetFullPath(Path.Combine(basePath, attachment.ContentId));
                // A ContentId that resolves outside the folder, such as "..\x", or to the folder
                // itself, is refused before anything is written.
                if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || filePath.Length == basePath.Length)
                {
                    Trace.WriteLine("Attachment ContentId does not resolve to a file in " + basePath);
                    return false;
                }
                Directory.CreateDirectory(path);
                File.WriteAllBytes(filePath, attachment.Content);
            }
            catch (Exception e)
            {
                // Any exception, from resolving the path to writing the file, is traced and turned
                // into false.
                Trace.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// When ESWrapper.bDebug is set, writes the XML to LastXML.xml in the current working
        /// directory, replacing the previous dump. The ref string is only read.
        /// </summary>
        public static void DebugXML(ref string xmlData)
        {
            if (ESWrapper.bDebug)
            {
                StreamWriter w = new StreamWriter("LastXML.xml");
                w.Write(xmlData);
                w.Close();
            }
        }
    }
}
