/*
 * Runs single INSERT, UPDATE or DELETE statements on a MySQL database from column and value pairs
 * collected on a QuickQuery. AddWhere pairs become an AND-joined WHERE clause, and AddSet pairs
 * become the SET list or the column and value lists. Values are sent as numbered parameters, while
 * table and column names are placed in backticks as given. Each statement opens and closes its own
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace JalvaRel.Management
{
    /// <summary>
    /// The connection string of the monitoring database, set by the library's caller.
    /// </summary>
    public static class ConnectionManager
    {
        /// <summary>
        /// The parameterless QuickQuery constructor reads this when the query is created, so it
        /// must be set before then.
        /// </summary>
        public static string ConnectionString { get; set; }
    }

    public class SimpleParameter
    {
        public SimpleParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// Builds and runs one parameterised statement on a table from the columns given: AddWhere
    /// feeds Delete and UpdateTable, AddSet feeds UpdateTable and Insert.
    /// </summary>
    public class QuickQuery
    {
        private readonly string _connectionString;
        private readonly List<KeyValuePair<string, object>> _where = new List<KeyValuePair<string, object>>();
        private readonly List<KeyValuePair<string, object>> _set = new List<KeyValuePair<string, object>>();

        public QuickQuery() : this(ConnectionManager.ConnectionString)
        {
        }

        public QuickQuery(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void AddWhere(string column, object value) => _where.Add(new KeyValuePair<string, object>(column, value));

        public void AddSet(string column, object value) => _set.Add(new KeyValuePair<string, object>(column, value));

        public void Delete(string table) => Run($"DELETE FROM `{table}`{Where()}");

        public void UpdateTable(string table) =>
            Run($"UPDATE `{table}` SET {string.Join(", ", _set.Select((s, i) => $"`{s.Key}`=@s{i}"))}{Where()}");

        /// <summary>
        /// Returns the id the database gave the new row.
        /// </summary>
        public long Insert(string table) =>
            Run($"INSERT INTO `{table}` ({string.Join(", ", _set.Select(s => $"`{s.Key}`"))}) VALUES ({string.Join(", ", _set.Select((s, i) => $"@s{i}"))})");

        /// <summary>
        /// Without any AddWhere this is empty, so Delete and UpdateTable then touch every row of
        /// the table.
        /// </summary>
        private string Where() =>
            _where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", _where.Select((w, i) => $"`{w.Key}`=@w{i}"));

        private long Run(string sql)
        {
            using (var connection = new MySqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(sql, connection))
                {
                    for (int i = 0; i < _where.Count; i++)
                        command.Parameters.AddWithValue("@w" + i, _where[i].Value ?? DBNull.Value);
                    for (int i = 0; i < _set.Count; i++)
                        command.Parameters.AddWithValue("@s" + i, _set[i].Value ?? DBNull.Value);
                    command.ExecuteNonQuery();
                    return command.LastInsertedId;
                }
            }
        }
    }
}
