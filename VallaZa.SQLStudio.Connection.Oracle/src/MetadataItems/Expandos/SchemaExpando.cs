/*
 * Expands a schema node into a Tables folder and a Views folder. Both are tied to the schema's
 * database, and each receives the schema's DisplayName. The folders get the table or view expando
 * source, which lists that schema's tables or views when the folder is opened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;
using System.Data.OracleClient;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Actions;

namespace VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos
{
    class SchemaExpandoSource : IMetadataExpandoSource
    {
        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            return new SchemaExpando(parent as Schema);
        }
    }


    class SchemaExpando : IMetadataExpando
    {
        private Schema schema;

        public SchemaExpando(Schema schema)
        {
            this.schema = schema;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            // Only the Tables folder gets an action source, so the Views folder has no script
            // menu.
            return await Task.FromResult(new List<IMetadataItem>()
            {
                new Folder(schema.database, "Tables", "Tables", schema.DisplayName, new TableFolderAction(),new TableFolderExpandoSource()),
                new Folder(schema.database, "Views", "Views", schema.DisplayName, null,new ViewFolderExpandoSource())
            });
        }
    }
}
