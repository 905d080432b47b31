using System.IO;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Input of the engine read through a stream instead of by file name (UGStartup.UseStream).
    /// </summary>
    public static class StreamUtils
    {
        /// <summary>
        /// Opens the source for reading; a local file keeps its path as the name shown for it.
        /// </summary>
        public static Stream GetInputStream(string fileName, ref string sourceDisplayName)
        {
            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
