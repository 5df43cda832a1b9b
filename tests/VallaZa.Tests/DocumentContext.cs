using System;
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.Tests
{
    /// <summary>
    /// The program's execution context, with its results read apart from the Messages tab and its
    /// messages a line each.
    /// </summary>
    public class DocumentContext : DocumentExecutionContext
    {
        public DocumentContext(string sql, bool isDebug = false) : base(sql, isDebug) { }

        public new List<IExecuteResult> Results => base.Results.Where(r => r != base.Messages).ToList();

        public new List<string> Messages => base.Messages.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Reverse().Skip(1).Reverse().ToList();
    }
}
