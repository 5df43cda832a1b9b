/*
 * Holds an optional date and time for a query condition. Setting Value notifies bound views only
 * on an actual change, and IsReady is false while the value is null.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	using System;

	public class DateConditionValueManager : IConditionValueManager, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string Property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(Property));
			}
		}

		public override bool IsReady
		{
			get { return Value.HasValue; }
		}

		private DateTime? _Value;
		public DateTime? Value
		{
			get
			{
				return _Value;
			}
			set
			{
				if (_Value != value)
				{
					_Value = value;
					RaisePropertyChanged("Value");
				}
			}
		}

		public override void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Microsoft.Xrm.Sdk.Entity Parent)
		{
			if (Value.HasValue)
			{
				// The nullable is unwrapped so the condition receives a plain DateTime; a null
				// value adds nothing.
				mscrm.Values.Add((DateTime)Value);
			}
		}
	}
}
