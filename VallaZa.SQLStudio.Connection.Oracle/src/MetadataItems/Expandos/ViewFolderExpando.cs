/*
 * Expands a Views folder into the views owned by the folder's schema filter, read from ALL_VIEWS
 * and ordered by owner and name. Views reuse TableWithSchema and TableExpandoSource, so expanding
 * a view runs the same column query by owner and name.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos
{
    class ViewFolderExpandoSource : IMetadataExpandoSource
    {
        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            return new ViewFolderExpando(parent as Folder);
        }
    }

    class ViewFolderExpando : IMetadataExpando
    {

        private Folder folder;

        public ViewFolderExpando(Folder folder)
        {
            this.folder = folder;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            var results = new List<IMetadataItem>();
            using (var connection = new OracleConnection(folder.database.Source.ConnectionString))
            {
                var schemaFilter = folder.SchemaFilter?.Replace("'", "''");
                var dataTable = await new MetadataExecutionHelper().Execute($"SELECT OWNER, VIEW_NAME FROM ALL_VIEWS where owner = '{schemaFilter}' order by OWNER, VIEW_NAME", connection);
                foreach (DataRow item in dataTable.Rows)
                {
                    // The action source is null, so view nodes get no TableAction entries.
                    results.Add(new TableWithSchema(folder.database, item.Field<string>("OWNER"), item.Field<string>("VIEW_NAME"), null, new TableExpandoSource()));
                }
            }
            return results;
        }
    }
}
