namespace LordaRio.UI.Common
{
    public class ColumnSettings
    {
        public ColumnSettings(string columnName)
            : this(columnName, 0, 0, true)
        {
        }

        public ColumnSettings(string columnName, int displayIndex, int width, bool visible)
        {
            ColumnName = columnName;
            DisplayIndex = displayIndex;
            Width = width;
            Visible = visible;
        }

        public string ColumnName { get; private set; }

        public int DisplayIndex { get; set; }

        public int Width { get; set; }

        public bool Visible { get; private set; }
    }
}
