/*
 * Collects the record references picked for a query condition and writes each record's id into the
 * condition. The list starts empty, so IsReady is false until at least one reference is added.
 * Manage adds one value per reference, in list order.
 */
namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using Microsoft.Xrm.Sdk;

	public class EntityReferenceConditionValueManager : IConditionValueManager, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string Property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(Property));
			}
		}
		public EntityReferenceConditionValueManager()
		{
			Values = new List<VallaZa.Wpf.Crm2011.Models.EntityReference>();
		}

		public override bool IsReady
		{
			get { return Values.Count > 0; }
		}

		private List<VallaZa.Wpf.Crm2011.Models.EntityReference> _Values;
		public List<VallaZa.Wpf.Crm2011.Models.EntityReference> Values
		{
			get
			{
				return _Values;
			}
			set
			{
				// A change notice is raised only when the whole list is replaced; adding to or
				// removing from the current list raises none.
				if (_Values != value)
				{
					_Values = value;
					RaisePropertyChanged("Values");
				}
			}
		}

		public override void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Entity Parent)
		{
			foreach (VallaZa.Wpf.Crm2011.Models.EntityReference v in Values)
			{
				// Ids go in as strings, so three picked records give three string entries.
				mscrm.Values.Add(v.Id.ToString());
			}
		}
	}
}
