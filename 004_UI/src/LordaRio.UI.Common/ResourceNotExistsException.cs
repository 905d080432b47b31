using System;

namespace LordaRio.UI.Common
{
    public class ResourceNotExistsException : Exception
    {
        public ResourceNotExistsException(string message)
            : base(message)
        {
        }

        public ResourceNotExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
