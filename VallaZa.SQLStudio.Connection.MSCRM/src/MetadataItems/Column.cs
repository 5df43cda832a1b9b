/*
 * Represents one CRM attribute as a metadata item, shown as its name followed by its data type. It
 * uses a key icon when IsPrimaryKey has been set. The node is expandable only when the wrapped
 * attribute carries options, and expanding it wraps each option in a PicklistOption.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
    public class Column : IMetadataItem, IExpand
    {
        private VallaZa.Wpf.Crm2011.Models.AtributeMetadata attribute;

        public Database Database { get; set; }
        public string DisplayName
        {
            get { return $"{Name} ({DataType})"; }
        }
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsSelected { get { return false; } }
        #region Constructors

        /// <summary>
        /// The attribute is kept so that IsExpandable and Expand can read its Options.
        /// </summary>
        public Column(Database database, string Name, string DataType, VallaZa.Wpf.Crm2011.Models.AtributeMetadata attribute)
        {
            this.Database = database;
            this.Name = Name;
            this.DataType = DataType;
            this.attribute = attribute;
        }

        #endregion Constructors

        #region IMetadataItem
        public string DragText
        {
            get { return $"{Name}"; }
        }

        public string IconPath
        {
            get
            {
                if (IsPrimaryKey)
                    return "/Resources/bullet-key.png";
                else
                    return "/Resources/bullet-white.png";
            }
        }
        public bool ShowRefresh { get { return false; } }
        public bool ShowFilter { get { return false; } }


        /// <summary>
        /// A null options array and an empty one both make the column a leaf.
        /// </summary>
        public bool IsExpandable => attribute.Options != null && attribute.Options.Length > 0;

        public List<MetadataAction> Actions
        {
            get { return new List<MetadataAction>(); }
        }

        /// <summary>
        /// The result is already complete, so it is wrapped in a finished task rather than awaiting
        /// any real work.
        /// </summary>
        public async Task<List<IMetadataItem>> Expand()
        {
        List<IMetadataItem> results = new List<IMetadataItem>();

            foreach (var option in this.attribute.Options)
                results.Add(new PicklistOption(option));

            return await Task.FromResult(results);
        }

        #endregion IMetadataItem
    }
}
