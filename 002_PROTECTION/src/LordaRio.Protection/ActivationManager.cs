/*
 * Runs a license activation exchange with a server over a raw TCP socket, then checks the returned
 * code as an RSA signature. CommitActivation connects, filters the key to letters and digits with
 * CheckKey, builds a hardware ID from GetSystemInfo with GenerateHID, and sends an HTTP GET built
 * by ConstructRequest. It then extracts the body with ParseRespond and verifies that the base-62
 * code, raised to the public exponent modulo the stored modulus, equals the MD5 of key plus HID.
 * CheckActivation repeats that check offline on stored activation text. Text for the caller goes
 * out as ASCII bytes through SetActivationText.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace LordaRio.Protection
{
	class ActivationManager 
	{
        /// <summary>
        /// Receive timeout in milliseconds (20 seconds), applied in ConnectToServer; the send
        /// timeout is set there separately to 10000.
        /// </summary>
        protected const int WAIT_TIMEOUT = 20000;

		protected const string address = "activation.example";
		protected const int port = 80;
		/// <summary>
		/// Request template filled by ConstructRequest: {0} is the state 0 or 1, {1} the filtered
		/// key, {2} the HID; the headers end with "\r\n" followed by a bare "\n".
		/// </summary>
		protected const string mask =
          "GET /cgi-bin/disp/dispatcher.php?v=1&a={0};{1};{2} HTTP/1.1\r\n" +
          "Host: activation.example\r\n" + 
	      "\n";

        /// <summary>
        /// Handed back through enc_respond when the signature check fails.
        /// </summary>
        protected const string rsa_error_text = "Activation failed due to internal problems: returned activation string is incorrect.";
        /// <summary>
        /// Handed back through enc_respond on connect, send, receive and internal failures.
        /// </summary>
        protected const string internal_error_text = "Could not connect to the activation server. Check your internet connection and try again or switch to a different activation method.";


        /// <summary>
        /// Decimal RSA modulus n shared by CommitActivation and CheckActivation for verification.
        /// </summary>
        private const string module =
            "683710061796561017376621154464674554311060067547855695881376302837884918923005980007762166721939811597479204126018165714006955910094773990879451152598700401830066412451733631464005846498486978002499487559179045514585923745070183318232807634199182201879508418103282412167265190968957134324412430232186338769";
        /// <summary>
        /// Decimal public exponent e paired with module.
        /// </summary>
        private const string pub_key =
            "1789526947";

        public delegate void _LogCallback(string text);

        Socket m_socket;
		TcpClient m_tcp_client;

		_LogCallback log;

		/// <summary>
		/// Fills the SystemInfo struct passed by ref; GenerateHID formats its fields into the
		/// hardware ID.
		/// </summary>
		[DllImport("kernel32.dll")]
		static extern void GetSystemInfo(ref SystemInfo sysinfo);

		/// <summary>
		/// The callback may be null, because Log checks it before each call.
		/// </summary>
		public ActivationManager(_LogCallback _log)
			: this()
		{
            log = _log;
        }

		public ActivationManager()
		{
			m_socket = null;
			m_tcp_client = null;
		}

		/// <summary>
		/// Closes the socket, then the client; Log runs on the finalizer thread, so the callback is
		/// invoked from there too.
		/// </summary>
		~ActivationManager()
		{
			try
			{
				if(m_socket != null)
				{
					m_socket.Close();				
				}

				if(m_tcp_client != null)
				{
					m_tcp_client.Close();
				}

				Log("[INFO]: Connection to server was closed");
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while closing connection");
			}
		}

		void Log(string text)
		{
            if(log != null)
			    log(text);
		}

		/// <summary>
		/// On ERR_OK, enc_respond holds the verified code, spaced every 40 characters. On a
		/// server-reported error it holds the server's text; on other failures it holds one of the
		/// fixed messages. An unexpected exception leaves both ref parameters unchanged.
		/// </summary>
		public ErrorCodes CommitActivation(string key, bool active_state, ref byte[] enc_respond, ref int enc_respond_size)
		{
			try
			{
				Log("Committing activation...");

				// Connect to server
				ErrorCodes code = ConnectToServer();

				// Check key
				string checked_key = "";
				// Failures inside the helpers surface as ActException and land in the catch
				// further down, so the returned codes here are not examined.
				code = CheckKey(key, out checked_key);
				key = checked_key;

				// Generate HID
				string hid = "";
				// The HID is computed from this machine; CheckActivation must derive the same
				// value later for the code to verify.
				GenerateHID(ref hid);

				// The key is masked with one asterisk per character so it never reaches the log.
				Log(string.Format("Key: {0}; HID: {1}", new string('*', key.Length), hid));

				// Construct activation request
				string request = "";
				int sended = 0;
				code = ConstructRequest(active_state, key, hid, out request);

				try
				{
					// ASCII encodes one byte per character, so the byte count sent equals
					// request.Length unless the send is partial.
					sended = m_socket.Send(Encoding.ASCII.GetBytes(request));

					if(sended != request.Length)
					{
						Log("[ERROR]: Length error while sending data to server");
						// This ActException is caught by the catch just below, so the method
						// returns ERR_SEND rather than the code carried by the exception.
						throw new ActException(ErrorCodes.ERR_SEND);
					}
				}
				catch(Exception)
				{
					Log("[ERROR]: System.Exception while sending data to server");
					
                    SetActivationText(out enc_respond, out enc_respond_size, internal_error_text);

                    return ErrorCodes.ERR_SEND;
				}

				// Receive activation respond
				byte[] buf = new byte[4096];
				int received = 0;
				try
				{
					// A single Receive call reads at most 4096 bytes, so the whole response must
					// arrive in one read; a timeout throws and is reported as ERR_RECEIVE.
					received = m_socket.Receive(buf);

					// Fewer than 20 bytes cannot hold a status line and body, so the read is
					// treated as failed.
					if(received < 20)
					{
						Log("[ERROR]: Too small respond from server");
						throw new ActException(ErrorCodes.ERR_RECEIVE);
					}
				}
				catch(Exception msg)
				{
					Log("[ERROR]: System.Exception while receiving data from server" 
						+ Environment.NewLine + msg.Message + Environment.NewLine + msg.StackTrace);

                    SetActivationText(out enc_respond, out enc_respond_size, internal_error_text);

                    return ErrorCodes.ERR_RECEIVE;
				}

                // Dumps the whole 4096-byte buffer, including the unfilled zero tail, 32 bytes per
                // line.
                Log("Server response dump: " + Environment.NewLine + Utils.HexDump(buf, 32));

				// Trailing NULs from the unfilled part of the buffer are removed before parsing.
				string respond = System.Text.Encoding.ASCII.GetString(buf).TrimEnd(new char[] { '\0' });
				string rsa_cypher = "";
				
				code = ParseRespond(respond, out rsa_cypher);

                // A code containing this marker is treated as an error, and its text is passed
                // back to the caller unchanged.
                if (rsa_cypher.IndexOf("VXKACT") != -1)
                    code = ErrorCodes.ERR_UNKNOWN_ERROR;

				// After a parse failure rsa_cypher is empty, so the caller receives an empty
				// buffer.
				if (code != ErrorCodes.ERR_OK)
				{
					Log("[ERROR]: Error was reponded from server: " + respond);
					
                    SetActivationText(out enc_respond, out enc_respond_size, rsa_cypher);
					
                    return code;
				}

				// Check RSA cypher's key
				code = CheckKey(rsa_cypher, out checked_key);
				// Strips CR, LF, spaces and any other non-alphanumeric characters from the
				// received code before decoding.
				rsa_cypher = checked_key;


				// Check RSA string
				string check_str = "";

				// The signed message is the filtered key followed directly by the HID, with no
				// separator.
				check_str = String.Format("{0}{1}", key, hid);

				MD5 md5 = MD5.Create();
                byte[] processed = md5.ComputeHash(Encoding.ASCII.GetBytes(check_str));

                // The MD5 digest becomes an integer whose hex form is the expected value.
                BigInteger b_processed = new BigInteger(processed);
     
                string hex_md5 = b_processed.ToHexString();

                BigInteger n = new BigInteger(module, 10);
                BigInteger e = new BigInteger(pub_key, 10);

                char[] xnumberOut = new char[] { };
                xNumber x_number = new xNumber();
                // Converts the code from base 62 to a decimal digit string so BigInteger can parse
                // it.
                x_number.ConvertTo(rsa_cypher.ToCharArray(), 62, 10, ref xnumberOut, 0);
                string rsa = x_number.CharToString(xnumberOut);

                BigInteger bi_rsa = new BigInteger(rsa, 10);
                // RSA verification: code^e mod n must reproduce the hash of key plus HID.
                b_processed = bi_rsa.modPow(e, n);

                string rsa_md5 = b_processed.ToHexString();

				// Leading zeros are trimmed on both sides, so differences in hex padding do not
				// cause a mismatch.
				rsa_md5 = rsa_md5.TrimStart(new char[] { '0' });
				hex_md5 = hex_md5.TrimStart(new char[] { '0' });

				if(rsa_md5 != hex_md5)
				{
					Log("[ERROR]: Crypted string is not compatible");
					
                    SetActivationText(out enc_respond, out enc_respond_size, rsa_error_text);
					
                    return ErrorCodes.ERR_RSA;
				}

                // Inserts a space every 40 characters for display; CheckKey removes these spaces
                // again when the text is verified.
                rsa_cypher = AddSpaces(rsa_cypher);

                SetActivationText(out enc_respond, out enc_respond_size, rsa_cypher);

                return ErrorCodes.ERR_OK;
			}
			catch(ActException x)
			{
				Log("[ERROR]: CommitActivation: ActException was caught");

                SetActivationText(out enc_respond, out enc_respond_size, internal_error_text);

                return x.GetErrorCode();
            }
            catch (Exception)
            {
                Log("[ERROR]: CommitActivation: System.Exception was caught");
                return ErrorCodes.ERR_UNKNOWN_ERROR;
            }
		}

        /// <summary>
        /// Verifies stored activation text against the key and this machine's HID without any
        /// network access, so data from different hardware yields ERR_RSA.
        /// </summary>
        public ErrorCodes CheckActivation(string key, byte[] enc_data, int enc_data_size)
        {
            try
            {
                // Check key
                string checked_key = "";
                CheckKey(key, out checked_key);
                key = checked_key;

                // Generate HID
                string hid = "";
                GenerateHID(ref hid);

                Log(string.Format("HID = {0}", hid));

                // Check activation key
                string act_key = System.Text.Encoding.ASCII.GetString(enc_data).TrimEnd(new char[] { '\0' });
                act_key = act_key.Trim();

                CheckKey(act_key, out checked_key);
                act_key = checked_key;

                string check_str = "";
                check_str = String.Format("{0}{1}", key, hid);


                MD5 md5 = MD5.Create();
                byte[] processed = md5.ComputeHash(Encoding.ASCII.GetBytes(check_str));


                BigInteger b_processed = new BigInteger(processed);

                string hex_md5 = b_processed.ToHexString();

                BigInteger n = new BigInteger(module, 10);
                BigInteger e = new BigInteger(pub_key, 10);

                char[] xnumberOut = new char[] { };
                xNumber x_number = new xNumber();
                x_number.ConvertTo(act_key.ToCharArray(), 62, 10, ref xnumberOut, 0);
                string rsa = x_number.CharToString(xnumberOut);

                BigInteger bi_rsa = new BigInteger(rsa, 10);
                b_processed = bi_rsa.modPow(e, n);

                string rsa_md5 = b_processed.ToHexString();

                rsa_md5 = rsa_md5.TrimStart(new char[] { '0' });
                hex_md5 = hex_md5.TrimStart(new char[] { '0' });

                if (rsa_md5 != hex_md5)
                {
                    Log("[ERROR]: Crypted string is not compatible");
                    return ErrorCodes.ERR_RSA;
                }

                return ErrorCodes.ERR_OK;
            }
            catch (ActException x)
            {
                Log("[ERROR]: CheckActivation: ActException was caught");

                return x.GetErrorCode();
            }
            catch (Exception)
            {
                Log("[ERROR]: CheckActivation: System.Exception was caught");

                return ErrorCodes.ERR_UNKNOWN_ERROR;
            }
		}


		// Protected methods

		protected ErrorCodes ConnectToServer()
		{
			try
			{
				// Resolves the host and connects synchronously; any failure is rethrown as
				// ERR_CONNECT, so the method itself only ever returns ERR_OK.
				m_tcp_client = new TcpClient(address, port);

				m_socket = m_tcp_client.Client;

                m_socket.ReceiveTimeout = WAIT_TIMEOUT;
                m_socket.SendTimeout = 10000;

				Log("[INFO]: Connection to server established");
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while connecting to server");
                
				throw new ActException(ErrorCodes.ERR_CONNECT);
			}

			return ErrorCodes.ERR_OK;
		}



		/// <summary>
		/// Keeps only characters in 0-9, A-Z and a-z, preserving their order; for example "AB-12
		/// cd" becomes "AB12cd". A null key throws, and that is rethrown as ERR_UNKNOWN_ERROR.
		/// </summary>
		protected ErrorCodes CheckKey(string original_key, out string checked_key)
		{
			try
			{
				checked_key = "";

				string alphabet = 
					"0123456789" +
					"ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
					"abcdefghijklmnopqrstuvwxyz";
				int  number_of_symbols = alphabet.Length;

                for (int i = 0, length = original_key.Length; i < length; ++i)
				{
					for(int j = 0; j < number_of_symbols; ++j)
					{
						if(original_key[i] == alphabet[j])
						{
							checked_key += original_key[i];
							break;
						}
					}
				}

				return ErrorCodes.ERR_OK;
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while checking key");

				throw new ActException(ErrorCodes.ERR_UNKNOWN_ERROR);
			}
		}

		/// <summary>
		/// Concatenates the hex forms of the SYSTEM_INFO fields without separators, so a page size
		/// of 4096 contributes "1000". The ID depends on processor details and the process address
		/// range.
		/// </summary>
		public void GenerateHID(ref string hid)
		{
			try
			{
				SystemInfo sysinfo = new SystemInfo();
				GetSystemInfo(ref sysinfo);

				hid = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}", 
					sysinfo.oem.ToString("X"),						// DWORD
					sysinfo.dwPageSize.ToString("X"),				// DWORD
					sysinfo.lpMinimumApplicationAddress.ToString("X"),	// LPVOID
					sysinfo.lpMaximumApplicationAddress.ToString("X"),	// LPVOID
					sysinfo.dwActiveProcessorMask.ToString("X"),		// DWORD
					sysinfo.dwNumberOfProcessors.ToString("X"),		// DWORD
					sysinfo.dwProcessorType.ToString("X"),			// DWORD
					sysinfo.dwAllocationGranularity.ToString("X"),	// DWORD
					sysinfo.wProcessorLevel.ToString("X"),			// WORD
					sysinfo.wProcessorRevision.ToString("X"));		// WORD


 
                char[] xnumberOut = new char[] { };
                xNumber x_number = new xNumber();
                // Re-encodes the hex string in base 62, shortening it for the request.
                x_number.ConvertTo(hid.ToCharArray(), 16, 62, ref xnumberOut, 0);
                hid = x_number.CharToString(xnumberOut);
            }
			catch(Exception)
			{
				Log("[ERROR]: Error while generating HID");

				throw new ActException(ErrorCodes.ERR_UNKNOWN_ERROR);
			}
		}

		/// <summary>
		/// The bool maps to 1 or 0 in the query string; key and HID are inserted as given.
		/// </summary>
		protected ErrorCodes ConstructRequest(bool act_state, string key, string hid, out string request)
		{
			try
			{
				int state = 0;
				if(act_state)
				{
					state = 1;
				}

				request = String.Format(mask, 
					state.ToString("d"),
					key.ToString(),
					hid.ToString());

				return ErrorCodes.ERR_OK;
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while constructing request");

				throw new ActException(ErrorCodes.ERR_BUFFER);
			}
		}

		/// <summary>
		/// The status line must start at index 0, and the body starts after the first "\r\n\r\n\n".
		/// For example, "HTTP/1.1 200 OK\r\nX: y\r\n\r\n\nABC" yields "ABC". Any other status
		/// returns ERR_BAD_RESPOND with an empty cypher.
		/// </summary>
		protected ErrorCodes ParseRespond(string respond, out string rsa_cypher)
		{
			try
			{
                Log("Parsing server respond..." + Environment.NewLine + respond);
				rsa_cypher = "";

				string begins = "HTTP/1.1 200 OK";
				int rsa_begin = respond.IndexOf(begins);
				if(rsa_begin != 0)
				{
                    Log("[ERROR]HTTP bad state");
					return ErrorCodes.ERR_BAD_RESPOND;
				}

                rsa_begin = respond.IndexOf("\r\n\r\n\n");
				if(rsa_begin == -1)
				{
                    Log("[ERROR]Couldn't find rsa_cypher in respond");				
					return ErrorCodes.ERR_BAD_RESPOND;
				}

				rsa_begin += 5;

				rsa_cypher = respond.Substring(rsa_begin);

                Log("[OK]Received code: " + rsa_cypher);
				return ErrorCodes.ERR_OK;
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while parsing server respond");

				throw new ActException(ErrorCodes.ERR_BAD_RESPOND);
			}
		}

		/// <summary>
		/// out_buffer_size equals text.Length, which matches the ASCII byte count; non-ASCII
		/// characters encode as '?'. A null text ends as ERR_BUFFER.
		/// </summary>
		protected void SetActivationText(out byte[] out_buffer, out int out_buffer_size, string text)
		{
			try
			{
				// Initialize
				out_buffer = new byte[text.Length + 1];

				out_buffer = System.Text.Encoding.ASCII.GetBytes(text);
				out_buffer_size = text.Length;
			}
			catch(Exception)
			{
				Log("[ERROR]: Error while saving activation text");

				out_buffer = null;
				out_buffer_size = 0;

				throw new ActException(ErrorCodes.ERR_BUFFER);
			}
		}

        /// <summary>
        /// Adds a space before every 40th character: 85 characters become 40, a space, 40, a space
        /// and 5, giving 87.
        /// </summary>
        protected string AddSpaces(string str)
        {
            try
            {
                string res = "";

                for (int i = 0; i < str.Length; ++i)
                {
                    if (i % 40 == 0 && i != 0)
                    {
                        res += ' ';
                    }

                    res += str[i];
                }

                return res;
            }
            catch (Exception)
            {
                Log("[ERROR]: Error while formating crypted string");
                return "";
            }
        }

        //----------------------------------------------------------------
        // Helper classes..
        //----------------------------------------------------------------
        private class Utils
        {
            private const string Hextable = "0123456789ABCDEF";

            /// <summary>
            /// Each row has an 8-digit hex offset, 3 spaces, the hex pairs with an extra gap every
            /// 8 bytes, 2 spaces, then the characters. With 32 bytes per row the character column
            /// starts at 11 + 96 + 3 + 2 = 112.
            /// </summary>
            public static string HexDump(byte[] bytes, int bytesPerLine = 16)
            {
                if (bytes == null) return "<null>";
                int bytesLength = bytes.Length;

                char[] HexChars = Hextable.ToCharArray();

                int firstHexColumn =
                      8                   // 8 characters for the address
                    + 3;                  // 3 spaces

                int firstCharColumn = firstHexColumn
                    + bytesPerLine * 3       // - 2 digit for the hexadecimal value and 1 space
                    + (bytesPerLine - 1) / 8 // - 1 extra space every 8 characters from the 9th
                    + 2;                  // 2 spaces 

                int lineLength = firstCharColumn
                    + bytesPerLine           // - characters to show the ascii value
                    + Environment.NewLine.Length; // Carriage return and line feed (should normally be 2)

                // One row template is reused for every row; the cells of the last row that go past
                // the data are blanked.
                char[] line = (new String(' ', lineLength - 2) + Environment.NewLine).ToCharArray();
                int expectedLines = (bytesLength + bytesPerLine - 1) / bytesPerLine;
                StringBuilder result = new StringBuilder(expectedLines * lineLength);

                for (int i = 0; i < bytesLength; i += bytesPerLine)
                {
                    line[0] = HexChars[(i >> 28) & 0xF];
                    line[1] = HexChars[(i >> 24) & 0xF];
                    line[2] = HexChars[(i >> 20) & 0xF];
                    line[3] = HexChars[(i >> 16) & 0xF];
                    line[4] = HexChars[(i >> 12) & 0xF];
                    line[5] = HexChars[(i >> 8) & 0xF];
                    line[6] = HexChars[(i >> 4) & 0xF];
                    line[7] = HexChars[(i >> 0) & 0xF];

                    int hexColumn = firstHexColumn;
                    int charColumn = firstCharColumn;

                    for (int j = 0; j < bytesPerLine; j++)
                    {
                        // Adds one extra gap after every 8 bytes, so that column arithmetic
                        // matches firstCharColumn.
                        if (j > 0 && (j & 7) == 0) hexColumn++;
                        if (i + j >= bytesLength)
                        {
                            line[hexColumn] = ' ';
                            line[hexColumn + 1] = ' ';
                            line[charColumn] = ' ';
                        }
                        else
                        {
                            byte b = bytes[i + j];
                            line[hexColumn] = HexChars[(b >> 4) & 0xF];
                            line[hexColumn + 1] = HexChars[b & 0xF];
                            // Bytes below 32 show as a middle dot so control characters do not
                            // break the layout.
                            line[charColumn] = ((b < 32) ? '\u00B7' : (char)b);
                        }
                        hexColumn += 3;
                        charColumn++;
                    }
                    result.Append(line);
                }
                return result.ToString();
            }
        }
    }

}
