/*
 * Keeps the list of files queued for recovery and turns license limits into notes shown to the
 * user. Adding a path skips duplicates and builds a FileToRecover. When that file opened, the
 * wrapper's GetLicenseLimit decides whether a size limit applies under the current license;
 * otherwise large files on network drives get a warning. GetResult rebuilds the shared _errors
 * list from the files' notes, one note per sub-state in a fixed priority order. It then appends a
 * file-count note for DEMO or STANDARD licenses with more than one file and reports Error if any
 * collected note is an error.
 */
using System;
using System.Collections.Generic;
using LordaRio.UI.Common;
using System.IO;
using ORDllWrapper;
using Microsoft.API;
using System.Runtime.InteropServices;


namespace LordaRio.ServiceClasses
{
    class Limitation
    {
        #region Classes

        public enum ErrorSubSate { CountLimit = 0, SizeLimit, System, PathTooLong };
        public enum WarningSubSate { Network = 0, Extension, AssociatedFileNotFound, NeedCheckProduct, ProductNotDetected };
        public enum NoteType { Normal = 0, Warning, Error };
        public enum NormalSubState { None = 0, DemoSizeStd, DemoSizeEnt };

        /// <summary>
        /// Base note with no sub-type. The Type getter returns _Type and the setter discards its
        /// value, so Type stays Normal unless a subclass constructor sets _Type.
        /// </summary>
        public class NormalState
        {
            protected string _Title;
            protected string _Description;
            protected NoteType _Type;

            public string Title
            {
                get { return _Title; }
                set { _Title = value; }
            }

            public string Description
            {
                get { return _Description; }
                set { _Description = value; }
            }

            public NormalSubState SubState { get; set; }

            public NoteType Type
            {
                get { return _Type; }
                set { }
            }
        }

        public class WarningState : NormalState
        {
            /// <summary>
            /// The new keyword hides the base SubState, so reading SubState through a NormalState
            /// reference returns the base NormalSubState, not this value. For that reason
            /// ProcessErrors casts to WarningState or ErrorState before comparing.
            /// </summary>
            public new WarningSubSate SubState { get; set; }

            public WarningState()
            {
                _Type = Limitation.NoteType.Warning;
            }
        }

        public class ErrorState : NormalState
        {
            public new ErrorSubSate SubState { get; set; }
            public ErrorState()
            {
                _Type = Limitation.NoteType.Error;
            }
        }

        #endregion

        public enum LimitResult { Ok = 0, Error = 1 };

        private List<NormalState> _errors = new List<NormalState>();   //new list

        private ORWrapperBase _wrapper;
        private readonly LicenseVersion _licenseVersion;

        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes; the cast turns 100 into a long, so the
        /// multiplication is done in long arithmetic.
        /// </summary>
        private readonly long NetworkFileSizeLimit = (long)100 * 1024 * 1024;

        private readonly List<FileToRecover> _files;
        /// <summary>
        /// The setter ignores its value, so callers always get the one list created in the
        /// constructor.
        /// </summary>
        public List<FileToRecover> Items
        {
            get { return _files; }
            set { }
        }

        /// <summary>
        /// These English defaults are overwritten from resources by InitializeStrings during
        /// construction.
        /// </summary>
        public string DemoLimitFileCountText = "To recover multiple files with full Version of {0} you will need to " +
            "purchase the Enterprise license.";

        public string StandardCountLimitText = "Multiple file repair is not supported for Standard license. Reduce the number of selected files to one " +
                                               "or upgrade to the Enterprise or Service license.";

        public string DemoLimitFileSizeText = "Note: To recover a database that exceeds {0} with the full Version of {1} you will need to " +
            "purchase the Enterprise license.";

        public string NetworkFileSizeText = "The file is large and is located on a network drive. This can adversely affect repair performance. " +
                                            "It is recommended to relocate the file to a local disk first.";

        public string FileSizeText = "License limitations on file size exceeded. See notes in the list for details.";

        public string FileSizeTextDetails = "The file cannot be repaired under the Standard license. Upgrade to Enterprise license to repair it.";

        public string DemoLimitFormatText = "Full recovery of this file type is available at Enterprise and Service licenses.";

        public string StandardFormatText = "Files of this type cannot be recovered under Standard License. Upgrade to enable recovery.";

        /// <summary>
        /// Cached count-limit notes that let CollectErrors tell whether one is already in _errors;
        /// ClearErrors resets both to null.
        /// </summary>
        private NormalState _demoLimitCountTip;
        private ErrorState _standardCountLimit;
        private readonly string _currentProductName;
        private bool _bSizeCheckEnable;

        public Limitation(LicenseVersion lv, ORWrapperBase wrapper)
        {
            _files = new List<FileToRecover>();
            _licenseVersion = lv;
            _currentProductName = ProductManager.ProductName;
            _wrapper = wrapper;
            InitializeStrings();
        }

        private void InitializeStrings()
        {
            DemoLimitFileCountText = ProductManager.ReadResource("App/Strings/Limitation/DemoLimitFileCount");
            StandardCountLimitText = ProductManager.ReadResource("App/Strings/Limitation/StandardCountLimit");
            DemoLimitFileSizeText = ProductManager.ReadResource("App/Strings/Limitation/DemoLimitFileSize");
            NetworkFileSizeText = ProductManager.ReadResource("App/Strings/Limitation/NetworkFileSize");
            FileSizeText = ProductManager.ReadResource("App/Strings/Limitation/StandardFileSize");
            FileSizeTextDetails = ProductManager.ReadResource("App/Strings/Limitation/StandardFileSizeDetails");
            DemoLimitFormatText = ProductManager.ReadResource("App/Strings/Limitation/DemoLimitFormat");
            StandardFormatText = ProductManager.ReadResource("App/Strings/Limitation/StandardFormat");
        }

        /// <summary>
        /// Clears _errors and the cached count notes. Then, for each sub-state in the listed order,
        /// it adds the note of the first file that carries it, so each sub-state appears at most
        /// once: three files with a Network warning give a single Network entry. When called from
        /// GetResult the list argument is _errors, so the clearing and the adding act on the same
        /// list.
        /// </summary>
        private void ProcessErrors(ref List<NormalState> list)
        {
            ClearErrors();

            foreach (ErrorSubSate sub in new[] { ErrorSubSate.System, ErrorSubSate.CountLimit, ErrorSubSate.SizeLimit, ErrorSubSate.PathTooLong})
            {
                foreach (FileToRecover file in Items)
                {
                    if (file.Note != null)
                    {
                        if (file.Note.Type == NoteType.Error)
                        {
                            // In the shown code only ErrorState sets _Type to Error, which is what
                            // lets this cast follow the type check above.
                            var el = (ErrorState)file.Note;
                            if (el.SubState == sub)
                            {
                                list.Add(el);
                                break;
                            }
                        }
                    }
                }
            }

            foreach (WarningSubSate sub in
                new[] { WarningSubSate.AssociatedFileNotFound, WarningSubSate.Extension, WarningSubSate.Network,
                        WarningSubSate.NeedCheckProduct, WarningSubSate.ProductNotDetected })
            {
                foreach (FileToRecover file in Items)
                {
                    if (file.Note != null)
                    {
                        if (file.Note.Type == NoteType.Warning)
                        {
                            var wl = (WarningState)file.Note;
                            if (wl.SubState == sub)
                            {
                                list.Add(wl);
                                break;
                            }
                        }
                    }
                }
            }

            foreach (NormalSubState sub in new[] { NormalSubState.DemoSizeStd, NormalSubState.DemoSizeEnt })
            {
                foreach (FileToRecover file in Items)
                {
                    if (file.Note != null)
                    {
                        if (file.Note.Type == NoteType.Normal)
                        {
                            // Notes whose SubState is None, such as the empty note CheckFileLimits
                            // assigns, are never collected.
                            NormalState nl = file.Note;
                            if (nl.SubState == sub)
                            {
                                list.Add(nl);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands the caller a reference to _errors itself, so a later GetResult rebuilds the list
        /// the caller holds. The result is Error as soon as one note has Type Error, which covers
        /// System, CountLimit, SizeLimit and PathTooLong. For example, a STANDARD license with two
        /// files yields a CountLimit error and therefore Error.
        /// </summary>
        public LimitResult GetResult(ref List<NormalState> list)
        {
            ProcessErrors(ref _errors);
            CollectErrors();
            list = _errors;

            LimitResult result = LimitResult.Ok;

            foreach (var error in _errors)
            {
                if (error.Type == NoteType.Error)
                {
                    result = LimitResult.Error;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Duplicates are found by exact, case-sensitive path comparison; -1 means the file was
        /// already present, 0 that it was added.
        /// </summary>
        public int AddFileToRecover(FileToRecover ftr)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Path == ftr.Path)
                    return -1;
            }
            Items.Add(ftr);
            return 0;
        }

        /// <summary>
        /// For DEMO with more than one file, adds an informational Normal note; for STANDARD with
        /// more than one file, adds a CountLimit error. Other license versions add nothing.
        /// </summary>
        private void CollectErrors()
        {
            if (_licenseVersion == LicenseVersion.DEMO)
            {
                if (Items.Count > 1)
                {
                    if (_demoLimitCountTip == null)
                    {
                        // DemoLimitFileCountText is a format string whose {0} receives the product
                        // name.
                        _demoLimitCountTip = new NormalState
                                                 {
                                                     Description = string.Format(DemoLimitFileCountText, _currentProductName)
                                                 };
                        _demoLimitCountTip.Title = _demoLimitCountTip.Description;
                        // The Type setter discards the value; the note is Normal because
                        // NormalState never sets _Type.
                        _demoLimitCountTip.Type = NoteType.Normal;
                        _errors.Add(_demoLimitCountTip);
                    }
                }
                else
                {
                    if (_demoLimitCountTip != null)
                    {
                        _errors.Remove(_demoLimitCountTip);
                        _demoLimitCountTip = null;
                    }
                }
            }
            else if (_licenseVersion == LicenseVersion.STANDARD)
            {
                if (Items.Count > 1)
                {
                    Logger.Log(LogType.ERROR, "Items.Count more than 1 in standard", false);
                    if (_standardCountLimit == null)
                    {
                        _standardCountLimit = new ErrorState
                                                  {
                                                      SubState = ErrorSubSate.CountLimit, 
                                                      Description = StandardCountLimitText
                                                  };
                        _standardCountLimit.Title = _standardCountLimit.Description;
                        _errors.Add(_standardCountLimit);
                    }
                }
                else
                {
                    if (_standardCountLimit != null)
                    {
                        _errors.Remove(_standardCountLimit);
                        _standardCountLimit = null;
                    }
                }
            }
        }

        public void SetWrapper(ORWrapperBase wrapper)
        {
            _wrapper = wrapper;
        }

        private bool ContainsItem(string filePath)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Path == filePath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Limits are checked only for files that opened; a file with AccessError keeps the error
        /// note its constructor created.
        /// </summary>
        public FileToRecover CreateFileToRecover(string filePath)
        {
            var ftr = new FileToRecover(filePath);
            if (!ftr.AccessError)
            {
                CheckFileLimits(ref ftr);
            }
            return ftr;
        }

        /// <summary>
        /// Size limits are checked first, and when they set a note the network check is skipped.
        /// Otherwise a network file larger than NetworkFileSizeLimit, such as a 200 MB file on a
        /// network drive, gets a Network warning. Remaining files get an empty NormalState if they
        /// have no note yet, so Note is non-null afterwards.
        /// </summary>
        public void CheckFileLimits(ref FileToRecover ftr)
        {
            if (!CheckFileSizeLimits(ref ftr))
            {
                if (ftr.NetworkFile && ftr.Size > NetworkFileSizeLimit)
                {
                    Logger.Log(LogType.WARNING, "Network check", false);
                    ftr.Note = new WarningState();
                    var wl = (WarningState)ftr.Note;
                    wl.SubState = Limitation.WarningSubSate.Network;
                    ftr.Note.Description = NetworkFileSizeText;
                    ftr.Note.Title = ftr.Note.Description;
                    return;
                }

                if (ftr.Note == null)
                {
                    ftr.Note = new NormalState() { Description = ""};
                }
            }
        }

        /// <summary>
        /// Asks the wrapper whether a license limit applies to this file; resourceName receives the
        /// resource key of the message. When the status is OR_OK, STANDARD gets a SizeLimit error
        /// and DEMO a DemoSizeEnt note, while any other license gets nothing. When the status is
        /// not OK, DEMO still gets a DemoSizeStd note if a resource name came back. True means a
        /// note was assigned.
        /// </summary>
        private bool CheckFileSizeLimits(ref FileToRecover ftr)
        {
            string resourceName = "";

            // _wrapper must be non-null here; it is set by the constructor or by SetWrapper.
            _bSizeCheckEnable = _wrapper.GetLicenseLimit(ftr.Path, ref resourceName) == (int)ORStatus.OR_OK;

            if (_bSizeCheckEnable)
            {
                Logger.Log(LogType.INFO, string.Format("SizeCheckEnable = {0}", _bSizeCheckEnable), false);

                if (_licenseVersion == LicenseVersion.STANDARD)
                {
                    Logger.Log(LogType.INFO, "Standard check", false);
                    // FileSizeTextDetails is overwritten for each checked file, so it holds the
                    // text of the most recent one.
                    FileSizeTextDetails = ProductManager.ReadResource(resourceName);
                    ftr.SetStandartSizeError(FileSizeTextDetails);
                    return true;
                }

                if (_licenseVersion == LicenseVersion.DEMO)
                {
                    Logger.Log(LogType.INFO, "Demo check", false);
                    ftr.Note = new NormalState() { SubState = Limitation.NormalSubState.DemoSizeEnt };
                    FileSizeTextDetails = ProductManager.ReadResource(resourceName);
                    DemoLimitFileSizeText = FileSizeTextDetails;
                    ftr.Note.Description = FileSizeTextDetails;
                    ftr.Note.Title = DemoLimitFileSizeText;
                    return true;
                }
                return false;
            }
            
            if (_licenseVersion == LicenseVersion.DEMO && !string.IsNullOrEmpty(resourceName))
            {
                Logger.Log(LogType.INFO, "Demo check", false);
                ftr.Note = new NormalState() { SubState = Limitation.NormalSubState.DemoSizeStd };
                FileSizeTextDetails = ProductManager.ReadResource(resourceName);
                DemoLimitFileSizeText = FileSizeTextDetails;
                // The resource text is used as a format string with no arguments, so doubled
                // braces collapse to single ones and a placeholder such as {0} throws
                // FormatException.
                ftr.Note.Description = string.Format(FileSizeTextDetails);
                ftr.Note.Title = DemoLimitFileSizeText;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null for a path already in the list. Otherwise the new file is added even when
        /// it could not be opened, so its error note is reported by GetResult.
        /// </summary>
        public FileToRecover AddFileToRecover(string path)
        {
            if (ContainsItem(path))
                return null;

            var ftr = CreateFileToRecover(path);
            AddFileToRecover(ftr);

            return ftr;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive. The loop stops right after removing, because
        /// continuing to enumerate a List that was modified inside foreach throws
        /// InvalidOperationException. Returns 0 when removed and -1 when not found.
        /// </summary>
        public int RemoveFileToRecover(string path)
        {
            int rez = -1;
            foreach (var ftr in Items)
            {
                if (string.CompareOrdinal(ftr.Path, path) == 0)
                {
                    RemoveFileToRecover(ftr);
                    rez = 0;
                    break;
                }
            }
            return rez;
        }

        private void RemoveFileToRecover(FileToRecover ftr)
        {
            Items.Remove(ftr);
        }

        private void ClearErrors()
        {
            _errors.Clear();
            _standardCountLimit = null;
            _demoLimitCountTip = null;
        }

        /// <summary>
        /// Empties the notes and the cached count notes before the files, and always returns 0.
        /// </summary>
        public int ClearFiles()
        {
            ClearErrors();
            Items.Clear();
            return 0;
        }
    }
}
