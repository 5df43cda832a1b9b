namespace VallaZa.Wpf.Crm2011.Models
{
	/// <summary>
	/// How a filter joins its conditions; the SDK's values.
	/// </summary>
	public enum LogicalOperator
	{
		And = 0,
		Or = 1
	}
}
