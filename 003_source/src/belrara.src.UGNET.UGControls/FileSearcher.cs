using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LordaRio.ServiceClasses;
using LordaRio.ServiceClasses.Mhd;
using ZetaLongPaths;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// Looks for the files that match the filters' masks in drives, unmounted volumes and folders, on a background thread.
    /// </summary>
    public class FileSearcher
    {
        public enum FoundItemType
        {
            Folder,
            Unmount
        }

        public delegate void ItemFoundHandler(FoundListViewItem item);
        public delegate void ProgressHandler(int value);

        public event ItemFoundHandler ItemFound;
        public event ProgressHandler ProgressChanged;
        public event ProgressHandler ProgressMaximumChanged;
        public event EventHandler SearchStarted;
        public event EventHandler SearchCompleted;

        private Thread _thread;
        private volatile bool _break;
        private List<FilterDescription> _filters = new List<FilterDescription>();

        public FileSearcher()
        {
            FoundItems = new List<FoundListViewItem>();
        }

        public List<FoundListViewItem> FoundItems { get; private set; }

        public bool IsSearching
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        public void SetBreakFlag(bool value)
        {
            _break = value;
        }

        public void CancelSearch()
        {
            SetBreakFlag(true);
        }

        public void StartSearch(List<DriveInfo> drives, List<string> unmounted, List<string> folders, List<FilterDescription> filters)
        {
            if (IsSearching)
                return;

            var roots = new List<KeyValuePair<string, FoundItemType>>();
            foreach (DriveInfo drive in drives)
                roots.Add(new KeyValuePair<string, FoundItemType>(drive.RootDirectory.FullName, FoundItemType.Folder));
            foreach (string volume in unmounted)
                roots.Add(new KeyValuePair<string, FoundItemType>(volume, FoundItemType.Unmount));
            foreach (string folder in folders)
                roots.Add(new KeyValuePair<string, FoundItemType>(folder, FoundItemType.Folder));

            _break = false;
            _filters = new List<FilterDescription>(filters);
            FoundItems = new List<FoundListViewItem>();
            _thread = new Thread(() => Search(roots)) { IsBackground = true, Name = "FileSearcher" };
            _thread.Start();
        }

        private void Search(List<KeyValuePair<string, FoundItemType>> roots)
        {
            try
            {
                if (SearchStarted != null)
                    SearchStarted(this, EventArgs.Empty);

                // one progress step for the files of each location and one for each of its sub folders
                var steps = new List<KeyValuePair<string, FoundItemType>>();
                foreach (var root in roots)
                {
                    steps.Add(root);
                    foreach (string dir in GetDirectories(root.Key))
                        steps.Add(new KeyValuePair<string, FoundItemType>(dir, root.Value));
                }
                if (ProgressMaximumChanged != null)
                    ProgressMaximumChanged(steps.Count);

                for (int i = 0; i < steps.Count && !_break; i++)
                {
                    bool isRoot = roots.Exists(r => r.Key == steps[i].Key);
                    SearchDirectory(steps[i].Key, steps[i].Value, !isRoot);
                    if (ProgressChanged != null)
                        ProgressChanged(i + 1);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[FileSearcher]Search Error: " + ex.Message + " " + ex.StackTrace, false);
            }
            finally
            {
                if (SearchCompleted != null)
                    SearchCompleted(this, EventArgs.Empty);
            }
        }

        private void SearchDirectory(string path, FoundItemType type, bool recursive)
        {
            if (_break)
                return;
            try
            {
                foreach (ZlpFileInfo file in ZlpIOHelper.GetFiles(path))
                {
                    if (_break)
                        return;
                    if (_filters.Exists(f => f.Matches(file.Name)))
                        AddItem(file, type);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Debug, "[FileSearcher]" + path + ": " + ex.Message, false);
            }
            if (!recursive)
                return;
            foreach (string dir in GetDirectories(path))
                SearchDirectory(dir, type, true);
        }

        private void AddItem(ZlpFileInfo file, FoundItemType type)
        {
            FoundListViewItem item;
            if (type == FoundItemType.Unmount)
            {
                item = new FoundListViewItem(new MhdNode
                {
                    name = file.Name,
                    path = file.FullName,
                    size = file.Length,
                    created = File.GetCreationTime(file.FullName),
                    modified = file.LastWriteTime
                });
            }
            else
            {
                item = new FoundListViewItem(file);
            }
            FoundItems.Add(item);
            if (ItemFound != null)
                ItemFound(item);
        }

        /// <summary>
        /// Sub folders of the folder, links left out (they may lead back up the tree).
        /// </summary>
        private static List<string> GetDirectories(string path)
        {
            var result = new List<string>();
            try
            {
                foreach (ZlpDirectoryInfo dir in ZlpIOHelper.GetDirectories(path))
                {
                    try
                    {
                        if ((File.GetAttributes(dir.FullName) & FileAttributes.ReparsePoint) == 0)
                            result.Add(dir.FullName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogType.Debug, "[FileSearcher]" + dir.FullName + ": " + ex.Message, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Debug, "[FileSearcher]" + path + ": " + ex.Message, false);
            }
            return result;
        }
    }
}
