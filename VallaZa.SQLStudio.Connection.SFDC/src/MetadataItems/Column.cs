/*
 * Represents one field of an entity as a node in the metadata tree. Its display text shows the
 * field name with its type, and a key icon appears when the entity has flagged it as the primary
 * key. Only picklist fields can expand, and expanding one lists its allowed values as
 * PicklistOption children, taken from the field metadata given to the constructor. None of its
 * values are looked up again after construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VallaZa.SFDC;

namespace VallaZa.SQLStudio.Connection.SFDC.MetadataItems
{
    public class Column : IMetadataItem, IExpand
    {
        public Database Database {get; set;}
        public string DisplayName {
            // Reads as "Name (DataType)", for example "Industry (picklist)".
            get { return string.Format("{0} ({1})", Name, DataType); }
        }

        public string Name { get; set; }
        public string DataType { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsSelected
        {
            get { return false; }
        }
        /// <summary>
        /// Keeps the source metadata so Expand can read the picklist values later without another
        /// describe call.
        /// </summary>
        private VallaZa.SFDC.Models.fieldmetadata field;

        public Column(Database database, string Name, string DataType, VallaZa.SFDC.Models.fieldmetadata field)
        {
            Database = database;
            this.Name = Name;
            this.DataType = DataType;
            this.field = field;
        }
        public string DragText
        {
            get
            {
                return string.Format("{0}", Name);
                
            }
        }

        public string IconPath
        {
            get
            {
                // Entity sets this flag only for the field named exactly "Id".
                if (IsPrimaryKey)
                {
                    return "/Resources/bullet-key.png";
                }
                return "/Resources/bullet-white.png";
                
            }
        }

        public bool ShowRefresh
        {
            get { return false; }
        }

        public bool ShowFilter
        {
            get { return false; }
        }


        public bool IsExpandable
        {
            // This check ignores case, so it matches however the type name is written; every other
            // field type shows no expander.
            get { return string.Equals(DataType, "picklist", StringComparison.CurrentCultureIgnoreCase); }
        }

        public List<MetadataAction> Actions
        {
            // A new empty list is returned on each read, so columns offer no context actions.
            get { return new List<MetadataAction>(); }
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            List<IMetadataItem> ret = new List<IMetadataItem>();
            foreach (VallaZa.SFDC.Models.fieldpicklistmetadata value in this.field.picklistValues)
            {
                ret.Add(new PicklistOption(value));
            }
            // The work is synchronous, and Task.FromResult only fits the asynchronous IExpand
            // signature.
            return await Task.FromResult(ret);

        }
    }
}
