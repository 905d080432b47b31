using System;

namespace LordaRio.ServiceClasses.Mhd
{
    /// <summary>
    /// File found on a volume that has no drive letter (an unmounted volume).
    /// </summary>
    public class MhdNode
    {
        public string name;
        public string path;
        public long size;
        public DateTime created;
        public DateTime modified;
    }
}
