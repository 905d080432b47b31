using System;
using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;

namespace AsyncClient.DataTypes.Full
{
    public class SimpleField
    {
        public SimpleField()
        {
            Text = string.Empty;
            ColumnImageIndex = -1;
            ColumnMask = new List<int>();
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
        public int Digit { get; set; }
        public int Icon { get; set; }
        public int Type { get; set; }
        public int CheckState { get; set; }
        public bool IsCheckable { get; set; }
        public int ColumnImageIndex { get; set; }
        public List<int> ColumnMask { get; set; }
        public bool HasDefaultSort { get; set; }
        public bool HasReverseSort { get; set; }

        public bool HasCheck
        {
            get { return IsCheckable; }
        }

        public bool HasIcon
        {
            get { return (Type & (int)FieldType.Icon) != 0; }
        }

        public bool HasText
        {
            get { return (Type & (int)(FieldType.Text | FieldType.FullString)) != 0; }
        }

        public bool HasTime
        {
            get { return (Type & (int)FieldType.Time) != 0; }
        }
    }
}
