using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LordaRio.Protection;
using LordaRio.UI;
using LordaRio.UI.Common;
using Xunit;

/// <summary>
/// Licence jobs. No valid key exists and the stand-in servers refuse, so each job runs to its refusal.
/// </summary>
public class LicenceTests
{
    private const string SomeKey = "ABCDE-12345-FGHIJ";
    private const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public LicenceTests()
    {
        TestHost.Start();
        CommonUtils.GetKeyWorker().SerialProcessingWas = false;
    }

    [Fact]
    public void TheStartCheckStopsAtTheXmlIntegrityCheckAndBehindItRefusesMissingAndMalformedKeys()
    {
        IKey key = CommonUtils.GetKeyWorker();
        string error = null;
        Exception stop = Record.Exception(() => key.ProductSerialProcessing(DateTime.Now, ref error, false));
        Assert.IsType<ArithmeticException>(stop.GetBaseException());

        int[] products = new int[128];
        Assert.Equal(KeyErrors.UNDEFINED_ERROR, key.CheckKeyBytes("pelnerix", "", DateTime.Now, ref products, ref error));
        Assert.NotEqual(KeyErrors.Ok, key.CheckKeyBytes("pelnerix", SomeKey, DateTime.Now, ref products, ref error));
        Assert.Equal(-1, key.LicenseType);

        XmlManager.ResourceSet("pelnerix", "Activation/Key", SomeKey);
        new Key();
        string stored = ProductManager.ReadResourceDefault("User/Activation/Key", "");
        Assert.NotEqual(SomeKey, stored);
        Assert.Equal(SomeKey, key.DecryptStringForCurrentMachine(stored));
    }

    [Fact]
    public void OnlineActivationIsRefusedWithTheServersTextAndStoresNothing()
    {
        StartActivationServer();
        byte[] reply = new byte[0];
        string error = null;
        Assert.Equal(-1, CommonUtils.GetKeyWorker().CommitActivation("pelnerix", SomeKey, true, DateTime.Now, ref reply, ref error));
        Assert.Equal(ProductManager.ReadResource("App/Strings/LicenseManager/Key/CommonKeyError"), error);

        // No key passes that offline check: the request goes out as CommitActivation sends it after the check.
        Type manager = typeof(Key).Assembly.GetType("LordaRio.Protection.ActivationManager");
        object[] args = { SomeKey, true, new byte[0], 0 };
        Assert.Equal("ERR_UNKNOWN_ERROR", manager.GetMethod("CommitActivation").Invoke(Activator.CreateInstance(manager), args).ToString());
        Assert.Equal("VXKACT The activation of the license key ABCDE12345FGHIJ was refused by the activation server.",
                     Encoding.ASCII.GetString((byte[])args[2]));
        Assert.Equal("", ProductManager.ReadResourceDefault("User/Activation/Key", ""));
        Assert.Equal("", ProductManager.ReadResourceDefault("User/Activation/Activation", ""));
    }

    [Fact]
    public void AccountActivationIsRefusedByTheAccountServer()
    {
        StartActivationServer();
        Type panels = Assembly.LoadFrom("LicenseManager.dll").GetType("LordaRio.LicenseManager.PanelsOrlm");
        object lm = Activator.CreateInstance(panels);
        panels.GetMethod("Init").Invoke(lm, new object[] { null, CommonUtils.GetKeyWorker(), null });
        object[] args = { "ann", "secret", "" };
        Assert.False((bool)panels.GetMethod("GetAndCheckKeyFromRmc").Invoke(lm, args));
        Assert.Equal("The account 'ann' has no license for pelnerix.", args[2]);
        Assert.Equal("", ProductManager.ReadResourceDefault("User/Activation/Key", ""));
    }

    [Fact]
    public void OfflineActivationHasAHardwareIdAndRefusesAWrongCode()
    {
        IKey key = CommonUtils.GetKeyWorker();
        Assert.Matches("^[0-9A-Za-z]{10,}$", key.GenerateHID());
        Assert.Equal(key.GenerateHID(), key.GenerateHID());
        Assert.Equal(1, key.CheckActivation(SomeKey, "3kF9x0Qz7Lm2"));
    }

    [Fact]
    public void DeactivationRemovesTheActivationFromTheUserXmlAndGlobalIni()
    {
        IKey key = CommonUtils.GetKeyWorker();
        key.SaveActivationInfo("pelnerix", false, SomeKey, "CODE1\nCODE2", "Ann", "Acme", "secret");
        Assert.Equal("CODE1CODE2", ProductManager.ReadResourceDefault("User/Activation/Activation", ""));
        Assert.Contains("[" + SomeKey + "]", File.ReadAllText(ProductManager.GlobalIniPath));

        // what the licence manager does once the server has released the key
        key.SaveActivationInfo("pelnerix", true, SomeKey, "", "", "", "");
        key.RemoveKey("pelnerix");
        foreach (string name in new[] { "Key", "Activation", "Name", "Company", "Password" })
        {
            Assert.Equal("", ProductManager.ReadResourceDefault("User/Activation/" + name, ""));
        }
        Assert.DoesNotContain(SomeKey, File.ReadAllText(ProductManager.GlobalIniPath));
    }

    [Fact]
    public void TheLicenceManagerWalksItsPagesAndEndsWithTheRefusalShown()
    {
        WizardMainForm form = OpenLicenceManager(MainMode.RunLmNormal);
        var wizard = TestHost.Field<Wizard>(form, "_wizard");
        object panels = TestHost.Field<object>(form, "_panelsOrlm");
        Assert.Same(TestHost.Field<Panel>(panels, "pMode"), wizard.Currentpage.Controls);
        Click(wizard.BNext);
        Assert.Same(TestHost.Field<Panel>(panels, "pKey"), wizard.Currentpage.Controls);
        Assert.Equal(LordaRio.Resources.Wizard.Activate, wizard.BNext.Text);
        Click(wizard.BPrevious);
        Assert.Same(TestHost.Field<Panel>(panels, "pMode"), wizard.Currentpage.Controls);
        Click(wizard.BNext);

        TestHost.Field<TextBox>(panels, "_tbKey").Text = SomeKey;
        TestHost.Field<RadioButton>(panels, "_rbOffline").Checked = true;
        Click(wizard.BNext);
        Assert.Same(TestHost.Field<Panel>(panels, "pCode"), wizard.Currentpage.Controls);
        Assert.Equal(CommonUtils.GetKeyWorker().GenerateHID(), TestHost.Field<TextBox>(panels, "_tbHid").Text);
        TestHost.Field<TextBox>(panels, "_tbCode").Text = "3kF9x0Qz7Lm2";
        Click(wizard.BNext);

        Assert.Same(TestHost.Field<Panel>(panels, "pConfirmation"), wizard.Currentpage.Controls);
        Assert.Contains(string.Format(Text("Confirmation/ActivationFailed"), Text("Confirmation/WrongCode")), wizard.WMessages.TextBox.Text);
        Click(wizard.BNext);
        Assert.True(wizard.Result.Ended && wizard.Result.WizardStatus != WizardStatus.Success);
        Assert.False(form.Visible);
        Assert.Equal("", ProductManager.ReadResourceDefault("User/Activation/Key", ""));
    }

    [Fact]
    public void TheLicenceManagerOpensInTheModeAskedAndCancelEndsItWithoutALicence()
    {
        WizardMainForm form = OpenLicenceManager(MainMode.RunLmDeactivate);
        var wizard = TestHost.Field<Wizard>(form, "_wizard");
        Assert.Same(TestHost.Field<Panel>(TestHost.Field<object>(form, "_panelsOrlm"), "pKey"), wizard.Currentpage.Controls);
        Assert.Equal(LordaRio.Resources.Wizard.Deactivate, wizard.BNext.Text);
        Click(wizard.BCancel);
        Assert.False(wizard.Result.Ended);
        Assert.False(form.Visible);
    }

    [Fact]
    public void HelpLicenseManagerOfTheFullEditionOpensTheLicenceManagerOnItsFirstPage()
    {
        foreach (var firstPage in new[] { Tuple.Create("0", "pMode"), Tuple.Create("1", "pAuthentication") })
        {
            using (var window = new MainWindowHost(fullEdition: true))
            {
                TestHost.ProductXml.SelectSingleNode("//Options/UseRMCAuthentication").InnerText = firstPage.Item1;
                Control page = null, expected = null;
                MainWindowHost.WhenShown<WizardMainForm>(shown =>
                {
                    expected = TestHost.Field<Panel>(TestHost.Field<object>(shown, "_panelsOrlm"), firstPage.Item2);
                    var wizard = TestHost.Field<Wizard>(shown, "_wizard");
                    page = wizard.Currentpage.Controls;
                    Click(wizard.BCancel);
                });
                Assert.True(window.Menu("mHelpLM").Available);
                window.Menu("mHelpLM").PerformClick();
                Assert.NotNull(page);
                Assert.Same(expected, page);
                Assert.True(window.Form.Visible); // no licence was got, and the main window goes on
            }
        }
    }

    [Fact]
    public void AboutShowsTheProductAndItsDemoStateAndRunsTheDiagnostics()
    {
        var about = new About();
        about.Init(true);
        Assert.Equal(ProductManager.ProductName + " " + ProductManager.ShortBuildVersion, TestHost.Field<Label>(about, "pAbout_lProduct").Text);
        Assert.Equal(string.Format(ProductManager.ReadResource("App/Copyright"), DateTime.Now.Year), TestHost.Field<Label>(about, "pAbout_lCopyright").Text);
        Assert.Contains(ProductManager.ReadResource("Common/CompanyName"), TestHost.Field<Label>(about, "pAbout_lCopyright").Text);
        Assert.Equal("", TestHost.Field<Label>(about, "pAbout_lNameComp").Text + TestHost.Field<Label>(about, "pAbout_lKey").Text);

        string report = Path.Combine(Path.GetTempPath(), "ordiag-" + Guid.NewGuid().ToString("N") + ".zip");
        var answer = new System.Windows.Forms.Timer { Interval = 200 };
        answer.Tick += (s, e) => AnswerDialogs(report);
        answer.Start();
        about.Show();
        Click(TestHost.Field<Button>(about, "pAbout_bDiagnostics"));
        answer.Stop();
        about.Close();
        Assert.Equal("PK", Encoding.ASCII.GetString(File.ReadAllBytes(report), 0, 2));
        File.Delete(report);
    }

    /// <summary>Opens the licence manager in the mode, as the start does once its licence check found no licence.</summary>
    internal static WizardMainForm OpenLicenceManager(MainMode mode)
    {
        // The licence check of the start has run and found no licence (in this build it stops at the XML integrity check).
        typeof(Key).GetField("_nRes", AnyField).SetValue(null, KeyErrors.NULL_ACTIVATION);
        CommonUtils.GetKeyWorker().SerialProcessingWas = true;
        var guard = new System.Windows.Forms.Timer { Interval = 500 };
        guard.Tick += (s, e) => AnswerDialogs(null); // an error box of the constructor fails the test instead of blocking it
        guard.Start();
        var form = new WizardMainForm(mode);
        guard.Stop();
        form.Show();
        Application.DoEvents();
        return form;
    }

    /// <summary>Accepts the open dialogs (Diagnostics: Yes to the question, the report's path to the save dialog).</summary>
    private static void AnswerDialogs(string report)
    {
        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.AcceptButton != null).ToList())
        {
            foreach (ComboBox fileName in TestHost.Descendants(dialog).OfType<ComboBox>().Where(c => c.Text == "ordiag.zip"))
            {
                fileName.Text = report;
            }
            dialog.AcceptButton.PerformClick();
        }
    }

    private static void StartActivationServer()
    {
        TestHost.PointToLocalhost("activation.example");
        if (!Listening())
        {
            MethodInfo main = Assembly.LoadFrom(Path.Combine(TestHost.BinDir, "ActivationServer.exe")).EntryPoint;
            new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                Thread.Sleep(100);
            }
        }
    }

    private static bool Listening()
    {
        try
        {
            new TcpClient("127.0.0.1", 80).Close();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private static string Text(string panelsPath)
    {
        return ProductManager.ReadResource("App/Strings/LicenseManager/Panels/" + panelsPath);
    }

    private static void Click(Button button)
    {
        button.PerformClick();
        Application.DoEvents();
    }
}
