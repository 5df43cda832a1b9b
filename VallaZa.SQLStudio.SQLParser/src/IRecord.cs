/*
 * A row bound to a SourceTable that returns values by table alias and field name.
 */
namespace VallaZa.SQLStudio.SQLParser
{
    public interface IRecord 
    {
        SourceTable Source { get; }
        object Value(string tablealias, string name, bool NameOf);
    }
}
