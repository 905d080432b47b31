using System.IO;
using LordaRio.ServiceClasses.Mhd;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Read-only stream over a file of an unmounted volume, opened through the volume's own path.
    /// </summary>
    public class MhdStream : FileStream
    {
        public MhdStream(MhdNode node)
            : base(node.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
        {
        }
    }
}
