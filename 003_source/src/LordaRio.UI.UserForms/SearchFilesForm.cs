/*
 * Provides a dialog where the user picks search locations, chooses file-type filters, runs a
 * FileSearcher over them and picks one result. Locations are ready drives, optional unmounted
 * volumes, and saved or newly added folders. The caller reads the pick back from SelectedFile, or
 * from SelectedFileStream and SelectedMhdFileName, together with LogFilesPath and NeedAdminRights.
 * Execute resets those outputs, loads localized strings and filter checkboxes, then shows the form
 * modally, and the Load handler rebuilds the location list. Checked locations and the shared
 * _searchFilters list gate the Start button, while searcher events pass found items, progress and
 * status to the form through CommonUtils.InvokeIfRequired. Choosing a result stops the searcher
 * and hides the form.
 */
#region

using Microsoft.API;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI;
using LordaRio.UI.Common;
using LordaRio.UI.Controls;
using LordaRio.ServiceClasses;
using LordaRio.ServiceClasses.Mhd;
using belrara.src.UGNET.UGControls;
using belrara.src.UGNET.UserControls.FileDlgExtenders;
using Win32Types;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using Control = AsyncClient.DataTypes.Full.Control;
using FileAttributes = ZetaLongPaths.Native.FileAttributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using LordaRio.Resources;
using DriveInfo = System.IO.DriveInfo;

#endregion

namespace LordaRio.UI.UserForms
{
    public class SearchFilesForm : System.Windows.Forms.Form
    {
        #region Properties

        /// <summary>
        /// Indexes into _imageList. The constructor adds Images.Drive first and
        /// Images.DriveNeedAdmin second, so these values depend on that order. Icons added later by
        /// AddLocationToList get indexes from 2 upward.
        /// </summary>
        enum DriveIcons
        {
            Normal = 0,
            NeedsAdmin = 1
        }


        ZlpFileInfo selectedFile;
        #region SelectedFile property
        /// <summary>
        /// Result for a found on-disk file. OpenSelectedFile sets it only when the file still
        /// exists at that moment, and Execute resets it to null before each showing.
        /// </summary>
        public ZlpFileInfo SelectedFile
        {
            get { return selectedFile; }
            private set { selectedFile = value; }
        }
        #endregion

        #region SelectedMhdFile property
        /// <summary>
        /// Result for a found MhdNode item. OpenSelectedFile wraps the node in a new MhdStream and
        /// copies the node's name into SelectedMhdFileName. Execute resets both to null before each
        /// showing.
        /// </summary>
        MhdStream selectedFileStream = null;
        public string SelectedMhdFileName { get; private set; }
        public MhdStream SelectedFileStream
        {
            get { return selectedFileStream; }
            private set { selectedFileStream = value; }
        }
        #endregion

        #region LogFilesPath property
        /// <summary>
        /// Folder chosen on the 'open with logs' path. It is empty when the plain open was used,
        /// when the folder dialog returned nothing, or when the chosen file no longer existed.
        /// </summary>
        public string LogFilesPath { get; private set; }
        #endregion

        #region NeedAdminRights property

        /// <summary>
        /// Becomes true only in ShowAdminRoleDialog when ReturnValue is 2. At that point the
        /// checked locations have been saved and the form closed, so the caller can read it after
        /// Execute returns.
        /// </summary>
        public bool NeedAdminRights { get; private set; }

        #endregion
        #endregion

        #region Fields
        /// <summary>
        /// Shared by the small and large image lists of lvDrives. AddLocationToList appends one
        /// bitmap per new location, and each item refers to its bitmap by index.
        /// </summary>
        private readonly ImageList _imageList;
        private readonly UGController _controller;
        private readonly FileSearcher _fileSearcher;
        /// <summary>
        /// When true, the Load handler reads saved volume names into _selectedDrivesList and
        /// pre-checks matching items. At the end of Load it also checks cbIncludeUnmounted.
        /// </summary>
        private readonly bool _needLoadSelectedDrives;
        /// <summary>
        /// Volume names of every drive DriveInfo reported, whether ready or not.
        /// LoadUnmountedDrives skips these, so a volume that has a drive letter is not listed a
        /// second time as unmounted. Cleared and refilled on each Load.
        /// </summary>
        private readonly List<string> _volumes = new List<string>();
        /// <summary>
        /// Filters the next search uses. They are fed by the checked application checkboxes plus at
        /// most one custom entry built from tCustomMatch. An empty list keeps Start disabled.
        /// </summary>
        private readonly List<FilterDescription> _searchFilters = new List<FilterDescription>();
        /// <summary>
        /// Volume names saved by SaveSelectedDrives and replaced wholesale by LoadSelectedDrives.
        /// It starts empty, so the Contains checks in the loaders match nothing when no list was
        /// loaded.
        /// </summary>
        private List<string> _selectedDrivesList = new List<string>();
        #endregion

        #region contructor
        /// <summary>
        /// Wires the UI handlers, builds the two base drive icons and subscribes to every
        /// FileSearcher event. loadSelectedDrives is only stored here; the Load handler acts on it.
        /// </summary>
        public SearchFilesForm(UGController controller, Icon icon, bool loadSelectedDrives)
        {
            InitializeComponent();

            bOpenFile.Click += BOpenFileOnClick;
            Closing += OnClosing;
            lvFoundFiles.MouseDoubleClick += LvFoundFilesOnMouseDoubleClick;
            lvFoundFiles.SelectedIndexChanged += LvFoundFilesOnSelectedIndexChanged;
            lvFoundFiles.VisibleItemsCollectionChanged += lvFoundFiles_VisibleItemsCollectionChanged;
            bExit.Click += BExitOnClick;
            cbFilter.SelectedIndexChanged += CbFilterOnSelectedIndexChanged;
            tCustomMatch.TextChanged += TCustomMatchOnTextChanged;
            cbIncludeUnmounted.CheckedChanged += CbIncludeUnmountedOnCheckedChanged;

            // The custom match box reuses the controller's static text-box context menu.
            tCustomMatch.ContextMenuStrip = UGController.TextBoxMenu;

            // Clears the designer placeholder status text; a real status appears once a search
            // starts.
            lStatus.Text = "";

            _needLoadSelectedDrives = loadSelectedDrives;

            // 32-bit depth keeps the alpha channel of the shell icons added later.
            _imageList = new ImageList
            {
                ColorDepth = ColorDepth.Depth32Bit
            };
            // The order matters: these become indexes 0 and 1, which DriveIcons.Normal and
            // DriveIcons.NeedsAdmin refer to.
            _imageList.Images.Add(Images.Drive);
            _imageList.Images.Add(Images.DriveNeedAdmin);
            lvDrives.LargeImageList = _imageList;
            lvDrives.SmallImageList = _imageList;

            _controller = controller;

            // Only visibility changes here. The Load handler still checks the box when
            // loadSelectedDrives is true, and its CheckedChanged handler then loads unmounted
            // volumes.
            if (!_controller.EnableUnmountedDrivesSearch)
            {
                cbIncludeUnmounted.Visible = false;
            }

            Icon = icon;
            SetColors();

            _fileSearcher = new FileSearcher();
            _fileSearcher.ItemFound += FileSearcherOnItemFound;
            _fileSearcher.ProgressChanged += FileSearcherOnProgressChanged;
            _fileSearcher.ProgressMaximumChanged += FileSearcherOnProgressMaximumChanged;
            _fileSearcher.SearchCompleted += FileSearcherOnSearchCompleted;
            _fileSearcher.SearchStarted += FileSearcherOnSearchStarted;

            // Open starts disabled because nothing is selected in the found-files list yet.
            CheckOpenButtonState();

            // Owner drawing routes cell painting through LvFoundFilesOnDrawSubItem, which applies
            // the selection colours. MouseMove invalidates the hovered row so it is repainted.
            lvFoundFiles.OwnerDraw = true;
            lvFoundFiles.DrawSubItem += LvFoundFilesOnDrawSubItem;
            lvFoundFiles.DrawColumnHeader += LvFoundFilesOnDrawColumnHeader;
            lvFoundFiles.DrawItem += lvFoundFiles_DrawItem;
            lvFoundFiles.MouseMove += lvFoundFiles_MouseMove;

            // Sizes the single drives column, then passes columnFile and its designer width of 250
            // to the list's auto-size setup.
            SetDrivesColumnWidth();
            lvFoundFiles.InitializeColumnAutoSize(columnFile, columnFile.Width);
            // Runs last, after layout and strings are in place, so the button edges it measures
            // are final.
            UpdateClientSize();
        }
        #endregion

        #region form methods
        #region UpdateClientSize

        //in tlpFooter "OpenFile" and "Start search" buttons sometimes lay to close to each other.
        private void UpdateClientSize()
        {
            // Widens the form until at least 200 pixels separate the right edge of Open from the
            // left edge of Start. For example, with bOpenFile.Right = 78 and bStartSearch.Left =
            // 250, 78 + 200 = 278 exceeds 250 by 28. The client width becomes the outer Width plus
            // 28, and the height stays the same.
            if (bOpenFile.Right + 200 > bStartSearch.Left)
            {
                ClientSize = new Size(Width + (bOpenFile.Right + 200 - bStartSearch.Left), Height);
            }
        }

        #endregion

        #region Execute
        public void Execute(IWin32Window owner)
        {
            // Every output is reset before showing, so a reused instance never reports a pick from
            // an earlier run.
            NeedAdminRights = false;
            SelectedFile = null;
            SelectedFileStream = null;
            SelectedMhdFileName = null;
            LogFilesPath = string.Empty;
            InitializeStrings();
            InitializeFilter();
            // Blocks until the form is hidden by a successful open or closed.
            ShowDialog(owner);
        }
        #endregion

        #region lvFoundFiles events
        /// <summary>
        /// Invalidates only the row under the pointer, so the owner-drawn row repaints as the
        /// pointer crosses it.
        /// </summary>
        void lvFoundFiles_MouseMove(object sender, MouseEventArgs e)
        {
            var item = lvFoundFiles.GetItemAt(e.X, e.Y);
            if (item != null)
            {
                lvFoundFiles.Invalidate(item.Bounds);
            }
        }

        /// <summary>
        /// Left empty: row content is painted column by column in LvFoundFilesOnDrawSubItem.
        /// </summary>
        void lvFoundFiles_DrawItem(object sender, DrawListViewItemEventArgs e)
        {

        }

        /// <summary>
        /// Column headers keep the standard rendering.
        /// </summary>
        private void LvFoundFilesOnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Picks colours first. Unselected rows use the list's own colours. A selected row uses
        /// Highlight while the list has focus, or ControlDark when it is unfocused and
        /// HideSelection is off, which the designer sets. Any exception is logged instead of being
        /// raised from the paint event.
        /// </summary>
        private void LvFoundFilesOnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            try
            {
                Color backColor = lvFoundFiles.BackColor;
                Color foreColor = lvFoundFiles.ForeColor;

                if (e.Item.Selected)
                {
                    if (lvFoundFiles.Focused)
                    {
                        backColor = SystemColors.Highlight;
                        foreColor = SystemColors.HighlightText;
                    }
                    else if (!lvFoundFiles.HideSelection)
                    {
                        backColor = SystemColors.ControlDark;
                        foreColor = SystemColors.HighlightText;
                    }
                }

                // Column 0 fills the whole row bounds before any text is drawn, so the chosen
                // background also sits behind the later columns. PathEllipsis shortens long paths
                // in the middle.
                if (e.ColumnIndex == 0)
                {
                    e.DrawBackground();

                    e.Graphics.FillRectangle(new SolidBrush(backColor), e.Item.Bounds);
                    TextRenderer.DrawText(e.Graphics, e.SubItem.Text,
                        lvFoundFiles.Font, e.Bounds, foreColor,
                        TextFormatFlags.EndEllipsis | TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter);
                }
                else
                {
                    // Other columns draw only text, on the background column 0 already painted,
                    // cut at the end when too long.
                    TextRenderer.DrawText(e.Graphics, e.SubItem.Text,
                        lvFoundFiles.Font, e.Bounds, foreColor,
                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "LvFoundFilesOnDrawSubItem Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region cbIncludeUnmounted
        /// <summary>
        /// Adds or removes the unmounted volume items as the box toggles. The Load handler also
        /// fires this when it checks the box.
        /// </summary>
        private void CbIncludeUnmountedOnCheckedChanged(object sender, EventArgs eventArgs)
        {
            if (cbIncludeUnmounted.Checked)
            {
                LoadUnmountedDrives();
            }
            else
            {
                RemoveUnmountedDrives();
            }
        }
        #endregion

        #region tCustomMatch
        private void TCustomMatchOnTextChanged(object sender, EventArgs eventArgs)
        {
            AddCustomFilter(tCustomMatch.Text);
        }

        /// <summary>
        /// Rebuilds the single custom filter on every text change. It first removes the old custom
        /// entry from both _searchFilters and cbFilter. If text remains, it splits it on ';' into
        /// masks and adds a fresh entry to both. If the old custom entry was selected, the
        /// selection moves to the new one, or to index 0 when the text was emptied. For example,
        /// '*.edb;*.ost' gives the masks '*.edb' and '*.ost'.
        /// </summary>
        private void AddCustomFilter(string maskString)
        {
            //Delete custom filter from list
            _searchFilters.RemoveAll(f => f.IsCustom);

            //Remove custom combobox item
            bool setEmptyFilter = false;
            // The loop stops at the first custom item, since this method keeps at most one in the
            // combo box.
            for (int i = 0; i < cbFilter.Items.Count; i++)
            {
                var filterDescription = (FilterDescription)cbFilter.Items[i];
                if (filterDescription.IsCustom)
                {
                    // Whether the custom entry was selected is recorded before removing it, so the
                    // choice can be restored afterwards.
                    if (cbFilter.SelectedIndex == i)
                    {
                        setEmptyFilter = true;
                    }
                    cbFilter.Items.Remove(filterDescription);
                    break;
                }
            }

            // Empty text leaves no custom filter. Index 0 is the first entry InitializeFilter
            // loaded.
            if (string.IsNullOrEmpty(maskString))
            {
                if (setEmptyFilter)
                {
                    cbFilter.SelectedIndex = 0;
                }
                CheckStartButtonState();
                return;
            }
            string customText = GetString("CustomFilterText");
            // Pieces are kept exactly as split, so '*.edb;' yields '*.edb' and an empty string.
            string[] maskList = maskString.Split(new[] { ';' });
            var filter = new FilterDescription(customText, maskList) { IsCustom = true };

            _searchFilters.Add(filter);
            // Start depends on _searchFilters, so it is re-checked right after the list changes.
            CheckStartButtonState();

            //Add custom combobox item
            cbFilter.Items.Add(filter);
            if (setEmptyFilter)
            {
                cbFilter.SelectedItem = filter;
            }
        }
        #endregion

        #region CheckStartButtonState
        private void CheckStartButtonState()
        {
            // Start needs both at least one filter and at least one checked location. Every change
            // to either calls this method.
            bStartSearch.Enabled = _searchFilters.Count > 0 && HasCheckedLocation();
        }
        #endregion

        #region cbFilter
        /// <summary>
        /// Applies the chosen entry to the found-files view. An entry whose IsEmpty is true clears
        /// the view filter; any other entry is handed to SetFilter. Only what the list shows
        /// changes, because StartSearch is given _searchFilters, not this selection.
        /// </summary>
        private void CbFilterOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                var filter = (FilterDescription)cbFilter.SelectedItem;
                if (filter.IsEmpty)
                {
                    lvFoundFiles.Items.ClearFilter();
                }
                else
                {
                    lvFoundFiles.Items.SetFilter(filter);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "CbFilterOnSelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region bExit

        private void BExitOnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                // Signals the searcher to stop before closing. OnClosing sets the same flag, so a
                // close by any route asks a running search to stop.
                if (_fileSearcher != null)
                    _fileSearcher.SetBreakFlag(true);
                Close();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "BExitOnClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region lvFoundFiles
        private void LvFoundFilesOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // A selection change re-evaluates the Open button.
                CheckOpenButtonState();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "LvFoundFilesOnSelectedIndexChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void LvFoundFilesOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
        {
            try
            {
                // Only a left double-click opens; the right button is handled by
                // lvFoundFiles_MouseClick for the context menu.
                if (mouseEventArgs.Button == MouseButtons.Left)
                    OpenSelectedFile();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "LvFoundFilesOnMouseDoubleClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region OnClosing
        private void OnClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            try
            {
                // Covers closes that do not come through bExit, such as the title-bar close box.
                if (_fileSearcher != null)
                    _fileSearcher.SetBreakFlag(true);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "OnClosing Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region BOpenFileOnClick
        private void BOpenFileOnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                OpenSelectedFile();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "BOpenFileOnClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion

        #region open file button
        /// <summary>
        /// Acts on the first selected found item; the designer turns MultiSelect off. With
        /// openWithLogs, it first asks for a logs folder, starting in the file's directory or in
        /// Documents for non-file items, and stops if nothing was chosen. A ZlpFileInfo tag that
        /// still exists becomes SelectedFile; one that no longer exists is dropped from the list.
        /// An MhdNode tag becomes SelectedFileStream and SelectedMhdFileName. Either success stops
        /// the search and hides the form, which ends ShowDialog in Execute.
        /// </summary>
        private void OpenSelectedFile(bool openWithLogs = false)
        {
            try
            {
                if (lvFoundFiles.SelectedItems.Count == 0)
                    return;
                var item = lvFoundFiles.SelectedItems[0];
                // Items without a Tag cannot be opened and are ignored.
                if (item.Tag == null) return;

                if (openWithLogs)
                {
                    //open logs folder selection dialog
                    string initialFilePath = GetFileDirectoryFromListViewItem(item);

                    //open dialog
                    LogFilesPath = CustomOpenFileDialog.SelectLogsFolderDialog(initialFilePath, Handle);

                    //user cancels dialog
                    if (string.IsNullOrEmpty(LogFilesPath))
                        return;
                }

                // These are exact type checks, so a subclass of ZlpFileInfo or MhdNode matches
                // neither branch and nothing happens.
                if (item.Tag.GetType() == typeof(ZlpFileInfo))
                {
                    var tag = (ZlpFileInfo)item.Tag;
                    // Existence is checked again because the file can be moved or deleted after
                    // the search listed it.
                    if (ZlpIOHelper.FileExists(tag.FullName))
                    {
                        // The search is told to stop before the result is handed back.
                        _fileSearcher.SetBreakFlag(true);

                        //returning the tag parameter as a Fileinfo object
                        SelectedFile = tag;

                        Hide();
                    }
                    else
                    {
                        //returning an empty log folder path so the user can choose a new one
                        LogFilesPath = string.Empty;
                        // The row with the missing file is removed and Open is re-evaluated, since
                        // that selection no longer exists.
                        item.Remove();
                        CheckOpenButtonState();
                    }
                }
                else if (item.Tag.GetType() == typeof(MhdNode))
                {
                    var node = (MhdNode)item.Tag;

                    _fileSearcher.SetBreakFlag(true);

                    // A new MhdStream is created from the node on each open and handed to the
                    // caller through SelectedFileStream.
                    SelectedFileStream = new MhdStream(node);
                    SelectedMhdFileName = node.name;

                    Hide();
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "OpenSelectedFile Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns the name that decides whether 'Open with logs' is offered: the file name for a
        /// ZlpFileInfo tag, the node name for an MhdNode tag, otherwise an empty string. The
        /// ZlpFileInfo test is by exact type, while 'is' also accepts MhdNode subclasses.
        /// </summary>
        private string GetFileNameFromListViewItem(ListViewItem item)
        {
            if (item.Tag.GetType() == typeof(ZlpFileInfo))
            {
                var tag = (ZlpFileInfo)item.Tag;
                return tag.Name;
            }
            if (item.Tag is MhdNode)
            {
                return ((MhdNode)item.Tag).name;
            }
            return "";
        }

        /// <summary>
        /// Returns the start folder for the logs dialog: the file's own directory, or otherwise the
        /// user's Documents folder (SpecialFolder.Personal).
        /// </summary>
        private string GetFileDirectoryFromListViewItem(ListViewItem item)
        {
            if (item.Tag.GetType() == typeof(ZlpFileInfo))
            {
                var tag = (ZlpFileInfo)item.Tag;
                return tag.DirectoryName;
            }
            //just return the Documents Path
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        private void CheckOpenButtonState()
        {
            try
            {
                // Open needs both a selection and the controller's permission. If the controller
                // throws, the error is logged and the button keeps its previous state.
                bOpenFile.Enabled = HasSelectedFiles() && _controller.IsFileOpenEnabled();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "CheckOpenButtonState Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// True when at least one found item is selected.
        /// </summary>
        private bool HasSelectedFiles()
        {
            if (lvFoundFiles.SelectedItems.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region FileSearcher handlers
        /// <summary>
        /// Shows the in-progress status and empties the found list at the start of each search, so
        /// earlier results never mix with new ones.
        /// </summary>
        private void FileSearcherOnSearchStarted(object sender, EventArgs eventArgs)
        {
            var action = new MethodInvoker(() =>
            {
                lStatus.Text = GetString("SearchInProgressStatus");
                lvFoundFiles.Items.Clear();
            });
            CommonUtils.InvokeIfRequired(this, action);
        }

        /// <summary>
        /// Restores the form after a search. Start's caption becomes the 'clear list and search'
        /// text when items were found, or 'search again' otherwise. The application checkboxes are
        /// re-enabled, the title is reset and the status shows the outcome. For example, with 3
        /// found items the status is the complete text followed by FoundFilesMask formatted with 3.
        /// </summary>
        private void FileSearcherOnSearchCompleted(object sender, EventArgs eventArgs)
        {
            var action = new MethodInvoker(() =>
            {
                var foundFilesPresent = _fileSearcher.FoundItems.Count > 0;
                bStartSearch.Text = foundFilesPresent ? GetString("ClearListAndSearchText") : GetString("SearchAgainBtnText");
                tlpApps.Enabled = true;
                Text = GetString("SearchEdbFormTitle");
                lStatus.Text = foundFilesPresent
                    ? string.Format("{0} {1}", GetString("SearchCompleteStatus"),
                        string.Format(GetString("FoundFilesMask"), _fileSearcher.FoundItems.Count))
                    : string.Format("{0} {1}", GetString("SearchCompleteStatus"), GetString("ResultsNotFoundStatus"));
            });
            CommonUtils.InvokeIfRequired(this, action);
        }

        /// <summary>
        /// Copies the searcher's maximum onto the progress bar.
        /// </summary>
        private void FileSearcherOnProgressMaximumChanged(int value)
        {
            CommonUtils.InvokeIfRequired(
                this, new MethodInvoker(() => pbSearchProgress.Maximum = value));
        }

        private void FileSearcherOnProgressChanged(int value)
        {
            // The value is capped at the bar's current maximum, because ProgressBar.Value throws
            // when set above Maximum. For example, with a maximum of 100, a report of 120 shows
            // 100.
            CommonUtils.InvokeIfRequired(
                this, new MethodInvoker(() => pbSearchProgress.Value = pbSearchProgress.Maximum > value ? value : pbSearchProgress.Maximum));
        }

        /// <summary>
        /// Each ItemFound event appends its item to the found list through the form's invoke
        /// helper.
        /// </summary>
        private void FileSearcherOnItemFound(FoundListViewItem item)
        {
            CommonUtils.InvokeIfRequired(
                this, new MethodInvoker(() => lvFoundFiles.Items.Add(item)));
        }
        #endregion
        #endregion

        #region utility methods

        /// <summary>
        /// Applies the shared resource colours to the form background and to the Start and
        /// Add-location buttons.
        /// </summary>
        private void SetColors()
        {
            BackColor = Resources.Colors.FormBackColor;

            bStartSearch.BackColor = Resources.Colors.ButtonBackColor;

            bAddFolder.BackColor = Resources.Colors.ButtonBackColor;
        }


        /// <summary>
        /// Lets the caller turn Open on or off. With a selection the button takes the given state;
        /// with none it is always disabled.
        /// </summary>
        public void SetOpenButtonState(bool state)
        {
            try
            {
                bOpenFile.Enabled = HasSelectedFiles() ? state : false;
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SetOpenButtonState Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        void Log(LogType type, string text)
        {
            // Every line is tagged with the class name. For example, text 'X' is logged as
            // '[SearchFilesForm]X'.
            Logger.Log(type, string.Format("[{0}]{1}", "SearchFilesForm", text), false);
        }


        /// <summary>
        /// check type of product and load strings from xml
        /// </summary>
        private void InitializeStrings()
        {
            Text = GetString("SearchEdbFormTitle");
            lSelectSource.Text = GetString("SelectSourceLabel");
            bAddFolder.Text = GetString("AddLocationButton");
            cbIncludeUnmounted.Text = GetString("IncludeUnmountedText");
            lFileTypes.Text = GetString("FileTypesLabel");
            lCustomMatch.Text = GetString("CustomMatchLabel");
            // The cue depends on the controller's library flags: either UsePelnerixDlls or
            // UseOlrDlls selects CustomMatchCue, otherwise the Sql variant is used.
            tCustomMatch.Cue = UGController.UsePelnerixDlls || UGController.UseOlrDlls ?
                GetString("CustomMatchCue") : GetString("CustomMatchCueForSql");
            lFilter.Text = GetString("FilterLabel");
            lFoundFiles.Text = GetString("FoundFilesLabel");
            columnFile.Text = GetString("Columns/File");
            columnSize.Text = GetString("Columns/Size");
            columnDateCreated.Text = GetString("Columns/DateCreated");
            columnDateModified.Text = GetString("Columns/DateModified");
            columnType.Text = GetString("Columns/Type");  
            removeItemToolStripMenuItem.Text = GetString("DeleteFolder");
            copyVolumeToolStripMenuItem.Text = GetString("CopyVolume");
            bOpenFile.Text = GetString("OpenFileButton");
            bExit.Text = GetString("ExitButton");
            bStartSearch.Text = GetString("StartSearchButton");
            openFileLocationToolStripMenuItem.Text = GetString("OpenFileLocation");
            openFileToolStripMenuItem.Text = GetString("Open");
            openWithLogsToolStripMenuItem.Text = GetString("OpenWithLogs");
        }

        /// <summary>
        /// Builds the filter source from the enabled library flags, joining parts with '|' and
        /// trimming stray separators. For example, with only UseDrSqlDlls set the string starts as
        /// '|' plus FilterSql, and Trim removes the leading '|'. Every parsed entry goes into
        /// cbFilter. Each non-empty entry also gets a checked checkbox in tlpApps that feeds
        /// _searchFilters. The custom match label and box are placed in the last row.
        /// </summary>
        private void InitializeFilter()
        {
            // Both lists are emptied first because Execute runs this method on every showing.
            _searchFilters.Clear();
            cbFilter.Items.Clear();
            string filter = "";
            if (UGController.UsePelnerixDlls || UGController.UseOlrDlls)
            {
                filter = GetString("Filter");
            }
            if (UGController.UseDrSqlDlls)
            {
                filter += string.Format("|{0}", GetString("FilterSql"));
            }

            filter = filter.Trim('|');

            lFilter.Text = GetString("FilterLabel");
            List<FilterDescription> filterDescriptions = FilterDescription.CreateFromString(filter);

            // The designer rows of tlpApps are discarded. From here on, RowCount always points one
            // past the next free row index.
            tlpApps.RowStyles.Clear();
            tlpApps.Controls.Clear();
            tlpApps.RowCount = 1;

            foreach (FilterDescription filterDescription in filterDescriptions)
            {
                cbFilter.Items.Add(filterDescription);

                if (!filterDescription.IsEmpty)
                {
                    tlpApps.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    var checkBox = new CheckBox
                    {
                        Text = filterDescription.DisplayText,
                        AutoSize = true,
                        Tag = filterDescription
                    };
                    checkBox.CheckedChanged += AppCheckboxCheckedChanged;
                    // Checking after subscribing fires AppCheckboxCheckedChanged, which adds the
                    // filter to _searchFilters, so every application filter starts active.
                    checkBox.Checked = true;
                    // The first checkbox goes to row 0 and RowCount becomes 2; the second goes to
                    // row 1 and RowCount becomes 3. After n checkboxes the custom match row is row
                    // n.
                    tlpApps.Controls.Add(checkBox, 0, tlpApps.RowCount - 1);
                    tlpApps.SetColumnSpan(checkBox, 2);
                    tlpApps.RowCount++;
                }
            }
            // The final row takes the leftover height and holds the label in column 0 and the text
            // box in column 1.
            tlpApps.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpApps.Controls.Add(lCustomMatch, 0, tlpApps.RowCount - 1);
            tlpApps.Controls.Add(tCustomMatch, 1, tlpApps.RowCount - 1);
            // Selecting the first entry fires CbFilterOnSelectedIndexChanged, which sets the view
            // filter to match.
            cbFilter.SelectedIndex = 0;
        }

        private void AppCheckboxCheckedChanged(object sender, EventArgs e)
        {
            // Keeps _searchFilters in step with the application checkboxes. A checkbox without a
            // Tag is ignored, and unchecking removes one matching entry.
            var checkBox = (CheckBox)sender;
            if (checkBox.Tag == null)
            {
                return;
            }

            var filter = (FilterDescription)checkBox.Tag;
            if (checkBox.Checked)
            {
                _searchFilters.Add(filter);
            }
            else
            {
                _searchFilters.Remove(filter);
            }
            CheckStartButtonState();
        }

        private string GetString(string path)
        {
            // All strings come from one resource subtree. For example, path 'Columns/File' reads
            // the key App/Strings/SearchForEdbsWizard/Columns/File.
            string key = string.Format("App/Strings/SearchForEdbsWizard/{0}", path);
            return UI.Common.ProductManager.ReadResource(key);
        }
        #endregion

        #region Load and save methods

        #region IsUserAdmin methods
        /// <summary>
        /// Returns value which indicates that current use is administrator
        /// </summary>
        private bool IsUserAdmin()
        {
            try
            {
                // Any failure to read the current Windows identity counts as not administrator.
                return (new WindowsPrincipal(WindowsIdentity.GetCurrent()))
                    .IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region loading methods
        private void LoadDrives()
        {
            // Adds each ready drive to lvDrives and records the volume name of every drive in
            // _volumes. If GetDrives fails with an I/O or access error, the error is logged and
            // nothing is loaded. When loadSelectedDrives was set, ready drives whose volume is in
            // the saved list are pre-checked. Finally the first item is selected if none is.
            var drives = new List<DriveInfo>();
            try
            {
                drives.AddRange(DriveInfo.GetDrives());
            }
            catch (IOException ex)
            {
                Log(LogType.FILE, "LoadDrives failed with IOException. " + ex.Message);
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log(LogType.FILE, "LoadDrives failed with UnauthorizedAccessException. " + ex.Message);
                return;
            }

            foreach (DriveInfo drive in drives)
            {
                if (drive.IsReady)
                {
                    // AddLocationToList returns the existing item when a DriveInfo with the same
                    // name is already listed, so a second load does not duplicate a drive.
                    var item = AddLocationToList(drive.Name, drive, SearchLocationType.Drive);

                    string volume = Win32.GetVolumeNameFromPath(drive.Name);
                    if (!string.IsNullOrEmpty(volume))
                    {
                        if (!_volumes.Contains(volume))
                            _volumes.Add(volume);
                        if (_needLoadSelectedDrives && _selectedDrivesList.Contains(volume))
                        {
                            item.Checked = true;
                        }
                    }
                }
                else
                {
                    // Drives that are not ready are still recorded, so LoadUnmountedDrives does
                    // not list their volumes as unmounted.
                    string volume = Win32.GetVolumeNameFromPath(drive.Name);
                    if (!string.IsNullOrEmpty(volume) && !_volumes.Contains(volume))
                        _volumes.Add(volume);
                }
            }
            if (lvDrives.Items.Count > 0 && lvDrives.SelectedItems.Count == 0)
                lvDrives.Items[0].Selected = true;
        }

        private void LoadUnmountedDrives()
        {
            // Lists volumes that have no drive entry as 'unmounted' items, and only when
            // ZlpIOHelper.FileExists finds mhdll.dll. The Tag keeps the raw volume name, and users
            // who are not administrators see the NeedsAdmin icon.
            if (!ZlpIOHelper.FileExists("mhdll.dll"))
            {
                return;
            }
            bool isUserAdmin = IsUserAdmin();
            // Numbers the added items from 1 in the order Win32.GetVolumesList returns them.
            int i = 1;
            foreach (string volume in Win32.GetVolumesList())
            {
                if (!_volumes.Contains(volume))
                {
                    bool contains = false;

                    // Also skips volumes already listed as unmounted items, compared
                    // case-insensitively, so loading again does not duplicate them.
                    foreach (SearchListViewItem item in lvDrives.Items)
                    {
                        var tag = item.Tag as string;

                        if (tag != null && String.Equals(tag, volume, StringComparison.OrdinalIgnoreCase))
                        {
                            contains = true;
                            break;
                        }
                    }

                    if (!contains)
                    {
                        int imageIndex = 0;
                        if (!isUserAdmin)
                            imageIndex = (int)DriveIcons.NeedsAdmin;

                        // The display strips the '\\?\' prefix and the trailing backslash. For
                        // example, volume '\\?\Volume{x}\' with i = 2 shows as the UnmountedDisk
                        // text, then '2 (Volume{x})'.
                        string volumePath = volume.Replace(@"\\?\", "").TrimEnd('\\');
                        string volumeDisplay = string.Format("{0} {1} ({2})", GetString("UnmountedDisk"), i, volumePath);
                        var item = new SearchListViewItem(volumeDisplay, imageIndex)
                                       {Type = SearchLocationType.UnmountedDrive, Tag = volume};
                        if (_needLoadSelectedDrives && _selectedDrivesList.Contains(volume))
                        {
                            item.Checked = true;
                        }
                        lvDrives.Items.Add(item);
                        // i grows only when an item is added, so the numbering has no gaps.
                        ++i;
                    }
                }
            }
        }

        private void RemoveUnmountedDrives()
        {
            // Removes every UnmountedDrive item, checked or not. Items are collected first and
            // removed in a second loop, not during the foreach over Items.
            var forRemove = new List<SearchListViewItem>();
            foreach (SearchListViewItem item in lvDrives.Items)
            {
                if (item.Type == SearchLocationType.UnmountedDrive)
                {
                    forRemove.Add(item);
                }
            }

            foreach (var item in forRemove)
            {
                lvDrives.Items.Remove(item);
            }
        }

        private void LoadSavedDirectories()
        {
            // Adds persisted folders, skipping any that match a listed folder or drive root. A
            // folder that fails to add is logged and the rest still load.
            foreach (string path in GetSavedDirectories())
            {
                if (IsDirectoryInList(path))
                    continue;
                try
                {
                    AddLocationToList(path, path, SearchLocationType.Folder);
                }
                catch (Exception ex)
                {
                    Log(LogType.FILE, "LoadSavedDirectories Error: " + ex.Message + " " + ex.StackTrace);
                }
            }
        }


        #region Form load
        private void SearchEdbForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The order matters. The saved selection is read before LoadDrives so drives can
                // be pre-checked. _volumes is rebuilt by LoadDrives before LoadUnmountedDrives
                // reads it. Folders come last so IsDirectoryInList can compare them with the drive
                // roots.
                lvDrives.Items.Clear();

                if (_needLoadSelectedDrives)
                    LoadSelectedDrives();

                _volumes.Clear();
                LoadDrives();
                if (cbIncludeUnmounted.Checked)
                {
                    LoadUnmountedDrives();
                }
                LoadSavedDirectories();

                if (_needLoadSelectedDrives)
                {
                    // Checking the box here fires CbIncludeUnmountedOnCheckedChanged, which loads
                    // unmounted volumes now that the saved list is present. If the box was already
                    // checked, they were loaded above.
                    cbIncludeUnmounted.Checked = true;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SearchEdbForm_Load Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Only a DriveInfo tag with the same name, ignoring case, is treated as already present.
        /// Folder and volume strings are not deduplicated here; callers use IsDirectoryInList for
        /// that. For a new location it asks the shell for the small icon and display name, then
        /// appends the icon to _imageList. Folders are labelled with their full path, drives with
        /// the shell display name.
        /// </summary>
        SearchListViewItem AddLocationToList(string path, object tag, SearchLocationType type)
        {

            #region try to find already existing location
            foreach (SearchListViewItem item in lvDrives.Items)
            {
                if (item.Tag != null)
                {
                    var drive = item.Tag as DriveInfo;
                    if (drive != null && string.Equals(drive.Name, path, StringComparison.OrdinalIgnoreCase))
                    {
                        //location with specified path already exists
                        return item;
                    }
                }
            }
            #endregion

            #region add unique location to list
            var fileInfo = new SHFILEINFO();
            Win32.SHGetFileInfo(path, 0, ref fileInfo,
                (uint)Marshal.SizeOf(fileInfo), SHGetFileInfoFlags.Icon | SHGetFileInfoFlags.DisplayName | SHGetFileInfoFlags.SmallIcon);


            // The icon is cloned before DestroyIcon releases the native handle. Icon.FromHandle
            // does not take ownership of that handle, so the handle is released here after the
            // clone.
            Icon icon = Icon.FromHandle(fileInfo.hIcon).Clone() as Icon;
            NativeMethods.DestroyIcon(fileInfo.hIcon);

            _imageList.Images.Add(icon.ToBitmap());

            string itemText = fileInfo.szDisplayName;
            if (type == SearchLocationType.Folder)
            {
                itemText = path;
            }
            // The image index is the bitmap just appended, which is the last one in _imageList.
            var listViewItem = new SearchListViewItem(itemText, _imageList.Images.Count - 1) { Type = type, Tag = tag };
            lvDrives.Items.Add(listViewItem);
            return listViewItem;
            #endregion
        }
        #endregion

        #region event handlers

        private void lvDrives_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Checking or unchecking any location re-evaluates Start.
            CheckStartButtonState();
        }

        /// <summary>
        /// Returns value which indicates that some drive is checked
        /// </summary>
        bool HasCheckedLocation()
        {
            // True as soon as any location item is checked.
            foreach (ListViewItem item in lvDrives.Items)
            {
                if (item != null && item.Checked) { return true; }
            }
            return false;
        }

        /// <summary>
        /// The same button starts and cancels a search: while IsSearching it cancels and returns.
        /// Otherwise it sorts checked items by Type into drives, unmounted volumes and folders. If
        /// any unmounted volume is included and the user is not an administrator, the admin prompt
        /// runs and no search starts. Before starting it relabels the button as cancel and disables
        /// the application checkboxes, which FileSearcherOnSearchCompleted re-enables.
        /// </summary>
        private void bStartSearch_Click(object sender, EventArgs e)
        {
            try
            {
                if (_fileSearcher.IsSearching)
                {
                    _fileSearcher.CancelSearch();
                    return;
                }

                if (!HasCheckedLocation())
                {
                    return;
                }

                var drives = new List<DriveInfo>();
                var unmounted = new List<string>();
                var folders = new List<string>();
                foreach (SearchListViewItem item in lvDrives.Items)
                {
                    if (item.Checked && item.Tag != null)
                    {
                        if (item.Type == SearchLocationType.Drive)
                            drives.Add((DriveInfo)item.Tag);
                        else if (item.Type == SearchLocationType.UnmountedDrive)
                            unmounted.Add((string)item.Tag);
                        else if (item.Type == SearchLocationType.Folder)
                            folders.Add((string)item.Tag);
                    }
                }

                #region search
                if (drives.Count > 0 || unmounted.Count > 0 || folders.Count > 0)
                {
                    // ShowAdminRoleDialog returns false for administrators and on its own error,
                    // so in those cases the search goes ahead.
                    if (unmounted.Count > 0 && ShowAdminRoleDialog())
                    {
                        return;
                    }

                    bStartSearch.Text = GetString("CancelSearchButton");
                    tlpApps.Enabled = false;
                    _fileSearcher.StartSearch(drives, unmounted, folders, _searchFilters);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "bNext_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a prompt from a label and two buttons, No then Yes, with Yes as the default. When
        /// ReturnValue is 2, the checked locations are saved, NeedAdminRights is set and the form
        /// closes. For a non-administrator it returns true whatever the answer, so the search does
        /// not start.
        /// </summary>
        bool ShowAdminRoleDialog()
        {
            try
            {
                if (IsUserAdmin())
                    return false;
                var settings = new UserForm();
                string title = string.Format("{0}", GetString("RestartApplicationMsgCaption"));
                settings.Controls = new List<Control>
                {
                    new Control
                    {
                        Type = ControlType.Label, 
                        Text = GetString("RequestAdminRole")
                    },
                    new Control
                    {
                        Type = ControlType.Button, 
                        Text = Resources.Buttons.No,
                        DefaultButton = false
                    },
                    new Control
                    {
                        Type = ControlType.Button, 
                        Text = Resources.Buttons.Yes, 
                        DefaultButton = true
                    },
                };
                var dlg = new UGYesNoForm(settings, Icon, title, SystemIcons.Question, false, "") { AutoScaleMode = AutoScaleMode.Font };
                dlg.ShowDialog(this);
                if (dlg.ReturnValue == 2)
                {
                    SaveSelectedDrives();
                    NeedAdminRights = true;
                    Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "ShowAdminRoleDialog Error: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        private void SaveSelectedDrives()
        {
            try
            {
                // Turns checked items into names. A drive goes through
                // Win32.GetVolumeNameFromPath, and a string Tag is used as is. Items that yield an
                // empty name are skipped. Nothing is saved when no item is checked, so an earlier
                // saved list stays in place.
                if (lvDrives.CheckedItems.Count > 0)
                {
                    var volumes = new List<string>();
                    foreach (ListViewItem item in lvDrives.CheckedItems)
                    {
                        if (item.Tag != null)
                        {
                            string volume = String.Empty;
                            if (item.Tag.GetType() == typeof(DriveInfo))
                            {
                                volume = Win32.GetVolumeNameFromPath(((DriveInfo)item.Tag).Name);
                            }
                            else if (item.Tag.GetType() == typeof(string))
                            {
                                volume = (string)item.Tag;
                            }

                            if (!String.IsNullOrEmpty(volume))
                            {
                                volumes.Add(volume);
                            }
                        }
                    }
                    XmlManager.SaveSelectedDrives(volumes);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SaveSelectedDrives Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void LoadSelectedDrives()
        {
            try
            {
                // A failure leaves _selectedDrivesList as it was, which is empty on a first load,
                // so no drive is pre-checked.
                _selectedDrivesList = XmlManager.GetSavedDrives();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "LoadSelectedDrives Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bAddFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // A picked folder that no listed folder or drive root already covers is stored as
                // ProductManager.LastAddedDirectory, added to the list and persisted. Duplicates
                // are ignored without a message.
                string path = ShowAddFolderDialog();
                if (!string.IsNullOrEmpty(path))
                {
                    if (!IsDirectoryInList(path))
                    {
                        ProductManager.LastAddedDirectory = path;
                        AddLocationToList(path, path, SearchLocationType.Folder);
                        SaveAddedDirectory(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "bAddFolder_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
            
        }

        private string ShowAddFolderDialog()
        {
            // Opens the folder browser at the My Computer location with the root mask text from
            // resources. The caller treats a null or empty result as cancelled.
            var folderBrowser = new UGFolderBrowser();
            string description = Resources.FolderBrowser.SelectFolder;
            string rootPathMask = UI.Common.ProductManager.ReadResource("App/Strings/OpenFileDialog/AddFolderSearchText");
            string path = folderBrowser.SelectFolder(
                description, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer), Handle,
                rootPathMask, UGController.PstEncodings.None, false);

            return path;
        }

        private void SaveAddedDirectory(string path)
        {
            // Persists the path only if no saved path resolves to the same full path, ignoring
            // case. Saved entries that cannot be parsed are skipped rather than stopping the
            // check.
            try
            {
                var di1 = new DirectoryInfo(path);

                List<string> paths = XmlManager.GetSavedDirectories();
                foreach (string savePath in paths)
                {
                    try
                    {
                        var di2 = new DirectoryInfo(savePath);
                        if (CompareDirectoryInfo(di1, di2))
                        {
                            return;
                        }
                    }
                    catch
                    {
                    }
                }

                XmlManager.SaveAddedDirectory(path);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SaveAddedDirectory Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        List<string> GetSavedDirectories()
        {
            // Returns an empty list instead of throwing when the saved directories cannot be read.
            var paths = new List<string>();
            try
            {
                paths = XmlManager.GetSavedDirectories();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "GetSavedDirectories Error: " + ex.Message + " " + ex.StackTrace);
            }
            return paths;
        }

        private void RemoveSavedDir(string path)
        {
            try
            {
                // Only the persisted entry is removed; the caller removes the list item.
                XmlManager.RemoveSavedDir(path);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "RemoveSavedDir Error: " + ex.Message + " " + ex.StackTrace);
            }

        }

        private bool IsDirectoryInList(string path)
        {
            // True when the path equals a listed folder or a listed drive root after full-path
            // normalisation. For example, 'D:\' matches a drive item named 'D:\'. Unmounted items
            // are not compared. An error is logged and yields false.
            try
            {
                var di1 = new DirectoryInfo(path);
                foreach (SearchListViewItem item in lvDrives.Items)
                {
                    if (item.Type == SearchLocationType.Folder)
                    {
                        var di2 = new DirectoryInfo((string)item.Tag);
                        if (CompareDirectoryInfo(di2, di1))
                            return true;
                    }
                    else if (item.Type == SearchLocationType.Drive)
                    {
                        if (CompareDirectoryInfo((DriveInfo)item.Tag, di1))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "IsDirectoryInList Error: " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath and compares them with current-culture
        /// ignore case. Any exception counts as no match.
        /// </summary>
        private bool CompareDirectoryInfo(DirectoryInfo di1, DirectoryInfo di2)
        {
            try
            {
                var path1 = Path.GetFullPath(di1.FullName);
                var path2 = Path.GetFullPath(di2.FullName);
                if (path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Same comparison, using the drive's root name as the first path.
        /// </summary>
        private bool CompareDirectoryInfo(DriveInfo di1, DirectoryInfo di2)
        {
            try
            {
                var path1 = Path.GetFullPath(di1.Name);
                var path2 = Path.GetFullPath(di2.FullName);
                if (path1.Equals(path2, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        private void removeItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Only folder items in the selection are deleted, and each is also removed from
                // the saved list. Drives and unmounted volumes stay.
                foreach (SearchListViewItem item in lvDrives.SelectedItems)
                {
                    if (item.Type == SearchLocationType.Folder)
                    {
                        RemoveSavedDir((string)item.Tag);
                        item.Remove();
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "removeItemToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void lvDrives_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // A right-click on the focused item shows the menu only if one of its entries
                // applies. Delete needs every selected item to be a folder; Copy volume needs
                // exactly one selected unmounted item.
                if (e.Button == MouseButtons.Right)
                {
                    if (lvDrives.FocusedItem.Bounds.Contains(e.Location))
                    {
                        removeItemToolStripMenuItem.Available = CanRemove();
                        copyVolumeToolStripMenuItem.Available = CanCopyVolume();
                        if (removeItemToolStripMenuItem.Available || copyVolumeToolStripMenuItem.Available)
                            ListViewContextMenu.Show(Cursor.Position);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "MouseClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        bool CanRemove()
        {
            // Allows Delete only for a non-empty selection made entirely of folders.
            if (lvDrives.SelectedIndices.Count == 0)
                return false;
            foreach (SearchListViewItem item in lvDrives.SelectedItems)
            {
                if (item.Type != SearchLocationType.Folder)
                    return false;
            }
            return true;
        }

        bool CanCopyVolume()
        {
            // Allows Copy volume only for exactly one selected item of type UnmountedDrive.
            if (lvDrives.SelectedIndices.Count != 1 ||
                ((SearchListViewItem)lvDrives.SelectedItems[0]).Type != SearchLocationType.UnmountedDrive)
                return false;

            return true;
        }

        private void copyVolumeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Copies the raw volume name stored in the Tag, not the numbered display text.
                if (lvDrives.SelectedIndices.Count == 1)
                {
                    var item = (SearchListViewItem)lvDrives.SelectedItems[0];
                    if (item.Type == SearchLocationType.UnmountedDrive && item.Tag is string)
                        Clipboard.SetText((string)item.Tag);
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "copyVolumeToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void BringToFrontDialog()
        {
            // Brings the dialog forward only while it is shown.
            if (Visible)
                BringToFront();
        }

        private void lvDrives_Resize(object sender, EventArgs e)
        {
            try
            {
                SetDrivesColumnWidth();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "lvDrives_Resize Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void SetDrivesColumnWidth()
        {
            try
            {
                // The column width is the list width minus two vertical scrollbar widths. For
                // example, a width of 591 with a 17-pixel scrollbar gives 557.
                lvDrives.Columns[0].Width = lvDrives.Width - 2 * SystemInformation.VerticalScrollBarWidth;
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SetDrivesColumnWidth Error: " + ex.Message + " " + ex.StackTrace);
            }
        }


        private void SetIncludeLableMaxWidth()
        {
            try
            {
                // Fits the checkbox text to its tlpMain column: subtracts the glyph width and
                // horizontal margins from the column width, turns AutoSize off and measures the
                // word-wrapped text. The height is the measured height plus one font height. For
                // example, a 200-pixel column with a 13-pixel glyph and margins of 20 and 8 leaves
                // 159 pixels.
                int col = tlpMain.GetColumn(cbIncludeUnmounted);
                int cw = tlpMain.GetColumnWidths()[col];
                using (Graphics g = cbIncludeUnmounted.CreateGraphics())
                {
                    cw -= CheckBoxRenderer.GetGlyphSize(g, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal).Width;
                }
                cw -= cbIncludeUnmounted.Margin.Left + cbIncludeUnmounted.Margin.Right;
                cbIncludeUnmounted.AutoSize = false;
                var sizeBounds = new Size(cw, int.MaxValue);
                var size = TextRenderer.MeasureText(cbIncludeUnmounted.Text, cbIncludeUnmounted.Font, sizeBounds, TextFormatFlags.WordBreak);
                cbIncludeUnmounted.Size = new Size(cw, size.Height + cbIncludeUnmounted.Font.Height);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "SetIncludeLableMaxWidth Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void lvFoundFiles_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    if (lvFoundFiles.FocusedItem.Bounds.Contains(e.Location))
                    {
                        // 'Open file location' is shown only for Folder-type items. 'Open with
                        // logs' is shown only when the controller has log types and accepts the
                        // item's name.
                        openFileLocationToolStripMenuItem.Available =
                            ((FoundListViewItem)lvFoundFiles.FocusedItem).Type == FileSearcher.FoundItemType.Folder;

                        string fileName = GetFileNameFromListViewItem(lvFoundFiles.FocusedItem);
                        openWithLogsToolStripMenuItem.Available =
                            UGController.LogsTypesList.Count > 0 && UGController.CanHaveLogsFiles(fileName);

                        FoundedFilesContextMenu.Show(Cursor.Position);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "lvFoundFiles_MouseClick Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void openFileLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens Explorer on the folder that contains the focused item, quoting the path so
                // spaces survive. Unmount-type items are ignored silently; a missing focused item
                // is logged.
                var item = (FoundListViewItem)lvFoundFiles.FocusedItem;
                if (item != null && item.Type == FileSearcher.FoundItemType.Unmount)
                    return;
                if (item == null)
                {
                    Log(LogType.FILE, "Open file location error: no focused items.");
                    return;
                }

                string directory = Path.GetDirectoryName(item.FullPath);
                System.Diagnostics.Process.Start("explorer.exe", "\"" + directory + "\"");
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "openFileLocationToolStripMenuItem_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void lvFoundFiles_VisibleItemsCollectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Re-evaluates Open whenever the list raises its visible-items change.
                CheckOpenButtonState();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "lvFoundFiles_VisibleItemsCollectionChanged error: " + ex.Message + " " +
                                  ex.StackTrace);
            }
        }

        private void openFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                OpenSelectedFile();
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "openFileToolStripMenuItem_Click error: " + ex.Message + " " +
                                  ex.StackTrace);
            }
        }

        private void openWithLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Same as Open, but asks for a logs folder first.
                OpenSelectedFile(true);
            }
            catch (Exception ex)
            {
                Log(LogType.FILE, "openWithLogsToolStripMenuItem_Click error: " + ex.Message + " " +
                                  ex.StackTrace);
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for the designer components; the two context menus are created in it.
        /// </summary>
        private IContainer components;
        private Label lSelectSource;
        private SearchListView lvDrives;
        private Button bStartSearch;
        private ColumnHeader driveHeader;
        private Button bAddFolder;
        private ContextMenuStrip ListViewContextMenu;
        private ToolStripMenuItem removeItemToolStripMenuItem;
        private ToolStripMenuItem copyVolumeToolStripMenuItem;
        private TableLayoutPanel tlpMain;
        private Label lFileTypes;
        private TableLayoutPanel tlpApps;
        private Label lCustomMatch;
        private TableLayoutPanel tlpFooter;
        private Label lStatus;
        private Button bOpenFile;
        private Button bExit;
        private Label lFoundFiles;
        private TableLayoutPanel tlpFilter;
        private Label lFilter;
        private ToolTipComboBox cbFilter;
        private ProgressBar pbSearchProgress;
        private FileSearchListView lvFoundFiles;
        private ColumnHeader columnFile;
        private ColumnHeader columnSize;
        private ColumnHeader columnDateCreated;
        private ColumnHeader columnDateModified;
        private ColumnHeader columnType;
        private CheckBox cbIncludeUnmounted;
        private ContextMenuStrip FoundedFilesContextMenu;
        private ToolStripMenuItem openFileLocationToolStripMenuItem;
        private ToolStripMenuItem openFileToolStripMenuItem;
        private ToolStripMenuItem openWithLogsToolStripMenuItem;
        private TableLayoutPanel tlpIncludeUnmounted;
        private CueTextBox tCustomMatch;

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the context menus created in it, before the base
            // form is disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: tlpMain has 3 columns and 7 rows, and row 4 with the found-files list
        /// takes the spare height. InitializeFilter replaces cbFilter's placeholder items and
        /// rebuilds tlpApps' rows. bStartSearch is the AcceptButton, and bExit, whose DialogResult
        /// is Cancel, is the CancelButton, so Enter and Escape go to them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            lSelectSource = new Label();
            bStartSearch = new Button();
            bAddFolder = new Button();
            ListViewContextMenu = new ContextMenuStrip(components);
            removeItemToolStripMenuItem = new ToolStripMenuItem();
            copyVolumeToolStripMenuItem = new ToolStripMenuItem();
            tlpMain = new TableLayoutPanel();
            lFileTypes = new Label();
            tlpApps = new TableLayoutPanel();
            lCustomMatch = new Label();
            tlpFilter = new TableLayoutPanel();
            lFilter = new Label();
            tlpIncludeUnmounted = new TableLayoutPanel();
            cbIncludeUnmounted = new CheckBox();
            lFoundFiles = new Label();
            pbSearchProgress = new ProgressBar();
            tlpFooter = new TableLayoutPanel();
            bExit = new Button();
            bOpenFile = new Button();
            lStatus = new Label();
            FoundedFilesContextMenu = new ContextMenuStrip(components);
            openFileToolStripMenuItem = new ToolStripMenuItem();
            openWithLogsToolStripMenuItem = new ToolStripMenuItem();
            openFileLocationToolStripMenuItem = new ToolStripMenuItem();
            lvFoundFiles = new FileSearchListView();
            columnFile = new ColumnHeader();
            columnSize = new ColumnHeader();
            columnDateCreated = new ColumnHeader();
            columnDateModified = new ColumnHeader();
            columnType = new ColumnHeader();
            lvDrives = new SearchListView();
            driveHeader = new ColumnHeader();
            tCustomMatch = new CueTextBox();
            cbFilter = new ToolTipComboBox();
            ListViewContextMenu.SuspendLayout();
            tlpMain.SuspendLayout();
            tlpApps.SuspendLayout();
            tlpFilter.SuspendLayout();
            tlpIncludeUnmounted.SuspendLayout();
            tlpFooter.SuspendLayout();
            FoundedFilesContextMenu.SuspendLayout();
            SuspendLayout();
            // 
            // lSelectSource
            // 
            lSelectSource.AutoSize = true;
            lSelectSource.Font = new Font("Microsoft Sans Serif", 8.25f);
            lSelectSource.Location = new Point(3, 0);
            lSelectSource.Name = "lSelectSource";
            lSelectSource.Size = new Size(75, 13);
            lSelectSource.TabIndex = 1;
            lSelectSource.Text = "Select source:";
            // 
            // bStartSearch
            // 
            bStartSearch.AutoSize = true;
            bStartSearch.Enabled = false;
            bStartSearch.Location = new Point(514, 3);
            bStartSearch.Margin = new Padding(3, 3, 10, 3);
            bStartSearch.Name = "bStartSearch";
            bStartSearch.Size = new Size(170, 23);
            bStartSearch.TabIndex = 16;
            bStartSearch.Text = "&Start search";
            bStartSearch.UseVisualStyleBackColor = true;
            bStartSearch.Click += bStartSearch_Click;
            // 
            // bAddFolder
            // 
            bAddFolder.AutoSize = true;
            bAddFolder.Location = new Point(3, 147);
            bAddFolder.Name = "bAddFolder";
            bAddFolder.Size = new Size(133, 23);
            bAddFolder.TabIndex = 8;
            bAddFolder.Text = "&Add location to search";
            bAddFolder.UseVisualStyleBackColor = true;
            bAddFolder.Click += bAddFolder_Click;
            // 
            // ListViewContextMenu
            // 
            ListViewContextMenu.Items.AddRange(new ToolStripItem[] { removeItemToolStripMenuItem, copyVolumeToolStripMenuItem });
            ListViewContextMenu.Name = "InjectionContextMenu";
            ListViewContextMenu.Size = new Size(146, 48);
            // 
            // removeItemToolStripMenuItem
            // 
            removeItemToolStripMenuItem.Name = "removeItemToolStripMenuItem";
            removeItemToolStripMenuItem.Size = new Size(145, 22);
            removeItemToolStripMenuItem.Text = "Delete";
            removeItemToolStripMenuItem.Click += removeItemToolStripMenuItem_Click;
            // 
            // copyVolumeToolStripMenuItem
            // 
            copyVolumeToolStripMenuItem.Name = "copyVolumeToolStripMenuItem";
            copyVolumeToolStripMenuItem.Size = new Size(145, 22);
            copyVolumeToolStripMenuItem.Text = "Copy volume";
            copyVolumeToolStripMenuItem.Click += copyVolumeToolStripMenuItem_Click;
            // 
            // tlpMain
            // 
            tlpMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpMain.ColumnCount = 3;
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpMain.ColumnStyles.Add(new ColumnStyle());
            tlpMain.Controls.Add(lvFoundFiles, 0, 4);
            tlpMain.Controls.Add(lSelectSource, 0, 0);
            tlpMain.Controls.Add(lvDrives, 0, 1);
            tlpMain.Controls.Add(bAddFolder, 0, 2);
            tlpMain.Controls.Add(lFileTypes, 2, 0);
            tlpMain.Controls.Add(tlpApps, 2, 1);
            tlpMain.Controls.Add(tlpFilter, 1, 3);
            tlpMain.Controls.Add(tlpIncludeUnmounted, 1, 2);
            tlpMain.Controls.Add(lFoundFiles, 0, 3);
            tlpMain.Controls.Add(pbSearchProgress, 0, 5);
            tlpMain.Controls.Add(tlpFooter, 0, 6);
            tlpMain.Location = new Point(3, 7);
            tlpMain.Name = "tlpMain";
            tlpMain.RowCount = 7;
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.RowStyles.Add(new RowStyle());
            tlpMain.Size = new Size(796, 451);
            tlpMain.TabIndex = 0;
            // 
            // lFileTypes
            // 
            lFileTypes.AutoSize = true;
            lFileTypes.Font = new Font("Microsoft Sans Serif", 8.25f);
            lFileTypes.Location = new Point(600, 0);
            lFileTypes.Name = "lFileTypes";
            lFileTypes.Size = new Size(119, 13);
            lFileTypes.TabIndex = 5;
            lFileTypes.Text = "File types by application";
            // 
            // tlpApps
            // 
            tlpApps.AutoSize = true;
            tlpApps.ColumnCount = 1;
            tlpApps.ColumnStyles.Add(new ColumnStyle());
            tlpApps.Controls.Add(tCustomMatch, 0, 1);
            tlpApps.Controls.Add(lCustomMatch, 0, 1);
            tlpApps.Dock = DockStyle.Fill;
            tlpApps.Location = new Point(600, 16);
            tlpApps.Margin = new Padding(3, 3, 0, 3);
            tlpApps.Name = "tlpApps";
            tlpApps.RowCount = 2;
            tlpApps.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpApps.RowStyles.Add(new RowStyle(SizeType.Absolute, 22f));
            tlpApps.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tlpApps.Size = new Size(196, 125);
            tlpApps.TabIndex = 6;
            // 
            // lCustomMatch
            // 
            lCustomMatch.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lCustomMatch.AutoSize = true;
            lCustomMatch.Font = new Font("Microsoft Sans Serif", 8.25f);
            lCustomMatch.Location = new Point(0, 89);
            lCustomMatch.Margin = new Padding(0, 0, 0, 3);
            lCustomMatch.MaximumSize = new Size(0, 60);
            lCustomMatch.Name = "lCustomMatch";
            lCustomMatch.Size = new Size(77, 13);
            lCustomMatch.TabIndex = 6;
            lCustomMatch.Text = "Custom match:";
            // 
            // tlpFilter
            // 
            tlpFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tlpFilter.ColumnCount = 2;
            tlpMain.SetColumnSpan(tlpFilter, 2);
            tlpFilter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpFilter.ColumnStyles.Add(new ColumnStyle());
            tlpFilter.Controls.Add(lFilter, 0, 0);
            tlpFilter.Controls.Add(cbFilter, 1, 0);
            tlpFilter.Location = new Point(139, 173);
            tlpFilter.Margin = new Padding(0);
            tlpFilter.Name = "tlpFilter";
            tlpFilter.RowCount = 1;
            tlpFilter.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpFilter.Size = new Size(657, 28);
            tlpFilter.TabIndex = 9;
            // 
            // lFilter
            // 
            lFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lFilter.AutoSize = true;
            lFilter.Location = new Point(423, 6);
            lFilter.Margin = new Padding(3, 6, 3, 0);
            lFilter.Name = "lFilter";
            lFilter.Size = new Size(32, 13);
            lFilter.TabIndex = 12;
            lFilter.Text = "Filter:";
            // 
            // tlpIncludeUnmounted
            // 
            tlpIncludeUnmounted.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tlpIncludeUnmounted.ColumnCount = 1;
            tlpMain.SetColumnSpan(tlpIncludeUnmounted, 2);
            tlpIncludeUnmounted.ColumnStyles.Add(new ColumnStyle());
            tlpIncludeUnmounted.Controls.Add(cbIncludeUnmounted, 0, 0);
            tlpIncludeUnmounted.Location = new Point(142, 147);
            tlpIncludeUnmounted.Margin = new Padding(3, 3, 0, 3);
            tlpIncludeUnmounted.Name = "tlpIncludeUnmounted";
            tlpIncludeUnmounted.RowCount = 1;
            tlpIncludeUnmounted.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlpIncludeUnmounted.Size = new Size(654, 23);
            tlpIncludeUnmounted.TabIndex = 13;
            // 
            // cbIncludeUnmounted
            // 
            cbIncludeUnmounted.AutoSize = true;
            cbIncludeUnmounted.Location = new Point(20, 3);
            cbIncludeUnmounted.Margin = new Padding(20, 3, 8, 3);
            cbIncludeUnmounted.Name = "cbIncludeUnmounted";
            cbIncludeUnmounted.Size = new Size(80, 17);
            cbIncludeUnmounted.TabIndex = 12;
            cbIncludeUnmounted.Text = "checkBox1";
            cbIncludeUnmounted.UseVisualStyleBackColor = true;
            // 
            // lFoundFiles
            // 
            lFoundFiles.AutoSize = true;
            lFoundFiles.Location = new Point(3, 179);
            lFoundFiles.Margin = new Padding(3, 6, 3, 0);
            lFoundFiles.Name = "lFoundFiles";
            lFoundFiles.Size = new Size(61, 13);
            lFoundFiles.TabIndex = 10;
            lFoundFiles.Text = "Found files:";
            // 
            // pbSearchProgress
            // 
            pbSearchProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpMain.SetColumnSpan(pbSearchProgress, 3);
            pbSearchProgress.Location = new Point(3, 392);
            pbSearchProgress.Margin = new Padding(3, 3, 8, 3);
            pbSearchProgress.Name = "pbSearchProgress";
            pbSearchProgress.Size = new Size(785, 18);
            pbSearchProgress.TabIndex = 10;
            // 
            // tlpFooter
            // 
            tlpFooter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpFooter.ColumnCount = 5;
            tlpMain.SetColumnSpan(tlpFooter, 3);
            tlpFooter.ColumnStyles.Add(new ColumnStyle());
            tlpFooter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpFooter.ColumnStyles.Add(new ColumnStyle());
            tlpFooter.ColumnStyles.Add(new ColumnStyle());
            tlpFooter.ColumnStyles.Add(new ColumnStyle());
            tlpFooter.Controls.Add(bStartSearch, 3, 0);
            tlpFooter.Controls.Add(bExit, 4, 0);
            tlpFooter.Controls.Add(bOpenFile, 0, 0);
            tlpFooter.Controls.Add(lStatus, 1, 0);
            tlpFooter.Location = new Point(3, 416);
            tlpFooter.Name = "tlpFooter";
            tlpFooter.RowCount = 1;
            tlpFooter.RowStyles.Add(new RowStyle());
            tlpFooter.Size = new Size(790, 32);
            tlpFooter.TabIndex = 7;
            // 
            // bExit
            // 
            bExit.AutoSize = true;
            bExit.DialogResult = DialogResult.Cancel;
            bExit.Location = new Point(697, 3);
            bExit.Margin = new Padding(3, 3, 4, 3);
            bExit.Name = "bExit";
            bExit.Size = new Size(89, 23);
            bExit.TabIndex = 17;
            bExit.Text = "Exit";
            bExit.UseVisualStyleBackColor = true;
            // 
            // bOpenFile
            // 
            bOpenFile.AutoSize = true;
            bOpenFile.Location = new Point(3, 3);
            bOpenFile.Name = "bOpenFile";
            bOpenFile.Size = new Size(75, 23);
            bOpenFile.TabIndex = 14;
            bOpenFile.Text = "Open file";
            bOpenFile.UseVisualStyleBackColor = true;
            // 
            // lStatus
            // 
            lStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lStatus.AutoSize = true;
            lStatus.Location = new Point(84, 8);
            lStatus.Margin = new Padding(3, 0, 3, 11);
            lStatus.Name = "lStatus";
            lStatus.Size = new Size(104, 13);
            lStatus.TabIndex = 6;
            lStatus.Text = "Search in progress...";
            // 
            // FoundedFilesContextMenu
            // 
            FoundedFilesContextMenu.Items.AddRange(new ToolStripItem[] { openFileToolStripMenuItem, openWithLogsToolStripMenuItem, openFileLocationToolStripMenuItem });
            FoundedFilesContextMenu.Name = "FoundedFilesContextMenu";
            FoundedFilesContextMenu.Size = new Size(169, 70);
            // 
            // openFileToolStripMenuItem
            // 
            openFileToolStripMenuItem.Name = "openFileToolStripMenuItem";
            openFileToolStripMenuItem.Size = new Size(168, 22);
            openFileToolStripMenuItem.Text = "Open";
            openFileToolStripMenuItem.Click += openFileToolStripMenuItem_Click;
            // 
            // openWithLogsToolStripMenuItem
            // 
            openWithLogsToolStripMenuItem.Name = "openWithLogsToolStripMenuItem";
            openWithLogsToolStripMenuItem.Size = new Size(168, 22);
            openWithLogsToolStripMenuItem.Text = "Open with logs";
            openWithLogsToolStripMenuItem.Click += openWithLogsToolStripMenuItem_Click;
            // 
            // openFileLocationToolStripMenuItem
            // 
            openFileLocationToolStripMenuItem.Name = "openFileLocationToolStripMenuItem";
            openFileLocationToolStripMenuItem.Size = new Size(168, 22);
            openFileLocationToolStripMenuItem.Text = "Open file location";
            openFileLocationToolStripMenuItem.Click += openFileLocationToolStripMenuItem_Click;
            // 
            // lvFoundFiles
            // 
            lvFoundFiles.AllowColumnReorder = true;
            lvFoundFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvFoundFiles.Columns.AddRange(new ColumnHeader[] { columnFile, columnSize, columnDateCreated, columnDateModified, columnType });
            tlpMain.SetColumnSpan(lvFoundFiles, 3);
            lvFoundFiles.FullRowSelect = true;
            lvFoundFiles.HideSelection = false;
            lvFoundFiles.Location = new Point(3, 204);
            lvFoundFiles.Margin = new Padding(3, 3, 8, 3);
            lvFoundFiles.MultiSelect = false;
            lvFoundFiles.Name = "lvFoundFiles";
            lvFoundFiles.ShowItemToolTips = true;
            lvFoundFiles.Size = new Size(785, 182);
            lvFoundFiles.TabIndex = 11;
            lvFoundFiles.UseCompatibleStateImageBehavior = false;
            lvFoundFiles.View = View.Details;
            lvFoundFiles.MouseClick += lvFoundFiles_MouseClick;
            // 
            // columnFile
            // 
            columnFile.Text = "File";
            columnFile.Width = 250;
            // 
            // columnSize
            // 
            columnSize.Text = "Size";
            columnSize.Width = 70;
            // 
            // columnDateCreated
            // 
            columnDateCreated.Text = "Date created";
            columnDateCreated.Width = 135;
            // 
            // columnDateModified
            // 
            columnDateModified.Text = "Date modified";
            columnDateModified.Width = 135;
            // 
            // columnType
            // 
            columnType.Text = "Type";
            columnType.Width = 150;
            // 
            // lvDrives
            // 
            lvDrives.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvDrives.CheckBoxes = true;
            lvDrives.Columns.AddRange(new ColumnHeader[] { driveHeader });
            tlpMain.SetColumnSpan(lvDrives, 2);
            lvDrives.FullRowSelect = true;
            lvDrives.HeaderStyle = ColumnHeaderStyle.None;
            lvDrives.HideSelection = false;
            lvDrives.Location = new Point(3, 16);
            lvDrives.Name = "lvDrives";
            lvDrives.ShowItemToolTips = true;
            lvDrives.Size = new Size(591, 125);
            lvDrives.TabIndex = 2;
            lvDrives.UseCompatibleStateImageBehavior = false;
            lvDrives.View = View.Details;
            lvDrives.ItemChecked += lvDrives_ItemChecked;
            lvDrives.MouseClick += lvDrives_MouseClick;
            lvDrives.Resize += lvDrives_Resize;
            // 
            // driveHeader
            // 
            driveHeader.Text = "Drives";
            driveHeader.Width = 300;
            // 
            // tCustomMatch
            // 
            tCustomMatch.BorderStyle = BorderStyle.FixedSingle;
            tCustomMatch.Cue = "Example: *.edb;*.ost";
            tCustomMatch.Dock = DockStyle.Bottom;
            tCustomMatch.Location = new Point(0, 105);
            tCustomMatch.Margin = new Padding(0, 0, 8, 0);
            tCustomMatch.Name = "tCustomMatch";
            tCustomMatch.Size = new Size(188, 20);
            tCustomMatch.TabIndex = 8;
            // 
            // cbFilter
            // 
            cbFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cbFilter.DrawMode = DrawMode.OwnerDrawFixed;
            cbFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            cbFilter.FormattingEnabled = true;
            cbFilter.Items.AddRange(new object[] { "1", "2", "3" });
            cbFilter.Location = new Point(461, 3);
            cbFilter.Margin = new Padding(3, 3, 8, 3);
            cbFilter.Name = "cbFilter";
            cbFilter.Size = new Size(188, 21);
            cbFilter.TabIndex = 13;
            // 
            // SearchFilesForm
            // 
            AcceptButton = bStartSearch;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = bExit;
            ClientSize = new Size(801, 470);
            Controls.Add(tlpMain);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(800, 438);
            Name = "SearchFilesForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Search for EDBs. Select source";
            Load += SearchEdbForm_Load;
            ListViewContextMenu.ResumeLayout(false);
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            tlpApps.ResumeLayout(false);
            tlpApps.PerformLayout();
            tlpFilter.ResumeLayout(false);
            tlpFilter.PerformLayout();
            tlpIncludeUnmounted.ResumeLayout(false);
            tlpIncludeUnmounted.PerformLayout();
            tlpFooter.ResumeLayout(false);
            tlpFooter.PerformLayout();
            FoundedFilesContextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

    }
}
