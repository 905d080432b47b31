using System;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// List view whose auto-size column takes the width the other columns leave free.
    /// </summary>
    public class CommonListView : ListView
    {
        private ColumnHeader _autoSizeColumn;
        private int _autoSizeMinWidth;

        /// <summary>
        /// True while the list itself changes column widths.
        /// </summary>
        public bool SkipColumnWidthChanged { get; set; }

        /// <summary>
        /// Removes the items and columns; a virtual list has no items of its own to remove (Mono refuses it).
        /// </summary>
        public new void Clear()
        {
            if (!VirtualMode)
            {
                Items.Clear();
            }
            Columns.Clear();
        }

        public void InitializeColumnAutoSize(ColumnHeader column, int minWidth)
        {
            _autoSizeColumn = column;
            _autoSizeMinWidth = minWidth;
            ResizeAutoSizeColumn();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeAutoSizeColumn();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (_autoSizeColumn != null && e.ColumnIndex != _autoSizeColumn.Index)
            {
                ResizeAutoSizeColumn();
            }
        }

        private void ResizeAutoSizeColumn()
        {
            if (_autoSizeColumn == null || _autoSizeColumn.ListView != this || SkipColumnWidthChanged)
            {
                return;
            }
            var othersWidth = 0;
            foreach (ColumnHeader column in Columns)
            {
                if (column != _autoSizeColumn)
                {
                    othersWidth += column.Width;
                }
            }
            var width = Math.Max(_autoSizeMinWidth, ClientSize.Width - othersWidth);
            if (_autoSizeColumn.Width != width)
            {
                SkipColumnWidthChanged = true;
                try
                {
                    _autoSizeColumn.Width = width;
                }
                finally
                {
                    SkipColumnWidthChanged = false;
                }
            }
        }
    }
}
