/*
 * Implements SQL numeric functions as expression nodes. Each node fills its operand slots in the
 * order AddArgument is called and throws once every slot is taken. Evaluate returns null when a
 * required operand is unset or the main value evaluates to null; otherwise it passes the result to
 * ImplicitConverter.Convert with the type the caller asked for. ABS, CEILING, FLOOR and ROUND act
 * only on Int32, Int64 and decimal values and return null for any other runtime type. EXP, POWER,
 * LOG and SQRT compute through double, and all of them except LOG turn the result back into a
 * decimal.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class ABS : IExpression
    {
        /// <summary>
        /// The first call sets the operand and any later call throws, so ABS takes at most one
        /// argument; with none set, Evaluate returns null.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for ABS");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task< object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            // The runtime type must match exactly; an Int16 or double value, for example, falls
            // through to null. Math.Abs throws OverflowException for int.MinValue and
            // long.MinValue, because their positive values do not fit the type.
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    if (v.GetType() == typeof(Int32))
                    {
                        var r = System.Math.Abs((Int32)v);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                    else
                    if (v.GetType() == typeof(Int64))
                    {
                        var r = System.Math.Abs((Int64)v);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                    else
                   if (v.GetType() == typeof(decimal))
                    {
                        var r = System.Math.Abs((decimal)v);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                }
            }

            return null;
        }
    }


    public class CEILING : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for CEILING");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    // Integer types are already whole, so they are passed on unchanged. Only a
                    // decimal is rounded up, e.g. 2.1 to 3 and -2.1 to -2.
                    if (v.GetType() == typeof(Int32))
                    {
                        return ImplicitConverter.Convert(RequestedType, v);
                    }
                    else
                    if (v.GetType() == typeof(Int64))
                    {
                        return ImplicitConverter.Convert(RequestedType, v);
                    }
                    else
                   if (v.GetType() == typeof(decimal))
                    {
                        var r = System.Math.Ceiling((decimal)v);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                }
            }

            return null;

        }
    }


    public class EXP : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for EXP");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {

                    var r = Convert.ToDecimal(System.Math.Exp(Convert.ToDouble(v)));
                    return ImplicitConverter.Convert(RequestedType, r);
                }
            }

            return null;

        }
    }
    public class FLOOR : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for FLOOR");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    if (v.GetType() == typeof(Int32))
                    {
                        return ImplicitConverter.Convert(RequestedType, v);
                    }
                    else
                    if (v.GetType() == typeof(Int64))
                    {
                        return ImplicitConverter.Convert(RequestedType, v);
                    }
                    else
                   if (v.GetType() == typeof(decimal))
                    {
                        // Rounds toward negative infinity, so 2.9 gives 2 and -2.1 gives -3;
                        // integer types above are passed on unchanged.
                        var r = System.Math.Floor((decimal)v);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                }
            }

            return null;

        }
    }

    public class POWER : IExpression
    {

        /// <summary>
        /// The first argument is the base and the second is the exponent; a third throws, and with
        /// either slot empty Evaluate returns null.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
                if (this.exponent == null)
            {
                this.exponent = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for POWER");
            }
        }

        private IExpression value;


        private IExpression exponent;


        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null && this.exponent != null)
            {
                // The exponent is evaluated before the base, and the unboxing cast throws unless
                // the converter returns a decimal for it.
                decimal exponentValue = (decimal)ImplicitConverter.Convert(VariableType.Decimal, await this.exponent.Evaluate(context, VariableType.Decimal));
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    // Example: POWER(2, 10) computes Math.Pow(2.0, 10.0) = 1024 and returns
                    // decimal 1024. A NaN result, such as a negative base with a fractional
                    // exponent, or a result beyond decimal's range makes Convert.ToDecimal throw.
                    var r = Convert.ToDecimal(System.Math.Pow(Convert.ToDouble(v), Convert.ToDouble(exponentValue)));
                    return ImplicitConverter.Convert(RequestedType, r);
                }
            }

            return null;

        }
    }


    public class ROUND : IExpression
    {

        /// <summary>
        /// The first argument is the value and the second is the length; both are required, since
        /// Evaluate returns null when either slot is empty.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
                if (this.length == null)
            {
                this.length = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for ROUND");
            }
        }

        private IExpression value;


        private IExpression length;


        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null && this.length != null)
            {
                // The length is evaluated before the value. With length 2, p is 10^0 = 1 and only
                // the decimal branch rounds, to two places; with length -2, p is 100.
                int decimals = (int)ImplicitConverter.Convert(VariableType.Int, await this.length.Evaluate(context, VariableType.Int));
                // A negative length rounds to tens, hundreds and so on: the value is divided by
                // this power of ten, rounded to a whole number and multiplied back.
                var p = (decimal)System.Math.Pow(10, System.Math.Max(-decimals, 0));
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    if (v.GetType() == typeof(Int32))
                    {
                        // Integer values are left as they are unless the length is negative.
                        var r = (int)(System.Math.Round((int)v / p, MidpointRounding.AwayFromZero) * p);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                    else
                    if (v.GetType() == typeof(Int64))
                    {
                        var r = (long)(System.Math.Round((long)v / p, MidpointRounding.AwayFromZero) * p);
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                    else
                    if (v.GetType() == typeof(decimal))
                    {
                        // A half rounds away from zero, as in SQL, so 2.5 at 0 decimals gives 3;
                        // a length above 28 throws.
                        var r = System.Math.Round(((decimal)v) / p, System.Math.Max(decimals, 0), MidpointRounding.AwayFromZero) * p;
                        return ImplicitConverter.Convert(RequestedType, r);
                    }
                }
            }

            return null;

        }
    }

    public class LOG : IExpression
    {
        /// <summary>
        /// Takes a single argument; a second throws.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for LOG");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {

                  
                        var r = System.Math.Log(Convert.ToDouble(v));
                        return ImplicitConverter.Convert(RequestedType, r);
                }
            }

            return null;

        }
    }

    public class SQRT : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
            }
            else
            {
                throw new InfoException("Wrong number of arguments for SQRT");
            }
        }

        private IExpression value;

        /// <summary>
        /// Evaluates expression
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Decimal value</returns>
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null)
            {
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    // A negative input has no decimal result and throws.
                    var r = Convert.ToDecimal(System.Math.Sqrt(Convert.ToDouble(v)));
                    return ImplicitConverter.Convert(RequestedType, r);
                }
            }

            return null;

        }
    }

}
