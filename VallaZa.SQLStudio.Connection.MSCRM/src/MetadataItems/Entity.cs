/*
 * Represents a CRM entity as an expandable metadata item that offers a "Select top 1000" action.
 * Expand fetches the entity's details from the shared metadata cache once and turns the chosen
 * attributes into Column items. It stores that list for later calls. The script action builds its
 * column list from the same Expand result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
    public class Entity : IMetadataItem, IExpand
    {
        private VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache;

        public Database Database { get; set; }
        public string Name { get; set; }
        public string PrimaryKeyField { get; set; }
        public string PrimaryNameField { get; set; }
        public string LocalizedName { get; set; }
        public bool IsSelected { get { return false; } }

        #region Constructors

        /// <summary>
        /// DisplayName is stored as LocalizedName and LogicalName as Name, so Name is what queries
        /// and drag text use.
        /// </summary>
        public Entity(VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache, Database Database, string DisplayName, string LogicalName, string PrimaryKeyField, string PrimaryNameField)
        {
            this.metadataCache = metadataCache;
            this.Database = Database;
            this.LocalizedName = DisplayName;
            this.Name = LogicalName;
            this.PrimaryKeyField = PrimaryKeyField;
            this.PrimaryNameField = PrimaryNameField;
        }

        #endregion Constructors

        #region IMetadataItem

        public string DisplayName
        {
            get { return $"{Name} ({LocalizedName})"; }
        }
        public string DragText
        {
            get { return Name; }
        }

        public List<MetadataAction> Actions
        {
            get
            {
                return new List<MetadataAction>()
                {
                    new MetadataAction("Select top 1000", () => ScriptSelectTop1000())
                };
            }
        }

        /// <summary>
        /// For columns accountid and name on entity account, this produces "SELECT\nTOP
        /// 1000\naccountid,\r\nname\nFROM\naccount". Only the column separators use "\r\n".
        /// </summary>
        private async Task<string> ScriptSelectTop1000()
        {
            var queryFrom = await this.Expand();

            string allColumns = string.Join(",\r\n", queryFrom.OfType<Column>().Select(g => g.Name));

            return $"SELECT\nTOP 1000\n{allColumns}\nFROM\n{Name}";
        }

        /// <summary>
        /// This stays null until the first Expand finishes. Within this class it is assigned only
        /// there, so later calls return the same list without querying again.
        /// </summary>
        List<IMetadataItem> _columnCache = null;

        public async Task<List<IMetadataItem>> Expand()
        {
            if (_columnCache != null)
                return _columnCache;

            List<IMetadataItem> results = new List<IMetadataItem>();

            var entity = await metadataCache.GetEntityDetails(Name);

            // Only readable attributes that are not tied to another attribute through AttributeOf
            // and are not Virtual are kept. They are ordered by logical name.
            foreach (var item in entity.Atributes.Where(g => g.IsValidForRead && g.AttributeOf == null && g.AttributeTypeCode != VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Virtual).OrderBy(g => g.LogicalName))
            {
                if (item.DisplayName == null || item.DisplayName == null)
                    continue;

                var column = new Column(this.Database, item.LogicalName, item.AttributeTypeCode.ToString(), item);

                // The primary key flag is set by comparing the logical name with the entity's
                // PrimaryIdAttribute, which picks the key icon for that column.
                if (column.Name == entity.PrimaryIdAttribute)
                    column.IsPrimaryKey = true;

                results.Add(column);
            }

            _columnCache = results;

            return _columnCache;
        }

        public string IconPath => "/Resources/insert-table-2.png";

        public bool ShowRefresh => true;

        public bool ShowFilter => true;

        public bool IsExpandable => true;
        #endregion IMetadataItem
    }
}
