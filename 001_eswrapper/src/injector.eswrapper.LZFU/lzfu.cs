/*
 * Wraps and unwraps RTF bodies behind a 16-byte header of four 32-bit fields: a size count, the
 * payload size, a format marker and a CRC of the payload. encode never compresses; it only
 * prepends a header carrying the uncompressed marker. decode reads the marker. For a compressed
 * stream it expands LZ-style references through a 4096-byte circular window that starts out
 * holding a fixed RTF prefix. For an uncompressed stream it returns the bytes after the header.
 */
using System;
using System.Text;
using injector.eswrapper.CRC32;

namespace injector.eswrapper.LZFU
{
    public class LZFu
    {
        /// <summary>
        /// Marker for an uncompressed payload, made of four characters packed high byte first;
        /// BitConverter later writes it in the machine's byte order.
        /// </summary>
        private static int UNCOMPRESSED = ('A' << 24 | 'L' << 16 | 'E' << 8 | 'M');
        /// <summary>
        /// Marker for a compressed payload; only decode checks for it, since encode never produces
        /// one.
        /// </summary>
        private static int COMPRESSED = ('u' << 24 | 'F' << 16 | 'Z' << 8 | 'L');
        /// <summary>
        /// Four 4-byte header fields: size count, payload size, marker, CRC.
        /// </summary>
        private static int HEADERSIZE = 16;

        /// <summary>
        /// Dictionary preload for decompression: decode copies it to the start of the window so
        /// early references can point into it, and its length sets where the first new byte is
        /// written.
        /// </summary>
        public static string LZFU_HEADER = @"{\rtf1\ansi\mac\deff0\deftab720{\fonttbl;}{\f0\fnil \froman \fswiss \fmodern \fscript " +
            @"\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\colortbl\red0\green0\blue0" + "\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";

        /// <summary>
        /// Always stores the input uncompressed; returns null for null or empty input. Example: a
        /// 100-byte input gives a 116-byte buffer with cbSize 112 and rawSize 100.
        /// </summary>
        public static byte[] encode(byte[] strRtf)
        {
            if (strRtf == null || strRtf.Length == 0)
                return null;

            int buffsize = HEADERSIZE + strRtf.Length;

            byte[] buffer = new byte[buffsize];

            Array.Copy(strRtf, 0, buffer, HEADERSIZE, strRtf.Length);

            // The size count covers every byte after the size field itself, so it is 4 less than
            // the whole buffer.
            int cbSize = buffsize - 4;
            int rawSize = strRtf.Length;
            int hdrSize = UNCOMPRESSED;

            // The CRC covers only the payload bytes at offset 16 onward, so filling in the header
            // afterwards does not affect it.
            int crc32 = CRC32.CRC32.Calculate(buffer, HEADERSIZE, strRtf.Length);

            // BitConverter uses the host's byte order, so on little-endian machines all four
            // fields are written little-endian.
            Array.Copy(BitConverter.GetBytes(cbSize), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(rawSize), 0, buffer, 4, 4);
            Array.Copy(BitConverter.GetBytes(hdrSize), 0, buffer, 8, 4);
            Array.Copy(BitConverter.GetBytes(crc32), 0, buffer, 12, 4);

            return buffer;
        }

        /// <summary>
        /// Returns null for null or short input, for an unknown marker and for most
        /// compressed-stream failures. A length mismatch after decompressing throws instead.
        /// </summary>
        public static byte[] decode(byte[] data)
        {
            if (data == null || data.Length < HEADERSIZE)
                return null;

            int cbSize = BitConverter.ToInt32(data, 0);
            int rawSize = BitConverter.ToInt32(data, 4);
            int hdrSize = BitConverter.ToInt32(data, 8);
            int crc32 = BitConverter.ToInt32(data, 12);

            if (hdrSize == COMPRESSED)
            {
                // every flag byte is followed by at most 8 references of 2 bytes each,
                // each reference expanding to at most 17 bytes
                long maxRawSize = (long)(data.Length - HEADERSIZE) * 8;
                // Rejects a negative or oversized declared size before it is used to allocate the
                // output buffer.
                if (rawSize < 0 || rawSize > maxRawSize)
                {
                    System.Diagnostics.Trace.WriteLine("Can`t decompress rtf: {0}", "invalid uncompressed size");
                    return null;
                }
                // The output is sized exactly by the declared rawSize, and every write loop stops
                // once it is full.
                byte[] buffer = new byte[rawSize];
                int uncompressedSize = 0;
                byte[] lzBuf = new byte[4096];
                
                try
                {
                    byte[] lzWords = System.Text.Encoding.Default.GetBytes(LZFU_HEADER);
                    // Copies LZFU_HEADER.Length bytes, so this assumes one byte per character in
                    // the default encoding. If fewer bytes come back, Array.Copy throws and the
                    // catch returns null.
                    Array.Copy(lzWords, 0, lzBuf, 0, LZFU_HEADER.Length);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Can`t decompress rtf: {0}", ex.Message);
                    return null;
                }
                // r is the window's write cursor and starts just past the preloaded prefix.
                int r = LZFU_HEADER.Length;
                int i = HEADERSIZE;
                // Each pass reads one flag byte that governs up to 8 following tokens. The loop
                // ends when the input runs out or the output is full.
                while (i < data.Length - 2 && uncompressedSize < buffer.Length)
                {
                    int flags = data[i++] & 0xFF;
                    
                    for (int j = 0; j < 8 && uncompressedSize < buffer.Length && i < data.Length; j++)
                    {
                        // Flags are consumed lowest bit first: a set bit means a two-byte
                        // reference, a clear bit means one literal byte.
                        bool flag = ((flags & 1) == 1);
                        flags = flags >> 1;
                        if (flag)
                        {
                            // A reference cut off at the end of the data ends this flag group
                            // without being used.
                            if (i + 1 >= data.Length)
                                break;
                            int b1 = data[i++] & 0xFF;
                            int b2 = data[i++] & 0xFF;
                            // The offset is 12 bits and the length is the low nibble plus 2, so 2
                            // to 17 bytes. Example: b1=0x12, b2=0x34 gives offset 0x123 (291) and
                            // length 4+2=6.
                            int offset = (b1 << 4) | (b2 >> 4);
                            int length = (b2 & 0xF) + 2;
                            try
                            {
                                int pos = offset;
                                for (int z = 0; z < length && uncompressedSize < buffer.Length; z++)
                                {
                                    buffer[uncompressedSize++] = lzBuf[pos];
                                    // Each copied byte is also written back at r, so a reference
                                    // may overlap the bytes it is producing. Both cursors wrap at
                                    // 4096.
                                    lzBuf[r] = lzBuf[pos];
                                    r = (r + 1) % 4096;
                                    pos = (pos + 1) % 4096;
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine("Can`t decompress rtf: {0}", ex.Message);
                                return null;
                            }
                        }
                        else
                        {
                            // Literals go into both the window and the output, so later references
                            // can reach them.
                            lzBuf[r] = data[i];
                            r = (r + 1) % 4096;
                            buffer[uncompressedSize++] = data[i++];
                        }
                    }
                }
                // Input that ends early leaves uncompressedSize short of rawSize, and that case
                // throws rather than returning null.
                if (uncompressedSize != rawSize)
                {
                    throw new Exception(String.Format("Error decompressing RTF! Expected {0} bytes, got {1} bytes\n", rawSize, uncompressedSize));
                }
                return buffer;
            }
            else if (hdrSize == UNCOMPRESSED)
            {
                // The uncompressed branch returns everything after the header, whatever rawSize
                // declares.
                byte[] buffer = new byte[data.Length - HEADERSIZE];
                Array.Copy(data, HEADERSIZE, buffer, 0, data.Length - HEADERSIZE);
                return buffer;

            }
            return null;
        }

    }
}
