namespace AsyncClient.DataTypes.Enums
{
    public enum SubView
    {
        Unknown = 0,
        None = Unknown,
        SUBVIEW_NONE = Unknown,
        Nodes,
        Objects,
        ItemsWithNodes,
        SUBVIEW_ALL = ItemsWithNodes,
        Rows,
        RECCNT = Rows,
        VT_DetailsView,
        VT_IconView
    }
}
