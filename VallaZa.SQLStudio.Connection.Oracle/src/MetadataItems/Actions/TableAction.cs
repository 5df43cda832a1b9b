/*
 * Supplies the actions offered on a table node. Each action builds SQL text asynchronously. One
 * action lists the table's columns through the table's own expando source and builds a row-limited
 * SELECT from them. The other runs a catalog query over all_tab_cols that writes a create-table
 * script one column per row, then joins those rows into a single string. Both take the table from
 * the trigger item, cast to TableWithSchema.
 */
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using VallaZa.SQLStudio.Connection.MetadataModels;
using Oracle.ManagedDataAccess.Client;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Actions
{
    class TableAction : IMetadataActionSource
    {
        /// <summary>
        /// If the trigger is not a TableWithSchema, table is null. The actions are still built, and
        /// the failure only shows when an action runs.
        /// </summary>
        List<MetadataAction> IMetadataActionSource.Actions(IMetadataItem trigger)
        {
            var table = trigger as TableWithSchema;

            return new List<MetadataAction>
            {
                new MetadataAction("Select top 1000", async ()=> await ScriptSelectTop1000(table)),
                null,
                new MetadataAction("Script All", async ()=> await ScriptTable(table))
            };
        }

        private async System.Threading.Tasks.Task<string> ScriptSelectTop1000(TableWithSchema table)
        {
            // Expands the table through its expando source to get its columns, in the order that
            // source returns them.
            var columns = await table.expandoSource.Initialize(table).Expand();
            // Each column's DragText is joined with a comma and a line break. For columns A and B
            // this gives "SELECT A,\r\nB". FETCH FIRST 1000 ROWS ONLY caps the rows returned.
            return $@"SELECT {string.Join(",\r\n", columns.Select(g=> g.DragText))}
from {table.DragText}
FETCH FIRST 1000 ROWS ONLY";
        }

        private async System.Threading.Tasks.Task<string> ScriptTable(TableWithSchema table)
        {
            // Doubling single quotes keeps the schema and table names inside the SQL string
            // literals they are pasted into.
            var schema = table.Schema?.Replace("'", "''");
            var name = table.Name?.Replace("'", "''");
            // Each column becomes one output row: the first row opens the script, middle rows add
            // a column, and the row where column_id equals mxr closes it (the first row too, when
            // it is the only one).
            var table_script = $@"select case when a.column_id = 1 then ('-'||'-drop table '||a.owner||'.'||a.table_name||';'||'create table  '||a.owner||'.'||a.table_name||'(  '||a.column_name||' '||a.data_type||'('||a.data_length||')'||case when mxr = 1 then ') DISTSTYLE AUTO;' else '' end)
when a.column_id>1 and a.column_id < mxr then '  ,' ||a.column_name||' '||a.data_type||'('||data_length||')'
else ('  ,' ||a.column_name||' '||a.data_type ||'('||data_length||')'||') DISTSTYLE AUTO' ||';')  end
from all_tab_cols a 
inner join (select owner, table_name, max(column_id) as mxr from all_tab_cols where column_id is not null group by owner, table_name) c on c.owner = a.owner and c.table_name = a.table_name
where a.owner = '{schema}' and a.TABLE_NAME = '{name}' and column_id is not null
order by a.owner, a.table_name, a.column_id
";
            using (var connection = new OracleConnection(table.Database.Source.ConnectionString))
            {
                var result = await new MetadataExecutionHelper().Execute(table_script, connection);
                var scriptText = new StringBuilder();
                // Column 0 of each result row is one script line. The rows arrive ordered by
                // column_id, so the lines are appended in column order.
                foreach (System.Data.DataRow row in result.Rows)
                {
                    scriptText.AppendLine(row[0].ToString());
                }
                return scriptText.ToString();
            }
        }
    }
}
