using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Drag data of attachments: the files, written to a folder of their own under the temp folder, as a file drop.
    /// </summary>
    public class DataObjectEx : DataObject
    {
        public class DragFileInfo
        {
            public DragFileInfo(string fileName, byte[] content)
            {
                FileName = fileName;
                Content = content;
            }

            public string FileName { get; private set; }
            public byte[] Content { get; private set; }
        }

        public void SetFileList(DragFileInfo[] files)
        {
            var folder = Path.Combine(Path.GetTempPath(), "drag_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var paths = new StringCollection();
            foreach (var file in files)
            {
                var name = Path.GetFileName(file.FileName);
                foreach (var invalid in Path.GetInvalidFileNameChars())
                {
                    name = name.Replace(invalid, '_');
                }
                var path = Path.Combine(folder, name);
                for (var i = 1; File.Exists(path); i++)
                {
                    path = Path.Combine(folder, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
                }
                File.WriteAllBytes(path, file.Content);
                paths.Add(path);
            }
            SetFileDropList(paths);
        }
    }
}
