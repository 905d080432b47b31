using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class SqlSearchCriterion
    {
        public SqlSearchCriterion()
        {
            Criterions = new List<mSqlSearchCriterion>();
        }

        public SqlSearchCriterion(List<mSqlSearchCriterion> criterions)
        {
            Criterions = criterions;
        }

        public List<mSqlSearchCriterion> Criterions { get; set; }
    }
}
