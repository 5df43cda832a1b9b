/*
 * Lists the columns of a table or view. It queries all_tab_columns by owner and table name and
 * returns one Column per row, carrying the column's name and data type, in column_id order. The
 * connection is opened from the table's database source and disposed once the rows have been read.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos
{
    class TableExpandoSource : IMetadataExpandoSource
    {
        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            return new TableExpando(parent as TableWithSchema);
        }
    }

    class TableExpando : IMetadataExpando
    {

        private TableWithSchema table;

        public TableExpando(TableWithSchema table)
        {
            this.table = table;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            var results = new List<IMetadataItem>();
            using (var connection = new OracleConnection(table.Database.Source.ConnectionString))
            {
                // Single quotes are doubled so each value stays inside its SQL literal.
                var schema = table.Schema?.Replace("'", "''");
                // Lower-casing here and applying lower() to table_name in the query makes the name
                // match case-insensitively. The owner match stays exact. Name must not be null, or
                // ToLower throws.
                var name = table.Name.ToLower().Replace("'", "''");
                var dataTable = await new MetadataExecutionHelper().Execute($"SELECT COLUMN_NAME, DATA_TYPE FROM all_tab_columns where owner = '{schema}' AND lower(table_name) = '{name}' and column_id IS NOT NULL ORDER BY column_id", connection);
                foreach (DataRow item in dataTable.Rows)
                {
                    results.Add(new Column(table.Database, item.Field<string>("COLUMN_NAME"), item.Field<string>("DATA_TYPE")));
                }
            }
            return results;
        }
    }
}
