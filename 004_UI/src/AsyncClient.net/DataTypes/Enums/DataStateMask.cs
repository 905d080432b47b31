namespace AsyncClient.DataTypes.Enums
{
    public static class DataStateMask
    {
        public const DataState DF_ITEM_HIDDEN = DataState.DF_ITEM_HIDDEN;
    }
}
