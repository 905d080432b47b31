/*
 * Picks the recovery product for an input file, builds the output paths for recovered data, and
 * tidies the result folders after a run. CreateRecoverResultPath is the entry for naming. It
 * stores the caller's file mask in FnMask and FnTypes, may create a result folder through
 * CreateResultDir and CreateResultDirName (which use DnMask and DnTypes), and names the file
 * through CreateResultFileName, GetFileMask and ParsFnMask. After a run, MoveOldNamedFiles,
 * RenameOldNamedFiles and RenameOldDir move or rename what was written, reusing the same naming
 * code. Replace, the mask fields and the process working directory are shared state that these
 * calls read and change, so the order in which a caller sets them matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using ORDllWrapper;
using LordaRio.Protection;
using LogType = LordaRio.ServiceClasses.LogType;

namespace LordaRio.UI
{
    using ZetaLongPaths;

    /// <summary>
    /// Instances keep naming settings between calls, so a mask stored by one call stays in effect
    /// for the next.
    /// </summary>
    internal class ORRecoverer
    {

        /// <summary>
        /// Set in the constructor for the internal product and replaced only by SetWrapper.
        /// </summary>
        public ORWrapperBase Wrapper { get; private set; }
        public IKey KeyWorker { get; private set; }
        protected readonly WrapperFactory WrapperFactory = new WrapperFactory();
        /// <summary>
        /// Placeholder product named "Not Detected" with an empty extension list;
        /// DetectFileRecoveryProduct hands out this same instance for files matched by the DrSql
        /// extension list.
        /// </summary>
        public ORProduct EmptyProduct { get; private set; }
        /// <summary>
        /// Filled by MoveOldNamedFiles with the final path of each file it moves, and cleared at
        /// the start of each call to it.
        /// </summary>
        public List<ZlpFileInfo> RecoveryFileList = new List<ZlpFileInfo>();

        /// <summary>
        /// English month abbreviations, indexed by DateTime.Month - 1 for the time-stamped folder
        /// name.
        /// </summary>
        private readonly string[] _months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        public readonly string FiAuto = "auto";
        /// <summary>
        /// Custom DateTime format used for the "datetime" mask token; "hh" is the hour on a 12-hour
        /// clock.
        /// </summary>
        public string DateFormat = "yyyy-MM-dd hh.mm.ss";
        /// <summary>
        /// When not empty, CreateRecoverResultPath returns this value unchanged, even when
        /// toSubfolders is set, and builds no name or folder.
        /// </summary>
        public string SourceTypeFile = "";
        /// <summary>
        /// Composite format for file names: ParsFnMask fills each {n} from the token at index n of
        /// FnTypes.
        /// </summary>
        public string FnMask = "Recovered {0}";
        /// <summary>
        /// Tokens are matched case-insensitively against FnName, FnFile, FnExt and FnDateTime; the
        /// default single "file" token turns "Recovered {0}" into "Recovered " plus the file name.
        /// </summary>
        public List<string> FnTypes = new List<string> { FnFile };
        /// <summary>
        /// Same scheme as FnMask, used by CreateResultDirName for result folder names.
        /// </summary>
        public string DnMask = "Recovered {0}";
        public List<string> DnTypes = new List<string> { FnFile };
        public static readonly string FnName = "name";
        public static readonly string FnFile = "file";
        public static readonly string FnExt = "ext";
        public static readonly string FnDateTime = "datetime";
        public bool DateFormatSet;
        /// <summary>
        /// When true, an existing file at the chosen output name is deleted and its name reused
        /// instead of getting a numbered suffix.
        /// </summary>
        public bool Replace;
        /// <summary>
        /// Path of the last folder created by CreateResultDir.
        /// </summary>
        public string OutputReportPath;
        /// <summary>
        /// CreateResultDir sets this to true whenever it creates a folder, and nothing in this
        /// class resets it.
        /// </summary>
        public bool IsDirectoryCreate;
        public bool FnMaskSet;
        public bool DnMaskSet;

        /// <summary>
        /// Construction has side effects: it changes the process working directory and checks
        /// native DLL dependencies before the wrapper is created.
        /// </summary>
        public ORRecoverer()
        {
            InitClassMembers();
        }
        private void InitClassMembers()
        {
            // The working directory is process-wide, so from here on this changes how every
            // relative path in the process resolves.
            Environment.CurrentDirectory = LordaRio.UI.Common.ProductManager.ProductPath(LordaRio.UI.Common.ProductManager.InternalProductHandle);
            DependencyChecker dependsChecker = new DependencyChecker();
            dependsChecker.CheckDllDependencies(Utils.GetDllName(ProductManager.InternalProductHandle));

            Wrapper = WrapperFactory.GetWrapper(ProductManager.InternalProductHandle);

            KeyWorker = CommonUtils.GetKeyWorker();
            this.EmptyProduct = new LordaRio.UI.Common.ORProduct("none");
            EmptyProduct.Name = "Not Detected";
            EmptyProduct.SetSupportedExtensions("");
        }

        /// <summary>
        /// Replaces only the wrapper, with the one the factory returns for the given product
        /// handle; KeyWorker and EmptyProduct stay as they are.
        /// </summary>
        public void SetWrapper(string product)
        {
            Wrapper = WrapperFactory.GetWrapper(product);
        }

        /// <summary>
        /// Chooses the product by extension in a fixed order: the OLR list when its flag is on,
        /// then the DrSql list when its flag is on, otherwise the internal product. The choice is
        /// written into ftr, whose handle list is cleared and then holds exactly that one handle.
        /// In every branch the return value is a new product for the internal handle, whichever
        /// product was chosen.
        /// </summary>
        public ORProduct DetectFileRecoveryProduct(ref FileToRecover ftr, string inputFormat = "")
        {
            Logger.Log(LogType.Info, "Detecting product for " + ftr.Path, false);
            ftr.SupportedProductsHandles.Clear();
            if (UGController.UseOlrDllsXmlFlag && UGController.OlrSupportedExtensions.Contains(ftr.Extension))
            {
                ftr.RecoveryProduct = new ORProduct(UGController.ProductsNames.Olr.ToString().ToLower());
            }
            else
            {
                if (UGController.UseDrSqlDllsXmlFlag && UGController.DrSqlSupportedExtensions.Contains(ftr.Extension))
                {
                    // DrSql files get the shared "Not Detected" placeholder instance rather than a
                    // new product.
                    ftr.RecoveryProduct = EmptyProduct;
                }
                else
                {
                    ftr.RecoveryProduct = new ORProduct(LordaRio.UI.Common.ProductManager.InternalProductHandle);
                }
            }

            ftr.SupportedProductsHandles.Add(ftr.RecoveryProduct.Handle);
            Logger.Log(LogType.Info, "Product set to " + ftr.RecoveryProduct, false);
            return new ORProduct(LordaRio.UI.Common.ProductManager.InternalProductHandle);
        }

        /// <summary>
        /// Returns a folder path that is not created yet. With a folder mask set, the masked name
        /// is made unique against both folders and files by a numbered suffix. Without one, the
        /// name is stamped with the current time and is not checked against the disk.
        /// </summary>
        private string CreateResultDirName(string fileName, string outDir)
        {
            // The separator makes the masked name a child of outDir.
            if (!outDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                outDir += System.IO.Path.DirectorySeparatorChar;

            if (DnTypes != null && DnMask != null && DnMask != "")
            {
                // The file's own extension is passed, so the "file" token keeps the original name:
                // "db.mdb" gives "Recovered db.mdb".
                string resultPath = outDir + ParsFnMask(DnMask, DnTypes, fileName, ZlpPathHelper.GetExtension(fileName));
                if (!ZlpIOHelper.DirectoryExists(resultPath) && !ZlpIOHelper.FileExists(resultPath))
                {
                    return resultPath;
                }
                // Numbering starts at 2, since the bare name counts as the first.
                int i = 2;
                bool isExtensionSet = false;
                // The first pass appends " (2)". Later passes cut off the previous number and its
                // ")" and put in the next one. For "X" taken up to "X (9)", i reaches 10 and
                // substrLen 9 has one digit, so "9)" is cut and "X (10)" results.
                while (ZlpIOHelper.DirectoryExists(resultPath) || ZlpIOHelper.FileExists(resultPath))
                {
                    if (!isExtensionSet)
                    {
                        resultPath = resultPath + " (" + i++ + ")";
                        isExtensionSet = true;
                    }
                    else
                    {
                        int substrLen = i - 1;
                        resultPath = resultPath.Substring(0, resultPath.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")";
                    }
                }

                return resultPath;
            }

            // Fallback name: for "a.db" at 14:07:09 on day 5 of March it is "Recovered a.db
            // 05-Mar-YY 14.07.09". YY is Year % 2000 in two digits, and the hour uses the 24-hour
            // clock.
            DateTime filenameDate = DateTime.Now;
            // Trimming and then adding leaves exactly one separator, even when outDir ended with
            // several.
            outDir = outDir.TrimEnd(new[] { System.IO.Path.DirectorySeparatorChar });
            outDir += System.IO.Path.DirectorySeparatorChar;
            string path = outDir + string.Format("Recovered {0} {1:d2}-{2}-{3:d2} {4:d2}.{5:d2}.{6:d2}", fileName, filenameDate.Day, _months[filenameDate.Month - 1],
                                                 filenameDate.Year % 2000, filenameDate.Hour, filenameDate.Minute, filenameDate.Second);
            return path;
        }

        /// <summary>
        /// Creates the folder on disk and records it in OutputReportPath and IsDirectoryCreate. The
        /// time-stamped branch of CreateResultDirName can return a name that already exists. In
        /// that case this tries "name(2)", "name(3)" and so on, with no space, and creates the
        /// first free one.
        /// </summary>
        public string CreateResultDir(string filename, string outDir)
        {
            string resultPath = CreateResultDirName(filename, outDir);
            if (!ZlpIOHelper.DirectoryExists(resultPath))
            {
                ZlpIOHelper.CreateDirectory(resultPath);
                IsDirectoryCreate = true;
                OutputReportPath = resultPath;
                return resultPath;
            }

            int i = 2;
            string newPath;
            do
            {
                newPath = string.Format("{0}({1})", resultPath, i++);
            } while (ZlpIOHelper.DirectoryExists(newPath));
            ZlpIOHelper.CreateDirectory(newPath);
            IsDirectoryCreate = true;
            OutputReportPath = newPath;
            return newPath;
        }

        /// <summary>
        /// Fills the composite mask from the token list, with buffer[i] holding the text for
        /// types[i]. Tokens are "name" (base name), "file" (the name, with ext swapped in when ext
        /// is given), "ext" (extension without its dot) and "datetime" (now, in DateFormat). An
        /// unknown token leaves a null slot, which string.Format writes as empty. A placeholder
        /// index at or beyond types.Count throws FormatException. Example: mask "Recovered
        /// {0}.{1}", tokens ["name","ext"], filename "C:\x\db.mdb" and ext "" give "Recovered
        /// db.mdb".
        /// </summary>
        public string ParsFnMask(string mask, List<string> types, string filename, string ext)
        {
            string[] buffer = new string[types.Count];
            for (int i = 0; i < types.Count; i++)
            {
                if (types[i].ToLower() == FnName)
                {
                    string fileName = ZlpPathHelper.GetFileNameWithoutExtension(filename);
                    buffer[i] = fileName;
                }
                else
                    if (types[i].ToLower() == FnFile)
                    {
                        // For "db.mdb" with ext ".bak" this gives "db.bak"; with ext "" it keeps
                        // "db.mdb".
                        string name;
                        if (ext == "")
                            name = ZlpPathHelper.GetFileName(filename);
                        else
                            name = ZlpPathHelper.GetFileNameWithoutExtension(filename) + ext;
                        buffer[i] = name;
                    }
                    else
                        if (types[i].ToLower() == FnExt)
                        {
                            // Leading dots are stripped from either source, so ".bak" and "bak"
                            // both give "bak".
                            string extension = ext == "" ? ZlpPathHelper.GetExtension(filename).TrimStart(new[] { '.' }) : ext.TrimStart(new[] { '.' });
                            buffer[i] = extension;
                        }
                        else
                            if (types[i].ToLower() == FnDateTime)
                            {
                                DateTime filenameDate = DateTime.Now;
                                string dateTime = filenameDate.ToString(DateFormat);
                                buffer[i] = dateTime;
                            }
            }

            return string.Format(mask, buffer);
        }


        /// <summary>
        /// Produces the bare file name for a recovered file and writes it both to fMask and to the
        /// return value. With a file mask set, ParsFnMask builds the name. Otherwise the incoming
        /// fMask is the format, with the file name (or its base plus ext) as {0}.
        /// </summary>
        public string GetFileMask(string filename, ref string fMask, string ext = "")
        {
            if (FnTypes != null && FnMask != null && FnMask != "")
            {
                fMask = ParsFnMask(FnMask, FnTypes, filename, ext);
            }
            else
            {
                // If the path helpers or the formatting throw, the whole filename string is used
                // as {0}; a malformed fMask throws again in the retry.
                try
                {
                    fMask = ext == "" ? string.Format(fMask, ZlpPathHelper.GetFileName(filename)) : string.Format(fMask, ZlpPathHelper.GetFileNameWithoutExtension(filename) + ext);
                }
                catch
                {
                    fMask = string.Format(fMask, filename);
                }
            }

            string rezMask = "";
            // Characters not allowed in Windows file names are dropped, not replaced. Both slashes
            // are among them, so any folder part in the name is flattened: "Recovered C:\x\a.db"
            // becomes "Recovered Cxa.db".
            var chars = new List<char>() { '*', '|', '\\', ':', '"', '<', '>', '?', '/' };
            for (int i = 0; i < fMask.Length; i++)
            {
                if (!chars.Contains(fMask[i]))
                {
                    rezMask += fMask[i];
                }
            }
            fMask = rezMask;
            return rezMask;
        }

        /// <summary>
        /// Joins outDir and the masked name, then numbers the name until no file or folder has it,
        /// unless Replace allows reuse. The suffix goes before the extension when the candidate's
        /// extension equals the source file's extension or ext, and at the very end otherwise:
        /// "Recovered a.db" becomes "Recovered a (2).db", then "Recovered a (3).db".
        /// </summary>
        public string CreateResultFileName(string filename, string outDir, string ext = "")
        {
            // This format is used only when no file mask is set; GetFileMask overwrites it with
            // the final name.
            string filemask = "Recovered {0}";
            GetFileMask(filename, ref filemask, ext);

            outDir = outDir.TrimEnd(new[] { System.IO.Path.DirectorySeparatorChar });
            outDir += System.IO.Path.DirectorySeparatorChar;
            string resultPath = outDir + filemask;
            int i = 2;
            bool isExtSet = false;
            // With Replace, an existing file at this path is returned as is, and MoveOldNamedFiles
            // deletes it before moving. A folder of that name still forces numbering.
            if (Replace && !ZlpIOHelper.DirectoryExists(resultPath))
            {
                return resultPath;
            }
            while (ZlpIOHelper.FileExists(resultPath) || ZlpIOHelper.DirectoryExists(resultPath))
            {
                if (!isExtSet)
                {
                    if (ZlpPathHelper.GetExtension(filename) == ZlpPathHelper.GetExtension(resultPath) || ZlpPathHelper.GetExtension(resultPath) == ext)
                        resultPath = outDir + ZlpPathHelper.GetFileNameWithoutExtension(resultPath) + " (" + i++ + ")" + ZlpPathHelper.GetExtension(resultPath);
                    else
                        resultPath = outDir + ZlpPathHelper.GetFileName(resultPath) + " (" + i++ + ")";
                    isExtSet = true;
                }
                else
                {
                    // The length of substrLen plus one covers the previous number and its ")".
                    // These are cut before the next number goes in, so "Recovered a (9)" loses
                    // "9)" and gains "10)".
                    int substrLen = i - 1;
                    if (ZlpPathHelper.GetExtension(filename) == ZlpPathHelper.GetExtension(resultPath) || ZlpPathHelper.GetExtension(resultPath) == ext)
                    {
                        string resultWithoutExt = ZlpPathHelper.GetFileNameWithoutExtension(resultPath);
                        resultPath = outDir + resultWithoutExt.Substring(0, resultWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")" + ZlpPathHelper.GetExtension(resultPath);
                    }
                    else
                    {
                        string resultWithoutExt = ZlpPathHelper.GetFileName(resultPath);
                        resultPath = outDir + resultWithoutExt.Substring(0, resultWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")";
                    }
                }
            }
            return resultPath;
        }


        /// <summary>
        /// Lays a recovered file out in one of three ways: as a file directly in outDir, as a file
        /// inside a new result folder when a file mask is given, or as just the new result folder.
        /// Both folder branches create the folder on disk. The given mask and tokens replace FnMask
        /// and FnTypes for later calls too. Passing the defaults clears them, so later names fall
        /// back to "Recovered {0}".
        /// </summary>
        public string CreateRecoverResultPath(string filename, string outDir, bool toSubfolders, string fnMask = "", List<string> fnTypes = null)
        {

            if (SourceTypeFile != "")
            {
                return SourceTypeFile;
            }

            outDir = outDir.TrimEnd(new[] { System.IO.Path.DirectorySeparatorChar });
            outDir += System.IO.Path.DirectorySeparatorChar;
            FnMask = fnMask;
            FnTypes = fnTypes;

            if (!toSubfolders)
            {
                return CreateResultFileName(filename, outDir);
            }
            // This checks the parameter fnTypes, which equals FnTypes at this point.
            if (!string.IsNullOrEmpty(FnMask) && fnTypes != null)
            {
                outDir = CreateResultDir(filename, outDir);
                return CreateResultFileName(filename, outDir);
            }
            return CreateResultDir(filename, outDir);
        }

        /// <summary>
        /// Returns a per-product folder and creates it when missing. When CompanyShortName is set,
        /// the folder is logRoot plus product; otherwise it sits under AppDataPath and logRoot is
        /// ignored.
        /// </summary>
        public string CreateTempPath(string logRoot, string product)
        {
            string resultDir;
            if (string.IsNullOrEmpty(ProductManager.CompanyShortName))
            {    // Company short name not defined -- legacy setup
                resultDir = ProductManager.AppDataPath.TrimEnd(new[] { System.IO.Path.DirectorySeparatorChar }) + System.IO.Path.DirectorySeparatorChar + product;
            }
            else
            {
                logRoot = logRoot.TrimEnd(new[] { System.IO.Path.DirectorySeparatorChar });
                resultDir = logRoot + System.IO.Path.DirectorySeparatorChar + product;
            }
            if (!ZlpIOHelper.DirectoryExists(resultDir))
                ZlpIOHelper.CreateDirectory(resultDir);

            return resultDir;
        }

        /// <summary>
        /// Flattens a per-file result folder into outDirectory. The folder is first renamed aside,
        /// each file in it is moved to outDirectory under a fresh name from CreateResultFileName,
        /// and the emptied folder is deleted. With originalFilename given, every file is named
        /// after it with its own extension; otherwise each file is named from its own name. The
        /// method returns outDirectory, and RecoveryFileList then lists the moved files.
        /// </summary>
        public string MoveOldNamedFiles(string resultPath, string outDirectory, string originalFilename = "")
        {
            RecoveryFileList.Clear();
            if (string.Compare(resultPath, outDirectory, StringComparison.OrdinalIgnoreCase) == 0)
            { // if there is not subdirectory then nothig to change
                return outDirectory;
            }

            var directory = new ZlpDirectoryInfo(resultPath);
            // Drops the last character of the full name, which is the trailing separator when
            // resultPath ends with one, then appends a time stamp and the tick count for
            // sub-second detail.
            string dirDefaultName = directory.FullName.Substring(0, directory.FullName.Length - 1) +
                                    " " + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + " " + DateTime.Now.Ticks + @"\";

            // Renaming first means that, when the folder sits in outDirectory, a moved file can
            // take the folder's former name, because CreateResultFileName also avoids folder
            // names.
            directory.MoveTo(dirDefaultName);
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                if (originalFilename == "")
                {
                    string recoveredFileName = CreateResultFileName(file.Name, outDirectory, ZlpPathHelper.GetExtension(file.Extension));
                    // Under Replace, CreateResultFileName can return a path whose file exists, so
                    // that file must go before the move.
                    if (Replace && ZlpIOHelper.FileExists(recoveredFileName))
                    {
                        ZlpIOHelper.DeleteFile(recoveredFileName);
                    }
                    file.MoveTo(recoveredFileName);
                    // add file that was moved
                    RecoveryFileList.Add(new ZlpFileInfo(recoveredFileName));
                }
                else
                {
                    string recoveredFileName = CreateResultFileName(originalFilename, outDirectory, ZlpPathHelper.GetExtension(file.Extension));
                    if (Replace && ZlpIOHelper.FileExists(recoveredFileName))
                    {
                        ZlpIOHelper.DeleteFile(recoveredFileName);
                    }
                    file.MoveTo(recoveredFileName);
                    // add file that was moved
                    RecoveryFileList.Add(new ZlpFileInfo(recoveredFileName));
                }
            }
            // The working directory moves to the product path before the recursive delete, so the
            // delete is not blocked if the working directory pointed inside this folder.
            Environment.CurrentDirectory = LordaRio.UI.Common.ProductManager.ProductPath();
            try
            {
                directory.Delete(true);
            }
            catch (Exception ex)
            {
                // A failed delete is only logged; the moved files stay moved, and outDirectory is
                // still returned.
                Logger.Log(LogType.Error, "Could not delete dir " + directory.FullName + "; Message: " + ex.Message, false);
            }
            resultPath = outDirectory;
            return resultPath;
        }

        /// <summary>
        /// Renames, within resultPath, every file whose name contains recoveredFileName (compared
        /// in the current culture). Each gets the base name of originalFileName plus its own
        /// extension, so "Recovered a.db" with original "a.db" becomes "a.db". A file is skipped
        /// when its target exists, so of several matches with the same extension only the first is
        /// renamed.
        /// </summary>
        public void RenameOldNamedFiles(string resultPath, string originalFileName, string recoveredFileName)
        {
            var directory = new ZlpDirectoryInfo(resultPath);
            var files = directory.GetFiles();
            string namewithoutext = ZlpPathHelper.GetFileNameWithoutExtension(originalFileName);
            foreach (var file in files)
            {
                if (file.Name.IndexOf(recoveredFileName, StringComparison.CurrentCulture) != -1)
                {
                    string newname = resultPath + System.IO.Path.DirectorySeparatorChar + namewithoutext + file.Extension;
                    if (!ZlpIOHelper.FileExists(newname))
                        file.MoveTo(newname);
                }
            }
        }

        /// <summary>
        /// Gives the single recovered file in resultPath its final masked name; a folder holding
        /// more than one file or any subfolder is left untouched. The mask arguments replace FnMask
        /// and FnTypes, as in CreateRecoverResultPath. Without Replace, an existing file of the new
        /// name causes numbering with the same scheme as CreateResultFileName; with Replace, that
        /// file is deleted first. A file that already bears the target name is not moved.
        /// </summary>
        public void RenameOldNamedFiles(string resultPath, string originalFileName, string fnMask = "", List<string> fnTypes = null)
        {
            FnMask = fnMask;
            FnTypes = fnTypes;
            var directory = new ZlpDirectoryInfo(resultPath);
            var files = directory.GetFiles();
            var dirs = directory.GetDirectories();
            string namewithoutext = ZlpPathHelper.GetFileNameWithoutExtension(originalFileName);
            if (string.IsNullOrEmpty(namewithoutext))
                namewithoutext = originalFileName;
            var resNames = new List<string>();
            if (files.Length > 1 || dirs.Length > 0)
            {
                return;
            }

            foreach (var file in files)
            {
                string fMask = "Recovered {0}";
                // The file's own extension is passed, so the "file" token keeps it: original
                // "a.mdb" and file "x.bak" give "Recovered a.bak".
                GetFileMask(originalFileName, ref fMask, file.Extension);

                // The path is joined with a backslash explicitly, and the comparison with
                // file.FullName below is an exact, case-sensitive string match.
                resultPath = resultPath.TrimEnd(new[] { '\\' });
                resultPath += @"\";
                string newname = resultPath + fMask;
                if (newname != file.FullName)
                {
                    int i = 2;
                    bool isExtSet = false;
                    if (!Replace)
                    {

                        while (ZlpIOHelper.FileExists(newname))
                        {
                            if (!isExtSet)
                            {
                                if (ZlpPathHelper.GetExtension(file.Extension) == ZlpPathHelper.GetExtension(newname))
                                    newname = resultPath + ZlpPathHelper.GetFileNameWithoutExtension(newname) + " (" + i++ + ")" + ZlpPathHelper.GetExtension(newname);
                                else
                                    newname = resultPath + ZlpPathHelper.GetFileName(newname) + " (" + i++ + ")";
                                isExtSet = true;
                            }
                            else
                            {
                                int substrLen = i - 1;
                                if (ZlpPathHelper.GetExtension(file.Extension) == ZlpPathHelper.GetExtension(newname))
                                {
                                    string newnameWithoutExt = ZlpPathHelper.GetFileNameWithoutExtension(newname);
                                    newname = resultPath + newnameWithoutExt.Substring(0, newnameWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")" + ZlpPathHelper.GetExtension(newname);
                                }
                                else
                                {
                                    string newnameWithoutExt = ZlpPathHelper.GetFileName(newname);
                                    newname = resultPath + newnameWithoutExt.Substring(0, newnameWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")";
                                }
                            }
                        }
                    }
                    i = 2;
                    isExtSet = false;
                    // Keeps two files from getting the same name in one call, by checking the
                    // names already assigned in resNames.
                    while (resNames.Contains(newname))
                    {
                        if (!isExtSet)
                        {
                            if (ZlpPathHelper.GetExtension(file.Extension) == ZlpPathHelper.GetExtension(newname))
                                newname = resultPath + ZlpPathHelper.GetFileNameWithoutExtension(newname) + " (" + i++ + ")" + ZlpPathHelper.GetExtension(newname);
                            else
                                newname = resultPath + ZlpPathHelper.GetFileName(newname) + " (" + i++ + ")";
                            isExtSet = true;
                        }
                        else
                        {
                            int substrLen = i - 1;
                            if (ZlpPathHelper.GetExtension(file.Extension) == ZlpPathHelper.GetExtension(newname))
                            {
                                string newnameWithoutExt = ZlpPathHelper.GetFileNameWithoutExtension(newname);
                                newname = resultPath + newnameWithoutExt.Substring(0, newnameWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")" + ZlpPathHelper.GetExtension(newname);
                            }
                            else
                            {
                                string newnameWithoutExt = ZlpPathHelper.GetFileName(newname);
                                newname = resultPath + newnameWithoutExt.Substring(0, newnameWithoutExt.Length - (substrLen.ToString(CultureInfo.InvariantCulture).Length + 1)) + i++ + ")";
                            }
                        }
                    }
                    resNames.Add(newname);
                    // Same Replace handling as in MoveOldNamedFiles.
                    if (Replace && ZlpIOHelper.FileExists(newname))
                    {
                        ZlpIOHelper.DeleteFile(newname);
                    }
                    file.MoveTo(newname);
                }
                else
                {
                    resNames.Add(newname);
                }
            }
        }

        /// <summary>
        /// Moves a result folder to the name CreateResultDirName gives for fileName under
        /// outDirectory, either the masked folder name or the time-stamped one. Nothing happens
        /// when the folder is outDirectory itself.
        /// </summary>
        public string RenameOldDir(string fileName, string originalResPath, string outDirectory, string recoveryProduct = "")
        {
            if (string.Compare(originalResPath, outDirectory, StringComparison.OrdinalIgnoreCase) == 0)
            { // if there is not subdirectory then nothig to change
                return outDirectory;
            }

            Logger.Log(LogType.Info, string.Format("Renaming old dir: {0}", originalResPath), false);
            // The working directory is set to the product path before the move, as in
            // MoveOldNamedFiles.
            Environment.CurrentDirectory = LordaRio.UI.Common.ProductManager.ProductPath();
            var directory = new ZlpDirectoryInfo(originalResPath);

            string oldFormatPath = "";
            try
            {
                oldFormatPath = CreateResultDirName(fileName, outDirectory);
                directory.MoveTo(oldFormatPath);

            }
            catch (Exception ex)
            {
                // A failed rename is logged with both names and not rethrown, and the method still
                // returns the directory object's FullName.
                Logger.Log(LogType.Error, string.Format("Could not rename old-style dir. Original name: {0}; Desired name: {1}. Message: {2}", originalResPath, oldFormatPath, ex.Message), false);
            }


            return directory.FullName;
        }

        /// <summary>
        /// Upper-cases the first character after the "Pass 1: " prefix and leaves the rest alone,
        /// so "Pass 1: abc" becomes "Pass 1: Abc". pass must be at least nine characters long, or
        /// the indexing throws.
        /// </summary>
        public void CorrectPassCasing(ref string pass)
        {
            string str = pass.ToUpper();

            // The prefix is eight characters long, so index 8 is the first character after it.
            int index = "Pass 1: ".Length;

            char[] chars = pass.ToCharArray();
            chars[index] = str[index];
            pass = new string(chars);
        }
    }
}
