/*
 * Builds the array of connector types the studio offers, one type per data source, and logs any
 * error instead of throwing.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace VallaZa.SQLStudio
{
	public class PluginManager
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static Type[] SupportedTypes()
		{
			var types = new List<Type>();
			try
			{
				types.Add(typeof(Connection.MSCRM.MSCRMConnector));
				types.Add(typeof(Connection.Redshift.RedShiftConnector));
				types.Add(typeof(Connection.SQLServer.SQLServerConnector));
				types.Add(typeof(Connection.Oracle.OracleConnector));
				types.Add(typeof(Connection.ODBC.ODBCConnector));
				types.Add(typeof(Connection.SFDC.SFDCConnector));
				types.Add(typeof(Connection.MySQL.MySQLConnector));
				types.Add(typeof(Connection.AWS.S3.S3Connector));
			}
			catch (Exception ex)
			{
				// The error is not rethrown, so callers get only the types added before the
				// failure, which may be an empty array.
				logger.Error(ex);
			}

			return types.ToArray();
		}
	}
}
