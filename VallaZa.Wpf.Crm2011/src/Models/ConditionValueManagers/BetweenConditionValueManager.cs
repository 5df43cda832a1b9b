namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	using Microsoft.Xrm.Sdk;

	/// <summary>
	/// Editor for Between and NotBetween on number fields. From and To are the field's own
	/// single-value editors; the condition gets the low value, then the high one.
	/// </summary>
	public class BetweenConditionValueManager : IConditionValueManager
	{
		public IConditionValueManager From { get; set; }
		public IConditionValueManager To { get; set; }

		public override bool IsReady
		{
			get { return From.IsReady && To.IsReady; }
		}

		public override void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Entity Parent)
		{
			From.Manage(mscrm, Parent);
			To.Manage(mscrm, Parent);
		}
	}
}
