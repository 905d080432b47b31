namespace AsyncClient.DataTypes.Enums
{
    public enum ListMode
    {
        None = 0,
        Default,
        LM_REPLACE,
        LM_APPEND,
        LM_List,
        WithSubView,
        FlatFull,
        LookIn,
        Part,
        Portioning,
        SqueezList
    }
}
