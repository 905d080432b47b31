using System;
using System.Windows.Forms;

namespace LordaRio.LogViewer
{
    /// <summary>
    /// Starts the log viewer as a program of its own.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
