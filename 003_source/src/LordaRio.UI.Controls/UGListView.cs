/*
 * Extends ListView with copying of the selected rows as text and with column-click sorting that
 * the control does itself. A header click picks the order and asks UGList.SetSortIcons to move the
 * header arrow from the previously sorted column to the clicked one. It then reloads all items
 * sorted by that column's text, reversed for descending. The two sort-index fields are the only
 * state carried between clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LordaRio.UI.Controls;

namespace LordaRio.UI.Controls
{
    public partial class UGListView : ListView
    {
        /// <summary>
        /// Orders items by the text of one subitem using current-culture rules; if either item
        /// lacks that subitem or the access throws, the pair counts as equal.
        /// </summary>
        private class ListSorter : IComparer<ListViewItem>
        {
            private readonly int _columnIndex = -1;

            public ListSorter(int columnIndex)
            {
                _columnIndex = columnIndex;
            }
            
            public int Compare(ListViewItem x, ListViewItem y)
            {
                try
                {
                    string s1 = x.SubItems[_columnIndex].Text;
                    string s2 = y.SubItems[_columnIndex].Text;
                    return String.Compare(s1, s2, StringComparison.CurrentCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public SortOrder ColumnSorting { get; set; }

        private int _currentlySortedColumnIndex = -1;
        private int _prevSortedColumnIndex = -1;

        public UGListView()
        {
            InitializeComponent();
            // Turns off the built-in ListView sorting so it does not reorder the items that
            // OnColumnClick adds back.
            Sorting = SortOrder.None;
        }

        public UGListView(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Builds one line per selected item, each subitem followed by "; ", so subitems "a" and
        /// "b" give "a; b; " plus a newline; no selection gives an empty string.
        /// </summary>
        public string GetSelectedText()
        {
            string lSelected = "";
            foreach (ListViewItem lItem in SelectedItems)
            {
                foreach (ListViewItem.ListViewSubItem lSubItem in lItem.SubItems)
                {
                    lSelected = lSelected + lSubItem.Text + "; ";
                }
                lSelected += Environment.NewLine;
            }

            return lSelected;
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);

            _currentlySortedColumnIndex = e.Column;

            // On the first click ever, prev is -1, so the else branch turns the default None into
            // Ascending; the same column again flips the order; a different column restarts at
            // Ascending.
            if (_currentlySortedColumnIndex != _prevSortedColumnIndex && _prevSortedColumnIndex != -1)
            {
                //when user click in new column
                ColumnSorting = SortOrder.Ascending;
            }
            else
            {
                ColumnSorting = ColumnSorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }

            UGList.SetSortIcons(Handle, ColumnSorting, _prevSortedColumnIndex,
                _currentlySortedColumnIndex, Columns[_currentlySortedColumnIndex].ImageIndex != -1);

            _prevSortedColumnIndex = _currentlySortedColumnIndex;
            var sorter = new ListSorter(_currentlySortedColumnIndex);
            var itemList = new List<ListViewItem>();
            foreach (ListViewItem item in Items)
            {
                itemList.Add(item);
            }
            itemList.Sort(sorter);
            if (ColumnSorting == SortOrder.Descending)
            {
                itemList.Reverse();
            }
            Items.Clear();
            Items.AddRange(itemList.ToArray());
        }
    }
}
