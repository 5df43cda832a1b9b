using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using Xunit;

namespace VallaZa.Tests
{
    public class InterpreterTests
    {
        static async Task<DocumentContext> Run(string sql, IRemoteExecutor executor = null)
        {
            var ctx = new DocumentContext(sql);
            await new ExecutionManager().Execute(new StatementContext(ctx), ctx, executor);
            return ctx;
        }

        [Fact]
        public async Task PrintsAnExpression()
        {
            var ctx = await Run("PRINT 1 + 2");
            Assert.Equal(new[] { "3" }, ctx.Messages);
        }
    }
}
