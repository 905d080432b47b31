using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Image preview: the picture fitted into the control.
    /// </summary>
    public class UGImageViewer : UserControl
    {
        private readonly PictureBox _picture;

        public UGImageViewer()
        {
            _picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            Controls.Add(_picture);
        }

        /// <summary>
        /// Shows the image file (throws when it is no image).
        /// </summary>
        public void OpenImage(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            {
                var image = Image.FromStream(stream);
                Clear();
                _picture.Image = new Bitmap(image);
                image.Dispose();
            }
        }

        public void Clear()
        {
            if (_picture.Image != null)
            {
                _picture.Image.Dispose();
                _picture.Image = null;
            }
        }
    }
}
