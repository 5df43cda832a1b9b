/*
 * Logical connectives for combining conditions.
 */
namespace VallaZa.SQLStudio.SQLParser.Models
{
    public enum LogicalOperator
    {
        AND, OR
    }
}
