using System;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Error of the live server while creating an item, and when it was last shown.
    /// </summary>
    public class CreateItemException
    {
        public CreateItemException(string message, DateTime time)
        {
            Message = message;
            Time = time;
        }

        public string Message { get; private set; }

        public DateTime Time { get; set; }
    }
}
