/*
 * Turns parsed WHERE criteria into a SOQL WHERE clause for the source object.
 * UpdateQueryExpression parses the stored where tokens with the base CriteriaParser, then
 * ApplyExpression walks the resulting tree. ConvertToken renders each comparison, and
 * ConvertToString renders each value as a SOQL literal. Field names are resolved against the
 * cached metadata, so the emitted text uses the metadata's name for each field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Models;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution
{
    public class CriteriaManager : CriteriaParser
    {
        public CriteriaManager(
            List<string> whereTokens,
            SourceTable Source) : base(whereTokens, Source)
        {
        }

        public async Task<string> UpdateQueryExpression(IStatementContext context)
        {
            var def = await MetadataCache.Describe(Source.Name);

            if (whereTokens != null && whereTokens.Count > 0)
            {
                // A copy of the token list is handed to the parser, so the stored whereTokens stay
                // intact for later calls.
                var cexpression = ParseExpressions(whereTokens.ToList(), context);
                string w = await ApplyExpression(cexpression,context);
                // An expression tree that renders to nothing yields an empty string rather than a
                // bare WHERE.
                if (!string.IsNullOrEmpty(w))
                    return "WHERE " + w;
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders a tree node by combining its own tokens and its child expressions with the
        /// node's logical operator text. Two or more parts are parenthesised, so A = 1 and B = 2
        /// under an operator whose text is AND give (A = 1 AND B = 2). A single part is returned
        /// bare, and no parts give an empty string.
        /// </summary>
        async Task<string> ApplyExpression(CriteriaExpression e, IStatementContext context)
        {
            var components = new List<string>();
            foreach (var token in e.Tokens)
            {
                string te = await ConvertToken(token, context);
                if (!string.IsNullOrEmpty(te))
                    components.Add(te);
            }

            foreach (var inner in e.Expressions)
            {
                // Child expressions recurse, and children that render empty are dropped so they
                // leave no dangling operator.
                var ex = await ApplyExpression(inner, context);
                if (!string.IsNullOrEmpty(ex))
                    components.Add(ex);
            }

            var vs = components.Where(g=>!string.IsNullOrEmpty(g)).ToArray();

            if (vs.Count() > 1)
                return string.Format("({0})", string.Join(" " + e.LogicalOperator.ToString() + " ", vs));
            else if (vs.Count() > 0)
                return string.Format("{0}", string.Join(" " + e.LogicalOperator.ToString() + " ", vs));
            else
                return string.Empty;
        }
        async Task<string> ConvertToken(CriteriaToken token, IStatementContext context)
        {
            var metadata = await MetadataCache.Describe(Source.Name);
            // The attribute is looked up in the object's metadata, and an unknown name throws
            // before any value is evaluated.
            var field = metadata.fields.FirstOrDefault(g => g.name.Is(token.Attribute));

            if (field == null)
                throw new InfoException($"[{token.Attribute}] does not exist on [{Source.Name}]");

            switch (token.Operator)
            {
                // Null checks are written as comparisons with NULL, which is how SOQL expresses
                // them.
                case Operator.Null: return $"{field.name} = NULL";
                case Operator.NotNull: return $"{field.name} != NULL";

                case Operator.Equal: return $"{field.name} = {await ConvertToString(field, token.Values[0], context)}";
                case Operator.NotEqual: return $"{field.name} != {await ConvertToString(field, token.Values[0], context)}";

                case Operator.LessThen: return $"{field.name} < {await ConvertToString(field, token.Values[0], context)}";
                case Operator.LessThenOrEquals: return $"{field.name} <= {await ConvertToString(field, token.Values[0], context)}";

                case Operator.GreaterThen: return $"{field.name} > {await ConvertToString(field, token.Values[0], context)}";
                case Operator.GreaterThenOrEquals: return $"{field.name} >= {await ConvertToString(field, token.Values[0], context)}";

                case Operator.Like: return $"{field.name} LIKE {await ConvertToString(field, token.Values[0], context)}";
                // NOT LIKE is expressed as a negated LIKE in parentheses, for example (NOT Name
                // LIKE 'A%').
                case Operator.NotLike: return $"(NOT {field.name} LIKE {await ConvertToString(field, token.Values[0], context)})";

                // Each listed value is converted separately and the results are joined with
                // commas, so values a and b give Field IN ('a','b').
                case Operator.In:
                    {
                        var converted = new List<string>();
                        foreach (var val in token.Values)
                        {
                            var conversion = await ConvertToString(field, val, context);
                            converted.Add(conversion);
                        }
                        return $"{field.name} IN ({string.Join(",", converted)})";
                    }

                case Operator.NotIn:
                    {
                        var convertedNot = new List<string>();
                        foreach (var val in token.Values)
                        {
                            var conversion = await ConvertToString(field, val, context);
                            convertedNot.Add(conversion);
                        }
                        return $"{field.name} NOT IN ({string.Join(",", convertedNot)})";
                    }
                default:
                    throw new InfoException($"{token.Operator} operator not supported");
            }
        }

        private async Task<string> ConvertToString(VallaZa.SFDC.Models.fieldmetadata field, IExpression expression,  IStatementContext context )
        { 
            // Values are evaluated to the field's equivalent type; only string, DateTime, decimal,
            // int and bool results can be rendered, anything else throws.
            var solved = await expression.Evaluate(context, field.Equivalent());
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again, and O'Brien becomes 'O\'Brien'.
            if (solved is string) return $"'{solved.ToString().Replace("\\", "\\\\").Replace("'", "\\'")}'";
            if (solved is DateTime)
            {
                var date = (DateTime)solved;
                // UTC values are formatted as they are, and other kinds are converted with
                // ToUniversalTime first. Both are written in the sortable s pattern with a
                // trailing Z.
                if (date.Kind == DateTimeKind.Utc)
                    return date.ToString("s") + "Z";
                return date.ToUniversalTime().ToString("s") + "Z";
            }
            if (solved is decimal || solved is int) return solved.ToString();
            // bool values render as TRUE or FALSE.
            if (solved is bool) return solved.ToString().ToUpper();
            throw new InfoException(string.Format("Could not convert '{0}' into SOQL", solved));
        }
    }
}
