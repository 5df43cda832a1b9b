/*
 * Turns a WHERE clause into an S3 listing filter. The only accepted condition is Prefix = value,
 * which sets the Prefix of the ListObjectsV2Request; anything else raises an InfoException.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Expressions;
using VallaZa.SQLStudio.SQLParser.Models;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Amazon.S3.Model;
using Amazon.S3;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Execution
{
    public class CriteriaManager : CriteriaParser
    {
        public CriteriaManager(List<string> whereTokens, SourceTable Source) : base(whereTokens, Source)
        {
        }

        public async Task UpdateRequest(ListObjectsV2Request request, IStatementContext context)
        {
            // With no WHERE tokens the request is left unfiltered.
            if (whereTokens.Count == 0)
            {
                return;
            }
            CriteriaExpression exp = ParseExpressions(whereTokens.ToList(), context);
            // Requires exactly one condition and no nested expressions.
            if (exp.Tokens.Count != 1 || exp.Expressions.Count > 0)
            {
                throw new InfoException("Only Prefix can be filtered");
            }

            if (!exp.Tokens[0].Attribute.Is("Prefix"))
            {
                throw new InfoException("Only Prefix can be filtered");
            }

            // For example, where Prefix = 'logs/' evaluates to "logs/", so only keys starting with
            // that text are listed.
            string val = (await exp.Tokens[0].Values[0].Evaluate(context, VariableType.String)).ToString();
            if (exp.Tokens[0].Operator == Operator.Equal)
            {
                request.Prefix = val;
            }
            else
            {
                throw new InfoException("Prefix only supports Equals (=)");
            }

        }


    }
}
