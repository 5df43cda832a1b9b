/*
 * Folds a flat token list of value, operator, value and so on into one string result, strictly
 * left to right with no operator precedence. Each operand is parsed as the given VariableType.
 * Only the first token goes through the variable cache's token replacement; later operands are
 * used as they stand. The running result is stored as a string and reparsed at every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaZa.SQLStudio.SQLParser
{
    public class OperationEvaluator
    {
        public static string Execute(VariableType Type, IStatementContext context, IEnumerable<string> source)
        {
            // Two tokens at a time are removed from this copy, leaving the caller's sequence
            // untouched.
            List<string> workcopy = new List<string>(source);
            // An empty source makes workcopy[0] throw ArgumentOutOfRangeException.
            string result = context.Variables.TokenReplacement(workcopy[0], null).ToString();
            workcopy.RemoveAt(0);
            while (workcopy.Count > 0)
            {
                // An operator with no operand after it ends in the FormatException below; for
                // example 1, +, 2, + computes 3 and then fails.
                if (workcopy.Count > 1)
                {
                    string op = workcopy[0];
                    string arg = workcopy[1];
                    workcopy.RemoveAt(0);
                    workcopy.RemoveAt(0);
                    switch (Type)
                    {
                        case VariableType.String:
                            if (op == "+") result += arg;
                            else throw new NotSupportedException("Operation '" + op + "' not valid for: " + source.First());
                            break;

                        case VariableType.Int:
                            // Example: 2, +, 3, *, 4 gives 5 and then 20, not 14. Integer division
                            // truncates, so 7 / 2 gives 3, and a zero divisor throws
                            // DivideByZeroException.
                            if (op == "+") result = (int.Parse(result) + int.Parse(arg)).ToString();
                            else if (op == "-") result = (int.Parse(result) - int.Parse(arg)).ToString();
                            else if (op == "/") result = (int.Parse(result) / int.Parse(arg)).ToString();
                            else if (op == "*") result = (int.Parse(result) * int.Parse(arg)).ToString();
                            else throw new NotSupportedException("Operation '" + op + "' not valid for: " + source.First());
                            break;

                        case VariableType.Decimal:
                            // decimal.Parse and ToString both use the current culture, so the
                            // intermediate string reparses under the same culture.
                            if (op == "+") result = (decimal.Parse(result) + decimal.Parse(arg)).ToString();
                            else if (op == "-") result = (decimal.Parse(result) - decimal.Parse(arg)).ToString();
                            else if (op == "/") result = (decimal.Parse(result) / decimal.Parse(arg)).ToString();
                            else if (op == "*") result = (decimal.Parse(result) * decimal.Parse(arg)).ToString();
                            else throw new NotSupportedException("Operation '" + op + "' not valid for: " + source.First());
                            break;

                        case VariableType.Long:
                            if (op == "+") result = (long.Parse(result) + long.Parse(arg)).ToString();
                            else if (op == "-") result = (long.Parse(result) - long.Parse(arg)).ToString();
                            else if (op == "/") result = (long.Parse(result) / long.Parse(arg)).ToString();
                            else if (op == "*") result = (long.Parse(result) * long.Parse(arg)).ToString();
                            else throw new NotSupportedException("Operation '" + op + "' not valid for: " + source.First());
                            break;

                        case VariableType.Date:
                            // Date operands are quoted strings. The quotes are stripped, a
                            // TimeSpan such as '1.02:00:00' is added or subtracted, and the result
                            // is formatted in the current culture and quoted again.
                            if (op == "+") result = (DateTime.Parse(result.RemoveQuotes()) + TimeSpan.Parse(arg.RemoveQuotes())).ToString().AddQuotes();
                            else if (op == "-") result = (DateTime.Parse(result.RemoveQuotes()) - TimeSpan.Parse(arg.RemoveQuotes())).ToString().AddQuotes();
                            else throw new NotSupportedException("Operation '" + op + "' not valid for: " + source.First());
                            break;

                        // Any type without a case above, such as Bool or Guid, supports no
                        // operations.
                        default:
                            throw new NotSupportedException();
                    }
                }
                else
                {
                    throw new FormatException("Operation not valid: " + workcopy[0]);
                }
            }
            return result;
        }
    }
}
