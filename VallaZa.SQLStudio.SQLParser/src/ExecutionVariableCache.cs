/*
 * Keeps named script variables as typed values. A child cache built from a parent copies its
 * entries and then goes its own way. TokenReplacement turns a token into a variable's value. It
 * finds the variable with the Is comparison, while the indexer and Contains use exact dictionary
 * keys. It then converts the stored value, either by the variable's declared type or by a type the
 * caller asks for. Values may be held as text or as native objects, so each read converts them
 * again.
 */
namespace VallaZa.SQLStudio.SQLParser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Pairs an attribute name with the expression that gives its value.
    /// </summary>
    public class AttributeAssignmentToken
    {
        public string Attribute { get; set; }
        public IExpression Value { get; set; }
    }

    /// <summary>
    /// Value is held as an object, which may be text or a native value; Type decides how
    /// TokenReplacement converts it when no other type is requested.
    /// </summary>
    public class ExecutionVariable
    {
        public VariableType Type { get; set; }
        public Object Value { get; set; }
    }

    public class ExecutionVariableCache
    {
        /// <summary>
        /// Keys here use the dictionary's default exact comparison, so the indexer and Contains can
        /// miss a name that TokenReplacement would match through Is.
        /// </summary>
        protected Dictionary<string, ExecutionVariable> Cache = new Dictionary<string, ExecutionVariable>();

        /// <summary>
        /// Copies entries into a new dictionary, so adding or removing keys here does not affect
        /// the parent; the ExecutionVariable objects are shared, though.
        /// </summary>
        public ExecutionVariableCache(ExecutionVariableCache Parent)
        {
            foreach (var item in Parent.Cache)
            {
                Cache.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Looks up a variable by name with Is comparison and returns its value converted to its
        /// declared type, or to RequestedType when one is given.
        /// </summary>
        public object TokenReplacement(string token, VariableType? RequestedType = null)
        {
            // Keys are scanned in dictionary order and the first one matching under Is is used;
            // later matches are never looked at.
            foreach (var key in Keys)
            {
                if (token.Is(key))
                {
                    var v = Cache[key];
                    // With no requested type, the declared type picks the conversion.
                    if (!RequestedType.HasValue)
                    {
                        if (v.Value == null)
                        {
                            // A null value or an unhandled type leaves the loop and returns null.
                            break;
                        }
                        else if (v.Type == VariableType.String)
                        {
                            // Any stored object becomes its text, so an int 5 is returned as "5".
                            return v.Value.ToString();
                        }
                        else if (v.Type == VariableType.Date)
                        {
                            // Values stored as text are parsed; otherwise Convert is used. Parsing
                            // follows the current culture.
                            if (v.Value is string a)
                            {
                                return DateTime.Parse(a);
                            }
                            return Convert.ToDateTime(v.Value);
                        }
                        else if (v.Type == VariableType.Decimal)
                        {
                            if (v.Value is string a)
                            {
                                return Decimal.Parse(a);
                            }
                            return Convert.ToDecimal(v.Value);
                        }
                        else if (v.Type == VariableType.Guid)
                        {
                            // A Guid value that is neither a Guid nor text falls through to the
                            // break below, and the method returns null.
                            if (v.Value is Guid)
                            {
                                return (Guid)v.Value;
                            }
                            else if (v.Value is string s)
                            {
                                return Guid.Parse(s);
                            }
                        }
                        else if (v.Type == VariableType.Int)
                        {
                            if (v.Value is string a)
                            {
                                // Text that is not a number throws FormatException, and text out
                                // of range throws OverflowException, for example "3000000000" for
                                // an int.
                                return int.Parse(a);
                            }
                            return Convert.ToInt32(v.Value);
                        }
                        else if (v.Type == VariableType.Long)
                        {
                            if (v.Value is string a)
                            {
                                return Int64.Parse(a);
                            }
                            return Convert.ToInt64(v.Value);
                        }
                        else if (v.Type == VariableType.Bool)
                        {
                            if (v.Value is string a)
                            {
                                // "0" and "1" count as booleans ahead of Boolean.Parse, which
                                // accepts only true and false.
                                if (v.Value.ToString() == "0")
                                {
                                    return false;
                                }
                                else if (v.Value.ToString() == "1")
                                {
                                    return true;
                                }

                                return Boolean.Parse(a);
                            }
                            // Non-text values go through Convert, where any nonzero number gives
                            // true, so 2 becomes true.
                            return Convert.ToBoolean(v.Value);
                        }
                        // Declared types not handled above end the search here, so the result is
                        // null.
                        break;
                    }
                    else
                    {
                        // A null stored value gives null whatever type was requested.
                        if (Cache[key].Value == null)
                        {
                            return null;
                        }
                        else if (RequestedType == VariableType.String)
                        {
                            return Cache[key].Value.ToString();
                        }
                        else if (RequestedType == VariableType.Date)
                        {
                            // The stored value is converted to the requested type, so an int
                            // variable can be read as a decimal.
                            return Convert.ToDateTime(Cache[key].Value);
                        }
                        else if (RequestedType == VariableType.Decimal)
                        {
                            // Text is converted with Convert here rather than Parse, so it also
                            // follows the current culture, for example "1.5".
                            return Convert.ToDecimal(Cache[key].Value);
                        }
                        else if (RequestedType == VariableType.Guid)
                        {
                            // A non-Guid value is turned into text and parsed, so text that is not
                            // a GUID throws FormatException.
                            return Cache[key].Value is Guid g ? g : Guid.Parse(Cache[key].Value.ToString());
                        }
                        else if (RequestedType == VariableType.Int)
                        {
                            // Fractional values round to the nearest even number, so 2.5 becomes 2
                            // and 3.5 becomes 4.
                            return Convert.ToInt32(Cache[key].Value);
                        }
                        else if (RequestedType == VariableType.Long)
                        {
                            return Convert.ToInt64(Cache[key].Value);
                        }
                        else if (RequestedType == VariableType.Bool)
                        {
                            // Text must be "True" or "False" here, so a stored "1" throws, unlike
                            // the declared-type path.
                            return Convert.ToBoolean(Cache[key].Value);
                        }
                        else
                        {
                            // Any requested type without a branch above is refused with an
                            // exception.
                            throw new NotImplementedException();
                        }
                    }
                }
            }
            // A missing name and a null value both come back as null, so callers cannot tell them
            // apart.
            return null;
        }

        public ExecutionVariableCache()
        {
        }

        public IEnumerable<string> Keys
        {
            get
            {
                return Cache.Keys;
            }
        }

        public ExecutionVariable this[string Name]
        {
            get
            {
                // Reading a missing name throws KeyNotFoundException, and setting a name adds it
                // or replaces it.
                return Cache[Name];
            }
            set
            {
                Cache[Name] = value;
            }
        }

        public bool Contains(string Name)
        {
            return Cache.ContainsKey(Name);
        }
    }
}
