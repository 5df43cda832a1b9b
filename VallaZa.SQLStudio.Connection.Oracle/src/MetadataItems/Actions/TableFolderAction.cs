using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.MetadataModels;

#pragma warning disable 1591

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Actions
{
    internal class TableFolderAction : IMetadataActionSource
    {
        List<MetadataAction> IMetadataActionSource.Actions(IMetadataItem trigger)
        {
            Folder folder = trigger as Folder;

            return new List<MetadataAction>
            {
                new MetadataAction("Script Tables", async () => await ScriptTable(folder))
            };
        }

        private async Task<string> ScriptTable(Folder folder)
        {
            // Doubling single quotes keeps the schema name inside the quoted literal it is placed
            // in below.
            string schema = folder.SchemaFilter?.Replace("'", "''");
            // Each row is one script line, so row order is what makes the script: column_id 1
            // opens the drop comment and the create statement, ids below mxr (the table's highest
            // column_id) add "  ," lines, and the last closes it. A one-column table opens and
            // closes it on its one line.
            string query = $@"select case when a.column_id = 1 then ('-'||'-drop table '||a.owner||'.'||a.table_name||';'||'create table  '||a.owner||'.'||a.table_name||'(  '||a.column_name||' '||a.data_type||'('||a.data_length||')'||case when mxr = 1 then ') DISTSTYLE AUTO;' else '' end)
when a.column_id>1 and a.column_id < mxr then '  ,' ||a.column_name||' '||a.data_type||'('||data_length||')'
else ('  ,' ||a.column_name||' '||a.data_type ||'('||data_length||')'||') DISTSTYLE AUTO' ||';')  end
from all_tab_cols a 
inner join (select owner, table_name, max(column_id) as mxr from all_tab_cols where column_id is not null group by owner, table_name) c on c.owner = a.owner and c.table_name = a.table_name
where a.owner = '{schema}'  and column_id is not null
order by a.owner, a.table_name, a.column_id
";
            using (OracleConnection connection = new OracleConnection(folder.database.Source.ConnectionString))
            {
                DataTable dataTable = await new MetadataExecutionHelper().Execute(query, connection);
                StringBuilder builder = new StringBuilder();
                foreach (DataRow row in dataTable.Rows)
                {
                    // Column 0 holds the single computed script line of each row.
                    builder.AppendLine(row[0].ToString());
                }

                return builder.ToString();
            }
        }
    }
}
