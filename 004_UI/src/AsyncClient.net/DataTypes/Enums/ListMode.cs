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
        Portioning,
        SqueezList,
        Part = SqueezList   // a paged list: a page shown again lists its items again
    }
}
