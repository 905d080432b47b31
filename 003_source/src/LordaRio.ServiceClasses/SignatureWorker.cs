using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Reads the time stamp of a file's Authenticode signature.
    /// </summary>
    public static class SignatureWorker
    {
        private const string CounterSignatureOid = "1.2.840.113549.1.9.6";
        private const string Rfc3161TimestampOid = "1.3.6.1.4.1.311.3.3.1";

        /// <summary>
        /// The time the signature of the executable was stamped; throws when it has none.
        /// </summary>
        public static DateTime GetTimestamp(string path)
        {
            var signature = new SignedCms();
            signature.Decode(ReadCertificateTable(File.ReadAllBytes(path)));
            foreach (SignerInfo signer in signature.SignerInfos)
            {
                foreach (SignerInfo counterSigner in signer.CounterSignerInfos)
                {
                    DateTime time;
                    if (TryGetSigningTime(counterSigner, out time))
                    {
                        return time;
                    }
                }
                foreach (CryptographicAttributeObject attribute in signer.UnsignedAttributes)
                {
                    if (attribute.Oid.Value != Rfc3161TimestampOid && attribute.Oid.Value != CounterSignatureOid)
                    {
                        continue;
                    }
                    foreach (AsnEncodedData value in attribute.Values)
                    {
                        var token = new SignedCms();
                        token.Decode(value.RawData);
                        foreach (SignerInfo tokenSigner in token.SignerInfos)
                        {
                            DateTime time;
                            if (TryGetSigningTime(tokenSigner, out time))
                            {
                                return time;
                            }
                        }
                    }
                }
            }
            throw new CryptographicException("The signature has no time stamp.");
        }

        private static bool TryGetSigningTime(SignerInfo signer, out DateTime time)
        {
            foreach (CryptographicAttributeObject attribute in signer.SignedAttributes)
            {
                foreach (AsnEncodedData value in attribute.Values)
                {
                    var signingTime = value as Pkcs9SigningTime;
                    if (signingTime != null)
                    {
                        time = signingTime.SigningTime.ToLocalTime();
                        return true;
                    }
                }
            }
            time = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// The PKCS #7 blob of the PE file's certificate table (data directory 4).
        /// </summary>
        private static byte[] ReadCertificateTable(byte[] image)
        {
            int peOffset = BitConverter.ToInt32(image, 0x3C);
            int optionalHeader = peOffset + 24;
            bool pe32Plus = BitConverter.ToUInt16(image, optionalHeader) == 0x20B;
            int securityDirectory = optionalHeader + (pe32Plus ? 112 : 96) + 4 * 8;
            int tableOffset = BitConverter.ToInt32(image, securityDirectory);
            int tableSize = BitConverter.ToInt32(image, securityDirectory + 4);
            if (tableOffset <= 0 || tableSize <= 8)
            {
                throw new CryptographicException("The file is not signed.");
            }
            int certificateLength = BitConverter.ToInt32(image, tableOffset);
            var blob = new byte[certificateLength - 8];
            Array.Copy(image, tableOffset + 8, blob, 0, blob.Length);
            return blob;
        }
    }
}
