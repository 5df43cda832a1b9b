/*
 * Implements SQL date functions as expression nodes. Each node collects its arguments through
 * AddArgument, in call order, and computes its value in Evaluate. DATEADD and DATEPART share
 * DATEPARTEXPRESSION. Its PreEvaluation turns the leading unit token on the parser stack into an
 * addmode and consumes that token, so it has to run before Evaluate; a mode still at none makes
 * Evaluate throw. DAY, MONTH and YEAR each take one date and return one integer field of it, while
 * DATEDIFF and DATENAME ignore their arguments and throw when evaluated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    /// <summary>
    /// The datepart unit is taken from the parser stack by PreEvaluation, and the remaining two
    /// arguments are the amount and then the date.
    /// </summary>
    public class DATEADD : DATEPARTEXPRESSION, IExpression
   {
        /// <summary>
        /// Arguments are appended in call order; Evaluate reads the amount at index 0 and the date
        /// at index 1.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }
        /// <summary>
        /// Filled only by AddArgument; the count is not checked until Evaluate runs, so a wrong
        /// count surfaces at evaluation rather than while arguments are added.
        /// </summary>
        List<IExpression> args = new List<IExpression>();
        /// <summary>
        /// Converts the amount to int, then evaluates the date and shifts it by that amount in the
        /// unit held in mode. The amount is checked before the date is read, so an amount the
        /// converter cannot turn into an int throws even when the date would be null. A null date
        /// on its own yields null rather than an error.
        /// </summary>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {

            if (this.args.Count != 2)
                throw new InfoException("Wrong Number of arguments for DATEADD");

            var amount = await this.args[0].Evaluate(context, VariableType.Int);
            int? len = (int?)ImplicitConverter.Convert(VariableType.Int,amount);
            if (!len.HasValue)
                throw new InfoException("DATEADD must be supplied with valid number");

            var v = await this.args[1].Evaluate(context, VariableType.Date);
            if (v == null)
                return null;

            if (!(v is DateTime))
                throw new InfoException("DATEADD must be supplied with a DateTime");

            DateTime dt = (DateTime)v;

            // Example: mode quarter with amount 2 on 15 Jan adds 6 months, giving 15 Jul.
            // AddMonths and AddYears keep the day when it exists in the target month and otherwise
            // use that month's last day, so 31 Jan plus one month lands at the end of February.
            switch (mode)
            {
                case addmode.year:
                    return dt.AddYears(len.Value);
                case addmode.quarter:
                    return dt.AddMonths(len.Value * 3);
                case addmode.month:
                    return dt.AddMonths(len.Value);
                case addmode.day:
                // Weekday and dayofyear move the date by whole days, exactly as day does.
                case addmode.weekday:
                case addmode.dayofyear:
                    return dt.AddDays(len.Value);
                case addmode.hour:
                    return dt.AddHours(len.Value);
                case addmode.minute:
                    return dt.AddMinutes(len.Value);
                case addmode.second:
                    return dt.AddSeconds(len.Value);
                case addmode.millisecond:
                    return dt.AddMilliseconds(len.Value);
                // Modes with no case above, week and none among them, end here; none means
                // PreEvaluation found no unit token.
                default:
                    throw new InfoException("DATEADD does not support " + mode.ToString());
            }
        }
    }

    public class DATEPARTEXPRESSION : IExpressionFunction
    {

        /// <summary>
        /// Units a datepart token can name; none, the zero value, marks that no unit has been read
        /// yet.
        /// </summary>
        public enum addmode
        {
            none = 0,
            year,
            quarter,
            month,
            day,
            weekday,
            dayofyear,
            week,
            hour,
            minute,
            second,
            millisecond,
        }

        /// <summary>
        /// Written by PreEvaluation and read by the subclasses' Evaluate; it stays none until a
        /// unit token is consumed.
        /// </summary>
        protected addmode mode = addmode.none;

        /// <summary>
        /// Acts only while mode is none, so a second call leaves both mode and the stack untouched.
        /// The token at index 0 is lowercased and matched against full names and abbreviations,
        /// e.g. "QQ" becomes quarter. An unknown token throws and stays on the stack, and an empty
        /// stack leaves mode at none.
        /// </summary>
        public void PreEvaluation(ParserContext context )
        {

            if (mode == addmode.none)
            {
                if (context.Stack.Count > 0)
                {
                    switch (context.Stack[0].ToLower())
                    {
                        case "year":
                        case "yy":
                        case "yyyy":
                            mode = addmode.year;
                            break;
                        case "quarter":
                        case "qq":
                        case "q":
                            mode = addmode.quarter;
                            break;
                        case "month":
                        case "mm":
                        case "m":
                            mode = addmode.month;
                            break;
                        case "dayofyear":
                        case "dy":
                        case "y":
                            mode = addmode.dayofyear;
                            break;
                        case "day":
                        case "dd":
                        case "d":
                            mode = addmode.day;
                            break;
                        case "weekday":
                        case "dw":
                        case "w":
                            mode = addmode.weekday;
                            break;
                        case "week":
                        case "wk":
                        case "ww":
                            mode = addmode.week;
                            break;
                        case "hour":
                        case "hh":
                            mode = addmode.hour;
                            break;
                        case "minute":
                        case "mi":
                        case "n":
                            mode = addmode.minute;
                            break;
                        case "second":
                        case "ss":
                        case "s":
                            mode = addmode.second;
                            break;
                        case "millisecond":
                        case "ms":
                            mode = addmode.millisecond;
                            break;
                        default:
                            throw new InfoException("Invalid datepart " + context.Stack[0]);
                    }
                    // Reached only after a match, so each successful call removes exactly one
                    // entry, the unit token, from the front of the stack.
                    context.Stack.RemoveAt(0);
                }
            }
        }
    }
    /// <summary>
    /// Arguments are discarded, and Evaluate throws on every call.
    /// </summary>
    public class DATEDIFF : IExpression
    {
        public void AddArgument(IExpression arg)
        {
        }



        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            await Task.FromResult(true);
            throw new InfoException(GetType().Name + " is not yet supported");
        }
    }

    /// <summary>
    /// Behaves like DATEDIFF, but does not implement IExpression.
    /// </summary>
    public class DATENAME
    {
        public void AddArgument(IExpression arg)
        {

        }

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            await Task.FromResult(true);
            throw new InfoException(GetType().Name + " is not yet supported");
        }
    }

    public class DATEPART : DATEPARTEXPRESSION, IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }
        List<IExpression> args = new List<IExpression>();
        /// <summary>
        /// Expects exactly one argument, the date, because the unit comes from mode. A null date
        /// returns null, and any other non-DateTime value throws.
        /// </summary>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 1)
                throw new InfoException("Wrong Number of arguments for DATEPART");


            var v = await this.args[0].Evaluate(context, VariableType.Date);
            if (v == null)
                return null;

            if (!(v is DateTime))
                throw new InfoException("DATEPART must be supplied with a DateTime");

            DateTime dt = (DateTime)v;

            switch (mode)
            {
                case addmode.year:
                    return dt.Year;
                case addmode.quarter:
                    // Integer division maps months 1-3 to 1, 4-6 to 2 and so on. For example, May
                    // gives (5 + 2) / 3 = 2, and December gives 14 / 3 = 4.
                    return (dt.Month + 2 )/3;
                case addmode.month:
                    return dt.Month;
                case addmode.dayofyear:
                    return dt.DayOfYear;
                case addmode.day:
                    return dt.Day;
                case addmode.weekday:
                    // DayOfWeek counts Sunday as 0, so adding 1 makes Sunday 1 and Saturday 7.
                    return (int)dt.DayOfWeek + 1;
                case addmode.hour:
                    return dt.Hour;
                case addmode.minute:
                    return dt.Minute;
                case addmode.second:
                    return dt.Second;
                case addmode.millisecond:
                    return dt.Millisecond;
                default:
                    throw new InfoException("DATEPART does not support " + mode.ToString());
            }
        }
    }

    /// <summary>
    /// Returns the day of the month of its single date argument. No null check precedes the type
    /// test, so a null date throws here rather than returning null.
    /// </summary>
    public class DAY : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }

       
       List<IExpression> args = new List<IExpression>();
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 1)
                throw new InfoException("Wrong Number of arguments for DAY");

            var v =  await this.args[0].Evaluate(context, VariableType.Date);

            if (!(v is DateTime))
                throw new InfoException("DAY must be supplied with a DateTime");

            return ((DateTime)v).Day;
        }
    }

    /// <summary>
    /// Returns the month number, 1 to 12, of its single date argument; a null date fails the type
    /// test and throws.
    /// </summary>
    public class MONTH : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }


        List<IExpression> args = new List<IExpression>();
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 1)
                throw new InfoException("Wrong Number of arguments for MONTH");

            var v = await this.args[0].Evaluate(context, VariableType.Date);

            if (!(v is DateTime))
                throw new InfoException("MONTH must be supplied with a DateTime");

            return ((DateTime)v).Month;
        }
    }
    /// <summary>
    /// Returns the year of its single date argument; a null date fails the type test and throws.
    /// </summary>
    public class YEAR : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }


        List<IExpression> args = new List<IExpression>();
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 1)
                throw new InfoException("Wrong Number of arguments for YEAR");

            var v = await this.args[0].Evaluate(context, VariableType.Date);

            if (!(v is DateTime))
                throw new InfoException("YEAR must be supplied with a DateTime");

            return ((DateTime)v).Year;
        }
    }
}
