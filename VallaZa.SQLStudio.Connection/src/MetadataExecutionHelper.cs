/*
 * Runs one SQL text for metadata lookups and returns its first result set as a DataTable. Execute
 * opens the connection when it is closed and runs the command with a fixed 10-second timeout, with
 * no cancellation and no row limit. It disposes the command and the reader before returning, and
 * any later result sets are not read.
 */
using NLog;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Isolated Class with only Async Method for executing SQL statements - should not execute UI code in this method
    /// </summary>
    public class MetadataExecutionHelper
    {
        // Logger for this class
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public async Task<DataTable> Execute(string sql, DbConnection conn)
        {
            using DbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = 10; // seconds
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;

            if (conn.State == ConnectionState.Closed)
                await conn.OpenAsync();

            using (var rd = await cmd.ExecuteReaderAsync())
            {
                var result = new DataTable();
                await PopulateDataTable(rd, result);
                return result;
            }
        }

        /// <summary>
        /// Builds the columns the same way as the query path does: sorted by ordinal, repeated
        /// names suffixed as Id, Id1 and Id2, and captions left unsuffixed. It then reads every row
        /// without a limit.
        /// </summary>
        private async Task PopulateDataTable(DbDataReader reader, DataTable result)
        {
            var schemaTable = reader.GetSchemaTable().Rows.Cast<DataRow>()
            .Select(dr => new
            {
                ColumnName = dr.Field<string>("ColumnName"),
                ColumnOrdinal = dr.Field<int>("ColumnOrdinal"),
                DataType = dr.Field<Type>("DataType")
            })
            .OrderBy(r => r.ColumnOrdinal)
            .ToList();

            // Columns
            foreach (var rd in schemaTable.OrderBy(r => r.ColumnOrdinal))
            {
                var count = schemaTable.Count(c => c.ColumnName == rd.ColumnName && c.ColumnOrdinal < rd.ColumnOrdinal);
                var newc = result.Columns.Add((rd.ColumnName + (count > 0 ? count.ToString() : "")), rd.DataType);
                newc.Caption = rd.ColumnName;
            }

            // Rows
            while (await reader.ReadAsync())
            {
                var row = result.NewRow();
                // Values, DBNull included, are copied by position, which depends on column i
                // matching reader ordinal i.
                for (int i = 0; i < schemaTable.Count; i++)
                {
                    object valueFromReader = reader.GetValue(i);
                    row[i] = valueFromReader;
                }

                result.Rows.Add(row);
            }
        }
    }
}
