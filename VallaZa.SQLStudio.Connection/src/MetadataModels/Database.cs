/*
 * Represents a database node in a metadata tree, giving its name, display and drag text, icon,
 * actions and child items. Actions and children come from optional sources passed to the
 * constructor, which each receive this database. When a source is missing, an empty list is
 * returned instead. Selection changes are reported through PropertyChanged so bound views can
 * follow them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    public class Database : INotifyPropertyChanged, IMetadataItem, IMetadataExpando
    {
        private bool _IsSelected;

        public string Name { get; }

        public IMetadataActionSource actionsource { get; }


        public IConnectionString Source { get; }

        public IMetadataExpandoSource ExpandoSource { get; }

        public bool GroupBySchema { get; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            // The value is compared first, so PropertyChanged fires only on a real change; during
            // construction no handler is attached yet, so the initial value raises nothing.
            set { if (_IsSelected != value) { _IsSelected = value; RaisePropertyChanged("IsSelected"); } }
        }

        public Func<string, string> SystemFormatter { get; }

        public Database(string Name, IConnectionString Source, bool IsSelected, Func<string, string> SystemFormatter, bool groupbyschema, IMetadataActionSource actionsource, IMetadataExpandoSource expandoSource = null)
        {
            this.Name = Name;
            this.Source = Source;
            this.actionsource = actionsource;
            this.IsSelected = IsSelected;
            this.SystemFormatter = SystemFormatter;
            this.GroupBySchema = groupbyschema;
            this.ExpandoSource = expandoSource;    

        }



       /// <summary>
       /// The action source is queried again on every read with this database, so callers get a
       /// fresh list each time.
       /// </summary>
       public List<MetadataAction> Actions
        {
            get
            {
                if (actionsource != null)
                    return actionsource.Actions(this);
                else
                    return new List<MetadataAction>();
            }
        }

       public string DisplayName { get { return string.Format("{0}", Name); } }

        /// <summary>
        /// Recomputed on every read by passing Name through SystemFormatter.
        /// </summary>
        public string DragText { get{ return SystemFormatter(Name); } }

        public string IconPath => "/Resources/database.png"; 

        public event PropertyChangedEventHandler PropertyChanged;  
        internal void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Without an expando source this yields an empty list.
        /// </summary>
        async Task<List<IMetadataItem>> IMetadataExpando.Expand()
       {
            if (ExpandoSource != null)
                return await ExpandoSource.Initialize(this).Expand();
            else
                return new List<IMetadataItem>();
                        
        }

        /// <summary>
        /// The node always offers expansion but never shows refresh or filter controls.
        /// </summary>
        public bool ShowRefresh => false; 

        public bool ShowFilter => false; 

        public bool IsExpandable => true; 

    }


}
