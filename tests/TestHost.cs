using System;
using System.IO;
using System.Reflection;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program's settings behind the product XML integrity check (CONVENTIONS: tests begin behind it):
/// the steps of XmlManager.Initialize and ProductManager.Initialize that follow the signature check, run through reflection.
/// </summary>
public static class TestHost
{
    public static readonly string BinDir = Path.GetDirectoryName(typeof(ProductManager).Assembly.Location);
    public static readonly string ExePath = Path.Combine(BinDir, "pelnerix.exe");
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

    /// <summary>
    /// The user XML of the product (created from the product XML's Signed/User part on first use).
    /// </summary>
    public static string UserXmlPath
    {
        get { return (string)Call(typeof(XmlManager), "GetUserResourceFilePath", "pelnerix", ""); }
    }

    /// <summary>
    /// Loads bin/pelnerix.xml and the user XML; freshUser drops the user XML first.
    /// </summary>
    public static void Start(bool freshUser = true)
    {
        Directory.SetCurrentDirectory(BinDir);
        CommonUtils.IsDesignMode = false;
        Type xm = typeof(XmlManager);
        Set(xm, "IsInitialized", true);
        Set(xm, "Product", "pelnerix");
        XmlManager.CurrentLanguage = "en";
        XmlManager.PreviousLanguage = "en";
        Set(xm, "_installationRoot", Path.GetDirectoryName(BinDir));
        Set(xm, "_xmlDocApp", Call(xm, "LoadDocument", Path.Combine(BinDir, "pelnerix.xml")));
        string company;
        XmlManager.Resource("pelnerix", "Common/CompanyName", out company);
        string hash = company + "." + ((string)Call(xm, "CreateMd5Hash", company.ToLower())).Substring(0, 8);
        Set(xm, "_userResourceRoot", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + hash);
        if (freshUser && File.Exists(UserXmlPath))
        {
            File.Delete(UserXmlPath);
        }
        Call(xm, "LoadUserXml", "pelnerix");

        // ProductManager.Initialize after XmlManager.Initialize
        Type pm = typeof(ProductManager);
        ProductManager.InternalProductHandle = CommonUtils.GetProductFromExe(ExePath);
        Set(pm, "WasTerminationAbnormal", ProductManager.ResourceExists("User/NormalTermination") && !ProductManager.CheckBooleanResource("User/NormalTermination"));
        ProductManager.Languages.Clear();
        Call(pm, "DetectLocalizationLanguages");
        string lang;
        if (ProductManager.ReadResource("User/Language", out lang) && ProductManager.Languages.Exists(l => l.Abbreviation == lang))
        {
            XmlManager.CurrentLanguage = lang;
        }
        Set(pm, "AppDataPath", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + ProductManager.CompanyShortName);
        Set(pm, "GlobalIniPath", ProductManager.AppDataPath + Path.DirectorySeparatorChar + "global.ini");
        Logger.Initialize(ProductManager.ProductHandle, ProductManager.CompanyShortName);
    }

    public static object Call(Type type, string name, params object[] args)
    {
        return type.GetMethod(name, Private).Invoke(null, args);
    }

    private static void Set(Type type, string name, object value)
    {
        FieldInfo field = type.GetField(name, Private);
        if (field != null)
        {
            field.SetValue(null, value);
        }
        else
        {
            type.GetProperty(name, Private).SetValue(null, value, null);
        }
    }
}
