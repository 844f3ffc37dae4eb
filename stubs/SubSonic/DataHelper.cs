// Stand-in for SubSonic 2 (no package of it is served): the helper that runs the stand-in's SQL
// against PostgreSQL through Npgsql, on the connection string named "Elbert" in the program's
// config file. Every value goes in as a parameter @p0, @p1, ...
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace SubSonic.Utilities
{
    public static class DataHelper
    {
        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static NpgsqlConnection OpenConnection()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Elbert"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The reader closes its own connection, unless it runs on a SharedDbConnectionScope's.
        /// </summary>
        public static IDataReader ExecuteReader(string sql, IList<object> values)
        {
            NpgsqlCommand command = CreateCommand(sql, values);
            return command.ExecuteReader(command.Connection == SharedDbConnectionScope.Current ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }

        public static object ExecuteScalar(string sql, IList<object> values)
        {
            using (IDataReader reader = ExecuteReader(sql, values))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        private static NpgsqlCommand CreateCommand(string sql, IList<object> values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, SharedDbConnectionScope.Current ?? OpenConnection());
            for (int i = 0; i < values.Count; i++)
            {
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
