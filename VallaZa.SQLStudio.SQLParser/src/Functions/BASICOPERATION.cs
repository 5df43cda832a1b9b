/*
 * Evaluates a binary operator on two child expressions. The left value's runtime type (int, long,
 * decimal or string) picks the branch, and the right value is converted to that same type.
 * Arithmetic results come back as numbers, and comparisons come back as bool. A null on either
 * side yields null, and any result that isn't null goes through ImplicitConverter to match the
 * type the caller requested. Unsupported type pairs or string operators throw InfoException.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class BASICOPERATION : IExpression
    {
        /// <summary>
        /// Operator text compared verbatim; one not listed in the left value's branch leaves the
        /// result null.
        /// </summary>
        private string operation;
        private IExpression left;
        private IExpression right;
        public BASICOPERATION(string operation, IExpression left, IExpression right)
        {
            this.operation = operation;
            this.left = left;
            this.right = right;
        }
        public void AddArgument(IExpression arg)
        {
            // Operands are fixed at construction, so adding arguments later is rejected.
            throw new NotImplementedException();
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {

            object rightValue = null;
            // The left side is evaluated with no requested type so it arrives in its own natural
            // type, which then steers everything else.
            object leftValue = await left.Evaluate(context, null);
            // The right side is requested in the left value's variable type, e.g. an int on the
            // left asks the right for Int.
            rightValue = await right.Evaluate(context, leftValue == null ? (VariableType?)null : leftValue.GetVariableType());
            // Both sides are always evaluated before this null check, so any side effects on the
            // right still happen.
            if (leftValue == null || rightValue == null)

            {
                return null;
            }
            object retValue = null;

            // The right value is converted with Convert, so a long 3 or a string "3" on the right
            // works with an int 5 on the left.
            if (leftValue is int)
            {
                if (operation == "+")
                {
                    retValue = Convert.ToInt32(leftValue) + Convert.ToInt32(rightValue);
                }
                else if (operation == "-")
                {
                    retValue = Convert.ToInt32(leftValue) - Convert.ToInt32(rightValue);
                }
                else if (operation == "*")
                {
                    retValue = Convert.ToInt32(leftValue) * Convert.ToInt32(rightValue);
                }
                else if (operation == "/")
                {
                    // Integer division truncates: 7 / 2 gives 3, and a zero divisor throws
                    // DivideByZeroException.
                    retValue = Convert.ToInt32(leftValue) / Convert.ToInt32(rightValue);
                }
                else if (operation == "=")
                {
                    // Comparison operators produce a bool, which then goes through the same
                    // conversion to the requested type.
                    retValue = Convert.ToInt32(leftValue) == Convert.ToInt32(rightValue);
                }
                else if (operation == "!=" || operation == "<>")
                {
                    retValue = Convert.ToInt32(leftValue) != Convert.ToInt32(rightValue);
                }
                else if (operation == ">")
                {
                    retValue = Convert.ToInt32(leftValue) > Convert.ToInt32(rightValue);
                }
                else if (operation == ">=")
                {
                    retValue = Convert.ToInt32(leftValue) >= Convert.ToInt32(rightValue);
                }
                else if (operation == "<")
                {
                    retValue = Convert.ToInt32(leftValue) < Convert.ToInt32(rightValue);
                }
                else if (operation == "<=")
                {
                    retValue = Convert.ToInt32(leftValue) <= Convert.ToInt32(rightValue);
                }
            }
            else if (leftValue is long)
            {
                // Same operator set as the int branch, with both sides widened to long.
                if (operation == "+")
                {
                    retValue = Convert.ToInt64(leftValue) + Convert.ToInt64(rightValue);
                }
                else if (operation == "-")
                {
                    retValue = Convert.ToInt64(leftValue) - Convert.ToInt64(rightValue);
                }
                else if (operation == "*")
                {
                    retValue = Convert.ToInt64(leftValue) * Convert.ToInt64(rightValue);
                }
                else if (operation == "/")
                {
                    retValue = Convert.ToInt64(leftValue) / Convert.ToInt64(rightValue);
                }
                else if (operation == "=")
                {
                    retValue = Convert.ToInt64(leftValue) == Convert.ToInt64(rightValue);
                }
                else if (operation == "!=" || operation == "<>")
                {
                    retValue = Convert.ToInt64(leftValue) != Convert.ToInt64(rightValue);
                }
                else if (operation == ">")
                {
                    retValue = Convert.ToInt64(leftValue) > Convert.ToInt64(rightValue);
                }
                else if (operation == ">=")
                {
                    retValue = Convert.ToInt64(leftValue) >= Convert.ToInt64(rightValue);
                }
                else if (operation == "<")
                {
                    retValue = Convert.ToInt64(leftValue) < Convert.ToInt64(rightValue);
                }
                else if (operation == "<=")
                {
                    retValue = Convert.ToInt64(leftValue) <= Convert.ToInt64(rightValue);
                }
            }
            else if (leftValue is decimal)
            {
                if (operation == "+")
                {
                    retValue = Convert.ToDecimal(leftValue) + Convert.ToDecimal(rightValue);
                }
                else if (operation == "-")
                {
                    retValue = Convert.ToDecimal(leftValue) - Convert.ToDecimal(rightValue);
                }
                else if (operation == "*")
                {
                    retValue = Convert.ToDecimal(leftValue) * Convert.ToDecimal(rightValue);
                }
                else if (operation == "/")
                {
                    // Decimal division keeps the fraction: 7 / 2 gives 3.5; a zero divisor still
                    // throws DivideByZeroException.
                    retValue = Convert.ToDecimal(leftValue) / Convert.ToDecimal(rightValue);
                }
                else if (operation == "=")
                {
                    retValue = Convert.ToDecimal(leftValue) == Convert.ToDecimal(rightValue);
                }
                else if (operation == "!=" || operation == "<>")
                {
                    retValue = Convert.ToDecimal(leftValue) != Convert.ToDecimal(rightValue);
                }
                else if (operation == ">")
                {
                    retValue = Convert.ToDecimal(leftValue) > Convert.ToDecimal(rightValue);
                }
                else if (operation == ">=")
                {
                    retValue = Convert.ToDecimal(leftValue) >= Convert.ToDecimal(rightValue);
                }
                else if (operation == "<")
                {
                    retValue = Convert.ToDecimal(leftValue) < Convert.ToDecimal(rightValue);
                }
                else if (operation == "<=")
                {
                    retValue = Convert.ToDecimal(leftValue) <= Convert.ToDecimal(rightValue);
                }
            }
            else if (leftValue is string)
            {
                // Strings only combine with strings; "+" concatenates, while "=", "!=" and "<>"
                // compare.
                if (rightValue is string)
                {
                    if (operation == "+")
                    {
                        retValue = leftValue.ToString() + rightValue.ToString();
                    }
                    else if (operation == "=")
                    {
                        // Ignores case under the current culture, so "ABC" = "abc" is true.
                        retValue = string.Equals(leftValue.ToString(), rightValue.ToString(), StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if (operation == "!=" || operation == "<>")
                    {
                        retValue = !string.Equals(leftValue.ToString(), rightValue.ToString(), StringComparison.CurrentCultureIgnoreCase);
                    }
                    else { throw new InfoException($"'{operation}' can't be evaluated on Strings"); }
                }
                else { throw new InfoException("BASICOPERATION Can't work with string and " + rightValue.GetType().Name); }
            }
            else
            {
                // Any other left type, such as a bool or a date, is rejected.
                throw new InfoException("BASICOPERATION doesnt' support " + leftValue.GetType().Name);
            }

            if (retValue != null)
            {
                // For example, 2 + 3 requested as String comes back in whatever form
                // ImplicitConverter gives for 5 as a String.
                return ImplicitConverter.Convert(RequestedType, retValue);
            }



            return null;
        }
    }
}
