using System.Drawing;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Image list of the tree node icons (32-bit icons on a transparent background); ImageList is sealed, so this
    /// hands its list over where an ImageList is wanted.
    /// </summary>
    public class TreeViewImageList
    {
        private readonly ImageList _imageList = new ImageList
                                                {
                                                    ColorDepth = ColorDepth.Depth32Bit,
                                                    TransparentColor = Color.Transparent
                                                };

        public static implicit operator ImageList(TreeViewImageList list)
        {
            return list._imageList;
        }
    }
}
