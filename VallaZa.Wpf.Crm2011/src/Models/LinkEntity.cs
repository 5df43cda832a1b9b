/*
 * A serializable, bindable model of a Crm query join. It mirrors the SDK LinkEntity and can nest
 * child links to any depth. Property setters raise PropertyChanged only when the value actually
 * changes. FlattenList, FindParental and ToMicrosoft each walk the same tree recursively through
 * LinkEntities. ToMicrosoft passes the parent Entity down to every nested criteria conversion.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.Models
{
	[Serializable]
	public class LinkEntity : INotifyPropertyChanged, ILinkEntities
	{
		private string _EntityAlias;
		private FilterExpression _LinkCriteria;
		private string _LinkFromAttributeName;
		private string _LinkFromEntityName;
		private string _LinkToAttributeName;
		private string _LinkToEntityName;
		private bool _JoinOperator;

		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		[XmlIgnore()]
		public Boolean IsVisible
		{
			get
			{
				return (LinkCriteria != null && LinkCriteria.Conditions.Count > 0) || (LinkEntities != null && LinkEntities.Count > 0);
			}
		}

		/// <summary>
		/// XmlIgnore keeps this property out of saved XML, so it must be set again after a load.
		/// </summary>
		[XmlIgnore()]
		public string LinkType
		{
			get;
			set;
		}

		public string DisplayName
		{
			get;
			set;
		}

		public string DisplayNameFrom
		{
			get;
			set;
		}

		public string DisplayNameTo
		{
			get;
			set;
		}

		/// <summary>
		/// Collections and criteria start out empty rather than null, which the recursive walks
		/// depend on. JoinOperator defaults to true, which means an inner join.
		/// </summary>
		public LinkEntity()
		{
			LinkEntities = new ObservableCollection<LinkEntity>();
			LinkCriteria = new FilterExpression();
			Columns = new ObservableCollection<string>();
			JoinOperator = true;
		}

		public ObservableCollection<string> Columns
		{
			get;
			set;
		}

		public string EntityAlias
		{
			get
			{
				return _EntityAlias;
			}

			set
			{
				if (_EntityAlias != value)
				{
					_EntityAlias = value;
					RaisePropertyChanged("EntityAlias");
				}
			}
		}

		public FilterExpression LinkCriteria
		{
			get
			{
				return _LinkCriteria;
			}

			set
			{
				if (_LinkCriteria != value)
				{
					_LinkCriteria = value;
					RaisePropertyChanged("LinkCriteria");
				}
			}
		}

		/// <summary>
		/// Adds this node and then its descendants in depth-first pre-order. For example, A with
		/// children B(C) and D produces A, B, C, D.
		/// </summary>
		public void FlattenList(List<LinkEntity> list)
		{
			list.Add(this);
			foreach(LinkEntity l in this.LinkEntities)
			{
				l.FlattenList(list);
			}
		}

		[XmlAttribute]
		public string LinkFromAttributeName
		{
			get
			{
				return _LinkFromAttributeName;
			}

			set
			{
				if (_LinkFromAttributeName != value)
				{
					_LinkFromAttributeName = value;
					RaisePropertyChanged("LinkFromAttributeName");
				}
			}
		}

		[XmlAttribute]
		public string LinkFromEntityName
		{
			get
			{
				return _LinkFromEntityName;
			}

			set
			{
				if (_LinkFromEntityName != value)
				{
					_LinkFromEntityName = value;
					RaisePropertyChanged("LinkFromEntityName");
				}
			}
		}

		[XmlAttribute]
		public string LinkToAttributeName
		{
			get
			{
				return _LinkToAttributeName;
			}

			set
			{
				if (_LinkToAttributeName != value)
				{
					_LinkToAttributeName = value;
					RaisePropertyChanged("LinkToAttributeName");
				}
			}
		}

		[XmlAttribute]
		public string LinkToEntityName
		{
			get
			{
				return _LinkToEntityName;
			}

			set
			{
				if (_LinkToEntityName != value)
				{
					_LinkToEntityName = value;
					RaisePropertyChanged("LinkToEntityName");
				}
			}
		}

		public bool JoinOperator
		{
			get
			{
				return _JoinOperator;
			}

			set
			{
				if (_JoinOperator != value)
				{
					_JoinOperator = value;
					RaisePropertyChanged("JoinOperator");
				}
			}
		}

		public ObservableCollection<LinkEntity> LinkEntities
		{
			get;
			set;
		}

		/// <summary>
		/// Collects results from this link's criteria first, then from each child link in
		/// collection order.
		/// </summary>
		public List<ConditionExpression> FindParental()
		{
			List<ConditionExpression> list = new List<ConditionExpression>();
			list.AddRange(LinkCriteria.FindParental());
			foreach(var v in LinkEntities)
			{
				list.AddRange(v.FindParental());
			}
			return list;
		}

		/// <summary>
		/// A true JoinOperator maps to Inner and false maps to LeftOuter. Child links are converted
		/// recursively using the same Parent.
		/// </summary>
		public Microsoft.Xrm.Sdk.Query.LinkEntity ToMicrosoft(Entity Parent)
		{
			Microsoft.Xrm.Sdk.Query.LinkEntity l = new Microsoft.Xrm.Sdk.Query.LinkEntity();
			l.Columns = new Microsoft.Xrm.Sdk.Query.ColumnSet(Columns.ToArray());
			l.JoinOperator = JoinOperator ? Microsoft.Xrm.Sdk.Query.JoinOperator.Inner : Microsoft.Xrm.Sdk.Query.JoinOperator.LeftOuter;
			l.EntityAlias = EntityAlias;
			l.LinkCriteria = LinkCriteria.ToMicrosoft(Parent);
			foreach(var e in LinkEntities)
			{
				l.LinkEntities.Add(e.ToMicrosoft(Parent));
			}
			l.LinkFromAttributeName = LinkFromAttributeName;
			l.LinkFromEntityName = LinkFromEntityName;
			l.LinkToAttributeName = LinkToAttributeName;
			l.LinkToEntityName = LinkToEntityName;
			return l;
		}
	}
}
