using System;
using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Row of the standard SQL search: check box with the field's name, condition and value.
    /// </summary>
    public class SqlField : UserControl
    {
        private readonly CheckBox _check;
        private readonly ComboBox _condition;
        private readonly TextBox _value;
        private bool _suppressCheckChanged;

        public event EventHandler ValueChanged;
        public event EventHandler CheckChanged;
        public event EventHandler ConditionChanged;
        public event EventHandler ControlsGotFocus;

        public SqlField(SqlSearchController.KeyField keyField, bool conditionsVisible)
        {
            KeyField = keyField;
            _check = new CheckBox { Text = keyField.Name, AutoEllipsis = true, Location = new Point(3, 3), Height = 18 };
            _condition = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Visible = conditionsVisible, Width = 60, Top = 1 };
            _condition.Items.AddRange(SqlSearchController.Conditions.ConditionsList.ToArray());
            _condition.SelectedIndex = 0;
            _value = new TextBox { Top = 1 };

            _check.CheckedChanged += (s, e) =>
            {
                ValidateField();
                if (!_suppressCheckChanged && CheckChanged != null)
                    CheckChanged(this, e);
            };
            _condition.SelectedIndexChanged += (s, e) =>
            {
                if (ConditionChanged != null)
                    ConditionChanged(this, e);
            };
            _value.TextChanged += (s, e) =>
            {
                ValidateField();
                if (ValueChanged != null)
                    ValueChanged(this, e);
            };
            foreach (Control control in new Control[] { _check, _condition, _value })
            {
                control.GotFocus += (s, e) =>
                {
                    if (ControlsGotFocus != null)
                        ControlsGotFocus(this, e);
                };
            }
            Controls.AddRange(new Control[] { _check, _condition, _value });
            Height = 24;
        }

        public int Index { get; set; }

        public SqlSearchController.KeyField KeyField { get; private set; }

        public string FieldName
        {
            get { return KeyField.Name; }
        }

        public bool Checked
        {
            get { return _check.Checked; }
        }

        public string Value
        {
            get { return _value.Text; }
            set { _value.Text = value ?? string.Empty; }
        }

        public string Condition
        {
            get { return (string)_condition.SelectedItem; }
        }

        public int ConditionIndex
        {
            get { return _condition.SelectedIndex; }
            set
            {
                if (value >= 0 && value < _condition.Items.Count)
                    _condition.SelectedIndex = value;
            }
        }

        public bool IsValid()
        {
            return SqlSearchController.FieldIsValid(KeyField, Value);
        }

        /// <summary>
        /// Marks the value of a checked field that does not fit the field's format.
        /// </summary>
        public void ValidateField()
        {
            bool invalid = Checked && !string.IsNullOrEmpty(Value) && !IsValid();
            _value.BackColor = invalid ? Color.MistyRose : SystemColors.Window;
        }

        public void SetText(string text)
        {
            Value = text;
        }

        public void Clear()
        {
            Value = string.Empty;
        }

        public void SetEnableState(bool enabled)
        {
            _check.Enabled = enabled;
        }

        public void SetCheckState(bool state)
        {
            _check.Checked = state;
        }

        /// <summary>
        /// Sets the check without raising CheckChanged (restoring a saved form).
        /// </summary>
        public void SetControlCheckState(bool state)
        {
            _suppressCheckChanged = true;
            _check.Checked = state;
            _suppressCheckChanged = false;
        }

        public void ResetCondition()
        {
            _condition.SelectedIndex = 0;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int checkWidth = Math.Max(ClientSize.Width * 2 / 5, 60);
            _check.Width = checkWidth - 6;
            int left = checkWidth;
            if (_condition.Visible)
            {
                _condition.Left = left;
                left += _condition.Width + 3;
            }
            _value.Left = left;
            _value.Width = Math.Max(ClientSize.Width - left - 3, 20);
        }
    }
}
