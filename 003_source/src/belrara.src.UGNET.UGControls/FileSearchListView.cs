using System;
using System.Collections.Generic;
using LordaRio.UI.Controls;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// List of the found database files; its Items keep every found file and show those the current filter lets through.
    /// </summary>
    public class FileSearchListView : CommonListView
    {
        private readonly FoundItemsCollection _items;

        public FileSearchListView()
        {
            _items = new FoundItemsCollection(this);
        }

        public event EventHandler VisibleItemsCollectionChanged;

        public new FoundItemsCollection Items
        {
            get { return _items; }
        }

        private void OnVisibleItemsChanged()
        {
            if (VisibleItemsCollectionChanged != null)
                VisibleItemsCollectionChanged(this, EventArgs.Empty);
        }

        public class FoundItemsCollection
        {
            private readonly FileSearchListView _owner;
            private readonly List<FoundListViewItem> _all = new List<FoundListViewItem>();
            private FilterDescription _filter;

            internal FoundItemsCollection(FileSearchListView owner)
            {
                _owner = owner;
            }

            public void Add(FoundListViewItem item)
            {
                _all.Add(item);
                if (IsVisible(item))
                {
                    ((System.Windows.Forms.ListView)_owner).Items.Add(item);
                    _owner.OnVisibleItemsChanged();
                }
            }

            public void Clear()
            {
                _all.Clear();
                ((System.Windows.Forms.ListView)_owner).Items.Clear();
                _owner.OnVisibleItemsChanged();
            }

            public void SetFilter(FilterDescription filter)
            {
                _filter = filter;
                Refill();
            }

            public void ClearFilter()
            {
                _filter = null;
                Refill();
            }

            private bool IsVisible(FoundListViewItem item)
            {
                return _filter == null || _filter.Matches(System.IO.Path.GetFileName(item.FullPath));
            }

            private void Refill()
            {
                var items = ((System.Windows.Forms.ListView)_owner).Items;
                _owner.BeginUpdate();
                items.Clear();
                foreach (FoundListViewItem item in _all)
                {
                    if (IsVisible(item))
                        items.Add(item);
                }
                _owner.EndUpdate();
                _owner.OnVisibleItemsChanged();
            }
        }
    }
}
