// Stand-in for ZetaLongPaths (ZlpIOHelper): file and directory operations over System.IO.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32.SafeHandles;
using ZetaLongPaths.Native;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static bool DirectoryExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        public static void CreateDirectory(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
        }

        public static void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public static void DeleteDirectory(string folderPath, bool recursive)
        {
            Directory.Delete(folderPath, recursive);
        }

        public static void CopyFile(string sourceFilePath, string destinationFilePath, bool overwriteExisting)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwriteExisting);
        }

        public static FileStream OpenRead(string filePath)
        {
            return File.OpenRead(filePath);
        }

        public static string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public static void WriteAllText(string filePath, string text)
        {
            File.WriteAllText(filePath, text, Encoding.UTF8);
        }

        public static StreamReader GetStreamReader(string filePath)
        {
            return new StreamReader(filePath);
        }

        public static StreamWriter GetStreamWriter(string filePath)
        {
            return new StreamWriter(filePath, false, Encoding.UTF8);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath)
        {
            return GetFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, string pattern)
        {
            return GetFiles(directoryPath, pattern, SearchOption.TopDirectoryOnly);
        }

        public static ZlpFileInfo[] GetFiles(string directoryPath, string pattern, SearchOption searchOption)
        {
            return Directory.GetFiles(directoryPath, pattern, searchOption).Select(f => new ZlpFileInfo(f)).ToArray();
        }

        public static ZlpDirectoryInfo[] GetDirectories(string directoryPath)
        {
            return Directory.GetDirectories(directoryPath).Select(d => new ZlpDirectoryInfo(d)).ToArray();
        }

        // No MAX_PATH limit here, so no "\\?\" prefix is ever needed.
        public static string CheckAddLongPathPrefix(string path, int maxPathLength)
        {
            return path;
        }

        public static SafeFileHandle CreateFileHandle(string filePath, CreationDisposition creationDisposition,
                                                      Native.FileAccess fileAccess, Native.FileShare fileShare)
        {
            var access = (fileAccess & Native.FileAccess.GenericRead) != 0
                             ? ((fileAccess & Native.FileAccess.GenericWrite) != 0 ? System.IO.FileAccess.ReadWrite : System.IO.FileAccess.Read)
                             : System.IO.FileAccess.Write;
            var stream = new FileStream(filePath, (FileMode)creationDisposition, access, (System.IO.FileShare)fileShare);
            // The handle outlives this stream: the caller wraps it in a FileStream of its own.
            GC.SuppressFinalize(stream);
            return stream.SafeFileHandle;
        }
    }
}
