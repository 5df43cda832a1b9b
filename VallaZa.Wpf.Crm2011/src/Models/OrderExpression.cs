/*
 * A bindable sort clause holding an attribute name and an SDK OrderType, which converts into the
 * SDK OrderExpression.
 */
using Microsoft.Xrm.Sdk.Query;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.Models
{
	[Serializable]
	public class OrderExpression : INotifyPropertyChanged
	{
		private OrderType _OrderType;
		private string _AttributeName;

		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public OrderExpression()
		{

		}

		public OrderType OrderType
		{
			get
			{
				return _OrderType;
			}

			set
			{
				if (_OrderType != value)
				{
					_OrderType = value;
					RaisePropertyChanged("OrderType");
				}
			}
		}

		public string AttributeName
		{
			get
			{
				return _AttributeName;
			}

			set
			{
				if (_AttributeName != value)
				{
					_AttributeName = value;
					RaisePropertyChanged("AttributeName");
				}
			}
		}

		/// <summary>
		/// A new SDK object is returned on every call, so later edits to this model do not affect
		/// queries that were already built.
		/// </summary>
		public Microsoft.Xrm.Sdk.Query.OrderExpression ToMicrosoft()
		{
			return new Microsoft.Xrm.Sdk.Query.OrderExpression()
			{
				OrderType = this.OrderType,
				AttributeName = this.AttributeName
			};
		}
	}
}
