namespace LordaRio.ServiceClasses
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, "" and a value of zeros only (such as the empty GUID).
        /// </summary>
        public static bool IsNullOrEmptyOrZero(this string value)
        {
            return string.IsNullOrEmpty(value) || value.Trim('0', '-', '{', '}', ' ').Length == 0;
        }
    }
}
