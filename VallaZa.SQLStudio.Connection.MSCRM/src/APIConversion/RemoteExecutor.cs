/*
 * Turns a remote command type and its tokens into a statement object, passing each statement the
 * metadata cache given to the constructor, so all statements built here share one cache.
 */
using System;
using System.Collections.Generic;
using VallaZa.SQLStudio.Connection.MSCRM;
using VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{
	public class RemoteExecutor : IRemoteExecutor
	{
		private VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache;
		public RemoteExecutor(VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache)
		{
			this.metadataCache = metadataCache;
		}
		/// <summary>
		/// Builds the statement for a command type; any type not listed gives null.
		/// </summary>
		public SQLParser.IStatement Setup(RemoteExecutorCommandType type, List<String> tokens)
		{
			switch (type)
			{
				case RemoteExecutorCommandType.SELECT:
					return new Select(this.metadataCache, tokens);

				// The token list is passed on as is, and the Cursor constructor removes its first
				// token, so the caller's list is one token shorter after this call.
				case RemoteExecutorCommandType.CURSORROW:
					return new Cursor(this.metadataCache, tokens);

				case RemoteExecutorCommandType.UPDATE:
					return new Update(this.metadataCache, tokens);

				case RemoteExecutorCommandType.INSERT:
					return new Insert(this.metadataCache, tokens);

				case RemoteExecutorCommandType.DELETE:
					return new Delete(this.metadataCache, tokens);

				default:
					return null;
			}
		}
	}
}
