/*
 * Turns a literal or @variable token into a typed value. Evaluate handles NULL and variables
 * first, handing variables to context.Variables.TokenReplacement. When a type is requested, it
 * strips the quotes and parses the text into that type, raising InfoException on failure. Without
 * a requested type it infers the type: quoted text becomes a DateTime, then a Guid, then a string,
 * while unquoted text is tried as int, then long, then decimal, then bool. IsStaticExpression uses
 * the same static probes to decide whether a token belongs here at all.
 */
using System;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Expressions
{
    /// <summary>
    /// Literal or variable token, converted to the requested type when evaluated.
    /// </summary>
    public class StaticExpression : IExpression
    {
        /// <summary>
        /// Raw token text, still quoted if the token was quoted. Only the constructor sets it.
        /// </summary>
        public string Value { get; private set; }

        public void AddArgument(IExpression arg)
        {
            throw new NotSupportedException();
        }

        public StaticExpression(string Value)
        {
            this.Value = Value;
        }

        /// <summary>
        /// A null RequestedType means the type is inferred from the token's form rather than
        /// converted.
        /// </summary>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (Value != null)
            {
                // NULL in any casing evaluates to null.
                if (Value.Is("NULL"))
                    return null;
                else if (Value.StartsWith("@"))
                    return context.Variables.TokenReplacement(Value, RequestedType);
                else if (RequestedType != null)
                {
                    // Quotes are removed before conversion, so '42' and 42 both give the Int 42.
                    string RealValue = Value.IsQuoted() ? Value.RemoveQuotes() : Value;
                    switch (RequestedType.Value)
                    {
                        case VariableType.String:
                            // The unquoted text is returned as it stands, so '42' and 42 both give
                            // the string "42".
                            return RealValue;

                        case VariableType.Guid:
                            Guid tempGuid = Guid.Empty;
                            // The error message shows the raw Value with its quotes, not
                            // RealValue.
                            if (!Guid.TryParse(RealValue, out tempGuid))
                                throw new InfoException($"Can't convert {Value} into {RequestedType.Value}");
                            return tempGuid;

                        case VariableType.Date:
                            DateTime dtTemp = DateTime.MinValue;
                            // DateTime.TryParse without a culture argument uses the current
                            // culture, so the accepted date formats depend on the machine.
                            if (!DateTime.TryParse(RealValue, out dtTemp))
                                throw new InfoException($"Can't convert {Value} into {RequestedType.Value}");
                            return dtTemp;

                        case VariableType.Decimal:
                            decimal decTemp = 0;
                            // Parsing follows the current culture, so whether "1.5" or "1,5" is
                            // read as one and a half depends on the machine.
                            if (!decimal.TryParse(RealValue, out decTemp))
                                throw new InfoException($"Can't convert {Value} into {RequestedType.Value}");
                            return decTemp;

                        case VariableType.Int:
                            // true and false map to 1 and 0. Other values parse as decimal and are
                            // truncated toward zero, so "3.9" gives 3. A value outside the int
                            // range throws OverflowException on the cast.
                            if (RealValue.Is("true")) return 1;
                            if (RealValue.Is("false")) return 0;
                            {
                                decimal Integer = 0;
                                if (!decimal.TryParse(RealValue, out Integer))
                                    throw new InfoException($"Can't convert {Value} into {RequestedType.Value}");
                                return (int)Integer;
                            }
                        case VariableType.Long:
                            long Long = 0;
                            // Unlike Int, fractional text is rejected here: "3.9" raises
                            // InfoException for Long but gives 3 for Int.
                            if (!long.TryParse(RealValue, out Long))
                                throw new InfoException($"Can't convert {Value} into {RequestedType.Value}");
                            return Long;

                        case VariableType.Bool:
                            // Tests the raw token: only 1 or true in any casing gives true, and
                            // every other value gives false without an error.
                            return Value == "1" || Value.Is("true");

                        // Any VariableType without a case always throws, even when the text itself
                        // is valid.
                        default:
                            throw new InfoException($"Can't implicity convert {Value} into {RequestedType.Value}");
                    }
                }
                else if (Value.IsQuoted())
                {
                    var RealValue = Value.RemoveQuotes();
                    // The date check runs before the Guid check, so text that parses as both
                    // becomes a DateTime.
                    if (IsDateTime(RealValue)) return DateTime.Parse(RealValue);
                    if (IsGuid(RealValue)) return Guid.Parse(RealValue);
                    // Text that is neither a date nor a Guid comes back without its surrounding
                    // quotes.
                    return RealValue;
                }
                else if (IsInt32(Value))
                    return int.Parse(Value);
                else if (IsInt64(Value))
                    return long.Parse(Value);
                else if (IsDecimal(Value))
                    return decimal.Parse(Value);
                else if (IsBool(Value))
                    return bool.Parse(Value);
                else
                    throw new InfoException("Could not identify type of: " + Value);
            }
            // Only reached when Value is null.
            return await Task.FromResult((string)null);
        }

        /// <summary>
        /// Recognises variables, NULL, quoted text, numbers and boolean words.
        /// </summary>
        public static bool IsStaticExpression(string text)
        {
            // Unquoted dates and Guids are not recognised, because IsDateTime and IsGuid are not
            // part of this test, so such values need quotes.
            return (text.StartsWith("@") || text.Is("NULL") || text.IsQuoted() || IsInt32(text) || IsInt64(text) || IsDecimal(text) || IsBool(text));
        }

        public static bool IsDateTime(string txtDate)
        {
            DateTime temp;
            if (DateTime.TryParse(txtDate, out temp))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Text beyond the int range fails here, so in Evaluate "3000000000" falls through to
        /// IsInt64 and comes back as a long.
        /// </summary>
        public static bool IsInt32(string text)
        {
            int temp;
            if (int.TryParse(text, out temp))
            {
                return true;
            }
            return false;
        }

        public static bool IsGuid(string text)
        {
            Guid temp;
            if (Guid.TryParse(text, out temp))
            {
                return true;
            }
            return false;
        }

        public static bool IsInt64(string text)
        {
            long temp;
            if (long.TryParse(text, out temp))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// "0" and "1" count as booleans, along with true and false in any casing.
        /// </summary>
        public static bool IsBool(string text)
        {
            bool temp;
            // During inference IsInt32 runs first, so "0" and "1" come back as ints rather than
            // bools. Only true or false reach bool.Parse.
            if (text == "0" || text == "1" || bool.TryParse(text, out temp))
            {
                return true;
            }
            return false;
        }

        public static bool IsDecimal(string text)
        {
            // Fractional text such as "2.5" passes here but fails the int and long checks, so
            // inference returns it as a decimal.
            decimal temp;
            if (decimal.TryParse(text, out temp))
            {
                return true;
            }
            return false;
        }
    }
}
