// Stand-in for ZetaLongPaths (ZlpFileInfo): a file by its path, over System.IO.
using System;
using System.IO;

namespace ZetaLongPaths
{
    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public string Extension
        {
            get { return Path.GetExtension(FullName); }
        }

        public string DirectoryName
        {
            get { return Path.GetDirectoryName(FullName); }
        }

        public long Length
        {
            get { return new FileInfo(FullName).Length; }
        }

        public DateTime LastWriteTime
        {
            get { return File.GetLastWriteTime(FullName); }
        }

        public void MoveTo(string destinationFilePath)
        {
            File.Move(FullName, destinationFilePath);
            FullName = Path.GetFullPath(destinationFilePath);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ZlpFileInfo;
            return other != null && string.Equals(FullName, other.FullName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
