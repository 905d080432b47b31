using System.Security.Cryptography;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, polynomial 0xEDB88320) of the console's /hash=crc32 reports.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = injector.eswrapper.CRC32.CRC32.Table;
        private uint _crc;

        public Crc32()
        {
            HashSizeValue = 32;
            Initialize();
        }

        /// <summary>
        /// The CRC of the last computed data, most significant byte first.
        /// </summary>
        public byte[] CrcValueArr
        {
            get { return HashValue; }
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                _crc = Table[(_crc ^ array[i]) & 0xFF] ^ (_crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            uint crc = ~_crc;
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }
    }
}
