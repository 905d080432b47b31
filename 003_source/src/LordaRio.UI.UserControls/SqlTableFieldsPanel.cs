using System;
using System.Collections.Generic;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Check boxes of the tables the related-data search looks in (SqlTableField).
    /// </summary>
    public class SqlTableFieldsPanel : DynamicallyControlsPanel
    {
        public class TableId
        {
            public TableId(ulong id, string name)
            {
                Id = id;
                Name = name;
                FieldsNames = new List<List<SqlSearchController.RefKeyField>>();
            }

            public ulong Id { get; private set; }

            public string Name { get; private set; }

            /// <summary>
            /// Fields of each foreign key of this table that refers to the searched one.
            /// </summary>
            public List<List<SqlSearchController.RefKeyField>> FieldsNames { get; private set; }

            public override bool Equals(object obj)
            {
                var other = obj as TableId;
                return other != null && other.Id == Id;
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
        }

        public override int GetFieldHeight()
        {
            return 22;
        }

        public override void LoadFieldsInherited(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var control = new SqlTableField((TableId)fields[i]) { Name = "sqlTableField" + i };
                if (checkChanged != null)
                    control.CheckChanged += checkChanged;
                control.GotFocus += Control_GotFocus;
                ControlsList.Add(control);
                Controls.Add(control);
            }
        }

        public bool TableIsChecked(SqlSearchController.ForeignKey fKey)
        {
            foreach (SqlTableField field in ControlsList)
            {
                if (field.Table.Id == fKey.TableId)
                    return field.IsChecked;
            }
            return false;
        }
    }
}
