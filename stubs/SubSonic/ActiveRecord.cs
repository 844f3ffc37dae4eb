// Stand-in for SubSonic 2's ActiveRecord<T> and ActiveList<T, TList>, the base classes of the
// generated data layer: a record keeps its column values by column name and knows which of them
// were set since it was made or loaded.
using System.Collections.Generic;
using System.Data;
using System.Text;
using SubSonic.Utilities;

namespace SubSonic
{
    public abstract class ActiveRecord<T> where T : ActiveRecord<T>, new()
    {
        private TableSchema.Table _schema;
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private List<string> _dirtyColumns = new List<string>();
        private bool _isNew = true;

        protected ActiveRecord(TableSchema.Table schema)
        {
            _schema = schema;
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// The record whose primary key is id, or null when there is no such row.
        /// </summary>
        public static T FetchByID(object id)
        {
            T item = new T();
            using (IDataReader reader = FetchByParameter(item._schema.PrimaryKey, Comparison.Equals, id))
            {
                if (!reader.Read())
                {
                    return null;
                }
                item.Load(reader);
            }
            return item;
        }

        /// <summary>
        /// The rows whose column equals value (Equals is the only comparison here).
        /// </summary>
        public static IDataReader FetchByParameter(string columnName, Comparison comparison, object value)
        {
            return new Query(new T()._schema).WHERE(columnName, value).ExecuteReader();
        }

        protected TValue GetColumnValue<TValue>(string columnName)
        {
            object value;
            return _values.TryGetValue(columnName, out value) && value != null ? (TValue)value : default(TValue);
        }

        protected void SetColumnValue(string columnName, object value)
        {
            _values[columnName] = value;
            if (!_dirtyColumns.Contains(columnName))
            {
                _dirtyColumns.Add(columnName);
            }
        }

        internal void Load(IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                _values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            _dirtyColumns.Clear();
            _isNew = false;
        }

        /// <summary>
        /// A new record is inserted and takes the key that the database generated; a loaded one
        /// updates, by its key, only the columns set since.
        /// </summary>
        public void Save()
        {
            List<object> values = new List<object>();
            List<string> columns = new List<string>();
            foreach (string column in _dirtyColumns)
            {
                if (column != _schema.PrimaryKey)
                {
                    columns.Add(DataHelper.Quote(column));
                    values.Add(_values[column]);
                }
            }

            StringBuilder sql = new StringBuilder();
            if (_isNew)
            {
                sql.AppendFormat("INSERT INTO {0} ({1}) VALUES (", DataHelper.Quote(_schema.Name), string.Join(", ", columns.ToArray()));
                for (int i = 0; i < values.Count; i++)
                {
                    sql.AppendFormat(i == 0 ? "@p{0}" : ", @p{0}", i);
                }
                sql.AppendFormat(") RETURNING {0}", DataHelper.Quote(_schema.PrimaryKey));
                _values[_schema.PrimaryKey] = DataHelper.ExecuteScalar(sql.ToString(), values);
                _isNew = false;
            }
            else if (columns.Count > 0)
            {
                sql.AppendFormat("UPDATE {0} SET ", DataHelper.Quote(_schema.Name));
                for (int i = 0; i < columns.Count; i++)
                {
                    sql.AppendFormat(i == 0 ? "{0} = @p{1}" : ", {0} = @p{1}", columns[i], i);
                }
                sql.AppendFormat(" WHERE {0} = @p{1}", DataHelper.Quote(_schema.PrimaryKey), values.Count);
                values.Add(_values[_schema.PrimaryKey]);
                DataHelper.ExecuteScalar(sql.ToString(), values);
            }
            _dirtyColumns.Clear();
        }
    }

    public abstract class ActiveList<T, TList> : List<T>
        where T : ActiveRecord<T>, new()
        where TList : ActiveList<T, TList>, new()
    {
        public void LoadAndCloseReader(IDataReader reader)
        {
            while (reader.Read())
            {
                T item = new T();
                item.Load(reader);
                Add(item);
            }
            reader.Close();
        }
    }
}
