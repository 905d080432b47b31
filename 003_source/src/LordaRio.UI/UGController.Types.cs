using System.Collections.Generic;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;

namespace LordaRio.UI
{
    public partial class UGController : AsyncClient.IClientHost
    {
        /// <summary>
        /// Recovery products whose engines the controller loads. Es, DrExchange and Pelnerix name the Exchange (EDB)
        /// product, value 0; the declaration order keeps "Pelnerix" the name of that value (its lower case is the handle).
        /// </summary>
        public enum ProductsNames
        {
            DrExchange = 0,
            Es = 0,
            Pelnerix = 0,
            Olr,
            DrSql
        }

        /// <summary>
        /// Which items the engine shows: Unknown (None) until the settings or the command line define it.
        /// </summary>
        public enum ShowDeletedItemsMode
        {
            None = 0,
            Unknown = None,
            NonDeletedOnly,
            DeletedOnly,
            Both
        }

        /// <summary>
        /// Encoding of a saved PST; the values are those of PstEncoding (1 ANSI, 2 Unicode); None asks for none.
        /// </summary>
        public enum PstEncodings
        {
            None = 0,
            ANSI = 1,
            Unicode = 2
        }

        /// <summary>
        /// Transaction logs the product can open with a database.
        /// </summary>
        public enum LogsType
        {
            Pelnerix,
            Sql
        }

        /// <summary>
        /// What is removed when the database is closed.
        /// </summary>
        public enum RemoveLogsAndTempDatabaseOptions
        {
            None,
            RemoveLogsAfterCloseDB,
            RemoveTempDatabaseAfterCloseDB,
            RemoveLogsAndTempDatabaseAfterCloseDB
        }

        /// <summary>
        /// What a thread that asks a live server (injector) gets: the object and the server kind.
        /// </summary>
        public class ConnectionThreadParams
        {
            public ConnectionThreadParams(ObjId objId, ObjectSourcesTypes source)
            {
                ObjId = objId;
                Source = source;
            }

            public ObjId ObjId { get; private set; }

            public ObjectSourcesTypes Source { get; private set; }
        }

        private static UGTextBoxContextMenu _textBoxMenu;

        /// <summary>
        /// The edit menu shared by the text boxes of the forms (made on first use: it is a control).
        /// </summary>
        public static UGTextBoxContextMenu TextBoxMenu
        {
            get { return _textBoxMenu ?? (_textBoxMenu = new UGTextBoxContextMenu()); }
        }

        /// <summary>
        /// Icons of the first column that mark an item the engine could not read (no preview for it).
        /// The engines in use mark no item so.
        /// </summary>
        public static readonly List<int> UnavailableItemIconIndexes = new List<int>();

        private static string _openedFileExt = string.Empty;

        public static ProductsNames InitedDll { get; set; }

        // The callbacks' fields under the names the request side uses.
        private OnPreviewGot ne { get { return DataPreviewGot; } }
        private OnNotifyGot nh { get { return NotifyGot; } }
        private OnSearchStartDelegate ni { get { return StartedSearch; } }
        private OnRealtimeIndexEndedDelegate nj { get { return RealtimeIndexEnded; } }
        private OnGotParamsDelegate nk { get { return GotParams; } }
        private OnGotInjectionDataDelegate nl { get { return GotInjectionData; } }
        private OnGotCreationScriptDelegate nm { get { return GotCreationScript; } }
    }
}
