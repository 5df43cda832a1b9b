/*
 * Describes a table or view node, shown as schema.name. Its actions and columns come from optional
 * sources that are handed the node itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    /// <summary>
    /// A table or view of a schema; its children are its columns.
    /// </summary>
    public class TableWithSchema : ISchemedMetadataItem, IMetadataExpando
    {
        public Database Database { get; }

        public string Schema { get; }

        public string Name { get; }

        public IMetadataActionSource actionsource { get; }

        public IMetadataExpandoSource expandoSource { get; }

        public TableWithSchema(Database database, string Schema, string Name, IMetadataActionSource actionsource, IMetadataExpandoSource expandoSource)
        {
            this.Database = database;
            this.Schema = Schema;
            this.Name = Name;
            this.actionsource = actionsource;
            this.expandoSource = expandoSource;
        }

        /// <summary>
        /// This is the unquoted form shown in the tree, for example dbo.Orders.
        /// </summary>
        public string DisplayName => string.Format("{0}.{1}", Schema, Name);

        /// <summary>
        /// Each part is quoted separately, so dbo and Orders under bracket quoting give
        /// [dbo].[Orders]. Database is read without a null check here, unlike in Schema.
        /// </summary>
        public string DragText => string.Format("{0}.{1}", Database.SystemFormatter(Schema), Database.SystemFormatter(Name));

        public List<MetadataAction> Actions => actionsource != null ? actionsource.Actions(this) : new List<MetadataAction>();

        public string IconPath => "/Resources/insert-table-2.png";

        public bool ShowRefresh => true;

        public bool ShowFilter => false;

        /// <summary>
        /// The node is expandable only when an expando source was given, so a table without one
        /// shows no expand arrow.
        /// </summary>
        public bool IsExpandable => expandoSource != null;

        async Task<List<IMetadataItem>> IMetadataExpando.Expand()
        {
            if (expandoSource != null)
                return await expandoSource.Initialize(this).Expand();
            return new List<IMetadataItem>();
        }
    }
}
