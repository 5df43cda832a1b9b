/*
 * Parses one value expression from the front of a token list. Function names come from a fixed
 * table of factories, which can be extended. A token that is not a function becomes either a
 * literal or a field reference. A function name must be followed by a bracketed argument list, and
 * each argument is parsed recursively. Operators between terms are folded into BASICOPERATION
 * nodes. The operand flag decides whether a call may go on to absorb trailing operators.
 * KeyValuePair pairs a string key with an expression.
 */
using VallaZa.SQLStudio.SQLParser.Expressions;

namespace VallaZa.SQLStudio.SQLParser
{
    using System.Collections.Generic;
    using System.Linq;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.SQLStudio.SQLParser.Functions;

    /// <summary>
    /// Recursive-descent parser for values and built-in function calls, reading tokens from the
    /// front of a shared list.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Lookup walks this array in order, so the order of entries decides which factory a name
        /// resolves to.
        /// </summary>
        readonly IExpressionInitialization[] functions;

        public ExpressionParser(IExpressionInitialization[] additionalFunctions = null)
        {
            // Functions built without a name use the class name; the number given with each
            // function is stored but never checked against the arguments actually parsed.
            this.functions = new IExpressionInitialization[]
            {
                new ExpressionFunction<NEWID>("NEWID",0),
                new ExpressionFunction<ISNULL>("ISNULL",2),
                new ExpressionFunction<TYPEOF>("TYPEOF",1),
                new ExpressionFunction<FETCHNEXT>("FETCHNEXT",1),
                new ExpressionFunction<SUBSTRING>("SUBSTRING",3),
                new ExpressionFunction<REVERSE>("REVERSE",1),
                new ExpressionFunction<LEN>("LEN",1),
                new ExpressionFunction<FORMAT>("FORMAT",2),
                new ExpressionFunction<UPPER>("UPPER",1),
                new ExpressionFunction<LOWER>(1),
                new ExpressionFunction<TRIM>(1),
                new ExpressionFunction<LEFT>(1),
                new ExpressionFunction<RIGHT>(1),
                new ExpressionFunction<GETDATE>("GETDATE", 0),
                new ExpressionFunction<GETUTCDATE>("GETUTCDATE", 0),
                new ExpressionFunction<YEAR>(1),
                new ExpressionFunction<MONTH>(1),
                new ExpressionFunction<DAY>(1),
                new ExpressionFunction<DATEPART>(2),
                new ExpressionFunction<DATEDIFF>(2),
                new ExpressionFunction<DATEADD>(2),
                new ExpressionFunction<ABS>("ABS",1),
                new ExpressionFunction<CEILING>("CEILING",1),
                new ExpressionFunction<FLOOR>("FLOOR",1),
                new ExpressionFunction<ROUND>("ROUND",2),
                new ExpressionFunction<POWER>("POWER",2),
                new ExpressionFunction<EXP>("EXP",1),
                new ExpressionFunction<SQRT>("SQRT",1)
            };

            if (additionalFunctions != null)
            {
                // Union drops repeated instances, but lookup takes the first name match, so an
                // added function cannot replace a built-in of the same name.
                this.functions = this.functions.Union(additionalFunctions).ToArray();
            }
        }

        /// <summary>
        /// Wraps the list in a ParserContext and parses with operand false, so trailing operators
        /// are included.
        /// </summary>
        public IExpression Parse(List<string> stack)
        {
            return Parse(ParserContext.New(stack));
        }

        /// <summary>
        /// When operand is true, the trailing-operator loop at the end is skipped, so the call
        /// returns a single term. Arithmetic uses this to take only the next term as its right
        /// side.
        /// </summary>
        public IExpression Parse(ParserContext context, bool operand = false)
        {
            IExpression current = null;
            // An empty stack throws here on the index, so callers must leave at least one token.
            var function = this.functions.FirstOrDefault(g => context.Stack[0].Is(g.Name));
            if (function == null)
            {
                // A field expression is built while its name is still at the front of the stack,
                // and only then is the token removed.
                if (StaticExpression.IsStaticExpression(context.Stack[0]))
                {
                    current = new StaticExpression(context.Stack[0]);
                }
                else
                {
                    current = new EntityFieldExpression(context);
                }
                context.Stack.RemoveAt(0);
            }
            else
            {
                // A fresh function object is made on every call, so arguments from separate calls
                // never mix.
                current = function.New();
                // A function name must be followed directly by "("; both tokens are removed before
                // the arguments are read.
                if (context.Stack[1] != "(")
                {
                    // This is reached when another token follows the name; a name that is the last
                    // token fails on Stack[1] instead.
                    throw new InfoException("Invalid call: " + context.Stack[0]);
                }
                context.Stack.RemoveAt(0);
                context.Stack.RemoveAt(0);

                // An empty list such as "NEWID()" skips the loop straight to the closing bracket.
                while (context.Stack.Count > 0 && context.Stack[0] != ")")
                {
                    if (current is IExpressionFunction)
                    {
                        (current as IExpressionFunction).PreEvaluation(context);
                        // A comma found at the front after PreEvaluation returns is dropped before
                        // the argument is parsed.
                        if (context.Stack[0] == ",")
                        {
                            context.Stack.RemoveAt(0);
                        }
                    }
                    // This nested call runs its own trailing loop, which takes every operator in
                    // its list. So in practice the loop below only ever meets "==", as in
                    // "ISNULL(a == b, c)".
                    var parsed = Parse(context);
                    // Inside arguments the equality operator is "=="; at the outer level it is
                    // "=". Operators chain left to right with no precedence, so "1 + 2 * 3" gives
                    // (1 + 2) * 3.
                    while (context.Stack.Count > 0 && (context.Stack[0] == "+" ||
                                                              context.Stack[0] == "-" ||
                                                              context.Stack[0] == "*" ||
                                                              context.Stack[0] == "/" ||
                                                              context.Stack[0] == "==" ||
                                                              context.Stack[0] == "!=" ||
                                                              context.Stack[0] == "<>" ||
                                                              context.Stack[0] == ">" ||
                                                              context.Stack[0] == ">=" ||
                                                              context.Stack[0] == "<" ||
                                                              context.Stack[0] == "<="))
                    {

                        var op = context.Stack[0];
                        context.Stack.RemoveAt(0);
                        var next = Parse(context);
                        parsed = new BASICOPERATION(op, parsed, next);
                    }

                    // Arguments are added in source order, and their count is never compared with
                    // the declared number.
                    current.AddArgument(parsed);
                    // Commas between arguments are optional; "SUBSTRING(a 1 2)" parses the same as
                    // "SUBSTRING(a, 1, 2)".
                    if (context.Stack.Count > 0 && context.Stack[0] == ",")
                    {
                        context.Stack.RemoveAt(0);
                    }
                }
                // An argument list that runs out of tokens before ")" is reported as a wrong
                // argument count.
                if (context.Stack.Count == 0 || context.Stack[0] != ")")
                {
                    throw new InfoException("Wrong number of arguments for: " + function.Name);
                }
                // Dropping ")" lets the trailing loop below see the token after the call.
                context.Stack.RemoveAt(0);
            }
            // A trailing operator wraps everything parsed so far, making the result left-nested: a
            // - b - c becomes (a - b) - c. A comparison takes all that follows as its right side.
            while (!operand && context.Stack.Count > 0 && (context.Stack[0] == "+" ||
                                                              context.Stack[0] == "-" ||
                                                              context.Stack[0] == "*" ||
                                                              context.Stack[0] == "/" ||
                                                              context.Stack[0] == "=" ||
                                                              context.Stack[0] == "!=" ||
                                                              context.Stack[0] == "<>" ||
                                                              context.Stack[0] == ">" ||
                                                              context.Stack[0] == ">=" ||
                                                              context.Stack[0] == "<" ||
                                                              context.Stack[0] == "<="))
            {

                var op = context.Stack[0];
                context.Stack.RemoveAt(0);
                // Example "x * y = z": "*" parses only y as an operand, giving (x * y). Then "="
                // parses z with the flag false, giving ((x * y) = z).
                var next = Parse(context, op == "+" || op == "-" || op == "*" || op == "/");
                current = new BASICOPERATION(op, current, next);
            }

            return current;
        }
    }

    /// <summary>
    /// Registers a function under a name and makes a new T for each call; Arguments is kept only as
    /// data.
    /// </summary>
    public class ExpressionFunction<T> : IExpressionInitialization where T : IExpression, new()
    {
        public string Name { get; private set; }

        public int Arguments { get; private set; }

        public ExpressionFunction(string name, int Arguments)
        {
            this.Name = name;
            this.Arguments = Arguments;
        }

        public ExpressionFunction(int Arguments)
        {
            // A function built this way is found by its type name, so LOWER answers to "LOWER".
            this.Name = typeof(T).Name;
            this.Arguments = Arguments;
        }

        public IExpression New()
        {
            return new T();
        }
    }

    /// <summary>
    /// A mutable key and expression pair; inside this namespace the bare name KeyValuePair refers
    /// to this class, not the generic struct.
    /// </summary>
    public class KeyValuePair
    {
        public string Key { get; set; }
        public IExpression Value { get; set; }

        public KeyValuePair()
        {

        }

        public KeyValuePair(string Key, IExpression Value)
        {
            this.Key = Key;
            this.Value = Value;
        }
    }
}
