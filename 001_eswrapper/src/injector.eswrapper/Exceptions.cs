/*
 * Defines the exception types the wrapper raises, all rooted at EswException, so one catch of that
 * type covers every one of them. Each class only forwards the three standard Exception
 * constructors (none, message, message plus inner exception) and adds no state, so the types
 * differ only in name and position. EswBadDestinationException, EswBadItemException and
 * EswExportToMailboxRootException derive from EswCreateItemException; the rest derive directly
 * from EswException.
 */
using System;
using System.Management.Automation;
using Microsoft.Win32;
using System.Web.Services.Protocols;

namespace injector.eswrapper
{
    #region Exceptions

    // exceptions specific for export-to-server migrator
    

    [Serializable]
    public class EswException : Exception
    {

        /// <summary>
        /// The message-and-inner form keeps the causing exception reachable through InnerException,
        /// so handlers can log or inspect the underlying failure.
        /// </summary>
        public EswException()
            : base() { }
        public EswException(string message)
            : base(message) { }
        public EswException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Sibling of EswEditFolderException under EswException; catching one does not catch the other.
    /// </summary>
    [Serializable]
    public class EswCreateFolderException : EswException
    {

        public EswCreateFolderException()
            : base() { }
        public EswCreateFolderException(string message)
            : base(message) { }
        public EswCreateFolderException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Intermediate base: a catch for this type also catches EswBadDestinationException,
    /// EswBadItemException and EswExportToMailboxRootException, letting callers handle that group
    /// together or pick one.
    /// </summary>
    [Serializable]
    public class EswCreateItemException : EswException
    {

        public EswCreateItemException()
            : base() { }
        public EswCreateItemException(string message)
            : base(message) { }
        public EswCreateItemException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    /// <summary>
    /// Derives from EswCreateItemException, so handlers for that type or for EswException also
    /// receive it.
    /// </summary>
    [Serializable]
    public class EswBadDestinationException : EswCreateItemException
    {
        public EswBadDestinationException()
            : base() { }
        public EswBadDestinationException(string message)
            : base(message) { }
        public EswBadDestinationException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    /// <summary>
    /// In a try block, catch clauses for this and the other EswCreateItemException subclasses must
    /// come before a catch of EswCreateItemException, since C# rejects a derived catch placed after
    /// its base.
    /// </summary>
    [Serializable]
    public class EswBadItemException : EswCreateItemException
    {

        public EswBadItemException()
            : base() { }
        public EswBadItemException(string message)
            : base(message) { }
        public EswBadItemException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    [Serializable]
    public class EswMailboxMismatchException : EswException
    {

        public EswMailboxMismatchException()
            : base() { }
        public EswMailboxMismatchException(string message)
            : base(message) { }
        public EswMailboxMismatchException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    /// <summary>
    /// Carries no extra data, so the message string is the only thing that tells two instances
    /// apart.
    /// </summary>
    public class EswADException : EswException
    {

        public EswADException()
            : base() { }
        public EswADException(string message)
            : base(message) { }
        public EswADException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    [Serializable]
    public class EswFindMailboxException : EswException
    {

        public EswFindMailboxException()
            : base() { }
        public EswFindMailboxException(string message)
            : base(message) { }
        public EswFindMailboxException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    /// <summary>
    /// Derives from EswException rather than any System.Xml exception type, so a catch of
    /// XmlException will not handle it.
    /// </summary>
    [Serializable]
    public class EswBadXMLException : EswException
    {

        public EswBadXMLException()
            : base() { }
        public EswBadXMLException(string message)
            : base(message) { }
        public EswBadXMLException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    [Serializable]
    public class EswExportToMailboxRootException : EswCreateItemException
    {
        public EswExportToMailboxRootException()
            : base() { }
        public EswExportToMailboxRootException(string message)
            : base(message) { }
        public EswExportToMailboxRootException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    [Serializable]
    public class EswInternalException : EswException
    {
        public EswInternalException()
            : base() { }
        public EswInternalException(string message)
            : base(message) { }
        public EswInternalException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    [Serializable]
    public class EswEditFolderException : EswException
    {

        public EswEditFolderException()
            : base() { }
        public EswEditFolderException(string message)
            : base(message) { }
        public EswEditFolderException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    #endregion
}
