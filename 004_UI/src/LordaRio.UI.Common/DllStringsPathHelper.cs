namespace LordaRio.UI.Common
{
    /// <summary>
    /// Maps the resource paths that the recovery engine writes to paths of the product XML.
    /// The engines of this build write the paths of the product XML as they are (mode Normal).
    /// </summary>
    public static class DllStringsPathHelper
    {
        public enum DllStringsPathMode
        {
            Normal,
            ConverOldPathToNewPath,
            ConvertNewPathToOldPath
        }

        public static string GetXmlPath(string path, DllStringsPathMode mode)
        {
            return path;
        }
    }
}
