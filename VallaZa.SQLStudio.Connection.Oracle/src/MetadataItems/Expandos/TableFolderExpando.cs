/*
 * Expands a Tables folder into the tables owned by the folder's schema filter, read from
 * ALL_TABLES and ordered by owner and name. Each row becomes a TableWithSchema with a TableAction,
 * which gives the select and script menu entries, and a TableExpandoSource, which lists the
 * columns when the table is expanded.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Actions;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos
{
    class TableFolderExpandoSource : IMetadataExpandoSource
    {
        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            return new TableFolderExpando(parent as Folder);
        }
    }

    class TableFolderExpando : IMetadataExpando
    {
        private Folder folder;

        public TableFolderExpando(Folder folder)
        {
            this.folder = folder;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            var results = new List<IMetadataItem>();
            using (var connection = new OracleConnection(folder.database.Source.ConnectionString))
            {
                // The filter is pasted into a string literal, so single quotes are doubled to keep
                // it inside the literal.
                var schemaFilter = folder.SchemaFilter?.Replace("'", "''");
                var dataTable = await new MetadataExecutionHelper().Execute($"SELECT OWNER, TABLE_NAME FROM ALL_TABLES where owner = '{schemaFilter}' order by OWNER, TABLE_NAME", connection);
                foreach (DataRow item in dataTable.Rows)
                {
                    results.Add(new TableWithSchema(folder.database, item.Field<string>("OWNER"), item.Field<string>("TABLE_NAME"), new TableAction(), new TableExpandoSource()));
                }
            }
            return results;
        }
    }
}
