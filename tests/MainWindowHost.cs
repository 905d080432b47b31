using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;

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

    public MainWindowHost()
    {
        TestHost.Start();
        ProductManager.WriteTerminationInfo(false);
        Form = new DbMainForm();
        Controller = (UGController)typeof(DbMainForm).GetField("_controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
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
        Form.Close();
        Form.Dispose();
        Application.RemoveMessageFilter(Form);
        ProductManager.WriteTerminationInfo(true);
    }
}
