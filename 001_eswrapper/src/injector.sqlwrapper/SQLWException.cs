using System;

namespace injector.sqlwrapper
{
    [Serializable]
    public class SQLWException : Exception
    {
        public SQLWException() {}
        public SQLWException(string message) : base(message) {}
        public SQLWException(string message, Exception innerException) : base(message, innerException) {}
    }

    [Serializable]
    public class SQLServerNotFoundException : SQLWException
    {
        public SQLServerNotFoundException() { }
        public SQLServerNotFoundException(string message) : base(message) { }
        public SQLServerNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class SQLAuthException : SQLWException
    {
        public SQLAuthException() { }
        public SQLAuthException(string message) : base(message) { }
        public SQLAuthException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class SQLDBNotFoundException : SQLWException
    {
        public SQLDBNotFoundException() { }
        public SQLDBNotFoundException(string message) : base(message) { }
        public SQLDBNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class SQLServerInjectionException : SQLWException
    {
        public int Number { get; set; }

        public SQLServerInjectionException() { }
        public SQLServerInjectionException(string message) : base(message) { }
        public SQLServerInjectionException(string message, int number) : base(message)
        {
            this.Number = number;
        }
    }
}
