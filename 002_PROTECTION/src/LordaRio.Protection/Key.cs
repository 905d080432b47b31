/*
 * Checks the stored license key for the current product, works out the license type and how many
 * days each product has left, and stores or erases activation data. The constructor reads the key.
 * If the key does not decrypt, it writes the key back in encrypted form. It then sets LicenseType
 * through GetLicenseVersion, which runs CheckKeyBytes. ProductSerialProcessing is the main check:
 * it decodes the key with xSerialChecker through GetSerialKeyInfo, retries with the "msr" product
 * code, then checks the server activation and warns about near expiry. A successful result is
 * cached in static state, so later calls skip the work. Product handles map to numeric codes
 * through the Options/ProductCodes XML fragment, and those codes index the 128-slot day arrays.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

using LordaRio.UI.Common;
using LordaRio.ServiceClasses;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Globalization;

namespace LordaRio.Protection
{
    /// <summary>
    /// Holds license state for one process. The day arrays and the last check result are static and
    /// shared by every Key instance.
    /// </summary>
    public class Key : IKey
    {    
        /// <summary>
        /// -1 means the type is not yet known. It is passed by ref into GetSerialKeyInfo, so the
        /// key decoder writes the type straight into this field. GetLicenseVersion can also set 0
        /// for demo, or 1 when the service file is present.
        /// </summary>
        int _licenseType = -1;
        /// <summary>
        /// Read once in the constructor from GetActivationTime. SaveActivationInfo later writes its
        /// Ticks back to the XML and INI files.
        /// </summary>
        DateTime _sysCfgTime;

        /// <summary>
        /// {0} takes the product name and {1} the days left. InitializeStrings replaces these
        /// defaults during construction.
        /// </summary>
        string _attentionNotify = "Attention! {0} license is about to expire. The product will stop working in {1} day(s). It is recommended to renew the license in advance.";
        string _invalidKeyError = "The license key is invalid for product {0}";
        string _expiredKeyError = "The license key has expired";
        string _commonKeyError = "Invalid license key.";
        string _invalidKeyIdError = "Could not get ID for current product";
        /// <summary>
        /// Stays empty unless ProductManager.ProductName gives a non-empty value. It fills the
        /// invalid-key message.
        /// </summary>
        string _productName = "";

        /// <summary>
        /// The outcome of the last full check. Once SerialProcessingWas is true, later
        /// ProductSerialProcessing calls return this value without decoding the key again.
        /// </summary>
        private static KeyErrors _nRes;
        /// <summary>
        /// Day counts from the last full check, indexed by product code. The repeat path of
        /// ProductSerialProcessing reads them to show the expiry notice.
        /// </summary>
        private static int[] _allProducts = new int[128];

        public int LicenseType
        {
            set { _licenseType = value; }
            get { return _licenseType; }
        }		

		/// <summary>
		/// Rebuilt by every GetSerialKeyInfo call and indexed by product code. Slots for codes with
		/// zero days stay null.
		/// </summary>
		public string[] ProductHandles { get; private set; }
		/// <summary>
		/// A separate copy of the day array, indexed by product code, so callers cannot change the
		/// static _allProducts through it.
		/// </summary>
		public int[] ProductDays { get; private set; }

        /// <summary>
        /// Passed as the log callback to each ActivationManager, so its messages carry both the
        /// [Key] and [Activation] prefixes.
        /// </summary>
        private void OnActivationLog(string strToLog)
        {
            Log(LogType.INFO, "[Activation]" + strToLog);
        }
        private void Log(LogType type, string message)
        {
            Logger.Log(type, String.Format("[Key]{0}", message), false);
        }

        /// <summary>
        /// The order matters. The activation time is read first because SaveActivationInfo later
        /// reuses it. An unknown current product handle throws InvalidSignException, so no Key
        /// exists for a product without a code.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Key()
        {
            LicenseType = -1;
            Log(LogType.INFO, "Key Initializing begins...");
            _sysCfgTime = GetActivationTime();
            InitializeStrings();
            
            var nCode = ProductStringToCode();
            if (nCode == -1)
            {
                Log(LogType.ERROR, "Key Initializing Error : Could not get ID for product:" + ProductManager.InternalProductHandle);
                throw new InvalidSignException(
                    "The program was unable to load required XML data. \nPlease contact our support team.");
            }
            var NameFromXml = ProductManager.ProductName;
            if (!string.IsNullOrEmpty(NameFromXml))
            {
                _productName = NameFromXml;
            }
            // This is the raw stored value, which may be an encrypted string, a plain key, or
            // empty.
            var enc_key = ProductManager.ReadResourceDefault("User/Activation/Key", "");
            // DecryptStringForCurrentMachine returns an empty string on any failure, so a plain
            // key fails here and is written back encrypted. An empty stored key encrypts to an
            // empty string, so the value written back stays empty.
            if (string.IsNullOrEmpty(DecryptStringForCurrentMachine(enc_key)))
            {
                 // We need to encrypt key inside old non-encrypted xml
                 XmlManager.ResourceSet(ProductManager.InternalProductHandle, "Activation/Key", EncryptStringForCurrentMachine(enc_key));
            }

            // Only the side effect on LicenseType is used. The return value is ignored.
            GetLicenseVersion();
            string lic = "";
            // The demo value 0 and the unknown value -1 both fall to the default label.
            switch (LicenseType)
            {
                case 1: lic = "Standart"; 
                    break;
                case 2: lic = "Enterprise";
                    break;
                case 3: lic = "Service";
                    break;
                default: lic = "No License";
                    break;
            }
            Log(LogType.INFO, "Key Initializing end. License: " + lic);
        }

        /// <summary>
        /// Реинициализация сообщений из файла
        /// </summary>
        private bool InitializeStrings()
        {
            _attentionNotify = ProductManager.ReadResource("App/Strings/LicenseManager/Key/AttentionNotify");
            _invalidKeyError = ProductManager.ReadResource("App/Strings/LicenseManager/Key/InvalidKeyError");
            _expiredKeyError = ProductManager.ReadResource("App/Strings/LicenseManager/Key/ExpiredKeyError");
            _commonKeyError = ProductManager.ReadResource("App/Strings/LicenseManager/Key/CommonKeyError");
            _invalidKeyIdError = ProductManager.ReadResource("App/Strings/LicenseManager/Key/InvalidKeyIDError");

            return true;
        }


        /// <summary>
        /// Set only after a fully successful check. Clearing it from outside forces the next
        /// ProductSerialProcessing call to run the full check again.
        /// </summary>
        public bool SerialProcessingWas { get; set; }

        /// <summary>
        /// Returns the license state and fills error only when decoding the key fails. The full
        /// path runs until a check succeeds: reload the XML, decrypt the key, decode it for the
        /// current product and then for "msr", check the server activation, then check expiry.
        /// After a success, calls only show the expiry notice and return the cached result.
        /// </summary>
        public KeyErrors ProductSerialProcessing(DateTime dt, ref string error, bool showNotify)
        {
			if (!SerialProcessingWas)
			{
				Log(LogType.INFO, "ProductSerialProcessing...");
				// The documents are reloaded first, so a key saved since the last call is seen.
				ProductManager.LoadXmlDocuments();
				string key = DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault("User/Activation/Key", ""));
				string response = ProductManager.ReadResourceDefault("User/Activation/Activation", "");
				// With server checking switched off, a non-empty placeholder response lets the
				// empty check below pass. CheckActivation then skips the server anyway.
				if (!ProductManager.CheckActivationServerResponse) response = "No activation";
				KeyErrors errRes = KeyErrors.UNDEFINED_ERROR;
				if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(response))
				{
					string errString = null;
					int[] allProd = new int[128];
					errRes = CheckKeyBytes(ProductManager.InternalProductHandle, key, dt, ref allProd, ref errString);
					if (errRes != KeyErrors.FULL_RES_OPERATIONAL)
					{				
						// The second attempt overwrites both allProd and errString, so the
						// reported error comes from the "msr" check.
						errRes = CheckKeyBytes("msr", key, dt, ref allProd, ref errString);
					}
					// ProductDays receives a copy, while _allProducts keeps the same array
					// instance that the decoder filled.
					ProductDays = new int[allProd.Length];
					System.Array.Copy(allProd, ProductDays, allProd.Length);
					_allProducts = allProd;
					//activation will be checked only in case of OK license
					if(errRes == KeyErrors.FULL_RES_OPERATIONAL)
					{
						// CheckActivation gives 0 or 1, which is cast to KeyErrors and compared
						// with FULL_RES_OPERATIONAL.
						errRes = (KeyErrors)CheckActivation(key, response);
						//check the expiration of the product in case of OK activation
						if (errRes == KeyErrors.FULL_RES_OPERATIONAL)
							CheckProductExpire(ProductManager.InternalProductHandle, allProd, showNotify);
					}
					else
					{
						// Only a key failure sets the caller's error text. A failed activation
						// leaves it unchanged.
						error = errString;
					}
				}
				else
				{
					// A missing key or a missing activation response gives NULL_ACTIVATION without
					// decoding anything.
					errRes = KeyErrors.NULL_ACTIVATION;
				}
				//всё, лицензия проверялась один раз, дольше не хотим.
				if (errRes == KeyErrors.FULL_RES_OPERATIONAL)
					SerialProcessingWas = true;
				// Every outcome is stored here, but the cached branch is reached only after a
				// success.
				_nRes = errRes;
				return errRes;
			}
			else
			{
				// On the repeat path, any exception from the expiry check is swallowed, so the
				// cached result is always returned.
				try
				{
					if (showNotify)
						CheckProductExpire(ProductManager.InternalProductHandle, _allProducts, true);
				}
#pragma warning disable 168
				catch (Exception ex)
				{
				}
#pragma warning restore 168
				return _nRes;
			}
        }

        /// <summary>
        /// Shows the notice only when the product has 1 to 6 days left and no notice was marked as
        /// shown. For example, 3 days gives a notice saying 3, while 0 or 7 gives none. The product
        /// code is used directly as an index into allProducts.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void CheckProductExpire(string product, int[] allProducts, bool showMessageBox)
        {
            Log(LogType.INFO, "CheckProductExpire...");
            int nProd = ProductStringToCode(product);
            if (nProd != -1 && allProducts != null)
            {
                if (allProducts[nProd] > 0 && allProducts[nProd] < 7 && !ProductManager.ExpirationNotifyShown)
                {
                    ShowExpirationNotify(allProducts[nProd], showMessageBox);
                }
            }
            Log(LogType.INFO, "CheckProductExpire...end");
        }

        /// <summary>
        /// Writes the message to the console. ExpirationNotifyShown is set only when showMessageBox
        /// is true, so console-only calls can repeat the notice. _productName is overwritten here
        /// even when ProductName is empty.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ShowExpirationNotify(int daysToExpire, bool showMessageBox)
        {
			_productName = ProductManager.ProductName;

            string s = string.Format(_attentionNotify, _productName, daysToExpire);
            Console.WriteLine(s);

            if (showMessageBox)
                ProductManager.ExpirationNotifyShown = true;
        }

        /// <summary>
        /// Регистрация серийного номера и сохранение регистрационной информации
        /// </summary>
        [ExcludeFromCodeCoverage]
        public int CommitActivation(string product, string key, bool bActivate, DateTime dt, ref byte[] srvResponse, ref string errorDesc)
        {
            try
            {
                Log(LogType.INFO, "Commit activation begin");

                // База кодов продуктов
                int[] allProd = new int[128];
                int res = (int)CheckKeyBytes(product, key, dt, ref allProd, ref errorDesc);

                // Only "pelnerix" retries with the "msr" code here, and it does so for any
                // non-zero result. CheckKeyBytes itself retries only on LICENSE_IS_INCORRECT.
                if (res != 0 && product == "pelnerix")
                {
                    res = (int)CheckKeyBytes("msr", key, dt, ref allProd, ref errorDesc);
                }

                Log(LogType.INFO, "IsActivation: " + bActivate.ToString(CultureInfo.InvariantCulture) + "; Product: " + ProductManager.InternalProductHandle);

                switch (res)
                {
                    case 0:
                        {
                            errorDesc = null;
                            // Критерии лицензирования соблюдены.
                            var activationMgr = new ActivationManager(OnActivationLog);
                            ErrorCodes actErr = ErrorCodes.ERR_OK;
                            // When server checking is off, actErr stays ERR_OK and a valid key
                            // counts as activated without any request.
                            if (ProductManager.CheckActivationServerResponse)
                            {
                                // Обращаемся к серверу авторизации для активации лицензии.
                                var nRepeatCount = 1000;
                                actErr = activationMgr.CommitActivation(key, bActivate, ref srvResponse, ref nRepeatCount);
                            }
                            switch (actErr)
                            {
                                case ErrorCodes.ERR_OK:
                                    {
                                        Log(LogType.INFO, "Activation success!");
                                        res = 0;
                                        break;
                                    }

                                default:
                                    {
                                        // The server reply is read as ASCII with trailing NUL
                                        // bytes removed, and that text becomes the error
                                        // description.
                                        errorDesc = Encoding.ASCII.GetString(srvResponse).TrimEnd(new char[] { '\0' });
                                        Log(LogType.ERROR, "Activation error: " + errorDesc + "; Error code: " + actErr);
                                        res = (int)actErr;

                                        break;
                                    }
                            }
                            break;
                        }
                    default:
                        {
                            // A failed key check throws the key error text. The catch below turns
                            // it into -1 with the same message.
                            throw new Exception(errorDesc);
                        }
                }

                return res;
            }
            catch (Exception e)
            {
                errorDesc = e.Message;
                Log(LogType.ERROR, "Commit activation error :" + e);
                return -1;
            }
        }

        /// <summary>
        /// Проверка ключа
        /// </summary>
        /// <param name="product">строка с именем продукта</param>
        /// <param name="key">Ключ</param>
        /// <param name="dtNow">текущее время</param>
        /// <param name="allProducts">массив всех продуктов из ключа</param>
        /// <param name="errorDesc">описание ошибки</param>
        /// <returns>feedback on operation</returns>
        /// <remarks>активация проверяется только в случае, если ключ проверен на OK</remarks>
        public KeyErrors CheckKeyBytes(string product, string key, DateTime dtNow, ref int[] allProducts, ref string errorDesc)
        {
            Log(LogType.INFO, string.Format("CheckKeyBytes..."));
            KeyErrors nErrorCode = KeyErrors.FULL_RES_OPERATIONAL;

            try
            {
                // Trailing NUL characters, such as those left by fixed-size buffers, are trimmed
                // before the key is split into characters.
                key = key.TrimEnd(new char[] { '\0' }); // Remove trailing zeros
                char[] bKey = key.ToCharArray();
                int nCode = ProductStringToCode(product);
                if (nCode == -1)
                {
                    Log(LogType.ERROR, "Can't get code for: " + product);
                    throw new InvalidSignException("The program was unable to load required XML data. \nPlease contact our support team.");
                }
                // LicenseType is reset before decoding, so a failed decode does not leave the
                // previous type behind.
                LicenseType = -1;
                Log(LogType.INFO, "Checking key info... dtNow=" + dtNow.ToString(CultureInfo.InvariantCulture));
                nErrorCode = GetSerialKeyInfo(bKey, nCode, dtNow.Ticks, ref _licenseType, ref allProducts);

                // "pelnerix" retries once as "msr". The retry does not recurse again because the
                // product name then differs.
                if (product == "pelnerix" && nErrorCode == KeyErrors.LICENSE_IS_INCORRECT) {
                    return CheckKeyBytes("msr", key, dtNow, ref allProducts, ref errorDesc);
                }

                var strProd = "";
                // The log lists codes with non-zero days, for example "[3;17;]" when slots 3 and
                // 17 are set.
                for (int i = 0; i < allProducts.Length; ++i)
                {
                    if (allProducts[i] != 0)
                        strProd += string.Format("{0};", i);
                }
                Log(LogType.INFO, string.Format("Products in key: [{0}]", strProd));
                switch (nErrorCode)
                {
                    case KeyErrors.LICENSE_IS_INCORRECT:
                        string s = string.Format(_invalidKeyError, _productName);
                        errorDesc = s;
                        Log(LogType.ERROR, s);
                        return KeyErrors.LICENSE_IS_INCORRECT;
                    case KeyErrors.LICENSE_HAS_EXPIRED:
                        errorDesc = _expiredKeyError;
                        Log(LogType.ERROR, _expiredKeyError);
                        return KeyErrors.LICENSE_HAS_EXPIRED;
                    // Every other decoder result becomes UNDEFINED_ERROR. The log line is skipped
                    // for an empty key, since a missing key is an expected case.
                    default:
                        errorDesc = _commonKeyError;
                        if (!string.IsNullOrEmpty(key))
                        {
                            Log(LogType.ERROR, _commonKeyError);
                        }
                        return KeyErrors.UNDEFINED_ERROR;

                    case KeyErrors.FULL_RES_OPERATIONAL: break;
                }

                return KeyErrors.FULL_RES_OPERATIONAL;
            }
            catch (Exception e)
            {
                errorDesc = e.Message;
                Log(LogType.ERROR, "Exception caught. CheckKeyBytes: Product: " + product 
                    + " , Error: " + nErrorCode + " , Message: " + e.Message);
                return KeyErrors.UNDEFINED_ERROR;
            }
            finally
            {
            	Log(LogType.INFO, "CheckKeyBytes...end");
            }

        }


        /// <summary>
        /// Returns whatever ActivationManager writes into sHid, or null if it writes nothing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string GenerateHID()
        {
        	string sHid = null;
        	var activationMgr = new ActivationManager(OnActivationLog);
        	activationMgr.GenerateHID(ref sHid);
        	return sHid;
        }
 
        /// <summary>
        /// Перевод имени текущего продукта в его внутренний код
        /// </summary>
        /// <returns>внутренний код продукта</returns>
        /// <remarks>базируется на чтении XML-документа</remarks>
        public int ProductStringToCode()
        {
            // Спрашиваем внутренний код для текущей строки
			return ProductStringToCode(ProductManager.InternalProductHandle);
        }

        /// <summary>
        /// Options/ProductCodes is parsed as the children of a synthetic root element. Each child's
        /// element name is a product handle, and its value child holds the code. For example,
        /// &lt;pelnerix&gt;&lt;value&gt;5&lt;/value&gt;&lt;/pelnerix&gt; maps 5 to "pelnerix". The
        /// method returns "" when no entry matches. A non-numeric value makes Int32.Parse throw out
        /// of this method.
        /// </summary>
        public string ProductCodeToString(int nCode)
        {
            // Возвращаемое значение
            string retVal = "";
            // Строка, хранящая коды продуктов и их внутренние номера
            string rStr = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
            XmlDocument rDocument = new XmlDocument();
            XmlNode node = rDocument.CreateNode(XmlNodeType.Element, "root", "");
            node.InnerXml = rStr;
            XmlNodeList lst = node.ChildNodes;
            foreach (XmlNode root in lst)
            {
                XmlNode child = root.SelectSingleNode("value");
                if (child != null)
                {
                    // код продукта
                    string cod = child.InnerXml;
                    int code = Int32.Parse(cod);
                    // если совпадает, то берем идентификатор, по которому
                    // и ищем документ
                    if (code == nCode)
                    {
                        // строка с кодом процесса
                        retVal = root.Name;
                        return retVal;
                    }
                }
    		}
            Log(LogType.ERROR, string.Format("ProductCodeToString: Cant get Handle for {0}", nCode));
            return "";
        }
        /// <summary>
        /// Returns the zero-based position of the matching element among the fragment's child
        /// nodes, ignoring their value children and matching case-insensitively. It returns -1 when
        /// there is no match or parsing fails.
        /// </summary>
        public int ProductStringToOrcmnCode(string sCode)
        {
            try
            {
            	// индекс по порядку продукта в исходной строке
            	int iCode = 0;
            	// строк с кодами продуктов
            	string rStr = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
            	// строковое представлениепродукта
            	XmlDocument rDocument = new XmlDocument();
            	XmlNode node = rDocument.CreateNode(XmlNodeType.Element, "root", "");
            	node.InnerXml = rStr;
            	XmlNodeList lst = node.ChildNodes;
            	foreach (XmlNode root in lst)
            	{
            		if (0 == String.Compare(root.Name, sCode, true))
            		{
            			return iCode;
            		}
            		iCode++;
            	}
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "GetOrcmnCode FAILED:" + ex.Message);
            }
            return -1;
        }
        /// <summary>
        /// Перевод строки имени продукта в ее внутренний код
        /// </summary>
        /// <param name="sCode">строка с именем продукта</param>
        /// <returns>внутренний код продукта</returns>
        public int ProductStringToCode(string sCode)
        {
            try
            {
                // Строка, хранящая коды продуктов и их внутренние номера
                string rStr = ProductManager.ReadResourceDefault("Options/ProductCodes", "");
                // Спрашиваем код, соответствующий строковому представлениепродукта
                XmlDocument rDocument = new XmlDocument();
                XmlNode node = rDocument.CreateNode(XmlNodeType.Element, "root", "");
                node.InnerXml = rStr;
                XmlNodeList lst = node.ChildNodes;
                foreach (XmlNode root in lst)
                {
                    if (0 == String.Compare(root.Name, sCode, true))
                    {
                        XmlNode child = root.SelectSingleNode("value");
                        if (child != null)
                        {
                            // строка с кодом процесса
                            string cod = child.InnerXml;
                            // численное представление кода
                            int code = Int32.Parse(cod);
                            // возвращаемое значение
                            return code;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.ERROR, "GetBaseCode FAILED:" + ex.Message);
            }
            return -1;
        }
        /// <summary>
        /// Проверка регистрационной информации
        /// </summary>
        /// <param name="sKey">серийный номер, введенный пользователем</param>
        /// <param name="sResponse">ответ сервера авторизации</param>
        /// <returns>0 - регистрационная информация распознана</returns>
        [ExcludeFromCodeCoverage]
        public int CheckActivation(string sKey, string sResponse)
        {
            Log(LogType.INFO, "Check activation begin. Code: " + sResponse);
            var activationMgr = new ActivationManager(OnActivationLog);

            byte[] bArrSignature = Encoding.ASCII.GetBytes(sResponse);
            ErrorCodes res = ErrorCodes.ERR_OK;
            if (ProductManager.CheckActivationServerResponse)
                res = activationMgr.CheckActivation(sKey, bArrSignature, bArrSignature.Length);


            Log(LogType.INFO, "Check activation end, ErrCode :" + res);
            return res == 0 ? 0 : 1;
        }

        /// <summary>
        /// Decodes the key directly and treats nExpirationTime as a count of days after 1 January
        /// 2000. Only dates are compared, so the time of day is ignored. An expiry date 10 days
        /// after today returns 10, and an expiry on or before today returns 0.
        /// </summary>
        public int GetKeyValidityDays(string product, string key, DateTime currentTime)
        {
            Log(LogType.INFO, "GetKeyValidityDays...");
            xSerialChecker checker = new xSerialChecker();
            Log(LogType.INFO, "xSerialChecker starts...");

            var info = new FullProductInfo(1);
            char[] nameArr = null;
            int licenseType = -1;
            int[] allProducts = new int[128];
            char[] _key = key.ToCharArray();
            int nCode = ProductStringToCode(product);
            checker.GetSerialInfo(_key, nCode, currentTime.Ticks, ref licenseType, ref allProducts, ref info, ref nameArr);

            var expDate = new DateTime(2000, 1, 1).AddDays(info.nExpirationTime);

            return expDate <= currentTime.Date ? 0 : (expDate - currentTime.Date).Days;
        }

        /// <summary>
        /// Runs the decoder, logs the decoded name and header fields, and rebuilds ProductHandles
        /// from the day array the decoder filled. The decoder's integer result is returned cast to
        /// KeyErrors.
        /// </summary>
        private KeyErrors GetSerialKeyInfo(
            char[] key, int nProd, long currTime, 
            ref int licenseType,
            ref int[] prodIdArray)
        {
            Log(LogType.INFO, "GetSerialKeyInfo...");

            xSerialChecker checker = new xSerialChecker();
            Log(LogType.INFO, "xSerialChecker starts...");

            // здесь получить отсутствующие данные подстановкой нулей
            var info = new FullProductInfo(1);
            // имя
            char[] nameArr = null;
            int res = checker.GetSerialInfo(
                key, nProd, currTime, 
                ref licenseType,
                ref prodIdArray,
                ref info, ref nameArr
                );

            string nChar = "";
            if (nameArr != null)
            {
                var nLen = nameArr.Length;
                nChar = nLen.ToString();
            } 
            try
            {
                nChar = new string(nameArr);
            }
            catch { }
            Log(LogType.INFO, "xSerialChecker ended. Result: " + (KeyErrors)res + ". {" + nChar + "} " 
                + info.nGenID + " "
                + info.nLicenseID + " "
                + info.nProductCount + " "
                + info.nIsValidCheckSumm);

            // Handles are looked up only for slots with positive days. ProductCodeToString gives
            // "" for a code that has no XML entry.
            ProductHandles = new string[prodIdArray.Length];
            for(int i=0; i<prodIdArray.Length;++i)
            {
                if(prodIdArray[i] > 0)
                {
                    var str = ProductCodeToString(i);
                    ProductHandles[i] = str;

                }
            }


            Log(LogType.INFO, "GetSerialKeyInfo finished");
            return (KeyErrors)res;
        }

        /// <summary>
		/// Получить версию используемой лицензии
		/// </summary>                
        private int GetLicenseVersion()
		{
			if (System.IO.File.Exists(System.IO.Path.Combine(ProductManager.ProductPath(), "drsp.dll")))
			{
				//Support for service editions
				LicenseType = 1;
				return LicenseType;
			}
            
            // Holds the decrypted key, which is empty when the stored value is missing or does not
            // decrypt.
            string enc_key = DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault("User/Activation/Key", ""));
            string errorDesc = "";
			int[] allProd = new int[128];
        	DateTime dtNow = DateTime.Now;
        	int nResult = (int)CheckKeyBytes(ProductManager.InternalProductHandle, enc_key, dtNow, ref allProd, ref errorDesc);
            if(nResult != 0 && ProductManager.InternalProductHandle == "pelnerix")
            {
                nResult = (int)CheckKeyBytes("msr", enc_key, dtNow, ref allProd, ref errorDesc);
            }
			ProductDays = new int[allProd.Length];
			System.Array.Copy(allProd, ProductDays, allProd.Length);

            if (ProductManager.IsDemo)
            {
                LicenseType = 0;
                return LicenseType; /*demo version*/
            }
            if (nResult != (int)KeyErrors.UNDEFINED_ERROR)
            {
                return LicenseType;
            }

            return -1; /*demo is expired or license was not installed*/
		}

        public string GetLicenseString(LicenseVersion license)
        {
            string lic_string = string.Empty;

            return lic_string;
        }


        /// <summary>
        /// Saves the same activation data under the handle of each product whose slot has positive
        /// days, then returns true.
        /// </summary>
        public bool SaveActivationInfo(int[] allProducts, bool bErase, string key, string response, string user, string company, string password)
        {
            for (int i = 0; i < allProducts.Length; ++i)
            {
                if (allProducts[i] > 0)
                {
                    var product = ProductCodeToString(i);
                    if (product != null) {
                        SaveActivationInfo(product, bErase, key, response, user, company, password);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Сохраняет информацию об активации в конфигурационных файлах 
        /// с определенными именами.
        /// </summary>
        /// <param name="bErase">удалить ключ?</param>
        /// <param name="key">серийный номер</param>
        /// <param name="response">сигнатура от сервера активации</param>        
        /// <returns>успешность операции</returns>
        public bool SaveActivationInfo(string product, bool bErase, string key, string response, string user, string company, string password)
        {
            IniFile IniFile = new IniFile(ProductManager.GlobalIniPath);
            if (bErase)
            {
                string key1 = DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault(product, "User/Activation/Key", ""));
                // Если удаление определенного ключа (по умолчанию 0)
                if (key1.IndexOf(key) != -1)
                // если попросили удалить переданный ключ
                {
                    // стереть ключ, регистрационные данные, и все данные, не касающиеся лицензии
                    // Добавлять эти строки в справочник не надо, т.к. они по умолчанию пустые.
                    XmlManager.ResourceSet(product, "Activation/Key", "");
                    XmlManager.ResourceSet(product, "Activation/Activation", "");
                    XmlManager.ResourceSet(product, "Activation/Name", "");
                    XmlManager.ResourceSet(product, "Activation/Password", "");
                    XmlManager.ResourceSet(product, "Activation/Company", "");
                    // IniWriteValue is called with a null key and value for both the product
                    // section and the section named after the key.
                    IniFile.IniWriteValue(product, null, null);
                    IniFile.IniWriteValue(key, null, null);
                }
            }
            else
            {
				string keyNoNewLines = response.Replace("\n", "");
				keyNoNewLines = keyNoNewLines.Replace("\r", "");
							
                // иначе, сохранить все полученные данные
                XmlManager.ResourceSet(product, "Activation/Key", EncryptStringForCurrentMachine(key));
                XmlManager.ResourceSet(product, "Activation/Activation", keyNoNewLines);
                if (!String.IsNullOrEmpty(user))
                    XmlManager.ResourceSet(product, "Activation/Name", user);
                if (!String.IsNullOrEmpty(password))
                    XmlManager.ResourceSet(product, "Activation/Password", EncryptStringForCurrentMachine(password));
                XmlManager.ResourceSet(product, "Activation/Company", company);
                // The constructor-time _sysCfgTime is saved as ticks. GetActivationTime reads it
                // back and prefers it when it is later than the current time.
                var nDefaultCfgTimeStr = String.Format("{0}", _sysCfgTime.Ticks);
                XmlManager.ResourceSet(product, "Activation/SystemConfigurationMode", nDefaultCfgTimeStr);
                IniFile.IniWriteValue("Common", "SystemConfigurationMode", nDefaultCfgTimeStr);

                IniFile.IniWriteValue(product, "Key", key);
                IniFile.IniWriteValue(key, "Company", company);
                IniFile.IniWriteValue(key, "Name", user);
                IniFile.IniWriteValue(key, "Password", password);
                IniFile.IniWriteValue(key, "Activation", keyNoNewLines);
            }
            return true;
        }

        ///<summary> Удаление информации об активации </summary> 
        public void RemoveKey(string product)
        {
            string key = ProductManager.ReadResourceDefault(product, "User/Activation/Key", "");
			XmlManager.ResourceSet(product, "Activation/Key", "");
            IniFile IniFile = new IniFile(ProductManager.GlobalIniPath);
            IniFile.IniWriteValue(key, null, null);
        }

        /// <summary>
        /// Removes activation data only when the stored user equals user or is empty, and the
        /// decrypted stored password equals password or is empty. Both comparisons are ordinal and
        /// case-sensitive. A stored password that does not decrypt counts as empty. Otherwise
        /// nothing changes and false is returned.
        /// </summary>
        public bool RemoveRmcActivationInfo(string product, string user, string password)
        {
            var nCheckUser = ProductManager.ReadResourceDefault(product, "User/Activation/Name", string.Empty);
            if (nCheckUser.Equals(user) || string.IsNullOrEmpty(nCheckUser))
            {
                var nCheckPassword = DecryptStringForCurrentMachine(ProductManager.ReadResourceDefault(
                    product,
                    "User/Activation/Password", ""));
                if (nCheckPassword.Equals(password) || string.IsNullOrEmpty(nCheckPassword))
                {
                    string nCurrKey = ProductManager.ReadResourceDefault(product, "User/Activation/Key", "");
                    XmlManager.ResourceSet(product, "Activation/Key", "");
                    XmlManager.ResourceSet(product, "Activation/Activation", "");
                    XmlManager.ResourceSet(product, "Activation/Name", "");
                    XmlManager.ResourceSet(product, "Activation/Password", "");
                    XmlManager.ResourceSet(product, "Activation/Company", "");
                    IniFile IniFile = new IniFile(ProductManager.GlobalIniPath);
                    IniFile.IniWriteValue(product, null, null);
                    IniFile.IniWriteValue(nCurrKey, null, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Шифрование строки текущей машиной
        /// </summary>
        /// <param name="input">Входная строка</param>
        /// <returns>Выходная строка</returns>
        public string EncryptStringForCurrentMachine(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }
                byte[] inputData = UnicodeEncoding.Unicode.GetBytes(input);
                byte[] machineEncryptedData = ProtectedData.Protect(inputData, null, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(machineEncryptedData);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Дешифрование строки текущей машиной
        /// </summary>
        /// <param name="input">Входная строка</param>
        /// <returns>Выходная строка</returns>
        public string DecryptStringForCurrentMachine(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }
                byte[] machineEncryptedData = Convert.FromBase64String(input);
                byte[] decryptedData = ProtectedData.Unprotect(machineEncryptedData, null, DataProtectionScope.LocalMachine);
                return UnicodeEncoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the later of the current time and the stored configuration time. A stored time
        /// in the future is returned as it is, while a past or missing one gives DateTime.Now. A
        /// stored value that is not a number makes Int64.Parse throw.
        /// </summary>
        public DateTime GetActivationTime()
        {
            // Get the default system configuration mode from xml
            var nCurrCfgTime = DateTime.Now;
            var nDefaultCfgTimeTicksStr = ProductManager.ReadResourceDefault("User/Activation/SystemConfigurationMode", "");
            if (!String.IsNullOrEmpty(nDefaultCfgTimeTicksStr))
            {
                var ticks = Int64.Parse(nDefaultCfgTimeTicksStr);
                var nCfgTime = new DateTime(ticks);
                if (nCfgTime > nCurrCfgTime)
                {
                    return nCfgTime;
                }
            }
            return nCurrCfgTime;
        }
    }

    /// <summary>
    /// Carries an ErrorCodes value. The string constructor records ERR_UNKNOWN_ERROR, and the code
    /// constructor leaves the message at the base default.
    /// </summary>
    class ActException : Exception
    {
        public ActException(string str)
            : base(str)
        {
            m_error_code = ErrorCodes.ERR_UNKNOWN_ERROR;
        }
        public ActException(ErrorCodes code)
        {
            m_error_code = code;
        }

        public ErrorCodes GetErrorCode()
        {
            return m_error_code;
        }
        public ErrorCodes m_error_code;
    }
}
