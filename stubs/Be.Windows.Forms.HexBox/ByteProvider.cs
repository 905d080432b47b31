// Stand-in for Be.Windows.Forms' IByteProvider and DynamicByteProvider: the bytes a HexBox shows.
using System.Collections.Generic;

namespace Be.Windows.Forms
{
    public interface IByteProvider
    {
        long Length { get; }
        byte ReadByte(long index);
    }

    public class DynamicByteProvider : IByteProvider
    {
        private readonly List<byte> _bytes;

        public DynamicByteProvider(byte[] data)
        {
            _bytes = new List<byte>(data ?? new byte[0]);
        }

        public long Length
        {
            get { return _bytes.Count; }
        }

        public byte ReadByte(long index)
        {
            return _bytes[(int)index];
        }
    }

    public enum HexCasing
    {
        Upper = 0,
        Lower = 1
    }
}
