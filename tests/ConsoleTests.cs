using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.Protection;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using ORDllWrapper;
using Xunit;

// The console mode as Program.RunSeltera runs it for `pelnerix.exe <source> [<output>] [switches]`, `<file> /auto <command> …` and `mode:a|d`:
// in-process behind the XML integrity check (TestHost), over the stand-in engine, with the console's output captured.
public class ConsoleTests : IDisposable
{
    private static readonly Type Program = typeof(ProductManager).Assembly.GetType("LordaRio.UI.Program");
    private static readonly Type Recoverer = typeof(ProductManager).Assembly.GetType("LordaRio.UI.ConsoleRecovererPelnerix");
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    private readonly string _temp = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
    private readonly string _out;

    public ConsoleTests()
    {
        _out = Path.Combine(_temp, "out") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(_out);
        TestHost.Start();
        // Program.StartApplication before RunSeltera
        Program.GetField("_splashScreen", Any).SetValue(null, new UGSplashScreen("Loading...", 280, 130));
        Program.GetField("_runResult", Any).SetValue(null, 0);
        Program.GetField("SignDate").SetValue(null, Utils.GetTimestamp());
        UGStartup.RunMode = MainMode.Wizard;
    }

    public void Dispose()
    {
        UGStartup.RunMode = MainMode.Wizard;
        Directory.Delete(_temp, true);
    }

    private static string Capture(Action run)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Program.RunSeltera with the switches; the exit code is the one Program.Main returns.</summary>
    private static string RunSeltera(out int exitCode, params string[] args)
    {
        string output = Capture(() => Program.GetMethod("RunSeltera", Any).Invoke(null, new object[] { false, false, args }));
        exitCode = (int)Program.GetField("_runResult", Any).GetValue(null);
        return output;
    }

    /// <summary>RunSeltera's steps up to the licence and switch check (DetectRunParams), then the given step of the console.</summary>
    private static string Run(string[] args, Func<object, object> step, out object result)
    {
        object ret = null;
        string output = Capture(() =>
        {
            Program.GetMethod("CheckLogParametr", Any).Invoke(null, new object[] { args });
            object recoverer = Activator.CreateInstance(Recoverer, new object[] { args });
            Recoverer.GetMethod("Initialize").Invoke(recoverer, null);
            UGStartup.RunMode = MainMode.Commandline;
            var mode = new object[] { UGStartup.RunMode };
            Assert.Equal(ConsoleResult.Success, Recoverer.GetMethod("DetectRunParams").Invoke(recoverer, mode));
            UGStartup.RunMode = (MainMode)mode[0];
            ret = step(recoverer);
            WaitClosed(recoverer);
        });
        result = ret;
        return output;
    }

    /// <summary>An /auto command after StartRecover's demo check: the controller opens the input, answers, and is closed.</summary>
    private static string Auto(params string[] args)
    {
        object code;
        string output = Run(new[] { TestHost.Data("mail.edb"), "/auto" }.Concat(args).ToArray(), r =>
        {
            Recoverer.GetMethod("InitPelnerixController", Any).Invoke(r, null);
            return Recoverer.GetMethod("RecoverPelnerix", Any).Invoke(r, null);
        }, out code);
        Assert.Equal(0, code);
        return output;
    }

    private static void WaitClosed(object recoverer)
    {
        var controller = TestHost.Field<UGController>(recoverer, "_controller");
        FieldInfo db = typeof(UGClient).GetField("_db", Any);
        for (int i = 0; controller != null && i < 200 && (IntPtr)db.GetValue(controller.Client) != IntPtr.Zero; i++)
        {
            Thread.Sleep(50);
        }
    }

    private static int Messages(string file)
    {
        return File.ReadAllLines(file).Count(l => l == "message:");
    }

    // ConsoleRecoverer.GetRunLmParams reads the process's own command line: Mono's embedding call sets it as `pelnerix.exe mode:d` has it.
    [DllImport("__Internal")]
    private static extern int mono_runtime_set_main_args(int argc, string[] argv);

    [Fact]
    public void AsUsersRunItWithSwitchesTheStartStopsAtTheIntegrityCheckInTheConsole()
    {
        var start = new ProcessStartInfo("mono", TestHost.ExePath + " /?") { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process program = Process.Start(start))
        {
            bool exited = program.WaitForExit(60000);
            if (!exited)
            {
                program.Kill();
            }
            string output = program.StandardOutput.ReadToEnd();
            Assert.True(exited, "the program waits for a window");
            Assert.Equal(0, program.ExitCode);
            Assert.Contains("Exception has been thrown by the target of an invocation.", output);
            Assert.DoesNotContain("Usage:", output);
        }
    }

    [Fact]
    public void TheHelpSwitchPrintsTheSwitchesAndExitsWithTheHelpCode()
    {
        int code;
        string output = RunSeltera(out code, "/?");
        Assert.Contains("Usage: pelnerix.exe <source> [<output>] [switches]", output);
        Assert.Contains("/log:<folder>", output);
        Assert.Equal((int)ConsoleResult.HelpRequested, code);
    }

    [Fact]
    public void AWrongSwitchAMissingInputOrABareListPrintsTheErrorAndExitsWithItsCode()
    {
        int code;
        string output = RunSeltera(out code, TestHost.Data("mail.edb"), _out, "/bogus");
        Assert.Contains("the parameter \"/bogus\" is wrong.", output);
        Assert.Equal((int)ConsoleResult.Error_BadParametr, code);

        output = RunSeltera(out code, TestHost.Data("missing.edb"), _out);
        Assert.Contains("The file does not exist.", output);
        Assert.Equal((int)ConsoleResult.Error_FileDoesntExist, code);

        output = RunSeltera(out code, "/list");
        Assert.Contains("The file list was not found.", output);
        Assert.Equal((int)ConsoleResult.Error_FileListDoesntExist, code);
        Assert.Empty(Directory.GetFileSystemEntries(_out));
    }

    [Fact]
    public void InDemoTheConsoleRefusesPstFilesAndSavingFromTheDatabase()
    {
        string pst = Path.Combine(_temp, "mail.pst");
        File.Copy(TestHost.Data("mail.edb"), pst);
        int code;
        string output = RunSeltera(out code, pst, _out);
        Assert.Contains(string.Format(LordaRio.Resources.Dialogs.DemoLimitMessageText, ProductManager.OrderUrl), output);
        Assert.Equal((int)ConsoleResult.Warnings, code);

        object result;
        output = Run(new[] { TestHost.Data("mail.edb"), _out }, r => Recoverer.GetMethod("StartRecover").Invoke(r, null), out result);
        Assert.Contains(string.Format(LordaRio.Resources.Dialogs.DemoLimitMessageText, ProductManager.OrderUrl), output);
        Assert.Equal((int)ConsoleResult.Warnings, result);
        Assert.Empty(Directory.GetFileSystemEntries(_out));
    }

    [Fact]
    public void RecoveryRunsToTheFileNameSignatureAndBehindItTheEngineWritesTheOutputAndTheLog()
    {
        string logs = Path.Combine(_temp, "logs");
        object recoverer = null, code;
        string output = Run(new[] { TestHost.Data("mail.edb"), _out, "/log=" + logs, "/report=plain" }, r => Recoverer.GetMethod("TryToRecover").Invoke(recoverer = r, null), out code);
        Assert.Contains("Recovering " + TestHost.Data("mail.edb"), output);
        Assert.Contains("Destination: " + _out, output);
        Assert.Contains("The recovery failed because of an internal error.", output);
        Assert.Equal(3, code);
        Assert.Equal(new[] { _out + "mail.edb_report.txt" }, Directory.GetFileSystemEntries(_out));
        Assert.Contains("The recovery failed because of an internal error.", File.ReadAllText(_out + "mail.edb_report.txt"));
        string log = TestHost.Field<string>(recoverer, "_logPath");
        Assert.Equal(Path.Combine(logs, "pelnerix_log.log"), log);

        // Behind ProtectionCrypt: ORWrapper.RunRecover's call of the engine, with the console's output folder and log.
        var wrapper = (ORWrapper)Recoverer.GetProperty("Wrapper").GetValue(recoverer);
        Assert.True(wrapper.InitWrapper("pelnerix", 1, 0, (t, i) => { }, (t, i) => { }, (p, i) => { }, i => { }));
        wrapper.SetLogPath(log);
        var hExe = TestHost.Field<IntPtr>(wrapper, "_hExe");
        Delegate fileRecover = Marshal.GetDelegateForFunctionPointer(DllImports.GetProcAddress(hExe, "FileRecover"), typeof(ORWrapper).GetNestedType("FileRecoverDeleg", Any));
        byte[] name = Encoding.Unicode.GetBytes(TestHost.Data("mail.edb")).Concat(new byte[] { 1, 0, 0, 0 }).ToArray();
        Assert.Equal(0, fileRecover.DynamicInvoke(name, _out, null, false));
        wrapper.DeInitWrapper();
        Assert.Equal(8, Messages(Path.Combine(_out, "mail.pst")));
        Assert.Contains("Recovering " + TestHost.Data("mail.edb"), File.ReadAllText(log));
    }

    [Fact]
    public void TheAutoCommandsListTheHierarchyMessagesFolderDetailsAndSearchHits()
    {
        string output = Auto("lh", "/items={1}", "/r");
        Assert.Contains("2-0-0-1-0:1-0-0-0\tAlice Smith\t1-0-0-0-0:0-0-0-0", output);
        Assert.Contains("9-0-0-2-0:3-0-0-0\tProjects\t3-0-0-2-0:2-0-0-0", output);
        Assert.Contains("11-0-0-2-0:E-0-0-0\tCalendar\tE-0-0-1-0:1-0-0-0", output);

        output = Auto("lm", "/items={3-0-0-2-0:2-0-0-0}", "/r");
        Assert.Contains("4-0-0-10-1:3-0-0-0\tQuarterly report\n", output);
        Assert.Equal(new[] { "4", "5", "6", "7", "8", "A" }, output.Split('\n').Where(l => l.Contains("-1:")).Select(l => l.Split('-')[0]));

        output = Auto("fd", "/items={3-0-0-2-0:2-0-0-0, F-0-0-2-0:E-0-0-0}");
        Assert.Contains("3-0-0-2-0:2-0-0-0\tInbox\t5\t", output);
        Assert.Contains("F-0-0-2-0:E-0-0-0\tInbox\t1\t", output);

        string file = Path.Combine(_temp, "hits.txt");
        output = Auto("s", "/items={1}", "/query={has_words=report}", "/outputfile=" + file);
        string[] hits = File.ReadAllLines(file).Where(l => l.Contains("-1:")).ToArray();
        Assert.Equal(new[] { "4", "C", "10" }, hits.Select(l => l.Split('-')[0]));
        Assert.All(hits, hit => Assert.Contains(hit, output));
    }

    [Fact]
    public void TheAutoCommandsExportItemsSaveAttachmentsAndTimeASave()
    {
        Auto("e", "/items={9-0-0-2-0:3-0-0-0}", "/outdir=" + _temp + "/e");
        Assert.Equal(1, Messages(Path.Combine(_temp, "e", "mail.pst")));

        Auto("ea", "/items={3-0-0-2-0:2-0-0-0}", "/outdir=" + _temp + "/ea");
        Assert.Equal("Revenue: 1200", File.ReadAllText(Path.Combine(_temp, "ea", "report.txt")).Trim());
        Assert.True(File.Exists(Path.Combine(_temp, "ea", "beach.png")));

        string output = Auto("pm", "/items={3-0-0-2-0:2-0-0-0}", "/itemscount=2", "/outdir=" + _temp + "/pm");
        Assert.Contains("Saving time: ", output);
        Assert.Equal(2, Messages(Path.Combine(_temp, "pm", "mail.pst")));
    }

    [Fact]
    public void AFileThatIsNotADatabaseOrASaveWithoutOutputEndsWithItsErrorCode()
    {
        string notes = TestHost.Data("notes.edb", "mainwindow");
        object code;
        // the demo check (StartRecover) learns that the file is not an Exchange 2013 database
        string output = Run(new[] { notes, _out }, r => Recoverer.GetMethod("StartRecover").Invoke(r, null), out code);
        Assert.Contains(string.Format(LordaRio.Resources.Dialogs.DemoLimitMessageText, ProductManager.OrderUrl), output);
        Assert.Equal((int)ConsoleResult.Warnings, code);

        Func<object, object> auto = r => { Recoverer.GetMethod("InitPelnerixController", Any).Invoke(r, null); return Recoverer.GetMethod("RecoverPelnerix", Any).Invoke(r, null); };
        output = Run(new[] { notes, "/auto", "lh", "/items={1}" }, auto, out code);
        Assert.Contains("No data could be recovered from the database.", output);
        Assert.Equal((int)ConsoleResult.Errors, code);

        output = Run(new[] { TestHost.Data("mail.edb"), "/auto", "e", "/items={9-0-0-2-0:3-0-0-0}" }, auto, out code);
        Assert.Contains(ProductManager.ReadResource("App/Strings/CommandLine/Testing/SetOutputPath"), output);
        Assert.NotEqual((int)ConsoleResult.Success, code); // its InitializingError, unless the open it started ends after it with its own result
    }

    [Fact]
    public void ALicenceModeOpensTheLicenceManagerAndInDemoItAsksForAKey()
    {
        string[] commandLine = Environment.GetCommandLineArgs();
        object mode;
        mono_runtime_set_main_args(2, new[] { commandLine[0], "mode:d" });
        try
        {
            var lmParams = new object[] { LaunchLmParams.Unknown };
            Assert.True((bool)Recoverer.BaseType.GetMethod("GetRunLmParams").Invoke(null, lmParams));
            Assert.Equal(LaunchLmParams.Registration, lmParams[0]);
            Run(new[] { "mode:d" }, r => UGStartup.RunMode, out mode);
        }
        finally
        {
            mono_runtime_set_main_args(commandLine.Length, commandLine);
        }
        Assert.Equal(MainMode.RunLmActivate, mode);

        // RunSeltera opens WizardMainForm in that mode; the start's licence check has found no licence.
        Assert.True((bool)Program.GetMethod("CheckBrowserVersion", Any).Invoke(null, null));
        using (WizardMainForm form = LicenceTests.OpenLicenceManager((MainMode)mode))
        {
            var wizard = TestHost.Field<Wizard>(form, "_wizard");
            Assert.Equal("Activate", wizard.BNext.Text);
            form.Close();
        }
    }
}
