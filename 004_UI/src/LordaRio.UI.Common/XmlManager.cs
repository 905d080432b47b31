/*
 * Keeps two XML documents per product in static state. The first is an application resource file
 * next to the executable, whose Signed section is checked against a signature computed by a
 * separately loaded signer assembly. The second is a machine-wide user file under the common
 * application data folder, holding settings, recent files, saved connections, list column layouts,
 * drives and directories. Initialize or InitializeUpdater must run first: they set the product,
 * language and install root, load the app document, derive the user folder from the company name,
 * and load or create the user file. Resource and ResourceExists route slash paths whose first
 * segment is App, User, Common or Options to the right document and XPath through ReadResource,
 * which temporarily swaps in another product's documents when asked. The remaining public methods
 * read or edit the in-memory user document, and the editing ones write it back to the user file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Represents a Xml resource file holder.
    /// Accessible method are grouped by products for which they are used.
    /// </summary>
    public static class XmlManager
    {
        // Public constant fields
        #region Constants

        public const string NotFoundResource = "[NORESOURCE]";
        /// <summary>
        /// Extension shared by app and user resource files; both are named after the product, so
        /// product X uses X.xml in each location.
        /// </summary>
        private const string ResourceFileExtension = ".xml";
        private const string ResourceNotExistsMessage = "Resource does not exist.";
        /// <summary>
        /// Message carried by XmlNotFoundException whenever an app or update resource file cannot
        /// be found.
        /// </summary>
        private const string XmlNotFoundMessage = "The required XML file was not found. Please reinstall the software. \nIf the problem remains, please contact our support team.";
        /// <summary>
        /// Public so callers can show the same text; LoadAppXml throws InvalidSignException with it
        /// when the signature check fails, and UserResourcesValidate does so when the default User
        /// section is missing.
        /// </summary>
        public const string InvalidSignMessage = "The program was unable to load required XML data. \nPlease contact our support team.";
        /// <summary>
        /// Names below make up the saved connection layout: a Connections element holds
        /// ESConnection or SQLConnection entries, each with an ID attribute and Host, UserName,
        /// Password, MailboxOwnerAddress and UseImpersonation child elements.
        /// </summary>
        public const string ConnectionsTag = "Connections";
        public const string EsConnectionTag = "ESConnection";
        public const string SqlConnectionTag = "SQLConnection";
        public const string IdTag = "ID";
        public const string HostTag = "Host";
        public const string UserNameTag = "UserName";
        public const string PasswordTag = "Password";
        public const string MailboxOwnerAddressTag = "MailboxOwnerAddress";
        public const string UseImpersonationTag = "UseImpersonation";
        /// <summary>
        /// Attribute name on a RecentFiles FilePath entry; GetRecentFileList only reads it when it
        /// is the entry's first attribute.
        /// </summary>
        public const string LogFilesPathTag = "LogPath";

        #endregion // Constants

        // Private fields
        #region Fields

        private static string _installationRoot;
        /// <summary>
        /// Signature computed from the app file text, stored by CalculateSign only when it is
        /// called with overwrite set, which LoadAppXml does.
        /// </summary>
        private static string _realSignApp;
        /// <summary>
        /// Text of the app file's Signature element, stored in the same call as the computed
        /// signature above.
        /// </summary>
        private static string _storedSignApp;
        /// <summary>
        /// Common application data folder plus a company-derived folder name; each product's user
        /// file sits in its own subfolder beneath it.
        /// </summary>
        private static string _userResourceRoot;
        /// <summary>
        /// App document of the product currently loaded; ReadResource replaces it with another
        /// product's file for one lookup and then reloads the current product.
        /// </summary>
        private static XmlDocumentEx _xmlDocApp;
        /// <summary>
        /// User document that the setter methods edit in memory and save to the user file;
        /// UserResourcesValidate and ResourceSet replace it with the document they build or load.
        /// </summary>
        private static XmlDocumentEx _xmlDocUser;

        #endregion // Fields

        // Public properties
        #region Properties

        /// <summary>
        /// Gets the current product application.
        /// </summary>
        public static string Product { get; private set; }
        
        /// <summary>
        /// Gets or sets the current resource application language.
        /// </summary>
        public static string CurrentLanguage { get; set; }

        /// <summary>
        /// Gets or sets the previous resource application language.
        /// </summary>
        public static string PreviousLanguage { get; set; }

        /// <summary>
        /// Gets whether the manager has been initialized.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        #endregion // Properties
        
        // Public methods
        #region Public Methods

        /// <summary>
        /// Initializes the manager using a specific path.
        /// </summary>
        /// <param name="exePath">The application path.</param>
        public static void Initialize(string exePath)
        {
            // Set before any loading because Resource, called below for the company name, throws
            // while this flag is false; a failure further down leaves the flag true.
            IsInitialized = true;
            Product = CommonUtils.GetProductFromExe(exePath);
            // When the product manager asks for the main form, resources are taken from a fixed
            // product key instead of the one derived from the executable.
            if (ProductManager.ReturnMainForm)
            {
                Product = "pelnerix";
            }
            // Language starts as English; the App branch of ReadResource builds its XPath from
            // CurrentLanguage, so changing it switches which Localization child is read.
            CurrentLanguage = "en";
            PreviousLanguage = CurrentLanguage;
            _installationRoot = Path.GetDirectoryName(exePath);
            // Two directory steps up from the executable, e.g. C:\Apps\Prod\Prod.exe gives
            // C:\Apps; ProductPath searches the subfolders of this root for other products.
            _installationRoot = Path.GetDirectoryName(_installationRoot);

            // Loads and signature-checks the app file; XmlNotFoundException or
            // InvalidSignException escapes from here before the user root is set or the user file
            // is loaded.
            LoadAppXml(Product);
            string company;
            // Reads Common/CompanyName from the signed section; a missing entry falls back to an
            // empty company name.
            if (!Resource(Product, "Common/CompanyName", out company))
            {
                company = "";
            }
            // Folder name is the company plus a dot plus the first eight hex digits of the MD5 of
            // its lower-cased form, e.g. company Acme gives Acme. followed by eight hex digits;
            // with no company only the eight digits remain.
            string hash = (company == "" ? "" : company + ".") + CreateMd5Hash(company.ToLower()).Substring(0, 8);

            // Must be set before LoadUserXml, since GetUserResourceFilePath builds every user file
            // path from this root.
            _userResourceRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + hash;
            // Loads the user file, creating it first from the app file's default User section when
            // it does not exist yet.
            LoadUserXml(Product);
        }

        /// <summary>
        /// Variant for an updater: mainPath stands in for the executable path when deriving the
        /// installation root, and the app XML is read from updatePath instead of the product
        /// folder.
        /// </summary>
        public static void InitializeUpdater(string mainPath, string updatePath, string product)
        {
            IsInitialized = true;
            Product = product;
            CurrentLanguage = "en";
            PreviousLanguage = CurrentLanguage;
            _installationRoot = Path.GetDirectoryName(mainPath);
            _installationRoot = Path.GetDirectoryName(_installationRoot);

            // The resource file is expected at updatePath/product.xml; a missing file throws
            // XmlNotFoundException.
            var filename = Path.Combine(updatePath, product + ResourceFileExtension);
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                throw new XmlNotFoundException(XmlNotFoundMessage);
            }
            // Loaded directly with LoadDocument, so unlike LoadAppXml no signature comparison is
            // made here and the two signature fields are not filled.
            _xmlDocApp = LoadDocument(filename);
            string company;
            // Same company lookup and folder derivation as Initialize, so both entry points
            // resolve to the same user folder for the same company name.
            if (!Resource(Product, "Common/CompanyName", out company))
            {
                company = "";
            }
            string hash = (company == "" ? "" : company + ".") + CreateMd5Hash(company.ToLower()).Substring(0, 8);
            _userResourceRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + hash;
            LoadUserXml(Product);
        }

        /// <summary>
        /// Converts input string into hash. 
        /// Source: http://msdn.microsoft.com/en-us/library/system.security.cryptography.md5.aspx
        /// </summary>
        /// <param name="input">String to convert in hash</param>
        /// <returns>Properly formatted MD5 hash string</returns>
        private static string CreateMd5Hash(string input) 
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(input));
            
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // x2 gives two lowercase hex digits per byte, so the 16-byte MD5 result becomes a
                // 32-character string, of which Initialize keeps only the first eight; the input
                // is converted with Encoding.ASCII, which replaces non-ASCII characters before
                // hashing.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Gets a resource by path and product key.
        /// </summary>
        /// <param name="product">The resource product key.</param>
        /// <param name="resource">The resource path.</param>
        /// <param name="result">The resource output.</param>
        /// <returns>Resource read status (True/False)</returns>
        public static bool Resource(string product, string resource, out string result)
        {
            // In the forms designer no files are loaded, so a fixed placeholder is returned with
            // false instead of touching the documents or the initialization check.
            if (CommonUtils.IsDesignMode)
            {
                result = "DesignMode";
                return false;
            }

            // Checked after the design-mode branch so designer previews work without Initialize
            // having run.
            if(!IsInitialized)
            {
                throw new Exception("XmlManager was not initialized. Initialize method must be called before reading resources.");
            }

            // Callers that ignore the return value still see the NotFoundResource marker when the
            // lookup fails.
            result = NotFoundResource;
            // Existence is tested by a counting read first, so a missing path yields false plus a
            // warning rather than an exception.
            if (ResourceExists(product, resource))
            {
                // Resources of another product are only served while that product's app file still
                // matches its signature; the current product was checked when it was loaded.
                if (product != Product && !IsResourcesValid(product))
                {
                    return false;
                }
                // Plain-text read: XML entities are unescaped and a CDATA wrapper around a single
                // node is removed.
                result = ReadResource(product, resource, false, false);
                return true;
            }

            // Only the missing case is logged; a failed signature check for another product above
            // returns false without a log entry.
            Logger.Log(LogType.Warning, String.Format("[WARNING]Resource {0} doesn't exist.", resource), false);
            return false;
        }

        /// <summary>
        /// Gets whether a resource file is valid.
        /// </summary>
        /// <param name="product">The resource product key.</param>
        /// <returns>The status of the proper signature of the file.</returns>
        public static bool IsResourcesValid(string product)
        {
            // Recomputes from the file on disk on every call and does not store the signatures.
            return CalculateSign(product, false);
        }

        /// <summary>
        /// Checks the signature of the app resource file.
        /// </summary>
        /// <param name="product">The resource product key.</param>
        /// <param name="overwrite">Store the read and the calculated signatures.</param>
        /// <returns>Whether the stored signature matches the calculated one.</returns>
        private static bool CalculateSign(string product, bool overwrite)
        {
            // Looks in the product folder found by ProductPath, not in the update folder used by
            // InitializeUpdater.
            if (string.IsNullOrEmpty(product) || !File.Exists(GetAppResourceFilePath(product)))
            {
                throw new XmlNotFoundException(XmlNotFoundMessage);
            }

            XmlDocument doc = new XmlDocument();
            // External entities and DTDs are not resolved while loading.
            doc.XmlResolver = null;
            doc.Load(GetAppResourceFilePath(product));

            // Get signed part of the file.
            const string signedXPath = "/{0}/Signed";
            // A file without a Signed element counts as unsigned.
            var signed = doc.SelectSingleNode(String.Format(signedXPath, product));
            if (signed == null) return false;

            const string signatureXPath = "/{0}/Signature";
            signed = doc.SelectSingleNode(String.Format(signatureXPath, product));
            var signature = signed.InnerXml;

            // The signature is computed over the raw file text rather than the parsed DOM, so any
            // change of whitespace, attribute order or encoding inside the signed section changes
            // the result.
            var allText = File.ReadAllText(GetAppResourceFilePath(product));
            // Greedy match from the opening tag with exactly this desc attribute to the last
            // closing Signed tag; the opening tag must be written in the file exactly this way for
            // any match to occur.
            var rx = new Regex(@"<Signed desc=""Signed part of the file."">[\s\S]*</Signed>");
            var matches = rx.Matches(allText);
            // Zero matches, or more than one, make the file invalid.
            if (matches.Count != 1) return false;

            // The signer receives the whole matched text, including the opening and closing Signed
            // tags.
            var realSign = GetSign(matches[0].Value);
            if (overwrite)
            {
                _storedSignApp = signed.InnerXml;
                _realSignApp = realSign;
            }
            // Compared as plain strings, so any case or whitespace difference in the stored
            // Signature text fails the check.
            return signature == realSign;
        }

        /// <summary>
        /// Launching the method from the protection.dll
        /// </summary>
        /// <param name="toSign">The string to sign.</param>
        /// <returns>Signed string</returns>
        private static string GetSign(string toSign)
        {
            // Calculate digital signature using protection.dll from the current directory.
            if (!File.Exists("protection.dll"))
            {
                // The assembly is looked up by a relative path, so the result depends on the
                // process's current directory rather than the executable folder; the log records
                // that directory.
                Logger.Log(LogType.Error, String.Format("GetSign failed. protection.dll not found. CurrentDir={0}", Environment.CurrentDirectory), false);
                throw new FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll"));
            }
            var asm = Assembly.LoadFrom("protection.dll");
            var t = asm.GetType("LordaRio.Protection.Signer");

            // The type is resolved by full name and its GetSign method is invoked with a null
            // target, as a static method, with the text as its only argument; a missing type or
            // method surfaces as an exception to the caller.
            var result = (string)t.GetMethod("GetSign").Invoke(null, new object[] { toSign });
            return result;
        }

        /// <summary>
        /// Gets if a specific resource exists.
        /// </summary>
        /// <param name="product">The resource product key.</param>
        /// <param name="resource">The resource path.</param>
        /// <returns>Exists/Not exists</returns>
        public static bool ResourceExists(string product, string resource)
        {
            try
            {
                // ReadResource in count mode returns the number of matching nodes as invariant
                // text, e.g. "2" for two matches; anything above zero means the resource is
                // present.
                return Convert.ToInt32(ReadResource(product, resource, false, true)) > 0;
            }
            catch (Exception)
            {
                // Any failure, including an unknown first segment, a malformed XPath or a rejected
                // file of another product, is reported as not existing.
                return false;
            }
        }

        /// <summary>
        /// Reads resource value from XML
        /// </summary>
        /// <param name="product">product</param>
        /// <param name="resource">resource XPath</param>
        /// <param name="xml">returns XML or text</param>
        /// <param name="count">returns items count</param>
        /// <returns>resource value</returns>
        private static string ReadResource(string product, string resource, bool xml, bool count)
        {
            // XPath of the root each owner searches under: App under the current language's
            // Localization node, Common and Options under Signed, and User under the product
            // element.
            const string appPath = "/{0}/Signed/Localization/{1}";
            const string wrapperPath = "/{0}/Signed";
            const string userPath = "/{0}";
            string xPath = "";
            XmlDocumentEx xmlDoc;
            string value;
            try
            {
                //if not the ready product's, load values for a required product
                if (product != Product)
                {
                    // Replaces both static documents with the other product's files; each normal
                    // return below reloads the current product so later calls see its documents
                    // again.
                    LoadXmlDocuments(product);
                }

                string owner;

                // The first path segment picks the document; an empty resource yields an empty
                // owner and falls to the default branch.
                owner = resource.Split('/')[0];
                switch (owner)
                {
                    case "App":
                        xmlDoc = _xmlDocApp;
                        // The App prefix is stripped because the root already points inside the
                        // language node, e.g. App/Menu/Open for product X and language en searches
                        // Menu/Open under /X/Signed/Localization/en.
                        resource = resource.Replace("App/", "");
                        xPath = String.Format(appPath, product, CurrentLanguage);
                        break;
                    case "User":
                        // A missing user file is rebuilt from the defaults before reading; the
                        // rebuild uses the current product and also replaces the loaded user
                        // document.
                        if (!File.Exists(GetUserResourceFilePath(product)))
                        {
                            UserResourcesValidate(Product, true);
                        }
                        xmlDoc = _xmlDocUser;
                        // The User prefix is kept and the root is the product element, so
                        // User/Theme resolves to /X/User/Theme.
                        xPath = String.Format(userPath, product);
                        break;
                    case "Common":
                    case "Options":
                        xmlDoc = _xmlDocApp;
                        // The prefix is kept here as well, so Common/CompanyName for product X
                        // resolves to /X/Signed/Common/CompanyName.
                        xPath = String.Format(wrapperPath, product);
                        break;
                    default:
                        // Caught below and rethrown as ResourceNotExistsException, which
                        // ResourceExists turns into false.
                        throw new ResourceNotExistsException(ResourceNotExistsMessage);
                }

                var root = xmlDoc.SelectSingleNode(xPath);
                if (root == null)
                {
                    if (product != Product)
                    {
                        LoadXmlDocuments(Product);
                    }
                    // A missing root is reported as zero, which serves as a count in counting mode
                    // and comes back as the literal value 0 otherwise.
                    return "0";
                }
                value = "";
                // Trailing NUL characters are removed before the path is evaluated as an XPath
                // relative to the root.
                var nodeList = root.SelectNodes(resource.TrimEnd('\0'));
                if (count)
                {
                    if (product != Product)
                    {
                        LoadXmlDocuments(Product);
                    }
                    // Counting returns before the zero-match check, so a missing resource yields
                    // "0" here instead of an exception.
                    return nodeList.Count.ToString(CultureInfo.InvariantCulture);
                }
                switch (nodeList.Count)
                {
                    case 0:
                        // In value mode an absent node is an error rather than an empty string.
                        throw new ResourceNotExistsException(ResourceNotExistsMessage);
                    case 1:
                        var val = nodeList[0].InnerXml;
                        // A single CDATA block is unwrapped through InnerText; any other content
                        // is returned as inner markup.
                        if (val.StartsWith("<![CDATA[") && val.EndsWith("]]>"))
                        {
                            val = nodeList[0].InnerText;
                        }
                        value = val;
                        break;
                    default:
                        // Several matches are joined as their full outer markup, element tags
                        // included, with no separator between them.
                        foreach (XmlNode node in nodeList)
                        {
                            value += node.OuterXml;
                        }
                        break;
                }

                if (!xml)
                {
                    // &amp; is undone last, so text escaped twice keeps one level: "a &amp;lt; b"
                    // becomes "a &lt; b" rather than "a < b".
                    value = value.Replace("&gt;", ">");
                    value = value.Replace("&lt;", "<");
                    value = value.Replace("&amp;", "&");
                }

                if (product != Product)
                {
                    LoadXmlDocuments(Product);
                }
            }
            catch (Exception ex)
            {
                // Signature failures pass through unchanged; every other error, including a
                // missing file, becomes ResourceNotExistsException with the cause kept as inner
                // exception.
                if (ex is InvalidSignException)
                {
                    throw;
                }
                throw new ResourceNotExistsException(ResourceNotExistsMessage, ex);
            }
            return value;
        }

        /// <summary>
        /// Loads the app resource.
        /// </summary>
        /// <param name="product">The product key.</param>
        private static void LoadAppXml(string product)
        {
            string filename = GetAppResourceFilePath(product);
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                throw new XmlNotFoundException(XmlNotFoundMessage);
            }
            // The document is assigned first; CalculateSign then rereads the same file from disk
            // and stores both signature strings for this product.
            _xmlDocApp = LoadDocument(filename);
            if (!CalculateSign(product, true))
            {
                throw new InvalidSignException(InvalidSignMessage);
            }
        }

        /// <summary>
        /// Loads the user resource.
        /// </summary>
        /// <param name="product">The product key.</param>
        private static void LoadUserXml(string product)
        {
            string filename = GetUserResourceFilePath(product);
            // On a first run the user file is created from the app file's defaults; the load below
            // then reads it back from disk.
            if (!File.Exists(filename))
            {
                UserResourcesValidate(product, true);
            }
            _xmlDocUser = LoadDocument(filename);
        }

        /// <summary>
        /// Loades the app resource and the user resource
        /// </summary>
        /// <param name="product">The product key.</param>
        public static void LoadXmlDocuments(string product)
        {
            // App file first: the user defaults are copied from it when the user file must be
            // created, and a failed signature check stops before the user file is touched.
            LoadAppXml(product);
            LoadUserXml(product);
        }
        
        /// <summary>
        /// Loades the document, specified by path.
        /// </summary>
        /// <param name="xmlPath">The document path.</param>
        /// <returns>The document.</returns>
        private static XmlDocumentEx LoadDocument(string xmlPath)
        {
            // Returns null for an empty path instead of throwing; LoadAppXml and InitializeUpdater
            // check the path before calling.
            if (String.IsNullOrEmpty(xmlPath))
            {
                return null;
            }
            XmlDocumentEx doc = new XmlDocumentEx();
            doc.XmlResolver = null;
            doc.Load(xmlPath);
            return doc;
        }

        /// <summary>
        /// With reset false this only reports whether the user file exists; with reset true it
        /// rebuilds the file from the app defaults, replacing any existing user file.
        /// </summary>
        private static bool UserResourcesValidate(string product, bool reset)
        {
            if (File.Exists(GetUserResourceFilePath(product)))
            {
                if (!reset)
                {
                    return true;
                }
            }
            else if(!reset)
            {
                return false;
            }

            XmlDocumentEx doc = new XmlDocumentEx();
            doc.XmlResolver = null;
            string path = GetAppResourceFilePath(product);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(string.Format("UserResourceValidate failed. App resource file {0} not found.", path));
            }
            

            // The app file is parsed as a plain DOM here, without a signature comparison.
            doc.Load(path);

            // Defaults come from the User element inside the signed section; without it the app
            // file is treated as invalid.
            var userDefaultNode = doc.SelectSingleNode("/" + product + "/Signed/User");
            if (userDefaultNode == null)
            {
                throw new InvalidSignException(InvalidSignMessage);
            }

            // The clone keeps the defaults while the root's content is cleared, leaving a document
            // whose product root holds only the User element; selecting the bare product name from
            // the document node returns that root.
            var user = userDefaultNode.Clone();
            var userProductNode = doc.SelectSingleNode(product);
            userProductNode.InnerXml = "";
            userProductNode.AppendChild(user);
            

            // Per-product folder under the user root, created on first use.
            var dir = Path.Combine(_userResourceRoot, product);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
            string newFilename = GetUserResourceFilePath(product);
            // Checked before saving so that permissions are only widened for a file this call
            // creates.
            var newFileCreated = !File.Exists(newFilename);
            System.IO.DriveInfo dInfo = new System.IO.DriveInfo(Path.GetPathRoot(newFilename));
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);

            //check there is enough available space on the drive to create \ append file
            if (dInfo.AvailableFreeSpace > fileInfo.Length)
            {
                doc.Save(newFilename);
            }
            
            if (newFileCreated)
            {
                try
                {
                    // Granting access is best effort: failures are swallowed here and inside
                    // SetEveryoneAccess.
                    SetEveryoneAccess(newFilename);
                }
                catch
                {
                }
            }

            // The rebuilt document becomes the loaded user document even if it was not written to
            // disk.
            _xmlDocUser = doc;

            return true;
        }

        /// <summary>
        /// Adds an allow rule for Modify to the Everyone group so the shared machine-wide file can
        /// be changed by other accounts; every error is ignored.
        /// </summary>
        private static void SetEveryoneAccess(string path)
        {
            try
            {
                FileSecurity fSecurity = File.GetAccessControl(path);

                // Add the FileSystemAccessRule to the security settings. 
                fSecurity.AddAccessRule(new FileSystemAccessRule("Everyone",
                                                                    FileSystemRights.Modify,
                                                                    AccessControlType.Allow));

                // Set the new access settings.
                File.SetAccessControl(path, fSecurity);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the file path of a specific product.
        /// </summary>
        /// <param name="product">The product key.</param>
        /// <returns>The file path.</returns>
        private static string GetAppResourceFilePath(string product)
        {
            // The folder comes from ProductPath, so the app file is product.xml inside whichever
            // folder holds both the product's executable and its resource file.
            return Path.Combine(ProductPath(product), product + ResourceFileExtension);
        }

        /// <summary>
        /// Gets the user resource file path of a specific product.
        /// </summary>
        /// <param name="product">The product key.</param>
        /// <param name="userResourcePath">The path of the user resource directory.</param>
        /// <returns>The user resource directory file path.</returns>
        private static string GetUserResourceFilePath(string product, string userResourcePath = "")
        {
            // An empty or omitted directory falls back to the shared user root, giving
            // root\X\X.xml for product X.
            if (string.IsNullOrEmpty(userResourcePath))
            {
                userResourcePath = _userResourceRoot;
            }
            return userResourcePath + Path.DirectorySeparatorChar + product + Path.DirectorySeparatorChar + product + ResourceFileExtension;
        }

        /// <summary>
        /// Gets product executable directory
        /// </summary>
        /// <param name="product">Product identifier</param>
        /// <returns>Directory path</returns>
        public static string ProductPath(string product)
        {
            // Search order: the folder of this assembly first, then each direct subfolder of the
            // installation root; the first folder containing both product.exe and product.xml
            // wins.
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (DetectProductByExe(currentDirectory, product))
            {
                return currentDirectory;
            }
            var root = new DirectoryInfo(_installationRoot);
            foreach (var di in root.GetDirectories())
            {
                if (DetectProductByExe(di.FullName, product))
                {
                    return di.FullName;
                }
            }
            // The fallback path is returned even if it does not exist; LoadAppXml and
            // CalculateSign then fail their File.Exists checks and throw XmlNotFoundException.
            return _installationRoot + Path.DirectorySeparatorChar + product;
        }

        private static bool DetectProductByExe(string directory, string product)
        {
            // Both the executable and the resource file must be present; a folder with only one of
            // them is skipped.
            string exe = string.Format("{0}.{1}", product, "exe");
            string resourceFile = directory + Path.DirectorySeparatorChar + product + ResourceFileExtension;

            if (File.Exists(Path.Combine(directory, exe)) &&
                File.Exists(Path.Combine(directory, resourceFile)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value that was stored on success, or a message describing the failure;
        /// exceptions are logged and turned into that message rather than thrown.
        /// </summary>
        public static string ResourceSet(string product, string resource, string value)
        {
            try
            {
                // Null is stored as empty element text.
                if (value == null)
                {
                    value = String.Empty;
                }
                Log(LogType.Info, String.Format("Trying to set resource: [{0}] for [{1}] to [{2}]", resource, product, value));

                // Creates the user file from the defaults first if it is missing; if it still does
                // not exist afterwards, the method returns a message instead of saving.
                if(!File.Exists(GetUserResourceFilePath(product)))
                {
                    UserResourcesValidate(product, true);
                }

                XmlDocumentEx doc = new XmlDocumentEx();
                doc.XmlResolver = null;
                const string path = "/{0}/User";

                string filename = GetUserResourceFilePath(product);
                if (!File.Exists(filename))
                {
                    Log(LogType.Warning, String.Format("ResourceSet failed. File does not exist: [{0}]; Product=[{1}]", filename, Product));
                    return "File does not exist: " + filename;
                }

                // Works on a fresh copy read from disk rather than on the loaded user document,
                // which it replaces at the end.
                doc.Load(filename);
                Log(LogType.Info, String.Format("File [{0}] loaded", filename));

                var pathX = String.Format(path, product);
                // Makes sure /product/User exists, creating it under the root if needed.
                var node = GetNodeByPath(doc, pathX, true);

                // Unlike Resource, resource carries no User prefix here: ResourceSet for product
                // X, resource Theme and value Dark writes Dark into /X/User/Theme, creating
                // missing elements on the way.
                pathX = String.Format(path, product) + "/" + resource;
                node = GetNodeByPath(doc, pathX, true);
                // InnerText replaces any child elements of the target with plain text.
                node.InnerText = value;

                Log(LogType.Info, String.Format("Set inner node XML to [{0}]", value));

                string newFilename = GetUserResourceFilePath(product);
                var newFileCreated = !File.Exists(newFilename);
                System.IO.DriveInfo dInfo = new System.IO.DriveInfo(Path.GetPathRoot(newFilename));
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(newFilename);
                // Saves only when free space exceeds the current file's size; otherwise the change
                // lives only in the document kept in memory.
                if (dInfo.AvailableFreeSpace > fileInfo.Length )
                {
                    doc.Save(newFilename);
                }
                if (newFileCreated)
                {
                    SetEveryoneAccess(newFilename);
                }
                _xmlDocUser = doc;
                Log(LogType.Info, String.Format("Saved XML in [{0}]", GetUserResourceFilePath(product)));
                return value;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, String.Format("Exception: {0}; {1}", ex.Message, ex.StackTrace));
                return ex.Message;
            }
        }

        /// <summary>
        /// Log data about XML and formats according to settings
        /// </summary>
        /// <param name="logType">Log level such as Info, Warning, etc.</param>
        /// <param name="message">Message to store in log file</param>
        private static void Log(LogType logType, string message)
        {
            // The prefix tags entries from this class in the shared log.
            Logger.Log(logType, String.Format("[XmlManager]{0}", message), false);
        }

        #endregion // Public Methods

        /// <summary>
        /// Reads build version out of app xml.
        /// </summary>
        /// <returns>Build version</returns>
        public static string ReadBuildVersion()
        {
            XmlDocumentEx doc = _xmlDocApp;
            try
            {
                var build = "";
                // The build is taken by position, from the root element's second attribute
                // whatever its name; fewer than two attributes, or no loaded document, give an
                // empty string.
                if(doc != null && doc.DocumentElement != null && doc.DocumentElement.Attributes.Count > 1)
                {
                    build = doc.DocumentElement.Attributes[1].Value;
                }
                return build;
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the node by specifed path. 
        /// This procedure is very similar to SelectSingleNode, but allows to create node if it does not exist.
        /// Path cannot be longer than one sub-level depth. For example, path="Product/Group/Node" is correct, path="Product/Group/Subgroup/Node" is incorrect.
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="path">Path to node to get</param>
        /// <param name="createIfNotExist">Create the node if it doesn't exist</param>
        /// <returns>Node which has been found in the xml document</returns>
        private static XmlNode GetNodeByPath(XmlDocument doc, string path, bool createIfNotExist)
        {
            XmlNode node = null;
            // Scanning starts after the leading slash, so the path is expected to be absolute,
            // like /X/User/Theme.
            int iStart = 1;
            do
            {
                // iExistPos marks where the current last segment starts, at the slash that ends
                // the previous prefix.
                int iExistPos = iStart - 1;
                // Each pass takes the prefix up to the next slash: for /X/User/Theme the prefixes
                // are /X, then /X/User, then the whole path once no slash is left.
                iStart = path.IndexOf("/", iStart);
                if (iStart == -1)
                {
                    iStart = path.Length;
                }
                if (iStart != -1)
                {
                    string spath = path.Substring(0, iStart);
                    string xpath = spath;
                    if (spath.Length > 0)
                    {
                        XmlNode n = doc.SelectSingleNode(xpath);
                        if (n == null)
                        {
                            if (createIfNotExist)
                            {
                                // The new element is named after the last segment of the prefix,
                                // e.g. the substring /Theme from position 7 to 13 becomes Theme
                                // once the slash is removed.
                                string lastNode = spath.Substring(iExistPos, iStart - iExistPos);
                                lastNode = lastNode.Replace("/", "");
                                n = doc.CreateNode(XmlNodeType.Element, lastNode, "");
                                n.InnerText = ""; // Otherwise it will trim the node as empty.
                                // Appended under the node found or created on the previous pass,
                                // so missing levels are created one by one as the loop walks down.
                                node.AppendChild(n);
                                // Re-selected by XPath so the next pass continues from the node as
                                // it now sits in the document.
                                node = doc.SelectSingleNode(xpath);
                            }
                            else
                            {
                                // Without creation, the first missing level ends the walk with
                                // null.
                                return null;
                            }
                        }
                        else
                        {
                            node = n;
                        }
                    }
                    // Steps past the slash so the next search starts inside the following segment;
                    // after the last segment this exceeds the length and ends the loop.
                    iStart++;
                }
            } while (iStart < path.Length);
            return node;
        }

        /// <summary>
        /// Gets app node values from xml node tree
        /// </summary>
        /// <param name="path">path to XML node</param>
        /// <returns>XmlNode</returns>
        public static XmlNode GetAppNode(string path)
        {
            // The path is relative to the current product's Signed element, e.g. Options/Theme
            // resolves to /Product/Signed/Options/Theme.
            const string appPath = "/{0}/Signed";
            var xPath = String.Format(appPath, Product);
            var signed = _xmlDocApp.SelectSingleNode(xPath.TrimEnd('\0'));
            return signed == null ? null : signed.SelectSingleNode(path);
        }

        /// <summary>
        /// Gets user node values from xml node tree
        /// </summary>
        /// <param name="path">path to XML node</param>
        /// <returns>XmlNode</returns>
        public static XmlNode GetUserNode(string path)
        {
            // Relative XPath from the document node; it reaches the same User element as
            // /Product/User because the product element is the root.
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var signed = _xmlDocUser.SelectSingleNode(xPath.TrimEnd('\0'));
            return signed == null ? null : signed.SelectSingleNode(path);
        }

        /// <summary>
        /// Gets language list of current product
        /// </summary>
        /// <returns>List of localization languages</returns>
        public static List<ProductManager.Language> GetLocalizationLanguages()
        {
            // Each child of Localization is treated as a language whose element name is its code;
            // the desc and name attributes default to that code when absent.
            const string appPath = "/{0}/Signed/Localization";
            var xPath = String.Format(appPath, Product);
            var localization = _xmlDocApp.SelectSingleNode(xPath);
            if (localization == null)
            {
                // Null, not an empty list, signals that the app file has no Localization section.
                return null;
            }
            var result = new List<ProductManager.Language>();
            foreach (XmlNode node in localization.ChildNodes)
            {
                var lng = new ProductManager.Language()
                {
                    Abbreviation = node.Name
                };
                lng.Desc = node.Attributes["desc"] != null ? node.Attributes["desc"].Value : lng.Abbreviation;
                lng.Name = node.Attributes["name"] != null ? node.Attributes["name"].Value : lng.Abbreviation;
                result.Add(lng);
            }
            return result;
        }
        
        /// <summary>
        /// Gets list of recent files of current product
        /// </summary>
        /// <returns>List of recently opened files</returns>
        public static List<RecentFile> GetRecentFileList()
        {
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if (user == null)
            {
                return null;
            }

            const string arPath = "{0}/User/RecentFiles";
            var xArPath = String.Format(arPath, Product);
            var recentFiles = _xmlDocUser.SelectSingleNode(xArPath);
            // Null is returned both when the section is missing and when it is empty, so callers
            // handle a single no-data case.
            if(recentFiles == null || recentFiles.ChildNodes.Count == 0)
            {
                return null;
            }
            var result = new List<RecentFile>();
            // Order follows the document, which AddRecentFile keeps newest first.
            for (int i = 0; i < recentFiles.ChildNodes.Count; i++)
            {
                XmlNode node = recentFiles.ChildNodes[i];
                var recentFile = new RecentFile
                                     {
                                         FileName = node.InnerText
                                     };
                // The log path is read only from the first attribute, and only if it is named
                // LogPath and is not empty.
                if(node.Attributes != null && node.Attributes.Count > 0 && node.Attributes[0].Name == LogFilesPathTag && !string.IsNullOrEmpty(node.Attributes[0].Value))
                {
                    recentFile.LogFilesPath = node.Attributes[0].Value;
                }
                result.Add(recentFile);
            }
            return result;
        }

        /// <summary>
        /// Value pair returned by GetRecentFileList; LogFilesPath stays null when the entry has no
        /// log path.
        /// </summary>
        public struct RecentFile
        {
            public string FileName;
            public string LogFilesPath;
        }

        /// <summary>
        /// Saves information about ES connection being made.
        /// ESConnection values:
        /// * MenuItemText - menu item text.
        /// * Host - Exchange Server/hostname for menu item.
        /// * UserName - user name that is used to connect to the host.
        /// * Password - password is used to connect to the host.
        /// </summary>
        /// <param name="menuItemText">menu item text.</param>
        /// <param name="host">Exchange Server/hostname for menu item.</param>
        /// <param name="maxSavedConnections">max connections amount to save.</param>
        /// <param name="injectionType">store information about connection to ES/local SQL.</param>
        /// <param name="encryptedPassword">already encrypted password, used instead of the password when set.</param>
        /// <param name="useImpersonation">whether impersonation is used for the connection.</param>
        /// <param name="userName">user name that is used to connect to the host.</param>
        /// <param name="password">password is used to connect to the host.</param>
        /// <param name="mailbowOwnerAddress">address of the mailbox owner.</param>
        public static void SaveConnection(string menuItemText, string host, int maxSavedConnections, InjectionTypes injectionType, string userName = "", string password = "", string mailbowOwnerAddress = "", string encryptedPassword = "", bool useImpersonation = false)
        {
            try
            {
                const string userPath = "{0}/User";
                var xPath = String.Format(userPath, Product);
                // Without a User section nothing is saved; all errors below are logged instead of
                // thrown.
                var user = _xmlDocUser.SelectSingleNode(xPath);
                if (user == null)
                {
                    return;
                }

                const string connPath = "{0}/User/{1}";
                var xConnPath = String.Format(connPath, Product, ConnectionsTag);
                var connectionsNode = _xmlDocUser.SelectSingleNode(xConnPath);
                // The Connections container is created on the first save.
                if (connectionsNode == null)
                {
                    connectionsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, ConnectionsTag, "");
                    user.AppendChild(connectionsNode);
                }

                for(int i = 0; i < connectionsNode.ChildNodes.Count; i++)
                {
                    var node = connectionsNode.ChildNodes[i];
                    // Entries whose first attribute matches the menu text, compared
                    // case-insensitively, are dropped so the new entry replaces them; i is
                    // decremented because each removal shifts the next child into the current
                    // index.
                    if(node.Attributes != null && node.Attributes.Count > 0 && node.Attributes[0].Value.ToLower() == menuItemText.ToLower())
                    {
                        connectionsNode.RemoveChild(node);
                        i--;
                    }
                }

                // Trims from the end until maxSavedConnections - 1 entries remain, leaving room
                // for the new one: with 5 allowed and 7 stored, indexes 6, 5 and 4 go and 4 stay,
                // so the list holds 5 after insertion.
                for (var i = connectionsNode.ChildNodes.Count; i > maxSavedConnections - 1; i--)
                {
                    connectionsNode.RemoveChild(connectionsNode.ChildNodes[i - 1]);
                }

                var tag = string.Empty;
                // An unknown injection type returns before saving; the removals above then exist
                // only in the in-memory document.
                if (!GetConnectionTag(injectionType, ref tag)) return;

                var connectionNode = _xmlDocUser.CreateNode(XmlNodeType.Element, tag, "");
                // The ID attribute is appended first, so the duplicate check above, which reads
                // the first attribute, finds it on later saves.
                var idAttribute = _xmlDocUser.CreateAttribute(IdTag);
                idAttribute.Value = menuItemText;
                connectionNode.Attributes.Append(idAttribute);

                var hostNode = _xmlDocUser.CreateNode(XmlNodeType.Element, HostTag, "");
                hostNode.InnerText = host;
                connectionNode.AppendChild(hostNode);
                if (!string.IsNullOrEmpty(userName))
                {
                    var userNameNode = _xmlDocUser.CreateNode(XmlNodeType.Element, UserNameTag, "");
                    userNameNode.InnerText = userName;
                    connectionNode.AppendChild(userNameNode);
                }
                if (!string.IsNullOrEmpty(password) || !string.IsNullOrEmpty(encryptedPassword))
                {
                    var passwordNode = _xmlDocUser.CreateNode(XmlNodeType.Element, PasswordTag, "");
                    // A pre-encrypted value wins; otherwise the plain password is encrypted
                    // through CommonUtils, and an empty result leaves the Password element out.
                    var pass = string.IsNullOrEmpty(encryptedPassword)?
                        CommonUtils.Encrypt(password):
                        encryptedPassword;
                    if (!string.IsNullOrEmpty(pass))
                    {
                        passwordNode.InnerText = pass;
                        connectionNode.AppendChild(passwordNode);
                    }
                }
                if (!string.IsNullOrEmpty(mailbowOwnerAddress))
                {
                    var mailboxOwnerAddressNode = _xmlDocUser.CreateNode(XmlNodeType.Element, MailboxOwnerAddressTag, "");
                    mailboxOwnerAddressNode.InnerText = mailbowOwnerAddress;
                    connectionNode.AppendChild(mailboxOwnerAddressNode);
                }
                var useImpersonationNode = _xmlDocUser.CreateNode(XmlNodeType.Element, UseImpersonationTag, "");
                // Stored as the bool text True or False.
                useImpersonationNode.InnerText = useImpersonation.ToString();
                connectionNode.AppendChild(useImpersonationNode);

                // The new entry goes to the front, so the list is kept most recent first.
                if (connectionsNode.ChildNodes.Count == 0)
                {
                    connectionsNode.AppendChild(connectionNode);
                }
                else
                {
                    connectionsNode.InsertBefore(connectionNode, connectionsNode.ChildNodes[0]);
                }
                _xmlDocUser.Save(GetUserResourceFilePath(Product));
            }
            catch (Exception e)
            {
                Log(LogType.Error, "SaveESConnection Error: " + e.Message + " " + e.StackTrace);
            }
        }

        public static void RemoveConnection(string id)
        {
            try
            {
                var node = GetUserNode(ConnectionsTag);
                if (node == null || node.ChildNodes.Count == 0)
                {
                    return;
                }

                // Only children whose tag maps to a connection type, that have child nodes and
                // exactly one attribute, named ID, whose value equals id case-sensitively, are
                // removed.
                for (var i = 0; i < node.ChildNodes.Count; i++)
                {
                    var child = node.ChildNodes[i];
                    var type = InjectionTypes.EsWrapper;
                    if (!GetConnectionType(child.Name, ref type)) continue;
                    if (child.ChildNodes.Count == 0 ||
                        child.Attributes.Count != 1 ||
                        child.Attributes[0].Name != IdTag ||
                        string.IsNullOrEmpty(child.Attributes[0].Value) ||
                        child.Attributes[0].Value != id) continue;
                    node.RemoveChild(child);
                    _xmlDocUser.Save(GetUserResourceFilePath(Product));
                    // Only the first match is removed and saved; the loop stops there.
                    break;
                }
            }
            catch (Exception exception)
            {
                Log(LogType.Error, "RemoveConnection Error: " + exception.Message + " " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Maps a stored element name back to its injection type; unknown names return false and
        /// leave the ref argument unchanged.
        /// </summary>
        public static bool GetConnectionType(string tag, ref InjectionTypes injectionType)
        {
            if (tag == EsConnectionTag)
            {
                injectionType = InjectionTypes.EsWrapper;
                return true;
            }
            if (tag == SqlConnectionTag)
            {
                injectionType = InjectionTypes.SqlWrapper;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inverse of GetConnectionType; any other injection type returns false and leaves tag as
        /// it was.
        /// </summary>
        public static bool GetConnectionTag(InjectionTypes injectionType, ref string tag)
        {
            switch (injectionType)
            {
                case InjectionTypes.EsWrapper:
                    tag = EsConnectionTag;
                    return true;
                case InjectionTypes.SqlWrapper:
                    tag = SqlConnectionTag;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Saves column order and desired visibility and desired width
        /// </summary>
        /// <param name="nodesSettings">column settings for each node type</param>
        public static void SaveListSettings(IEnumerable<NodeSettings> nodesSettings)
        {
            // Rebuilds UGList/ColumnsSettings under User, creating both levels when they are
            // missing; without a User section nothing is written.
            const string userPath = "{0}/User";
            const string ugListPath = "{0}/User/UGList";
            const string columnsSettingsPath = "{0}/User/UGList/ColumnsSettings";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if (user == null)
            {
                return;
            }
            var xUgLstPath = String.Format(ugListPath, Product);
            var ugListNode = _xmlDocUser.SelectSingleNode(xUgLstPath);
            if (ugListNode == null)
            {
                ugListNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "UGList", "");
                user.AppendChild(ugListNode);
            }
            var xColsSetPath = String.Format(columnsSettingsPath, Product);
            var columnsSettingsNode = _xmlDocUser.SelectSingleNode(xColsSetPath);
            if (columnsSettingsNode == null)
            {
                columnsSettingsNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "ColumnsSettings", "");
                ugListNode.AppendChild(columnsSettingsNode);
            }
            // All stored node settings are cleared first, so node types absent from nodesSettings
            // lose their saved layout.
            columnsSettingsNode.InnerXml = ""; //clear current data
            foreach (var nodeSettings in nodesSettings)
            {
                // Each entry becomes a Node element with an ID attribute and one Column element
                // per column, whose Text attribute holds the column name and whose DisplayIndex,
                // Width and Visible children hold invariant-culture text such as 0, 120 and True.
                var node = _xmlDocUser.CreateNode(XmlNodeType.Element, "Node", "");
                var attributeNodeId = _xmlDocUser.CreateAttribute(IdTag);
                attributeNodeId.Value = nodeSettings.NodeTypeId.ToString(CultureInfo.InvariantCulture);
                node.Attributes.Append(attributeNodeId);
                foreach (var settings in nodeSettings.ColumnsSettings)
                {
                    var columnNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Column", "");
                    var columnHeaderTextAttribute = _xmlDocUser.CreateAttribute("Text");
                    columnHeaderTextAttribute.Value = settings.ColumnName;
                    columnNode.Attributes.Append(columnHeaderTextAttribute);
                    var displayIndexNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "DisplayIndex", "");
                    displayIndexNode.InnerText = settings.DisplayIndex.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(displayIndexNode);
                    var widthNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Width", "");
                    widthNode.InnerText = settings.Width.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(widthNode);
                    var visibleNode = _xmlDocUser.CreateNode(XmlNodeType.Element, "Visible", "");
                    visibleNode.InnerText = settings.Visible.ToString(CultureInfo.InvariantCulture);
                    columnNode.AppendChild(visibleNode);
                    node.AppendChild(columnNode);
                }
                columnsSettingsNode.AppendChild(node);
            }
            // Saved once after all nodes are written; there is no catch here, so an exception from
            // the settings or the save reaches the caller.
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        public static void AddRecentFile(string filePath, string logFilesPath = "")
        {
            // Empty paths are ignored, and nothing is written without a User section.
            if(string.IsNullOrEmpty(filePath))
            {
                return;
            }
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if(user == null)
            {
                return;
            }
            const string attPath = "{0}/User/RecentFiles";
            var xAttPath = String.Format(attPath, Product);
            var recentFiles = _xmlDocUser.SelectSingleNode(xAttPath);
            if (recentFiles == null)
            {
                recentFiles = _xmlDocUser.CreateNode(XmlNodeType.Element, "RecentFiles", "");
                user.AppendChild(recentFiles);
            }
            for (int i = 0; i < recentFiles.ChildNodes.Count; i++)
            {
                XmlNode node = recentFiles.ChildNodes[i];
                // Entries with the same path, compared case-insensitively in the current culture,
                // are removed so the path moves to the front.
                if (string.Equals(node.InnerText, filePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    recentFiles.RemoveChild(node);
                }
            }
            // The list is capped at five: when exactly five entries remain, the oldest at index 4
            // is dropped before the new one is inserted.
            if(recentFiles.ChildNodes.Count == 5)
            {
                recentFiles.RemoveChild(recentFiles.ChildNodes[4]);
            }
            var recentFile = _xmlDocUser.CreateNode(XmlNodeType.Element, "FilePath", "");
            recentFile.InnerText = filePath;
            // The LogPath attribute is only added for a non-empty log folder, matching what
            // GetRecentFileList accepts.
            if (!string.IsNullOrEmpty(logFilesPath))
            {
                var logPath = _xmlDocUser.CreateAttribute(LogFilesPathTag);
                logPath.Value = logFilesPath;
                if(recentFile.Attributes != null)
                {
                    recentFile.Attributes.Append(logPath);
                }
            }
            // Inserted at the front so that index 0 holds the newest entry.
            if (recentFiles.ChildNodes.Count > 0)
            {
                recentFiles.InsertBefore(recentFile, recentFiles.ChildNodes[0]);
            }
            else
            {
                recentFiles.AppendChild(recentFile);
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }
        
        public static void RemoveRecentFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if (user == null)
            {
                return;
            }
            const string attPath = "{0}/User/RecentFiles";
            var xAttPath = String.Format(attPath, Product);
            var recentFiles = _xmlDocUser.SelectSingleNode(xAttPath);
            // An absent RecentFiles element is created empty, so the save below writes it even
            // when nothing was removed.
            if (recentFiles == null)
            {
                recentFiles = _xmlDocUser.CreateNode(XmlNodeType.Element, "RecentFiles", "");
                user.AppendChild(recentFiles);
            }
            for (int i = 0; i < recentFiles.ChildNodes.Count; i++)
            {
                XmlNode node = recentFiles.ChildNodes[i];
                if (string.Equals(node.InnerText, filePath, StringComparison.CurrentCultureIgnoreCase))
                {
                    recentFiles.RemoveChild(node);
                }
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        public static void SaveSelectedDrives(IEnumerable<string> drives)
        {
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if (user == null)
            {
                return;
            }
            const string sdlxPath = "{0}/User/SelectedDrivesList";
            var sdlPath = String.Format(sdlxPath, Product);
            var selectedDrivesList = _xmlDocUser.SelectSingleNode(sdlPath);
            if(selectedDrivesList == null)
            {
                selectedDrivesList = _xmlDocUser.CreateNode(XmlNodeType.Element, "SelectedDrivesList", "");
                user.AppendChild(selectedDrivesList);
            }
            else
            {
                // An existing list is cleared so the new set replaces the previous one entirely.
                selectedDrivesList.RemoveAll();
            }
            var count = 0;
            foreach (var drive in drives)
            {
                // Element names carry the position: the first drive is stored as Drive0, the
                // second as Drive1, and so on.
                var node = _xmlDocUser.CreateNode(XmlNodeType.Element, "Drive" + count.ToString(CultureInfo.InvariantCulture), "");
                count++;
                node.InnerText = drive;
                selectedDrivesList.AppendChild(node);
            }
            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        public static List<string> GetSavedDrives()
        {
            const string sdlxPath = "{0}/User/SelectedDrivesList";
            var sdlPath = String.Format(sdlxPath, Product);
            var savedDrives = new List<string>();
            var selectedDrivesList = _xmlDocUser.SelectSingleNode(sdlPath);
            if (selectedDrivesList == null)
            {
                return savedDrives;
            }
            // Values are read in document order regardless of element names; a missing list yields
            // an empty list.
            foreach(XmlNode node in selectedDrivesList.ChildNodes)
            {
                savedDrives.Add(node.InnerText);
            }
            return savedDrives;
        }

        public static void SaveAddedDirectory(string path)
        {
            const string userPath = "{0}/User";
            var xPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(xPath);
            if (user == null)
            {
                return;
            }
            const string adlxPath = "{0}/User/AddedDirectories";
            var adlPath = String.Format(adlxPath, Product);
            var addedDirsList = _xmlDocUser.SelectSingleNode(adlPath);
            if (addedDirsList == null)
            {
                addedDirsList = _xmlDocUser.CreateNode(XmlNodeType.Element, "AddedDirectories", "");
                user.AppendChild(addedDirsList);
            }
            // Stored as the absolute path that DirectoryInfo resolves, with relative input
            // resolved against the current directory; repeated paths are appended again.
            var data = new DirectoryInfo(path);
            var node = _xmlDocUser.CreateNode(XmlNodeType.Element, "Folder", "");
            node.InnerText = data.FullName;
            addedDirsList.AppendChild(node);

            _xmlDocUser.Save(GetUserResourceFilePath(Product));
        }

        public static List<string> GetSavedDirectories()
        {
            const string userPath = "{0}/User";
            var upPath = String.Format(userPath, Product);
            var user = _xmlDocUser.SelectSingleNode(upPath);

            var savedDirectories = new List<string>();

            if (user == null)
            {
                return savedDirectories;
            }

            const string dlxPath = "{0}/User/AddedDirectories";
            var adlPath = String.Format(dlxPath, Product);
            var addedDirsList = _xmlDocUser.SelectSingleNode(adlPath);
            if (addedDirsList == null)
            {
                return savedDirectories;
            }

            // Returns element texts in document order, which is the order the folders were added.
            savedDirectories.AddRange(from XmlNode node in addedDirsList.ChildNodes select node.InnerText);

            return savedDirectories;
        }

        public static void RemoveSavedDir(string path)
        {
            try
            {
                // Constructing DirectoryInfo throws for an invalid path; such errors, like any
                // others here, are logged and nothing is saved.
                var inputDir = new DirectoryInfo(path);
                const string dlxPath = "{0}/User/AddedDirectories";
                var adlPath = String.Format(dlxPath, Product);
                var addedDirsList = _xmlDocUser.SelectSingleNode(adlPath);
                if (addedDirsList == null)
                {
                    return;
                }
                for (int i = 0; i < addedDirsList.ChildNodes.Count; i++)
                {
                    var node = addedDirsList.ChildNodes[i];
                    var dirInNodes = new DirectoryInfo(node.InnerText);
                    // Entries match when their full paths are equal ignoring case; every match is
                    // removed, with i decremented after each removal.
                    if (!CompareDirectoryInfo(dirInNodes, inputDir)) continue;
                    addedDirsList.RemoveChild(node);
                    i--;
                }
                _xmlDocUser.Save(GetUserResourceFilePath(Product));
            }
            catch (Exception e)
            {
                Log(LogType.Error, "LoadAddedDirectories Error: " + e.Message + " " + e.StackTrace);
            }
        }

        private static bool CompareDirectoryInfo(DirectoryInfo di1, DirectoryInfo di2)
        {
            try
            {
                // Both sides are normalized with GetFullPath; any exception counts as not equal.
                var fPath = Path.GetFullPath(di1.FullName);
                var sPath = Path.GetFullPath(di2.FullName);
                if(fPath.Equals(sPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Generate an XPath query to find the specified node within its document. The generated XPath
        /// incorporates element names. Attribute nodes are handled by their name, eg "/foo/bar/@baz".
        /// </summary>
        /// <param name="node">Node to generate a XPath to</param>
        /// <exception cref="ArgumentException">Thrown if the node type isn't handled</exception>
        public static string FindXPath(XmlNode node)
        {
            // Builds the path from the node upward, prefixing one segment per step; for attribute
            // baz on element bar under root foo this gives /foo/bar/@baz.
            var builder = new StringBuilder();
            while (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Attribute:
                        builder.Insert(0, "/@" + node.Name);
                        // Attributes have no parent node, so the walk continues from the owning
                        // element.
                        node = ((XmlAttribute)node).OwnerElement;
                        break;
                    case XmlNodeType.Element:
                        builder.Insert(0, "/" + node.Name);
                        node = node.ParentNode;
                        break;
                    case XmlNodeType.Document:
                        // Reaching the document node ends the walk; positions are not included, so
                        // the result selects every same-named sibling on each level.
                        return builder.ToString();
                    default:
                        throw new ArgumentException("Only elements and attributes are supported");
                }
            }
            // Reached only when the chain of parents ends without a document node, as for a
            // detached node.
            throw new ArgumentException("Node was not in a document");
        }

        /// <summary>
        /// Find index in parent element
        /// </summary>
        /// <param name="element">element to find index in parent</param>
        /// <returns>index in parent element</returns>
        private static int FindElementIndex(XmlElement element)
        {
            var parentNode = element.ParentNode;
            // The root element gets index 1, matching XPath's 1-based positions.
            if (parentNode is XmlDocument)
            {
                return 1;
            }
            var parent = (XmlElement)parentNode;
            var index = 1;
            // Counts only element siblings with the same name, e.g. the second a among the
            // children a, b, a gets index 2.
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (!(child is XmlElement) || child.Name != element.Name) continue;
                if (child == element)
                {
                    return index;
                }
                index++;
            }

            // Thrown when the element is not found among its parent's children.
            throw new ArgumentException("Couldn't find element within parent");
        }
    }
}
