/*
 * Loads a native product library picked from a product string id and a license flag, then exposes
 * its exports to managed callers by resolving each export by name and binding it to a delegate at
 * call time. A recovery run goes through RunRecover. It gets an encoded filename and signature
 * from a method reflected out of a separate assembly, and hands the native side a pinned pointer
 * to the inherited BreakFlag. It then initializes the library with diagnostic and status
 * callbacks, sets its log path and calls FileRecover. Native callbacks are forwarded to host
 * delegates stored at init, tagged with Id. After a run, GetRecoveryReport reads result tables
 * through one of three exports, and private helpers decode the native string layouts. Most calls
 * check for a loaded library first, so InitWrapper must succeed before them, and DeInitWrapper
 * shuts the library down and frees it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using ZetaLongPaths;

namespace ORDllWrapper
{
	/// <summary>
	/// Holds at most one loaded library handle in _hExe together with the host callbacks. Id is
	/// passed with each forwarded callback and is built into the per-run log file names.
	/// </summary>
	public class ORWrapper : ORWrapperBase
	{
		/// <summary>
		/// Host callbacks stored by InitWrapper and set to null by DeInitWrapper. SaWriteDiag and
		/// SaStatusBar forward native output to the first three, and RunRecover's finally block
		/// calls _recends.
		/// </summary>
		private WriteDiagLog _wdl;
		private SetStatusLabel _ssl;
		private SetProgressBar _spb;
		private RecoveryEnds _recends;
		/// <summary>
		/// Delegates handed to native DllInitialize on each run. Holding them in fields keeps them
		/// reachable for the life of the wrapper, because a marshalled function pointer is valid
		/// only while its delegate is alive.
		/// </summary>
		private SaWriteDiagDeleg _wd;
		private SaStatusBarDeleg _sb;
		/// <summary>
		/// Optional text logger used by Log. It is set only by the overloads that take a
		/// LogCallback, and until then every log call is a no-op.
		/// </summary>
		private LogCallback _log;

		#region internal

		/// <summary>
		/// Folder entry built by GetListOfFoldersFromRaw. Id is the node id of the record the name
		/// first appeared in, and Parent is the Id of the preceding name in the same path, or 0 at
		/// the top level.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PstFolder
		{
			public int Id;
			public string Name;
			public int Parent;
		};

		/// <summary>
		/// The members used in this class only prefix log text. Concatenation prints the member
		/// name, so the log shows e.g. FileRecoverLoad and not -4001, while the methods themselves
		/// return -2 or -1.
		/// </summary>
		public enum WrapperErrors
		{
			FileRecoverLoad = -4001,
			SetBreakFlagLoad = -4002,
			ExceptionNearFr = -4003,
			DllLoad = -4004,
			ExceptionGeneral = -4005,
			PathTooLong = -4006,
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Caller-assigned number passed with every host callback and used in log names, e.g.
		/// {sid}.net.{Id}.log.
		/// </summary>
		public int                  Id;

		/// <summary>
		/// The license flag picks the library name. A non-zero license tries sid+"df.dll" and then
		/// sid+"dll.dll", and zero tries sid+"dd.dll" and then sid+"demo.dll". For example, sid
		/// "abc" with license 1 loads abcdf.dll, falling back to abcdll.dll. If both loads fail the
		/// method returns false after setting ProductStringId and LicenseVersion but before storing
		/// ProductId and the callbacks.
		/// </summary>
		public override bool InitWrapper(			           string productSid,
		                                                       int productId,
		                                                       int licenseVersion, 
		                                                       WriteDiagLog wdl, 
		                                                       SetStatusLabel ssl,
		                                                       SetProgressBar spb,
		                                                       RecoveryEnds recend )
		{
			ProductStringId = productSid;
			LicenseVersion = licenseVersion;

			if(LicenseVersion != 0)
				DllName = productSid+"df.dll";
			else
				DllName = productSid+"dd.dll";

			_hExe = DllImports.LoadLibrary( DllName );

			// A zero handle means the first name could not be loaded. DllName is overwritten, so
			// later log lines name the fallback library.
			if( _hExe == IntPtr.Zero)
			{
				if (LicenseVersion != 0)
					DllName = productSid + "dll.dll";
				else
					DllName = productSid + "demo.dll";

				_hExe = DllImports.LoadLibrary(DllName);
				if(_hExe == IntPtr.Zero)
					return false;
			}
			// Reached only when one of the two candidate names loaded.
			ProductId = productId;

			_wdl = wdl;
			_ssl = ssl;
			_spb = spb;
			_recends = recend;

			// This message reaches _log only when a longer overload assigned it beforehand;
			// calling this overload directly drops it.
			Log(DllName+" found. hExe="+_hExe);
			return true;
		}

		/// <summary>
		/// This method can be called by Export Tool and file restore to give the product dll access to the log
		/// </summary>
		/// <param name="productSid"></param>
		/// <param name="productId"></param>
		/// <param name="licenseVersion"></param>
		/// <param name="wdl"></param>
		/// <param name="ssl"></param>
		/// <param name="spb"></param>
		/// <param name="recend"></param>
		/// <param name="log"></param>
		/// <param name="logpath"></param>
		/// <returns>true if wrapper and dll were instantiated fine</returns>
		public override bool InitWrapper(string productSid, int productId, int licenseVersion, WriteDiagLog wdl, SetStatusLabel ssl, SetProgressBar spb,
		                                 RecoveryEnds recend, LogCallback log, string logpath )
		{
			// Stored before delegating. RunRecover then uses this path both for the native log and
			// to place the protection log, instead of building a default path under outpath.
			_logFilePath = logpath;
			return InitWrapper(productSid, productId, licenseVersion, wdl, ssl, spb, recend, log ); // for compatibility reasons, call older method
		}

		public override bool InitWrapper(string productSid, int productId, int licenseVersion, WriteDiagLog wdl, SetStatusLabel ssl, SetProgressBar spb, RecoveryEnds recend, LogCallback log)
		{
			// The logger is stored first so that the load message logged by the base overload
			// reaches it.
			_log = log;
			return InitWrapper(productSid, productId, licenseVersion, wdl, ssl, spb, recend);
		}

		/// <summary>
		/// Clears the host callbacks first, so any native callback arriving during shutdown is
		/// dropped by the null checks in the Sa* methods. It then calls the optional
		/// PELNERIX_Shutdown export and frees the library. _log and _logFilePath keep their values.
		/// </summary>
		public override void DeInitWrapper()
		{
			_wdl = null;
			_ssl = null;
			_spb = null;
			_recends = null;

			if ( _hExe != IntPtr.Zero ) 
			{
				// The shutdown export is optional; when it is absent the library is freed without
				// it.
				IntPtr native = DllImports.GetProcAddress(_hExe, "PELNERIX_Shutdown");
				if (native != IntPtr.Zero)
				{
					// Exceptions from the shutdown call are swallowed so that FreeLibrary still
					// runs.
					try
					{
						PelnerixShutdownDeleg ShutdownPelnerix = Marshal.GetDelegateForFunctionPointer(native, typeof(PelnerixShutdownDeleg)) as PelnerixShutdownDeleg;
						ShutdownPelnerix();
					}
					catch (Exception)
					{
					}
				}
				DllImports.FreeLibrary( _hExe ); 
				// Zeroing the handle sends later calls down their no-library paths and makes a
				// repeated DeInitWrapper skip the free.
				_hExe = IntPtr.Zero; 
			} 
		}

		/// <summary>
		/// Only formats a name, e.g. index 3 gives recovered_file3.tmp. No file is created and the
		/// library is not consulted.
		/// </summary>
		public override string GetTempFileName(int fileIndex)
		{
			return string.Format("recovered_file{0}.tmp", fileIndex);
		}

		/// <summary>
		/// Convenience overload that forwards with fileIndex -1.
		/// </summary>
		public override int RunRecover(string filename, string outpath, string tempDir, bool isAnsiEncoding)
		{
			return RunRecover(filename, outpath, tempDir, -1, isAnsiEncoding);
		}

		/// <summary>
		/// Returns the native FileRecover result unchanged. It returns -2 for a missing library or
		/// export and for caught exceptions, and -31 for a PathTooLongException raised outside the
		/// inner try. Every return inside the outer try, early ones included, runs the finally
		/// block that logs the timing and calls _recends(Id).
		/// </summary>
		public override int RunRecover(string filename, string outpath, string tempDir, int fileIndex, bool isAnsiEncoding)
		{
			// ZetaLongPaths adds the long-path prefix when the path needs it. These two calls sit
			// outside the try, so an exception here skips both the logging and the _recends
			// callback.
			filename = ZlpIOHelper.CheckAddLongPathPrefix(filename, 259);
			outpath = ZlpIOHelper.CheckAddLongPathPrefix(outpath, 259);

			// Assigned here so the finally block has a start time even when a failure comes before
			// the reset further down.
			DateTime start = DateTime.Now;
			try
			{
				_wd = new SaWriteDiagDeleg(SaWriteDiag);
				_sb = new SaStatusBarDeleg(SaStatusBar);

				Log(string.Format("Checking dll handle for {0}", DllName));
				if(_hExe == IntPtr.Zero)
				{
					Log("Failed to load Dll");
					return -2;
				}
				Log("Getting NativeFileRecover...hExe = "+_hExe);
				// Each export is resolved by name on every run. A zero address returns -2 and logs
				// a WrapperErrors prefix.
				IntPtr NativeFileRecover = DllImports.GetProcAddress(_hExe, "FileRecover");
				Log("NativeFileRecover = "+NativeFileRecover );
				if(NativeFileRecover == IntPtr.Zero)
				{
					Log(WrapperErrors.FileRecoverLoad.ToString()+" Failed to load FileRecover");
					return -2;
				}
				Log(string.Format("Try to load ptr {0} from {1}", NativeFileRecover, _hExe));
				var fr = Marshal.GetDelegateForFunctionPointer(NativeFileRecover, typeof(FileRecoverDeleg)) as FileRecoverDeleg;
				Log("SetBreakFlag");
				// Recovery does not go ahead without SetBreakFlag, because the cancel flag reaches
				// the native side only through this export.
				var SetBreakFlag = DllImports.GetProcAddress(_hExe, "SetBreakFlag");
				if(SetBreakFlag == IntPtr.Zero)
				{
					Log(WrapperErrors.SetBreakFlagLoad.ToString()+" Failed to load SetBreakFlag");
					return -2;
				}
				var abort = Marshal.GetDelegateForFunctionPointer(SetBreakFlag, typeof(SetBreakFlagDeleg)) as SetBreakFlagDeleg;
				// Reset before each run so that a cancel left over from an earlier run or mailbox
				// scan does not carry into this one. The pointer handed to SetBreakFlag points at
				// this field.
				BreakFlag = false;
				// Timing restarts here, so the logged elapsed time leaves out the export lookups.
				start = DateTime.Now;

				// Get an option for using external status descriptions
				SetUsingExternalStrings();

			      // Filled in through the ref parameter by the reflected crypt method, then passed
			      // to FileRecover next to the encoded filename.
			      byte[] newSignature = null;
                byte[] filenameInBytes;

			      // An empty _logFilePath selects the variant that takes the product id. Otherwise
			      // the protection log goes beside _logFilePath as protectlog.{sid}.log, e.g.
			      // logs\run.log with sid abc gives logs\protectlog.abc.log.
			      if (_logFilePath == ""){
                        filenameInBytes = CryptFilename(filename, ref newSignature, LicenseVersion, ProductStringId);
                   }
                 else{
                        var logFile = ZlpPathHelper.GetDirectoryName(_logFilePath) + string.Format("\\protectlog.{0}.log", ProductStringId);
                        filenameInBytes = CryptFilenameWithLog(filename, ref newSignature, LicenseVersion, logFile);
                   }

					int res;
					try
					{
						unsafe
						{
							// Pins BreakFlag so its address stays fixed while abort and
							// FileRecover run; the pin is released when this block exits.
							fixed (bool *b = &BreakFlag)
							{
								abort(b);

								// Prepare the wrapper global context, complete command log, DLLInitialize
								var logName = string.Format("\\{0}.net.{1}.log", ProductStringId, Id);
								string defaultLogName = outpath + logName;
	                            if (_logFilePath != "")
	                            {
	                                defaultLogName = _logFilePath;
	                            }
								// SetLogPath, called inside this step, stores the log name in
								// _logFilePath. After one run the field is therefore non-empty,
								// and later runs take the CryptFilenameWithLog branch and reuse
								// this log path.
								PreFileRecoverEvents(defaultLogName, tempDir, _wd, _sb);

								Log(
									string.Format("{1} Starting recover of {0}", filename,
									              DateTime.Now.ToString(CultureInfo.InvariantCulture)));
								// The delegate declares Cdecl with a Unicode CharSet, so outpath
								// goes as a wide string and the byte arrays go as pointers to
								// their data.
								res =
									fr(filenameInBytes, outpath, newSignature, isAnsiEncoding);
							}
						}
					}
					catch (Exception ex)
					{
						// Exceptions thrown while the flag is pinned land here with -2, including
						// those from DllInitialize, SetLogPath and FileRecover. A
						// PathTooLongException from inside this block therefore never yields -31.
						Log(string.Format(WrapperErrors.ExceptionNearFr+" Catched Exception near FileRecover: {0}", ex.Message));
						return -2;
					}
					return res;
			}
			catch (DllNotFoundException e)
			{
				Log(string.Format("Failed to load dll: {0}", e.Message));
				return -2;
			}
			catch (PathTooLongException)
			{
				// -31 comes only from code between the outer and inner try, such as the crypt
				// helpers.
				Log(string.Format("{0} \\n raised PathTooLongException", filename));
				return -31;
			}
			catch (Exception e)
			{
				Log(string.Format(WrapperErrors.ExceptionGeneral+" Catched Exception: {0}", e.Message));
				return -2;
			}
			finally
			{
				// Runs on every exit that got past the path prefixing, so the host's RecoveryEnds
				// fires once per such run, on success or failure.
				Log(string.Format("Recends at {0}", DateTime.Now.ToString(CultureInfo.InvariantCulture)));
				TimeSpan elapsed = DateTime.Now - start;
				Log(string.Format("File recovery time {0}", elapsed));
				if (_recends != null) _recends(Id);

			}
		}

	    /// <summary>
	    /// Loads protection.dll by a path relative to the current directory and finds the static
	    /// CryptFilename on the named type. It invokes it with the filename, signature, license
	    /// version and product id. Invoke writes ref results back into the parameters array, which
	    /// is why the signature is read back from parameters[1]. A missing file, type or method
	    /// throws, and RunRecover turns that into -2.
	    /// </summary>
	    private byte[] CryptFilename(string file, ref byte[] signature, int licenseVersion, string productStringId)
	    {
            if (!File.Exists("protection.dll")) { throw new FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll")); }
            Assembly protectionAssembly = System.Reflection.Assembly.LoadFrom("protection.dll");
            Type pcType = protectionAssembly.GetType("LordaRio.Protection.ProtectionCrypt");
            if (pcType == null) { throw new TypeLoadException("The type ProtectionCrypt was not found."); }
            MethodInfo method = pcType.GetMethod("CryptFilename");
            if (method == null) { throw new MissingMethodException("CryptFilename method was not found."); }
            
            object[] parameters = new object[] {file, signature, licenseVersion, productStringId};
            byte[] newfile = ((byte[])method.Invoke(null, parameters));
            signature = (byte[])parameters[1];
            return newfile;
        }

        /// <summary>
        /// Same reflection sequence as CryptFilename, except that it calls CryptFilenameWithLog and
        /// passes the protection log path in place of the product id.
        /// </summary>
        private byte[] CryptFilenameWithLog(string file, ref byte[] signature, int licenseVersion, string wLogName)
        {
            if (!File.Exists("protection.dll")) { throw new FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll")); }
            Assembly protectionAssembly = System.Reflection.Assembly.LoadFrom("protection.dll");
            Type pcType = protectionAssembly.GetType("LordaRio.Protection.ProtectionCrypt");
            if (pcType == null) { throw new TypeLoadException("The type ProtectionCrypt was not found."); }
            MethodInfo method = pcType.GetMethod("CryptFilenameWithLog");
            if (method == null) { throw new MissingMethodException("CryptFilenameWithLog method was not found."); }

            object[] parameters = new object[] { file, signature, licenseVersion, wLogName };
            byte[] newfile = ((byte[])method.Invoke(null, parameters));
            signature = (byte[])parameters[1];

            return newfile;
        }

        /// <summary>
        /// Invokes the parameterless static GetProtectionLogPath on the same type and returns its
        /// string. It never touches the native library, so it does not depend on InitWrapper.
        /// Failures surface as exceptions, not as return codes.
        /// </summary>
        public override string GetProtectionLogPath()
	    {
            if (!File.Exists("protection.dll")) { throw new FileNotFoundException(string.Format(LordaRio.Resources.Errors.DllNotFoundMessageMask, "protection.dll")); }
            Assembly protectionAssembly = System.Reflection.Assembly.LoadFrom("protection.dll");
            Type pcType = protectionAssembly.GetType("LordaRio.Protection.ProtectionCrypt");
            if (pcType == null) { throw new TypeLoadException("The type ProtectionCrypt was not found."); }
            MethodInfo method = pcType.GetMethod("GetProtectionLogPath");
            if (method == null) { throw new MissingMethodException("GetProtectionLogPath method was not found."); }

            var returnValue = ((string)method.Invoke(null, new object[]{}));

            return returnValue;
	    }

		// Must be invoked before every file recovery
		private void PreFileRecoverEvents(string logName, string tempDir, SaWriteDiagDeleg wd, SaStatusBarDeleg sb)
		{
			// The library is initialized before its log path is set. The DllInitialize result is
			// ignored, and it returns -1 without initializing when the export is absent, whereas
			// SetLogPath throws when no library is loaded.
			DllInitialize(tempDir, sb, wd);
			SetLogPath(logName);
		}
	
		// Must be invoked after every file recovery
		public override bool GetRecoveryReport(ref RecoveryResults rResults)
		{
			// Tries three exports in turn: RecoveryResults, RecoveryAlResults, then
			// RecoveryReport. The first one found decides the outcome, and a non-zero native
			// return gives false without trying the rest. rResults is left unchanged on every
			// false path.
			if(_hExe != IntPtr.Zero)
			{
				IntPtr Names;
				IntPtr Values;
				IntPtr Rating;
				IntPtr desc;

				IntPtr native = DllImports.GetProcAddress(_hExe, "RecoveryResults");
				// This export returns four header structures, each decoded by ConvertCStringArray
				// with its own count. The columns can therefore differ in length, and a column
				// that fails to decode becomes null instead of making the method fail.
				if( native != IntPtr.Zero )
				{
					var RecoveryResults = Marshal.GetDelegateForFunctionPointer(native, typeof(RecoveryResultsDeleg)) as RecoveryResultsDeleg;
					if(RecoveryResults == null)
						return false;

					// Get the results
					if(RecoveryResults(out Names, out Values, out Rating, out desc)!=0)
						return false;

					// Convert the results
					rResults = new RecoveryResults
						{
							ArrNames  = ConvertCStringArray(Names),
							ArrValues = ConvertCStringArray(Values),
							ArrRating = ConvertCStringArray(Rating),
							ArrDesc = ConvertCStringArray(desc)
						};

					return true;
				}
				// if RecoveryResults not available, use RecoveryAlResults...
				native = DllImports.GetProcAddress(_hExe, "RecoveryAlResults");
				if( native != IntPtr.Zero )
				{
					var RecoveryAlResults = Marshal.GetDelegateForFunctionPointer(native, typeof(RecoveryAlResultsDeleg)) as RecoveryAlResultsDeleg;
					if(RecoveryAlResults == null)
						return false;

					// Get the results
					if(RecoveryAlResults(out Names, out Values, out Rating, out desc)!=0)
						return false;

					// Convert the results
					string[] names = ConvertCharStreamArray(Names, 0);
					// The names decide the row count: the name pointers are read up to a null
					// entry, and the other columns are then read for exactly that many fixed
					// 255-byte slots. For example, three names give three rows, with values read
					// at offsets 0, 255 and 510.
					rResults = new RecoveryResults
						{
							ArrNames  = names,
							ArrValues = ConvertCharArray(Values, names.Length),
							ArrRating = ConvertCharArray(Rating, names.Length),
							ArrDesc = ConvertCharArray(desc, names.Length)
						};
					// we have to perform some refinements...
					rResults = RefineResults(rResults);

					return true;
				}
				//...or, if not available also, use RecoveryReport
				native = DllImports.GetProcAddress(_hExe, "RecoveryReport");
				if( native != IntPtr.Zero )
				{
					var RecoveryReport = Marshal.GetDelegateForFunctionPointer(native, typeof(RecoveryReportDeleg)) as RecoveryReportDeleg;
					if(RecoveryReport == null)
						return false;

					// Get the results
					if(RecoveryReport(out Names, out Values, out Rating, out desc)!=0)
						return false;

					// Convert the results
					string[] names = ConvertCharStreamArray(Names, 0);
					// Here all four columns are pointer arrays. Names stop at a null pointer, and
					// the other columns are read for names.Length entries regardless of their own
					// terminators.
					rResults = new RecoveryResults
						{
							ArrNames  = names,
							ArrValues = ConvertCharStreamArray(Values, names.Length),
							ArrRating = ConvertCharStreamArray(Rating, names.Length),
							ArrDesc = ConvertCharStreamArray(desc, names.Length)
						};
					// we have to perform some refinements...
					rResults = RefineResults(rResults);
					return true;
				}
			}


			// Reached when no library is loaded or none of the three exports exists.
			return false;
		}

		/// <summary>
		/// Loads dllName on its own, separate from _hExe, and appends .dll when it is missing (e.g.
		/// abcdd becomes abcdd.dll). It then calls the GetDllVersion export and frees the temporary
		/// handle in finally. A missing export returns false with version 0, and a caught exception
		/// returns false with whatever version held.
		/// </summary>
		public override bool GetDllVersion( out int version, string dllName )
		{
			IntPtr tempHExe = IntPtr.Zero;
			var bOk = true;
			version = 0;
			try
			{
				if (!dllName.EndsWith(".dll"))
					dllName += ".dll";
					
				Log("Loading " + dllName);

				tempHExe = DllImports.LoadLibrary(dllName);

				Log(dllName + " loaded. thExe=" + tempHExe);

				IntPtr native = DllImports.GetProcAddress(tempHExe, "GetDllVersion");
				if (native == IntPtr.Zero)
					return false;

				GetDllVersionDeleg getdllver = Marshal.GetDelegateForFunctionPointer(native, typeof(GetDllVersionDeleg)) as GetDllVersionDeleg;
				version = getdllver();
			}
			catch (DllNotFoundException)
			{
				Log("[ERROR] Dll not found");
				bOk = false;
			}
			catch (Exception ex)
			{
				Log("[ERROR] GetDllVersioin: " + ex.Message);
				bOk = false;
			}
			finally
			{
				DllImports.FreeLibrary(tempHExe);
			}
			return bOk;
		}



		/// <summary>
		/// Returns -1 without a library or export; otherwise it returns the native limit. reason is
		/// decoded from a zeroed 512-byte buffer as UTF-16, so it holds up to 256 characters, with
		/// trailing NULs trimmed.
		/// </summary>
		public override int GetLicenseLimit(string filename, ref string reason)
		{
			if(_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetLicenseLimit");
			if( native == IntPtr.Zero )
				return -1;

			var GetLicenseLimit = Marshal.GetDelegateForFunctionPointer(native, typeof(GetLicenseLimitDeleg)) as GetLicenseLimitDeleg;
			if(GetLicenseLimit == null)
				return -1;

			var reasonPath = new byte[512];
			int llimit = GetLicenseLimit(filename, reasonPath);
			reason = Encoding.Unicode.GetString(reasonPath);
			reason = reason.TrimEnd((char)0);
			return llimit;
		}
		
		/// <summary>
		/// Returns -1 when the library or export is missing, so the run continues uninitialized.
		/// Note the native order passes wd before sb, while this method takes sb first.
		/// </summary>
		private int DllInitialize(string tempDir, SaStatusBarDeleg sb, SaWriteDiagDeleg wd)
		{
			if(_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "DllInitialize");
			if( native == IntPtr.Zero )
				return -1;

			var DllInitialize = Marshal.GetDelegateForFunctionPointer(native, typeof(DllInitializeDeleg)) as DllInitializeDeleg;
			if(DllInitialize == null)
				throw new Exception("Method DllInitialize was not found in dll");

			var res = DllInitialize(tempDir, wd, sb);
			return res;
		}

		/// <summary>
		/// Reads up to 128 bytes, i.e. 64 UTF-16 characters, into a zeroed buffer and trims
		/// trailing NULs. The text is returned as the native side wrote it, or null without a
		/// library or export.
		/// </summary>
		public override string GetSupportedExtensions()
		{
			if(_hExe == IntPtr.Zero)
				return null;

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetSupportedExtensions");
			if(native == IntPtr.Zero)
				return null;

			var GetSupportedExtensions = Marshal.GetDelegateForFunctionPointer(native, typeof(GetSupportedExtensionsDeleg)) as GetSupportedExtensionsDeleg;
			if(GetSupportedExtensions == null)
				return null;

			var exts = new byte[128];
			GetSupportedExtensions(exts);

			string csv = Encoding.Unicode.GetString(exts).TrimEnd((char)0);
			return csv;
		} 

		/// <summary>
		/// Returns 0 and leaves pBitmask alone when the library or export is missing or paramInfos
		/// is empty. Otherwise it copies each ParamInfo back to back into one unmanaged block, e.g.
		/// three 16-byte structs at offsets 0, 16 and 32. The block is passed with paramCnt, which
		/// is not checked against the array length.
		/// </summary>
		public override int CheckCommandLineParams(ref uint pBitmask, ParamInfo[] paramInfos, int paramCnt)
		{
			if (_hExe == IntPtr.Zero)
				return 0;

			IntPtr native = DllImports.GetProcAddress(_hExe, "CheckCommandLineParams");
			if (native == IntPtr.Zero)
				return 0;

			var CheckCommandLineParams = Marshal.GetDelegateForFunctionPointer(native, typeof(CheckcommandLineParamsDeleg)) as CheckcommandLineParamsDeleg;
			if (CheckCommandLineParams == null || paramInfos.Length == 0)
				return 0;

			// marshal 
			IntPtr paramsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(paramInfos[0]) * paramInfos.Length);
			// Offsets are added through Int64 so the arithmetic works with pointer sizes of both 4
			// and 8 bytes.
			long tmp = paramsPtr.ToInt64();
			for (int i = 0; i < paramInfos.Length; i++)
			{
				IntPtr item = new IntPtr(tmp);
				Marshal.StructureToPtr(paramInfos[i], item, false);
				tmp += Marshal.SizeOf(typeof(ParamInfo));
			}

			int iret = CheckCommandLineParams(ref pBitmask, paramsPtr, paramCnt);
			// Freed right after the call returns, so the pointer is valid on the native side only
			// during the call.
			Marshal.FreeHGlobal(paramsPtr);
			return iret;
		}

		/// <summary>
		/// Throws DllNotFoundException when no library is loaded, but returns -1 when only the
		/// export is missing. On success it records logPath in _logFilePath and returns 1, which
		/// changes the crypt branch that later RunRecover calls take.
		/// </summary>
		public override int SetLogPath(string logPath)
		{
			if(_hExe == IntPtr.Zero)
				throw new DllNotFoundException("Product DLL not found");

			IntPtr native = DllImports.GetProcAddress(_hExe, "SetLogPath");
			if( native == IntPtr.Zero )
				return -1;

			var SetLogPath = Marshal.GetDelegateForFunctionPointer(native, typeof(SetLogPathDeleg)) as SetLogPathDeleg;
			if(SetLogPath == null)
				throw new Exception("Method SetLogPath was not found in dll");

			SetLogPath(logPath);
			_logFilePath = logPath;

			return 1;
		}

		/// <summary>
		/// Same split between throwing and returning as SetLogPath. helpStr travels both ways as a
		/// wide string, and the native return value is passed through.
		/// </summary>
		public override int GetDllCommandLineHelp(ref string helpStr)
		{
			if(_hExe == IntPtr.Zero)
				throw new DllNotFoundException("Product DLL not found");

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetCommandLineHelp");
			if( native == IntPtr.Zero )
				return -1;

			var GetCommandLineHelp = Marshal.GetDelegateForFunctionPointer(native, typeof(GetCommandLineHelpDeleg)) as GetCommandLineHelpDeleg;
			if(GetCommandLineHelp == null)
				return -1;

			var iretRes = GetCommandLineHelp(ref helpStr);
			return iretRes;
		}

		/// <summary>
		/// Changes only the id used in later file names and crypt calls; the library loaded at init
		/// stays loaded.
		/// </summary>
		public override void SetProductSid(string psid)
		{
			ProductStringId = psid;
		}

		/// <summary>
		/// Sends the names as one UTF-16 block built by ConvertStringEnumerableToStream, with a NUL
		/// after each name and one more at the end. Returns the native result, or -1 without a
		/// library or export.
		/// </summary>
		public override int PelnerixSetMaiboxes(IEnumerable<string> mailboxes)
		{
			if(_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "SetMailboxes");
			if( native == IntPtr.Zero )
				return -1;

			var SetMaiboxes = Marshal.GetDelegateForFunctionPointer(native, typeof(PelnerixSetMailboxesDeleg)) as PelnerixSetMailboxesDeleg;

			byte[] data = ConvertStringEnumerableToStream(mailboxes);

			var iretRes = SetMaiboxes(data);
			return iretRes;
		}

		/// <summary>
		/// Registers a pinned BreakFlag through SetBreakFlag as RunRecover does, so the same cancel
		/// flag covers the scan, then calls GetMailboxes. The file goes as UTF-16 bytes with two
		/// extra NUL characters appended. mailboxes is replaced only when the native side returns a
		/// non-null pointer, which is parsed as packed NUL-terminated UTF-16 strings.
		/// </summary>
		public override int PelnerixGetMailboxes(string file, ref List<string> mailboxes, string logfile)
		{
			if (_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetMailboxes");
			if (native == IntPtr.Zero)
				return -1;

			var GetMaiboxes = Marshal.GetDelegateForFunctionPointer(native, typeof(PelnerixGetMaiboxesDeleg)) as PelnerixGetMaiboxesDeleg;

			IntPtr Names = new IntPtr();
			UnicodeEncoding encoding = new UnicodeEncoding();
			file += "\0\0";
			byte[] filebytes = encoding.GetBytes(file);
			logfile += "\0\0";

			IntPtr SetBreakFlag = DllImports.GetProcAddress(_hExe, "SetBreakFlag");
			if (SetBreakFlag == IntPtr.Zero)
			{
				Log(WrapperErrors.SetBreakFlagLoad + " Failed to load SetBreakFlag");
				return -1;
			}
			var abort = Marshal.GetDelegateForFunctionPointer(SetBreakFlag, typeof(SetBreakFlagDeleg)) as SetBreakFlagDeleg;
			// Cleared so that an earlier cancel does not stop this scan.
			BreakFlag = false;

			int iretRes;
			unsafe
			{
				fixed (bool* breakFlag = &BreakFlag)
				{
					abort(breakFlag);
					iretRes = GetMaiboxes(filebytes, ref Names, logfile);
				}
			}

			// A null result pointer leaves the caller's list untouched.
			if (Names != IntPtr.Zero)
			{
				// Convert the results
				List<string> arrNames = ConvertStringStreamToList(Names);

				mailboxes = arrNames;
			}

			return iretRes;
		}

		// Get options like: COULD_USE_BDB, COULD_DISABLE_LL, COULD_DISABLE_SPACE_CHECK, DEFAULT_MSG_CLASS, MSG_CLASS_LIST
		public override int PelnerixGetOptions(ref int dwForceUseBerkeleyDb, ref int dwDisableLlRec, ref int dwDisableSpaceCheck, 
									ref int dwDefaultMsgClassNum, ref List<string> sMsgClassList)
		{
			// The four ints are in-out values passed by reference for the native side to fill. The
			// message class list comes back as a pointer array that is read until a null entry.
			// Returns -1 without a library or export.
			if (_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetOptions");
			if (native == IntPtr.Zero)
				return -1;

			var GetOptions = Marshal.GetDelegateForFunctionPointer(native, typeof(PelnerixGetOptionsDeleg)) as PelnerixGetOptionsDeleg;

			// Get results
			IntPtr MsgClassList = new IntPtr();

			var iretRes = GetOptions(ref dwForceUseBerkeleyDb, ref dwDisableLlRec, ref dwDisableSpaceCheck, ref dwDefaultMsgClassNum, ref MsgClassList);

			sMsgClassList = ConvertStringArrayToList(MsgClassList);
			return iretRes;
		}

		// Set options like: FORCE_USE_BDB, DISABLE_LL, DISABLE_SPACE_CHECK, DEFAULT_MSG_CLASS
		public override int PelnerixSetOptions(int dwForceUseBerkeleyDb, int dwDisableLlRec, int dwDisableSpaceCheck, string sDefaultMsgClass)
		{
			if (_hExe == IntPtr.Zero)
				return -1;

			IntPtr native = DllImports.GetProcAddress(_hExe, "SetOptions");
			if (native == IntPtr.Zero)
				return -1;

			var SetOptions = Marshal.GetDelegateForFunctionPointer(native, typeof(PelnerixSetOptionsDeleg)) as PelnerixSetOptionsDeleg;

			// Two NUL characters are appended before encoding, e.g. "IPM" becomes 6 text bytes
			// followed by 4 zero bytes.
			sDefaultMsgClass += "\0\0";
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] bDefaultMsgClass = encoding.GetBytes(sDefaultMsgClass);

            var iretRes = SetOptions(dwForceUseBerkeleyDb, dwDisableLlRec, dwDisableSpaceCheck, bDefaultMsgClass);

			return iretRes;
		}

		/// <summary>
		/// A missing library or export returns false, so absence looks the same as a native false.
		/// </summary>
		public override bool OlrCanUseOle()
		{
			if (_hExe == IntPtr.Zero)
				return false;

			IntPtr native = DllImports.GetProcAddress(_hExe, "CanUseOle");
			if (native == IntPtr.Zero)
				return false;

			var CanUseOle = Marshal.GetDelegateForFunctionPointer(native, typeof(CanUseOleDeleg)) as CanUseOleDeleg;
			if (CanUseOle == null)
				return false;

			var iret = CanUseOle();
			return iret;
		}

		/// <summary>
		/// Asks the native side for the folder tree of filename and writes its log into the temp
		/// directory as {sid}.net.{Id}.gf.log. A non-zero result returns false and leaves folders
		/// unchanged. On success the raw block is parsed by GetListOfFoldersFromRaw.
		/// </summary>
		public override bool OlrGetFolders(string filename, ref List<PstFolder> folders)
		{
			if (_hExe == IntPtr.Zero)
				return false;

			IntPtr native = DllImports.GetProcAddress(_hExe, "GetFolders");
			if (native == IntPtr.Zero)
				return false;

			var GetFolders = Marshal.GetDelegateForFunctionPointer(native, typeof(OlrGetFoldersDeleg)) as OlrGetFoldersDeleg;
			if (GetFolders == null)
				return false;


			// The following call stores inside the IntPtr a pointer to a null-char terminated array of strings
			// that represents the folder names
			//
			IntPtr pRawData = new IntPtr();
			string logname = string.Format("{0}.net.{1}.gf.log", ProductStringId, Id);
			logname = ZlpPathHelper.Combine(Path.GetTempPath(), logname);
			int iresult = GetFolders(filename, ref pRawData, logname);
			if (iresult != 0)
				return false;

			// Convert it to an array of folder names
			//
			folders = GetListOfFoldersFromRaw(pRawData);
			return true;
		}

		public override bool OlrSetFolders(List<int> folderIds)
		{
			if (_hExe == IntPtr.Zero)
				return false;

			IntPtr native = DllImports.GetProcAddress(_hExe, "SetFolders");
			if (native == IntPtr.Zero)
				return false;

			var SetFolders = Marshal.GetDelegateForFunctionPointer(native, typeof(OlrSetFoldersDeleg)) as OlrSetFoldersDeleg;
			if (SetFolders == null)
				return false;

			// The array is one element longer than the list and its last slot is set to 0, e.g.
			// [5, 9] is sent as [5, 9, 0]. Only a native result of 0 gives true.
			int[] folders = new int[folderIds.Count + 1];
			folderIds.CopyTo(folders);
			folders[folderIds.Count] = 0;
			int iResult = SetFolders(folders);
			if (iResult != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Returns 0 when the library or export is missing, -1 if the call throws and 1 otherwise,
		/// since the native function returns nothing to pass through.
		/// </summary>
		public override int OlrSetOptions(int maxEntriesForTc, int maxMessagesPerFolder)
		{
			if(_hExe == IntPtr.Zero)
				return 0;

			IntPtr native = DllImports.GetProcAddress(_hExe, "OLRSetOptions");
			if( native == IntPtr.Zero )
				return 0;

			var OLRSetOptions = Marshal.GetDelegateForFunctionPointer(native, typeof(OlrSetOptionsDeleg)) as OlrSetOptionsDeleg;
			if(OLRSetOptions == null)
				return 0;

			try
			{
				OLRSetOptions(maxEntriesForTc, maxMessagesPerFolder);

			}
			catch
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Maps 0, -1000 and -2 to fixed texts and any other code to "Return code: n". The text
		/// already ends in a newline and another is added, so each message ends with two.
		/// </summary>
		private void WriteResultCode(int res)
		{
			string text;
			switch(res)
			{
				case 0: text = "Recovery successful\n"; break;
				case -1000: text = "User canceled\n"; break;
				case -2: text = "Internal error\n"; break;
				default:
					text = "Return code: "+res+"\n"; break;
			}
			if (_wdl != null) _wdl(text+"\n", Id);
		}

		/// <summary>
		/// Target of the native diagnostic callback. It appends a newline and forwards the text
		/// with Id, or drops it when no host writer is set.
		/// </summary>
		private void SaWriteDiag(string text)
		{
			if (_wdl != null) _wdl(string.Format("{0}\n", text), Id);
		}

		/// <summary>
		/// The label is updated for any perc, but the bar only for 0 to 100, so a value such as -1
		/// changes the text and leaves the progress as it was.
		/// </summary>
		private void SaStatusBar(string text, int perc)
		{
			if (_ssl != null)
				_ssl(text, Id);

			if(perc<0 || perc > 100)
				return;

			if(_spb != null)
				_spb(perc, Id);
		}

		#endregion

		#region Private Methods

		// Convert a list of '\0'-terminated strings to a null-char terminated array of strings
		private byte[] ConvertStringEnumerableToStream(IEnumerable<string> strings)
		{
			// Get a C-like char array from a .Net IEnumerable<string>
			List<byte> sarr = new List<byte>();
			// UTF-16 without a byte order mark. Each string is followed by two zero bytes and the
			// whole stream by two more, e.g. ["a","b"] gives 4 + 4 + 2 = 10 bytes, and an empty
			// input gives 2 bytes.
			UnicodeEncoding encoding = new UnicodeEncoding();
			foreach(string s in strings)
			{
				sarr.AddRange(encoding.GetBytes(s));
				sarr.Add(0);
				sarr.Add(0);
			}
			sarr.Add(0);
			sarr.Add(0);

			return sarr.ToArray();
		}

		// Convert a null-char terminated array of sting pointers into a List
		private List<string> ConvertStringArrayToList(IntPtr stringArr)
		{
            // Walks pointer-sized slots from stringArr and decodes each target as UTF-16 until a
            // zero slot, e.g. at offsets 0, 8, 16 when pointers are 8 bytes.
            List<string> sarr = new List<string>();
			IntPtr index = stringArr;
			IntPtr val = (IntPtr)Marshal.PtrToStructure(index, typeof(IntPtr));
			while ( val != IntPtr.Zero ) 
			{ 
				sarr.Add(GetStringFromPtr(val));
				index = new IntPtr(index.ToInt64() + IntPtr.Size);
				val = (IntPtr)Marshal.PtrToStructure(index, typeof(IntPtr));

			}
			return sarr;
		}

		// Convert a null-char sequence terminated array of widechar c-strings into a List
		private List<string> ConvertStringStreamToList(IntPtr stringStream)
		{
			// The strings are packed end to end. Each step advances by the decoded length times
			// two plus two for the terminator, so "ab" moves 6 bytes, and a zero 16-bit unit where
			// a string would start ends the list.
			List<string> sarr = new List<string>();
			IntPtr index = stringStream;
			Int16 val = (Int16)Marshal.PtrToStructure(index, typeof(Int16));
			while (val != 0)
			{
				string tmp = GetStringFromPtr(index);
				sarr.Add(tmp);
				index = new IntPtr(index.ToInt64() + (tmp.Length * 2) + 2);
				val = (Int16)Marshal.PtrToStructure(index, typeof(Int16));
			}
			return sarr;
		}

		/// <summary>
		/// Returns an empty string for a null pointer, so callers never store null from here.
		/// </summary>
		private string GetStringFromPtr(IntPtr stringPtr)
		{
			var str = "";
			if (stringPtr == IntPtr.Zero)
				return str;

			str = Marshal.PtrToStringUni(stringPtr);
			return str;
		}

		#region private methods used by following Methods
		/// <summary>
		/// Expects a header with the address of a pointer array in the slot at offset IntPtr.Size
		/// and a 32-bit count at offset 2*IntPtr.Size. With 8-byte pointers, for example, the array
		/// address is in bytes 8 to 15 and the count in bytes 16 to 19. Strings are read as ANSI,
		/// and any exception returns null for the whole column.
		/// </summary>
		private string[] ConvertCStringArray( IntPtr pNames )
		{
			try
			{
				IntPtr stringArrayOffset = new IntPtr(pNames.ToInt64() + IntPtr.Size);
				IntPtr NumberOfStringsOffset = new IntPtr(pNames.ToInt64() + 2 * IntPtr.Size);

				Int32 count = (Int32)Marshal.PtrToStructure(NumberOfStringsOffset, typeof(Int32));

				IntPtr pStringArray = (IntPtr)Marshal.PtrToStructure(stringArrayOffset, typeof(IntPtr));
				string[] sarr = new string[count];
				for(int i=0;i<count;i++)
				{
					IntPtr pString = new IntPtr(pStringArray.ToInt64()+i*IntPtr.Size);
					IntPtr pString2 = (IntPtr)Marshal.PtrToStructure(pString, typeof(IntPtr));
					sarr[i] = Marshal.PtrToStringAnsi(pString2);
				}

				return sarr;
			}
			catch(Exception)
			{
				return null;
			}
		}

		// Drops the rows without a name and trims the texts of the report
		private RecoveryResults RefineResults(RecoveryResults results)
		{
			// Rows whose name is null, empty or whitespace are dropped along with the same index
			// in the other columns. The remaining cells are trimmed, with null turned into an
			// empty string, so the four columns stay aligned.
			var names = new List<string>();
			var values = new List<string>();
			var ratings = new List<string>();
			var descs = new List<string>();
			for (int i = 0; i < results.ArrNames.Length; i++)
			{
				if (string.IsNullOrWhiteSpace(results.ArrNames[i]))
					continue;
				names.Add(results.ArrNames[i].Trim());
				values.Add((results.ArrValues[i] ?? "").Trim());
				ratings.Add((results.ArrRating[i] ?? "").Trim());
				descs.Add((results.ArrDesc[i] ?? "").Trim());
			}
			return new RecoveryResults { ArrNames = names.ToArray(), ArrValues = values.ToArray(), ArrRating = ratings.ToArray(), ArrDesc = descs.ToArray() };
		}

		/// <summary>
		/// All logging in this class goes through here and does nothing until a LogCallback is
		/// supplied.
		/// </summary>
		private void Log( string text )
		{
			if(_log!=null) _log(text);
		}

		/// <summary>
		/// Decodes UTF-16 strings from fixed 255-byte slots starting at arrPtr. With cnt 0 it stops
		/// at the first slot whose first byte is zero; otherwise it reads exactly cnt slots, e.g.
		/// offsets 0 and 255 for cnt 2.
		/// </summary>
		private string[] ConvertCharArray(IntPtr arrPtr, int cnt)
		{
			List<string> sarr = new List<string>();
			IntPtr index = arrPtr;
			Byte val = (Byte)Marshal.PtrToStructure(index, typeof(Byte));
			if (cnt == 0) {
				while (val != 0)
				{
					var str = GetStringFromPtr(index);
					sarr.Add(str);
					index = new IntPtr(index.ToInt64() + 255);
					val = (Byte)Marshal.PtrToStructure(index, typeof(Byte));
				}
			}
			else
			{
				for (int i = 0; i < cnt; i++) {
					var str = GetStringFromPtr(index);
					sarr.Add(str);
					index = new IntPtr(index.ToInt64() + 255);
					val = (Byte)Marshal.PtrToStructure(index, typeof(Byte));
				}
			}
			return sarr.ToArray();
		}

		/// <summary>
		/// Same two modes over an array of string pointers: cnt 0 reads up to a null pointer, and
		/// otherwise exactly cnt entries are read, with null pointers decoded as empty strings.
		/// </summary>
		private string[] ConvertCharStreamArray(IntPtr arrPtr, int cnt)
		{
			List<string> sarr = new List<string>();
			IntPtr index = arrPtr;
			IntPtr val = (IntPtr)Marshal.PtrToStructure(index, typeof(IntPtr));
			if (cnt == 0) {
				while (val != IntPtr.Zero)
				{
					sarr.Add(GetStringFromPtr(val));
					index = new IntPtr(index.ToInt64() + IntPtr.Size);
					val = (IntPtr)Marshal.PtrToStructure(index, typeof(IntPtr));
				}
			}
			else
			{
				for (int i = 0; i < cnt; i++) {
					var str = GetStringFromPtr(val);
					sarr.Add(str);
					index = new IntPtr(index.ToInt64() + IntPtr.Size);
					val = (IntPtr)Marshal.PtrToStructure(index, typeof(IntPtr));
				}
			}
			return sarr.ToArray();
		}

		/// <summary>
		/// Asks the wrapper to use the external strings for the status bar
		/// </summary>
		private void SetUsingExternalStrings()
		{
			if (_hExe == IntPtr.Zero)
				return;

			// The export is optional; when it is absent the call is skipped without logging.
			IntPtr useExternsPtr = DllImports.GetProcAddress(_hExe, "UseExternStatusStrings");

			if (useExternsPtr == IntPtr.Zero)
				return;

			var useExterns = 
				Marshal.GetDelegateForFunctionPointer(useExternsPtr, typeof(UseExternStatusStringsDeleg)) as UseExternStatusStringsDeleg;

			if (useExterns != null)
				useExterns(true);
		}


		// Return the folders in a folder hierarchy where the root is a dummy Root item with id=0 and parentId=0
		List<PstFolder> GetListOfFoldersFromRaw(IntPtr rawData)
		{
			// Parse for string values and for integers ids

			List<PstFolder> folderList = new List<PstFolder>();

			// Reads repeated records, each a 4-byte node id followed by NUL-terminated UTF-16
			// names that form one path from the top down, ended by an empty string. Parsing stops
			// when the two bytes after a record's terminator are zero. The dummy root is never
			// added to the list. For example, records (7: Inbox, Sub) and (8: Inbox, Other) give
			// Inbox{7, parent 0}, Sub{7, parent 7} and Other{8, parent 7}.
			IntPtr currentPos = rawData;

			// Root is the base/dummy folder
			PstFolder base_folder = new PstFolder { Id = 0, Name = "Root", Parent = 0 };

			do
			{
				// current holds the parent for the next name and restarts at the root for every
				// record.
				PstFolder current = base_folder;

				// The nodes of every subtree start with an integer
				int nodeId = (int)Marshal.PtrToStructure(currentPos, typeof(int));

				// Move ahead 4 bytes. In this position we have a folder name in Unicode format
				currentPos = new IntPtr((long)currentPos + 4);

				// Until we have reached a double ASCII \0 we add each folder name as a new entry of the list
				while ((Int16)Marshal.PtrToStructure(currentPos, typeof(Int16)) != 0)
				{
					// Next item
					string item = Marshal.PtrToStringUni(currentPos);
					// Returns the already listed folder when one with the same name exists under
					// the same parent, so shared path prefixes are merged and not duplicated.
					current = GetFolderItem(item, nodeId, current, ref folderList);

					// Move ahead item.Lenght*2 bytes (UNICODE)
					currentPos = new IntPtr((long)currentPos + item.Length * 2 + 2);
				}

				// Skip the next ASCII \0
				currentPos = new IntPtr((long)currentPos + 2);

			} while ((Int16)Marshal.PtrToStructure(currentPos, typeof(Int16)) != 0);

			return folderList;
		}

		/// <summary>
		/// A linear search compares the parent Id and an exact, case-sensitive name. A match is
		/// returned unchanged; otherwise a new entry carrying nid and the current folder's Id as
		/// parent is appended.
		/// </summary>
		PstFolder GetFolderItem(string name, int nid, PstFolder current, ref List<PstFolder> folderList)
		{
			var folder = new PstFolder { Id = nid, Name = name, Parent = 0 };
			foreach (var f in folderList)
			{
				if (current.Id == f.Parent && folder.Name == f.Name)
				{
					return f;
				}
			}

			folder.Parent = current.Id;
			folderList.Add(folder);
			return folder;

		}

		#endregion

		#endregion

		#region Private members

		/// <summary>
		/// Empty means no configured log, in which case RunRecover logs into outpath and uses
		/// CryptFilename. It is set by the nine-argument InitWrapper and by each successful
		/// SetLogPath.
		/// </summary>
		private string _logFilePath = "";
		/// <summary>
		/// Handle of the product library; zero means no library is loaded, which the export-calling
		/// methods check first.
		/// </summary>
		private IntPtr _hExe = IntPtr.Zero;

		#endregion

		#region Private classes

		#region I/O structures

			#region PELNERIX / OLR

		/// <summary>
		/// Report held as parallel columns, where index i of each array describes the same row;
		/// RefineResults relies on this when it drops rows.
		/// </summary>
		public struct RecoveryResults
		{
			public string[] ArrNames;
			public string[] ArrValues;
			public string[] ArrRating;
			public string[] ArrDesc;
		}
		#endregion

		#endregion

		#region Wrapper functions with specified calling conventions

			#region General Product
		/// <summary>
		/// Declares no UnmanagedFunctionPointer, so the platform default calling convention
		/// applies, unlike the Cdecl delegates declared with that attribute.
		/// </summary>
		delegate int DllInitializeDeleg([MarshalAs( UnmanagedType.LPWStr ) ] string tempDir,
			[MarshalAs(UnmanagedType.FunctionPtr)] SaWriteDiagDeleg wd,
			[MarshalAs(UnmanagedType.FunctionPtr)] SaStatusBarDeleg sb ); 

		delegate int GetLicenseLimitDeleg([MarshalAs(UnmanagedType.LPWStr)] string filename,
			[MarshalAs(UnmanagedType.LPArray)] byte[] reasonPath);

		/// <summary>
		/// Cdecl with a Unicode CharSet, so result goes as a wide string, while filename and
		/// signature arrive already encoded as bytes.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		delegate int FileRecoverDeleg(byte[] filename, string result, byte [] signature, bool isAnsiEncoding); 


		delegate void SetLogPathDeleg([MarshalAs( UnmanagedType.LPWStr ) ] string logPath);

		/// <summary>
		/// Marshalled to native code as a function pointer, so its calling convention and CharSet
		/// must match how the native side calls back.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		delegate void SaStatusBarDeleg(string text,int perc); // used in delegate call to management method of calling class

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
		delegate void SaWriteDiagDeleg(string text); // used in delegate call to management method of calling class

		/// <summary>
		/// Receives the raw address of the pinned one-byte managed bool.
		/// </summary>
		unsafe delegate void SetBreakFlagDeleg(bool *pBreakFlag);

		/// <summary>
		/// paramInfo is the raw unmanaged block built by CheckCommandLineParams.
		/// </summary>
		delegate int CheckcommandLineParamsDeleg(ref uint bitMask, IntPtr paramInfo, [MarshalAs(UnmanagedType.I4)] int paramCnt);

		delegate int GetCommandLineHelpDeleg([MarshalAs(UnmanagedType.LPWStr)] ref string helpStr);

		delegate int GetDllVersionDeleg();

		delegate void GetSupportedExtensionsDeleg([MarshalAs(UnmanagedType.LPArray)] byte[] exts);

		delegate void UseExternStatusStringsDeleg(bool flag);
			#endregion

			#region PELNERIX
		/// <summary>
		/// file arrives as pre-encoded UTF-16 bytes, while logfile has no MarshalAs or CharSet and
		/// uses default string marshalling.
		/// </summary>
		delegate int PelnerixGetMaiboxesDeleg(byte[] file, ref IntPtr mailboxes, string logfile);

		delegate int PelnerixSetMailboxesDeleg(byte[] mailboxes);

		delegate int PelnerixGetOptionsDeleg(ref int dwForceUseBerkeleyDb, ref int dwDisableLlRec, ref int dwDisableSpaceCheck, ref int dwDefaultMsgClassNum,
												ref IntPtr sMsgClassList);

		delegate int PelnerixSetOptionsDeleg(int dwForceUseBerkeleyDb, int dwDisableLlRec, int dwDisableSpaceCheck, byte[] sDefaultMsgClass);

		delegate void PelnerixShutdownDeleg();
		#endregion

		#region OLR
		/// <summary>
		/// The three signatures are identical; they differ only in the layout GetRecoveryReport
		/// expects behind each out pointer.
		/// </summary>
		delegate int RecoveryResultsDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);
		delegate int RecoveryAlResultsDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);
		delegate int RecoveryReportDeleg(out IntPtr names, out IntPtr values, out IntPtr rating, out IntPtr desc);

		/// <summary>
		/// With default marshalling the bool return is read as a 4-byte Win32 BOOL.
		/// </summary>
		delegate bool CanUseOleDeleg();

		delegate int OlrGetFoldersDeleg([MarshalAs(UnmanagedType.LPWStr)] string filename, ref IntPtr folders, [MarshalAs(UnmanagedType.LPWStr)] string logName);

		/// <summary>
		/// Passed as a pointer to the elements, so the native side can learn the length only from
		/// the trailing 0 added in OlrSetFolders.
		/// </summary>
		delegate int OlrSetFoldersDeleg([MarshalAs(UnmanagedType.LPArray)] int[] folders);

		delegate void OlrSetOptionsDeleg(int maxEntriesForTc, int messagesPerFolder);

		#endregion

		#endregion

		#endregion
	}
}
