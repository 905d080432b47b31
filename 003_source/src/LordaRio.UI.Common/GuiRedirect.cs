using System.Runtime.InteropServices;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// Gives the windowed program the console of the command line that started it (or a new one) for the console mode.
    /// </summary>
    public static class GuiRedirect
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        public static void Redirect()
        {
            if (!AttachConsole(AttachParentProcess))
            {
                AllocConsole();
            }
        }
    }
}
