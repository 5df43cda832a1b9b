/*
 * Hook letting a function expression act on the parser context before evaluation.
 */
using Connection = VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IExpressionFunction
    {
        void PreEvaluation(ParserContext context);
    }
}
