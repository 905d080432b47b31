using System;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// A link of a text message the user clicked.
    /// </summary>
    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(string link)
        {
            Link = link;
        }

        public string Link { get; private set; }
    }
}
