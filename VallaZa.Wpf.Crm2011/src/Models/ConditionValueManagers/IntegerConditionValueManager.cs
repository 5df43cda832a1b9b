/*
 * Holds an optional 32-bit whole number for a query condition and notifies bound views when Value
 * changes to a different number. IsReady is false while nothing is entered.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	public class IntegerConditionValueManager : IConditionValueManager, INotifyPropertyChanged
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

		private int? _Value;
		public int? Value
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
			// A null value leaves the condition untouched; otherwise the number is added unwrapped
			// as an int.
			if (Value.HasValue)
			{
				mscrm.Values.Add((int)Value);
			}
		}
	}

}
