/*
 * The root of the editable query model. It holds columns, root criteria, ordering and nested
 * LinkEntity joins, and raises PropertyChanged when a tracked setter gets a new value. ToMicrosoft
 * builds an SDK QueryExpression for a given entity name and parent Entity. That Entity is passed
 * down through the criteria and every link, and FindParental gathers conditions from the same
 * tree.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011.Models
{
	[Serializable]
	public class QueryExpression : INotifyPropertyChanged, ILinkEntities
	{
		private bool _Distinct;
		private ObservableCollection<LinkEntity> _LinkEntities;
		private bool _NoLock;
		private int _AliasIndex;
		private ObservableCollection<OrderExpression> _Orders;
		private FilterExpression _Criteria;

		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		[XmlAttribute]
		public bool Distinct
		{
			get
			{
				return _Distinct;
			}

			set
			{
				if (_Distinct != value)
				{
					_Distinct = value;
					RaisePropertyChanged("Distinct");
				}
			}
		}

		public ObservableCollection<LinkEntity> LinkEntities
		{
			get
			{
				return _LinkEntities;
			}

			set
			{
				if (_LinkEntities != value)
				{
					_LinkEntities = value;
					RaisePropertyChanged("LinkEntities");
				}
			}
		}

		[XmlAttribute]
		public bool NoLock
		{
			get
			{
				return _NoLock;
			}

			set
			{
				if (_NoLock != value)
				{
					_NoLock = value;
					RaisePropertyChanged("NoLock");
				}
			}
		}

		public int AliasIndex
		{
			get
			{
				return _AliasIndex;
			}

			set
			{
				if (_AliasIndex != value)
				{
					_AliasIndex = value;
					RaisePropertyChanged("AliasIndex");
				}
			}
		}

		public ObservableCollection<OrderExpression> Orders
		{
			get
			{
				return _Orders;
			}

			set
			{
				if (_Orders != value)
				{
					_Orders = value;
					RaisePropertyChanged("Orders");
				}
			}
		}

		/// <summary>
		/// This is an auto-property, so replacing the collection raises no PropertyChanged.
		/// </summary>
		public ObservableCollection<String> Columns
		{
			get;
			set;
		}

		public FilterExpression Criteria
		{
			get
			{
				return _Criteria;
			}

			set
			{
				if (_Criteria != value)
				{
					_Criteria = value;
					RaisePropertyChanged("Criteria");
				}
			}
		}

		/// <summary>
		/// Setters are used here, so PropertyChanged fires for each one, but no handler can be
		/// attached yet at this point. The root criteria is created with Visible set to true.
		/// </summary>
		public QueryExpression()
		{
			LinkEntities = new ObservableCollection<LinkEntity>();
			Orders = new ObservableCollection<OrderExpression>();
			Criteria = new FilterExpression() { Visible = true };
			Columns = new ObservableCollection<String>();
		}

		/// <summary>
		/// Root criteria results come first, followed by each top-level link's results in
		/// collection order, and each link covers its own nested links.
		/// </summary>
		public List<ConditionExpression> FindParental()
		{
			List<ConditionExpression> list = new List<ConditionExpression>();
			list.AddRange(Criteria.FindParental());
			list.AddRange(this.LinkEntities.SelectMany((f) => f.FindParental()));
			return list;
		}

		/// <summary>
		/// The entity name is supplied by the caller and is not stored on this model. Columns,
		/// criteria, links and orders are all converted on every call.
		/// </summary>
		public Microsoft.Xrm.Sdk.Query.QueryExpression ToMicrosoft(string EntityName, Microsoft.Xrm.Sdk.Entity Parent)
		{
			Microsoft.Xrm.Sdk.Query.QueryExpression q = new Microsoft.Xrm.Sdk.Query.QueryExpression(EntityName);
			q.ColumnSet = new ColumnSet(Columns.ToArray());
			q.Distinct = Distinct;
			q.NoLock = NoLock;
			q.Criteria = this.Criteria.ToMicrosoft(Parent);
			foreach (var v in LinkEntities)
			{
				 q.LinkEntities.AddNotNull(v.ToMicrosoft(Parent));
			}
			foreach (var v in Orders)
			{
				q.Orders.AddNotNull(v.ToMicrosoft());
			}
			return q;
		}
	}
}
