// Stand-in for TranspControl.TransparentToggleButton: an image button on a transparent background that toggles on click.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TranspControl
{
    public class TransparentToggleButton : Control
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private Image _normalImage;
        private Image _mouseEnterImage;
        private Image _activeImage;
        private string _offToolTip;
        private string _onToolTip;
        private bool _toggleState;
        private bool _mouseOver;

        public TransparentToggleButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
            Opacity = 100;
            LineWidth = 1;
        }

        public event EventHandler StateChanged;

        public Image BackImage { get; set; }
        public Color FillColor { get; set; }
        public Color GlassColor { get; set; }
        public bool GlassMode { get; set; }
        public int LineWidth { get; set; }
        public int Opacity { get; set; }
        public Color TranspKey { get; set; }

        public bool ToggleState
        {
            get { return _toggleState; }
            set
            {
                _toggleState = value;
                UpdateToolTip();
                Invalidate();
            }
        }

        public void SetImages(Image normal, Image mouseEnter, Image active)
        {
            _normalImage = normal;
            _mouseEnterImage = mouseEnter;
            _activeImage = active;
            Invalidate();
        }

        public void InitializeToolTip(string offText, string onText)
        {
            _offToolTip = offText;
            _onToolTip = onText;
            UpdateToolTip();
        }

        private void UpdateToolTip()
        {
            _toolTip.SetToolTip(this, _toggleState ? _onToolTip : _offToolTip);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            if (FillColor.A > 0)
            {
                using (Brush brush = new SolidBrush(FillColor))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }
            if (GlassMode && GlassColor.A > 0)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(GlassColor.A / 2, GlassColor)))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, Width, Height / 2);
                }
            }
            Image image = (_toggleState ? _activeImage : _mouseOver ? _mouseEnterImage : _normalImage) ?? _normalImage ?? BackImage;
            if (image != null)
            {
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    float alpha = _toggleState || _mouseOver ? 1f : Math.Max(0, Math.Min(100, Opacity)) / 100f;
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = alpha });
                    if (TranspKey.A > 0)
                    {
                        attributes.SetColorKey(TranspKey, TranspKey);
                    }
                    e.Graphics.DrawImage(image, new Rectangle(0, 0, Width, Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            if (_toggleState && ForeColor.A > 0 && LineWidth > 0)
            {
                using (Pen pen = new Pen(ForeColor, LineWidth))
                {
                    e.Graphics.DrawRectangle(pen, bounds);
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ToggleState = !_toggleState;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _mouseOver = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseOver = false;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
