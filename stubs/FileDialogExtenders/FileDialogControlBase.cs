// Stand-in for FileDialogExtenders.FileDialogControlBase: a managed open-file dialog that hosts the add-on control below its own fields.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Win32Types;

namespace FileDialogExtenders
{
    public enum AddonWindowLocation
    {
        Bottom = 2
    }

    public class DialogWrapper
    {
        internal Control LabelFileName;
        internal Control OkButton;
        internal Control ComboFileName;
        internal Control Addon;

        public IntPtr HLabelFileName
        {
            get { return LabelFileName == null ? IntPtr.Zero : LabelFileName.Handle; }
        }

        public IntPtr HOkButton
        {
            get { return OkButton == null ? IntPtr.Zero : OkButton.Handle; }
        }

        public IntPtr HComboFileName
        {
            get { return ComboFileName == null ? IntPtr.Zero : ComboFileName.Handle; }
        }

        public void SetCustomControlBottomLocation(int offset)
        {
            if (Addon != null && Addon.Parent != null)
            {
                Addon.Top = Addon.Parent.ClientSize.Height - Addon.Height - offset;
            }
        }
    }

    public class FileDialogControlBase : UserControl
    {
        private Form _host;

        public delegate void PathChangedEventHandler(IWin32Window sender, string filePath);

        public delegate void FilterChangedEventHandler(IWin32Window sender, int index);

        public event EventHandler EventControlsPopulatingFinished;
        public event FilterChangedEventHandler EventFilterChanged;
        public event PathChangedEventHandler EventFileNameChanged;
        public event PathChangedEventHandler EventFileNameTextChanged;
        public event EventHandler EventBaseEnterPressed;
        // Alt+mnemonic keys of the add-on's own controls work in this managed host as they are, so these two are never raised.
        public event EventHandler EventBaseBrowseHotkeyPressed;
        public event EventHandler EventBaseLogPathHotkeyPressed;

        public FileDialogControlBase()
        {
            DlgWrapper = new DialogWrapper { Addon = this };
        }

        public IntPtr MainFormHandle { get; set; }
        public string FileDlgCaption { get; set; } = "Open";
        public string FileDlgCancelCaption { get; set; } = "Cancel";
        public string FileDlgDefaultExt { get; set; } = string.Empty;
        public FolderViewMode FileDlgDefaultViewMode { get; set; }
        public AddonWindowLocation FileDlgStartLocation { get; set; }
        public string FileDlgFilter { get; set; } = string.Empty;
        public int FileDlgFilterIndex { get; set; } = 1;
        public string FileDlgInitialDirectory { get; set; } = string.Empty;
        public string FileDlgFileName { get; set; } = string.Empty;
        public string CurrentFolderName { get; private set; } = string.Empty;
        public DialogWrapper DlgWrapper { get; }

        public IntPtr FileDialogHandle
        {
            get { return _host == null ? IntPtr.Zero : _host.Handle; }
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            string initial = FileDlgInitialDirectory ?? string.Empty;
            CurrentFolderName = File.Exists(initial) ? Path.GetDirectoryName(initial) : initial;
            int width = Math.Max(Width, 480);
            HostForm host = new HostForm { Text = FileDlgCaption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                                           ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent };
            Label nameLabel = new Label { Text = "File &name:", AutoSize = true, Location = new Point(8, 15) };
            TextBox nameBox = new TextBox { Location = new Point(110, 12), Width = width - 210, Text = FileDlgFileName };
            Button findButton = new Button { Text = "...", Location = new Point(width - 90, 10), Width = 80 };
            Label typeLabel = new Label { Text = "Files of &type:", AutoSize = true, Location = new Point(8, 46) };
            ComboBox typeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 43), Width = width - 210 };
            Button okButton = new Button { Text = "&Open", Location = new Point(width - 170, 76), Width = 80 };
            Button cancelButton = new Button { Text = FileDlgCancelCaption, Location = new Point(width - 85, 76), Width = 75, DialogResult = DialogResult.Cancel };
            string[] filter = (FileDlgFilter ?? string.Empty).Split('|');
            for (int i = 0; i + 1 < filter.Length; i += 2)
            {
                typeBox.Items.Add(filter[i]);
            }
            if (typeBox.Items.Count > 0)
            {
                typeBox.SelectedIndex = Math.Max(0, Math.Min(FileDlgFilterIndex - 1, typeBox.Items.Count - 1));
            }
            host.Controls.AddRange(new Control[] { nameLabel, nameBox, findButton, typeLabel, typeBox, okButton, cancelButton, this });
            host.ClientSize = new Size(width, 110 + Height);
            Location = new Point(0, 110);
            host.AcceptButton = okButton;
            host.CancelButton = cancelButton;
            DlgWrapper.LabelFileName = nameLabel;
            DlgWrapper.OkButton = okButton;
            DlgWrapper.ComboFileName = nameBox;

            nameBox.TextChanged += (sender, e) => EventFileNameTextChanged?.Invoke(host, nameBox.Text);
            typeBox.SelectedIndexChanged += (sender, e) =>
            {
                FileDlgFilterIndex = typeBox.SelectedIndex + 1;
                EventFilterChanged?.Invoke(host, FileDlgFilterIndex);
            };
            findButton.Click += (sender, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = FileDlgFilter, FilterIndex = FileDlgFilterIndex, InitialDirectory = CurrentFolderName, Title = FileDlgCaption })
                {
                    if (dialog.ShowDialog(host) == DialogResult.OK)
                    {
                        CurrentFolderName = Path.GetDirectoryName(dialog.FileName);
                        if (dialog.FilterIndex - 1 < typeBox.Items.Count)
                        {
                            typeBox.SelectedIndex = dialog.FilterIndex - 1;
                        }
                        nameBox.Text = dialog.FileName;
                        EventFileNameChanged?.Invoke(host, dialog.FileName);
                    }
                }
            };
            okButton.Click += (sender, e) =>
            {
                string path = nameBox.Text.Trim();
                if (path.Length > 0 && !Path.IsPathRooted(path))
                {
                    path = Path.Combine(CurrentFolderName, path);
                }
                if (path.Length > 0 && !Path.HasExtension(path) && !string.IsNullOrEmpty(FileDlgDefaultExt) && !File.Exists(path))
                {
                    path += "." + FileDlgDefaultExt.TrimStart('.');
                }
                if (!File.Exists(path))
                {
                    MessageBox.Show(host, "File not found: " + path, FileDlgCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                FileDlgFileName = path;
                CurrentFolderName = Path.GetDirectoryName(path);
                host.DialogResult = DialogResult.OK;
            };
            host.DialogKey = keys =>
            {
                if (keys == Keys.Enter && ContainsFocus)
                {
                    EventBaseEnterPressed?.Invoke(this, EventArgs.Empty);
                    return true;
                }
                return false;
            };
            host.Shown += (sender, e) => EventControlsPopulatingFinished?.Invoke(this, EventArgs.Empty);

            _host = host;
            try
            {
                return host.ShowDialog(owner);
            }
            finally
            {
                host.Controls.Remove(this);
                _host = null;
                DlgWrapper.LabelFileName = DlgWrapper.OkButton = DlgWrapper.ComboFileName = null;
                host.Dispose();
            }
        }

        private class HostForm : Form
        {
            public Func<Keys, bool> DialogKey;

            protected override bool ProcessDialogKey(Keys keyData)
            {
                return (DialogKey != null && DialogKey(keyData)) || base.ProcessDialogKey(keyData);
            }
        }
    }
}
