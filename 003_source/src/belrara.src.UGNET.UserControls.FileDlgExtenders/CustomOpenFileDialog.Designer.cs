namespace belrara.src.UGNET.UserControls.FileDlgExtenders
{
    partial class CustomOpenFileDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.pLogPath = new System.Windows.Forms.Panel();
            this.bBrowse = new System.Windows.Forms.Button();
            this.tbLogPath = new System.Windows.Forms.TextBox();
            this.lLogPath = new System.Windows.Forms.Label();
            this.cbAutoStart = new System.Windows.Forms.CheckBox();
            this.tlpMain.SuspendLayout();
            this.pLogPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.AutoSize = true;
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.pLogPath, 0, 1);
            this.tlpMain.Controls.Add(this.cbAutoStart, 0, 0);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 2;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlpMain.Size = new System.Drawing.Size(555, 53);
            this.tlpMain.TabIndex = 0;
            // 
            // pLogPath
            // 
            this.pLogPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pLogPath.AutoSize = true;
            this.pLogPath.Controls.Add(this.bBrowse);
            this.pLogPath.Controls.Add(this.tbLogPath);
            this.pLogPath.Controls.Add(this.lLogPath);
            this.pLogPath.Location = new System.Drawing.Point(3, 25);
            this.pLogPath.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.pLogPath.Name = "pLogPath";
            this.pLogPath.Size = new System.Drawing.Size(549, 25);
            this.pLogPath.TabIndex = 1;
            // 
            // bBrowse
            // 
            this.bBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bBrowse.AutoSize = true;
            this.bBrowse.Location = new System.Drawing.Point(463, -1);
            this.bBrowse.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.bBrowse.Name = "bBrowse";
            this.bBrowse.Size = new System.Drawing.Size(86, 23);
            this.bBrowse.TabIndex = 2;
            this.bBrowse.Text = "&Browse";
            this.bBrowse.UseVisualStyleBackColor = true;
            this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
            // 
            // tbLogPath
            // 
            this.tbLogPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbLogPath.Location = new System.Drawing.Point(118, 1);
            this.tbLogPath.Margin = new System.Windows.Forms.Padding(4, 5, 3, 3);
            this.tbLogPath.Name = "tbLogPath";
            this.tbLogPath.Size = new System.Drawing.Size(327, 20);
            this.tbLogPath.TabIndex = 1;
            // 
            // lLogPath
            // 
            this.lLogPath.AutoEllipsis = true;
            this.lLogPath.AutoSize = true;
            this.lLogPath.Location = new System.Drawing.Point(-3, 4);
            this.lLogPath.Margin = new System.Windows.Forms.Padding(0, 5, 3, 0);
            this.lLogPath.Name = "lLogPath";
            this.lLogPath.Size = new System.Drawing.Size(73, 13);
            this.lLogPath.TabIndex = 0;
            this.lLogPath.Text = "Log files path:";
            // 
            // cbAutoStart
            // 
            this.cbAutoStart.AutoSize = true;
            this.cbAutoStart.Location = new System.Drawing.Point(4, 3);
            this.cbAutoStart.Margin = new System.Windows.Forms.Padding(4, 3, 3, 3);
            this.cbAutoStart.Name = "cbAutoStart";
            this.cbAutoStart.Size = new System.Drawing.Size(202, 17);
            this.cbAutoStart.TabIndex = 0;
            this.cbAutoStart.Text = "Start recovery of the file &automatically";
            this.cbAutoStart.UseVisualStyleBackColor = true;
            this.cbAutoStart.CheckedChanged += new System.EventHandler(this.cbAutoStart_CheckedChanged);
            // 
            // CustomOpenFileDialog
            // 
            this.Controls.Add(this.tlpMain);
            this.FileDlgCaption = "";
            this.FileDlgDefaultExt = "";
            this.FileDlgDefaultViewMode = Win32Types.FolderViewMode.Details;
            this.FileDlgStartLocation = FileDialogExtenders.AddonWindowLocation.Bottom;
            this.Name = "CustomOpenFileDialog";
            this.Size = new System.Drawing.Size(555, 55);
            this.EventControlsPopulatingFinished += new System.EventHandler(this.CustomOpenFileDialog_EventControlsPopulatingFinished);
            this.EventFilterChanged += new FileDialogExtenders.FileDialogControlBase.FilterChangedEventHandler(this.CustomOpenFileDialog_EventFilterChanged);
            this.EventFileNameChanged += new FileDialogExtenders.FileDialogControlBase.PathChangedEventHandler(this.CustomOpenFileDialog_EventFileNameChanged);
            this.EventFileNameTextChanged += new FileDialogExtenders.FileDialogControlBase.PathChangedEventHandler(this.CustomOpenFileDialog_EventFileNameChanged);
            this.EventBaseEnterPressed += new System.EventHandler(this.CustomOpenFileDialog_EventBaseEnterPressed);
            this.EventBaseBrowseHotkeyPressed += new System.EventHandler(this.CustomOpenFileDialog_EventBaseBrowseHotkeyPressed);
            this.EventBaseLogPathHotkeyPressed += new System.EventHandler(this.CustomOpenFileDialog_EventBaseLogPathHotkeyPressed);
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.pLogPath.ResumeLayout(false);
            this.pLogPath.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.CheckBox cbAutoStart;
        private System.Windows.Forms.TextBox tbLogPath;
        private System.Windows.Forms.Button bBrowse;
        private System.Windows.Forms.Label lLogPath;
        private System.Windows.Forms.Panel pLogPath;

    }
}
