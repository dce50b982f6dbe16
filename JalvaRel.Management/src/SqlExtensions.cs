/*
 * Extension methods on a SQL text string that each open a new MySQL connection from
 * ConnectionManager.ConnectionString, bind every SimpleParameter by its name and value, run the
 * command, and dispose the command and connection before returning. The non-query variants return
 * nothing, the scalar variant returns a single value, and the table variants copy the whole result
 * into a DataTable that is still usable after the connection closes. No state is shared between
 * calls. The Timeout variants differ only in setting CommandTimeout in seconds.
 */
using MySql.Data.MySqlClient;
using System.Data;

namespace JalvaRel.Management
{
    public static class SqlExtensions
    {
        public static void ExecuteNonQuery(this string commandText, params SimpleParameter[] parameters)
        {
            using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(commandText, connection))
                {
                    // Calling with no arguments gives an empty array, so this check only matters
                    // when a caller passes null explicitly for the params array, in which case
                    // binding is skipped.
                    if (parameters != null)
                    {
                        foreach (var item in parameters)
                            command.Parameters.AddWithValue(item.Name, item.Value);
                    }

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The timeout is in seconds, so 60 lets a long statement run for one minute before the
        /// provider gives up with an exception.
        /// </summary>
        public static void ExecuteNonQueryTimeout(this string commandText, int timeout, params SimpleParameter[] parameters)
        {
            using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(commandText, connection))
                {
                    if (parameters != null)
                    {
                        foreach (var item in parameters)
                            command.Parameters.AddWithValue(item.Name, item.Value);
                    }

                    // Set before ExecuteNonQuery because the limit is read when execution starts.
                    command.CommandTimeout = timeout;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// ADO.NET scalar semantics apply: the value is the first column of the first row, null
        /// when there are no rows, and DBNull when that cell is NULL.
        /// </summary>
        public static object ExecuteScalar(this string commandText, params SimpleParameter[] parameters)
        {
            using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(commandText, connection))
                {
                    foreach (var item in parameters)
                        command.Parameters.AddWithValue(item.Name, item.Value);

                    return command.ExecuteScalar();
                }
            }
        }

        public static DataTable ExecuteTable(this string commandText, params SimpleParameter[] parameters)
        {
            var table = new DataTable();
            using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(commandText, connection))
                {
                    foreach (var item in parameters)
                        command.Parameters.AddWithValue(item.Name, item.Value);
                    // Load reads every row while the connection is still open, so the returned
                    // table does not depend on the connection disposed by the using blocks.
                    table.Load(command.ExecuteReader());
                }
            }

            return table;
        }

        /// <summary>
        /// Same as ExecuteTable, but the command may run for timeout seconds.
        /// </summary>
        public static DataTable ExecuteTableTimeout(this string commandText, int timeout, params SimpleParameter[] parameters)
        {
            var table = new DataTable();
            using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(commandText, connection))
                {
                    command.CommandTimeout = timeout;
                    foreach (var item in parameters)
                        command.Parameters.AddWithValue(item.Name, item.Value);
                    table.Load(command.ExecuteReader());
                }
            }

            return table;
        }
    }
}
