/*
 * Names the attribute data types carried on attribute metadata; the attribute picker leaves out
 * Uniqueidentifier fields.
 */
namespace VallaZa.Wpf.Crm2011.Models
{
	public enum AttributeTypeCode
	{
		Boolean,
		Customer,
		DateTime,
		Decimal,
		Double,
		Integer,
		Lookup,
		Memo,
		Money,
		Owner,
		PartyList,
		Picklist,
		State,
		Status,
		String,
		Uniqueidentifier,
		CalendarRules,
		Virtual,
		BigInt,
		ManagedProperty,
		EntityName
	}
}
