using System.Windows.Forms;
using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Row of the item list with the engine's item description.
    /// </summary>
    public class UGListItem : ListViewItem
    {
        public UGListItem()
        {
        }

        public UGListItem(ItemInfo itemInfo)
        {
            ItemInfo = itemInfo;
        }

        public ItemInfo ItemInfo { get; set; }

        /// <summary>
        /// The first column of the item is a check box.
        /// </summary>
        public bool HasCheckBox
        {
            get { return ItemInfo != null && ItemInfo.Data.Count > 0 && ItemInfo.Data[0].HasCheck; }
        }

        public void SetChecked(bool check)
        {
            if (ItemInfo != null)
            {
                ItemInfo.Checked = check;
            }
            Checked = check;
        }
    }
}
