using System;

namespace LordaRio.UI.Common
{
    public class XmlNotFoundException : Exception
    {
        public XmlNotFoundException(string message)
            : base(message)
        {
        }
    }
}
