/*
 * Produces the fixed folders under a schema, Tables, External Tables, Views and Functions, each
 * filtered by the schema's display name, but only when the database groups by schema; otherwise
 * the list is empty. No query runs, so the completed task is returned directly without async.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{
    class SchemaGroupFolderExpando : IMetadataExpando
    {
        private Database database;
        private Schema schema;

        public SchemaGroupFolderExpando(Database database, Schema schema)
        {
            this.database = database;
            this.schema = schema;
        }
        public Task<List<IMetadataItem>> Expand()
        {
            var items = new List<IMetadataItem>();

            if (database.GroupBySchema)
            {
                items.Add(new Folder(database, "Tables", "Tables", schema.DisplayName,
                    new TableFolderActions(database, schema.DisplayName)));
                // External Tables is the one folder here created without an action source.
                items.Add(new Folder(database, "External Tables", "ExternalTables", schema.DisplayName));
                items.Add(new Folder(database, "Views", "Views", schema.DisplayName, new ViewFolderActions(database, schema.DisplayName)));
                items.Add(new Folder(database, "Functions", "Functions", schema.DisplayName, new FunctionFolderActions()));
            }

            return Task.FromResult(items);
        }
    }
}
