using System;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.UI.Common;
using LordaRio.UI.UserForms;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Custom Form class to display hyperlinks on the UI forms.
	/// Can be used by any extension to display custom UI messages to the calling application
	/// by controlling OnError() and OnMessage() functions of the extension
    /// </summary>
    public class UGHyperLinkForm : UGForm
    {
        #region Controls
        public Button okButton;
        private PictureBox iconBox;
        private LinkLabel hyperLink;
        private Label simpleLabel;
        #endregion

        #region Constructors
        /// <summary>
        /// Hyperlink UGForm Constructor
        /// </summary>
        /// <param name="ic">Icon to set as the form's title bar icon</param>
        /// <param name="caption">String to set as the form's title bar text</param>
        /// <param name="message">string for the body of the form</param>
        /// <param name="link">string for URI</param>
        /// <param name="bodyIcon">Icon shown in the body of the form</param>
	    public UGHyperLinkForm(Icon ic, string caption,string message,string link,Icon bodyIcon)
            : base(ic,caption)
        {
            InitializeComponent();

            CreateFormAppearence(false, message, link);

            if (bodyIcon != null)
            {
                iconBox.Image = bodyIcon.ToBitmap();
                iconBox.InitialImage = bodyIcon.ToBitmap();
            }
        }
        /// <summary>
        /// Hyperlink UGForm Constructor
        /// </summary>
        /// <param name="form">UIForm object</param>
        /// <param name="ic">Icon to set as the form's title bar icon</param>
        /// <param name="caption">String to set as the form's title bar text</param>
        /// <param name="insertLinkInText">True to insert the link in the language string itself</param>
        public UGHyperLinkForm(UserForm form, Icon ic, string caption, bool insertLinkInText)
            : base(form, ic, caption)
        {
            InitializeComponent();
            CreateFormAppearence(insertLinkInText, Form.Controls[0].Text, Form.Controls[1].Text);
        }
        /// <summary>
        /// Hyperlink UGForm Constructor
        /// </summary>
        /// <param name="form">UIForm object</param>
        /// <param name="ic">Icon to set as the form's title bar icon</param>
        /// <param name="caption">String to set as the form's title bar text</param>
        /// <param name="insertLinkInText">True to insert the link in the language string itself</param>
        /// <param name="bodyIcon">Icon shown in the body of the form</param>
        public UGHyperLinkForm(UserForm form, Icon ic, string caption, bool insertLinkInText, Icon bodyIcon)
            : this(form, ic, caption, insertLinkInText)
        {
            if (bodyIcon != null)
            {
                if (bodyIcon.Width > iconBox.Width || bodyIcon.Height > iconBox.Height)
                    iconBox.Size = new Size(bodyIcon.Width, bodyIcon.Height);

                iconBox.Image = bodyIcon.ToBitmap();
                iconBox.InitialImage = bodyIcon.ToBitmap();
            }
        }
        #endregion
	    #region UIForm Appearence - GUI Functions
        /// <summary>
        /// Initialize the GUI controls on the form
        /// </summary>
        /// <param name="insertLinkInText">True to insert the link in the language string itself.
        /// False to supply link seperately.</param>
        /// <param name="message">The language string used for the body of the UIForm</param>
        /// <param name="link">The string to be used as the URI</param>
        public sealed override void CreateFormAppearence(bool insertLinkInText, string message, string link)
        {
            if (insertLinkInText)
            {
                simpleLabel.Visible = false;
                simpleLabel.Text = string.Empty;

                hyperLink.Links.Clear();
                hyperLink.Text = message;
                hyperLink.Links.Add(hyperLink.Text.IndexOf(link), link.Length, link);
            }
            else
            {
                simpleLabel.Text = message;
                hyperLink.Text = link;
                hyperLink.Links[0].LinkData = link;

                if (CommonUtils.CheckServerCoreOs())
                {
                    hyperLink.LinkArea = new LinkArea(0, 0);
                }
            }

            AdjustFormSize();

            okButton.BackColor = Colors.ButtonBackColor;
            BackColor = Colors.FormBackColor;
            hyperLink.LinkColor = Colors.LinkColor;
        }

        #endregion

        private void AdjustFormSize()
        {
            int maxFormWidth = 0;
            if (!string.IsNullOrEmpty(simpleLabel.Text))
            {
                SizeF messageSize;
                //First measure the message width from where height and width can be calculated

                using (var g = this.CreateGraphics())
                {
                    messageSize = g.MeasureString(simpleLabel.Text, simpleLabel.Font, 442);
                }
                simpleLabel.AutoSize = false;
                simpleLabel.Width = (int)Math.Ceiling(messageSize.Width) + 20;
                simpleLabel.Height = (int)Math.Ceiling(messageSize.Height) + 10;

                //Max width of the form
                maxFormWidth = simpleLabel.Left + simpleLabel.Width + 12;

                if (simpleLabel.Left + (int)messageSize.Width + 12 > Width)
                    maxFormWidth = simpleLabel.Left + (int)Math.Ceiling(messageSize.Width) + 12;

                hyperLink.Top = simpleLabel.Top + simpleLabel.Height + 4; // Innerlink top
            }
            else
            {
                hyperLink.Left = simpleLabel.Left;
                hyperLink.Top = simpleLabel.Top;
            }
            //Set the size of the internetLink control and the Form size
            var linkSize = TextRenderer.MeasureText(hyperLink.Text, hyperLink.Font, new Size(442, 50));
            hyperLink.AutoSize = false;
            hyperLink.Width = linkSize.Width;
            hyperLink.Height = linkSize.Height;

            if (hyperLink.Left + linkSize.Width + 12 > Width)
                maxFormWidth = Math.Max((hyperLink.Left + linkSize.Width + 12), maxFormWidth);

            //Adjust the Form size by its client size
            int maxFormHeight = hyperLink.Top + hyperLink.Height + okButton.Height + 24;
            SetClientSizeCore(maxFormWidth + 20, maxFormHeight + 20);
        }

        #region Event Handling
        /// <summary>
        /// Handle OK button event by closing the form
        /// </summary>
        /// <param name="sender">Object sending the click event</param>
        /// <param name="e">OK button's click event</param>
        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Handle hyperlink click and take appropriate action
        /// </summary>
        /// <param name="sender">Object sending the click event</param>
        /// <param name="e">Hyperlink's click event</param>
        private void hyperLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start((string) e.Link.LinkData);
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.simpleLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.iconBox = new System.Windows.Forms.PictureBox();
            this.hyperLink = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // simpleLabel
            // 
            this.simpleLabel.Location = new System.Drawing.Point(102, 32);
            this.simpleLabel.Name = "simpleLabel";
            this.simpleLabel.Size = new System.Drawing.Size(226, 73);
            this.simpleLabel.TabIndex = 0;
            this.simpleLabel.Text = "No data to recover detected.\r\n\r\nWant a professional second opinion by a data recovery expert? Order a paid file review at:";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(254, 159);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // iconBox
            // 
            this.iconBox.Location = new System.Drawing.Point(27, 27);
            this.iconBox.Name = "iconBox";
            this.iconBox.Size = new System.Drawing.Size(54, 50);
            this.iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.iconBox.TabIndex = 2;
            this.iconBox.TabStop = false;
            // 
            // hyperLink
            // 
            this.hyperLink.AutoSize = true;
            this.hyperLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.hyperLink.Location = new System.Drawing.Point(105, 105);
            this.hyperLink.Name = "hyperLink";
            this.hyperLink.Size = new System.Drawing.Size(160, 13);
            this.hyperLink.TabIndex = 3;
            this.hyperLink.TabStop = true;
            this.hyperLink.Text = "";
            this.hyperLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hyperLink_LinkClicked);
            // 
            // UGHyperLinkForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(354, 195);
            this.Controls.Add(this.hyperLink);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.iconBox);
            this.Controls.Add(this.simpleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Location = new System.Drawing.Point(12, 12);
            this.MinimumSize = new System.Drawing.Size(360, 205);
            this.Name = "UGHyperLinkForm";
            ((System.ComponentModel.ISupportInitialize)(this.iconBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
