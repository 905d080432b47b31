using AsyncClient.DataTypes.Full;
using LordaRio.UI.Common;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Connection to a live server (Exchange, Microsoft 365 or SQL Server): what the user entered or saved,
    /// and the tree nodes it got in the destination panel.
    /// </summary>
    public class ConnectInfo
    {
        private string _menuItemText;

        public string Host { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string EncryptedPassword { get; set; }

        /// <summary>
        /// Mailbox (Exchange) or database (SQL Server).
        /// </summary>
        public string SourceName { get; set; }

        public bool UseCurrentUserCredential { get; set; }

        public bool UseImpersonation { get; set; }

        public bool KeepDomainInUsername { get; set; }

        public InjectionTypes InjectionType { get; set; }

        public bool FromOriginal { get; set; }

        /// <summary>
        /// Read from the saved connections.
        /// </summary>
        public bool FromFile { get; set; }

        public bool AddToTop { get; set; }

        public ObjId MainSourceNode { get; set; }

        public ObjId ServerNode { get; set; }

        /// <summary>
        /// Name of the connection in the menus and in the saved connections: the saved one, else the source and its host.
        /// </summary>
        public string MenuItemText
        {
            get
            {
                if (!string.IsNullOrEmpty(_menuItemText))
                    return _menuItemText;
                return string.IsNullOrEmpty(SourceName) ? Host : SourceName + " (" + Host + ")";
            }
            set { _menuItemText = value; }
        }
    }
}
