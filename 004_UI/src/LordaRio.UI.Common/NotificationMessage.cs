using System;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// A message of a message panel: its kind, its text and the XML path the text was read from.
    /// </summary>
    public class NotificationMessage
    {
        /// <summary>
        /// Kind of a message; its name is the CSS class of the message. Callers spell some kinds several ways
        /// (the declaration order keeps the first spelling the name of the value).
        /// </summary>
        public enum MessageTypes
        {
            Intro,
            Error,
            MessageError = Error,
            Warning,
            MessageWarning = Warning,
            Information = Info,
            INF = Info,
            Info = 3,
            MT_INFORMATION = Info,
            MessageInfo = Info,
            MessageNotification = Info,
            Tip = 4,
            Disabled,
            Ok,
            SqlResult,
            ConsoleOutput
        }

        /// <summary>
        /// Message that stands once in the panel (numbers from 10000 on are messages of search pages).
        /// </summary>
        public enum MessageId
        {
            None = 0,
            First,
            Additional,
            AddCantFindLogsMsgToMessageTreeAction,
            CancelInjection,
            ConnectionBreak,
            CreateItem,
            CurrentVersion,
            ExportError,
            InjectionAnalyzingInProgress,
            MessageBox,
            ReloadFileTip,
            SearchInProgress,
            Update
        }

        public NotificationMessage(MessageTypes type, string message, string xmlPath = "")
        {
            Type = type;
            Message = message;
            XmlPath = xmlPath;
        }

        /// <param name="important">callers mark messages of their own operations; it changes nothing in the panel</param>
        public NotificationMessage(MessageId id, MessageTypes type, string message, string xmlPath = "",
            bool allowDuplicates = false, bool important = false)
            : this(type, message, xmlPath)
        {
            ID = id;
            AllowDuplicates = allowDuplicates;
        }

        public MessageTypes Type { get; set; }

        public string Message { get; set; }

        public string XmlPath { get; set; }

        public MessageId ID { get; set; }

        public bool AllowDuplicates { get; set; }

        public DateTime AddTime { get; set; }

        public InjectionError InjectionError { get; set; }

        /// <summary>
        /// Text of the message as the panel shows it; messages have no prefix of their own.
        /// </summary>
        public string AddPrefix(string text)
        {
            return text;
        }
    }
}
