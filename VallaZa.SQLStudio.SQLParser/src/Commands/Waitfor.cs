/*
 * Handles WAITFOR by reading a single integer right after the keyword and pausing execution for
 * that many milliseconds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;


namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public class Waitfor : IStatement
    {
        private int delay;
        public Waitfor(List<string> tokens)
        {
            tokens.RemoveAt(0);
            // int.Parse throws on a non-numeric token; no further tokens are checked.
            delay = int.Parse(tokens[0]);
            tokens.RemoveAt(0);
        }
        public async Task Execute(IStatementContext context)
        {
            await Task.Delay(delay);
        }
    }
}
