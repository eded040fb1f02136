using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer
{
    /// <summary>
    /// Reads the DMS database (SQL Server) that the desktop parts write. Tables as dmslib/dmslib.sql creates them (JobList, JobUnits, JobChannels,
    /// JobEvents, JobProperties) and one data table per job and unit, [identifier_unitConnection] (Id, DateTime, [channel] …).
    /// </summary>
    public class SqlDatabase
    {
        private readonly string connectionString;

        public SqlDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public static string Quote(string identifier) => "[" + identifier.Replace("]", "]]") + "]";

        // The same rule as dmslib's DB.GetDataTableName.
        public static string DataTableName(string identifier, string unitConnection) => Quote(identifier + "_" + unitConnection);

        public async Task<List<Dictionary<string, object>>> Query(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                await connection.OpenAsync();
                using (var reader = await command.ExecuteReaderAsync())
                {
                    var rows = new List<Dictionary<string, object>>();
                    while (await reader.ReadAsync())
                    {
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
                    }
                    return rows;
                }
            }
        }
    }
}
