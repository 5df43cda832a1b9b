/*
 * Contract for a statement that holds child statements and knows its enclosing composite.
 */
namespace VallaZa.SQLStudio.SQLParser
{
    public interface ICompositeStatement
    {
        void Add(IStatement item);

        ICompositeStatement Parent { get;}
        bool ContainsItems { get;}

    }
}
