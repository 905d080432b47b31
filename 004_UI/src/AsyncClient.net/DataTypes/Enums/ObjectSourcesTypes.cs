namespace AsyncClient.DataTypes.Enums
{
    public enum ObjectSourcesTypes
    {
        None = 0,
        Undefined = None,
        OstMain = 1,
        osLocal = OstMain,
        All,
        UserSource,
        PST,
        Mailbox,
        Recyclebin,
        GMail,
        Pelnerix,
        Sql,
        SqlClient,
        SqlServerClient,
        SqlContent,
        SqlSearch,
        OST_EXMAPI,
        OST_EDB3,
        OST_O365
    }
}
