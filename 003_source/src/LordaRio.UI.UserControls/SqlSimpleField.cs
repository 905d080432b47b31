using System;
using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Row of the related-data search: name of a foreign key field and its value.
    /// </summary>
    public class SqlSimpleField : UserControl
    {
        private readonly Label _name;
        private readonly TextBox _value;

        public event EventHandler ValueChanged;

        public SqlSimpleField(SqlSearchController.RefKeyField field)
        {
            Field = field;
            _name = new Label { Text = field.SourceField.Name, AutoEllipsis = true, Location = new Point(3, 5), Height = 16 };
            _value = new TextBox { Top = 1 };
            _value.TextChanged += (s, e) =>
            {
                _value.BackColor = string.IsNullOrEmpty(Value) || IsValid() ? SystemColors.Window : Color.MistyRose;
                if (ValueChanged != null)
                    ValueChanged(this, e);
            };
            Controls.AddRange(new Control[] { _name, _value });
            Height = 24;
        }

        public SqlSearchController.RefKeyField Field { get; private set; }

        public string Value
        {
            get { return _value.Text; }
            set { _value.Text = value ?? string.Empty; }
        }

        public new string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                _value.Name = value + "Value";
            }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Value) && SqlSearchController.FieldIsValid(Field.SourceField, Value);
        }

        public void Clear()
        {
            Value = string.Empty;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int nameWidth = Math.Max(ClientSize.Width * 2 / 5, 60);
            _name.Width = nameWidth - 6;
            _value.Left = nameWidth;
            _value.Width = Math.Max(ClientSize.Width - nameWidth - 3, 20);
        }
    }
}
