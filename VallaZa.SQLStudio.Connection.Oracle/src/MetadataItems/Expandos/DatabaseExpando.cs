/*
 * Builds the first level under a database node. Without schema grouping it returns two fixed
 * folders named Tables and Schemas, which have no schema filter, action or expando source. With
 * schema grouping it queries ALL_USERS and returns one Schema per user name, in name order. Each
 * Schema gets a SchemaExpandoSource, so expanding it continues in SchemaExpando.
 */
using VallaZa.SQLStudio.Connection.MetadataModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.OracleClient;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos
{
    public class DatabaseExpandoSource : IMetadataExpandoSource
    {
        /// <summary>
        /// If the parent is not a Database, a null database is stored, and the failure only shows
        /// when Expand reads it.
        /// </summary>
        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            return new DatabaseExpando(parent as Database);
        }
    }

    public class DatabaseExpando : IMetadataExpando
    {
        private Database database;

        public DatabaseExpando(Database database)
        {
            this.database = database;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            var result = new List<IMetadataItem>();

            if (!database.GroupBySchema)
            {
                result.Add(new Folder(database, "Tables", "Tables", null, null, null));
                result.Add(new Folder(database, "Schemas", "Schemas", null, null, null));
            }
            else
            {
                using (var connection = new OracleConnection(database.Source.ConnectionString))
                {
                    var dataTable = await new MetadataExecutionHelper().Execute("SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME", connection);
                    foreach (DataRow row in dataTable.Rows)
                    {
                        result.Add(new Schema(database, row.Field<string>("USERNAME"), null, new SchemaExpandoSource()));
                    }
                }
            }

            // Awaiting Task.FromResult just hands back the list that was built above.
            return await Task.FromResult(result);
        }
    }
}
