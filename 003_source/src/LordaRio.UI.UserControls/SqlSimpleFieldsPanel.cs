using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Rows of the foreign key fields of the related-data search (SqlSimpleField).
    /// </summary>
    public class SqlSimpleFieldsPanel : DynamicallyControlsPanel
    {
        public override int GetFieldHeight()
        {
            return 24;
        }

        public override void LoadFieldsInherited(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var control = new SqlSimpleField((SqlSearchController.RefKeyField)fields[i]) { Name = "sqlSimpleField" + i };
                if (valueChanged != null)
                    control.ValueChanged += valueChanged;
                control.GotFocus += Control_GotFocus;
                ControlsList.Add(control);
                Controls.Add(control);
            }
        }

        /// <summary>
        /// Fills the fields with the values of the item's columns of the same names.
        /// </summary>
        public void LoadValues(ItemInfo item)
        {
            if (item == null)
                return;
            foreach (SqlSimpleField field in ControlsList)
            {
                foreach (Field column in item.Data)
                {
                    if (column.Name == field.Field.SourceField.Name)
                    {
                        field.Value = StringEscaper.EscapeString(column.Text);
                        break;
                    }
                }
            }
        }

        public string GetFieldValue(SqlSearchController.RefKeyField refField)
        {
            foreach (SqlSimpleField field in ControlsList)
            {
                if (field.Field.SourceField == refField.SourceField)
                    return field.Value;
            }
            return string.Empty;
        }
    }
}
