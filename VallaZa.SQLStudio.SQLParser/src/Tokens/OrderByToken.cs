/*
 * One ORDER BY entry: its column text and whether sorting is descending.
 */
namespace VallaZa.SQLStudio.SQLParser.Tokens
{
    public class OrderByToken
    {
        public string Columns { get; set; }

        public bool Desc { get; set; }
    }
}
