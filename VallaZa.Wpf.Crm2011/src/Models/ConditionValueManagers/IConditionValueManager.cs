/*
 * Abstract base for the condition value managers. Manage receives a Crm SDK ConditionExpression
 * and a parent Entity, and each subclass defines what IsReady reports. The XmlInclude list lets
 * XmlSerializer write and read any listed subclass through a field typed as this base.
 */
using System.Xml.Serialization;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace VallaZa.Wpf.Crm2011.Models.ConditionValueManagers
{
	/// <summary>
	/// Any new subclass must be added to this list. Without it, XmlSerializer cannot serialize the
	/// subclass when it is held through this base type.
	/// </summary>
	[XmlInclude(typeof(DateConditionValueManager))]
	[XmlInclude(typeof(StringConditionValueManager))]
	[XmlInclude(typeof(DecimalConditionValueManager))]
	[XmlInclude(typeof(IntegerConditionValueManager))]
	[XmlInclude(typeof(BigIntegerConditionValueManager))]
	[XmlInclude(typeof(BooleanConditionValueManager))]
	[XmlInclude(typeof(ValueReferenceConditionValueManager))]
	[XmlInclude(typeof(EntityReferenceConditionValueManager))]
	[XmlInclude(typeof(ParentalConditionValueManager))]
	[XmlInclude(typeof(BetweenConditionValueManager))]
	public abstract class IConditionValueManager
	{
		public abstract void Manage(Microsoft.Xrm.Sdk.Query.ConditionExpression mscrm, Entity Parent);
		public abstract bool IsReady { get; }
	}
}
