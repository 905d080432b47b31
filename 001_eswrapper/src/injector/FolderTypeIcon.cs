/*
 * Associates a folder type string with the icon identifier used to show it; both values are
 * settable after construction.
 */
using AsyncClient.DataTypes.Enums;

namespace injector
{
    public class FolderTypeIcon
    {
        public FolderTypeIcon(string type, IconID icon)
        {
            mFolderType = type;
            mIconID = icon;
        }
        public string mFolderType { get; set; }
        public IconID mIconID {get;set;}
    }
}
