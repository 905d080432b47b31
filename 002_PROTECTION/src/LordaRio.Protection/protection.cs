/*
 * Decodes a base-62 serial key into a FullProductInfo and checks it against a product code and a
 * point in time. xSerialChecker converts the key text into a string of '0'/'1' characters with
 * xNumber.ConvertTo. xNumber.ParseString then walks that bit string as a chain of records, each a
 * 5-bit type followed by a fixed-length payload, and fills the struct passed by ref. Records set
 * the generation ID, expiration day, license ID and product list, and a type-3 record holds a
 * CRC-16 of every bit before its payload. GetSerialInfo rejects keys missing a required record,
 * then reports whether the product is present and unexpired; GetKeyProducts returns the product
 * list without those checks.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security;


namespace LordaRio.Protection
{
    internal enum ErrorCodes
    {
        ERR_OK = 0,
        ERR_SOCKET = 1,
        ERR_CONNECT = 2,
        ERR_SEND = 3,
        ERR_RECEIVE = 4,
        ERR_REQUEST = 5,
        ERR_BAD_RESPOND = 6,
        ERR_RSA = 7,
        ERR_BUFFER = 8,
        ERR_INTER_SERVER = 9,
        ERR_CANCEL_RECORD = 10,
        ERR_LIMIT_RECORDS = 11,
        ERR_HIDS_LIMIT = 12,
        ERR_UNKNOWN_KEY = 13,
        ERR_UNKNOWN_ERROR = 14
    }

    /// <summary>
    /// Fields follow the order and widths of the Win32 SYSTEM_INFO structure, with IntPtr for the
    /// pointer-sized members so the default sequential layout matches in both 32- and 64-bit
    /// processes.
    /// </summary>
    internal struct SystemInfo
    {
        public uint oem;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public IntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }

    /// <summary>
    /// Being a struct, it is copied on assignment, so the parser takes it by ref to let scalar
    /// fields set in each handler reach the caller; nProducts is an array, so its contents are
    /// shared by every copy.
    /// </summary>
    internal struct FullProductInfo
    {
        /// <summary>
        /// Only the first nProductCount entries are meaningful; with 100 slots, a key expanding to
        /// more than 100 codes makes the next write throw IndexOutOfRangeException.
        /// </summary>
        public ushort[] nProducts;
        public long nGenID;
        public int nExpirationTime;
        public int nProductCount;
        public int nLicenseID;
        /// <summary>
        /// Set to 1 once a type-3 record's CRC matched, otherwise 0.
        /// </summary>
        public int nIsValidCheckSumm;
        /// <summary>
        /// The int argument is not read; the constructor exists so nProducts gets allocated, which
        /// a default struct value would leave null.
        /// </summary>
        public FullProductInfo(int st)
        {
            nGenID = 0;
            nExpirationTime = 0;
            nProductCount = 0;
            nLicenseID = 0;
            nIsValidCheckSumm = 0;
            nProducts = new ushort[100];
        }
    }

    /// <summary>
    /// Character arrays are handled C-style throughout: a '\0' marks the logical end, and
    /// GetCharLen measures up to it rather than using Length. An instance holds no per-key state,
    /// only the digit alphabet, record lengths and bundle tables.
    /// </summary>
    class xNumber
    {
        /// <summary>
        /// Returns the characters before the first '\0', or the whole array if there is none; an
        /// empty array gives "".
        /// </summary>
        public string CharToString(char[] cch)
        {
            int len = cch.Length;
            string xStr = "";
            for (int i = 0; i < len; i++)
            {
                if (cch[i] == '\0') break;
                xStr += cch[i];
            }
            return (xStr);
        }
        public int GetCharLen(char[] cch)
        {
            string xStr = CharToString(cch);
            return (xStr.Length);
        }
        /// <summary>
        /// Returns a new array trimmed to the logical length, dropping the '\0' and anything after
        /// it.
        /// </summary>
        private char[] CopyFrom(char[] cch)
        {
            string xStr = CharToString(cch);
            return xStr.ToCharArray();
        }

        /// <summary>
        /// Codes 0 to 63 can be set by the type-4 bitmask; codes above 63 can only come from a
        /// type-2 record, and several of those are bundles expanded by GetProductsFromCode.
        /// </summary>
        enum PRODUCTS
        {
            xr = 0,
            wr = 1,
            ppr = 2,
            ar = 3,
            er = 4,
            msr = 5,
            pelnerix = 10,
            mls = 105,
            olr = 6,
            oer = 7,
            mr = 9,
            zr = 8,
            bkr = 22,
            pir = 23,
            reg = 21,
            myr = 20,
            ora = 19,
            ibr = 18,
            wkd = 17,
            pxr = 16,
            psr = 24,
            sbr = 15,
            wkw = 14,
            pbr = 13,
            wkx = 12,
            dbf = 11,
            onr = 25,
            fmr = 26,
            lnr = 27,
            prr = 28,
            prs = 29,
            msv = 52,
            adr = 30,
            btr = 31,
            wpr = 32,
            qbr = 51,
            pdf = 33,
            oow = 34,
            orm = 111,
            mhd = 35,
            mhi = 36,
            mhf = 37,
            mhr = 40,
            mhc = 38,
            mhv = 50,
            ooc = 39,
            uol = 42,
            esv = 44,
            spr = 45,
            spd = 46,
            esd = 47,
            sar = 48,
            phr = 49,
            fru = 43,
            pgr = 41,
            mlc = 104,
            mhs = 103,
            dbr = 101,
            or = 110,
            wkr = 112
        };

        /// <summary>
        /// Read only up to the matching ProductCount constant, so adding or removing an entry here
        /// needs that constant changed too.
        /// </summary>
        private int[] OrComponents = new int[] { (int)PRODUCTS.fru,
                                                  (int)PRODUCTS.mhf,
                                                  (int)PRODUCTS.oer,
                                                  (int)PRODUCTS.onr,
                                                  (int)PRODUCTS.ooc,
		                                          (int)PRODUCTS.oow,
		                                          (int)PRODUCTS.pir,
		                                          (int)PRODUCTS.ppr,
		                                          (int)PRODUCTS.uol,
		                                          (int)PRODUCTS.wkd,
		                                          (int)PRODUCTS.wkw,
		                                          (int)PRODUCTS.wkx,
		                                          (int)PRODUCTS.wpr,
		                                          (int)PRODUCTS.wr,
		                                          (int)PRODUCTS.xr,
		                                          (int)PRODUCTS.zr};

        /// <summary>
        /// The 16 components of or followed by 13 more.
        /// </summary>
        private int[] OrmComponents = new int[] { (int)PRODUCTS.fru,
                                                  (int)PRODUCTS.mhf,
                                                  (int)PRODUCTS.oer,
                                                  (int)PRODUCTS.onr,
                                                  (int)PRODUCTS.ooc,
                                                  (int)PRODUCTS.oow,
                                                  (int)PRODUCTS.pir,
                                                  (int)PRODUCTS.ppr,
                                                  (int)PRODUCTS.uol,
                                                  (int)PRODUCTS.wkd,
                                                  (int)PRODUCTS.wkw,
                                                  (int)PRODUCTS.wkx,
                                                  (int)PRODUCTS.wpr,
                                                  (int)PRODUCTS.wr,
                                                  (int)PRODUCTS.xr,
                                                  (int)PRODUCTS.zr,
                                                  (int)PRODUCTS.ar,
                                                  (int)PRODUCTS.bkr,
                                                  (int)PRODUCTS.olr,
                                                  (int)PRODUCTS.prr,
                                                  (int)PRODUCTS.mr,
                                                  (int)PRODUCTS.qbr,
                                                  (int)PRODUCTS.pbr,
                                                  (int)PRODUCTS.pdf,
                                                  (int)PRODUCTS.psr,
                                                  (int)PRODUCTS.mhd,
                                                  (int)PRODUCTS.mhc,
                                                  (int)PRODUCTS.mhi,
                                                  (int)PRODUCTS.mhr};

        /// <summary>
        /// Lengths in bit characters: every record is a PACKET_HEADER_LEN type field followed by a
        /// payload of PACKET_TYPE_n_LEN characters for type n.
        /// </summary>
        private int PACKET_HEADER_LEN;
        private int PACKET_TYPE_0_LEN;
        private int PACKET_TYPE_2_LEN;
        private int PACKET_TYPE_1_LEN;
        private int PACKET_TYPE_3_LEN;
        private int PACKET_TYPE_4_LEN;
        private int PACKET_TYPE_5_LEN;
        private int PACKET_TYPE_6_LEN;
        private int[] MlcComponents = new int[] { (int)PRODUCTS.olr,
                                                  (int)PRODUCTS.oer,
                                                  (int)PRODUCTS.uol };

        private int[] MlsComponents = new int[] { (int)PRODUCTS.olr,
                                                  (int)PRODUCTS.oer,
                                                  (int)PRODUCTS.uol,
                                                  (int)PRODUCTS.pelnerix,
                                                  (int)PRODUCTS.esd,
                                                  (int)PRODUCTS.er};

        private int[] MhsComponents = new int[] { (int)PRODUCTS.mhc,
                                                  (int)PRODUCTS.mhd,
                                                  (int)PRODUCTS.mhf,
                                                  (int)PRODUCTS.mhi,
                                                  (int)PRODUCTS.mhr,
                                                  (int)PRODUCTS.mhv};

        /// <summary>
        /// Bundles overlap (wkd is in this list, OrComponents and WkrComponents), so a key with
        /// several bundles can hold the same code more than once.
        /// </summary>
        private int[] DbrComponents = new int[] { (int)PRODUCTS.ar,
                                                  (int)PRODUCTS.msr,
                                                  (int)PRODUCTS.wkd,
                                                  (int)PRODUCTS.dbf,
                                                  (int)PRODUCTS.fmr,
                                                  (int)PRODUCTS.ibr,
                                                  (int)PRODUCTS.myr,
                                                  (int)PRODUCTS.ora,
                                                  (int)PRODUCTS.pxr,
                                                  (int)PRODUCTS.pgr,
                                                  (int)PRODUCTS.sbr,
                                                  (int)PRODUCTS.sar};

        private int[] WkrComponents = new int[] { (int)PRODUCTS.wkd, (int)PRODUCTS.wkw, (int)PRODUCTS.wkx };

        /// <summary>
        /// 16383 is 2^14 - 1, the largest value the 14-bit type-1 payload can hold; an expiration
        /// equal to it, or an absent type-1 record, means no expiry.
        /// </summary>
        public int MAX_TIME = 16383;
        /// <summary>
        /// Each count equals the length of its component array and bounds the loop in
        /// GetProductsFromCode.
        /// </summary>
        private const int OrProductCount = 16;
        private const int OrmProductCount = 29;
        private const int MlcProductCount = 3;
        private const int MlsProductCount = 6;
        private const int MhsProductCount = 6;
        private const int DbrProductCount = 12;
        private const int WkrProductCount = 3;

        private char[] m_sChars;

        public xNumber()
        {
            PACKET_HEADER_LEN = 5;
            PACKET_TYPE_0_LEN = 16;
            PACKET_TYPE_2_LEN = 8;
            PACKET_TYPE_1_LEN = 14;
            PACKET_TYPE_3_LEN = 16;
            PACKET_TYPE_4_LEN = 64;
            PACKET_TYPE_5_LEN = 4;
            PACKET_TYPE_6_LEN = 32;

            // The 85-slot array is replaced at once by the string's own array. A character's digit
            // value is its index, so base 2 uses "01" and base 62 uses 0-9, A-Z, a-z in that
            // order.
            m_sChars = new char[85];
            string xStr = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz!" + @"""#$%&'()*+,-./{|}~? ";
            m_sChars = xStr.ToCharArray();
        }

        /// <summary>
        /// nFinish is used as a count of characters, not an end index. The result is one slot
        /// longer so its last slot stays '\0'. Returns null when the span runs past the logical
        /// length, which is how the parser detects the end of the bit string; e.g. with 20
        /// characters, Mid(s, 16, 5) gives null because 21 &gt; 20.
        /// </summary>
        private char[] Mid(char[] sIn, int nStart, int nFinish)
        {
            char[] sStr = new char[nFinish + 1];
            int nT = nStart + nFinish;
            if (nT > GetCharLen(sIn)) return null;
            int s = 0;
            for (int n = nStart; n < nT; n++)
            {
                sStr[s] = sIn[n];
                s++;
            }
            return sStr;
        }

        /// <summary>
        /// Linear search returning the first index of xChar in sChars, or -1.
        /// </summary>
        private int strcspn(char[] sChars, char xChar)
        {
            int nRetVal = -1;
            int i = 0;
            foreach (char c in sChars)
            {
                if (c == xChar)
                {
                    nRetVal = i;
                    break;
                }
                i++;
            }
            return nRetVal;
        }

        /// <summary>
        /// Digit value of a character: its index in m_sChars, or -1 for characters outside it.
        /// </summary>
        private int FromChar(char xChar)
        {
            char[] cTmp = new char[2];
            cTmp[0] = xChar;
            int nRetPos = strcspn(m_sChars, xChar);
            if (nRetPos != -1) return nRetPos;
            return -1;
        }

        /// <summary>
        /// Inverse of FromChar. -1 maps to '\0'; values at or beyond the alphabet's logical length
        /// throw InvalidOperationException. ConvertTo only passes remainders below the target base,
        /// so bases within the alphabet never reach the throw.
        /// </summary>
        private char FromInt(int nValue)
        {
            int nTmp = nValue;
            char xRet = '\0';
            if (nTmp < GetCharLen(m_sChars))
            {
                if (nTmp != -1)
                    xRet = m_sChars[nTmp];
            }
            else
                throw new InvalidOperationException();

            return xRet;
        }

        /// <summary>
        /// Reverses the logical characters of sIn in place and returns the same array; the copy
        /// keeps the original order while writing. E.g. "abc\0" becomes "cba\0", and anything after
        /// the first '\0' is left as it was.
        /// </summary>
        private char[] MakeReverse(char[] sIn)
        {
            char[] sReversed = new char[GetCharLen(sIn) + 1];
            sIn.CopyTo(sReversed, 0);
            int nFirst = GetCharLen(sIn);
            int i = 0;
            for (int n = nFirst; i < n; i++)
                sIn[i] = sReversed[nFirst - i - 1];
            return sIn;
        }
        /// <summary>
        /// Passes 0 for nBaseCheck.
        /// </summary>
        public int ConvertTo(char[] sInValue, int nOldBase, int nNewBase, ref char[] sOut)
        {
            return ConvertTo(sInValue, nOldBase, nNewBase, ref sOut, 0);
        }
        /// <summary>
        /// Arbitrary-precision base conversion. Digits go into pMass least significant first, with
        /// pMass[0] holding their count; the number is divided by nNewBase repeatedly, each
        /// remainder giving the next output digit from the low end. The '\0'-terminated result goes
        /// to sOut, and the returned code is 0.
        /// </summary>
        public int ConvertTo(char[] sInValue, int nOldBase, int nNewBase, ref char[] sOut, int nBaseCheck)
        {
            // Works on a copy because MakeReverse reverses in place, leaving the caller's array
            // untouched.
            char[] sTmp = new char[GetCharLen(sInValue) + 1];
            sInValue.CopyTo(sTmp, 0);
            int nProgresscode = 0;
            int inTmpLen = GetCharLen(sTmp);
            int[] pMass = new int[inTmpLen + 1];

            char[] sReversed = MakeReverse(sTmp);
            int s = 0;
            // Characters that are not digits of nOldBase are skipped, not rejected, so a base-62
            // key containing '-' or spaces decodes as if they were absent. An empty or fully
            // skipped input leaves pMass[0] at 0, and the result is "0".
            for (int n = 0; n < GetCharLen(sReversed); n++)
            {
                int z = FromChar(sReversed[n]);
                if (z != -1 && z < nOldBase)
                {
                    s++;
                    pMass[s] = z;
                }
            }
            pMass[0] = s;

            int _remaind = 0;
            char[] outstr = new char[1];
            // pMass2 is the one-digit number whose digit is nNewBase, used as the loop bound.
            int[] pMass2 = new int[2];
            pMass2[0] = 1;
            pMass2[1] = nNewBase;
            char c = '.';
            int t = 0;

            // Compare goes by digit count first, so when nOldBase is below nNewBase a multi-digit
            // value can take one extra division and leave a leading zero. Converting "10" from
            // base 2 to 10: pMass is [2, 0, 1], the first Divide returns 2 and leaves [1, 0], the
            // loop stops, the last Divide emits 0, and the reversed output is "02", which
            // Int32.Parse still reads as 2.
            while (Compare(pMass, pMass2) != -1)
            {
                _remaind = Divide(pMass, nNewBase, nOldBase);
                c = FromInt(_remaind);

                // outstr grows by one slot per digit, copied into an array of t + 1, so a free
                // slot is always ready for the next digit.
                outstr[t] = c;
                t++;
                char[] sTmp2 = new char[GetCharLen(outstr)];
                outstr.CopyTo(sTmp2, 0);
                outstr = new char[t + 1];
                sTmp2.CopyTo(outstr, 0);
            }

            // The loop exits with a value below nNewBase still undivided; this last Divide emits
            // it as the most significant output digit.
            _remaind = Divide(pMass, nNewBase, nOldBase);
            c = FromInt(_remaind);

            outstr[t] = c;
            t++;
            char[] sTmp3 = new char[outstr.Length];
            outstr.CopyTo(sTmp3, 0);
            outstr = new char[t + 1];
            sTmp3.CopyTo(outstr, 0);
            // Terminated and then reversed, since digits were produced least significant first.
            outstr[t] = '\0';
            sOut = MakeReverse(outstr);
            return nProgresscode;
        }

        /// <summary>
        /// In-place long division of the base-nOldBase number in pMass by divider, from the most
        /// significant digit down; returns the remainder. Base 2 example: [3, 1, 0, 1] (value 5)
        /// divided by 2 becomes [2, 0, 1] (value 2) and returns 1.
        /// </summary>
        private int Divide(int[] pMass, int divider, int nOldBase)
        {
            int n_count = pMass[0];
            int _base = nOldBase;
            int _remaind = 0;

            for (int i = pMass[0]; i >= 1; i--)
            {
                _remaind = (_remaind * _base) + pMass[i];
                pMass[i] = _remaind / divider;
                _remaind %= divider;
            }

            // Trimming leading zero digits lets later Compare calls, which go by digit count, see
            // the true length; at least one digit always remains.
            while (pMass[0] > 1 && pMass[pMass[0]] == 0)
            {
                pMass[0]--;
            }
            return _remaind;
        }
        /// <summary>
        /// Fewer digits means smaller; with equal counts, digits compare from the most significant
        /// end. Returns -1, 0 or 1, and is exact only when neither number has leading zero digits.
        /// </summary>
        private int Compare(int[] pMass, int[] pMass2)
        {
            if (pMass[0] < pMass2[0])
            {
                return (-1);
            }
            if (pMass[0] > pMass2[0])
            {
                return (1);
            }

            // lengths are equivalent
            for (int i = pMass[0]; i >= 1; i--)
            {
                if (pMass[i] < pMass2[i])
                {
                    return (-1);
                }
                if (pMass[i] > pMass2[i])
                {
                    return (1);
                }
            }
            return 0;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, most significant bit first and no
        /// final XOR, over the low byte of each of the first len characters. The input here is
        /// '0'/'1' text, so the bytes hashed are 0x30 and 0x31, not packed bits.
        /// </summary>
        private ushort GetCrc16(char[] pcBlock, ushort len)
        {
            ushort crc = 0xFFFF;
            int i;
            int n = 0;
            while (len-- != 0)
            {
                byte b = (byte)pcBlock[n];
                n++;
                crc ^= (ushort)(b << 8);

                for (i = 0; i < 8; ++i)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return crc;
        }

        /// <summary>
        /// Each handler returns the index after its record or -1, and the loop stops on -1 or when
        /// no full header remains. The return value is 0 whatever happened, so callers judge
        /// success from the fields of fpi.
        /// </summary>
        public int ParseString(char[] sValue, ref FullProductInfo fpi)
        {
            int nRet = 0;

            char[] _sBinary;

            _sBinary = new char[GetCharLen(sValue) + 1];
            _sBinary = CopyFrom(sValue);
            // Parsing starts at index 1, so the character at index 0 is never read as part of a
            // record, though the type-3 checksum covers it.
            int nNextPos = 1;
            int nType = 0;
            while ((nNextPos != -1) && (nType != -1))
            {
                nType = GetHeaderType(nNextPos, _sBinary);
                if (nType != -1)
                    nNextPos = GetHeaderData(nType, _sBinary, nNextPos, ref fpi);
            }
            return nRet;
        }



        /// <summary>
        /// Reads the 5-character header at nPos as a binary number from 0 to 31, or returns -1 when
        /// fewer than 5 characters remain. Values above 6 make GetHeaderData return -1, which ends
        /// the parse.
        /// </summary>
        private int GetHeaderType(int nPos, char[] sBinary)
        {
            int retVal = 0;
            char[] sType = Mid(sBinary, nPos, PACKET_HEADER_LEN);
            if (sType == null) return -1;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            retVal = Int32.Parse(xTmpStr);

            if (GetCharLen(sType) <= 0) { retVal = -1; }
            return retVal;
        }

        /// <summary>
        /// Returns the next parse position, or -1 for an unknown type or a failed handler.
        /// </summary>
        private int GetHeaderData(int nHeaderType, char[] sBinary, int nPos, ref FullProductInfo fpi)
        {
            int nLength = 0;
            if (nHeaderType == 0)
            {
                nLength = ProcessType0(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 1)
            {
                nLength = ProcessType1(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 2)
            {
                nLength = ProcessType2(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 3)
            {
                nLength = ProcessType3(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 4)
            {
                nLength = ProcessType4(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 5)
            {
                nLength = ProcessType5(sBinary, nPos, ref fpi);
            }
            else if (nHeaderType == 6)
            {
                nLength = ProcessType6(sBinary, nPos, ref fpi);
            }
            else
                nLength = -1;
            return nLength;
        }
        /// <summary>
        /// Type 0 carries a 16-bit generation ID; a later type-0 or type-6 record overwrites it.
        /// </summary>
        private int ProcessType0(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;
            // A truncated payload makes Mid return null and ends the parse with -1; every handler
            // below opens with the same check.
            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_0_LEN);
            if (sType == null) return -1;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            long nGenID = Int64.Parse(xTmpStr);
            fpi.nGenID = nGenID;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_0_LEN;
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 1 carries a 14-bit expiration from 0 to 16383, a day number that GetSerialInfo
        /// compares with the days elapsed since the start of 2000.
        /// </summary>
        private int ProcessType1(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_1_LEN);
            if (sType == null) return -1;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            int nTime = Int32.Parse(xTmpStr);
            fpi.nExpirationTime = nTime;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_1_LEN;
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 2 carries an 8-bit product code from 0 to 255. Because of bundle expansion, one
        /// record can add up to 30 entries (orm plus its 29 components).
        /// </summary>
        private int ProcessType2(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_2_LEN);

            if (sType == null) return -1;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_2_LEN;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            int nLocalType = Int32.Parse(xTmpStr);
            GetProductsFromCode(nLocalType, ref fpi);
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 3 carries a 16-bit CRC compared with GetCrc16 of every character from index 0
        /// through this record's header, so records before it are covered and records after it are
        /// not. On mismatch the parse stops here with nIsValidCheckSumm at 0, and GetSerialInfo
        /// then returns -1.
        /// </summary>
        private int ProcessType3(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_3_LEN);
            if (sType == null) return -1;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_3_LEN;
            int nCRC = 0;

            char[] sDecodedCRC = null;
            ConvertTo(sType, 2, 10, ref sDecodedCRC);
            string xTmpStr = CharToString(sDecodedCRC);
            int nSavedCRC = Int32.Parse(xTmpStr);

            // Mid yields nPos + 5 characters plus a '\0', and CopyFrom trims the '\0'; e.g. a
            // type-3 header at index 40 hashes characters 0 through 44.
            char[] sIn2 = Mid(sIn, 0, (nPos + PACKET_HEADER_LEN));
            char[] sByte = new char[GetCharLen(sIn2)];
            sByte = CopyFrom(sIn2);
            nCRC = GetCrc16(sByte, (ushort)GetCharLen(sIn2));

            if (nSavedCRC != nCRC)
            {
                fpi.nIsValidCheckSumm = 0;
                return -1;
            }
            else fpi.nIsValidCheckSumm = 1;
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 4 is a 64-character product bitmask: a '1' at index i adds product 63 - i, so the
        /// last character stands for product 0 and the first for product 63. E.g. '1' at indices 61
        /// and 63 adds products 2 and 0, in that order. Codes are appended after any already
        /// present, without a duplicate check.
        /// </summary>
        private int ProcessType4(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_4_LEN);
            if (sType == null) return -1;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_4_LEN;

            for (int i = 0; i < PACKET_TYPE_4_LEN; i++)
            {
                int nIsAvailProduct = FromChar(sType[i]);
                if (nIsAvailProduct == 1)
                {
                    int nLocalType = PACKET_TYPE_4_LEN - i - 1;
                    ushort n16 = (ushort)(nLocalType);
                    fpi.nProducts[fpi.nProductCount] = n16;
                    fpi.nProductCount = fpi.nProductCount + 1;
                }
            }
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 5 carries a 4-bit license ID from 0 to 15, handed to callers as LicenseType.
        /// </summary>
        private int ProcessType5(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_5_LEN);
            if (sType == null) return -1;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_5_LEN;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            int nLicenseType = Int32.Parse(xTmpStr);
            fpi.nLicenseID = nLicenseType;
            return (nPos + nRetVal);
        }

        /// <summary>
        /// Type 6 carries a 32-bit generation ID into the same field as type 0; parsing as Int64
        /// lets values up to 2^32 - 1 fit.
        /// </summary>
        private int ProcessType6(char[] sIn, int nPos, ref FullProductInfo fpi)
        {
            int nRetVal = 0;

            char[] sType = Mid(sIn, nPos + PACKET_HEADER_LEN, PACKET_TYPE_6_LEN);
            if (sType == null) return -1;
            char[] sDecodedType = null;
            ConvertTo(sType, 2, 10, ref sDecodedType);
            string xTmpStr = CharToString(sDecodedType);
            long nGenID = Int64.Parse(xTmpStr);
            fpi.nGenID = nGenID;
            nRetVal = PACKET_HEADER_LEN + PACKET_TYPE_6_LEN;
            return (nPos + nRetVal);
        }

        // экспанд продуктов в комплексиках
        private void GetProductsFromCode(int productCode, ref FullProductInfo fpi)
        {
            // A bundle code appends itself and then its components; any other code, including ones
            // not in PRODUCTS, is appended alone. E.g. code 112 (wkr) appends 112, 17, 14, 12 and
            // raises nProductCount by 4.
            int nProduct = productCode;

            switch (nProduct)
            {
                case (int)PRODUCTS.or:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.or;
                    fpi.nProductCount = fpi.nProductCount + 1;

                    for (int i = 0; i < OrProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)OrComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.orm:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.orm;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < OrmProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)OrmComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.mlc:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.mlc;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < MlcProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)MlcComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.mls:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.mls;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < MlsProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)MlsComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.mhs:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.mhs;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < MhsProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)MhsComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.dbr:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.dbr;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < DbrProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)DbrComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                case (int)PRODUCTS.wkr:
                    fpi.nProducts[fpi.nProductCount] = (ushort)PRODUCTS.wkr;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    for (int i = 0; i < WkrProductCount; i++)
                    {
                        fpi.nProducts[fpi.nProductCount] = (ushort)WkrComponents[i];
                        fpi.nProductCount = fpi.nProductCount + 1;
                    }
                    break;
                default:
                    fpi.nProducts[fpi.nProductCount] = (ushort)productCode;
                    fpi.nProductCount = fpi.nProductCount + 1;
                    break;
            }

        }


    };

    /// <summary>
    /// Each call builds its own xNumber and FullProductInfo, so calls share no state.
    /// </summary>
    class xSerialChecker
    {
        /// <summary>
        /// ftime is a DateTime tick count. Returns -1 when the key lacks a generation ID, license
        /// ID, products or a matching checksum; 1 when nProd is not among its products; 2 when
        /// expired; 0 otherwise. The product test comes first, so a key both missing the product
        /// and expired returns 1. _fpi and _sBinary receive the decoded struct and bit string even
        /// on failure.
        /// </summary>
        public int GetSerialInfo(char[] sIn, int nProd, long ftime, ref int LicenseType, ref int[] ProdIDArray, ref FullProductInfo _fpi, ref char[] _sBinary)
        {
            int retVal = 0;

            xNumber xn = new xNumber();

            // Parsed values are never negative, so a -1 still present after parsing means that
            // record was absent.
            FullProductInfo fpi = new FullProductInfo(1);
            fpi.nProductCount = 0;
            fpi.nGenID = -1;
            fpi.nExpirationTime = -1;
            fpi.nLicenseID = -1;
            fpi.nIsValidCheckSumm = 0;

            char[] fpiSBinary = null;
            // The bit string holds one '0' or '1' character per bit.
            xn.ConvertTo(sIn, 62, 2, ref fpiSBinary);
            string xx = "";
            for (int i = 0; i < xn.GetCharLen(fpiSBinary); i++)
                xx += fpiSBinary[i];
            xn.ParseString(fpiSBinary, ref fpi);

            _fpi = fpi;
            _sBinary = fpiSBinary;

            // This return leaves LicenseType and ProdIDArray unchanged.
            if ((fpi.nGenID < 0) || (fpi.nLicenseID < 0) || (fpi.nProductCount <= 0) || fpi.nIsValidCheckSumm <= 0)
                return -1; // invalid key
            bool isProd = false;
            bool isInTime = false;
            int p = 0;
            // nProd is narrowed to short before being compared with the ushort entries.
            short nLocalProd = (short)nProd;
            for (p = 0; p < fpi.nProductCount; p++)
                if (fpi.nProducts[p] == nLocalProd)
                {
                    isProd = true;
                    break;
                }

            // Days count from one second past midnight at the start of 2000; the int cast
            // truncates TotalDays toward zero, so 10.9 elapsed days count as day 10.
            DateTime t2000 = new System.DateTime(2000, 1, 1, 0, 0, 1);
            DateTime tC = new System.DateTime(ftime);
            TimeSpan ts = tC - t2000;

            bool IsInfinite = false;
            // An absent type-1 record becomes MAX_TIME, so it and an explicit 16383 both mean no
            // expiry.
            if (fpi.nExpirationTime == -1)
                fpi.nExpirationTime = xn.MAX_TIME;
            if (fpi.nExpirationTime == xn.MAX_TIME)
                IsInfinite = true;
            int expdate = fpi.nExpirationTime;
            LicenseType = fpi.nLicenseID;

            int diffdate = (int)ts.TotalDays;
            // Valid while the day number is strictly below the expiration: with expdate 9000, day
            // 8999 passes and day 9000 fails.
            if (diffdate < expdate || IsInfinite)
            {
                isInTime = true;
            }

            {
                // ProdIDArray is cleared and then indexed directly by product code, so it must be
                // longer than the largest code in the key (113 slots cover every PRODUCTS value)
                // or the write throws IndexOutOfRangeException. Each listed product gets 365 for a
                // key without expiry, otherwise expdate - diffdate, zero or negative once expired.
                // This runs before the result is chosen, so it is filled for results 1 and 2 too.
                for (int j = 0; j < ProdIDArray.Length; j++)
                    ProdIDArray[j] = 0;

                for (int j = 0; j < fpi.nProductCount; j++)
                {
                    int nLocalProdID = fpi.nProducts[j];
                    if (IsInfinite)
                        ProdIDArray[nLocalProdID] = 365;
                    else
                        ProdIDArray[nLocalProdID] = expdate - diffdate;
                }
            }

            if (isProd == false)
                return 1;
            if (isInTime == false)
                return 2;

            return retVal;
        }

        /// <summary>
        /// Decodes the key as GetSerialInfo does and returns every product code collected, in
        /// record order, bundle codes before their components, duplicates kept. No field is
        /// validated: a key without a checksum record still yields its products, and one whose
        /// checksum fails yields those from records before the type-3 record.
        /// </summary>
        public List<int> GetKeyProducts(string key)
        {
            List<int> rslt = new List<int>();
            xNumber xn = new xNumber();

            FullProductInfo fpi = new FullProductInfo(1);
            fpi.nProductCount = 0;
            fpi.nGenID = -1;
            fpi.nExpirationTime = -1;
            fpi.nLicenseID = -1;
            fpi.nIsValidCheckSumm = 0;

            char[] fpiSBinaryIn = key.ToCharArray();
            char[] fpiSBinary = null;
            xn.ConvertTo(fpiSBinaryIn, 62, 2, ref fpiSBinary);
            string xx = "";
            for (int i = 0; i < xn.GetCharLen(fpiSBinary); i++)
                xx += fpiSBinary[i];
            xn.ParseString(fpiSBinary, ref fpi);
            for (int i=0; i<fpi.nProductCount; i++)
            {
                rslt.Add((int)fpi.nProducts[i]);
            }

            return (rslt);
        }

    };
}
