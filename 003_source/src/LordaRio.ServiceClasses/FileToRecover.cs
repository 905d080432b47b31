/*
 * Describes one file selected for recovery and checks up front whether it can be opened. The
 * constructor opens the file for reading with no sharing through Win32.CreateFile and closes the
 * handle at once. It then fills in creation time, length, shell type name, name, extension and a
 * network-drive flag. Any exception instead produces an ErrorState note, sets AccessError, and
 * keeps only the name and extension taken from the path. Limitation reads AccessError,
 * NetworkFile, Size and Note to decide which license notes the file gets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using LordaRio.UI.Common;
using Microsoft.API;
using Microsoft.Win32.SafeHandles;


namespace LordaRio.ServiceClasses
{
    class FileToRecover
    {
        public string Path { get; set; }

        public DateTime Date { get; private set; }

        public Int64 Size { get; private set; }

        public string SizeKb
        {
            get
            {
                // Integer division by 1000 drops the remainder, then the culture's group separator
                // is applied: a Size of 1,234,567 bytes becomes 1234 and shows as "1,234 KB" under
                // an English culture.
                return Convert.ToString((Size / 1000).ToString("#,0 KB", NumberFormatInfo.CurrentInfo));
            }
        }

        public string Type { get; private set; }

        public Limitation.NormalState Note { get; set; }

        public string Name { get; private set; }

        public string NameNoExt { get; private set; }

        public string Password { get; set; }

        public string Extension { get; private set; }

        public FileToRecover ParentFile { get; private set; }

        public ORProduct RecoveryProduct { get; set; }

        public string OutputFormat { get; set; }

        public bool AccessError { get; private set; }
        public bool NetworkFile { get; private set; }

        public List<string> SupportedProductsHandles { get; private set; }

        public FileToRecover(string path)
        {
            AccessError = false;
            NetworkFile = false;
            SupportedProductsHandles = new List<string>();
            try
            {
                // We need to check access rights.
                var fileInfo = new FileInfo(path);
                // With FileShare.None the open fails if another handle to the file is already open
                // in a conflicting mode, as well as when access is denied. The failure becomes an
                // exception that the catch blocks below record as an access error.
                SafeFileHandle hFile = Win32.CreateFile(path, FileAccess.Read, FileShare.None, IntPtr.Zero, FileMode.Open, FileAttributes.Archive | FileAttributes.Normal, IntPtr.Zero);
                if (hFile.IsInvalid)
                {
                    // Get an exception representing the last Win32 error.
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
                else
                {
                    // The handle only proves the file can be opened and is released before
                    // anything else is read.
                    hFile.Close();
                }

                Path = path;
                Date = fileInfo.CreationTime;
                Size = fileInfo.Length;
                Type = GetFileType(path);
                // The name is everything after the last directory separator, and the extension
                // everything after the last dot: "C:\db\a.b.mdf" gives Name "a.b.mdf", NameNoExt
                // "a.b" and Extension "mdf"; with no dot, Extension stays null.
                Name = path.Substring(path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                string tname = Name;
                if (Name.LastIndexOf('.') != -1)
                {
                    tname = Name.Remove(Name.LastIndexOf('.'));
                    Extension = Name.Remove(0, Name.LastIndexOf('.') + 1);
                }
                OutputFormat = "*.*";
                NameNoExt = tname;

                bool network = IsNetwork(path);
                if (network)
                    NetworkFile = true;
            }
            catch (PathTooLongException e)
            {
                // PathTooLongException has to be caught before the general handler; the two
                // handlers differ only in the sub-state they record.
                Note = new Limitation.ErrorState();
                AccessError = true;
                ((Limitation.ErrorState)Note).SubState = Limitation.ErrorSubSate.PathTooLong;
                Note.Title = e.Message;
                Note.Description = "Error: " + e.Message;
                Path = path;
                Date = DateTime.MinValue;
                // Date and Size get sentinel values here, and Type and OutputFormat are not
                // assigned, so both stay null for a file that failed to open.
                Size = Int32.MinValue;
                Name = path.Substring(path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                string tname = Name;
                if (Name.LastIndexOf('.') != -1)
                {
                    tname = Name.Remove(Name.LastIndexOf('.'));
                    Extension = Name.Remove(0, Name.LastIndexOf('.') + 1);
                }
                NameNoExt = tname;
            }
            catch (Exception e)
            {
                Note = new Limitation.ErrorState();
                AccessError = true;
                ((Limitation.ErrorState)Note).SubState = Limitation.ErrorSubSate.System;
                Note.Title = e.Message;
                Note.Description = "Error: " + e.Message;
                Path = path;
                Date = DateTime.MinValue;
                Size = Int32.MinValue;
                Name = path.Substring(path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                string tname = Name;
                if (Name.LastIndexOf('.') != -1)
                {
                    tname = Name.Remove(Name.LastIndexOf('.'));
                    Extension = Name.Remove(0, Name.LastIndexOf('.') + 1);
                }
                NameNoExt = tname;
            }
        }
        /// <summary>
        /// Returns false only when a listed drive's name equals the path's root and that drive is
        /// not a network drive; a root that matches no drive, such as the root of a UNC path, falls
        /// through to true. For "C:\db\a.mdf" the root is "C:\", which matches the drive named
        /// "C:\".
        /// </summary>
        private static bool IsNetwork(string path)
        {
            string curDrive = Directory.GetDirectoryRoot(path);

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name == curDrive)
                {
                    if (drive.DriveType != DriveType.Network)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Passes its argument to SHGetFileInfo with SHGFI_TYPENAME, which fills szTypeName with
        /// the shell's type description for that path or extension. The call's return value is
        /// ignored, and the trimmed buffer is returned as is.
        /// </summary>
        public static string GetFileType(string ext)
        {
            var stInfo = new SHFILEINFO();
            Win32.SHGetFileInfo(ext, 0, ref stInfo, (uint)Marshal.SizeOf(stInfo), SHGetFileInfoFlags.SHGFI_TYPENAME);
            var rez = Convert.ToString(stInfo.szTypeName.Trim());
            return rez;
        }

        public override string ToString()
        {
            return Path;
        }

        /// <summary>
        /// Paths are compared ignoring case; the lock only serializes against other code that also
        /// locks this same list instance.
        /// </summary>
        public bool IsInList(List<FileToRecover> list)
        {
            lock (list)
            {
                foreach (var item in list)
                {
                    if (string.Compare(item.Path, Path, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces any existing note with a SizeLimit error that uses the same text for title and
        /// description; AccessError is left unchanged.
        /// </summary>
        public void SetStandartSizeError(string errorDetails)
        {
            Note = new Limitation.ErrorState();
            ((Limitation.ErrorState)Note).SubState = Limitation.ErrorSubSate.SizeLimit;
            Note.Description = errorDetails;
            Note.Title = errorDetails;
        }
    }
}
