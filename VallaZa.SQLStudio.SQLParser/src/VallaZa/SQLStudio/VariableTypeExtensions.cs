/*
 * Maps a boxed runtime value to the matching VariableType for int, decimal, long, DateTime, bool,
 * Guid and string values.
 */
namespace VallaZa.SQLStudio
{
    using System;

    public static class VariableTypeExtensions
    {
        /// <summary>
        /// Null and any other type, such as double or short, give null. Each check tests the exact
        /// boxed type, so a boxed short is not taken as Int.
        /// </summary>
        public static VariableType? GetVariableType(this object obj)
        {
            if (obj != null)
            {
                if (obj is int)
                {
                    return VariableType.Int;
                }
                else if (obj is decimal)
                {
                    return VariableType.Decimal;
                }
                else if (obj is long)
                {
                    return VariableType.Long;
                }
                else if (obj is DateTime)
                {
                    return VariableType.Date;
                }
                else if (obj is bool)
                {
                    return VariableType.Bool;
                }
                else if (obj is Guid)
                {
                    return VariableType.Guid;
                }
                else if (obj is string)
                {
                    return VariableType.String;
                }
            }
            return null;
        }
    }
}
