using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.Resources;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Tab control of the main window and the preview: search pages carry a close button, the whole strip may look disabled.
    /// </summary>
    public class UGTabControl : TabControl
    {
        private const int CloseButtonSize = 12;
        private readonly List<TabPage> _searchPages = new List<TabPage>();
        private bool _displayDisabled;

        public UGTabControl()
        {
            WithCloseButton = true;
            DrawMode = TabDrawMode.OwnerDrawFixed;
            Padding = new Point(12, 3);
        }

        /// <summary>
        /// Raised after the user closed a search page.
        /// </summary>
        public event Action<TabPage> TabRemoved;

        public bool WithCloseButton { get; set; }

        /// <summary>
        /// Offset of the first tab, kept for the designer.
        /// </summary>
        public int TabsLeftOffset { get; set; }

        public bool DisplayDisabled
        {
            get { return _displayDisabled; }
            set
            {
                _displayDisabled = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The frame around the pages, in the control's coordinates.
        /// </summary>
        public Rectangle GetBorderRectangle()
        {
            return Rectangle.Intersect(Rectangle.Inflate(DisplayRectangle, 2, 2), ClientRectangle);
        }

        /// <summary>
        /// Selects the page of the index (ignored when there is none).
        /// </summary>
        public void ActivatePage(int index)
        {
            if (index >= 0 && index < TabPages.Count)
            {
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// Selects the next page, after the last the first.
        /// </summary>
        public void SelectNextPage()
        {
            if (TabPages.Count > 0)
            {
                SelectedIndex = (SelectedIndex + 1) % TabPages.Count;
            }
        }

        public void AddSearchPage(TabPage page)
        {
            _searchPages.Add(page);
            TabPages.Add(page);
            SelectedTab = page;
        }

        /// <summary>
        /// Scrolls the control of the selected page under the point.
        /// </summary>
        public void PerformContextScroll(Point p, int delta)
        {
            var page = SelectedTab;
            if (page == null)
            {
                return;
            }
            var container = page.GetChildAtPoint(page.PointToClient(p)) as UGContainer;
            if (container != null)
            {
                container.PerformContextScroll(p, delta);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= TabPages.Count)
            {
                return;
            }
            var page = TabPages[e.Index];
            var selected = e.Index == SelectedIndex;
            using (Brush back = new SolidBrush(selected ? Colors.ActiveTabColor : Colors.InactiveTabColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            var textBounds = e.Bounds;
            if (ImageList != null && page.ImageIndex >= 0 && page.ImageIndex < ImageList.Images.Count)
            {
                var image = ImageList.Images[page.ImageIndex];
                e.Graphics.DrawImage(image, e.Bounds.Left + 3, e.Bounds.Top + (e.Bounds.Height - image.Height) / 2);
                textBounds.X += image.Width + 3;
                textBounds.Width -= image.Width + 3;
            }
            if (HasCloseButton(page))
            {
                var close = GetCloseButtonBounds(e.Bounds);
                textBounds.Width -= CloseButtonSize;
                using (var pen = new Pen(DisplayDisabled ? SystemColors.GrayText : Colors.FontColor, 1.5f))
                {
                    e.Graphics.DrawLine(pen, close.Left + 3, close.Top + 3, close.Right - 3, close.Bottom - 3);
                    e.Graphics.DrawLine(pen, close.Right - 3, close.Top + 3, close.Left + 3, close.Bottom - 3);
                }
            }
            TextRenderer.DrawText(e.Graphics, page.Text, Font, textBounds, DisplayDisabled ? SystemColors.GrayText : Colors.FontColor,
                                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            for (var i = 0; i < TabPages.Count; i++)
            {
                var page = TabPages[i];
                var bounds = GetTabRect(i);
                if (!HasCloseButton(page) || !bounds.Contains(e.Location))
                {
                    continue;
                }
                if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && GetCloseButtonBounds(bounds).Contains(e.Location)))
                {
                    RemoveSearchPage(page);
                }
                return;
            }
        }

        private void RemoveSearchPage(TabPage page)
        {
            var index = TabPages.IndexOf(page);
            _searchPages.Remove(page);
            TabPages.Remove(page);
            if (TabPages.Count > 0)
            {
                SelectedIndex = Math.Max(0, index - 1);
            }
            if (TabRemoved != null)
            {
                TabRemoved(page);
            }
        }

        private bool HasCloseButton(TabPage page)
        {
            return WithCloseButton && _searchPages.Contains(page);
        }

        private static Rectangle GetCloseButtonBounds(Rectangle tabBounds)
        {
            return new Rectangle(tabBounds.Right - CloseButtonSize - 3, tabBounds.Top + (tabBounds.Height - CloseButtonSize) / 2, CloseButtonSize, CloseButtonSize);
        }
    }
}
