/*
 * Builds the SOQL ORDER BY clause from the parsed sort columns, keeping each column name with a
 * flag that is true for ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Models;
using VallaZa.SQLStudio.SQLParser.Tokens;
using expression = VallaZa.SQLStudio.SQLParser.Expressions;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution
{
    public class SortManager
    {
        private List<Tuple<string, bool>> orderTokens;
        SourceTable Source;
        public SortManager(List<OrderByToken> orderTokens, SourceTable Source)
        {
            this.orderTokens = orderTokens.Select(g=>new Tuple<string,bool>(g.Columns, !g.Desc)).ToList();
            this.Source = Source;
        }

        public async Task<string> UpdateQueryExpression(IStatementContext context)
        {
            var def = await MetadataCache.Describe(Source.Name);

            if (orderTokens.Count > 0)
                return "ORDER BY " + string.Join(" , ", orderTokens.Select(g => string.Format("{0} {1}", g.Item1, g.Item2 ? "ASC" : "DESC")));
            return string.Empty;
        }
    }
}
