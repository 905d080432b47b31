using System;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.Resources;

namespace LordaRio.UI.UserForms
{
    public class UGYesNoForm : UGForm
    {
        private Button _okButton;
        public CheckBox CheckBox;
        private PictureBox _iconBox;
        private Label _simpleLabel;

        public UGYesNoForm(UserForm form, Icon ic, string caption)
            : base(form, ic, caption)
        {
            InitializeComponent();
            CreateFormAppearence();
        }

        public UGYesNoForm(UserForm form, Icon ic, string caption, Icon bodyIcon, 
                            bool useCheckBox = false, string cbText = "")
            : this(form, ic, caption)
        {
            if (bodyIcon != null)
            {
                _iconBox.Image = bodyIcon.ToBitmap();
                _iconBox.InitialImage = bodyIcon.ToBitmap();
            }
            else
            {
                _iconBox.Image = ic.ToBitmap();
                _iconBox.InitialImage = ic.ToBitmap();
            }

            if (useCheckBox)
            {
                Size = new Size(Size.Width, Size.Height + CheckBox.Size.Height + 10);
                CheckBox.Location = new Point(10, ClientSize.Height - CheckBox.Size.Height - 10);
                CheckBox.Visible = true;
                CheckBox.Text = cbText;
            }
        }

        public sealed override void CreateFormAppearence()
        {
            Graphics grfx = CreateGraphics();
            AsyncClient.DataTypes.Full.Control mainControl = Form.Controls[0];
            string newDocStr = mainControl.Text.Replace('\r', '\n');
            SizeF messageSize = grfx.MeasureString(newDocStr, Font, 470);

            _simpleLabel.AutoSize = false;
            _simpleLabel.Width = (int)Math.Ceiling(messageSize.Width) + 20;
            _simpleLabel.Height = (int)Math.Ceiling(messageSize.Height) + 10;

            _simpleLabel.Text = mainControl.Text;

            int x = _simpleLabel.Left + _simpleLabel.Width + 18;
            if ((_simpleLabel.Left + (int)messageSize.Width + 18) > Width)
            {
                x = _simpleLabel.Left + (int)Math.Ceiling(messageSize.Width) + 18;
            }

            int y = _simpleLabel.Top + _simpleLabel.Height + _okButton.Height + 36;
            SetClientSizeCore(x, y);
            Refresh();

            int width = 18;
            x = Width;
            foreach (AsyncClient.DataTypes.Full.Control ctrl in Form.Controls)
            {
                if (ctrl.Type != ControlType.TButton) continue;

                var tempBtn = new Button { Text = ctrl.Text, BackColor = Colors.ButtonBackColor, AutoSize = true };
                Controls.Add(tempBtn);
                int btnX = x - width - tempBtn.Width;
                tempBtn.Location = new Point(btnX, _okButton.Top);

                tempBtn.Visible = true;
                tempBtn.Click += button_Clicked;
                if (ctrl.DefaultButton)
                {
                    AcceptButton = tempBtn;
                    tempBtn.Focus();
                }

                width += tempBtn.Width + 5;
            }
            Refresh();

            if (x - width < 18)
            {
                int shift = 18 - (x - width);
                x += shift;
                SetClientSizeCore(x, y);
                foreach (System.Windows.Forms.Control c in Controls)
                {
                    if (c is Button && c != _okButton) c.Left += shift;
                }
            }

            grfx.Dispose();

            BackColor = Colors.FormBackColor;
            _okButton.BackColor = Colors.ButtonBackColor;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void button_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            ReturnValue = GetElementIndex(button.Text, ControlType.TButton);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void UGYesNoForm_Shown(object sender, EventArgs e)
        {
            foreach (System.Windows.Forms.Control ctrl in Controls)
            {
                Button button = ctrl as Button;
                if (button != null && AcceptButton == button)
                {
                    button.Focus();
                }
            }
        }

        private void UGYesNoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (ReturnValue == -1)
            {
                for (int i = 0; i < Form.Controls.Count; ++i)
                {
                    if (Form.Controls[i].Type == ControlType.TButton)
                    {
                        ReturnValue = i;
                        break;
                    }
                }
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            _okButton = new System.Windows.Forms.Button();
            CheckBox = new CheckBox();
            _iconBox = new PictureBox();
            _simpleLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(_iconBox)).BeginInit();
            SuspendLayout();
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _okButton.Enabled = false;
            _okButton.Location = new Point(2, 140);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(75, 23);
            _okButton.TabIndex = 2;
            _okButton.Text = "sample";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Visible = false;
            // 
            // checkBox
            // 
            CheckBox.AutoSize = true;
            CheckBox.Location = new Point(97, 136);
            CheckBox.Name = "checkBox";
            CheckBox.Size = new Size(74, 17);
            CheckBox.TabIndex = 3;
            CheckBox.Text = "checkBox";
            CheckBox.UseVisualStyleBackColor = true;
            CheckBox.Visible = false;
            // 
            // _iconBox
            // 
            _iconBox.Location = new Point(13, 9);
            _iconBox.Name = "_iconBox";
            _iconBox.Size = new Size(54, 50);
            _iconBox.SizeMode = PictureBoxSizeMode.CenterImage;
            _iconBox.TabIndex = 5;
            _iconBox.TabStop = false;
            // 
            // _simpleLabel
            // 
            _simpleLabel.Location = new Point(88, 9);
            _simpleLabel.Name = "_simpleLabel";
            _simpleLabel.Size = new Size(226, 73);
            _simpleLabel.TabIndex = 4;
            _simpleLabel.Text = "Sample text";
            // 
            // UGYesNoForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(356, 177);
            Controls.Add(_iconBox);
            Controls.Add(_simpleLabel);
            Controls.Add(CheckBox);
            Controls.Add(_okButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MinimumSize = new Size(301, 195);
            Name = "UGYesNoForm";
            FormClosing += UGYesNoForm_FormClosing;
            Shown += UGYesNoForm_Shown;
            ((System.ComponentModel.ISupportInitialize)(_iconBox)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

    }
}
