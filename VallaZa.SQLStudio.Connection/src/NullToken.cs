/*
 * A singleton value that stands for SQL NULL when it is converted through IConvertible. Its type
 * code is DBNull and its plain ToString gives NULL, but every typed conversion throws
 * InvalidCastException. ToType returns the instance only when the target is NullToken itself or
 * object. ToType routes through DefaultToType, which looks the target up in ConvertTypes and
 * forwards to the matching typed method, so the outcome for each target comes from those throwing
 * members.
 */
using System;

namespace VallaZa.SQLStudio.Connection
{
    public class NullToken : IConvertible
    {
        /// <summary>
        /// Shared instance; NullToken holds no state, so one instance is enough.
        /// </summary>
        public static NullToken Value { get; } = new NullToken();

        /// <summary>
        /// The plain ToString gives NULL, but the IConvertible ToString overload throws, and
        /// Convert.ToString(object) prefers IConvertible, so it takes the throwing path.
        /// </summary>
        public override string ToString()
        {
            return "NULL";
        }
        #region IConvertible Members
        /// <summary>
        /// Indexed by TypeCode value: position 0 (Empty) is null, 1 is object, 2 is DBNull, 3
        /// Boolean through 16 DateTime follow in order, and 18 is String. Position 17 matches no
        /// TypeCode, and no lookup in this class uses it.
        /// </summary>
        internal static readonly Type[] ConvertTypes = new Type[]{
                                                      null,
                                                      typeof(object),
                                                      typeof(DBNull),
                                                      typeof(bool),
                                                      typeof(char),
                                                      typeof(sbyte),
                                                      typeof(byte),
                                                      typeof(short),
                                                      typeof(ushort),
                                                      typeof(int),
                                                      typeof(uint),
                                                      typeof(long),
                                                      typeof(ulong),
                                                      typeof(float),
                                                      typeof(double),
                                                      typeof(decimal),
                                                      typeof(DateTime),
                                                      typeof(object),
                                                      typeof(string)
                                                    };

        /// <summary>
        /// Reporting DBNull lets code that switches on the type code treat the token like a
        /// database null.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.DBNull;
        }

        /// <summary>
        /// This conversion and the other typed conversions all throw whatever the provider, so NULL
        /// never turns into a value.
        /// </summary>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// Throws like the numeric conversions do, and ToType with a string target also ends up
        /// here.
        /// </summary>
        string IConvertible.ToString(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// All of the work is done by DefaultToType, which is passed this instance as the value.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            return DefaultToType(this, conversionType, provider);
        }
        /// <summary>
        /// Traces for a few targets: typeof(NullToken) returns the instance at the first check, and
        /// typeof(object) reaches the Object entry and also returns it. typeof(int) matches index 9
        /// and calls ToInt32, which throws. typeof(Guid) matches no entry and reaches the final
        /// throw.
        /// </summary>
        private object DefaultToType(IConvertible value, Type targetType, IFormatProvider provider)
        {
            Type c = targetType;
            // A null target skips every lookup and goes straight to the final throw.
            if (c != null)
            {
                // An exact type match returns the token itself, so asking for NullToken always
                // succeeds.
                if (value.GetType() == targetType)
                {
                    return value;
                }
                if (c == ConvertTypes[(int)TypeCode.Boolean])
                {
                    return value.ToBoolean(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Char])
                {
                    return value.ToChar(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.SByte])
                {
                    return value.ToSByte(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Byte])
                {
                    return value.ToByte(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Int16])
                {
                    return value.ToInt16(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.UInt16])
                {
                    return value.ToUInt16(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Int32])
                {
                    return value.ToInt32(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.UInt32])
                {
                    return value.ToUInt32(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Int64])
                {
                    return value.ToInt64(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.UInt64])
                {
                    return value.ToUInt64(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Single])
                {
                    return value.ToSingle(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Double])
                {
                    return value.ToDouble(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.Decimal])
                {
                    return value.ToDecimal(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.DateTime])
                {
                    return value.ToDateTime(provider);
                }
                if (c == ConvertTypes[(int)TypeCode.String])
                {
                    return value.ToString(provider);
                }
                // Asking for object returns the token unchanged.
                if (c == ConvertTypes[(int)TypeCode.Object])
                {
                    return value;
                }
                // DBNull is refused even though GetTypeCode reports DBNull, so ToType never turns
                // the token into a DBNull value.
                if (c == ConvertTypes[(int)TypeCode.DBNull])
                {
                    throw new InvalidCastException("InvalidCast_DBNull");
                }
                if (c == ConvertTypes[(int)TypeCode.Empty])
                {
                    throw new InvalidCastException("InvalidCast_Empty");
                }
            }
            // Any other target, such as Guid or a null type, ends here, and the message has the
            // value's full type name appended.
            throw new InvalidCastException("InvalidCast_FromTo" + value.GetType().FullName);
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }
        #endregion
    }
}
