/*
 * Works as both an expando source and an expando. An instance made without a parent only serves
 * Initialize, which creates a new instance bound to the node being expanded. Expand then chooses
 * its children by the node's type. The Tables and Views folders are handed this instance as their
 * last argument. A folder reaching Expand reads the schema collection named by its Name, and each
 * table reads the Columns collection restricted to its schema and table name.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.ODBC
{
    /// <summary>
    /// Expands the tree from the data source's schema collections: a database into its Tables and
    /// Views folders, a folder into its tables, a table into its columns.
    /// </summary>
    public class SchemaExpando : IMetadataExpandoSource, IMetadataExpando
    {
        private readonly ODBCConnector connector;
        private readonly IMetadataItem parent;

        public SchemaExpando(ODBCConnector connector, IMetadataItem parent = null)
        {
            this.connector = connector;
            this.parent = parent;
        }

        public IMetadataExpando Initialize(IMetadataItem parent)
        {
            return new SchemaExpando(connector, parent);
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            switch (parent)
            {
                case Database database:
                    return new List<IMetadataItem> { new Folder(database, "Tables", "Tables", null, null, this), new Folder(database, "Views", "Views", null, null, this) };
                case Folder folder:
                    var tables = await connector.GetSchema(folder.Name);
                    return tables.Rows.Cast<DataRow>().Select(r => (IMetadataItem)new TableWithSchema(folder.database, r["TABLE_SCHEM"].ToString(), r["TABLE_NAME"].ToString(), null, this)).ToList();
                case TableWithSchema table:
                    var columns = await connector.GetSchema("Columns", null, table.Schema, table.Name);
                    return columns.Rows.Cast<DataRow>().Select(r => (IMetadataItem)new Column(table.Database, r["COLUMN_NAME"].ToString(), r["TYPE_NAME"].ToString())).ToList();
                // Any other node type, or a null parent, gets an empty list.
                default:
                    return new List<IMetadataItem>();
            }
        }
    }
}
