using System;
using System.Text;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Decodes base-64 text as the engine sends it (line breaks, padding and a trailing NUL allowed).
    /// </summary>
    public class Base64Decoder
    {
        private readonly char[] _source;

        public Base64Decoder(char[] source)
        {
            _source = source;
        }

        public byte[] GetDecoded()
        {
            var text = new StringBuilder(_source.Length);
            foreach (var c in _source)
            {
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/')
                {
                    text.Append(c);
                }
            }
            while (text.Length % 4 != 0)
            {
                text.Append('=');
            }
            return Convert.FromBase64String(text.ToString());
        }
    }
}
