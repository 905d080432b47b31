namespace LordaRio.UI.UserControls
{
	partial class UGSqlSimplifiedSearchControl
	{
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Код, автоматически созданный конструктором компонентов

		/// <summary> 
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.lWarning = new System.Windows.Forms.Label();
			this.gbMode = new System.Windows.Forms.GroupBox();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.rbCustom = new System.Windows.Forms.RadioButton();
			this.rbCustomIndexed = new System.Windows.Forms.RadioButton();
			this.rbAllIndexed = new System.Windows.Forms.RadioButton();
			this.gbMatchType = new System.Windows.Forms.GroupBox();
			this.rbAnd = new System.Windows.Forms.RadioButton();
			this.rbOr = new System.Windows.Forms.RadioButton();
			this.gbFields = new LordaRio.UI.UserControls.DynamicallyControlsGroupBox();
			this.btSearch = new System.Windows.Forms.Button();
			this.btClear = new System.Windows.Forms.Button();
			this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
			this.tlpButtons = new System.Windows.Forms.TableLayoutPanel();
			this.gbMode.SuspendLayout();
			this.gbMatchType.SuspendLayout();
			this.tlpMain.SuspendLayout();
			this.tlpButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// lWarning
			// 
			this.lWarning.AutoSize = true;
			this.lWarning.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
			this.lWarning.Location = new System.Drawing.Point(10, 5);
			this.lWarning.Margin = new System.Windows.Forms.Padding(10, 5, 10, 0);
			this.lWarning.MinimumSize = new System.Drawing.Size(0, 26);
			this.lWarning.Name = "lWarning";
			this.lWarning.Size = new System.Drawing.Size(388, 26);
			this.lWarning.TabIndex = 0;
			this.lWarning.Text = "Warning: this search can be slow because it includes fields that are not indexed." +
    " Consider exporting the entire table and searching it locally.";
			// 
			// gbMode
			// 
			this.gbMode.Controls.Add(this.rbAll);
			this.gbMode.Controls.Add(this.rbCustom);
			this.gbMode.Controls.Add(this.rbCustomIndexed);
			this.gbMode.Controls.Add(this.rbAllIndexed);
			this.gbMode.Location = new System.Drawing.Point(10, 41);
			this.gbMode.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
			this.gbMode.Name = "gbMode";
			this.gbMode.Size = new System.Drawing.Size(410, 68);
			this.gbMode.TabIndex = 1;
			this.gbMode.TabStop = false;
			this.gbMode.Text = "Fields to search:";
			// 
			// rbAll
			// 
			this.rbAll.AutoSize = true;
			this.rbAll.Location = new System.Drawing.Point(9, 42);
			this.rbAll.Name = "rbAll";
			this.rbAll.Size = new System.Drawing.Size(63, 17);
			this.rbAll.TabIndex = 5;
			this.rbAll.Text = "All &fields";
			this.rbAll.UseVisualStyleBackColor = true;
			this.rbAll.CheckedChanged += new System.EventHandler(this.RbFields_CheckedChanged);
			// 
			// rbCustom
			// 
			this.rbCustom.AutoSize = true;
			this.rbCustom.Location = new System.Drawing.Point(176, 42);
			this.rbCustom.Name = "rbCustom";
			this.rbCustom.Size = new System.Drawing.Size(60, 17);
			this.rbCustom.TabIndex = 4;
			this.rbCustom.Text = "Cu&stom";
			this.rbCustom.UseVisualStyleBackColor = true;
			this.rbCustom.CheckedChanged += new System.EventHandler(this.RbFields_CheckedChanged);
			// 
			// rbCustomIndexed
			// 
			this.rbCustomIndexed.AutoSize = true;
			this.rbCustomIndexed.Location = new System.Drawing.Point(176, 19);
			this.rbCustomIndexed.Name = "rbCustomIndexed";
			this.rbCustomIndexed.Size = new System.Drawing.Size(128, 17);
			this.rbCustomIndexed.TabIndex = 3;
			this.rbCustomIndexed.Text = "Custom (&indexed only)";
			this.rbCustomIndexed.UseVisualStyleBackColor = true;
			this.rbCustomIndexed.CheckedChanged += new System.EventHandler(this.RbFields_CheckedChanged);
			// 
			// rbAllIndexed
			// 
			this.rbAllIndexed.AutoSize = true;
			this.rbAllIndexed.Location = new System.Drawing.Point(9, 19);
			this.rbAllIndexed.Name = "rbAllIndexed";
			this.rbAllIndexed.Size = new System.Drawing.Size(103, 17);
			this.rbAllIndexed.TabIndex = 2;
			this.rbAllIndexed.TabStop = true;
			this.rbAllIndexed.Text = "&All indexed fields";
			this.rbAllIndexed.UseVisualStyleBackColor = true;
			this.rbAllIndexed.CheckedChanged += new System.EventHandler(this.RbFields_CheckedChanged);
			// 
			// gbMatchType
			// 
			this.gbMatchType.Controls.Add(this.rbAnd);
			this.gbMatchType.Controls.Add(this.rbOr);
			this.gbMatchType.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbMatchType.Location = new System.Drawing.Point(10, 122);
			this.gbMatchType.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
			this.gbMatchType.Name = "gbMatchType";
			this.gbMatchType.Size = new System.Drawing.Size(410, 66);
			this.gbMatchType.TabIndex = 2;
			this.gbMatchType.TabStop = false;
			this.gbMatchType.Text = "Multiple field match type:";
			// 
			// rbAnd
			// 
			this.rbAnd.AutoSize = true;
			this.rbAnd.Location = new System.Drawing.Point(10, 42);
			this.rbAnd.Name = "rbAnd";
			this.rbAnd.Size = new System.Drawing.Size(252, 17);
			this.rbAnd.TabIndex = 3;
			this.rbAnd.Text = "A&ND, records with matches in all searched fields";
			this.rbAnd.UseVisualStyleBackColor = true;
			this.rbAnd.CheckedChanged += new System.EventHandler(this.MatchType_CheckedChanged);
			// 
			// rbOr
			// 
			this.rbOr.AutoSize = true;
			this.rbOr.Checked = true;
			this.rbOr.Location = new System.Drawing.Point(10, 19);
			this.rbOr.Name = "rbOr";
			this.rbOr.Size = new System.Drawing.Size(236, 17);
			this.rbOr.TabIndex = 2;
			this.rbOr.TabStop = true;
			this.rbOr.Text = "&OR, records with one or more matching fields";
			this.rbOr.UseVisualStyleBackColor = true;
			this.rbOr.CheckedChanged += new System.EventHandler(this.MatchType_CheckedChanged);
			// 
			// gbFields
			// 
			this.gbFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gbFields.Location = new System.Drawing.Point(10, 201);
			this.gbFields.Margin = new System.Windows.Forms.Padding(10, 10, 10, 3);
			this.gbFields.Name = "gbFields";
			this.gbFields.Size = new System.Drawing.Size(410, 205);
			this.gbFields.TabIndex = 3;
			// 
			// btSearch
			// 
			this.btSearch.AutoSize = true;
			this.btSearch.Enabled = false;
			this.btSearch.Location = new System.Drawing.Point(3, 3);
			this.btSearch.Name = "btSearch";
			this.btSearch.Size = new System.Drawing.Size(140, 23);
			this.btSearch.TabIndex = 4;
			this.btSearch.Text = "&Search";
			this.btSearch.UseVisualStyleBackColor = true;
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			// 
			// btClear
			// 
			this.btClear.AutoSize = true;
			this.btClear.Enabled = false;
			this.btClear.Location = new System.Drawing.Point(149, 3);
			this.btClear.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
			this.btClear.Name = "btClear";
			this.btClear.Size = new System.Drawing.Size(94, 23);
			this.btClear.TabIndex = 5;
			this.btClear.Text = "&Clear";
			this.btClear.UseVisualStyleBackColor = true;
			this.btClear.Click += new System.EventHandler(this.btClear_Click);
			// 
			// tlpMain
			// 
			this.tlpMain.AutoSize = true;
			this.tlpMain.ColumnCount = 1;
			this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpMain.Controls.Add(this.lWarning, 0, 0);
			this.tlpMain.Controls.Add(this.gbMode, 0, 1);
			this.tlpMain.Controls.Add(this.gbMatchType, 0, 2);
			this.tlpMain.Controls.Add(this.gbFields, 0, 3);
			this.tlpMain.Controls.Add(this.tlpButtons, 0, 4);
			this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpMain.Location = new System.Drawing.Point(0, 0);
			this.tlpMain.Name = "tlpMain";
			this.tlpMain.RowCount = 5;
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpMain.Size = new System.Drawing.Size(430, 448);
			this.tlpMain.TabIndex = 6;
			// 
			// tlpButtons
			// 
			this.tlpButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.tlpButtons.AutoSize = true;
			this.tlpButtons.ColumnCount = 2;
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpButtons.Controls.Add(this.btClear, 1, 0);
			this.tlpButtons.Controls.Add(this.btSearch, 0, 0);
			this.tlpButtons.Location = new System.Drawing.Point(178, 412);
			this.tlpButtons.Margin = new System.Windows.Forms.Padding(3, 3, 7, 7);
			this.tlpButtons.Name = "tlpButtons";
			this.tlpButtons.RowCount = 1;
			this.tlpButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpButtons.Size = new System.Drawing.Size(245, 29);
			this.tlpButtons.TabIndex = 4;
			// 
			// UGSqlSimplifiedSearchControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.tlpMain);
			this.Name = "UGSqlSimplifiedSearchControl";
			this.Size = new System.Drawing.Size(430, 448);
			this.gbMode.ResumeLayout(false);
			this.gbMode.PerformLayout();
			this.gbMatchType.ResumeLayout(false);
			this.gbMatchType.PerformLayout();
			this.tlpMain.ResumeLayout(false);
			this.tlpMain.PerformLayout();
			this.tlpButtons.ResumeLayout(false);
			this.tlpButtons.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lWarning;
		private System.Windows.Forms.GroupBox gbMode;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.RadioButton rbCustom;
		private System.Windows.Forms.RadioButton rbCustomIndexed;
		private System.Windows.Forms.RadioButton rbAllIndexed;
		private System.Windows.Forms.GroupBox gbMatchType;
		private System.Windows.Forms.RadioButton rbAnd;
		private System.Windows.Forms.RadioButton rbOr;
		private DynamicallyControlsGroupBox gbFields;
		private System.Windows.Forms.Button btSearch;
		private System.Windows.Forms.Button btClear;
		private System.Windows.Forms.TableLayoutPanel tlpMain;
		private System.Windows.Forms.TableLayoutPanel tlpButtons;
	}
}
