// Stand-in for netExtensionLib.Sql of the maker's general library: data-access helpers over
// ADO.NET, written from their callers.
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace netExtensionLib.Sql
{
    public static class SqlExtensions
    {
        /// <summary>
        /// The cell converted to T; a NULL cell gives default(T).
        /// </summary>
        public static T GetCellAs<T>(this DataRow row, string column)
        {
            var value = row[column];
            if (value == null || value == DBNull.Value)
                return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
        }

        public static bool HasColumn(this DbDataReader reader, string column)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool IsNull(this DbDataReader reader, string column) => reader.IsDBNull(reader.GetOrdinal(column));

        public static DataTable ExecuteTable(this DbCommand command)
        {
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
                table.Load(reader);
            return table;
        }

        public static async Task<DataTable> ExecuteTableAsync(this DbCommand command)
        {
            var table = new DataTable();
            using (var reader = await command.ExecuteReaderAsync())
                table.Load(reader);
            return table;
        }
    }
}
