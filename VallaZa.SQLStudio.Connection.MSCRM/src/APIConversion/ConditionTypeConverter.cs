/*
 * Wraps a condition value expression so its evaluated result can be coerced for one specific
 * attribute before use. Fix builds this wrapper around an existing expression.
 */
using System;
using System.Threading.Tasks;


namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{

	public class ConditionTypeConverter : VallaZa.SQLStudio.SQLParser.IExpression
	{
		private VallaZa.SQLStudio.SQLParser.IExpression arg;
		private string entity;
		private string attribute;

		public void AddArgument(VallaZa.SQLStudio.SQLParser.IExpression arg)
		{
			this.arg = arg;
		}

		public ConditionTypeConverter(String entity, String attribute)
		{
			this.entity = entity;
			this.attribute = attribute;
		}

		public async Task<Object> Evaluate(VallaZa.SQLStudio.SQLParser.IStatementContext context, VariableType? RequestedType)
		{
			var i = await arg.Evaluate(context, RequestedType);
			// Only usersettings.timezonecode is coerced, to Int16, and the names are compared with
			// exact, case-sensitive equality. Convert.ToInt16 throws for values outside the Int16
			// range or values it cannot convert. A null result passes through unchanged.
			if (i != null && entity == "usersettings" && attribute == "timezonecode")
			{
				return Convert.ToInt16(i);
			}
			return i;
		}

		public static ConditionTypeConverter Fix(String entity, String attribute, VallaZa.SQLStudio.SQLParser.IExpression expression)
		{
			ConditionTypeConverter converter = new ConditionTypeConverter(entity, attribute);
			converter.AddArgument(expression);
			return converter;
		}
	}
}
