/*
 * Wraps blocking ODBC adapter fills and schema queries in tasks from Task.Factory.StartNew, so the
 * work still runs synchronously, on a thread-pool thread, while the caller awaits.
 */
using System.Data.Odbc;
using System.Threading.Tasks;

namespace System.Data.Odbc
{
    public static class OdbcExtensions
    {
        public static Task FillAsync(this OdbcDataAdapter adapter, DataSet dataset)
        {
            // The task ends when Fill returns, and the filled row count is dropped, so the task
            // has no result.
            return Task.Factory.StartNew(() => adapter.Fill(dataset));
        }

        public static Task<DataTable> GetSchemaAsync(this OdbcConnection connection, string collectionName)
        {
            return Task.Factory.StartNew(() => connection.GetSchema(collectionName));
        }

        public static Task<DataTable> GetSchemaAsync(this OdbcConnection connection, string collectionName, string[] restrictionValues)
        {
            return Task.Factory.StartNew(() => connection.GetSchema(collectionName, restrictionValues));
        }
    }
}
