using System;

namespace LordaRio.UI.Common
{
    public class InvalidSignException : Exception
    {
        public InvalidSignException(string message)
            : base(message)
        {
        }
    }
}
