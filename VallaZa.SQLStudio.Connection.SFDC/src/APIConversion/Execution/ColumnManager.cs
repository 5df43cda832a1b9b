/*
 * Maps a SELECT list onto a SOQL field list and a DataTable, then fills rows and variables from
 * evaluated expressions. Fields produces the names to request from the object. UpdateDataTable
 * rebuilds the table's columns and remembers which expression feeds each column, and FillRow
 * evaluates those expressions for each row. FillRow only sees the columns registered by the latest
 * UpdateDataTable call, so that call has to come first. FillVariables handles SELECT items that
 * are assigned to variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SFDC.Models;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Abstractions;
using VallaZa.SQLStudio.SQLParser.Expressions;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution
{
    public class ColumnManager
    {
        private List<SelectToken> selectTokens;
        /// <summary>
        /// Links each DataColumn created by UpdateDataTable to the expression that produces its
        /// value, and FillRow iterates this map.
        /// </summary>
        private Dictionary<System.Data.DataColumn, IExpression> columns = new Dictionary<System.Data.DataColumn, IExpression>();
        SourceTable Source;
        ParserContext context;
        StarExpander expander;

        public ColumnManager(
            List<SelectToken> selectTokens,
            SourceTable Source,
            ParserContext context,
            StarExpander expander)
        {
            this.selectTokens = selectTokens;
            this.context = context;
            this.Source = Source;
            this.expander = expander;
        }
        public async Task<List<string>> Fields()
        {
            var describe = await MetadataCache.Describe(Source.Name);

            var fields = new List<string>();
            // Each required attribute must belong to the single source table, matched by its alias
            // or, when the source has no alias, by its name.
            foreach (var s in context.RequiredAttributes.Distinct())
            {
                if (!string.IsNullOrEmpty(s.Alias) && !s.Alias.Is(Source.Alias ?? Source.Name))
                    throw new InfoException($"SOQL can't select from [{s.Alias}]");

                // The * item expands to every field name the expander returns for the object, and
                // the Contains checks in each branch keep the list free of duplicates.
                if (s.Name == "*")
                    foreach (var col in await expander.Expand(Source.Name))
                    {
                        if (!fields.Contains(col))
                            fields.Add(col);
                    }
                else if (s.IncludeName)
                {
                    // When IncludeName is set, the attribute must be a field with a relationship
                    // name, and the related record's name is requested instead, so a field with
                    // relationship Owner yields Owner.name.
                    var field = describe.fields.FirstOrDefault(g => g.name.Is(s.Name));
                    if (field == null || field.relationshipName == null)
                        throw new InfoException($"[{s.Name}] is not part of a relationship");

                    if (!fields.Contains(field.relationshipName + ".name"))
                        fields.Add(field.relationshipName + ".name");
                }
                else
                {
                    if (!fields.Contains(s.Name))
                        fields.Add(s.Name);
                }
            }
            return fields;
        }

        public async Task UpdateDataTable(System.Data.DataTable dt)
        {
            // Both the table's columns and the expression map are reset, so repeated calls don't
            // leave stale columns behind.
            dt.Columns.Clear();
            columns.Clear();

            foreach (var s in selectTokens)
                if (!string.IsNullOrEmpty(s.Alias))
                {
                    // Column names come from the current count (column0, column1 and so on), so
                    // they stay unique while Caption carries the display name, and an alias takes
                    // precedence over the field name.
                    var dataColumn = new System.Data.DataColumn()
                    {
                        ColumnName = "column" + dt.Columns.Count.ToString(),
                        Caption = s.Alias
                    };

                    dt.Columns.Add(dataColumn);
                    columns[dataColumn] = s.Expression;
                }
                else if (s.Expression is EntityFieldExpression)
                {
                    var exp = s.Expression as EntityFieldExpression;
                    // The * item becomes one column per expanded field, each with its own field
                    // expression under the same table alias.
                    if (exp.Column == "*")
                        foreach (var col in await expander.Expand(Source.Name))
                        {
                            var dataColumn = new System.Data.DataColumn()
                            {
                                ColumnName = "column" + dt.Columns.Count.ToString(),
                                Caption = col
                            };

                            dt.Columns.Add(dataColumn);
                            columns[dataColumn] = new EntityFieldExpression(exp.TableAlias, col);
                        }
                    else
                    {
                        var dataColumn = new System.Data.DataColumn()
                        {
                            ColumnName = "column" + dt.Columns.Count.ToString(),
                            Caption = exp.Column
                        };

                        dt.Columns.Add(dataColumn);
                        columns[dataColumn] = s.Expression;
                    }
                }
                else
                {
                    var dataColumn = new System.Data.DataColumn()
                    {
                        ColumnName = "column" + dt.Columns.Count.ToString(),
                        Caption = "(No column name)"
                    };

                    dt.Columns.Add(dataColumn);
                    columns[dataColumn] = s.Expression;
                }
        }

        public async Task FillVariables(IStatementContext context)
        {
            for (var i = 0; i < selectTokens.Count; i++)
            {
                if (selectTokens[i].Variable != null)
                {
                    var variable = selectTokens[i].Variable;
                    // Here context is the statement context parameter, which shadows the
                    // ParserContext field. The value is stored as text via ToString, and a null
                    // result stays null.
                    var declaration = context.Variables[variable];
                    var eval = await selectTokens[i].Expression.Evaluate(context);

                    if (eval != null)
                        declaration.Value = eval.ToString();
                    else
                        declaration.Value = null;
                }
            }
        }

        public async Task FillRow(System.Data.DataRow dr, IStatementContext context)
        {
            // Each registered column gets its expression evaluated against the current row's
            // context, one column at a time.
            foreach (var c in columns)
                dr[c.Key] = await c.Value.Evaluate(context);
        }
    }
}
