/*
 * Top node of the metadata tree for one connection. Expanding it first loads the list of all
 * objects for the stored connection details into the shared MetadataCache. It then builds one
 * Entity child for each object that has a label. The cache has to be loaded before the list is
 * built, because the children are read from MetadataCache.Objects.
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
    public class Database : IMetadataItem, IExpand
    {
        public Database(string Name, SFDCConnectionDetails sfdc) {
            // The same name serves as the label and as the text inserted on drag.
            DisplayName = Name;
            DragText = Name;
            this.sfdc = sfdc;
        }

        public bool ShowFilter
        {
            get { return true; }
        }



        public List<MetadataAction> Actions
        {
            get { return new List<MetadataAction>(); }
        }

        public string DisplayName
        {
            get;set;
        }

        public string DragText
        {
            get;set;
        }


        public string IconPath
        {
            get { return "/Resources/database.png"; }
        }

        public bool IsExpandable
        {
            get { return true; }
        }

        public bool ShowRefresh
        {
            get { return false; }
        }

        private SFDCConnectionDetails sfdc;

        public async Task<List<IMetadataItem>> Expand()
        {
            await VallaZa.SFDC.MetadataCache.LoadAllEntities(sfdc);
            
            // Building the child list runs on a worker task, keeping a long object list off the
            // caller's thread.
            return await Task.Factory.StartNew(() => SlowExpand());
        }

        private List<IMetadataItem> SlowExpand()
        {
            List<IMetadataItem> ret = new List<IMetadataItem>();
            foreach (var item in VallaZa.SFDC.MetadataCache.Objects)
            {
                // Objects with an empty label are left out of the tree.
                if (!string.IsNullOrEmpty(item.label))
                {
                    Entity entity = new Entity(item.label, item.name);
                    ret.Add(entity);
                }

            }
            return ret;
        }
    }
}
