using System;
using LordaRio.UI.Common;

namespace LordaRio.Protection
{
    /// <summary>
    /// The licence key worker as the program uses it.
    /// </summary>
    public interface IKey
    {
        int LicenseType { get; set; }
        string[] ProductHandles { get; }
        int[] ProductDays { get; }
        bool SerialProcessingWas { get; set; }
        KeyErrors ProductSerialProcessing(DateTime dt, ref string error, bool showNotify);
        void CheckProductExpire(string product, int[] allProducts, bool showMessageBox);
        int CommitActivation(string product, string key, bool bActivate, DateTime dt, ref byte[] srvResponse, ref string errorDesc);
        KeyErrors CheckKeyBytes(string product, string key, DateTime dtNow, ref int[] allProducts, ref string errorDesc);
        string GenerateHID();
        int ProductStringToCode();
        string ProductCodeToString(int nCode);
        int ProductStringToOrcmnCode(string sCode);
        int ProductStringToCode(string sCode);
        int CheckActivation(string sKey, string sResponse);
        int GetKeyValidityDays(string product, string key, DateTime currentTime);
        string GetLicenseString(LicenseVersion license);
        bool SaveActivationInfo(int[] allProducts, bool bErase, string key, string response, string user, string company, string password);
        bool SaveActivationInfo(string product, bool bErase, string key, string response, string user, string company, string password);
        void RemoveKey(string product);
        string DecryptStringForCurrentMachine(string input);
    }
}
