using System;
using Microsoft.API;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The body view of the item preview, whose scrolling the preview header follows.
    /// </summary>
    public interface IBodyControl
    {
        event EventHandler VScrollEvent;
        event EventHandler ScrollInfoChanged;
        bool VerticalScrollBarVisible { get; }
        int VerticalPosition { get; set; }
        bool GetScrollInfo(ref Win32.SCROLLINFO scrollInfo);
        void RemoveEventHandlers();
    }
}
