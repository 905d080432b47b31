/*
 * Builds one SqlField control for each key field it is given, then joins the fields the user has
 * ticked and filled in into a single condition string. LoadFieldsInherited must run first, because
 * CreateRequest walks the ControlsList it fills, in the same order. Each field becomes "name,
 * condition, value", and neighbouring fields are joined by the name of an AND or OR token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LordaRio.UI.UserControls;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Controls
{
    public class SqlFieldsPanel : DynamicallyControlsPanel
    {
        public bool ConditionsComboBoxVisible { get; set; }
        public List<SqlSearchController.KeyField> Fields;

        #region Methods

        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[SqlFieldsPanel]{0}", text), false);
        }

        /// <summary>
        /// Builds a throwaway SqlField with the current ConditionsComboBoxVisible setting just to
        /// read its height, so the height changes with that flag.
        /// </summary>
        public override int GetFieldHeight()
        {
            return new SqlField(new SqlSearchController.KeyField(), ConditionsComboBoxVisible).Height;
        }

        /// <summary>
        /// Each object must be a KeyField, or ConvertAll throws an InvalidCastException. The Name
        /// "sqlField"+i and Index = i tie each control to its position in Fields, and every control
        /// shares the caller's three handlers.
        /// </summary>
        public override void LoadFieldsInherited(List<object> fields, EventHandler valueChanged, EventHandler checkChanged, EventHandler conditionChanged)
        {
            Fields = fields.ConvertAll(obj => (SqlSearchController.KeyField)obj);
            for(var i = 0; i < Fields.Count; i++)
            {
                var field = Fields[i];
                var control = new SqlField(field, ConditionsComboBoxVisible) { Name = "sqlField" + i, Index = i };
                control.ValueChanged += valueChanged;
                control.CheckChanged += checkChanged;
                control.ConditionChanged += conditionChanged;
                control.ControlsGotFocus += Control_GotFocus;
                this.ControlsList.Add(control);
                Controls.Add(control);
            }
        }

        /// <summary>
        /// For example, "Id" "=" "5" followed by a quoted field "City" "=" "x" gives "Id=5 AND
        /// City='x'" when andMatchType is true, assuming unescaping leaves them unchanged. If no
        /// field qualifies, the result is an empty string.
        /// </summary>
        public string CreateRequest(bool andMatchType)
        {
            var first = true;
            var request = "";
            foreach (SqlField SqlField in this.ControlsList)
            {
                // A skipped field leaves `first` unchanged, so no separator is written for it.
                if (!SqlField.Checked || string.IsNullOrEmpty(SqlField.Value) || !SqlField.IsValid()) continue;
                if (!first) request += $@" {((andMatchType) ? TinyPG.Sql.TokenType.AND : TinyPG.Sql.TokenType.OR)} ";
                first = false;
                var value = CreateFieldValueString(SqlField.KeyField, SqlField.Value);
                // Unescaping runs after quoting, so it also sees the quotes that were just added.
                value = StringEscaper.UnescapeString(value);
                request += $"{SqlField.KeyField.Name}{SqlField.Condition}{value}";
            }
            return request;
        }

        /// <summary>
        /// With no field or an empty Type, the raw value is returned even if NeedsQuotes is set.
        /// Otherwise quotes and spaces are trimmed from the ends only, so "'abc '" becomes "'abc'",
        /// while inner quotes such as in "it's" are kept.
        /// </summary>
        private string CreateFieldValueString(SqlSearchController.KeyField field, string value)
        {
            if(field == null || string.IsNullOrEmpty(field.Type))
            {
                return value;
            }
            if(field.NeedsQuotes)
            {
                value = value.Trim('\'', '"', ' ');
                return $"'{value}'";
            }
            return value;
        }

        #endregion
    }
}
