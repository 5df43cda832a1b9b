/*
 * Turns a parsed SQL command type and its tokens into the statement object that runs it. SELECT,
 * UPDATE, INSERT and DELETE each get their own statement class. Any other command type ends in
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion
{
    public class RemoteExecutor : IRemoteExecutor
    {
        
        public IStatement Setup(RemoteExecutorCommandType type, List<string> tokens)
        {
            switch (type)
            {
                case RemoteExecutorCommandType.SELECT:
                    return new Select(tokens);
                    
                case RemoteExecutorCommandType.UPDATE:
                    return new Update(tokens);
                case RemoteExecutorCommandType.INSERT:
                    return new Insert(tokens);
                    
                case RemoteExecutorCommandType.DELETE:
                    return new Delete(tokens);
                    
            }
            throw new NotImplementedException();
        }

        
    }
}
