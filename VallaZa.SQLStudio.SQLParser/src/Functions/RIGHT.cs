using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;


namespace VallaZa.SQLStudio.SQLParser.Functions
{
    /// <summary>
    /// Returns the last N characters of a string; needs exactly two arguments, the text and the
    /// count.
    /// </summary>
    public class RIGHT : IExpression
    {
        private List<IExpression> args = new List<IExpression>();
        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (args.Count != 2)
            {
                throw new InfoException("Wrong Number of arguments for RIGHT");
            }
            // The text is requested as a string and is turned into text with ToString whatever
            // type comes back; a null text gives null.
            object arg1 = await args[0].Evaluate(context, VariableType.String);
            if (arg1 == null) { return null; }
            string right = arg1.ToString();

            object arg2 = await args[1].Evaluate(context, VariableType.Int);
            // The count is converted to int before use, so a long or decimal count is accepted; a
            // null result is rejected below.
            var length = (int?)ImplicitConverter.Convert(VariableType.Int, arg2);
            if (!length.HasValue)
            {
                throw new InfoException("Needs a length");
            }
            // Takes the tail from the end: "abcdef" with 2 starts at index 4 and gives "ef"; a count
            // past the length gives the whole text.
            return right.Substring(System.Math.Max(right.Length - length.Value, 0));

        }
    }
}
