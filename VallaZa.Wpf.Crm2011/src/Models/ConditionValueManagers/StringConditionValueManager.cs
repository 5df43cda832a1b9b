/*
 * Holds free text for a query condition. Value notifies bound views only when it changes, and
 * Manage always adds exactly one value.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk.Query;
	public class StringConditionValueManager : IConditionValueManager, INotifyPropertyChanged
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
			get { return true; } //empty string is valid
		}


		private string _Value;
		public string Value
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
			// A null value is sent as an empty string, which fits IsReady treating every state as
			// ready.
			mscrm.Values.Add(Value ?? "");
		}
	}

}
