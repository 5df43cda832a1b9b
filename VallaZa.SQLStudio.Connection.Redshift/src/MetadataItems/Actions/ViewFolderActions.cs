/*
 * Scripts the definitions of all views in a Redshift database, or in a single schema, for the
 * views folder. It runs one catalog query over ODBC with the connection string of the database
 * passed to the constructor, then joins each returned DDL text into one script with blank lines
 * between.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class ViewFolderActions : IMetadataActionSource
    {
        #region Class Methods

        private Database database;
        private string SchemaFilter;
        /// <summary>
        /// A null SchemaFilter means every schema except pg_catalog and information_schema.
        /// </summary>
        public ViewFolderActions(Database database, string SchemaFilter = null)
        {
            this.database = database;
            this.SchemaFilter = SchemaFilter;
        }
        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            List<MetadataAction> list = new List<MetadataAction>
            {
                new MetadataAction("Script All", ScriptViews),
            };

            return list;
        }

        private async Task<string> ScriptViews()
        {

            DataSet ds = new DataSet();

            // Each ddl value starts with a commented-out DROP VIEW line; CREATE OR REPLACE VIEW is
            // prefixed only when the view has columns, otherwise the bare view definition follows.
            string sql = $@"
SELECT 
    n.nspname AS schemaname
    ,c.relname AS viewname
    ,'--DROP VIEW ' + QUOTE_IDENT(n.nspname) + '.' + QUOTE_IDENT(c.relname) + ';\n'
    + CASE 
     	WHEN c.relnatts > 0 then 'CREATE OR REPLACE VIEW ' + QUOTE_IDENT(n.nspname) + '.' + QUOTE_IDENT(c.relname) + ' AS\n' + COALESCE(pg_get_viewdef(c.oid, TRUE), '')
     	ELSE  COALESCE(pg_get_viewdef(c.oid, TRUE), '') END AS ddl
FROM 
    pg_catalog.pg_class AS c
INNER JOIN
    pg_catalog.pg_namespace AS n
    ON c.relnamespace = n.oid
WHERE relkind = 'v' and {(SchemaFilter == null ? "n.nspname != 'pg_catalog' AND n.nspname != 'information_schema'" : "n.nspname = ?")}
order by n.nspname, c.relname
";
            StringBuilder sb;
            using (OdbcConnection conn = new OdbcConnection(database.Source.ConnectionString))
            {
                conn.Open();

                OdbcDataAdapter adapter = new OdbcDataAdapter(sql, conn);
                // ODBC binds the ? placeholder by position, not by the name given here.
                if (SchemaFilter != null)
                    adapter.SelectCommand.Parameters.AddWithValue("nspname", SchemaFilter);
                adapter.Fill(ds);
            }

            sb = new StringBuilder();

            // Rows keep the query order, by schema and then by view name.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                sb.AppendLine(row["ddl"].ToString());
                sb.AppendLine();
            }

            return await Task.FromResult(sb.ToString());
        }


        #endregion
    }
}
