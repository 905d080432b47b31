using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class SqlSearchRequest
    {
        public SqlSearchRequest()
        {
            SqlSearchСriterions = new List<SqlSearchCriterion>();
        }

        public SqlSearchRequest(ObjId id, List<SqlSearchCriterion> criterions, string sqlRequest)
        {
            Id = id;
            SqlSearchСriterions = criterions;
            SqlRequest = sqlRequest;
        }

        public ObjId Id { get; set; }
        public List<SqlSearchCriterion> SqlSearchСriterions { get; set; }
        public string SqlRequest { get; set; }
        public int SqlRequestId { get; set; }

        public bool IsNull()
        {
            return Id == null || SqlSearchСriterions == null || SqlSearchСriterions.Count == 0;
        }
    }
}
