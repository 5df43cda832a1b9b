/*
 * Holds a true/false choice for a query condition and writes it into the condition's values. A
 * bool always has a value, so IsReady is always true and Manage always adds one entry, which is
 * false until the user sets it.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	public class BooleanConditionValueManager : IConditionValueManager, INotifyPropertyChanged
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
				return true;
			}
		}

		private bool _Value;
		public bool Value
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
			mscrm.Values.Add(Value);
		}
	}

}
