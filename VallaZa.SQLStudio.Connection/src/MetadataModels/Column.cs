/*
 * A leaf node in a metadata tree standing for one column. It shows as its name plus its type, for
 * example Id (int), and dragging it yields the owning database's formatted name. It offers no
 * refresh, filter, child items or actions.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    public class Column : IMetadataItem
    {
        public Database Database { get; set; }

        public string DisplayName
        {
            get { return string.Format("{0} ({1})", Name, DataType); }
        }

        public string Name { get; set; }

        public string DataType { get; set; }

        public bool IsSelected { get { return false; } }

        public bool IsPrimaryKey { get; set; }

        public Column(Database database, string Name, string DataType)
        {
            this.Database = database;
            this.Name = Name;
            this.DataType = DataType;
        }

        public string DragText
        {
            // Needs a non-null Database, and the formatting of the name is left entirely to its
            // SystemFormatter.
            get { return this.Database.SystemFormatter(Name); }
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
        public bool IsExpandable { get { return false; } }

        public List<MetadataAction> Actions
        {
            // Returns a new empty list on every read, so any items added to it are not kept.
            get { return new List<MetadataAction>(); }
        }
    }
}
