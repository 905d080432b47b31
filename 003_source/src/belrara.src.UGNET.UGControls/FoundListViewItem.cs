using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using LordaRio.ServiceClasses.Mhd;
using ZetaLongPaths;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// Database file found by FileSearcher: file, size, dates and type columns; Tag is the ZlpFileInfo or MhdNode.
    /// </summary>
    public class FoundListViewItem : ListViewItem
    {
        public FoundListViewItem(ZlpFileInfo file)
            : this(FileSearcher.FoundItemType.Folder, file.FullName, file.Length, GetCreationTime(file.FullName), file.LastWriteTime)
        {
            Tag = file;
        }

        public FoundListViewItem(MhdNode node)
            : this(FileSearcher.FoundItemType.Unmount, node.path, node.size, node.created, node.modified)
        {
            Tag = node;
        }

        private FoundListViewItem(FileSearcher.FoundItemType type, string fullPath, long size, DateTime created, DateTime modified)
            : base(fullPath)
        {
            Type = type;
            FullPath = fullPath;
            ToolTipText = fullPath;
            SubItems.Add(string.Format(CultureInfo.CurrentCulture, "{0:N0} KB", (size + 1023) / 1024));
            SubItems.Add(created.ToString(CultureInfo.CurrentCulture));
            SubItems.Add(modified.ToString(CultureInfo.CurrentCulture));
            SubItems.Add(Path.GetExtension(fullPath).TrimStart('.').ToUpperInvariant());
        }

        public FileSearcher.FoundItemType Type { get; private set; }

        public string FullPath { get; private set; }

        private static DateTime GetCreationTime(string path)
        {
            try
            {
                return File.GetCreationTime(path);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
