// Stand-in for the public big-integer class the protection code names (Chew Keong TAN's API), over System.Numerics.
using System;
using System.Globalization;
using System.Text;

public class BigInteger
{
    private readonly System.Numerics.BigInteger _value;

    private BigInteger(System.Numerics.BigInteger value)
    {
        _value = value;
    }

    /// <summary>
    /// Unsigned big-endian bytes.
    /// </summary>
    public BigInteger(byte[] data)
    {
        var littleEndian = new byte[data.Length + 1];
        for (int i = 0; i < data.Length; i++)
        {
            littleEndian[i] = data[data.Length - 1 - i];
        }
        _value = new System.Numerics.BigInteger(littleEndian);
    }

    /// <summary>
    /// Parses digits of the radix; a character that is no digit of it throws.
    /// </summary>
    public BigInteger(string value, int radix)
    {
        System.Numerics.BigInteger result = System.Numerics.BigInteger.Zero;
        foreach (char c in value.ToUpperInvariant())
        {
            int digit = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : radix;
            if (digit >= radix)
            {
                throw new ArithmeticException("Invalid string in constructor.");
            }
            result = result * radix + digit;
        }
        _value = result;
    }

    public BigInteger modPow(BigInteger exp, BigInteger n)
    {
        return new BigInteger(System.Numerics.BigInteger.ModPow(_value, exp._value, n._value));
    }

    public string ToHexString()
    {
        string hex = _value.ToString("X", CultureInfo.InvariantCulture).TrimStart('0');
        return hex.Length == 0 ? "0" : hex;
    }
}
