// Stand-in for ZetaLongPaths (ZlpDirectoryInfo): a folder by its path, over System.IO.
using System.IO;

namespace ZetaLongPaths
{
    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; private set; }

        public void MoveTo(string destinationFolderPath)
        {
            Directory.Move(FullName, destinationFolderPath);
            FullName = Path.GetFullPath(destinationFolderPath);
        }

        public void Delete(bool recursive)
        {
            Directory.Delete(FullName, recursive);
        }

        public ZlpFileInfo[] GetFiles()
        {
            return ZlpIOHelper.GetFiles(FullName);
        }

        public ZlpFileInfo[] GetFiles(string pattern, SearchOption searchOption)
        {
            return ZlpIOHelper.GetFiles(FullName, pattern, searchOption);
        }

        public ZlpDirectoryInfo[] GetDirectories()
        {
            return ZlpIOHelper.GetDirectories(FullName);
        }
    }
}
