using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Common;
using Microsoft.API;

namespace LordaRio.ServiceClasses
{
	public static class Utils
	{
		[DllImport("user32.dll")] private static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

		private static bool EnumThreadCallback(IntPtr hWnd, IntPtr lParam)
		{
			try
			{
				var length = Win32.GetWindowTextLength(hWnd);
				var str = new StringBuilder(length);
				Win32.GetWindowText(hWnd, str, str.Capacity);
				IntPtr parentWnd = Win32.GetParent(hWnd);
				if (parentWnd == IntPtr.Zero && str.ToString() != "")
				{
					const int WM_USER = 0x0400;
					const int DS_SETMARGIN = 0x03E8;
					Win32.SendMessage(hWnd, WM_USER + DS_SETMARGIN, 10, 0);
				}
			}
			catch { }
			return true;
		}

		public static void SwitchToCurrent(string product)
		{
			try
			{
				var allProcess = new List<Process>();

				Process[] myProcesses = Process.GetProcessesByName(product);
				allProcess.AddRange(myProcesses);

				foreach (Process instance in allProcess)
				{
					if (instance.Id != Process.GetCurrentProcess().Id)
					{
						// next condition checks that this new instance is of UG but not some of other product with name xxxUG.exe
						// because GetProcessesByName("UG") will find processes with names UG.exe, SRUG.exe and other
						// this check will found out that called process name infUG.exe is not equal to "UG" value and will go to next instance
						if (instance.MainModule.ModuleName == string.Format("{0}.exe", product))
						{
							foreach (ProcessThread thread in instance.Threads)
							{
								EnumThreadWindows((uint)thread.Id, EnumThreadCallback, IntPtr.Zero);
							}
							break; //next instance, if avaliable is not ours
						}
					}
				}
			}
			catch { }
		}

		public static DateTime GetTimestamp()
		{
			var timestamp = DateTime.MinValue;
			string path = Application.ExecutablePath;
			if (WinTrust.VerifyEmbeddedSignature(path) == 0)
			{
				var cert = new X509Certificate2(path);
				var subject = cert.Subject;
				int start = subject.IndexOf("CN=\"", StringComparison.Ordinal) + "CN=\"".Length;
				int end = subject.IndexOf(',', start) - start;
				string certMsg = subject.Substring(start, end);
				if (certMsg == "LordaRio LLC")
				{
					try
					{
						timestamp = SignatureWorker.GetTimestamp(path);
					}
					catch { /* Ignore corrupted timestamp */ }
				}
			}

			return timestamp;
		}

		public static List<int> FindSubStringIndexes(string str, string value)
		{
			var indexes = new List<int>();
			if (string.IsNullOrEmpty(value)) return indexes;
			int index = 0;

			while (true)
			{
				index = str.IndexOf(value, index);
				if (index == -1)
					break;

				indexes.Add(index);
				index += value.Length;
			}

			return indexes;
		}

		public static string GetDllName(string product)
		{
			var realDdl = product + "dll.dll";
			var df = product + "df.dll";
			var demo = product + "demo.dll";
			var additionalUGConfigDD = product + "dd.dll";	// for additional UG configs
			if (File.Exists(df))
			{
				return df;
			}
			if (File.Exists(realDdl))
			{
				return realDdl;
			}
			if (File.Exists(additionalUGConfigDD))
			{
				return additionalUGConfigDD;
			}
			if (File.Exists(demo))
			{
				return demo;
			}
			return "";
		}
		
		public static void ShowWarning(object msgBoxStruct)
		{
			try
			{
				var mbs = (MessageBoxStruct)msgBoxStruct;
				var invoker = new MethodInvoker(() => ShowWarning(mbs.Message, mbs.Form));
				if (mbs.Form.InvokeRequired)
					mbs.Form.Invoke(invoker);
				else
					invoker.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "[Utils]ShowWarning" + ex.Message + " " + ex.StackTrace);
			}
		}

		public static void ShowWarning(string msg, Form form = null)
		{
			try
			{
				if (form != null)
				{
					MessageBox.Show(form, msg, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					MessageBox.Show(msg, Resources.Common.CompanyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "[Utils]ShowWarning" + ex.Message + " " + ex.StackTrace);
			}
		}

		private static bool CheckDllDependencies(MainMode mode, string productHandle)
		{
			string currentDir = Environment.CurrentDirectory;
			try
			{
				DependencyChecker dependencyChecker = new DependencyChecker();

				//  Required to avoid DependencyChecker wrong behavior due to working directory being
				//  its default value of System32 when opening the application with file association
				Environment.CurrentDirectory = ProductManager.ProductPath(productHandle);

				if (productHandle.ToLower() == "pelnerix")
				{
					var generalDlls = new List<string>
					{
						"AsyncClient.net.dll",
						"doclib.dll",
						"docxlib.dll",
						"esrdf.dll",
						"eswrapper.dll",
						"mhdll.dll",
						"pdflib.dll",
						"pptlib.dll",
						"pptxlib.dll",
						"protection.dll",
						"resources.dll",
						"rtf2html.dll",
						"rtflib.dll",
						"SourceLibrary.dll",
						"uicommon.dll",
						"xlslib.dll",
						"xlsxlib.dll",
                        "DspchConnector.dll"
                    };

					var olrDD = new List<string>
					{
						"olrdf.dll",
						"olrdll.dll"
					};

					var drsqlDD = new List<string>
					{
						"drsqldf.dll"
					};

					var licenseFileName = ProductManager.ReadResourceDefault("Options/LicensingFileName", "");
					if (licenseFileName != "nolicense" && ProductManager.UseCustomLicenseMode)
					{
						generalDlls.Add("customlicense.dll");
					}

					if (UGController.UseOlrDllsXmlFlag)
					{
						generalDlls.AddRange(olrDD);
					}

					if (UGController.UseDrSqlDllsXmlFlag)
					{
						generalDlls.AddRange(drsqlDD);
					}

					foreach (string dll in generalDlls)
					{
						if (!File.Exists(dll))
						{
							Logger.Log(LogType.Error, "DLL was not found: " + dll + ". Product: " + productHandle + ".");
							throw new DllNotFoundException(Resources.Errors.ProductDllNotFoundMessage);
						}
					}
				}

				var productDll = GetDllName(productHandle);
				Logger.Log(LogType.Info, "Checking dll dependencies for " + productDll);

				if (String.IsNullOrEmpty(productDll))
				{
					//  This check shouldn't be needed but we keep it here just in case 
					Logger.Log(LogType.Error, "Product DLL was not found: " + productDll + ". Product: " + productHandle + ".");
					Utils.ShowError(Resources.Errors.ProductDllNotFoundMessage, mode);
					return false;
				}

				var dependencyCheckResult = dependencyChecker.CheckDllDependencies(productDll);
				if (!dependencyCheckResult)
				{
					return false;
				}
			}
			finally
			{
				Environment.CurrentDirectory = currentDir;
			}
			return true;
		}

		public static bool CheckDllDependencies(MainMode mode)
		{
			if (ProductManager.IsInvalidXml)
			{
				return true;
			}
			if (!CheckDllDependencies(mode, ProductManager.InternalProductHandle))
			{
				return false;
			}

			return true;
		}

		public static void ShowError(string msg, MainMode mode)
		{
			if (!String.IsNullOrEmpty(msg))
			{
				if (mode == MainMode.Search || UGStartup.ShowErrorInConsole)
				{
					if (!ConsoleRecoverer.ConsoleInited)
					{
						ConsoleRecoverer.InitConsole();
					}
					Console.WriteLine(); //first symbol requires to be beginning of the line
					Console.WriteLine(msg);
				}
				else
				{
					ShowWarning(msg);
				}
			}
		}

		public static CultureInfo GetCulture(string language)
		{
			language = language.ToLower();
			switch (language)
			{
				case "en": return new CultureInfo("en-US");
				case "de": return new CultureInfo("de-DE");
				case "fr": return new CultureInfo("fr-FR");
				case "es": return new CultureInfo("es-ES");
				case "it": return new CultureInfo("it-IT");
				case "pt": return new CultureInfo("pt-PT");
				case "cn": return new CultureInfo("zh-CN");
				case "ru": return new CultureInfo("ru-RU");
				default:
					try
					{
						return CultureInfo.GetCultureInfo(language);
					}
					catch
					{
						return Thread.CurrentThread.CurrentCulture;
					}
			}
		}

		/// <summary>
		/// составление результирующей строки из строки вида: @@ Текст@@ Текст2 @@мой текст
		/// </summary>
		/// <returns>строка вида: Текст_по_значению Текст2 мой текст</returns>
		public static string ParseString(string str, bool removeHotKeys = false, bool replaceSpecialCharacters = false)
		{
			var tmpStr = str;
			var tmpStrList = new List<StringColor>();
			if (!string.IsNullOrEmpty(tmpStr) && tmpStr.StartsWith("@@"))
			{
				tmpStr = tmpStr.TrimEnd('\0');
				tmpStrList = RecursiveParseString(ref tmpStr, replaceSpecialCharacters);
			}
			else
			{
				tmpStr = CheckCultureStr(tmpStr);
				tmpStrList.Add(new StringColor {Text = tmpStr});
			}
			var newStr = string.Empty;
			foreach (var sc in tmpStrList)
			{
				if (!string.IsNullOrEmpty(sc.Text))
				{
					newStr += sc.Text;
				}
			}
			if (str != newStr)
			{
				if (removeHotKeys)
				{
					newStr = newStr.Replace("&", ""); //removing & symbols for completing reports
				}
			}
			return newStr;
		}

		/// <summary>
		/// составление результирующей строки из строки вида: @@ Текст@@ Текст2 @@мой текст
		/// </summary>
		/// <param name="str">исходная строка с последовательностями</param>
		/// <param name="replaceSpecialCharacters"/>
		/// <returns>результат выполнения перестановки</returns>
		public static List<StringColor> ParseListString(string str, bool replaceSpecialCharacters = false)
		{
			try
			{
				var tmpStrList = new List<StringColor>();
				if (!string.IsNullOrEmpty(str) && str.StartsWith("@@"))
				{
					str = str.TrimEnd('\0');
					string[] splitStr = str.Split(new[] { "@@" }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string s in splitStr)
					{
						if (!string.IsNullOrEmpty(s))
						{
							var split = s.Split('|');
							var strColor = new StringColor();
							if (split[0].StartsWith("##"))
							{
								switch (split[0].Substring(2, 1).ToUpper())
								{
									case "R":
										strColor.ColorSet = true;
										strColor.TextColor = Color.Red;
										break;
									case "Y":
										strColor.ColorSet = true;
										strColor.TextColor = Color.Yellow;
										break;
								}
								split[0] = split[0].Substring(3);
							}
							//Replace separators if is needed
							split[0] = DllStringsPathHelper.GetXmlPath(split[0], ProductManager.DllStringsPathMode);
							string outStr;
							// данные прочитать не удалось, используем строку по умолчанию
							if (!ProductManager.ReadResource("App/Strings/" + split[0], out outStr))
							{
								Logger.Log(LogType.Error, string.Format("[Utils]Cannot get string by path: \"{0}\"", split[0]));
							}
							else if (split.Length == 1)
							{
								strColor.Text = outStr;
								tmpStrList.Add(strColor);
							}
							else // определена какая-то замена в строке, после основного значения идут параметры
							{
								try
								{
									var parameters = new string[split.Length - 1]; // индексация начинается с нуля для параметров определённых во флане xml
									Array.Copy(split, 1, parameters, 0, parameters.Length);
									for (var i = 0; i < parameters.Length; i++)
									{
										parameters[i] = CheckCultureStr(parameters[i]);
										if (replaceSpecialCharacters)
										{
											parameters[i] = parameters[i].Replace("&", "&amp;");
										}
									}
									strColor.Text = string.Format(outStr, parameters);
									tmpStrList.Add(strColor);
								}
								catch (Exception ex)
								{
									Logger.Log(LogType.Error, "ParseString Format Error " + str + " " + outStr + " " + split.Length + " " + ex.Message + " " + ex.StackTrace);
								}
							}
						}
					}
				}
				else
				{
					str = CheckCultureStr(str);
					tmpStrList.Add(new StringColor {Text = str});
				}
				return tmpStrList;
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "ParseString Error " + str + " " + ex.Message + " " + ex.StackTrace);
				return new List<StringColor>();
			}
		}

		/// <summary>
		/// рекурсивный разбор строки, заменяя вставки вида @@xxx@@ на значение или список значений, определённое под этим именем (xxx) флана XML
		/// </summary>
		/// <param name="input">строка для начала разбора, результат который вернёт метод</param>
		/// <param name="replaceSpecialCharacters"/>
		/// <param name="startIndex">индекс в строке с какого символа начинать разбор</param>
		/// <param name="maxDividersCount">количество проанализированных вставок, до которых требуется восстановить предыдущий результат для всей строки</param>
		/// <returns></returns>
		private static List<StringColor> RecursiveParseString(ref string input, bool replaceSpecialCharacters = false, int startIndex = 0, int maxDividersCount = Int32.MaxValue)
		{
			try
			{
				var tmpStrList = new List<StringColor>();
				string tmpStr = "";
				for (var i = startIndex; i < input.Length; i++)
				{
					//пропускаем экранированные символы
					if (i < input.Length - 1 && input[i] == '@' && input[i + 1] == '@' || i > 0 && input[i] == '@' && input[i - 1] == '@')
						continue;

					tmpStr += input[i];
					if (tmpStr == "|")
					{
						if (tmpStrList.Count > 0) //stringToFormat
						{
							var stringToFormat = tmpStrList[tmpStrList.Count - 1].Text;
							int numberOfArguments = GetArgumentsCountFromString(stringToFormat);
							var arguments = RecursiveParseString(ref input, replaceSpecialCharacters, i + 1, numberOfArguments);
							if (numberOfArguments == 0)
							{
								tmpStrList.AddRange(arguments);
							}
							else if (arguments.Count > 0)
							{
								try
								{
									var listOfArguments = new List<string>();
									foreach (StringColor argument in arguments)
									{
										listOfArguments.Add(argument.Text);
									}
									stringToFormat = string.Format(stringToFormat, listOfArguments.ToArray());
									var sc = new StringColor {Text = stringToFormat, TextColor = tmpStrList[tmpStrList.Count - 1].TextColor, ColorSet = tmpStrList[tmpStrList.Count - 1].ColorSet};
									tmpStrList.RemoveAt(tmpStrList.Count - 1);
									tmpStrList.Add(sc);
								}
								catch (Exception ex)
								{
									Logger.Log(LogType.Error, "RecursiveParseString String.Format Error (" + stringToFormat + ") " + ex.Message + " " + ex.StackTrace);
								}
							}
						}
						tmpStr = string.Empty;
					}
					else if (i < input.Length - 2 && input[i + 1] == '@' && input[i + 2] == '@' || i < input.Length - 1 && input[i + 1] == '|' || i == input.Length - 1)
					{
						if (tmpStrList.Count >= maxDividersCount)
							break;
						if (tmpStr.Equals(@"@"))
						{
							tmpStr = string.Empty;
							continue;
						}
						bool exeption_point_flag = input.IndexOf(tmpStr) > 0 ? input[input.IndexOf(tmpStr) - 1] == '@' : true; //exception could be if tmpStr last character is separary character in a string so '@' sign is absent
						if (!string.IsNullOrEmpty(tmpStr))
						{
							//замена обработанных элементов на символ @, чтобы его обработали позже
							string strDsi = "";
							for (var j = 0; j < tmpStr.Length; j++)
							{
								strDsi += "@";
							}
							int tmpIndex = input.IndexOf(tmpStr, System.StringComparison.Ordinal);
							if (tmpIndex > 0)
							{
								input = input.Substring(0, tmpIndex) + strDsi + input.Substring(tmpIndex + tmpStr.Length);
							}
							string outStr = tmpStr;
							var sc = new StringColor();
							if (tmpStr.StartsWith("##"))
							{
								switch (tmpStr.Substring(2, 1).ToUpper())
								{
									case "R":
										sc.ColorSet = true;
										sc.TextColor = Color.Red;
										outStr = tmpStr.Substring(3);
										break;
									case "Y":
										sc.ColorSet = true;
										sc.TextColor = Color.Yellow;
										outStr = tmpStr.Substring(3);
										break;
								}
							} //Replace separators if is needed
							else if (exeption_point_flag)
							{
								tmpStr = DllStringsPathHelper.GetXmlPath(tmpStr, ProductManager.DllStringsPathMode);
								if (!ProductManager.ReadResource("App/Strings/" + tmpStr, out outStr))
								{
									outStr = tmpStr;
								}
							}

							outStr = CheckCultureStr(outStr);
							if (replaceSpecialCharacters)
							{
								outStr = outStr.Replace("&", "&amp;");
							}
							sc.Text = outStr;
							tmpStrList.Add(sc);
							tmpStr = string.Empty;
						}
					}
				}
				return tmpStrList;
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, "RecursiveParseString " + input + " " + ex.Message + " " + ex.StackTrace);
				return new List<StringColor>();
			}
		}

        private static int GetArgumentsCountFromString(string input)
        {
            MatchCollection keys = Regex.Matches(input, @"{(\d+)}");
            return keys.Count;
        }

		/// <summary>
		/// Проверка обработки строки: удаление или замена определённых паттернов
		/// </summary>
		/// <param name="str">исходная строка</param>
		/// <returns>строка после обработки</returns>
		private static string CheckCultureStr(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return string.Empty;
			}
			if (((str.ToUpper().StartsWith("##N") || str.ToUpper().StartsWith("##D"))))
			{
				switch (str.Substring(2, 1).ToUpper())
				{
					case "N":
						try
						{
							str = str.Substring(3);
							int i;
							if (int.TryParse(str, out i))
							{
								str = FormatCultureStr("{0}", i);
							}
						}
						catch (Exception ex)
						{
							Logger.Log(LogType.Error, "ParseDateString Error " + str + " " + ex.Message + " " + ex.StackTrace);
						}
						break;
					case "D":
						try
						{
							str = str.Substring(3);
							var outFormat = string.Format("{0} {1}", CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
							var parseFormat = "dd MMM yyyy, HH:mm:ss";
							if (str.ToUpper().StartsWith("S") || str.ToUpper().StartsWith("L") || str.ToUpper().StartsWith("G"))
							{
								if (str.ToUpper().StartsWith("S"))
								{
									outFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
									parseFormat = "dd/MM/yyyy";
								}
								else if (str.ToUpper().StartsWith("G"))
								{
									outFormat = CultureInfo.CurrentCulture.DateTimeFormat.RFC1123Pattern.Replace("ddd,", "").TrimStart(' ');
								}

								str = str.Substring(1);
							}
							var dt = DateTime.ParseExact(str, parseFormat, CultureInfo.InvariantCulture);
							str = dt.ToString(outFormat);
						}
						catch (Exception ex)
						{
							Logger.Log(LogType.Error, "ParseDateString Error " + str + " " + ex.Message + " " + ex.StackTrace);
						}
						break;
				}
			}
			return str;
		}

		private static CultureInfo GetCurrentCultureWithRightDigitSeparator()
		{
			try
			{
				var data = new StringBuilder(256);
				int ret = Win32.GetLocaleInfo(Win32.LOCALE_USER_DEFAULT, 0x10, data, data.Capacity);
				if (ret > 0)
				{
					// digit grouping "0": digits are not grouped
					var culture = (CultureInfo)(CultureInfo.CurrentCulture.Clone());
					if (data.Length == 1 && data[0] == '0')
					{
						culture.NumberFormat.NumberGroupSeparator = "";
						return culture;
					}
				}
				return CultureInfo.CurrentCulture;
			}
			catch
			{
				return CultureInfo.CurrentCulture;
			}
		}

		/// <summary>
		/// Поставновка требуемого разделителя для строки вида: 131,123,123
		/// </summary>
		/// <param name="str">строка формата</param>
		/// <param name="arg0">значение параметра для замещения в строке формата</param>
		/// <returns>обработанная строка</returns>
		public static string FormatCultureStr(string str, int arg0)
		{
			try
			{
				var culture = GetCurrentCultureWithRightDigitSeparator();
				return string.Format(str, arg0.ToString("N0", culture));
			}
			catch
			{
				return string.Format(str, arg0);
			}
		}

		/// <summary>
		/// Поставновка требуемого разделителя для строки вида: 131,123,123
		/// </summary>
		/// <param name="str">строка формата</param>
		/// <param name="arg0">значение первого параметра для замещения в строке формата</param>
		/// <param name="arg1">значение второго параметра для замещения в строке формата</param>
		/// <returns>обработанная строка</returns>
		public static string FormatCultureStr(string str, int arg0, int arg1)
		{
			try
			{
				var culture = GetCurrentCultureWithRightDigitSeparator();
				return string.Format(str, arg0.ToString("N0", culture), arg1.ToString("N0", culture));
			}
			catch
			{
				return string.Format(str, arg0, arg1);
			}
		}

		/// <summary>
		/// Поставновка требуемого разделителя для строки вида: 131,123,123
		/// </summary>
		/// <param name="str">строка формата</param>
		/// <param name="arg0">значение первого параметра для замещения в строке формата</param>
		/// <param name="arg1">значение второго параметра для замещения в строке формата</param>
		/// <param name="arg2">значение третьего параметра для замещения в строке формата</param>
		/// <returns>обработанная строка</returns>
		public static string FormatCultureStr(string str, int arg0, int arg1, int arg2)
		{
			try
			{
				var culture = GetCurrentCultureWithRightDigitSeparator();
				return string.Format(str, arg0.ToString("N0", culture), arg1.ToString("N0", culture), arg2.ToString("N0", culture));
			}
			catch
			{
				return string.Format(str, arg0, arg1, arg2);
			}
		}

		/// <summary>
		/// Поставновка требуемого разделителя для строки вида: 131,123,123
		/// </summary>
		/// <param name="str">строка формата</param>
		/// <param name="arg0">значение первого параметра для замещения в строке формата</param>
		/// <param name="arg1">значение второго параметра для замещения в строке формата</param>
		/// <param name="arg2">значение третьего параметра для замещения в строке формата</param>
		/// <param name="arg3">значение четвертого параметра для замещения в строке формата</param>
		/// <returns>обработанная строка</returns>
		public static string FormatCultureStr(string str, int arg0, int arg1, int arg2, int arg3)
		{
			try
			{
				var culture = GetCurrentCultureWithRightDigitSeparator();
				return string.Format(
					str,
					arg0.ToString("N0", culture),
					arg1.ToString("N0", culture),
					arg2.ToString("N0", culture),
					arg3.ToString("N0", culture));
			}
			catch
			{
				return string.Format(str, arg0, arg1, arg2, arg3);
			}
		}

		/// <summary>
		/// Получение объекта даты и времени из строки
		/// </summary>
		/// <param name="dateStr">строка с датой</param>
		/// <param name="parseFormat">формат входной строки</param>
		/// <returns>объект даты и времени</returns>
		public static DateTime GetDateTimeFromString(string dateStr, string parseFormat)
		{
			try
			{
				return DateTime.ParseExact(dateStr, parseFormat, CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, string.Format("[Utils]GetDateTimeFromString error_1: {0}  {1}", ex.Message, ex.StackTrace));
			}
			try
			{
				// один из возможных вариантов разбора даты
				return DateTime.Parse(dateStr);
			}
			catch (Exception ex)
			{
				Logger.Log(LogType.Error, string.Format("[Utils]GetDateTimeFromString error_2: {0}  {1}", ex.Message, ex.StackTrace));
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Обрезка строки пути к файлу до величины, которая передаётся параметром (length)
		/// </summary>
		/// <param name="path">исходная строка пути к файлу</param>
		/// <param name="length">требуемая длина</param>
		/// <returns></returns>
		public static string TruncatePath(string path, int length)
		{
			string result = path;
			if (Regex.IsMatch(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*((\\[^\\]+\\)([^\\]+))$"))
			{
				result = Regex.Replace(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*((\\[^\\]+\\)([^\\]+))$", @"$1\...$4$5");

				if (result.Length > length)
				{
					result = Regex.Replace(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*((\\[^\\]+\\)([^\\]+))$", @"$1\...\$5");

					if (result.Length > length)
					{
						string shortName = Regex.Replace(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*((\\[^\\]+\\)([^\\]+))$", @"$5");

						//Truncating just a basename by default WinSD behavior to make result path always < 260 chars length
						if (shortName.Length > 40)
						{
							//To get 20 chars at the front and 20 at the end in suggested variant VERSION_PRODUCT_BASE<yyyyy hhhhh\
							string adjustedShortName = shortName.Substring(0, 20) + "..." + shortName.Substring(shortName.Length - 20, 20);

							result = Regex.Replace(path, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*((\\[^\\]+\\)([^\\]+))$", @"$1\...\");
							result += adjustedShortName;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Получение строки в hex формате из объекта цвета
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static string GetHexColor(Color c)
		{
			return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
		}

		/// <summary>
		/// Для получения строки из буфера обмена в формате простого текста
		/// </summary>
		/// <param name="tb">объект TextBox в котором требуется вставить текст</param>
		public static void PastePlainText(TextBoxBase tb)
		{
			if (!Clipboard.ContainsText())
			{
				Logger.Log(LogType.Warning, "PastePlainText no text in clipboard");
			}
			string textToPaste = Clipboard.GetText();
			Logger.Log(LogType.Info, string.Format("Utils.PastePlainText textToPaste length={0}", (textToPaste ?? "").Length));
			if (String.IsNullOrEmpty(textToPaste))
			{
				Logger.Log(LogType.Warning, "PastePlainText failed. textToPaste is empty.");
				return;
			}
			textToPaste = textToPaste.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
			Logger.Log(LogType.Info, string.Format("Utils.PastePlainText after newline replacement. textToPaste length={0}", textToPaste.Length));
			// Не добавляем в буфер пустую или null строку.
			if (!String.IsNullOrEmpty(textToPaste))
			{
				Clipboard.SetText(textToPaste);
				tb.Paste();
			}
		}

		private delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

		public static void ClearDirectory(string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
			{
				return;
			}
			var di = new DirectoryInfo(path);
			foreach (FileInfo fi in di.GetFiles())
			{
				try
				{
					fi.Delete();
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("Failed to remove file {0}. Exception: {1}", fi.FullName, ex.Message));
				}
			}
			foreach (DirectoryInfo d in di.GetDirectories())
			{
				try
				{
					d.Delete(true);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("Failed to remove directory {0}. Exception: {1}", d.FullName, ex.Message));
				}
			}
		}

		public static bool CheckIfStringIsAsian(string text)
		{
			var check = new Regex(@"\p{IsHangulJamo}|\p{IsCJKRadicalsSupplement}|\p{IsCJKSymbolsandPunctuation}|\p{IsEnclosedCJKLettersandMonths}|\p{IsCJKCompatibility}|\p{IsCJKUnifiedIdeographsExtensionA}|\p{IsCJKUnifiedIdeographs}|\p{IsHangulSyllables}|\p{IsCJKCompatibilityForms}");

			return check.IsMatch(text);
		}
	}
}
