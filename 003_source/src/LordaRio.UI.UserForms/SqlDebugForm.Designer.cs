namespace LordaRio.UI.UserForms
{
    partial class SqlDebugForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel pMode;
        private System.Windows.Forms.Panel pTree;
        private System.Windows.Forms.TreeView tvParseTree;
        private System.Windows.Forms.GroupBox gbDisplayMode;
        private System.Windows.Forms.Panel pTexts;
        private System.Windows.Forms.Label lSimplified;
        private System.Windows.Forms.Label lOriginal;
        private System.Windows.Forms.TextBox tbSimplifiedQuery;
        private System.Windows.Forms.TextBox tbOriginalQuery;
        private System.Windows.Forms.RadioButton rbSimplifiedTree;
        private System.Windows.Forms.RadioButton rbOriginalTree;

        private LordaRio.UI.SqlSearchController _sqlController;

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

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.pMode = new System.Windows.Forms.Panel();
            this.gbDisplayMode = new System.Windows.Forms.GroupBox();
            this.rbBackendTree = new System.Windows.Forms.RadioButton();
            this.rbSimplifiedTree = new System.Windows.Forms.RadioButton();
            this.rbOriginalTree = new System.Windows.Forms.RadioButton();
            this.pTree = new System.Windows.Forms.Panel();
            this.tvParseTree = new System.Windows.Forms.TreeView();
            this.pTexts = new System.Windows.Forms.Panel();
            this.lSimplified = new System.Windows.Forms.Label();
            this.lOriginal = new System.Windows.Forms.Label();
            this.tbSimplifiedQuery = new System.Windows.Forms.TextBox();
            this.tbOriginalQuery = new System.Windows.Forms.TextBox();
            this.pMode.SuspendLayout();
            this.gbDisplayMode.SuspendLayout();
            this.pTree.SuspendLayout();
            this.pTexts.SuspendLayout();
            this.SuspendLayout();
            // 
            // pMode
            // 
            this.pMode.Controls.Add(this.gbDisplayMode);
            this.pMode.Dock = System.Windows.Forms.DockStyle.Top;
            this.pMode.Location = new System.Drawing.Point(0, 0);
            this.pMode.Name = "pMode";
            this.pMode.Size = new System.Drawing.Size(329, 94);
            this.pMode.TabIndex = 0;
            // 
            // gbDisplayMode
            // 
            this.gbDisplayMode.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbDisplayMode.Controls.Add(this.rbBackendTree);
            this.gbDisplayMode.Controls.Add(this.rbSimplifiedTree);
            this.gbDisplayMode.Controls.Add(this.rbOriginalTree);
            this.gbDisplayMode.Location = new System.Drawing.Point(3, 3);
            this.gbDisplayMode.Name = "gbDisplayMode";
            this.gbDisplayMode.Size = new System.Drawing.Size(323, 85);
            this.gbDisplayMode.TabIndex = 0;
            this.gbDisplayMode.TabStop = false;
            this.gbDisplayMode.Text = "Tree mode";
            // 
            // rbBackendTree
            // 
            this.rbBackendTree.AutoSize = true;
            this.rbBackendTree.Location = new System.Drawing.Point(12, 65);
            this.rbBackendTree.Name = "rbBackendTree";
            this.rbBackendTree.Size = new System.Drawing.Size(68, 17);
            this.rbBackendTree.TabIndex = 2;
            this.rbBackendTree.TabStop = true;
            this.rbBackendTree.Text = "Backend";
            this.rbBackendTree.UseVisualStyleBackColor = true;
            // 
            // rbSimplifiedTree
            // 
            this.rbSimplifiedTree.AutoSize = true;
            this.rbSimplifiedTree.Location = new System.Drawing.Point(12, 42);
            this.rbSimplifiedTree.Name = "rbSimplifiedTree";
            this.rbSimplifiedTree.Size = new System.Drawing.Size(69, 17);
            this.rbSimplifiedTree.TabIndex = 1;
            this.rbSimplifiedTree.TabStop = true;
            this.rbSimplifiedTree.Text = "Simplified";
            this.rbSimplifiedTree.UseVisualStyleBackColor = true;
            // 
            // rbOriginalTree
            // 
            this.rbOriginalTree.AutoSize = true;
            this.rbOriginalTree.Checked = true;
            this.rbOriginalTree.Location = new System.Drawing.Point(12, 19);
            this.rbOriginalTree.Name = "rbOriginalTree";
            this.rbOriginalTree.Size = new System.Drawing.Size(60, 17);
            this.rbOriginalTree.TabIndex = 0;
            this.rbOriginalTree.TabStop = true;
            this.rbOriginalTree.Text = "Original";
            this.rbOriginalTree.UseVisualStyleBackColor = true;
            // 
            // pTree
            // 
            this.pTree.Controls.Add(this.tvParseTree);
            this.pTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pTree.Location = new System.Drawing.Point(0, 194);
            this.pTree.Name = "pTree";
            this.pTree.Size = new System.Drawing.Size(329, 458);
            this.pTree.TabIndex = 2;
            // 
            // tvParseTree
            // 
            this.tvParseTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvParseTree.Location = new System.Drawing.Point(0, 0);
            this.tvParseTree.Name = "tvParseTree";
            this.tvParseTree.Size = new System.Drawing.Size(329, 458);
            this.tvParseTree.TabIndex = 0;
            // 
            // pTexts
            // 
            this.pTexts.Controls.Add(this.lSimplified);
            this.pTexts.Controls.Add(this.lOriginal);
            this.pTexts.Controls.Add(this.tbSimplifiedQuery);
            this.pTexts.Controls.Add(this.tbOriginalQuery);
            this.pTexts.Dock = System.Windows.Forms.DockStyle.Top;
            this.pTexts.Location = new System.Drawing.Point(0, 94);
            this.pTexts.Name = "pTexts";
            this.pTexts.Size = new System.Drawing.Size(329, 100);
            this.pTexts.TabIndex = 1;
            // 
            // lSimplified
            // 
            this.lSimplified.AutoSize = true;
            this.lSimplified.Location = new System.Drawing.Point(12, 55);
            this.lSimplified.Name = "lSimplified";
            this.lSimplified.Size = new System.Drawing.Size(80, 13);
            this.lSimplified.TabIndex = 3;
            this.lSimplified.Text = "Simplified query";
            // 
            // lOriginal
            // 
            this.lOriginal.AutoSize = true;
            this.lOriginal.Location = new System.Drawing.Point(12, 4);
            this.lOriginal.Name = "lOriginal";
            this.lOriginal.Size = new System.Drawing.Size(71, 13);
            this.lOriginal.TabIndex = 2;
            this.lOriginal.Text = "Original query";
            // 
            // tbSimplifiedQuery
            // 
            this.tbSimplifiedQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSimplifiedQuery.Location = new System.Drawing.Point(11, 68);
            this.tbSimplifiedQuery.Name = "tbSimplifiedQuery";
            this.tbSimplifiedQuery.ReadOnly = true;
            this.tbSimplifiedQuery.Size = new System.Drawing.Size(306, 20);
            this.tbSimplifiedQuery.TabIndex = 1;
            // 
            // tbOriginalQuery
            // 
            this.tbOriginalQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbOriginalQuery.Location = new System.Drawing.Point(12, 20);
            this.tbOriginalQuery.Name = "tbOriginalQuery";
            this.tbOriginalQuery.ReadOnly = true;
            this.tbOriginalQuery.Size = new System.Drawing.Size(306, 20);
            this.tbOriginalQuery.TabIndex = 0;
            // 
            // SqlDebugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 652);
            this.Controls.Add(this.pTree);
            this.Controls.Add(this.pTexts);
            this.Controls.Add(this.pMode);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlDebugForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SQL Search Debug Info";
            this.pMode.ResumeLayout(false);
            this.gbDisplayMode.ResumeLayout(false);
            this.gbDisplayMode.PerformLayout();
            this.pTree.ResumeLayout(false);
            this.pTexts.ResumeLayout(false);
            this.pTexts.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton rbBackendTree;
    }
}
