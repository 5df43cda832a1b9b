/*
 * Runs its parsers over one shared token list in the order they were added, each consuming the
 * tokens it recognises. Any token left over afterwards is reported as an error naming the first
 * remaining token.
 */
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    public class ParseEngine
    {
        private List<IParser> _Parsers;

        public ParseEngine()
        {
            _Parsers = new List<IParser>();
        }

        public void AddStep(IParser Parser)
        {
            _Parsers.Add(Parser);
        }

        public T Parser<T>(int i) where T : IParser
        {
            // Index-based lookup; a wrong index throws, and a wrong T throws InvalidCastException.
            return (T)_Parsers[i];
        }

        public T Parser<T>() where T : IParser
        {
            // Matches the exact runtime type only, not subclasses, and returns null when no such
            // parser was added.
            return (T)_Parsers.FirstOrDefault(g => g.GetType() == typeof(T));
        }

        public void Parse(List<string> tokens)
        {
            for (int i = 0; i < _Parsers.Count; i++)
                _Parsers[i].Parse(tokens);

            if (tokens.Count > 0)
                throw new InfoException("Could not correctly parse statement near: " + tokens[0]);
        }
    }
}
