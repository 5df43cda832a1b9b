/*
 * Pairs a display name with an SDK ConditionOperator value so the two can be bound and serialized
 * together.
 */
using Microsoft.Xrm.Sdk.Query;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	public class NamedConditionOperator
	{
		public string Name
		{
			get;
			set;
		}

		public ConditionOperator Value
		{
			get;
			set;
		}

		public NamedConditionOperator()
		{

		}
	}
}
