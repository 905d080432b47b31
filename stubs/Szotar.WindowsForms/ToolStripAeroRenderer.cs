// Stand-in for Szotar.WindowsForms.ToolStripAeroRenderer/ToolbarTheme: the professional renderer, with a flat menu bar when asked.
using System.Drawing;
using System.Windows.Forms;

namespace Szotar.WindowsForms
{
    public enum ToolbarTheme
    {
        Toolbar
    }

    public class ToolStripAeroRenderer : ToolStripProfessionalRenderer
    {
        public ToolStripAeroRenderer(ToolbarTheme theme)
        {
        }

        public bool IsFlatMenuBar { get; set; }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            if (IsFlatMenuBar && e.ToolStrip is MenuStrip)
            {
                using (Brush brush = new SolidBrush(SystemColors.MenuBar))
                {
                    e.Graphics.FillRectangle(brush, e.AffectedBounds);
                }
                return;
            }
            base.OnRenderToolStripBackground(e);
        }
    }
}
