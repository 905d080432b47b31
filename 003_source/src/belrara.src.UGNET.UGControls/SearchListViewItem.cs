using System.Windows.Forms;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// Location (drive, unmounted volume or folder) in the list of the database file search.
    /// </summary>
    public class SearchListViewItem : ListViewItem
    {
        public SearchListViewItem(string text, int imageIndex)
            : base(text, imageIndex)
        {
        }

        public SearchLocationType Type { get; set; }
    }
}
