/*
 * Declares the enums shared by the injectors: injector kinds, SQL Server versions, object and
 * folder types, and server roles.
 */
using System;

namespace injector
{
    /// <summary>
    /// Es and ExternalSQL are aliases with the same values as ESWrapper and SQLWrapper, so a switch
    /// on the numeric value treats each alias the same as its original.
    /// </summary>
    public enum InjectorType
    {
        ESWrapper = 0,
        SQLWrapper = 1,
        Es = ESWrapper,
        ExternalSQL = SQLWrapper,
        Microsoft365 = 2
    }

    public enum SQLVersions
    {
        SQL_Server_2005 = 90,
        SQL_Server_2008 = 100,
        SQL_Server_2008R2 = 105,
        SQL_Server_2012 = 110,
        /// <summary>
        /// This is an alias that shares the value 110 with SQL_Server_2012.
        /// </summary>
        SQLServer2012 = SQL_Server_2012,
        SQL_Server_2014 = 120,
        SQL_Server_2016 = 130,
    }

    public enum ObjectTypes
    {
        TYPE_ROOT = 0,
        TYPE_MAIL = 1,
        TYPE_FOLDER = 2,
        TYPE_OBJ = 3,
        TYPE_DB = 4,
        TYPE_TABLE = 5,
        TYPE_VIEW = 6,
        TYPE_FILETABLE = 7,
        TYPE_PROCEDURE = 8,
        TYPE_FUNCTION = 9,
        TYPE_TRIGGER = 10,
        TYPE_USERTYPE = 11,
        TYPE_FOREIGNKEY = 12,
        TYPE_DEFAULTCONSTRAINT = 13,
        TYPE_RULE = 14
    }

    public enum FolderTypes
    {
        Programmability = 153,
        Tables = 257,
        Views = 260,
        Procedures = 259,
        Functions = 261,
        Triggers = 262,
        UserTypes = 258,
        ForeignKeys = 263,
        Defaults = 265,
        Rules = 266
    }

    /// <summary>
    /// Values are single bits that can be combined, so Mailbox | ClientAccess is 0x06. Test for one
    /// role with HasFlag or a bitwise AND.
    /// </summary>
    [Flags]
    public enum ExServerRole
    {
        Mailbox = 0x02,
        ClientAccess = 0x04,
        UnifiedMessaging = 0x10,
        HubTransport = 0x20,
        EdgeTransport = 0x40,
    }
}
