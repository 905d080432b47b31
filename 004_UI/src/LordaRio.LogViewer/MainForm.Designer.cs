namespace LordaRio.LogViewer
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MainForm ) );
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.mFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mOpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.mDisplayMessages = new System.Windows.Forms.ToolStripMenuItem();
            this.mShowInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.mShowWarning = new System.Windows.Forms.ToolStripMenuItem();
            this.mShowError = new System.Windows.Forms.ToolStripMenuItem();
            this.mOptionsSeparatorDisplay = new System.Windows.Forms.ToolStripSeparator();
            this.mUpdateAutomatically = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbar = new System.Windows.Forms.ToolStrip();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.bClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.lFilter = new System.Windows.Forms.ToolStripLabel();
            this.tbFilter = new System.Windows.Forms.ToolStripTextBox();
            this.bFilter = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.lShowTypes = new System.Windows.Forms.ToolStripLabel();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.statusLabelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelPath = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelTotal = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelWarning = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelErrors = new System.Windows.Forms.ToolStripStatusLabel();
            this.lvLog = new System.Windows.Forms.ListView();
            this.colTime = new System.Windows.Forms.ColumnHeader();
            this.colProduct = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colMessage = new System.Windows.Forms.ColumnHeader();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lLoading = new System.Windows.Forms.Label();
            this.listContextMenu = new System.Windows.Forms.ContextMenuStrip( this.components );
            this.ctxMenuExport = new System.Windows.Forms.ToolStripMenuItem();
            this.listExportSaveDlg = new System.Windows.Forms.SaveFileDialog();
            this.mShowDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenuStrip.SuspendLayout();
            this.toolbar.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.listContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.mFile,
            this.mOptions} );
            this.mainMenuStrip.Location = new System.Drawing.Point( 0, 0 );
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.Size = new System.Drawing.Size( 934, 24 );
            this.mainMenuStrip.TabIndex = 0;
            this.mainMenuStrip.Text = "menuStrip1";
            // 
            // mFile
            // 
            this.mFile.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.mOpenFile,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem} );
            this.mFile.Name = "mFile";
            this.mFile.Size = new System.Drawing.Size( 37, 20 );
            this.mFile.Text = "File";
            // 
            // mOpenFile
            // 
            this.mOpenFile.Image = ( (System.Drawing.Image)( resources.GetObject( "mOpenFile.Image" ) ) );
            this.mOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mOpenFile.Name = "mOpenFile";
            this.mOpenFile.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O ) ) );
            this.mOpenFile.Size = new System.Drawing.Size( 155, 22 );
            this.mOpenFile.Text = "Open...";
            this.mOpenFile.Click += new System.EventHandler( this.mOpenFile_Click );
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size( 152, 6 );
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ( (System.Windows.Forms.Keys)( ( System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.X ) ) );
            this.exitToolStripMenuItem.Size = new System.Drawing.Size( 155, 22 );
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // mOptions
            // 
            this.mOptions.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.mDisplayMessages,
            this.mOptionsSeparatorDisplay,
            this.mUpdateAutomatically} );
            this.mOptions.Name = "mOptions";
            this.mOptions.Size = new System.Drawing.Size( 61, 20 );
            this.mOptions.Text = "Options";
            // 
            // mDisplayMessages
            // 
            this.mDisplayMessages.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.mShowDebug,
            this.mShowInfo,
            this.mShowWarning,
            this.mShowError} );
            this.mDisplayMessages.Name = "mDisplayMessages";
            this.mDisplayMessages.Size = new System.Drawing.Size( 187, 22 );
            this.mDisplayMessages.Text = "Display messages";
            // 
            // mShowInfo
            // 
            this.mShowInfo.Checked = true;
            this.mShowInfo.CheckOnClick = true;
            this.mShowInfo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mShowInfo.Name = "mShowInfo";
            this.mShowInfo.Size = new System.Drawing.Size( 152, 22 );
            this.mShowInfo.Text = "Info";
            this.mShowInfo.CheckedChanged += new System.EventHandler( this.mShowInfo_CheckedChanged );
            // 
            // mShowWarning
            // 
            this.mShowWarning.Checked = true;
            this.mShowWarning.CheckOnClick = true;
            this.mShowWarning.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mShowWarning.Name = "mShowWarning";
            this.mShowWarning.Size = new System.Drawing.Size( 152, 22 );
            this.mShowWarning.Text = "Warning";
            this.mShowWarning.CheckedChanged += new System.EventHandler( this.mShowWarning_CheckedChanged );
            // 
            // mShowError
            // 
            this.mShowError.Checked = true;
            this.mShowError.CheckOnClick = true;
            this.mShowError.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mShowError.Name = "mShowError";
            this.mShowError.Size = new System.Drawing.Size( 152, 22 );
            this.mShowError.Text = "Error";
            this.mShowError.CheckedChanged += new System.EventHandler( this.mShowError_CheckedChanged );
            // 
            // mOptionsSeparatorDisplay
            // 
            this.mOptionsSeparatorDisplay.Name = "mOptionsSeparatorDisplay";
            this.mOptionsSeparatorDisplay.Size = new System.Drawing.Size( 184, 6 );
            // 
            // mUpdateAutomatically
            // 
            this.mUpdateAutomatically.Checked = true;
            this.mUpdateAutomatically.CheckOnClick = true;
            this.mUpdateAutomatically.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mUpdateAutomatically.Name = "mUpdateAutomatically";
            this.mUpdateAutomatically.Size = new System.Drawing.Size( 187, 22 );
            this.mUpdateAutomatically.Text = "Update automatically";
            this.mUpdateAutomatically.CheckedChanged += new System.EventHandler( this.mUpdateAutomatically_CheckedChanged );
            // 
            // toolbar
            // 
            this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.tsbOpen,
            this.bClear,
            this.toolStripSeparator2,
            this.lFilter,
            this.tbFilter,
            this.bFilter,
            this.toolStripSeparator3,
            this.lShowTypes} );
            this.toolbar.Location = new System.Drawing.Point( 0, 24 );
            this.toolbar.Name = "toolbar";
            this.toolbar.Padding = new System.Windows.Forms.Padding( 6, 0, 6, 0 );
            this.toolbar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolbar.Size = new System.Drawing.Size( 934, 25 );
            this.toolbar.TabIndex = 1;
            this.toolbar.Text = "toolStrip1";
            // 
            // tsbOpen
            // 
            this.tsbOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpen.Image = ( (System.Drawing.Image)( resources.GetObject( "tsbOpen.Image" ) ) );
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size( 23, 22 );
            this.tsbOpen.Text = "Open File...";
            this.tsbOpen.Click += new System.EventHandler( this.tsbOpen_Click );
            // 
            // bClear
            // 
            this.bClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bClear.Image = ( (System.Drawing.Image)( resources.GetObject( "bClear.Image" ) ) );
            this.bClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bClear.Name = "bClear";
            this.bClear.Size = new System.Drawing.Size( 23, 22 );
            this.bClear.Text = "Clear list";
            this.bClear.Click += new System.EventHandler( this.bClear_Click );
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size( 6, 25 );
            // 
            // lFilter
            // 
            this.lFilter.Name = "lFilter";
            this.lFilter.Size = new System.Drawing.Size( 36, 22 );
            this.lFilter.Text = "Filter:";
            // 
            // tbFilter
            // 
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size( 400, 25 );
            this.tbFilter.KeyUp += new System.Windows.Forms.KeyEventHandler( this.tbFilter_KeyUp );
            // 
            // bFilter
            // 
            this.bFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bFilter.Image = ( (System.Drawing.Image)( resources.GetObject( "bFilter.Image" ) ) );
            this.bFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bFilter.Name = "bFilter";
            this.bFilter.Size = new System.Drawing.Size( 23, 22 );
            this.bFilter.Text = "Apply filter";
            this.bFilter.Click += new System.EventHandler( this.bFilter_Click );
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size( 6, 25 );
            // 
            // lShowTypes
            // 
            this.lShowTypes.Name = "lShowTypes";
            this.lShowTypes.Size = new System.Drawing.Size( 80, 22 );
            this.lShowTypes.Text = "Show entries: ";
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.statusLabelStatus,
            this.toolStripStatusLabel1,
            this.statusLabelPath,
            this.statusLabelTotal,
            this.statusLabelWarning,
            this.statusLabelErrors} );
            this.statusBar.Location = new System.Drawing.Point( 0, 545 );
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size( 934, 22 );
            this.statusBar.TabIndex = 2;
            this.statusBar.Text = "statusStrip1";
            // 
            // statusLabelStatus
            // 
            this.statusLabelStatus.Name = "statusLabelStatus";
            this.statusLabelStatus.Size = new System.Drawing.Size( 39, 17 );
            this.statusLabelStatus.Text = "Status";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size( 593, 17 );
            this.toolStripStatusLabel1.Spring = true;
            // 
            // statusLabelPath
            // 
            this.statusLabelPath.Name = "statusLabelPath";
            this.statusLabelPath.Size = new System.Drawing.Size( 85, 17 );
            this.statusLabelPath.Text = "No file opened";
            // 
            // statusLabelTotal
            // 
            this.statusLabelTotal.Name = "statusLabelTotal";
            this.statusLabelTotal.Size = new System.Drawing.Size( 84, 17 );
            this.statusLabelTotal.Text = "Total entries: 0";
            // 
            // statusLabelWarning
            // 
            this.statusLabelWarning.Name = "statusLabelWarning";
            this.statusLabelWarning.Size = new System.Drawing.Size( 69, 17 );
            this.statusLabelWarning.Text = "Warnings: 0";
            // 
            // statusLabelErrors
            // 
            this.statusLabelErrors.Name = "statusLabelErrors";
            this.statusLabelErrors.Size = new System.Drawing.Size( 49, 17 );
            this.statusLabelErrors.Text = "Errors: 0";
            // 
            // lvLog
            // 
            this.lvLog.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.colTime,
            this.colProduct,
            this.colType,
            this.colMessage} );
            this.lvLog.ContextMenuStrip = this.listContextMenu;
            this.lvLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLog.FullRowSelect = true;
            this.lvLog.Location = new System.Drawing.Point( 0, 49 );
            this.lvLog.Name = "lvLog";
            this.lvLog.Size = new System.Drawing.Size( 934, 496 );
            this.lvLog.TabIndex = 3;
            this.lvLog.UseCompatibleStateImageBehavior = false;
            this.lvLog.View = System.Windows.Forms.View.Details;
            this.lvLog.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler( this.lvLog_MouseDoubleClick );
            // 
            // colTime
            // 
            this.colTime.Text = "Time";
            this.colTime.Width = 78;
            // 
            // colProduct
            // 
            this.colProduct.Text = "Product";
            this.colProduct.Width = 89;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 88;
            // 
            // colMessage
            // 
            this.colMessage.Text = "Message";
            this.colMessage.Width = 500;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "log.xml";
            this.openFileDialog1.Filter = "XML files (*.xml)|*.xml";
            this.openFileDialog1.RestoreDirectory = true;
            // 
            // lLoading
            // 
            this.lLoading.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.lLoading.AutoSize = true;
            this.lLoading.Location = new System.Drawing.Point( 371, 262 );
            this.lLoading.Name = "lLoading";
            this.lLoading.Size = new System.Drawing.Size( 54, 13 );
            this.lLoading.TabIndex = 4;
            this.lLoading.Text = "Loading...";
            // 
            // listContextMenu
            // 
            this.listContextMenu.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.ctxMenuExport} );
            this.listContextMenu.Name = "listContextMenu";
            this.listContextMenu.Size = new System.Drawing.Size( 117, 26 );
            // 
            // ctxMenuExport
            // 
            this.ctxMenuExport.Name = "ctxMenuExport";
            this.ctxMenuExport.Size = new System.Drawing.Size( 116, 22 );
            this.ctxMenuExport.Text = "Export...";
            this.ctxMenuExport.Click += new System.EventHandler( this.ctxMenuExport_Click );
            // 
            // listExportSaveDlg
            // 
            this.listExportSaveDlg.DefaultExt = "*.txt";
            this.listExportSaveDlg.FileName = "log_export.txt";
            this.listExportSaveDlg.Filter = "Text files (*.txt)|*.txt";
            this.listExportSaveDlg.RestoreDirectory = true;
            // 
            // mShowDebug
            // 
            this.mShowDebug.Checked = true;
            this.mShowDebug.CheckOnClick = true;
            this.mShowDebug.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mShowDebug.Name = "mShowDebug";
            this.mShowDebug.Size = new System.Drawing.Size( 152, 22 );
            this.mShowDebug.Text = "Debug";
            this.mShowDebug.CheckedChanged += new System.EventHandler( this.mShowDebug_CheckedChanged );
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 934, 567 );
            this.Controls.Add( this.lvLog );
            this.Controls.Add( this.statusBar );
            this.Controls.Add( this.toolbar );
            this.Controls.Add( this.mainMenuStrip );
            this.Controls.Add( this.lLoading );
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LordaRio Log Viewer";
            this.mainMenuStrip.ResumeLayout( false );
            this.mainMenuStrip.PerformLayout();
            this.toolbar.ResumeLayout( false );
            this.toolbar.PerformLayout();
            this.statusBar.ResumeLayout( false );
            this.statusBar.PerformLayout();
            this.listContextMenu.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem mFile;
        private System.Windows.Forms.ToolStrip toolbar;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.ListView lvLog;
        private System.Windows.Forms.ToolStripMenuItem mOpenFile;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ColumnHeader colTime;
        private System.Windows.Forms.ColumnHeader colProduct;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.ColumnHeader colMessage;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelPath;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelTotal;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelWarning;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelErrors;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel lShowTypes;
        private System.Windows.Forms.ToolStripLabel lFilter;
        private System.Windows.Forms.ToolStripTextBox tbFilter;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton bFilter;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label lLoading;
        private System.Windows.Forms.ToolStripButton bClear;
        private System.Windows.Forms.ToolStripMenuItem mOptions;
        private System.Windows.Forms.ToolStripMenuItem mDisplayMessages;
        private System.Windows.Forms.ToolStripMenuItem mShowInfo;
        private System.Windows.Forms.ToolStripMenuItem mShowWarning;
        private System.Windows.Forms.ToolStripMenuItem mShowError;
        private System.Windows.Forms.ToolStripSeparator mOptionsSeparatorDisplay;
        private System.Windows.Forms.ToolStripMenuItem mUpdateAutomatically;
        private System.Windows.Forms.ContextMenuStrip listContextMenu;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuExport;
        private System.Windows.Forms.SaveFileDialog listExportSaveDlg;
        private System.Windows.Forms.ToolStripMenuItem mShowDebug;
    }
}
