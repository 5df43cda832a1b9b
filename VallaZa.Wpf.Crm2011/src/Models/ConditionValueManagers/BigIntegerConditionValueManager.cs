/*
 * Holds an optional 64-bit number for a query condition and writes it into the condition's values.
 * Value raises a change notice only when it really changes, and IsReady stays false until a number
 * is set.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	public class BigIntegerConditionValueManager : IConditionValueManager, INotifyPropertyChanged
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

		private long? _Value;
		public long? Value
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
			// A null value adds nothing and leaves the condition's value list as it was; Parent is
			// not used.
			if (Value.HasValue)
			{
				mscrm.Values.Add(Value);
			}
		}
	}

}
