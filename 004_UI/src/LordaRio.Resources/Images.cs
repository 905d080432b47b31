/*
 * Supplies the UI's icons and images by loading each one from an embedded resource in a separately
 * shipped assembly file and caching it in a static field on first use. A public property asks
 * GetIcon or GetBitmap for its XmlPaths entry. GetImageResourceName turns that configuration path,
 * the file name stored there and the configured RootPath into a manifest resource name, and the
 * stream for that name becomes the Icon or Bitmap. _iconsAssembly is loaded once and shared by all
 * loaders, and _isFileMissing is raised by any lookup that finds no resource. Initialize reads all
 * public properties up front and reports that flag to the user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;

using LordaRio.UI.Common;
using LordaRio.ServiceClasses;

namespace LordaRio.Resources
{
  public static class Images
  {
    #region Private Members

    /// <summary>
    /// The node whose RootPath attribute gives the resource folder prefix. This text is also
    /// stripped from each XmlPaths entry to get the folder below it.
    /// </summary>
    private const string IconsNodePath = "Options/Customization/Icons";
    /// <summary>
    /// A relative file name, so File.Exists and Assembly.LoadFrom resolve it against the process's
    /// current directory.
    /// </summary>
    private const string IconsAssemblyName = "resources.dll";
    private const string IconsNamespace = "LordaRio.Icons";

    /// <summary>
    /// Set by GetBitmap and GetIcon when a resource name has no manifest stream. Nothing in this
    /// class clears it, so once set it stays set for the process.
    /// </summary>
    private static bool _isFileMissing = false;
    /// <summary>
    /// The size requested for the three checkbox icons. GetIcon passes it to the Icon constructor,
    /// which picks the closest image in the .ico.
    /// </summary>
    private static readonly Size _checkboxSize = new Size(16, 16);

    /// <summary>
    /// Loaded by the first GetIcon or GetBitmap call outside design mode and reused afterwards.
    /// While the file is absent it stays null, and every load repeats the File.Exists check.
    /// </summary>
    private static Assembly _iconsAssembly = null;

    #region Buttons

    /// <summary>
    /// Backing caches for the public properties; null means the item has not been loaded yet.
    /// </summary>
    private static Icon _attachToMailbox = null;
    private static Icon _cancelExportExchange = null;
    private static Icon _cancelExportExchangeOriginal = null;
    private static Icon _cancelExportPst = null;
    private static Icon _cancelOpenFile = null;
    private static Icon _cancelSearch = null;

    private static Image _collapse = null;
    private static Image _firstPage = null;
    private static Image _lastPage = null;
    private static Image _nextPage = null;
    private static Image _previousPage = null;

    private static Image _expand = null;
    private static Icon _exportExchange = null;
    private static Icon _exportExchangeOriginal = null;
    private static Icon _exportPst = null;
    private static Image _list = null;
    private static Icon _openFile = null;
    private static Image _refresh = null;
    private static Icon _search = null;
    private static Image _searchMouseEnter = null;
    private static Image _searchNormal = null;
    private static Image _searchActivate = null;
    private static Icon _sqlOn = null;
    private static Icon _sqlOff = null;

    #endregion

    #region Common

    private static Image _browseTab = null;
    private static Icon _crossBlack = null;
    private static Icon _crossBlack8 = null;
    private static Icon _crossGrey8 = null;
    private static Icon _crossGrey = null;
    private static Icon _crossWhite = null;
    private static Icon _drive = null;
    private static Icon _driveNeedAdmin = null;
    private static Bitmap _loadingCircle = null;
    private static Image _productLogo = null;

    #endregion

    #region Tree

    private static Image _processingNode = null; 
    private static Icon _ndrNode = null;
    private static Icon _serverNode = null;
    private static Icon _checkboxUnchecked = null;
    private static Icon _checkboxChecked = null;
    private static Icon _checkboxMixed = null;

    #endregion

    private static Image _statusError = null;
    private static Image _statusOk = null;
    private static Image _statusWarning = null;

    private static Image _o365Logo = null;

    private static Image _filter = null;
    private static Image _filterMouseUp = null;
    private static Image _filterActivate = null;

    private static Image _tableSearch = null;
    private static Image _successLock = null;
    private static Image _success = null;
    private static Image _error = null;

    #endregion

    #region Public Static Properties

    /// <summary>
    /// Constants for XPaths of icons. Provides IntelliSense support.
    /// </summary>
    public static class XmlPaths
    {
      #region Buttons
      /// <summary>
      /// Each path is read through ProductManager.ReadResource to get a file name, and
      /// GetFilePathFromXmlPath also cuts it down to its folder. Moving an entry to another node
      /// therefore changes the resource name it resolves to.
      /// </summary>
      public const string AttachToMailbox = "Options/Customization/Icons/Buttons/AttachToMailbox";
      public const string CancelExportExchange = "Options/Customization/Icons/Buttons/CancelExportExchange";
      public const string CancelExportExchangeOriginal = "Options/Customization/Icons/Buttons/CancelExportExchangeOriginal";
      public const string CancelExportPst = "Options/Customization/Icons/Buttons/CancelExportPst";
      public const string CancelOpenFile = "Options/Customization/Icons/Buttons/CancelOpenFile";
      public const string CancelSearch = "Options/Customization/Icons/Buttons/CancelSearch";

      public const string Collapse = "Options/Customization/Icons/Buttons/Collapse";
      public const string FirstPage = "Options/Customization/Icons/Buttons/FirstPage";
      public const string LastPage = "Options/Customization/Icons/Buttons/LastPage";
      public const string NextPage = "Options/Customization/Icons/Buttons/NextPage";
      public const string PreviousPage = "Options/Customization/Icons/Buttons/PreviousPage";

      public const string Expand = "Options/Customization/Icons/Buttons/Expand";
      public const string ExportExchange = "Options/Customization/Icons/Buttons/ExportExchange";
      public const string ExportExchangeOriginal = "Options/Customization/Icons/Buttons/ExportExchangeOriginal";
      public const string ExportPst = "Options/Customization/Icons/Buttons/ExportPst";
      public const string List = "Options/Customization/Icons/Buttons/List";
      public const string OpenFile = "Options/Customization/Icons/Buttons/OpenFile";
      public const string Refresh = "Options/Customization/Icons/Buttons/Refresh";
      public const string Search = "Options/Customization/Icons/Buttons/Search";
      public const string SearchActivate = "Options/Customization/Icons/Buttons/SearchActivate";
      public const string SearchNormal = "Options/Customization/Icons/Buttons/SearchNormal";
      public const string SqlOn = "Options/Customization/Icons/Buttons/SqlOn";
      public const string SqlOff = "Options/Customization/Icons/Buttons/SqlOff";
      #endregion

      #region Common
      public const string BrowseTab = "Options/Customization/Icons/Common/BrowseTab";
      public const string CrossBlack = "Options/Customization/Icons/Common/CrossBlack";
      public const string CrossGrey = "Options/Customization/Icons/Common/CrossGrey";
      public const string CrossBlack8 = "Options/Customization/Icons/Common/CrossBlack8";
      public const string CrossGrey8= "Options/Customization/Icons/Common/CrossGrey8";
      public const string CrossWhite = "Options/Customization/Icons/Common/CrossWhite";
      public const string Drive = "Options/Customization/Icons/Common/Drive";
      public const string DriveNeedAdmin = "Options/Customization/Icons/Common/DriveNeedAdmin";
      public const string LoadingCircle = "Options/Customization/Icons/Common/LoadingCircle";
      public const string ProductLogo = "Options/Customization/Icons/Common/ProductLogo";
      #endregion

      #region Tree
      public const string ProcessingNode = "Options/Customization/Icons/Tree/ProcessingNode";
      public const string NdrNode = "Options/Customization/Icons/Tree/NdrNode";
      public const string ServerNode = "Options/Customization/Icons/Tree/ServerNode";
      public const string CheckBoxUnchecked = "Options/Customization/Icons/Tree/CheckBoxUnchecked";
      public const string CheckBoxChecked = "Options/Customization/Icons/Tree/CheckBoxChecked";
      public const string CheckBoxMixed = "Options/Customization/Icons/Tree/CheckBoxMixed";
      #endregion

      /// <summary>
      /// These entries sit directly under the Icons node, so their folder part is empty and the
      /// resource name is the root plus the file name alone.
      /// </summary>
      public const string StatusError = "Options/Customization/Icons/StatusError";
      public const string StatusOk = "Options/Customization/Icons/StatusOk";
      public const string StatusWarning = "Options/Customization/Icons/StatusWarning";
      public const string O365Logo = "Options/Customization/Icons/O365Logo";

      public const string Filter = "Options/Customization/Icons/Buttons/Filter";
      public const string FilterMouseUp = "Options/Customization/Icons/Buttons/FilterMouseUp";
      public const string FilterActivate = "Options/Customization/Icons/Buttons/FilterActivate";

      /// <summary>
      /// TableSearch resolves from the Tree folder, and SuccessLock, Success and Error resolve from
      /// Common.
      /// </summary>
      public const string TableSearch = "Options/Customization/Icons/Tree/TableSearch";
      public const string SuccessLock = "Options/Customization/Icons/Common/SuccessLock";
      public const string Success = "Options/Customization/Icons/Common/Success";
      public const string Error = "Options/Customization/Icons/Common/Error";
    }
    #endregion

    #region Private Static Functions

    /// <summary>
    /// Returns the RootPath attribute of the Icons node. If the node or the attribute is missing it
    /// returns an empty string, and Path.Combine then yields just the relative file path.
    /// </summary>
    private static string GetIconsRoot()
    {
      XmlNode node = XmlManager.GetAppNode(IconsNodePath);
      if (node == null)
      {
        return "";
      }
      XmlNode rootPathNode = node.SelectSingleNode("@RootPath");

      if (rootPathNode == null)
      {
        return "";
      }
      return rootPathNode.Value;
    }

    /// <summary>
    /// Builds the manifest resource name: RootPath and the folder-plus-file path are joined,
    /// directory separators become dots, and IconsNamespace is put in front. On Windows, RootPath
    /// "Icons" and path "Buttons\Refresh.png" give "Icons\Buttons\Refresh.png", then
    /// "Icons.Buttons.Refresh.png", then the namespace constant followed by
    /// ".Icons.Buttons.Refresh.png".
    /// </summary>
    private static string GetImageResourceName(string xmlPath)
    {
      string iconsRoot = GetIconsRoot();
      // This is empty when the configuration holds no file name for xmlPath; the name then carries
      // only the namespace and the root.
      string fileName = GetFilePathFromXmlPath(xmlPath);
      fileName = Path.Combine(iconsRoot, fileName);
      fileName = fileName.Replace(Path.DirectorySeparatorChar, '.');
      fileName = string.Format("{0}.{1}", IconsNamespace, fileName);
      return fileName;
    }

    /// <summary>
    /// Gets an Image instance by its XPath in configuration file
    /// </summary>
    /// <param name="xmlPath">XPath in configuration file</param>
    /// <returns>Image instance</returns>
    private static Bitmap GetBitmap(string xmlPath)
    {
      Logger.WriteInfo(string.Format("GetBitmap start. xmlPath={0}", xmlPath));

      // A null or empty path returns null rather than a placeholder, so the caller's cache stays
      // empty and is asked again on the next read.
      if (string.IsNullOrEmpty(xmlPath))
      {
        return null;
      }

      // without this line, almost always a icon resource will be failed to load.;
      // some kind of race condition happens . 
      Logger.WriteInfo("Trying to check DesignMode...");

      // In design mode a new warning bitmap is returned and the icons assembly is not touched.
      if (CommonUtils.IsDesignMode)
      {
        return SystemIcons.Warning.ToBitmap(); ;
      }
      #region Load assembly and create an icon from it
      // resourceName = "LordaRio.Icons.Icons.x32.My_Mail_BC_Icons_v3_BOX.ico"

      Logger.Log(LogType.Info, string.Format("Resources.GetImage({0})", xmlPath));
      Bitmap result = null;
      // Computed before the assembly check, so configuration is read even when the assembly file
      // turns out to be absent.
      string resourceName = GetImageResourceName(xmlPath);

      Logger.Log(LogType.Info, string.Format("resourceName={0}", resourceName));

      // Loads the assembly on first need. If the file is absent, the error bitmap is returned and
      // _isFileMissing is not raised, so Initialize shows no dialog for this case.
      if (_iconsAssembly == null)
      {
        if (File.Exists(IconsAssemblyName))
        {
          _iconsAssembly = Assembly.LoadFrom(IconsAssemblyName);
        }
        else
        {
          return SystemIcons.Error.ToBitmap();
        }
      }

      // The stream is not disposed here. A GDI+ Bitmap created from a stream needs that stream to
      // stay open for the bitmap's lifetime.
      Stream ss = _iconsAssembly.GetManifestResourceStream(resourceName);
      if (ss != null)
      {
        Logger.Log(LogType.Info, String.Format("Image stream got. Position={0}; Length={1}", ss.Position, ss.Length));
        result = new Bitmap(ss);
        Logger.WriteInfo("Bitmap created");

      }

      else
      {
        Logger.Log(LogType.Warning, string.Format("Failed to load icon {0}. Resource not found.", resourceName));
        // Raises the flag that Initialize checks. The property then caches an error bitmap instead
        // of null, so the missing resource is not looked up again.
        _isFileMissing = true;
        result = SystemIcons.Error.ToBitmap();
      }
      #endregion
      Logger.WriteInfo("Returning from GetBitmap");
      return result;

    }

    /// <summary>
    /// Returns GetBitmap's Bitmap typed as Image, for the properties declared as Image.
    /// </summary>
    private static Image GetImage(string xmlPath)
    {
      return GetBitmap(xmlPath);
    }

    /// <summary>
    /// Gets an Icon instance by its XPath in configuration file
    /// </summary>
    /// <param name="xmlPath">XPath in configuration file</param>
    /// <param name="size">Icon size</param>
    /// <returns>Icon instance</returns>
    private static Icon GetIcon(string xmlPath, Size size)
    {
      // As in GetBitmap, an empty path gives null and no placeholder.
      if (string.IsNullOrEmpty(xmlPath))
      {
        return null;
      }

      /// in design mode an Icon from assembly freezes assembly and prevents Office 
      /// from upgrading. So it is better to return a fake Icon.
      if (CommonUtils.IsDesignMode)
      {
        return SystemIcons.Warning;
      }

      #region Load assembly and create an icon from it
      // resourceName = "LordaRio.Icons.Icons.x32.My_Mail_BC_Icons_v3_BOX.ico"
      Icon result = null;
      string resourceName = GetImageResourceName(xmlPath);

      // The same one-time assembly load as in GetBitmap. A missing file returns SystemIcons.Error
      // without raising _isFileMissing.
      if (_iconsAssembly == null)
      {
        if (File.Exists(IconsAssemblyName))
        {
          _iconsAssembly = Assembly.LoadFrom(IconsAssemblyName);
        }
        else
        {
          return SystemIcons.Error;
        }
      }

      using (Stream stream = _iconsAssembly.GetManifestResourceStream(resourceName))
      {
        if (stream != null)
        {
          // (-1, -1) is the value sent by the one-argument overload to mean no size preference, so
          // Icon(Stream) loads at the default icon size. Any other size asks for the closest match
          // inside the .ico.
          if (size.Width != -1 && size.Height != -1)
          {
            result = new Icon(stream, size);
          }
          else
          {
            result = new Icon(stream);
          }
        }
        else
        {
          Logger.Log(LogType.Warning, string.Format("Failed to load icon {0}. Resource not found.", resourceName));
          // Flags the missing resource for Initialize and hands SystemIcons.Error to the calling
          // property, which caches it.
          _isFileMissing = true;
          result = SystemIcons.Error;
        }
      }
      #endregion

      return result;
    }

    /// <summary>
    /// Passes (-1, -1), which GetIcon reads as no size preference.
    /// </summary>
    private static Icon GetIcon(string xmlPath)
    {
      return GetIcon(xmlPath, new Size(-1, -1));
    }

    /// <summary>
    /// Derives the resource path, relative to RootPath, from the configuration key and the file
    /// name stored at that key. Returns an empty string when ReadResource finds no value.
    /// </summary>
    private static string GetFilePathFromXmlPath(string xmlPath)
    {
      // Options/Customization/Icons/Buttons/GroupByType

      // we just find the file name in corresponding node and convert all '/' to '\'
      // GroupByType.ico
      string fileName;

      if (!ProductManager.ReadResource(xmlPath, out fileName))
      {
        return string.Empty;
      }

      // Drops the last segment, the key's own name, and keeps its parent node path. For an entry
      // directly under the Icons node, such as StatusError, the steps below reduce that path to an
      // empty string and the result is the file name alone.
      string result = xmlPath.Remove(xmlPath.LastIndexOf('/'));

      // Options/Customization/Icons/Buttons
      result = result.Replace(IconsNodePath, "");

      // /Buttons
      result = result.TrimStart(new char[] { '/' });

      // Buttons
      result = result.Replace('/', '\\');
      // Buttons

      result = Path.Combine(result, fileName);
      // Buttons\GroupByType.ico

      return result;
    }
    #endregion

    #region Public Static Methods

    /// <summary>
    /// Preloads every icon and image by calling each public static property getter through
    /// reflection. Each getter fills its cache, so later reads return the same instances. The
    /// XmlPaths constants are fields of a nested class and are not picked up. After the pass, a
    /// single warning dialog is shown if any resource was missing.
    /// </summary>
    public static void Initialize()
    {
      Logger.Log(LogType.Info, "Initializing resources...");

      PropertyInfo[] properties = typeof(Images).GetProperties(BindingFlags.Static | BindingFlags.Public);
      Logger.Log(LogType.Info, "Retrieved property list");

      foreach (PropertyInfo property in properties)
      {
        Logger.Log(LogType.Info, "Retrieving " + property.Name);
        // The returned value is discarded; only the getter's caching side effect matters.
        property.GetValue(null, null);
      }
      if (_isFileMissing)
      {
        // Shown at most once per Initialize call, with ProductManager.SupportUrl passed along.
        ProductManager.ShowOkForm(Dialogs.IconMissingMessage, Common.WarningDialogTitle, null, SystemIcons.Warning, ProductManager.SupportUrl);
      }
    }

    /// <summary>
    /// Attempts to load the associated icon for the given product by invoking
    /// the product path and checking for an available icon file matching the 
    /// product name plus ".ico"
    /// </summary>
    /// <param name="product">Product Name to load</param>
    /// <param name="size"></param>
    /// <returns></returns>
    public static Icon GetProductIcon(string product, Size size)
    {
      // A null or empty product name gives null.
      if (string.IsNullOrEmpty(product))
      {
        return null;
      }
      // Builds <ProductPath>\<product>.ico and adds the backslash only when the path lacks one.
      // For product "X" at "C:\P" the result is "C:\P\X.ico".
      string imagePath = ProductManager.ProductPath(product);
      if (!imagePath.EndsWith("\\"))
        imagePath += '\\';
      imagePath += product + ".ico";
      Logger.Log(LogType.Info, string.Format("LoadIcon path={0}", imagePath));

      Icon productIcon = null;
      // Any failure, such as a missing file or icon data the constructor rejects, is logged and
      // leaves productIcon null, so callers must handle null. Nothing is cached: each call opens
      // the file and creates a new Icon.
      try
      {

        // The file is closed when the block ends, after the Icon constructor has read from it.
        using (FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
        {
          Logger.Log(LogType.Info, string.Format("FileStream opened"));

          productIcon = new Icon(fs, size);
          Logger.Log(LogType.Info, string.Format("Icon created"));

        }
      }
      catch (Exception exc)
      {
        Logger.Log(LogType.Error, "Load Icon Failed with message: " + exc.Message);
      }
      return productIcon;
    }

    #endregion

    #region Public Static Properties Implementations
    /// <summary>
    /// Every property below loads on first read through GetIcon or GetImage and keeps the result.
    /// Placeholders for missing resources are cached too, so a failed load is not retried. A
    /// design-mode placeholder likewise stays for the life of the process.
    /// </summary>
    public static Icon AttachToMailbox
    {
      get
      {
        if (_attachToMailbox == null)
        {
          _attachToMailbox = GetIcon(XmlPaths.AttachToMailbox);
        }
        return _attachToMailbox;
      }
    }
    public static Icon CancelExportExchange
    {
      get
      {
        if (_cancelExportExchange == null)
        {
          _cancelExportExchange = GetIcon(XmlPaths.CancelExportExchange);
        }
        return _cancelExportExchange;
      }
    }
    public static Icon CancelExportExchangeOriginal
    {
      get
      {
        if (_cancelExportExchangeOriginal == null)
        {
          _cancelExportExchangeOriginal = GetIcon(XmlPaths.CancelExportExchangeOriginal);
        }
        return _cancelExportExchangeOriginal;
      }
    }
    public static Icon CancelExportPst
    {
      get
      {
        if (_cancelExportPst == null)
        {
          _cancelExportPst = GetIcon(XmlPaths.CancelExportPst);
        }
        return _cancelExportPst;
      }
    }
    public static Icon CancelOpenFile
    {
      get
      {
        if (_cancelOpenFile == null)
        {
          _cancelOpenFile = GetIcon(XmlPaths.CancelOpenFile);
        }
        return _cancelOpenFile;
      }
    }
    public static Icon CancelSearch
    {
      get
      {
        if (_cancelSearch == null)
        {
          _cancelSearch = GetIcon(XmlPaths.CancelSearch);
        }
        return _cancelSearch;
      }
    }
    /// <summary>
    /// Image-typed properties go through GetImage, so the cached object is a Bitmap built on a
    /// stream that stays open.
    /// </summary>
    public static Image Collapse
    {
      get
      {
        if (_collapse == null)
        {
          _collapse = GetImage(XmlPaths.Collapse);
        }
        return _collapse;
      }
    }
    public static Image FirstPage
    {
      get
      {
        if (_firstPage == null)
        {
          _firstPage = GetImage(XmlPaths.FirstPage);
        }
        return _firstPage;
      }
    }
    public static Image LastPage
    {
      get
      {
        if (_lastPage == null)
        {
          _lastPage = GetImage(XmlPaths.LastPage);
        }
        return _lastPage;
      }
    }
    public static Image NextPage
    {
      get
      {
        if (_nextPage == null)
        {
          _nextPage = GetImage(XmlPaths.NextPage);
        }
        return _nextPage;
      }
    }
    public static Image PreviousPage
    {
      get
      {
        if (_previousPage == null)
        {
          _previousPage = GetImage(XmlPaths.PreviousPage);
        }
        return _previousPage;
      }
    }
    public static Image Expand
    {
      get
      {
        if (_expand == null)
        {
          _expand = GetImage(XmlPaths.Expand);
        }
        return _expand;
      }
    }
    public static Icon ExportExchange
    {
      get 
      {
        if (_exportExchange == null)
        {
          _exportExchange = GetIcon(XmlPaths.ExportExchange);
        }
        return _exportExchange;
      }
    }
    public static Icon ExportExchangeOriginal
    {
      get
      {
        if (_exportExchangeOriginal == null)
        {
          _exportExchangeOriginal = GetIcon(XmlPaths.ExportExchangeOriginal);
        }
        return _exportExchangeOriginal;
      }
    }
    public static Icon ExportPst
    {
      get
      {
        if (_exportPst == null)
        {
          _exportPst = GetIcon(XmlPaths.ExportPst);
        }
        return _exportPst;
      }
    }
    public static Image List
    {
      get
      {
        if (_list == null)
        {
          _list = GetImage(XmlPaths.List);
        }
        return _list;
      }
    }
    public static Icon OpenFile
    {
      get
      {
        if (_openFile == null)
        {
          _openFile = GetIcon(XmlPaths.OpenFile);
        }
        return _openFile;
      }
    }
    public static Image Refresh
    {
      get
      {
        if (_refresh == null)
        {
          _refresh = GetImage(XmlPaths.Refresh);
        }
        return _refresh;
      }
    }
    public static Icon Search
    {
      get
      {
        if (_search == null)
        {
          _search = GetIcon(XmlPaths.Search);
        }
        return _search;
      }
    }
    public static Image SearchMouseEnter
    {
      get
      {
        if (_searchMouseEnter == null)
        {
          // Reads the XmlPaths.Search entry, the same key the Search icon property uses, but loads
          // it as a bitmap instead of an icon.
          _searchMouseEnter = GetImage(XmlPaths.Search);
        }
        return _searchMouseEnter;
      }
    }
    public static Image SearchNormal
    {
      get
      {
        if (_searchNormal == null)
        {
          _searchNormal = GetImage(XmlPaths.SearchNormal);
        }
        return _searchNormal;
      }
    }
    public static Image SearchActivate
    {
      get
      {
        if (_searchActivate == null)
        {
          _searchActivate = GetImage(XmlPaths.SearchActivate);
        }
        return _searchActivate;
      }
    }

    public static Icon SqlOn
    {
      get
      {
        if (_sqlOn == null)
        {
          _sqlOn = GetIcon(XmlPaths.SqlOn);
        }
        return _sqlOn;
      }
    }

    public static Icon SqlOff
    {
      get
      {
        if (_sqlOff == null)
        {
          _sqlOff = GetIcon(XmlPaths.SqlOff);
        }
        return _sqlOff;
      }
    }

    public static Image BrowseTab
    {
      get
      {
        if (_browseTab == null)
        {
          _browseTab = GetImage(XmlPaths.BrowseTab);
        }
        return _browseTab;
      }
    }
    public static Icon CrossBlack
    {
      get
      {
        if (_crossBlack == null)
        {
          _crossBlack = GetIcon(XmlPaths.CrossBlack);
        }
        return _crossBlack;
      }
    }
    public static Icon CrossBlack8
    {
      get
      {
        if (_crossBlack8 == null)
        {
          _crossBlack8 = GetIcon(XmlPaths.CrossBlack8);
        }
        return _crossBlack8;
      }
    }
    public static Icon CrossGrey8
    {
      get
      {
        if (_crossGrey8 == null)
        {
          _crossGrey8 = GetIcon(XmlPaths.CrossGrey8);
        }
        return _crossGrey8;
      }
    }
    public static Icon CrossGrey
    {
      get
      {
        if (_crossGrey == null)
        {
          _crossGrey = GetIcon(XmlPaths.CrossGrey);
        }
        return _crossGrey;
      }
    }
    public static Icon CrossWhite
    {
      get
      {
        if (_crossWhite == null)
        {
          _crossWhite = GetIcon(XmlPaths.CrossWhite);
        }
        return _crossWhite;
      }
    }
    public static Icon Drive
    {
      get
      {
        if (_drive == null)
        {
          _drive = GetIcon(XmlPaths.Drive);
        }
        return _drive;
      }
    }

    public static Icon DriveNeedAdmin
    {
      get
      {
        if (_driveNeedAdmin == null)
        {
          _driveNeedAdmin = GetIcon(XmlPaths.DriveNeedAdmin);
        }
        return _driveNeedAdmin;
      }
    }
    /// <summary>
    /// Declared as Bitmap, so it calls GetBitmap directly instead of going through GetImage.
    /// </summary>
    public static Bitmap LoadingCircle
    {
      get
      {
        if (_loadingCircle == null)
        {
          _loadingCircle = GetBitmap(XmlPaths.LoadingCircle);
        }
        return _loadingCircle;
      }
    }
    public static Image ProductLogo
    {
      get
      {
        if (_productLogo == null)
        {
          _productLogo = GetImage(XmlPaths.ProductLogo);
        }
        return _productLogo;
      }
    }
    public static Image ProcessingNode
    {
      get
      {
        if (_processingNode == null)
        {
          _processingNode = GetImage(XmlPaths.ProcessingNode);
        }
        return _processingNode;
      }
    }
    public static Icon NdrNode
    {
      get
      {
        if (_ndrNode == null)
        {
          _ndrNode = GetIcon(XmlPaths.NdrNode);
        }
        return _ndrNode;
      }
    }
    public static Icon ServerNode
    {
      get
      {
        if (_serverNode == null)
        {
          _serverNode = GetIcon(XmlPaths.ServerNode);
        }
        return _serverNode;
      }
    }
    public static Icon CheckboxUnchecked
    {
      get
      {
        if (_checkboxUnchecked == null)
        {

          // The checkbox icons are requested at the fixed 16x16 size from _checkboxSize; the other
          // icons load at the default size.
          _checkboxUnchecked = GetIcon(XmlPaths.CheckBoxUnchecked, _checkboxSize);
        }
        return _checkboxUnchecked;
      }
    }
    public static Icon CheckboxChecked
    {
      get
      {
        if (_checkboxChecked == null)
        {
          _checkboxChecked = GetIcon(XmlPaths.CheckBoxChecked, _checkboxSize);
        }
        return _checkboxChecked;
      }
    }
    public static Icon CheckboxMixed
    {
      get
      {
        if (_checkboxMixed == null)
        {
          _checkboxMixed = GetIcon(XmlPaths.CheckBoxMixed, _checkboxSize);
        }
        return _checkboxMixed;
      }
    }
    /// <summary>
    /// The status images resolve with no folder between the root and the file name, because their
    /// keys sit directly under the Icons node.
    /// </summary>
    public static Image StatusError
    {
      get
      {
        if (_statusError == null)
        {
          _statusError = GetImage(XmlPaths.StatusError);
        }
        return _statusError;
      }
    }
    public static Image StatusOk
    {
      get
      {
        if (_statusOk == null)
        {
          _statusOk = GetImage(XmlPaths.StatusOk);
        }
        return _statusOk;
      }
    }
    public static Image StatusWarning
    {
      get
      {
        if (_statusWarning == null)
        {
          _statusWarning = GetImage(XmlPaths.StatusWarning);
        }
        return _statusWarning;
      }
    }
    public static Image O365Logo
    {
      get
      {
        if (_o365Logo == null)
        {
          _o365Logo = GetImage(XmlPaths.O365Logo);
        }
        return _o365Logo;
      }
    }
    /// <summary>
    /// The filter images resolve from the Buttons folder, as their XmlPaths entries show.
    /// </summary>
    public static Image Filter
    {
      get
      {
        if (_filter == null)
        {
          _filter = GetImage(XmlPaths.Filter);
        }
        return _filter;
      }
    }
    public static Image FilterMouseUp
    {
      get
      {
        if (_filterMouseUp == null)
        {
          _filterMouseUp = GetImage(XmlPaths.FilterMouseUp);
        }
        return _filterMouseUp;
      }
    }
    public static Image FilterActivate
    {
      get
      {
        if (_filterActivate == null)
        {
          _filterActivate = GetImage(XmlPaths.FilterActivate);
        }
        return _filterActivate;
      }
    }
    public static Image TableSearch
    {
      get
      {
        if (_tableSearch == null)
        {
          _tableSearch = GetImage(XmlPaths.TableSearch);
        }
        return _tableSearch;
      }
    }
    public static Image SuccessLock
    {
      get
      {
        if (_successLock == null)
        {
          _successLock = GetImage(XmlPaths.SuccessLock);
        }
        return _successLock;
      }
    }
    public static Image Success
    {
      get
      {
        if (_success == null)
        {
          _success = GetImage(XmlPaths.Success);
        }
        return _success;
      }
    }
    /// <summary>
    /// Like every public property here, this one is also loaded when Initialize runs.
    /// </summary>
    public static Image Error
    {
      get
      {
        if (_error == null)
        {
          _error = GetImage(XmlPaths.Error);
        }
        return _error;
      }
    }
    #endregion
  }
}
