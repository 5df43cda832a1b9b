/*
 * A source supplies a remote executor, which turns a command type and its raw tokens into a
 * runnable statement. Unknown is the enum's zero default.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace VallaZa.SQLStudio.SQLParser 
{
    public interface IRemoteExecutorSource
    {
        IRemoteExecutor IRemoteExecutor();
    }

    public enum RemoteExecutorCommandType
    {
        Unknown,        
        SELECT,
        CURSORROW,
        DELETE,
        UPDATE,
        INSERT
    }

    public interface IRemoteExecutor
    {
        IStatement Setup(RemoteExecutorCommandType type,  List<string> tokens);
        
    }
}
