using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Scrolling panel of one row control per field, stacked top down; the rows come from LoadFieldsInherited.
    /// </summary>
    public abstract class DynamicallyControlsPanel : Panel
    {
        public readonly List<Control> ControlsList = new List<Control>();

        /// <summary>
        /// Rows the panel shows without scrolling (0: all of them).
        /// </summary>
        public int FieldsCountOnPage
        {
            get { return _fieldsCountOnPage; }
            set
            {
                _fieldsCountOnPage = value;
                OnFieldsHeightChanged();
            }
        }

        private int _fieldsCountOnPage;

        public event EventHandler FieldsHeightChanged;

        protected DynamicallyControlsPanel()
        {
            AutoScroll = true;
        }

        public abstract int GetFieldHeight();

        public abstract void LoadFieldsInherited(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged);

        public void LoadFields(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            SuspendLayout();
            foreach (Control control in ControlsList)
            {
                Controls.Remove(control);
                control.Dispose();
            }
            ControlsList.Clear();
            LoadFieldsInherited(fields, valueChanged, checkChanged, conditionChanged);
            InitializeFieldsWidth();
            ResumeLayout();
            OnFieldsHeightChanged();
        }

        private void OnFieldsHeightChanged()
        {
            if (FieldsHeightChanged != null)
                FieldsHeightChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Places the rows one under another across the panel's width.
        /// </summary>
        public void InitializeFieldsWidth()
        {
            int top = AutoScrollPosition.Y;
            int width = ClientSize.Width - (VerticalScroll.Visible ? 0 : SystemInformation.VerticalScrollBarWidth);
            foreach (Control control in ControlsList)
            {
                control.SetBounds(0, top, Math.Max(width, 0), control.Height);
                top += control.Height;
            }
        }

        /// <summary>
        /// Ticks (or clears) the check box of every enabled row.
        /// </summary>
        public void CheckAllFields(bool check)
        {
            foreach (Control control in ControlsList)
            {
                foreach (Control child in control.Controls)
                {
                    var checkBox = child as CheckBox;
                    if (checkBox != null && checkBox.Enabled)
                        checkBox.Checked = check;
                }
            }
        }

        /// <summary>
        /// Height the rows need: all of them, or FieldsCountOnPage of them.
        /// </summary>
        public int GetPreferredFieldsHeight()
        {
            int count = FieldsCountOnPage > 0 ? Math.Min(FieldsCountOnPage, ControlsList.Count) : ControlsList.Count;
            return Math.Max(count, 1) * GetFieldHeight();
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            InitializeFieldsWidth();
        }

        protected void Control_GotFocus(object sender, EventArgs e)
        {
            var control = sender as Control;
            if (control != null)
                ScrollControlIntoView(control);
        }
    }
}
