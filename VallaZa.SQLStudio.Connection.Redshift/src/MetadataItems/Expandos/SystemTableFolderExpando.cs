/*
 * Lists the base tables in the pg_catalog and information_schema schemas, ordered by schema then
 * name, as Table items for a tree that is not grouped by schema. A folder with a schema filter is
 * rejected before any connection opens. The DataSet and connection are disposed when the using
 * block ends, after the result list is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{

    class SystemTableFolderExpando : IMetadataExpando
    {
        Folder folder;
        Database database;
        public SystemTableFolderExpando(Database database, Folder folder)
        {
            this.database = database;
            this.folder = folder;
        }
        public async Task<List<IMetadataItem>> Expand()
        {
            string sql = null;
            // Any schema filter throws NotSupportedException, so this folder may only be expanded
            // without one.
            if (this.folder.SchemaFilter != null)
            {
                throw new NotSupportedException("SystemTables not supported while grouping by schema");
            }
            else
            {
                sql = $@"
select TABLE_SCHEMA, TABLE_NAME from 
information_schema.tables
where TABLE_TYPE = 'BASE TABLE' and (TABLE_SCHEMA = 'pg_catalog' or TABLE_SCHEMA = 'information_schema')
order by TABLE_SCHEMA, TABLE_NAME
";
            }


            using (var ds = new DataSet())
            using (var conn = new OdbcConnection(database.Source.ConnectionString))
            {
                conn.Open();
                var adapter = new OdbcDataAdapter(sql, conn);
                await adapter.FillAsync(ds);

                var results = new List<IMetadataItem>();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Schema and table names are trimmed before each Table item is built.
                    results.Add(new Models.Table(database, dr.Field<string>("TABLE_SCHEMA").Trim(), dr.Field<string>("TABLE_NAME").Trim()));
                }

                return results;
            }
        }
    }
}
