using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class SqlSearchRequest
    {
        public SqlSearchRequest()
        {
            SqlSearchCriterions = new List<SqlSearchCriterion>();
        }

        public SqlSearchRequest(ObjId id, List<SqlSearchCriterion> criterions, string sqlRequest)
        {
            Id = id;
            SqlSearchCriterions = criterions;
            SqlRequest = sqlRequest;
        }

        public ObjId Id { get; set; }
        public List<SqlSearchCriterion> SqlSearchCriterions { get; set; }
        public string SqlRequest { get; set; }
        public int SqlRequestId { get; set; }

        public bool IsNull()
        {
            return Id == null || SqlSearchCriterions == null || SqlSearchCriterions.Count == 0;
        }
    }
}
