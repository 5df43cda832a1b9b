/*
 * Comparison operators, including null tests and negated IN and LIKE forms.
 */
namespace VallaZa.SQLStudio.SQLParser.Models
{
    public enum Operator { Equal, NotEqual, Null, NotNull, In, NotIn, GreaterThen, GreaterThenOrEquals, LessThen, LessThenOrEquals, Like, NotLike }
}
