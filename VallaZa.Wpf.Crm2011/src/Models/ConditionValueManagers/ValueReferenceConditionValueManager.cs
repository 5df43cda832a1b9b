/*
 * Collects the chosen values for a query condition and copies each one's Value into the condition,
 * one entry per item in list order. The constructor creates an empty list, and IsReady stays false
 * until that list holds an item.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk;

	public class ValueReferenceConditionValueManager : IConditionValueManager, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string Property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(Property));
			}
		}

		public ValueReferenceConditionValueManager()
		{
			Values = new List<Models.ValueReference>();
		}

		public override bool IsReady
		{
			get { return Values.Count > 0; }
		}

		private List<Models.ValueReference> _Values;
		public List<Models.ValueReference> Values
		{
			get
			{
				return _Values;
			}
			set
			{
				// A change notice is raised only when a different list is assigned, not when items
				// in the current list change.
				if (_Values != value)
				{
					_Values = value;
					RaisePropertyChanged("Values");
				}
			}
		}

		public override void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Entity Parent)
		{
			foreach (VallaZa.Wpf.Crm2011.Models.ValueReference v in Values)
			{
				mscrm.Values.Add(v.Value);
			}
		}
	}
}
