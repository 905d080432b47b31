using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using Xunit;

public class FoundationTests
{
    [Fact]
    public void SettingsComeFromTheProductXmlAndUserSettingsAreKept()
    {
        TestHost.Start();
        Assert.True(ProductManager.IsDemo);
        Assert.Equal("Pelnerix Database Recovery", ProductManager.ProductName);
        Assert.Equal("en", XmlManager.CurrentLanguage);
        Assert.Contains(ProductManager.Languages, l => l.Abbreviation == "en" && l.Name == "English");

        XmlManager.ResourceSet("pelnerix", "LastOpenedDir", "/data/mail");
        TestHost.Start(freshUser: false);
        Assert.Equal("/data/mail", ProductManager.LastOpenDirectory);
        Assert.Contains("<LastOpenedDir>/data/mail</LastOpenedDir>", File.ReadAllText(TestHost.UserXmlPath));
    }

    [Fact]
    public void TheShippedProductXmlIsRefusedByTheIntegrityCheck()
    {
        Directory.SetCurrentDirectory(TestHost.BinDir);
        Exception refused = Record.Exception(() => ProductManager.Initialize(TestHost.ExePath));
        Assert.IsType<TargetInvocationException>(refused);
        Assert.Contains(new System.Diagnostics.StackTrace(refused.InnerException).GetFrames(), f => f.GetMethod().DeclaringType.FullName == "LordaRio.Protection.Signer");
        Assert.Null(ProductManager.InternalProductHandle);
    }

    [Fact]
    public void AMissingProductXmlIsReportedAsMissing()
    {
        string xml = Path.Combine(TestHost.BinDir, "pelnerix.xml");
        File.Move(xml, xml + ".away");
        try
        {
            Assert.Throws<XmlNotFoundException>(() => XmlManager.Initialize(TestHost.ExePath));
        }
        finally
        {
            File.Move(xml + ".away", xml);
        }
    }

    [Fact]
    public void TheCommandLineSetsTheProgramSwitchesAndHandsOnTheRest()
    {
        string[] args = UGStartup.ParseCommandLine("\"/inputfile=/data/my mail.edb\" /logsdir=/data/logs /cleartemp /switchlist mailbox.edb /list={a, b} /s");
        UGStartup.ProcessCommandLine(ref args);
        Assert.False(UGStartup.IsIncorrectParams);
        Assert.True(UGStartup.InputFileSet);
        Assert.Equal("/data/my mail.edb", UGStartup.InputFile);
        Assert.Equal("/data", UGStartup.InitDir);
        Assert.Equal("/data/logs", UGStartup.TransactionLogsDir);
        Assert.True(UGStartup.NeedClearTemp && UGStartup.NeedShowSwitchList);
        Assert.Equal(new[] { "mailbox.edb", "/list={a, b}", "/s" }, args);
        Assert.Equal(new[] { "a", "b" }, UGStartup.ListParamList);

        args = UGStartup.ParseCommandLine("/initdir x.edb");
        UGStartup.ProcessCommandLine(ref args);
        Assert.True(UGStartup.IsIncorrectParams);
    }

    [Fact]
    public void TheLoggerWritesItsXmlLogAndItsFolderCanBeCleared()
    {
        TestHost.Start();
        Logger.Log(LogType.LT_ERROR, "disk <full>", true);
        var log = new XmlDocument();
        log.Load(Logger.LogFile);
        XmlNode entry = log.SelectNodes("/Log/Entry").Cast<XmlNode>().Last();
        Assert.Equal("Error", entry.Attributes["type"].Value);
        Assert.Equal("disk <full>", entry.InnerText);
        Assert.Equal(Path.GetDirectoryName(Logger.LogFile), ProductManager.GetLogFolder());

        File.WriteAllText(Path.Combine(ProductManager.GetLogFolder(), "old.log.xml"), "x");
        ProductManager.RemoveLogAndTempDatabase();
        Assert.Equal(new[] { Logger.LogFile }, Directory.GetFiles(ProductManager.GetLogFolder()));
    }
}
