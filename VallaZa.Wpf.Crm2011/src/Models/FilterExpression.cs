using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011.Models
{
    /// <summary>
    /// Serializable version of Microsoft FilterExpression
    /// </summary>
    [Serializable]
    public class FilterExpression : INotifyPropertyChanged
    {
        /// <summary>
        /// Both collections start empty and non-null. They are assigned through the setters, so the
        /// change handlers are attached from the start.
        /// </summary>
        public FilterExpression()
        {
            Filters = new ObservableCollection<FilterExpression>();
            Conditions = new ObservableCollection<ConditionExpression>();
        }
        private LogicalOperator _FilterOperator;

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Simple boilerplate function to aid in data binding
        /// </summary>
        /// <param name="name"></param>
		public void RaisePropertyChanged(String name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

		#endregion

        /// <summary>
        /// Operator applied between Filters and Criteria in Microsoft QueryExpressions
        /// Use And to require the trueness of all criteria; use Or to require the trueness of only one criteria
        /// </summary>
        public LogicalOperator FilterOperator
        {
            get { return _FilterOperator; }
            set
            {
                if (_FilterOperator != value)
                {
                    _FilterOperator = value;
                    RaisePropertyChanged("FilterOperator");
                }
            }
        }

        /// <summary>
        /// Indicates whether the host FilterExpression is visible or not in the UI
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Indicates whether the host ConditionExpression is visible or not in the UI
        /// </summary>
        [XmlIgnore()]
        public bool IsVisible
        {
            // Visible when the flag is set or when there is at least one condition or child
            // filter. An empty filter with Visible false is hidden.
            get
            {
                if (Visible)
                    return true;

                if (Conditions != null && Conditions.Count > 0)
                    return true;
                if (Filters != null && Filters.Count > 0)
                    return true;
                return false;
            }
        }
        private ObservableCollection<FilterExpression> _Filters;
        /// <summary>
        /// Collection of FilterExpressions associated with the current FilterExpression Criteria
        /// </summary>
        public ObservableCollection<FilterExpression> Filters
        {
            get { return _Filters; }
            set
            {
                if (_Filters != value)
                {
                    // Detach from the old collection first, so that changes to it no longer raise
                    // IsVisible here.
                    if (_Filters != null)
                        _Filters.CollectionChanged -= _Filters_CollectionChanged;

                    _Filters = value;

                    if (_Filters != null)
                        _Filters.CollectionChanged += _Filters_CollectionChanged;

                    RaisePropertyChanged("Filters");
                }
            }
        }

        /// <summary>
        /// Shared by both Filters and Conditions. Any change in either collection re-raises
        /// IsVisible.
        /// </summary>
        void _Filters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("IsVisible");
        }

        private ObservableCollection<ConditionExpression> _Conditions;
        /// <summary>
        /// Collection of ConditionExpressions that combine to form the criteria of a Microsoft Query
        /// </summary>
        public ObservableCollection<ConditionExpression> Conditions
        {
            get { return _Conditions; }
            set
            {
                if (_Conditions != value)
                {
                    if (_Conditions != null)
                        _Conditions.CollectionChanged -= _Filters_CollectionChanged;

                    _Conditions = value;

                    if (_Conditions != null)
                        _Conditions.CollectionChanged += _Filters_CollectionChanged;

                    RaisePropertyChanged("Conditions");
                }
            }
        }

        /// <summary>
        /// Extracts a list of parental associations in the filter expression tree
        /// </summary>
        /// <returns></returns>
        public List<ConditionExpression> FindParental()
        {
            List<ConditionExpression> retVal = new List<ConditionExpression>();

            // Collects the ParentView conditions at this level first, then those of the child
            // filters depth-first. Throws if either collection is null.
            retVal.AddRange(Conditions.Where(f => f.Operator == ConditionOperator.ParentView));
            retVal.AddRange(Filters.SelectMany(f => f.FindParental()));

            return retVal;
        }

        /// <summary>
        /// Converts the FilterExpression to a Microsoft filter expression
        /// </summary>
        /// <param name="Parent"></param>
        /// <returns></returns>
        public Microsoft.Xrm.Sdk.Query.FilterExpression ToMicrosoft(Microsoft.Xrm.Sdk.Entity Parent)
        {
            // The same parent entity is passed to every condition in the tree.
            var retVal = new Microsoft.Xrm.Sdk.Query.FilterExpression();
            retVal.FilterOperator = (Microsoft.Xrm.Sdk.Query.LogicalOperator)this.FilterOperator;
            foreach (var fil in this.Filters)
            {
                // Child filters with no conditions and no child filters are omitted. Only the
                // direct contents are checked. A child holding just one empty filter is still
                // emitted, but as an empty filter, because its own empty child is dropped.
                if (fil.Filters.Count > 0 || fil.Conditions.Count > 0)
                retVal.Filters.AddNotNull(fil.ToMicrosoft(Parent));
            }
            foreach (var item in this.Conditions)
            {
                retVal.Conditions.AddNotNull(item.ToMicrosoft(Parent));
            }
            return retVal;
        }
    }
}
