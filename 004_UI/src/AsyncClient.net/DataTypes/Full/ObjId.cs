namespace AsyncClient.DataTypes.Full
{
    public class ObjId : BaseId
    {
        public ObjId()
        {
            Parent = new BaseId();
        }

        public BaseId Parent { get; set; }
        public string EWSid { get; set; }

        public ItemId FullKey
        {
            get { return new ItemId(Id, SubId, RootId, Parent.Id, Parent.RootId); }
        }
    }
}
