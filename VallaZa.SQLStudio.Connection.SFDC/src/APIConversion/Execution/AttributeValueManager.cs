/*
 * Turns column assignments into pairs of a field name and a value expression, then writes their
 * evaluated results into a record dictionary for one object type. The constructor builds Pairs
 * straight from parsed assignment tokens, while ConvertToPairs reads a raw token stream of the
 * form name = value, name = value. UpdateEntity resolves each pair against the cached metadata of
 * LogicalName and stores the value under the field's metadata name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SFDC.Models;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Abstractions;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution
{
    public class AttributeValueManager
    {
        /// <summary>
        /// Object type whose cached description is used to resolve field names.
        /// </summary>
        private string LogicalName;
        public List<KeyValuePair> Pairs { get; set; }
        public AttributeValueManager(string LogicalName, List<AttributeAssignmentToken> tokens)
        {
            this.LogicalName = LogicalName;
            Pairs = tokens.Select(g => new KeyValuePair(g.Attribute, g.Value)).ToList();
        }

        private List<KeyValuePair> ConvertToPairs(string LogicalName, List<string> tokens)
        {
            var cols = new List<KeyValuePair>();

            // Blocks on the metadata lookup because this method is synchronous, whereas
            // UpdateEntity awaits the same call.
            var def = MetadataCache.Describe(LogicalName);
            def.Wait();
            var metadata = def.Result;

            var parser = new ExpressionParser(null);
            while (tokens.Count > 0)
            {
                var field = metadata.fields.FirstOrDefault(g => g.name.Is( tokens[0]));
                if (field == null)
                    throw new NotSupportedException(tokens[0] + " is not a valid attribute");

                if (tokens.Count < 2) throw new Exception("Syntax Error");
                if (tokens[1] != "=") throw new NotSupportedException("Operator Not Supported");

                // A literal NULL consumes three tokens (name, =, NULL) and stores a null
                // expression, which UpdateEntity writes as null without evaluating it.
                if (string.Equals(tokens[2], "NULL", StringComparison.InvariantCultureIgnoreCase))
                {
                    cols.Add(new KeyValuePair(field.name, null));
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                }
                else
                {
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                    cols.Add(new KeyValuePair(field.name, parser.Parse(tokens)));
                }

                // After each assignment the next token must be a comma, so name = NULL , other = 1
                // loops twice.
                if (tokens.Count > 0)
                {
                    if (tokens[0] != ",") throw new FormatException("Invalid Syntax");
                    tokens.RemoveAt(0);
                }
            }

            return cols;
        }
        public async Task UpdateEntity(IDictionary<string, object> obj, List<KeyValuePair> pairs, IStatementContext context)
        {
            var metadata = await MetadataCache.Describe(LogicalName);

            foreach (var kv in pairs)
            {
                var field = metadata.fields.FirstOrDefault(g => g.name.Is(kv.Key));

                if (field == null)
                    throw new InfoException(kv.Key + " could not be found in the local metadata cache");

                if (kv.Value == null)
                    obj[field.name] = kv.Value;
                else
                {
                    // The value is evaluated to the field's equivalent type: a null result clears
                    // the field, a result of that type is stored, and any other result leaves the
                    // existing entry in obj as it was.
                    var eval = await kv.Value.Evaluate(context, field.Equivalent());
                    if (eval == null)
                        obj[field.name] = null;
                    else if (eval.GetVariableType() == field.Equivalent())
                        obj[field.name] = await kv.Value.Evaluate(context, field.Equivalent());
                }
            }
        }
    }
}
