/*
 * Gives SqlClient adapters, connections and commands task-returning versions of their blocking
 * Fill, GetSchema and ExecuteReader calls. Each wraps the synchronous call in
 * Task.Factory.StartNew, so a thread-pool thread blocks on the database round trip while the
 * caller awaits.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace System.Data.SqlClient
{
    public static class SqlClientExtensions
    {
        public static Task FillAsync(this SqlDataAdapter adapter, DataSet dataset)
        {
            return Task.Factory.StartNew(() => adapter.Fill(dataset));
        }
        public static Task GetSchemaAsync(this SqlConnection connection)
        {
            return Task.Factory.StartNew(() => connection.GetSchema());
        }

        public static Task<SqlDataReader> ExecuteReaderAsync(this SqlCommand command, CommandBehavior behavior)
        {
            // The reader comes back open on the command's connection, and the caller must dispose
            // it; behavior flags such as CloseConnection act as they do in the synchronous call.
            return Task.Factory.StartNew(() => command.ExecuteReader(behavior));
        }

        public static Task<DataTable> GetSchemaAsync(this SqlConnection connection, string collectionName)
        {
            return Task.Factory.StartNew(() => connection.GetSchema(collectionName));
        }

        public static Task<DataTable> GetSchemaAsync(this SqlConnection connection, string collectionName, string[] restrictionValues)
        {
            return Task.Factory.StartNew(() => connection.GetSchema(collectionName, restrictionValues));
        }
    }
}
