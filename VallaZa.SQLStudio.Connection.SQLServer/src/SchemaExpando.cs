using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.SQLServer
{
    /// <summary>
    /// Expands the tree from the data source's schema collections: a database into its Tables and
    /// Views folders, a folder into its tables, a table into its columns.
    /// </summary>
    public class SchemaExpando : IMetadataExpandoSource, IMetadataExpando
    {
        private readonly SQLServerConnector connector;
        private readonly IMetadataItem parent;

        public SchemaExpando(SQLServerConnector connector, IMetadataItem parent = null)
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
                    // SQL Server's Tables collection holds views too, so tables are asked for by type.
                    var tables = folder.Name == "Tables" ? await connector.GetSchema("Tables", null, null, null, "BASE TABLE") : await connector.GetSchema("Views");
                    return tables.Rows.Cast<DataRow>().Select(r => (IMetadataItem)new TableWithSchema(folder.database, r["TABLE_SCHEMA"].ToString(), r["TABLE_NAME"].ToString(), null, this)).ToList();
                case TableWithSchema table:
                    var columns = await connector.GetSchema("Columns", null, table.Schema, table.Name);
                    return columns.Rows.Cast<DataRow>().Select(r => (IMetadataItem)new Column(table.Database, r["COLUMN_NAME"].ToString(), r["DATA_TYPE"].ToString())).ToList();
                default:
                    return new List<IMetadataItem>();
            }
        }
    }
}
