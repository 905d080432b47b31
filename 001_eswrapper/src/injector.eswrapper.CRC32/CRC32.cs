namespace injector.eswrapper.CRC32
{
    /// <summary>CRC-32 of compressed RTF ([MS-OXRTFCP] 2.1.3.2): polynomial 0xEDB88320, initial value 0, no final inversion.</summary>
    public static class CRC32
    {
        /// <summary>The CRC-32 table of the polynomial, also used by the console's CRC-32 reports (LordaRio.ServiceClasses.Crc32).</summary>
        internal static readonly uint[] Table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 1) != 0 ? 0xEDB88320 ^ (value >> 1) : value >> 1;
                result[i] = value;
            }
            return result;
        }

        public static int Calculate(byte[] buffer, int offset, int length)
        {
            uint crc = 0;
            for (int i = offset; i < offset + length; i++)
                crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            return (int)crc;
        }
    }
}
