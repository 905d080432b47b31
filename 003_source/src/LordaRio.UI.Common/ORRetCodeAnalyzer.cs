namespace LordaRio.UI.Common
{
    /// <summary>
    /// Meaning of the return codes of the recovery library's FileRecover.
    /// </summary>
    public static class ORRetCodeAnalyzer
    {
        public const int Success = 0;
        public const int NoDataRecovered = -3;
        public const int PathTooLong = -31;
        public const int Cancelled = -1000;
        public const int ForcedTimeout = -3000;

        /// <summary>
        /// The message of the code (ForcedTimeout's has a {0} for the timeout) and whether the recovery produced its result.
        /// </summary>
        public static void GetCodeInfo(int code, ref string text, ref bool success)
        {
            success = code == Success;
            text = ProductManager.ReadResource("App/Strings/CommandLine/ReturnCodes/" + GetCodeName(code));
        }

        public static bool IsCodeNdr(int code)
        {
            return code == NoDataRecovered;
        }

        private static string GetCodeName(int code)
        {
            switch (code)
            {
                case Success:
                    return "Success";
                case NoDataRecovered:
                    return "NoDataRecovered";
                case PathTooLong:
                    return "PathTooLong";
                case Cancelled:
                    return "Cancelled";
                case ForcedTimeout:
                    return "ForcedTimeout";
                default:
                    return "Error";
            }
        }
    }
}
