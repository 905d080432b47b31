using System;

namespace LordaRio.LogViewer
{
    /// <summary>
    /// One entry of the log: time, product, type and message.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(DateTime time, string product, EntryType type, string message)
        {
            Time = time;
            Product = product ?? "";
            Type = type;
            Message = message ?? "";
        }

        public DateTime Time { get; private set; }

        public string Product { get; private set; }

        public EntryType Type { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", Time, Product, Type, Message);
        }
    }
}
