/*
 * Holds one column's name and data type for the metadata tree and shows them together; for
 * example, a column named id of type int displays as "id (int)".
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection.MySQL.MetadataItems
{
    /// <summary>
    /// Leaf column node of a Table or View; dragged as its bare name.
    /// </summary>
    public class Column : IMetadataItem
    {
        public Database Database { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }

        public Column(Database database, string name, string dataType)
        {
            Database = database;
            Name = name;
            DataType = dataType;
        }

        public string DisplayName { get { return string.Format("{0} ({1})", Name, DataType); } }
        public string DragText { get { return Name; } }
        public string IconPath { get { return "/Resources/bullet-white.png"; } }
        public bool ShowRefresh { get { return false; } }
        public bool ShowFilter { get { return false; } }
        /// <summary>
        /// Reports no children and no actions, and the class does not implement IExpand, so it has
        /// no Expand method.
        /// </summary>
        public bool IsExpandable { get { return false; } }
        public List<MetadataAction> Actions { get { return new List<MetadataAction>(); } }
    }
}
