namespace AsyncClient.DataTypes.Full
{
    public class mSqlSearchCriterion
    {
        public string fieldId;
        public string condition;
        public string value;
    }
}
