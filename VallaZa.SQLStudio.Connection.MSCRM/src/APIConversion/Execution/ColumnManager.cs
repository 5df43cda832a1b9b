/*
 * Maps a SELECT list onto a CRM QueryExpression and onto a result DataTable. UpdateQueryExpression
 * adds the attributes the parser marked as required on the source table to the column set,
 * expanding "*" through StarExpander. It also checks that other aliases exist somewhere in the
 * join tree. UpdateDataTable rebuilds the table's columns and records which expression fills each
 * column. FillRow then relies on that mapping, so UpdateDataTable must run first. FillVariables
 * writes expression results into statement variables.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Expressions;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    public class ColumnManager
    {
        List<SelectToken> selectTokens;
        /// <summary>
        /// Links each result column to the expression that fills it; it is rebuilt by
        /// UpdateDataTable and read by FillRow.
        /// </summary>
        Dictionary<DataColumn, IExpression> columns = new Dictionary<DataColumn, IExpression>();
        private SourceTable Source;
        private ParserContext context;
        private StarExpander expander;

        public ColumnManager(List<SelectToken> SelectTokens, SourceTable Source, ParserContext context, StarExpander expander)
        {
            this.selectTokens = SelectTokens;
            this.expander = expander;
            this.context = context;
            this.Source = Source;
        }

        public async System.Threading.Tasks.Task UpdateQueryExpression(QueryExpression qe)
        {
            // Distinct compares the anonymous alias/name pairs by value, so repeated references to
            // the same column are requested once.
            foreach (var columnRequest in context.RequiredAttributes.Select(g => new { Alias = g.Alias, Name = g.Name }).Distinct())
            {
                // A column with no alias, or whose alias equals the source's alias (or its name
                // when it has none), belongs to the main entity.
                if (string.IsNullOrEmpty(columnRequest.Alias) || columnRequest.Alias.Is(Source.Alias ?? Source.Name))
                {
                    if (columnRequest.Name == "*")
                    {
                        foreach (var eField in await expander.Expand(Source.Name))
                        {
                            if (!qe.ColumnSet.Columns.Contains(eField))
                            {
                                qe.ColumnSet.AddColumn(eField);
                            }
                        }
                        continue;
                    }
                    if (!qe.ColumnSet.Columns.Contains(columnRequest.Name))
                    {
                        qe.ColumnSet.AddColumn(columnRequest.Name);
                    }
                }
                else
                {
                    // Columns of joined tables are not added here; a foreign alias only has to
                    // exist somewhere in the join tree.
                    if (!FindAlias(Source, columnRequest.Alias))
                    {
                        throw new InfoException(string.Format("[{0}] is not a valid table alias",columnRequest.Alias));
                    }
                }
            }
        }

        /// <summary>
        /// Searches the join tree depth-first, matching each table's alias or, if it has none, its
        /// name.
        /// </summary>
        private bool FindAlias(SourceTable parent, string match)
        {
            if (match.Is(parent.Alias ?? parent.Name))
            {
                return true;
            }
            foreach (var childJoin in parent.ChildJoins)
            {
                if (FindAlias(childJoin, match))
                {
                    return true;
                }
            }

            return false;
        }

        public async System.Threading.Tasks.Task  UpdateDataTable(DataTable dt)
        {
            // Both the table columns and the mapping are cleared, so calling this again does not
            // leave stale columns.
            dt.Columns.Clear();
            columns.Clear();
            foreach (var token in selectTokens)
            {
                if (!string.IsNullOrEmpty(token.Alias))
                {
                    // Column names are positional ("column0", "column1", ...) because they use the
                    // count before the Add, while the caption holds the display name. This keeps
                    // names unique even when two captions are equal.
                    DataColumn dc = new DataColumn { ColumnName = "column" + dt.Columns.Count.ToString(), Caption = token.Alias };
                    dt.Columns.Add(dc);
                    columns[dc] = token.Expression;
                }
                else if (token.Expression is EntityFieldExpression)
                {
                    var exp = token.Expression as EntityFieldExpression;
                    if (exp.Column == "*")
                    {
                        // A "*" becomes one column per expanded field of the source entity. Each
                        // column gets its own field expression that keeps the original table
                        // alias.
                        foreach (var eField in await expander.Expand(Source.Name))
                        {
                            DataColumn dc = new DataColumn { ColumnName = "column" + dt.Columns.Count.ToString(), Caption = eField };
                            dt.Columns.Add(dc);

                            columns[dc] = new EntityFieldExpression(exp.TableAlias, eField);
                        }
                        continue;
                    }
                    else
                    {
                        DataColumn dc = new DataColumn { ColumnName = "column" + dt.Columns.Count.ToString(), Caption = exp.Column };
                        dt.Columns.Add(dc);
                        columns[dc] = token.Expression;
                    }
                }
                else
                {
                    // Computed expressions without an alias get a fixed caption; they are told
                    // apart by their positional column name.
                    DataColumn dc = new DataColumn { ColumnName = "column" + dt.Columns.Count.ToString(), Caption = "(No column name)" };
                    dt.Columns.Add(dc);

                    columns[dc] = token.Expression;
                }
            }
        }

        /// <summary>
        /// Only select items that assign to a variable are evaluated. Results are stored as
        /// strings, and null stays null.
        /// </summary>
        public async System.Threading.Tasks.Task FillVariables(IStatementContext context)
        {
            for(int i=0;i<selectTokens.Count;i++)
            {
                if (selectTokens[i].Variable != null)
                {
                    var o = selectTokens[i];
                    ExecutionVariable declaration = context.Variables[o.Variable];
                    var value = await selectTokens[i].Expression.Evaluate(context, VariableType.String);
                    if (value != null)
                    {
                        declaration.Value = value.ToString();
                    }
                    else
                    {
                        declaration.Value = null;
                    }
                }
            }
        }

        public async System.Threading.Tasks.Task FillRow(DataRow dr, IStatementContext context)
        {
            foreach (var kpv in columns)
            {
                // Every mapped expression is evaluated as a string variable type for this row's
                // context, and the result is written into its column.
                dr[kpv.Key] = await kpv.Value.Evaluate(context, VariableType.String);
            }
        }
    }
}
