/*
 * Turns a file name into a byte record and signs it. CryptFilename creates a log folder named
 * after the product string ID under the user's personal folder, then passes the file name to
 * CryptFilenameWithLog. That method encodes the name as UTF-16, appends the license version plus
 * one as a single byte followed by three zero bytes, and signs the result with GetSign. The
 * signature comes back through the ref argument as ASCII hex ending in a NUL byte, and the record
 * is the return value. _protectionLogPath remembers the last log file used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using System.Security.Cryptography;

namespace LordaRio.Protection
{
    static class ProtectionCrypt
    {
        /// <summary>
        /// Форматирование имени файла, представленного в unicode-строке в
        /// внутреннюю структуру, выдержку цифровой подписи
        /// </summary>        
        [ExcludeFromCodeCoverage]
        public static byte[] CryptFilenameWithLog(string file, ref byte[] signature, int licenseVersion, string wLogName)
        {
            // A StreamWriter opened on a path creates the log file or overwrites an existing one.
            StreamWriter logFile = new StreamWriter(wLogName);
            _protectionLogPath = wLogName;
            byte[] byteArrFilename;
            List<byte> lstByteArrWithEncInfo;
            List<byte> lSignature;

            UnicodeEncoding unicode = new UnicodeEncoding();

            // The stored byte is one higher than the argument, for example 2 becomes 3. The later
            // byte cast keeps only the low 8 bits, so 255 becomes 0.
            licenseVersion++;

            // transforming file into byte array
            byteArrFilename = unicode.GetBytes(file);


            logFile.WriteLine(
                "Default Encoding: name=\"{0}\"", unicode.EncodingName);
            logFile.WriteLine(
                "Unicode filename: [{0}]\n[{1}]",
                    unicode.GetString(byteArrFilename, 0, byteArrFilename.Length),
                        BitConverter.ToString(byteArrFilename));

            // concatenating code of process (it depends on process version)
            // with filename
            lstByteArrWithEncInfo = new List<byte>(byteArrFilename);
            lstByteArrWithEncInfo.Add((byte)licenseVersion);
            lstByteArrWithEncInfo.Add((byte)0);
            lstByteArrWithEncInfo.Add((byte)0);
            lstByteArrWithEncInfo.Add((byte)0);

            string wSign = GetSign(lstByteArrWithEncInfo.ToArray());
            lSignature = new List<byte>(Encoding.ASCII.GetBytes(wSign));

            // The trailing NUL lets the signature be read as a C-style string.
            lSignature.Add((byte)0);        // string finalizer

            signature = lSignature.ToArray();
            logFile.Close();

            return lstByteArrWithEncInfo.ToArray();
        }

        /// <summary>
        /// сведение имени файла к байтовой цепочке, хранящей процесс
        /// и дайджест имени файла
        /// </summary>
        /// <param name="file">имя файла</param>
        /// <param name="signature">дайджест файла</param>
        /// <param name="licenseVersion">индекс процесса</param>
        /// <returns></returns>
        public static byte[] CryptFilename(
            string file, ref byte[] signature, int licenseVersion, string ProductStringID)
        {
            // Отладочный лог.
            string wLogName = "";

            string wLogFileName = Path.GetFileNameWithoutExtension(file);
            string logFolder = String.Format("{0}\\{1}",
                            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            ProductStringID);

            try
            {
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception)
            {
                // If the folder cannot be created, an empty record is returned, the signature
                // argument is left unchanged and no log is written.
                return new byte[] { };
            }

            // For example, the file "C:\data\report.txt" logs to "protectlog.report.log" inside
            // the folder.
            wLogName = String.Format("{0}\\protectlog.{1}.log", logFolder, wLogFileName);
            return CryptFilenameWithLog(file, ref signature, licenseVersion, wLogName);
        }

        /// <summary>
        /// Вычисление значения цифровой подписи по назначенному алгоритму
        /// </summary>        
        static string GetSign(byte[] toSign)
        {
            string resultStr;
    
            #region signature data
            string prime = "<SIGNATURE_PRIME>";
            string exp = "<SIGNATURE_EXPONENT>";
            BigInteger bigExp = new BigInteger(exp, 10);
            BigInteger bigPrime = new BigInteger(prime, 10);
            #endregion signature data

            #region md5 init
            // md5 initialize
            MD5 md5 = MD5.Create();
            #endregion md5 init

            // The MD5 digest becomes a BigInteger and is written out as hex. It is parsed back in
            // base 16, raised to the exponent modulo the prime, and the result is returned as hex.
            Byte[] inptBytes = md5.ComputeHash(toSign);

            BigInteger bigdigest = new BigInteger(inptBytes);
            string hexDig = bigdigest.ToHexString();
            BigInteger msg = new BigInteger(hexDig, 16);

            // hested md5 code was signed to authorize
            bigdigest = msg.modPow(bigExp, bigPrime);
            resultStr = bigdigest.ToHexString();

            return resultStr;
        }

        /// <summary>
        /// Returns the log path from the last CryptFilenameWithLog call, or "" before any call.
        /// </summary>
        public static string GetProtectionLogPath()
        {
            return _protectionLogPath;
        }
        static string _protectionLogPath = "";
    }
}
