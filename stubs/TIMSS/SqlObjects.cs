// Stand-in for the ERP API: insert and update requests on the app server's tables.
using System.Collections.Generic;

namespace TIMSS.SqlObjects
{
    /// <summary>
    /// A request's values by column.
    /// </summary>
    public class QueryParameterCollection : Dictionary<string, object>
    {
        public void Add(string tableName, string columnName, string parameterName, object value)
        {
            this[columnName] = value;
        }
    }

    public abstract class SqlRequest
    {
        protected SqlRequest(string tableName)
        {
            TableName = tableName;
        }

        internal string TableName { get; }
        public QueryParameterCollection QueryParameters { get; } = new QueryParameterCollection();
    }

    public class InsertRequest : SqlRequest
    {
        public InsertRequest(string tableName) : base(tableName)
        {
        }
    }

    public class UpdateRequest : SqlRequest
    {
        public UpdateRequest(string tableName) : base(tableName)
        {
        }

        public QueryParameterCollection UpdateParameters { get; } = new QueryParameterCollection();
    }

    public class QueryRequest
    {
        public QueryRequest(SqlRequest request, object context)
        {
            Request = request;
        }

        internal SqlRequest Request { get; }
    }

    public class QueryRequestCollection : List<QueryRequest>
    {
    }
}
