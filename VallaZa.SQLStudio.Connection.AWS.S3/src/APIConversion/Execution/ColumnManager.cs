/*
 * Builds the output columns of an S3 SELECT and then fills them for each listed object.
 * UpdateDataTable walks the select list once. For each output column it adds a DataColumn to the
 * caller's table and records, in the columns map, the expression that produces it. It expands '*'
 * through the StarExpander and raises NeedsOwner when owner data is selected. FillRow then
 * evaluates the mapped expressions against the current record, so UpdateDataTable must run first
 * on the same table. FillVariables handles select items that assign to a variable instead of
 * producing a column.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Expressions;
using VallaZa.SQLStudio.SQLParser.Models;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Execution
{
    public class ColumnManager
    {
        private List<SelectToken> selectTokens;
        /// <summary>
        /// Maps each added column to the expression that yields its value; rebuilt by
        /// UpdateDataTable and read by FillRow.
        /// </summary>
        private Dictionary<DataColumn, IExpression> columns = new Dictionary<DataColumn, IExpression>();
        private SourceTable Source;

        private ParserContext context;
        private StarExpander expander;

        /// <summary>
        /// Set to true when an Owner field or '*' is selected; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool NeedsOwner { get; set; }

        public ColumnManager(List<SelectToken> selectTokens, SourceTable Source, ParserContext context, StarExpander expander)
        {
            this.selectTokens = selectTokens;
            this.context = context;
            this.Source = Source;
            this.expander = expander;

        }

        /// <summary>
        /// Internal names are positional (column0, column1, ...), so equal captions cannot clash,
        /// and the caption carries the shown name. For example, selecting Key, Size AS s, * gives
        /// column0 'Key', column1 's', and column2 to column8 for the seven names the StarExpander
        /// returns.
        /// </summary>
        public async Task UpdateDataTable(DataTable dt)
        {
            // Clearing both the table and the map lets the method run again without stale columns.
            dt.Columns.Clear();
            columns.Clear();
            foreach (SelectToken st in selectTokens)
            {
                // An alias names the column; an aliased '*' still expands below, and an aliased
                // Owner field still needs owner data.
                if (!string.IsNullOrEmpty(st.Alias) && (st.Expression as EntityFieldExpression)?.Column != "*")
                {
                    // Aliased non-field expressions also reach this branch, because the failed
                    // cast yields a null Column, which differs from '*'.
                    DataColumn dc = new DataColumn()
                    {
                        ColumnName = "column" + dt.Columns.Count.ToString(),
                        Caption = st.Alias
                    };
                    dt.Columns.Add(dc);
                    columns[dc] = st.Expression;
                    if ((st.Expression as EntityFieldExpression)?.Column.Is("Owner") == true)
                        NeedsOwner = true;
                    continue;
                }
                else if (st.Expression is EntityFieldExpression)
                {
                    EntityFieldExpression exp = st.Expression as EntityFieldExpression;
                    if (exp.Column == "*")
                    {
                        NeedsOwner = true;
                        // Expands by the source table name, and each resulting name becomes a
                        // field expression that keeps the original table alias.
                        var cols = await expander.Expand(this.Source.Name);
                        foreach (string col in cols)
                        {
                            DataColumn dc2 = new DataColumn()
                            {
                                ColumnName = "column" + dt.Columns.Count.ToString(),
                                Caption = col
                            };
                            dt.Columns.Add(dc2);
                            columns[dc2] = new EntityFieldExpression(exp.TableAlias, col);
                        }
                        continue;
                    }
                    else
                    {
                        DataColumn dc = new DataColumn()
                        {
                            ColumnName = "column" + dt.Columns.Count.ToString(),
                            Caption = exp.Column
                        };
                        dt.Columns.Add(dc);
                        columns[dc] = st.Expression;

                        if (exp.Column.Is("Owner"))
                        {
                            NeedsOwner = true;
                        }
                    }

                }
                else
                {
                    // Any other unaliased expression, such as a function call, gets a placeholder
                    // caption.
                    DataColumn dc = new DataColumn()
                    {
                        ColumnName = "column" + dt.Columns.Count.ToString(),
                        Caption = "(No column name)"
                    };
                    dt.Columns.Add(dc);
                    columns[dc] = st.Expression;
                }
            }
        }

        /// <summary>
        /// For items that assign to a variable, evaluates the expression as a string and stores its
        /// text, or null when the result is null; items without a variable are skipped.
        /// </summary>
        public async Task FillVariables(IStatementContext context)
        {

            for (int i = 0; i < selectTokens.Count; i++)
            {
                if (selectTokens[i].Variable != null)
                {
                    var token = selectTokens[i];
                    ExecutionVariable declaration = context.Variables[token.Variable];
                    object t = await selectTokens[i].Expression.Evaluate(context, VariableType.String);
                    if (t != null)
                    {
                        declaration.Value = t.ToString();
                    }
                    else
                    {
                        declaration.Value = null;
                    }
                }
            }

        }

        /// <summary>
        /// Writes each expression's result into the row by its DataColumn, so the row must belong
        /// to the table last passed to UpdateDataTable.
        /// </summary>
        public async Task FillRow(DataRow dr, IStatementContext context)
        {

            foreach (var column in columns)
            {
                dr[column.Key] = await column.Value.Evaluate(context, VariableType.String);
            }
        }

    }
}
