/*
 * String helpers for the parser: SQL-style quoting of literals, a check for which variable types
 * are written quoted, and case-insensitive keyword comparison.
 */
using System;

namespace VallaZa.SQLStudio.SQLParser
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool ShouldHaveQuotes(this VariableType value)
        {
            return value == VariableType.Date || value == VariableType.Guid || value == VariableType.String;
        }

        public static bool IsQuoted(this string str)
        {
            // A lone "'" counts as quoted, because its first and last character are the same.
            if (!IsNullOrEmpty(str))
                if (str[0] == '\'' && str[str.Length - 1] == '\'') //if it starts and ends with
                    return true; //quoted
            return false;
        }

        public static string RemoveQuotes(this string str)
        {
            // Drops the first and last characters without checking that they are quotes. A
            // one-character string throws, because the length is negative.
            if (!IsNullOrEmpty(str))
                return str.Substring(1, str.Length - 2);
            return str;
        }

        public static string AddQuotes(this string str)
        {
            // Quotes inside the text are not doubled, so O'Neil becomes 'O'Neil'. An empty or null
            // string is returned as it is.
            if (!IsNullOrEmpty(str))
                return "'" + str + "'";
            return str;
        }

        public static bool Is(this string str, string other)
        {
            // Compares with the invariant culture, ignoring case; two nulls are equal.
            return String.Equals(
                    str,
                    other,
                    StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True when the string matches any one of the candidates; an empty list gives false.
        /// </summary>
        public static bool Is(this string str, params string[] any)
        {
            foreach (string item in any)
                if (str.Is(item))
                    return true;

            return false;
        }
    }
}
