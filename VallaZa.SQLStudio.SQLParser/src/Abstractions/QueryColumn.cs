/*
 * Records one column a query requires, as EntityFieldExpression fills it in.
 */
namespace VallaZa.SQLStudio.SQLParser.Abstractions
{
    public class QueryColumn
    {
        public string Name { get; set; }

        public string Alias { get; set; }
        
        public bool IncludeName { get; set; }
    }
}
