/*
 * Converts ORDER BY items into QueryExpression orders, appended in list order. A bare column
 * orders the root entity. An alias.column item is accepted only when the prefix equals the Source
 * alias, or the Source name when there is no alias, and the prefix is then stripped. Any other
 * prefix, or more than one dot, raises an InfoException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.SQLStudio.SQLParser.Tokens;
using Microsoft.Xrm.Sdk;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    public class SortManager
    {
        // column, ascending
        private List<Tuple<string, bool>> orderTokens;

        private SourceTable Source;

        public SortManager(List<OrderByToken> orderTokens, SourceTable Source)
        {
            // Item2 is true for ascending, so Desc is inverted.
            this.orderTokens = orderTokens.Select(g => new Tuple<string, bool>(g.Columns, !g.Desc)).ToList();
            this.Source = Source;
        }

        /// <summary>
        /// This constructor leaves Source unset, so a column with a table prefix is reported as an
        /// error; only bare column names suit it.
        /// </summary>
        public SortManager(List<Tuple<string, bool>> orderTokens)
        {
            this.orderTokens = orderTokens;
        }

        public void UpdateQueryExpression(QueryExpression qe)
        {
            foreach (var o in orderTokens)
            {
                // Example: with Source aliased c, c.fullname orders by fullname, x.fullname
                // throws, and a.b.c is invalid syntax; the prefix match is case-sensitive.
                string[] ss = o.Item1.Split('.');

                if (ss.Length == 1)
                {
                    qe.AddOrder(o.Item1, (o.Item2 ? OrderType.Ascending : OrderType.Descending));
                }
                else if (ss.Length == 2)
                {
                    if (Source != null && ss[0] == (Source.Alias ?? Source.Name))
                        qe.AddOrder(ss[1], (o.Item2 ? OrderType.Ascending : OrderType.Descending));
                    else
                        throw new InfoException(string.Format("Can't refrence attribute {0} in this ORDER BY", o.Item1));
                }
                else
                    throw new InfoException("Invalid syntax: " + o.Item1);
            }
        }
    }
}
