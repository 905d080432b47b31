using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;

/// <summary>
/// The main window as Program opens it, behind the two checks the tests begin behind: the product XML integrity check
/// (TestHost) and the licence check of the recovery engines (ProductManager.IsLicensedProduct: without a key no engine
/// is licensed; here the engines get the names UGController.CheckAdditionalProducts gives them under a licensed key).
/// The window lives on the test's thread; WaitFor pumps its messages.
/// </summary>
public sealed class MainWindowHost : IDisposable
{
    public readonly DbMainForm Form;
    public readonly UGController Controller;

    static MainWindowHost()
    {
        // Program.StartApplication's handler of the UI thread's exceptions, set before the integrity check: it logs them.
        // Without it Mono ends the application on one (Application.Exit), such as GDI+'s on a paint, and closes the test's window.
        Application.ThreadException += (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler),
            typeof(ProductManager).Assembly.GetType("LordaRio.UI.Program").GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static));
    }

    /// <param name="fullEdition">The product XML of the full edition (Options/IsDemo 0), set in memory.</param>
    public MainWindowHost(bool fullEdition = false)
    {
        TestHost.Start();
        if (fullEdition)
        {
            TestHost.ProductXml.SelectSingleNode("//Options/IsDemo").InnerText = "0";
        }
        ProductManager.WriteTerminationInfo(false);
        Form = new DbMainForm();
        Controller = TestHost.Field<UGController>(Form, "_controller");
        UGController.PelnerixDllName = ProductManager.GetDllName("pelnerix", TestHost.BinDir);
        UGController.OlrDllName = ProductManager.GetDllName("olr", TestHost.BinDir);
        UGController.DrSqlDllName = ProductManager.GetDllName("drsql", TestHost.BinDir);
        Controller.ReInitClient("pelnerix");
        Controller.Client.Open(UGController.PelnerixDllName); // the client the licensed ctor makes: the toolbar's features come from it
        Form.Show();
        WaitFor(() => Controller.InitialControlsCount > 0);
    }

    public T Find<T>(string name) where T : Control
    {
        return (T)Form.Controls.Find(name, true).First();
    }

    /// <summary>
    /// An item of the window's menus, by its field name.
    /// </summary>
    public ToolStripMenuItem Menu(string name)
    {
        return TestHost.Field<ToolStripMenuItem>(Form, name);
    }

    /// <summary>
    /// Answers the form find gives once it shows (a timer, as a user would click); a failed answer closes the form.
    /// </summary>
    public static void WhenShown(Func<Form> find, Action<Form> answer)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            Form form = find();
            if (form == null || !form.Visible)
            {
                return;
            }
            timer.Dispose();
            try
            {
                answer(form);
            }
            catch (Exception ex)
            {
                Console.WriteLine(form.GetType().Name + " answer failed: " + ex);
                form.Close(); // the test fails on what the form left undone
            }
        };
        timer.Start();
    }

    /// <summary>
    /// Answers the next form of type T (named typeName when given) once it shows.
    /// </summary>
    public static void WhenShown<T>(Action<T> answer, string typeName = null) where T : Form
    {
        WhenShown(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (typeName == null || f.GetType().Name == typeName)), form => answer((T)form));
    }

    /// <summary>
    /// Pumps the window's messages until the condition holds; false when it did not within the time.
    /// </summary>
    public static bool WaitFor(Func<bool> condition, double seconds = 30)
    {
        for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(20))
        {
            Application.DoEvents();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    public void Dispose()
    {
        // the status bar's timer thread stops once the controller is idle and hides the timer through Invoke: the window
        // pumps that call before it closes (Mono leaves an Invoke on a window destroyed meanwhile waiting for ever, and the
        // thread keeps the process from its end)
        UGStatusBar statusBar = TestHost.Descendants(Form).OfType<UGStatusBar>().SingleOrDefault(); // none when the test closed the window
        WaitFor(() => statusBar == null || !TestHost.Field<bool>(statusBar, "_timerThreadStarted"), 10);
        WaitFor(() => false, 0.25);
        TestHost.Field<Form>(Form, "_progressDialog").Dispose(); // the window keeps it; finalized at exit it lays out its owner
        Form.Close();
        Form.Dispose();
        Application.RemoveMessageFilter(Form);
        ProductManager.WriteTerminationInfo(true);
        // the dialogs left undisposed are finalized now, not at exit: Mono's finalizer of an owned form lays out its owner,
        // and at exit GDI+ is gone
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
