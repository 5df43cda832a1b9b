/*
 * Represents one object as a tree node whose children are its fields. The first Expand describes
 * the object through MetadataCache and turns each labelled field into a Column. The field named
 * "Id" becomes the primary key, and the list is cached for later calls. Expand looks the object up
 * in MetadataCache.Objects, so Database.Expand must have loaded that list before any entity is
 * expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VallaZa.SQLStudio.Connection.SFDC.MetadataItems
{
    public class Entity : IMetadataItem, IExpand
    {
        /// <summary>
        /// Null until the first Expand completes. After that, every call returns this same list
        /// instance.
        /// </summary>
        private List<IMetadataItem> _columnCache;

        public string Name { get; set; }
        public string LocalizedName { get; set; }

        public bool IsSelected
        {
            get { return false; }
        }

        public Entity(string displayName, string LogicalName)
        {
            this.LocalizedName = displayName;

            this.Name = LogicalName;
        }


        public string DisplayName
        {
            get
            {
                // Shows the name first, then the label, for example "Account (Account)".
                return string.Format("{0} ({1})", Name, LocalizedName);
            }
        }


        public string DragText
        {
            get
            {
                return Name;
            }
        }



        public List<MetadataAction> Actions
        {
            get { return new List<MetadataAction>(); }
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            if (_columnCache == null)
            {
                Task.Factory.StartNew(() => SlowExpand());
                // FirstOrDefault finds the object by its exact name, and its name is then passed
                // to Describe.
                var describe = await VallaZa.SFDC.MetadataCache.Describe(VallaZa.SFDC.MetadataCache.Objects.FirstOrDefault(g => g.name == this.Name).name);
                List<IMetadataItem> cols = new List<IMetadataItem>();
                foreach (var item in describe.fields)
                {
                    // Unlabelled fields are skipped here, as StarExpander skips them, so the tree
                    // and "*" expansion list the same fields.
                    if (item.label != null)
                    {
                        // Columns are created without a Database, and their type text is the raw
                        // metadata type, which Column.IsExpandable compares with "picklist".
                        Column col = new Column(null, item.name, item.type, item);
                        // The comparison is case-sensitive, so only a field spelled exactly "Id"
                        // gets the key icon.
                        if (col.Name == "Id")
                        {
                            col.IsPrimaryKey = true;
                        }
                        cols.Add(col);
                    }

                }
                _columnCache = cols;

            }
            return _columnCache;

        }

        private List<IMetadataItem> SlowExpand()
        {
            List<IMetadataItem> ret = new List<IMetadataItem>();

            return ret;
        }

        public string IconPath
        {
            get { return "/Resources/insert-table-2.png"; }
        }

        public bool ShowRefresh
        {
            get { return true; }
        }

        public bool ShowFilter
        {
            get { return true; }
        }

        public bool IsExpandable
        {
            get { return true; }
        }
    }
}
