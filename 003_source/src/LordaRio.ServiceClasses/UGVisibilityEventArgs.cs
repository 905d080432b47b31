using System.Collections.Generic;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Menu items whose state the toolbar changed, with the action for each.
    /// </summary>
    public class UGVisibilityEventArgs
    {
        public UGVisibilityEventArgs()
        {
            ItemsActions = new Dictionary<UGMenuItems, UGMenuItemsActions>();
        }

        public Dictionary<UGMenuItems, UGMenuItemsActions> ItemsActions { get; private set; }
    }
}
