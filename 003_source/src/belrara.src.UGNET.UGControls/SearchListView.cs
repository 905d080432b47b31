using System.Windows.Forms;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// List of the locations (SearchListViewItem) the database file search looks in.
    /// </summary>
    public class SearchListView : ListView
    {
        public SearchListView()
        {
            DoubleBuffered = true;
        }
    }
}
