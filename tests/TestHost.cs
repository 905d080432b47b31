using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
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
    private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// The user XML of the product (created from the product XML's Signed/User part on first use).
    /// </summary>
    public static string UserXmlPath
    {
        get { return (string)Call(typeof(XmlManager), "GetUserResourceFilePath", "pelnerix", ""); }
    }

    /// <summary>
    /// The product XML as XmlManager holds it in memory (Start loads it again from bin/pelnerix.xml).
    /// </summary>
    public static XmlDocument ProductXml
    {
        get { return (XmlDocument)typeof(XmlManager).GetField("_xmlDocApp", Private).GetValue(null); }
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

    /// <summary>
    /// A file of tests/data/area.
    /// </summary>
    public static string Data(string name, string area = "backend", [CallerFilePath] string here = "")
    {
        return Path.Combine(Path.GetDirectoryName(here), "data", area, name);
    }

    /// <summary>
    /// A field of the owner, private or not, also of a base type (Mono's FileDialog keeps its controls there).
    /// </summary>
    public static T Field<T>(object owner, string name)
    {
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, AnyMember);
            if (field != null)
            {
                return (T)field.GetValue(owner);
            }
        }
        throw new MissingFieldException(owner.GetType().FullName, name);
    }

    /// <summary>
    /// Calls a method, private or not, chosen by the arguments' types (the protected On* handlers); a static one when owner is a Type.
    /// </summary>
    public static object Call(object owner, string name, params object[] args)
    {
        Type type = owner as Type ?? owner.GetType();
        MethodInfo method = type.GetMethod(name, AnyMember, null, args.Select(a => a.GetType()).ToArray(), null);
        return method.Invoke(owner is Type ? null : owner, args);
    }

    /// <summary>
    /// The controls under the control, each before its own (parent before children).
    /// </summary>
    public static IEnumerable<Control> Descendants(Control control)
    {
        return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }

    /// <summary>
    /// Makes the host names resolve to 127.0.0.1 (/etc/hosts).
    /// </summary>
    public static void PointToLocalhost(params string[] names)
    {
        foreach (string name in names)
        {
            if (!File.ReadAllLines("/etc/hosts").Any(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Contains(name)))
            {
                File.AppendAllText("/etc/hosts", "\n127.0.0.1 " + name + "\n");
            }
        }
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
