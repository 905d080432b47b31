/*
 * Exposes product settings, user preferences and licensing data as static members, each backed by
 * an XmlManager resource lookup keyed by the handle in InternalProductHandle. Initialize, or
 * InitializeUpdater for the updater, has to run first. It loads the XML documents, sets the
 * handle, picks the UI language, derives AppDataPath and GlobalIniPath, starts the Logger and
 * trims the temp database folder. Most properties read a path such as Options/... and turn a
 * missing or unrecognised value into a fixed default, while the Last* setters write through
 * XmlManager.ResourceSet and then reload the documents. The remaining methods find the product's
 * native DLL by file-name convention, query its version through a wrapper from WrapperFactory, and
 * decode the stored activation key to decide which products are licensed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FileInfo = System.IO.FileInfo;
using AsyncClient;
using AsyncClient.DataTypes.Full;
using LordaRio.Protection;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.UserForms;
using ORDllWrapper;
using Logger = LordaRio.ServiceClasses.Logger;


namespace LordaRio.UI.Common
{
    /// <summary>
    /// Represents the manager which provides access to product data.
    /// </summary>
    public static class ProductManager
    {
        #region Public Static Properties

        /// <summary>
        /// When this is true before Initialize runs, Initialize replaces the handle derived from
        /// the executable with the fixed handle "pelnerix". Every later resource lookup then
        /// targets that product.
        /// </summary>
        public static bool ReturnMainForm;

        /// <summary>
        /// Gets or sets folder with application data.
        /// </summary>
        public static string AppDataPath { get; private set; }

        /// <summary>
        /// Gets path of the global ini file.
        /// </summary>
        public static string GlobalIniPath { get; private set; }

        /// <summary>
        /// Gets a value indicated that the program terminated abnormally.
        /// </summary>
        public static bool WasTerminationAbnormal { get; private set; }

        /// <summary>
        /// Gets/sets the internal handle of the product
        /// </summary>
        public static string InternalProductHandle { get; set; }

        /// <summary>
        /// Shows expiration notify
        /// </summary>
        public static bool ExpirationNotifyShown { get; set; }

        /// <summary>
        /// Some critical program error occured. User must restart application from File->Close menu item.
        /// </summary>
        public static bool CriticalErrorOccured { get; set; }

        /// <summary>
        /// Gets default short company name.
        /// </summary>
        public static string CompanyShortName
        {
            get
            {
                // There is no fallback here: a missing Common/CompanyShortName throws
                // ResourceNotExistsException. Initialize builds AppDataPath from this value, so a
                // missing tag makes Initialize fail and rethrow.
                string shortName;
                if (!ReadResource("Common/CompanyShortName", out shortName))
                {
                    throw new ResourceNotExistsException("Common/CompanyShortName tag was not found.");
                }

                return shortName;
            }
        }

        /// <summary>
        /// Gets/sets directory to use in 'Open' dialog.
        /// </summary>
        public static string LastOpenDirectory
        {
            get
            {
                // When User/LastOpenedDir cannot be read, the getter falls back to the user's
                // Personal (My Documents) folder. A resource that is present but empty is returned
                // as empty.
                string str = "";
                if (!ReadResource("User/LastOpenedDir", out str))
                {
                    str = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return str;
            }
            set
            {
                // The setter passes the bare name LastOpenedDir, while the getter reads
                // User/LastOpenedDir. The documents are reloaded straight after the write, so
                // later reads go through the reloaded XML.
                XmlManager.ResourceSet(InternalProductHandle, "LastOpenedDir", value);
                XmlManager.LoadXmlDocuments(InternalProductHandle);
            }
        }

        /// <summary>
        /// Gets/sets last opened file.
        /// </summary>
        public static string LastOpenedFile
        {
            get
            {
                string str = "";
                if (!ReadResource("User/LastOpenedFile", out str))
                {
                    str = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return str;
            }
            set
            {
                // This uses the same write-then-reload pattern as LastOpenDirectory. When the
                // resource is missing, the getter's fallback is the Personal folder path, not a
                // file name.
                XmlManager.ResourceSet(InternalProductHandle, "LastOpenedFile", value);
                XmlManager.LoadXmlDocuments(InternalProductHandle);
            }
        }

        /// <summary>
        /// Gets/sets directory. When opening a file from Start Page or Recent Files list it will be saved in this resource.
        /// </summary>
        public static string LastOpenedFileLogsDir
        {
            get
            {
                string str = "";
                if (!ReadResource("User/LastOpenedFileLogsFolder", out str))
                {
                    str = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return str;
            }
            set
            {
                // Same write-then-reload pattern. The getter reads the value back from
                // User/LastOpenedFileLogsFolder.
                XmlManager.ResourceSet(InternalProductHandle, "LastOpenedFileLogsFolder", value);
                XmlManager.LoadXmlDocuments(InternalProductHandle);
            }
        }

        /// <summary>
        /// Gets/sets directory to use in 'Save As' dialog.
        /// </summary>
        public static string LastSaveDirectory
        {
            get
            {
                string str = "";
                if (!ReadResource("User/LastSaveDir", out str))
                {
                    str = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return str;
            }
            set
            {
                // Same write-then-reload pattern. The getter reads the value back from
                // User/LastSaveDir.
                XmlManager.ResourceSet(InternalProductHandle, "LastSaveDir", value);
                XmlManager.LoadXmlDocuments(InternalProductHandle);
            }
        }

        /// <summary>
        /// Gets/sets directory to use in 'Add Folder' dialog.
        /// </summary>
        public static string LastAddedDirectory
        {
            get
            {
                string str = "";
                if (!ReadResource("User/LastAddedDirectory", out str))
                {
                    // Unlike the other Last* getters, the fallback is SpecialFolder.MyComputer.
                    // Environment.GetFolderPath returns an empty string for that folder, so a
                    // missing resource yields "" here.
                    str = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                }

                return str;
            }
            set
            {
                // Same write-then-reload pattern. The getter reads the value back from
                // User/LastAddedDirectory.
                XmlManager.ResourceSet(InternalProductHandle, "LastAddedDirectory", value);
                XmlManager.LoadXmlDocuments(InternalProductHandle);
            }
        }


        /// <summary>
        /// Gets true if main Xml documen is invalid.
        /// </summary>
        public static bool IsInvalidXml
        {
            get
            {
                string password;
                // Returns true when App/Product cannot be read at all; the value that was read is
                // discarded. The same resource supplies ProductName, which falls back to the
                // internal handle under exactly this condition.
                bool result = !ReadResource("App/Product", out password);

                return result;
            }
        }

        #region Paths

        /// <summary>
        /// Gets work directory path.
        /// </summary>
        public static string WorkDir
        {
            // Built from AppDataPath, which stays null until Initialize or InitializeUpdater has
            // run. Example: AppDataPath D:\Data\Short and ProductHandle abc give
            // D:\Data\Short\abc. The separator is a literal backslash, whereas Initialize uses
            // Path.DirectorySeparatorChar.
            get { return AppDataPath + @"\" + ProductHandle; }
        }

        /// <summary>
        /// Gets work directory path with db files.
        /// </summary>
        public static string WorkDirTempDb
        {
            // CheckTempDatabaseSize measures this folder and RemoveTempDatabase deletes it. With
            // the values from the WorkDir example it is D:\Data\Short\abc\Db.
            get { return AppDataPath + @"\" + ProductHandle + @"\Db"; }
        }

        #endregion

        # region Application Resources

        /// <summary>
        /// Gets a value indicating whether the software demonstrates in demo mode.
        /// </summary>
        public static bool IsDemo
        {
            // Every boolean option property below goes through CheckBooleanResource. A missing
            // resource, or any value other than 1, true or yes in any letter case, reads as false.
            // Each access reads the resource again; nothing is cached.
            get { return CheckBooleanResource("Options/IsDemo"); }
        }

        /// <summary>
        /// Gets a value indicating whether splash screen should be displayed.
        /// </summary>
        public static bool ShowSplashScreen
        {
            get { return CheckBooleanResource("Options/ShowSplashScreen"); }
        }

        /// <summary>
        /// Gets a value indicating whether to show version number in the application's title bar.
        /// </summary>
        public static bool ShowVersionInFormCaption
        {
            get { return CheckBooleanResource("Options/ShowVersionInFormCaption"); }
        }

        /// <summary>
        /// Gets a value indicating whether program is able to reload current file.
        /// </summary>
        public static bool CanReloadFile
        {
            get { return CheckBooleanResource("Options/CanReloadFile"); }
        }

        /// <summary>
        /// Gets a value indicating whether the software shows Diagnostics button in the About form.
        /// </summary>
        public static bool ShowDiagnosticsButtonInAboutForm
        {
            get { return CheckBooleanResource("Options/ShowDiagnosticsButtonInAboutForm"); }
        }

        /// <summary>
        /// Gets a value indicating whether the detailed build version is shown in the About form.
        /// </summary>
        public static bool ShowDetailBuildVersionInAboutForm
        {
            get { return CheckBooleanResource("Options/ShowDetailBuildVersionInAboutForm"); }
        }

        /// <summary>
        /// Gets a value indicating whether activation method label should be shown in About form.
        /// </summary>
        public static bool ShowActivationMethod
        {
            get { return CheckBooleanResource("Options/ShowActivationMethod"); }
        }

        /// <summary>
        /// Gets a value indicating whether software checks current activation to detect license changes.
        /// </summary>
        public static bool CheckActivationServerResponse
        {
            // Like the other options, this is re-read on every access, so a change written through
            // SetUserResource or ResourceSet is seen only when the XmlManager documents contain
            // it.
            get { return CheckBooleanResource("Options/CheckActivationServerResponse"); }
        }

        /// <summary>
        /// Gets a value indicating whether tech label license should be shown in Application form.
        /// </summary>
        public static bool ShowLmLabelLicense
        {
            get { return CheckBooleanResource("Options/ShowLmLabelLicense"); }
        }

        /// <summary>
        /// Gets a value indicating whether to use cmd recovery that does not save results into the source folder.
        /// </summary>
        public static bool RecoveryToSubfolderCmd
        {
            get { return CheckBooleanResource("Options/RecoveryToSubfolderCmd"); }
        }

        /// <summary>
        /// Gets a value indicating whether software checks CMD support by license version.
        /// </summary>
        public static bool CheckSupportCmdByLicenseVersion
        {
            get { return CheckBooleanResource("Options/CheckSupportCmdByLicenseVersion"); }
        }

        /// <summary>
        /// Gets a value indicating whether AutoStartCheckBox is visable at start preview
        /// </summary>
        public static bool ShowAutoStartCheckBox
        {
            get { return CheckBooleanResource("Options/ShowAutoStartCheckBox"); }
        }

        /// <summary>
        /// Gets a value indicating whether software is using custom license mode.
        /// </summary>
        public static bool UseCustomLicenseMode
        {
            get { return CheckBooleanResource("Options/UseCustomLicenseMode"); }
        }

        /// <summary>
        /// Gets a value indicating whether software could use custom state images
        /// </summary>
        public static bool UseCustomStatusImagesInList
        {
            get { return CheckBooleanResource("Options/UseCustomStatusImagesInList"); }
        }

        /// <summary>
        /// Gets a value indicating wather the "Browse" tabs has icon
        /// </summary>
        public static bool ShowBrowseTabIcon
        {
            get { return CheckBooleanResource("Options/ShowBrowseTabIcon"); }
        }

        /// <summary>
        /// Gets a value indicating wather the banner panel visible
        /// </summary>
        public static bool ShowBannerPanel
        {
            get { return CheckBooleanResource("Options/ShowBannerPanel"); }
        }

        /// <summary>
        /// Gets a value indicating wather dbname visible in the upper-left corner of the preview window
        /// </summary>
        public static bool ShowDbNameInTitle
        {
            // The property says DbName but the resource path is Options/ShowDBNameInTitle. Search
            // by the path string, not the property name, when tracing this setting in the XML.
            get { return CheckBooleanResource("Options/ShowDBNameInTitle"); }
        }

        /// <summary>
        /// Gets a value indicating wather we should show html header in server core system.
        /// </summary>
        public static bool ShowHtmlOnServerCore
        {
            get { return CheckBooleanResource("Options/ShowHtmlOnServerCore"); }
        }

        /// <summary>
        /// Gets a value indicating weather should show inaccessible message menu
        /// </summary>
        public static bool ShowIncompleteMessagesMenu
        {
            // The resource path is the singular ShowIncompleteMessageMenu, while the property name
            // uses the plural.
            get { return CheckBooleanResource("Options/ShowIncompleteMessageMenu"); }
        }

        /// <summary>
        /// Gets a value indicating weather should allow user seachr by attachments
        /// </summary>
        public static bool ShowSearchByAttachmentsMenu
        {
            // The setting is stored under Options/EnabledSearchByAttachments, not under a Show...
            // name.
            get { return CheckBooleanResource("Options/EnabledSearchByAttachments"); }
        }

        /// <summary>
        /// Gets a value indicating the state of search by attachments checkbox
        /// </summary>
        public static bool SearchByAttachmentsMenuDefaultValue
        {
            get { return CheckBooleanResource("Options/SearchByAttachmentsDefaultValue"); }
        }

        /// <summary>
        /// Gets a value indicating wheater user can switch to extended search mode
        /// </summary>
        public static bool ShowExtendedSearchMenu
        {
            get { return CheckBooleanResource("Options/EnabledExtendedSearch"); }
        }

        /// <summary>
        /// Gets a value indicating that the "New mailbox" menu item is enabled
        /// </summary>
        public static bool CreateNewMailboxEnabled
        {
            // The setting is stored under Options/CreatingMailboxes.
            get { return CheckBooleanResource("Options/CreatingMailboxes"); }
        }

        /// <summary>
        /// Gets a value indicating wheter we should show incomplete messages by default
        /// </summary>
        public static bool ShowIncompleteMessagesByDefalut
        {
            get { return CheckBooleanResource("Options/ShowIncompleteMessagesByDefault"); }
        }

        /// <summary>
        /// Product number, used for Activation purposes
        /// </summary>
        public static string ProductNumber
        {
            get
            {
                string productNumber;
                // Returns the string "0" when Options/ProductNumber is absent, so a failed lookup
                // never reaches the caller as the raw out value. A present but empty value is
                // returned as it is.
                return !ReadResource("Options/ProductNumber", out productNumber) ? "0" : productNumber;
            }
        }

        /// <summary>
        /// Gets product handle
        /// </summary>
        public static string ProductHandle
        {
            get
            {
                string handle;
                // Common/ProductHandle overrides the handle derived from the executable; when it
                // is absent, InternalProductHandle is used. WorkDir, GetAppDataFolder and
                // Logger.Initialize use this property, while the resource reads and GetLogFolder
                // use InternalProductHandle directly.
                return !ReadResource("Common/ProductHandle", out handle) ? InternalProductHandle : handle;
            }
        }

        /// <summary>
        /// Gets the products dll string to file path matching mode.
        /// </summary>
        public static DllStringsPathHelper.DllStringsPathMode DllStringsPathMode
        {
            get
            {
                string strValue;
                // A missing value is treated as "0". Mapping: "0" gives Normal, "1" gives
                // ConverOldPathToNewPath, "2" gives ConvertNewPathToOldPath. Comparison is exact,
                // so any other text such as "3" or " 1" also gives Normal.
                if (!ReadResource("Options/DllStringsPathMode", out strValue))
                {
                    strValue = "0";
                }

                if (strValue == "1")
                {
                    return DllStringsPathHelper.DllStringsPathMode.ConverOldPathToNewPath;
                }

                if (strValue == "2")
                {
                    return DllStringsPathHelper.DllStringsPathMode.ConvertNewPathToOldPath;
                }
                else
                {
                    return DllStringsPathHelper.DllStringsPathMode.Normal;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show win32 dialog openfile dialog to select pst file with password.
        /// </summary>
        public static bool RequestPstFilesPassword
        {
            get { return CheckBooleanResource("Options/RequestPstFilesPassword"); }
        }

        /// <summary>
        /// Gets a AutoUpdatesEnable value indicating whether to use software auto updates.
        /// </summary>
        public static bool AutoUpdatesEnable
        {
            get { return CheckBooleanResource("Options/AutoUpdatesEnable"); }
        }

        /// <summary>
        /// Gets a value indicating software is beta version.
        /// </summary>
        public static bool IsBetaVersion
        {
            // This flag lives in the Common section rather than Options. Apart from that it is
            // parsed like the other booleans.
            get { return CheckBooleanResource("Common/IsBeta"); }
        }

        /// <summary>
        /// Gets internal product name.
        /// </summary>
        public static string ProductName
        {
            get
            {
                string productName;
                // Falls back to InternalProductHandle when App/Product is missing, which is the
                // same condition that makes IsInvalidXml true.
                return !ReadResource("App/Product", out productName) ? InternalProductHandle : productName;
            }
        }

        /// <summary>
        /// Gets the display names of the product types.
        /// </summary>
        public static Dictionary<ProductTypeClient, string> TypeDisplayName
        {
            get
            {
                // A new dictionary is built on every access, so changes to the returned dictionary
                // are not seen by later calls. Its single entry's value comes from the
                // one-argument ReadResource, which returns the out value as XmlManager left it
                // even when the lookup fails.
                return new Dictionary<ProductTypeClient, string>
                {
                    { ProductTypeClient.ExchangeServer, ReadResource("App/Strings/ProductTypes/ExchangeServer") }
                };
            }
        }

        /// <summary>
        /// Gets beta text.
        /// </summary>
        public static string BetaText
        {
            // An empty string when App/Strings/Beta is missing, so callers can append it to a
            // caption without a null check.
            get { return ReadResourceDefault("App/Strings/Beta", string.Empty); }
        }

        /// <summary>
        /// Gets app 1.0 build version
        /// </summary>
        public static string ShortBuildVersion
        {
            get
            {
                string version = "";
                bool result = ReadResource("Common/Build", out version);
                if (!result)
                {
                    // This calls XmlManager directly rather than the ReadBuildVersion wrapper of
                    // this class, so an exception thrown there reaches the caller of this
                    // property.
                    string log = XmlManager.ReadBuildVersion();
                    if (string.IsNullOrEmpty(log))
                    {
                        return "1.0";
                    }
                    else
                    {
                        string[] subList = log.Split(new char[] { '.' });
                        if (subList.Length >= 2)
                        {
                            return subList[0] + "." + subList[1];
                        }
                        else
                        {
                            return "1.0";
                        }
                    }
                }

                return version;
            }
        }

        /// <summary>
        /// Gets site Url.
        /// </summary>
        public static string SiteUrl
        {
            // The link and e-mail properties use the one-argument ReadResource. It ignores the
            // success flag and returns the out value as XmlManager set it on failure.
            get { return ReadResource("App/Links/SiteUrl"); }
        }

        /// <summary>
        /// Gets NdrUrl.
        /// </summary>
        public static string NdrUrl
        {
            get { return ReadResource("App/Links/NdrUrl"); }
        }

        /// <summary>
        /// Gets order Url.
        /// </summary>
        public static string OrderUrl
        {
            get { return ReadResource("App/Links/OrderUrl"); }
        }

        /// <summary>
        /// Gets product Url.
        /// </summary>
        public static string ProductUrl
        {
            get { return ReadResource("App/Links/ProductUrl"); }
        }

        /// <summary>
        /// Gets product support Url.
        /// </summary>
        public static string SupportUrl
        {
            get { return ReadResource("App/Links/SupportUrl"); }
        }

        /// <summary>
        /// Gets product support e-mail.
        /// </summary>
        public static string SupportEmail
        {
            get { return ReadResource("App/Links/SupportEmail"); }
        }

        /// <summary>
        /// Getw a EnableO365Connection value indicating whether to show the "O365 mailbox connection" menu item.
        /// </summary>
        public static bool EnableO365Connection
        {
            get { return CheckBooleanResource("Options/EnableO365Connection"); }
        }

        /// <summary>
        /// Gets value indicating whether we show vendor website in About menu or not
        /// </summary>
        public static bool ShowVendorLinkInAbout
        {
            get { return CheckBooleanResource("Options/ShowVendorLinkInAbout"); }
        }

        #endregion

        #endregion

        /// <summary>
        /// A missing resource is false. Otherwise the string is passed to
        /// ConvertResourceStringToBoolean, so a present but unrecognised value is also false.
        /// </summary>
        public static bool CheckBooleanResource(string resourcePath)
        {
            string resourceStr;
            if (!ReadResource(resourcePath, out resourceStr))
            {
                return false;
            }

            return ConvertResourceStringToBoolean(resourceStr);
        }

        public static bool ConvertResourceStringToBoolean(string res)
        {
            // Null or empty is false. The string is lowercased with the invariant culture and must
            // then be exactly "1", "true" or "yes". "TRUE" and "Yes" give true; "on", "0" or " 1"
            // give false, because the value is not trimmed.
            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            res = res.ToLower(CultureInfo.InvariantCulture);
            if (res == "1" || res == "true" || res == "yes")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only checks that the resource exists; the value is read and thrown away. Initialize uses
        /// it to tell a NormalTermination that was never written apart from one set to a false
        /// value.
        /// </summary>
        public static bool ResourceExists(string resourcePath)
        {
            string resourceStr;
            return ReadResource(resourcePath, out resourceStr);
        }

        public static void Initialize(string executable)
        {
            // Order matters here. XmlManager must be initialized before any resource read.
            // InternalProductHandle must be set before the one-argument ReadResource overloads are
            // used, because they pass it as the product.
            try
            {
                XmlManager.Initialize(executable);

                // The handle comes from the executable path via CommonUtils. Every later step of
                // Initialize reads resources under it.
                InternalProductHandle = CommonUtils.GetProductFromExe(executable);

                if (ReturnMainForm == true)
                {
                    InternalProductHandle = "pelnerix";
                }

                // If resource NormalTermination equal 0, then terminated was abnormal
                if (ResourceExists("User/NormalTermination"))
                {
                    // A stored "0", or any value other than 1, true or yes, marks the previous run
                    // as abnormal; WriteTerminationInfo writes "1" or "0" here. When the resource
                    // has never been written, as on a first start, the previous run counts as
                    // normal.
                    WasTerminationAbnormal = !CheckBooleanResource("User/NormalTermination");
                }
                else
                {
                    WasTerminationAbnormal = false;
                }

                // This per-session flag is cleared on every initialization.
                ExpirationNotifyShown = false;

                // Detect available localization languages ...
                DetectLocalizationLanguages();
                // ... and set current language

                string lang;
                // The saved User/Language wins; without it, the two-letter code of the thread
                // culture is tried. Example: with no saved language and culture de-DE, "de" is
                // tried. If "de" is in Languages it becomes current; if not, the current
                // XmlManager language is kept when it is listed, and only otherwise is the first
                // detected language chosen. With an empty list nothing changes.
                if (!ReadResource("User/Language", out lang))
                {
                    lang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                }

                if (ContainsLanguage(lang))
                {
                    XmlManager.CurrentLanguage = lang;
                }
                else if (!ContainsLanguage(XmlManager.CurrentLanguage) && Languages.Count > 0)
                {
                    XmlManager.CurrentLanguage = Languages[0].Abbreviation;
                }

                // CompanyShortName throws when its resource is missing, and the catch below
                // handles that. AppDataPath has to be set before CheckTempDatabaseSize runs,
                // because its WorkDirTempDb path is built from it.
                AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + CompanyShortName;
                GlobalIniPath = AppDataPath + Path.DirectorySeparatorChar + "global.ini";

                // The Logger is set up with ProductHandle, which may be the Common/ProductHandle
                // override, together with the company short name.
                Logger.Initialize(ProductHandle, CompanyShortName);
                Logger.Log(LogType.Info, "Log initialized", false);

                // Logger.CheckLogSize is skipped when the previous run ended abnormally.
                if (!WasTerminationAbnormal)
                {
                    Logger.CheckLogSize();
                }

                // Deletes the temp database folder when it exceeds
                // Options/MaximumTempDatabaseFolderSize. Errors inside that method are logged and
                // swallowed, so they cannot abort initialization.
                CheckTempDatabaseSize();

                // Load external resources ...
                Images.Initialize();
            }
            // ... if some error occurs - set resources to NULL
            catch (Exception ex)
            {
                // On any failure the handle is reset to null and the exception and its inner
                // exception are logged. The bare throw then rethrows the original exception with
                // its stack trace unchanged.
                InternalProductHandle = null;
                Logger.Log(LogType.Error, string.Format("ProductManager initialization failed. {0}; {1}", ex.Message, ex.StackTrace), false);
                if (ex.InnerException != null)
                {
                    Logger.Log(LogType.Error, string.Format("InnerException:  {0};\nType: {1}", ex.InnerException.Message, ex.InnerException.GetType()), false);
                }
                else
                {
                    Logger.Log(LogType.Error, string.Format("InnerException is null"), false);
                }

                throw;
            }
        }

        /// <summary>
        /// This is the updater's version of Initialize. XmlManager is set up from the main and
        /// update paths, and the handle is taken as given. The language and path steps match
        /// Initialize. It does not look at termination state, log size or the temp database.
        /// </summary>
        public static void InitializeUpdater(string mainPath, string updatePath, string product)
        {
            try
            {
                XmlManager.InitializeUpdater(mainPath, updatePath, product);

                InternalProductHandle = product;

                ExpirationNotifyShown = false;

                // Detect available localization languages ...
                DetectLocalizationLanguages();
                // ... and set current language

                string lang;
                if (!ReadResource("User/Language", out lang))
                {
                    lang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                }

                if (ContainsLanguage(lang))
                {
                    XmlManager.CurrentLanguage = lang;
                }
                else if (!ContainsLanguage(XmlManager.CurrentLanguage) && Languages.Count > 0)
                {
                    XmlManager.CurrentLanguage = Languages[0].Abbreviation;
                }

                AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + CompanyShortName;
                GlobalIniPath = AppDataPath + Path.DirectorySeparatorChar + "global.ini";

                // The updater flag is set before Logger.Initialize so that it is already in effect
                // when the log is set up.
                Logger.UseUpdaterLog = true;
                Logger.Initialize(ProductHandle, CompanyShortName);
                Logger.Log(LogType.Info, "Updater log initialized.", false);
            }
            // ... if some error occurs - set resources to NULL
            catch (Exception ex)
            {
                // Failure handling matches Initialize, except that the inner exception's type is
                // not logged.
                InternalProductHandle = null;
                Logger.Log(LogType.Error, string.Format("ProductManager initialization failed. {0}; {1}", ex.Message, ex.StackTrace), false);
                if (ex.InnerException != null)
                {
                    Logger.Log(LogType.Error, string.Format("InnerException:  {0};", ex.InnerException.Message), false);
                }
                else
                {
                    Logger.Log(LogType.Error, string.Format("InnerException is null"), false);
                }

                throw;
            }
        }

        private static void DetectLocalizationLanguages()
        {
            // Languages are appended rather than replaced, so a second call to Initialize or
            // InitializeUpdater adds the same entries again. A null list from XmlManager leaves
            // Languages unchanged.
            List<Language> languages = XmlManager.GetLocalizationLanguages();
            if (languages != null)
            {
                Languages.AddRange(languages);
            }
        }

        private static bool ContainsLanguage(string lng)
        {
            // A linear scan with an exact, case-sensitive comparison on Abbreviation, so "DE" does
            // not match "de".
            foreach (Language l in Languages)
            {
                if (l.Abbreviation == lng)
                {
                    return true;
                }
            }

            return false;
        }

        public static string GetTempPath()
        {
            // Returns ApplicationData plus CompanyShortName, ending in a backslash, and creates
            // the folder first. Example: D:\Data gives D:\Data\Short\. Directory.CreateDirectory
            // does nothing when the folder exists and creates any missing parents. Unlike
            // GetAppDataFolder, the path is not specific to a product.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (folder.EndsWith("\\") == false)
            {
                folder += "\\";
            }

            folder += CompanyShortName;
            Directory.CreateDirectory(folder);
            if (folder.EndsWith("\\") == false)
            {
                folder += "\\";
            }

            return folder;
        }

        public static string GetLogFolder()
        {
            // This passes InternalProductHandle, not the ProductHandle property, so a
            // Common/ProductHandle override does not change the folder it asks the Logger for.
            return Logger.GetLogFolder(ProductManager.InternalProductHandle, ProductManager.CompanyShortName);
        }

        public static string GetAppDataFolder()
        {
            // Built like GetTempPath, with the ProductHandle segment added and no trailing
            // separator. Example: D:\Data gives D:\Data\Short\abc, which is created if missing. It
            // names the same folder as WorkDir but starts from ApplicationData directly, so it
            // does not need AppDataPath to have been set.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (folder.EndsWith("\\") == false)
            {
                folder += "\\";
            }

            folder += CompanyShortName;
            if (folder.EndsWith("\\") == false)
            {
                folder += "\\";
            }

            folder += ProductHandle;
            Directory.CreateDirectory(folder);

            return folder;
        }

        public static bool ReadResource(string product, string resource, out string result)
        {
            // Every resource read in this class ends up here. The bool tells whether XmlManager
            // found the resource.
            return XmlManager.Resource(product, resource, out result);
        }

        public static bool ReadResource(string resource, out string result)
        {
            // Resolves against the handle set at call time, which is null before Initialize and
            // after a failed initialization.
            return ReadResource(InternalProductHandle, resource, out result);
        }

        public static string ReadResourceDefault(string resource, string defaultValue)
        {
            string value;
            bool result = ReadResource(InternalProductHandle, resource, out value);
            // defaultValue is returned only when the lookup fails. A resource that was found but
            // is empty is returned as empty.
            return result ? value : defaultValue;
        }

        public static string ReadResourceDefault(string product, string resource, string defaultValue)
        {
            string value;
            bool result = ReadResource(product, resource, out value);
            return result ? value : defaultValue;
        }

        public static string ReadResource(string resourcePath)
        {
            // The success flag is ignored and the out value is returned unchanged.
            // GetLicensedProductsText compares this result with "[NORESOURCE]" to detect a missing
            // text.
            string resource;
            ReadResource(InternalProductHandle, resourcePath, out resource);
            return resource;
        }

        public static string ReadBuildVersion()
        {
            // Any exception from XmlManager.ReadBuildVersion is swallowed and turned into an empty
            // string.
            try
            {
                return XmlManager.ReadBuildVersion();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes information to application settings file about program termination.
        /// </summary>
        /// <param name="terminatedNormally">True if program was terminated in a normal mode</param>
        public static void WriteTerminationInfo(bool terminatedNormally)
        {
            // Writes "1" or "0" to NormalTermination; Initialize reads it back as
            // User/NormalTermination on the next start to set WasTerminationAbnormal. Only the
            // normal path writes a log line.
            if (terminatedNormally)
            {
                Logger.Log(LogType.Info, "Closing program...", false);
                XmlManager.ResourceSet(InternalProductHandle, "NormalTermination", "1");
            }
            else
            {
                XmlManager.ResourceSet(InternalProductHandle, "NormalTermination", "0");
            }
        }

        public static string GetDllName(string handle, string dirName = "")
        {
            // Probes the product folder, or dirName when given, by switching the process-wide
            // current directory and testing relative names in this order: handle plus df.dll,
            // dd.dll, dll.dll, then demo.dll. Example: for handle abc, abcdf.dll wins over
            // abcdll.dll when both exist. The result is a bare file name rather than a full path,
            // and "" means nothing was found.
            string currentDir = System.Environment.CurrentDirectory;
            System.Environment.CurrentDirectory = string.IsNullOrEmpty(dirName) ? XmlManager.ProductPath(handle) : dirName;
            string fullDllName = handle + "dll.dll";
            string fullDemoDllName = handle + "demo.dll";
            string fullWDllName = handle + "df.dll";
            string fullODllName = handle + "dd.dll";
            try
            {
                if (System.IO.File.Exists(fullWDllName))
                {
                    return fullWDllName;
                }

                if (System.IO.File.Exists(fullODllName))
                {
                    return fullODllName;
                }

                if (System.IO.File.Exists(fullDllName))
                {
                    return fullDllName;
                }

                if (System.IO.File.Exists(fullDemoDllName))
                {
                    return fullDemoDllName;
                }

                return "";
            }
            finally
            {
                // The finally restores the previous current directory on every return path.
                // Because the current directory belongs to the whole process, other threads see
                // the change while the probe runs.
                System.Environment.CurrentDirectory = currentDir;
            }
        }

        public static string GetDllName()
        {
            // Probes with the internal handle in that handle's XmlManager product path.
            return GetDllName(ProductManager.InternalProductHandle);
        }

        public static int GetDllVersion(string product)
        {
            // Returns the version the wrapper reports for the product DLL, or -1 when no DLL is
            // found or the wrapper call fails; 0 is a valid result. The wrapper is chosen by
            // InternalProductHandle.
            Logger.Log(LogType.Info, "GetDllVersion started", false);
            WrapperFactory factory = new WrapperFactory();
            ORWrapperBase wrapper = factory.GetWrapper(ProductManager.InternalProductHandle);
            int dllVersion = 0;
            // The current directory is set to the product path so that File.Exists and the wrapper
            // resolve the relative name from GetDllName there. The directory stays set after this
            // method returns.
            System.Environment.CurrentDirectory = XmlManager.ProductPath(ProductManager.InternalProductHandle);

            var fullDllName = GetDllName();

            bool res = false;
            if (File.Exists(fullDllName))
            {
                Logger.Log(LogType.Info, fullDllName + " found", false);
                res = wrapper.GetDllVersion(out dllVersion, fullDllName);
            }
            else
            {
                Logger.Log(LogType.Warning, "[ERROR] No DLL found", false);
            }

            // When no DLL was found, dllVersion still holds its initial 0 at this point.
            Logger.Log(LogType.Info, "Dll Version Result:" + dllVersion.ToString(CultureInfo.InvariantCulture), false);

            if (res == true)
            {
                return dllVersion;
            }

            Logger.Log(LogType.Error, "GetDllVersion failed", false);

            return -1; //wrapper failed
        }

        public static LicenseVersion GetDllLicenseVersion(IKey key = null)
        {
            // Maps the DLL version to a license level: version 0 gives DemoVersion, any other
            // version gives EnterpriseVersion. A failed wrapper call also gives DemoVersion. The
            // bare file name from GetDllName goes to the wrapper without a File.Exists check.
            Logger.Log(LogType.Info, "Getting dll license version...", false);
            WrapperFactory factory = new WrapperFactory();
            ORWrapperBase wrapper = factory.GetWrapper(ProductManager.InternalProductHandle);
            int dllVersion;
            var dllNameFull = ProductManager.GetDllName();
            Logger.Log(LogType.Info, string.Format("dllname=[{0}]", dllNameFull), false);
            bool res = wrapper.GetDllVersion(out dllVersion, dllNameFull);
            if (res)
            {
                Logger.Log(LogType.Info, string.Format("Success. dllVersion={0}", dllVersion), false);
                // A successful call that reports version 0 is treated the same as a failure.
                if (dllVersion == 0)
                {
                    return LicenseVersion.DemoVersion;
                }
                else
                {
                    return LicenseVersion.EnterpriseVersion;
                }
            }

            Logger.Log(LogType.Error, "GetDllVersion failed", false);
            return LicenseVersion.DemoVersion;
        }

        /// <summary>
        /// Wrapper-independent method getting product version
        /// </summary>
        /// <param name="dllVersion">Received dll version</param>
        /// <param name="product">Product handle</param>
        /// <param name="wrapper">Wrapper used to query the dll</param>
        /// <returns>True if the version was received</returns>
        public static bool GetProductVersion(out int dllVersion, string product, ORWrapperBase wrapper)
        {
            // Switches the current directory to the given product's folder for the wrapper call,
            // then restores it. Unlike GetDllVersion, the product and the wrapper both come from
            // the caller.
            var currentDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = XmlManager.ProductPath(product);
            var dllNameFull = GetDllName(product);
            bool res = wrapper.GetDllVersion(out dllVersion, dllNameFull);
            Environment.CurrentDirectory = currentDir;
            return res;
        }

        /// <summary>
        /// Gets a value indicating whether clock was not violated
        /// </summary>
        /// <returns>Time</returns>
        public static DateTime GetDateTime()
        {
            // Starts from local time plus six hours. If User/Activation/SystemConfigurationMode
            // exists, it is parsed as a tick count, shifted by the same six hours, and returned
            // instead when it is later. Example: a stored value two hours ahead of now yields now
            // plus eight hours; a stored value behind now leaves now plus six. long.Parse throws
            // on non-numeric text, and a tick count outside the DateTime range makes the
            // constructor throw.
            DateTime curTime = DateTime.Now;
            curTime = curTime.AddHours(+6);

            string configurationModeStr;
            bool res = ReadResource("User/Activation/SystemConfigurationMode", out configurationModeStr);
            if (res)
            {
                long configurationModeInt = long.Parse(configurationModeStr);
                DateTime configurationMode = new DateTime(configurationModeInt);
                configurationMode = configurationMode.AddHours(6);
                if (configurationMode > curTime)
                {
                    curTime = configurationMode;
                }
            }

            return curTime;
        }

        public static void LogFileDate(string filePath)
        {
            try
            {
                // date must be assigned before it can be passed by ref; if the timestamp read
                // fails, it is simply overwritten by the creation time below.
                DateTime date = DateTime.Now;
                string error = "";
                bool result = CommonUtils.RetrieveLinkerTimestamp(filePath, ref date, ref error);
                Logger.Log(LogType.Info, "File: " + filePath, false);
                if (result)
                {
                    // The build date comes from CommonUtils.RetrieveLinkerTimestamp and is logged
                    // in yyyyMMdd form.
                    Logger.Log(LogType.Info, "BUILD Date: " + date.ToString("yyyyMMdd"), false);
                }
                else
                {
                    Logger.Log(LogType.Error, "BUILD Date ERROR: " + error, false);
                }

                // The creation time is logged separately from the build date. Any exception, such
                // as a missing file, is caught below and logged, not rethrown.
                FileInfo fileInfo = new FileInfo(filePath);
                date = fileInfo.CreationTime;
                string creationDate = date.ToString(CultureInfo.InvariantCulture);
                Logger.Log(LogType.Info, "CreationTime: " + creationDate, false);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "LogFileDate ERROR:" + ex.Message, false);
            }
        }

        private static string GetInvalidSignMessage(string currentLanguage)
        {
            // Picks a fixed message by two-letter language code. Any code not listed, including
            // null, falls to the default branch, which has the same English text as "en".
            switch (currentLanguage)
            {
                case "en":
                    return "The program was unable to load required XML data. \nPlease contact our support team.";
                case "de":
                    return "Konfigurations-Datei ist beschädigt. Bitte installieren Sie die Software. \nWenn das Problem weiterhin besteht, kontaktieren Sie bitte unser Support-Team.";
                case "fr":
                    return "Le fichier de configuration est cassé. S'il vous plaît réinstaller le logiciel. \nSi le problème persiste, s'il vous plaît, contactez notre équipe d'assistance.";
                case "it":
                    return "File di configurazione è rotto. Si prega di reinstallare il software. \nSe il problema persiste, si prega di contattare il nostro team di supporto.";
                case "es":
                    return "El archivo de configuración se ha roto. Por favor, vuelva a instalar el software. \nSi el problema persiste, por favor, póngase en contacto con nuestro equipo de soporte.";
                case "pt":
                    return "Arquivo de configuração está quebrado. Por favor, reinstale o software. \nSe o problema persistir, por favor, entre em contato com nossa equipe de suporte.";
                case "cn":
                    return "配置文件被打破了。请重新安装软件。 \n如果问题仍然存在，请联系我们的支持团队。";
                default:
                    return "The program was unable to load required XML data. \nPlease contact our support team.";
            }
        }

        public static void LogLicenseInfo(IKey keyWorker)
        {
            // Logs one line listing every handle whose day count is non-zero, then one line per
            // such product with its remaining days. Each loop indexes the other array with its own
            // index, so ProductHandles and ProductDays are expected to be parallel and of equal
            // length.
            string str = "Licensed products: ";

            if (keyWorker.ProductHandles != null)
            {
                for (int i = 0; i < keyWorker.ProductHandles.Length; i++)
                {
                    if (keyWorker.ProductDays[i] != 0)
                    {
                        str += keyWorker.ProductHandles[i] + "; ";
                    }
                }
            }

            Logger.Log(LogType.Info, str, false);

            if (keyWorker.ProductDays != null)
            {
                for (int i = 0; i < keyWorker.ProductDays.Length; i++)
                {
                    if (keyWorker.ProductDays[i] != 0)
                    {
                        str = "Product \"" + keyWorker.ProductHandles[i] + "\": " + keyWorker.ProductDays[i].ToString(CultureInfo.InvariantCulture) + " day(s) remaining";
                        Logger.Log(LogType.Info, str, false);
                    }
                }
            }
        }

        public static void LoadXmlDocuments()
        {
            // Reloads the XML documents for the current internal handle; the Last* property
            // setters call the same XmlManager method after each write.
            XmlManager.LoadXmlDocuments(InternalProductHandle);
        }

        public static void LoadXmlDocuments(string product)
        {
            XmlManager.LoadXmlDocuments(product);
        }

        public static string ProductPath(string product)
        {
            // GetDllName probes this folder when no dirName is given.
            return XmlManager.ProductPath(product);
        }

        public static string ProductPath()
        {
            return XmlManager.ProductPath(InternalProductHandle);
        }

        public static List<XmlManager.RecentFile> GetRecentFileList()
        {
            return XmlManager.GetRecentFileList();
        }

        /// <summary>
        /// Changes value of the user's resource.
        /// </summary>
        /// <param name="product">Product to work with</param>
        /// <param name="resource">Resource name</param>
        /// <param name="value">Resource value</param>
        public static void SetUserResource(string product, string resource, string value)
        {
            // Writes through XmlManager without the reload step that the Last* property setters
            // perform.
            XmlManager.ResourceSet(product, resource, value);
        }

        /// <summary>
        /// Changes value of the user's resource.
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <param name="value">Resource value</param>
        public static void SetUserResource(string resource, string value)
        {
            XmlManager.ResourceSet(InternalProductHandle, resource, value);
        }

        /// <summary>
        /// Shows form with the error message ob sign's error
        /// </summary>
        public static void ShowOkForm(string text, string caption, System.Drawing.Icon captionIcon, System.Drawing.Icon bodyIcon, string link = "", Form owner = null)
        {
            // The dialog is described as a UserForm with a message label, a second label for the
            // link (empty by default) and an OK button marked as the default button.
            UserForm okForm = new UserForm
            {
                Controls = new List<AsyncClient.DataTypes.Full.Control>
                {
                    new AsyncClient.DataTypes.Full.Control
                    {
                        Type = AsyncClient.DataTypes.Enums.ControlType.Label,
                        Text = text
                    },
                    new AsyncClient.DataTypes.Full.Control
                    {
                        Type = AsyncClient.DataTypes.Enums.ControlType.Label,
                        Text = link
                    },
                    new AsyncClient.DataTypes.Full.Control
                    {
                        Type = AsyncClient.DataTypes.Enums.ControlType.Button,
                        Text = Dialogs.Ok,
                        DefaultButton = true
                    }
                }
            };

            UGHyperLinkForm form = new UGHyperLinkForm(okForm, captionIcon, caption, false, bodyIcon);
            // Pointing CancelButton at the OK button makes Escape close the dialog the same way as
            // OK.
            form.CancelButton = form.okButton;
            // Without an owner, the dialog is centered on the screen. With one, StartPosition is
            // left as the form sets it and the owner is passed to ShowDialog. Both paths block
            // until the dialog closes.
            if (owner == null)
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ShowDialog();
            }
            else
            {
                form.ShowDialog(owner);
            }
        }

        public static long MaximumTempDatabaseFolderSize
        {
            get
            {
                // The limit is in megabytes, and CheckTempDatabaseSize compares it with the folder
                // size divided by 1024 twice. A missing, empty or "0" value gives 0, which
                // disables the check. Non-numeric text such as "abc", or a number beyond int
                // range, also gives 0, because TryParse then leaves intSize at 0. The value 500 is
                // returned only if reading the resource throws.
                try
                {
                    string strSize = ReadResourceDefault("Options/MaximumTempDatabaseFolderSize", "0");
                    if (string.IsNullOrEmpty(strSize) || strSize == "0")
                    {
                        return 0;
                    }

                    int intSize;
                    int.TryParse(strSize, out intSize);
                    return intSize;
                }
                catch
                {
                    return 500;
                }
            }
        }

        public static void CheckTempDatabaseSize()
        {
            // Does nothing when the limit is 0 or negative or the folder is missing. Otherwise it
            // sums the files in the folder and all subfolders and deletes the whole folder when
            // the size in whole megabytes exceeds the limit. Example with limit 500: 524,288,000
            // bytes is 500 MB and is kept; 525,336,576 bytes is 501 MB and is removed. Any
            // exception is logged and swallowed.
            try
            {
                long maximumFolderSize = MaximumTempDatabaseFolderSize;
                if (maximumFolderSize <= 0)
                {
                    return;
                }

                if (!Directory.Exists(WorkDirTempDb))
                {
                    return;
                }

                string[] fileNames = Directory.GetFiles(WorkDirTempDb, "*.*", SearchOption.AllDirectories);
                long size = Logger.GetFilesSize(fileNames, true);
                long mbSize = size / 1024 / 1024;
                if (mbSize > maximumFolderSize)
                {
                    RemoveTempDatabase();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "CheckTempDatabaseSize error: " + exc.Message + " " + exc.StackTrace, false);
            }
        }

        public static void RemoveTempDatabase()
        {
            // Recursively deletes the temp database folder; a missing folder is a no-op. A failure
            // such as a locked file is logged, not thrown, and files already deleted before the
            // failure stay deleted.
            try
            {
                if (!Directory.Exists(WorkDirTempDb))
                {
                    return;
                }

                Directory.Delete(WorkDirTempDb, true);
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "RemoveTempDatabase error: " + exc.Message + " " + exc.StackTrace, false);
            }
        }

        public static void RemoveLogAndTempDatabase()
        {
            // Logs are removed first, then the temp database. If Logger.RemoveLogs throws, the
            // catch logs it and the database removal is skipped.
            try
            {
                Logger.RemoveLogs();
                RemoveTempDatabase();
            }
            catch (Exception exc)
            {
                Logger.Log(LogType.Error, "RemoveLogAndTempDatabase error: " + exc.Message + " " + exc.StackTrace, false);
            }
        }

        /// <summary>
        /// Checks if program used in license mode and parent product is licensed.
        /// </summary>
        /// <param name="handle">Product handle</param>
        /// <returns>True if the product is licensed</returns>
        public static bool IsLicensedProduct(string handle)
        {
            // In custom license mode the answer comes only from CommonUtils.CheckCustomLicense on
            // the file named by Options/LicensingFileName. The handle argument is not used in this
            // branch.
            if (UseCustomLicenseMode)
            {
                string licensingFileName = ProductManager.ReadResourceDefault("Options/LicensingFileName", "");
                CustomLicenseCheckResults CheckResults = CommonUtils.CheckCustomLicense(licensingFileName);
                return CheckResults.IsLicenseValid;
            }

            var keyWorker = CommonUtils.GetKeyWorker();
            // Otherwise the stored activation key is decrypted for this machine and checked for
            // the given handle at the current time. CheckKeyBytes fills productsCodes, 128 slots,
            // and the loop treats a positive value at index i as product code i being granted.
            var keyRes = keyWorker.DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault("User/Activation/Key", ""));
            int[] productsCodes = new int[128];
            string licenseMessage = "";
            keyWorker.CheckKeyBytes(handle, keyRes, DateTime.Now, ref productsCodes, ref licenseMessage);
            for (int i = 0; i < productsCodes.Length; i++)
            {
                if (productsCodes[i] <= 0)
                {
                    continue;
                }

                // Each granted code is turned into a product handle. That handle's
                // Options/LicensedProducts/<handle>/handles resource lists the handles it covers,
                // separated by semicolons. Example: "abc;Def" makes IsLicensedProduct("DEF") true,
                // because the comparison ignores case. Entries are not trimmed, so "abc; def" does
                // not match "def".
                var productHandle = keyWorker.ProductCodeToString(i);
                string handles = ProductManager.ReadResourceDefault(string.Format("Options/LicensedProducts/{0}/handles", productHandle), "");
                if (!string.IsNullOrEmpty(handles))
                {
                    string[] handlesArray = handles.Split(new char[] { ';' });
                    foreach (string h in handlesArray)
                    {
                        if (string.Equals(h, handle, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }

            // Reached when no granted product code lists the handle.
            return false;
        }

        public static string GetLicensedProductsText()
        {
            var keyWorker = CommonUtils.GetKeyWorker();
            var keyRes = keyWorker.DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault("User/Activation/Key", ""));
            // Returns "" when decryption yields null or empty, before any key check.
            if (string.IsNullOrEmpty(keyRes))
            {
                return "";
            }

            int[] productsCodes = new int[128];
            string licenseMessage = "";
            // The key is checked against the fixed handle "pelnerix". For each granted code with a
            // non-empty handle, its LicenseText resource is appended, unless it equals
            // "[NORESOURCE]".
            keyWorker.CheckKeyBytes("pelnerix", keyRes, DateTime.Now, ref productsCodes, ref licenseMessage);
            string res = "";
            for (int i = 0; i < productsCodes.Length; i++)
            {
                if (productsCodes[i] <= 0)
                {
                    continue;
                }

                var productHandle = keyWorker.ProductCodeToString(i);
                if (!string.IsNullOrEmpty(productHandle))
                {
                    var licenseText = ProductManager.ReadResource(string.Format("Options/LicensedProducts/{0}/LicenseText", productHandle));
                    if (!licenseText.Equals("[NORESOURCE]"))
                    {
                        res += licenseText;
                    }
                }
            }

            // The combined text is split into lines on "\n", empty lines are dropped, repeats are
            // removed and the rest is joined with Environment.NewLine. Example: texts "A\nB\n" and
            // "B\nC\n" combine to A, B, B, C and come out as A, B, C on separate lines.
            string[] texts = res.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            res = string.Join(Environment.NewLine, RemoveDuplicatesFromTextArray(texts));
            return res;
        }

        private static string[] RemoveDuplicatesFromTextArray(string[] textArray)
        {
            // Keeps the first occurrence of each string in its original order. Matching is exact
            // and case-sensitive, and because List.Contains scans the list, the cost grows with
            // the square of the count.
            var list = new List<string>();
            foreach (string s in textArray)
            {
                if (!list.Contains(s))
                {
                    list.Add(s);
                }
            }

            return list.ToArray();
        }

        #region Public Static Fields

        /// <summary>
        /// DetectLocalizationLanguages fills this list during initialization and ContainsLanguage
        /// reads it. readonly fixes only the list reference, not its contents, so any caller can
        /// add or remove entries.
        /// </summary>
        public static readonly List<Language> Languages = new List<Language>(); // available languages

        #endregion

        #region Public Types

        /// <summary>
        /// Represents a language resources of the product.
        /// </summary>
        public struct Language
        {
            #region Public Fields

            /// <summary>
            /// Language abbreviation code. Example: "en", "de".
            /// </summary>
            public string Abbreviation;

            /// <summary>
            /// Language name. Example: "English", "Deutsch".
            /// </summary>
            public string Name;

            /// <summary>
            /// Language description. Example: "English (United States)".
            /// </summary>
            public string Desc;

            #endregion
        }

        #endregion
    }
}
