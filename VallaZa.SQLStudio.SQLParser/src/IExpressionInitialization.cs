/*
 * Describes a function by name and argument count, with a factory for new expression instances.
 */
namespace VallaZa.SQLStudio.SQLParser
{
    public interface IExpressionInitialization
    {

        string Name { get; }
        int Arguments { get; }

        IExpression New();


    }
}
