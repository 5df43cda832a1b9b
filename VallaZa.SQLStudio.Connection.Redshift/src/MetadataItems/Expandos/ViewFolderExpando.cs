/*
 * Lists user views as View items, either for the one schema named by the folder's SchemaFilter or
 * for every schema except pg_catalog and information_schema. In the ungrouped tree a System Views
 * folder is placed first, ahead of the views. Results are ordered by schema, then view name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{
    class ViewFolderExpando : IMetadataExpando
    {
        Folder folder;
        Database database;
        public ViewFolderExpando(Database database, Folder folder)
        {
            this.database = database;
            this.folder = folder;
        }
        public async Task<List<IMetadataItem>> Expand()
        {
            string sql = null;
            if (this.folder.SchemaFilter != null)
            {
                // The ? marker is bound by position in ODBC, so the '@schema' name given to the
                // parameter below is not used to match it.
                sql = $@"
select TABLE_SCHEMA, TABLE_NAME from 
information_schema.tables
where TABLE_TYPE = 'VIEW' and TABLE_SCHEMA = ?
order by TABLE_SCHEMA, TABLE_NAME
";
            }
            else
            {
                sql = $@"
select TABLE_SCHEMA, TABLE_NAME from 
information_schema.tables
where TABLE_TYPE = 'VIEW' and (TABLE_SCHEMA != 'pg_catalog' and TABLE_SCHEMA != 'information_schema')
order by TABLE_SCHEMA, TABLE_NAME
";
            }


            using (var ds = new DataSet())
            using (var conn = new OdbcConnection(database.Source.ConnectionString))
            {
                conn.Open();
                var adapter = new OdbcDataAdapter(sql, conn);
                if (this.folder.SchemaFilter != null)
                {
                    // Added only when filtering, since only that query contains a ? marker.
                    adapter.SelectCommand.Parameters.AddWithValue("@schema", this.folder.SchemaFilter);
                }
                await adapter.FillAsync(ds);

                var results = new List<IMetadataItem>();
                // System Views is added only in the ungrouped tree, which fits
                // SystemViewFolderExpando throwing for a schema-filtered folder.
                if (!database.GroupBySchema)
                {
                    results.Add(new Folder(this.database, "System Views", "SystemViews"));
                }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Schema and view names are trimmed before each View item is built.
                    results.Add(new Models.View(database, dr.Field<string>("TABLE_SCHEMA").Trim(), dr.Field<string>("TABLE_NAME").Trim()));
                }

                return results;
            }
        }
    }
}
