/*
 * Parses a DECLARE statement into a variable name, a lowercased type name and either an optional
 * default expression or, for a cursor, the tokens of its query. Parsing removes tokens from the
 * caller's list as it goes and throws InfoException on leftovers. Execute then creates an
 * ExecutionVariable in the context, chosen by the type name, and stores the evaluated default
 * converted to that type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;


namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public class Declare : IStatement
    {
        /// <summary>
        /// Tokens after CURSOR FOR, kept as the same list object the constructor received; only set
        /// for cursor declarations.
        /// </summary>
        List<string> cursor;
        string name;
        string type;
        IExpression defaultValue;
        public Declare(List<string> tokens)
        {
            name = tokens[1];
            // Lowercased so that the lowercase case labels in Execute match whatever casing the
            // script used.
            type = tokens[2].ToLower();
            if (name[0] != '@')
            {
                throw new InfoException($"Variable names must start with an '@'");
            }
            // Drops the keyword, name and type so that what is left starts at FOR or at the
            // optional "=".
            tokens.RemoveAt(0); tokens.RemoveAt(0); tokens.RemoveAt(0);
            if (type.Is("CURSOR"))
            {
                if (!tokens[0].Is("for"))
                {
                    throw new InfoException("CURSOR requires a FOR");
                }
                tokens.RemoveAt(0);
                cursor = tokens;
            }
            else
            {
                // The default is optional; when "=" is absent nothing else may follow the type, or
                // the check below throws.
                if (tokens.Count > 0 && tokens[0] == "=")
                {
                    tokens.RemoveAt(0);
                    ExpressionParser parser = new ExpressionParser(null);
                    defaultValue = parser.Parse(tokens);
                }
                if (tokens.Count > 0)
                {
                    throw new InfoException("Syntax Error near:" + tokens[0]);
                }
            }
        }
        /// <summary>
        /// Each call replaces any existing entry under the same name with a fresh variable, so
        /// re-running a DECLARE resets the value.
        /// </summary>
        public async Task Execute(IStatementContext context)
        {
            switch (type)
            {
                case "varchar":
                case "nvarchar":
                case "string":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.String };
                    if (defaultValue != null)
                    {
                        // Defaults are stored as the typed value, the same form SET stores.
                        context.Variables[name].Value = (await defaultValue.Evaluate(context, VariableType.String)).ToString();
                    }
                    break;
                case "int":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Int };
                    if (defaultValue != null)
                    {
                        // The default is requested as Int, turned into text and parsed, so an
                        // expression yielding 5 or "5" both store the int 5.
                        context.Variables[name].Value = Convert.ToInt32((await defaultValue.Evaluate(context, VariableType.Int)).ToString());
                    }
                    break;
                case "decimal":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Decimal };
                    if (defaultValue != null)
                    {
                        context.Variables[name].Value = Convert.ToDecimal((await defaultValue.Evaluate(context, VariableType.Decimal)).ToString());
                    }
                    break;
                case "bigint":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Long };
                    if (defaultValue != null)
                    {
                        context.Variables[name].Value = Convert.ToInt64((await defaultValue.Evaluate(context, VariableType.Long)).ToString());
                    }
                    break;
                case "guid":
                case "uniqueidentifier":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Guid };
                    if (defaultValue != null)
                    {
                        // Parsing the Guid checks its format.
                        context.Variables[name].Value = Guid.Parse((await defaultValue.Evaluate(context, VariableType.Guid)).ToString());
                    }
                    break;
                case "datetime":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Date };
                    if (defaultValue != null)
                    {
                        // Date and bool defaults are converted directly from the evaluated object,
                        // without going through ToString first.
                        context.Variables[name].Value = Convert.ToDateTime(await defaultValue.Evaluate(context, VariableType.Date));
                    }
                    break;
                case "bit":
                case "bool":
                case "boolean":
                    context.Variables[name] = new ExecutionVariable { Type = VariableType.Bool };
                    if (defaultValue != null)
                    {
                        context.Variables[name].Value = Convert.ToBoolean(await defaultValue.Evaluate(context, VariableType.Bool));
                    }
                    break;
                case "cursor":
                    // The cursor is only declared when the current connection can supply a remote
                    // executor; otherwise nothing is added to the variables and no error is
                    // raised.
                    if (ApplicationData.Instance.ViewModel.IConnect is IRemoteExecutorSource)
                    {
                        IRemoteExecutor executor = (ApplicationData.Instance.ViewModel.IConnect as IRemoteExecutorSource).IRemoteExecutor();
                        context.Variables[name] = new ExecutionVariable { Type = VariableType.CURSOR };
                        // The stored value is whatever the executor's Setup returns for the saved
                        // query tokens; FETCHNEXT later expects it to be an ICursor.
                        context.Variables[name].Value = executor.Setup(RemoteExecutorCommandType.CURSORROW, cursor);
                    }
                    break;
                default:
                    // Unknown type names pass parsing and only fail here, at execution time.
                    throw new NotImplementedException();
            }
            await Task.FromResult(true);
        }
    }
}
