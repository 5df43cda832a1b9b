/*
 * Queries the database item's own connection for schemas whose owner id is above 1 and returns one
 * Schema item per name, trimmed and in name order. The Database given to the constructor is passed
 * on to each Schema, so later expansions below it use the same connection details.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{
    class SchemaFolderExpando : IMetadataExpando
    {
        Database Database;
        public SchemaFolderExpando(Database Database)
        {
            this.Database = Database;
        }
        public async Task<List<IMetadataItem>> Expand()
        {
            string sql = @"
SELECT nspname
from pg_catalog.pg_namespace
where nspowner > 1
order by nspname
";
            var results = new List<IMetadataItem>();
            var ds = new DataSet();

            using (var conn = new OdbcConnection(Database.Source.ConnectionString))
            {
                
                conn.Open();
                var da = new OdbcDataAdapter(sql, conn);
                await da.FillAsync(ds);
                 
            }

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                results.Add(new Schema(Database, dr.Field<string>("nspname").Trim()));
            }

            return results;
        }
    }
}
