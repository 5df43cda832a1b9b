/*
 * Creates the command object for a parsed SELECT, INSERT or DELETE statement from its tokens.
 */
using System.Collections.Generic;

using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Commands;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion
{
    public class RemoteExecutor : IRemoteExecutor
    {

        public IStatement Setup(RemoteExecutorCommandType type, List<string> tokens)
        {
            switch (type)
            {

                case RemoteExecutorCommandType.SELECT:
                    return new Select(tokens);
                case RemoteExecutorCommandType.INSERT:
                    return new Insert(tokens);
                case RemoteExecutorCommandType.DELETE:
                    return new Delete(tokens);
                // Any other statement type yields null, which callers must handle.
                default:
                    return null;
            }
        }

    }
}
