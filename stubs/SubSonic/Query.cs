// Stand-in for SubSonic 2's Query: a SELECT * or DELETE on one table, whose WHERE, AND and
// AddWhere each add a "column = value" test. Table and column names are quoted as written.
using System.Collections.Generic;
using System.Data;
using System.Text;
using SubSonic.Utilities;

namespace SubSonic
{
    public enum QueryType
    {
        Select,
        Delete
    }

    /// <summary>
    /// Equals is the only member here, unlike SubSonic 2's Comparison, which also has NotEquals,
    /// Like, GreaterThan and other operators.
    /// </summary>
    public enum Comparison
    {
        Equals
    }

    public class TableSchema
    {
        public class Table
        {
            private string _name;
            private string _primaryKey;

            public Table(string name, string primaryKey)
            {
                _name = name;
                _primaryKey = primaryKey;
            }

            public string Name
            {
                get { return _name; }
            }

            public string PrimaryKey
            {
                get { return _primaryKey; }
            }
        }
    }

    public class Query
    {
        private string _tableName;
        private QueryType _queryType = QueryType.Select;
        private List<string> _columns = new List<string>();
        private List<object> _values = new List<object>();

        public Query(string tableName)
        {
            _tableName = tableName;
        }

        public Query(TableSchema.Table table)
            : this(table.Name)
        {
        }

        public QueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; }
        }

        public Query WHERE(string columnName, object value)
        {
            return AddWhere(columnName, value);
        }

        public Query AND(string columnName, object value)
        {
            return AddWhere(columnName, value);
        }

        public Query AddWhere(string columnName, object value)
        {
            _columns.Add(columnName);
            _values.Add(value);
            return this;
        }

        public void Execute()
        {
            ExecuteReader().Close();
        }

        public IDataReader ExecuteReader()
        {
            StringBuilder sql = new StringBuilder(_queryType == QueryType.Delete ? "DELETE FROM " : "SELECT * FROM ");
            sql.Append(DataHelper.Quote(_tableName));
            for (int i = 0; i < _columns.Count; i++)
            {
                sql.Append(i == 0 ? " WHERE " : " AND ").Append(DataHelper.Quote(_columns[i])).Append(" = @p").Append(i);
            }
            return DataHelper.ExecuteReader(sql.ToString(), _values);
        }

        public DataSet ExecuteDataSet()
        {
            DataSet dataSet = new DataSet();
            DataTable table = new DataTable(_tableName);
            using (IDataReader reader = ExecuteReader())
            {
                table.Load(reader);
            }
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
