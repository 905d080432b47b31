/*
 * Signs a string with RSA: it strips CR and LF, hashes the result with MD5, and reads the hash as
 * an integer via its hex form. That integer is raised to the private exponent modulo the modulus,
 * and the result is returned as hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LordaRio.Protection
{
	public class Signer
	{
        public static string GetSign(string toSign)
        {
			string Sign = "Sign";

            // Remove CR/LF
            toSign = toSign.Replace("\r", "").Replace("\n", "");

            string module = "516629233903484192664551095799928192265118835238011528138217170230794466872344152906090774116881751673263621780075689749812863015204099881168775901793839";
            string pub_key = "131088947";
            string priv_key = "<RSA_PRIVATE_EXPONENT_DECIMAL>";

    		BigInteger d = new BigInteger(priv_key, 10);
			BigInteger n = new BigInteger(module, 10);
			BigInteger e = new BigInteger(pub_key, 10);
	
			MD5 md5 = MD5.Create();          
			
        	byte[]  processed = md5.ComputeHash(Encoding.ASCII.GetBytes(toSign));
            
            BigInteger  b_processed = new BigInteger(processed);
            
            string      source = b_processed.ToHexString();
            
            // Reparsing the hex in base 16 turns the digest into the RSA input for the private-key
            // exponentiation.
            BigInteger  large = new BigInteger(source, 16);
			large = large.modPow(d, n);
			large.ToHexString();

            Sign = large.ToHexString();

            return Sign;
        }
    }
}
