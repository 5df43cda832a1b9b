/*
 * Wraps the blocking OracleDataAdapter.Fill in a task started by Task.Factory.StartNew so callers
 * can await it.
 */
using Oracle.ManagedDataAccess.Client;
using System.Threading.Tasks;

namespace System.Data.OracleClient
{
    public static class OracleClientExtensions
    {
        public static Task FillAsync(this OracleDataAdapter adapter, DataSet dataset)
        {
            return Task.Factory.StartNew(() => adapter.Fill(dataset));
        }
    }
}
