namespace AsyncClient.DataTypes.Full
{
    public class TableEx : FieldTable
    {
        public int SelectedRow { get; set; }
    }
}
