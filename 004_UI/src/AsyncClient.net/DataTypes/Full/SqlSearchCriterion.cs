using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class SqlSearchCriterion
    {
        public SqlSearchCriterion()
        {
            Сriterions = new List<mSqlSearchСriterion>();
        }

        public SqlSearchCriterion(List<mSqlSearchСriterion> criterions)
        {
            Сriterions = criterions;
        }

        public List<mSqlSearchСriterion> Сriterions { get; set; }
    }
}
