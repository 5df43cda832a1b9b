/*
 * Converts an evaluated value to the type an expression asked for. A null value or a null request
 * passes through unchanged.
 */
using System;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    public class ImplicitConverter
    {
        public static object Convert(VariableType? RequestedType, object obj)
        {
            if (obj != null && RequestedType != null)
            {
                var GivenType = obj.GetType();
                // String and Bool accept any object. Int, Long and Decimal accept only int, long
                // or decimal inputs. Any other pairing, and any other requested type, falls
                // through to the InfoException below.
                switch (RequestedType.Value)
                {
                    case VariableType.String:
                        return obj.ToString();

                    case VariableType.Int:
                        // Convert.ToInt32 throws OverflowException for a long or decimal outside
                        // int range. A decimal is rounded to the nearest integer with halves to
                        // even, so 2.5m gives 2 and 3.5m gives 4.
                        if (GivenType == typeof(int)) return System.Convert.ToInt32(obj);
                        if (GivenType == typeof(long)) return System.Convert.ToInt32(obj);
                        if (GivenType == typeof(decimal)) return System.Convert.ToInt32(obj);
                        break;

                    case VariableType.Long:
                        if (GivenType == typeof(int)) return System.Convert.ToInt64(obj);
                        if (GivenType == typeof(long)) return System.Convert.ToInt64(obj);
                        if (GivenType == typeof(decimal)) return System.Convert.ToInt64(obj);
                        break;

                    case VariableType.Decimal:
                        if (GivenType == typeof(int)) return System.Convert.ToDecimal(obj);
                        if (GivenType == typeof(long)) return System.Convert.ToDecimal(obj);
                        if (GivenType == typeof(decimal)) return System.Convert.ToDecimal(obj);
                        break;

                    case VariableType.Bool:
                        // Convert.ToBoolean needs an IConvertible value: numbers give true when
                        // nonzero, and strings must read True or False, in any case.
                        return System.Convert.ToBoolean(obj);
                }
                throw new InfoException("Can not implicity convert " + obj.GetType().Name + " to a " + RequestedType.ToString());
            }
            return obj;
        }
    }
}
