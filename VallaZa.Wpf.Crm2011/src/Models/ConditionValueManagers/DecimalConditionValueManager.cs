/*
 * Holds an optional decimal number for a query condition and raises a change notice only when
 * Value actually changes. IsReady reports whether a number is set.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	public class DecimalConditionValueManager : IConditionValueManager, INotifyPropertyChanged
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
			get
			{
				return Value.HasValue;
			}
		}

		private decimal? _Value;
		public decimal? Value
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
				// Only a set value is added, unwrapped to a plain decimal; Parent is not used.
				mscrm.Values.Add((decimal)Value);
			}
		}
	}

}
