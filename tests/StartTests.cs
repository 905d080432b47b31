using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using LordaRio.UI.Common;
using Xunit;

public class StartTests
{
    private static readonly Type Program = typeof(DbMainForm).Assembly.GetType("LordaRio.UI.Program");

    /// <summary>
    /// README's start: Program.Main stops at the product XML integrity check with its message box, answered here with Enter.
    /// </summary>
    [Fact]
    public void AsUsersRunItTheStartStopsAtTheIntegrityCheck()
    {
        using (Process program = Process.Start(new ProcessStartInfo("mono", TestHost.ExePath) { UseShellExecute = false }))
        {
            bool answered = false;
            for (var watch = Stopwatch.StartNew(); !program.WaitForExit(500) && watch.Elapsed.TotalSeconds < 60;)
            {
                answered |= X11.PressEnter("Error");
            }
            if (!program.HasExited)
            {
                program.Kill();
            }
            Assert.True(answered, "no message box");
            Assert.Equal(0, program.ExitCode);
        }
    }

    [Fact]
    public void BehindTheCheckTheMainWindowOpensAndClosingSavesItsSettings()
    {
        TestHost.Start();
        // Program.StartApplication after ProductManager.Initialize
        ProductManager.WriteTerminationInfo(false);
        var splash = new UGSplashScreen("Loading...", 280, 130);
        splash.SetCaption(ProductManager.ReadResource("App/FormTitle").TrimEnd(' '));
        splash.SetText(ProductManager.ReadResource("App/Strings/SplashScreenText"));
        splash.Show();
        Application.DoEvents();
        Program.GetField("SignDate").SetValue(null, Utils.GetTimestamp());
        Assert.True(Utils.CheckDllDependencies(UGStartup.RunMode));
        var form = new DbMainForm();
        Assert.False(form.IsLicenseInvalid);
        splash.Close();

        var controller = TestHost.Field<UGController>(form, "_controller");
        Func<string, Control> find = name => form.Controls.Find(name, true).Single();
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        var watch = Stopwatch.StartNew();
        Exception failure = null;
        timer.Tick += (sender, e) =>
        {
            if (controller.InitialControlsCount == 0 && watch.Elapsed.TotalSeconds < 30)
            {
                return;
            }
            timer.Stop();
            try
            {
                Assert.Equal("Pelnerix Database Recovery", form.Text);
                Assert.Equal(new[] { "&File", "&Options", "&Help" }, ((MenuStrip)find("mainMenu1")).Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.True(((ToolStrip)find("ButtonStrip")).Items.Count > 0);
                Assert.True(find("workspaceMain").Visible && find("workspaceMain").Width > 300);
                Assert.True(find("workspaceDestination").Visible && find("workspaceDestination").Width > 100);
                Assert.Equal("Ready", ((StatusStrip)find("stStatusBar")).Items[0].Text);
                Assert.True(find("ugMessageControl1").Visible);
                Assert.True(find("demoBanner").Visible);
                Assert.Equal(DemoModes.Red, controller.DemoMode);
                Assert.NotNull(controller.Client);
                var options = (ToolStripMenuItem)((MenuStrip)find("mainMenu1")).Items[1];
                options.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Show &notification panel").PerformClick();
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            form.Close();
        };
        timer.Start();
        Application.Run(form);
        ProductManager.WriteTerminationInfo(true);
        Application.RemoveMessageFilter(form);
        if (failure != null)
        {
            ExceptionDispatchInfo.Capture(failure).Throw();
        }

        string user = File.ReadAllText(TestHost.UserXmlPath);
        Assert.Contains("<NormalTermination>1</NormalTermination>", user);
        Assert.Contains("<ShowNotificationPanel>0</ShowNotificationPanel>", user);
        new XmlDocument().Load(Logger.LogFile);
    }

    /// <summary>
    /// CheckMultipleProcess: Mono keeps named mutexes within a process, so the second start runs in an app domain of its own.
    /// </summary>
    [Fact]
    public void ASecondStartWhileOneRunsIsRefused()
    {
        MethodInfo check = Program.GetMethod("CheckMultipleProcess", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.False((bool)check.Invoke(null, null));
        var setup = new AppDomainSetup { ApplicationBase = TestHost.BinDir, ConfigurationFile = TestHost.ExePath + ".config" };
        AppDomain second = AppDomain.CreateDomain("second start", null, setup);
        int code = -1;
        var start = new Thread(() => code = second.ExecuteAssembly(TestHost.ExePath)) { IsBackground = true };
        start.Start();
        Assert.True(start.Join(30000));
        AppDomain.Unload(second);
        CommonUtils.ReleaseCloseMutex();
        Assert.Equal(2, code);
    }

    /// <summary>
    /// Presses Enter in a top-level window of the display by its title (libX11 comes with Mono's Windows Forms).
    /// </summary>
    private static class X11
    {
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XKeyEvent
        {
            public int Type;
            public IntPtr Serial;
            public int SendEvent;
            public IntPtr Display, Window, Root, Subwindow, Time;
            public int X, Y, XRoot, YRoot;
            public uint State, Keycode;
            public int SameScreen;
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern uint XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XKeyEvent e);

        public static bool PressEnter(string title)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero), root, parent, children, name;
            int count;
            if (display == IntPtr.Zero)
            {
                return false;
            }
            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                if (XFetchName(display, window, out name) != 0 && Marshal.PtrToStringAnsi(name) == title)
                {
                    var key = new XKeyEvent { Type = 2, Display = display, Window = window, Keycode = XKeysymToKeycode(display, (IntPtr)0xff0d), SameScreen = 1 };
                    XSendEvent(display, window, true, (IntPtr)1, ref key);
                    key.Type = 3;
                    XSendEvent(display, window, true, (IntPtr)2, ref key);
                    found = true;
                }
            }
            XCloseDisplay(display);
            return found;
        }
    }
}
