/*
 * One selected item: its expression, output Alias and a Variable name.
 */
namespace VallaZa.SQLStudio.SQLParser.Tokens
{
    public class SelectToken
    {
        public IExpression Expression { get; set; }

        public string Alias { get; set; }

        public string Variable { get; set; }
    }
}
