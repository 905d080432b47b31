using System.Runtime.InteropServices;

namespace ORDllWrapper
{
    /// <summary>
    /// A command-line switch handed to the recovery library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ParamInfo
    {
        public string key;
        public string value;
    }
}
