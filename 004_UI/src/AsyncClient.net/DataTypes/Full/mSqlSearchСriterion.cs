namespace AsyncClient.DataTypes.Full
{
    public class mSqlSearchСriterion
    {
        public string fieldId;
        public string condition;
        public string value;
    }
}
