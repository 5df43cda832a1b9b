// Stands in for Oracle.ManagedDataAccess (ODP.NET): OracleConnection and OracleDataAdapter as plain
// ADO.NET classes that hand on to a local PostgreSQL through Npgsql. Of the Oracle connection string,
// "Data Source" (host[:port][/service], the service naming the database), "User Id" and "Password" are used.
// The ALL_* dictionary views are created in that database by oracle_dictionary.sql beside this file.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection pg = new NpgsqlConnection();
        private string connectionString;

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                var b = new DbConnectionStringBuilder { ConnectionString = value };
                string Get(string k) => b.TryGetValue(k, out var v) ? v.ToString() : null;
                var ds = Regex.Match(Get("Data Source") ?? "", @"^([^:/]*)(?::(\d+))?(?:/(.*))?$");
                var pgb = new NpgsqlConnectionStringBuilder { Host = ds.Groups[1].Value, Username = Get("User Id"), Password = Get("Password") };
                if (ds.Groups[2].Success) pgb.Port = int.Parse(ds.Groups[2].Value);
                if (ds.Groups[3].Success) pgb.Database = ds.Groups[3].Value;
                pg.ConnectionString = pgb.ConnectionString;
                connectionString = value;
            }
        }

        public override string Database => pg.Database;
        public override string DataSource => pg.DataSource;
        public override string ServerVersion => pg.ServerVersion;
        public override ConnectionState State => pg.State;
        public override void ChangeDatabase(string databaseName) => pg.ChangeDatabase(databaseName);
        public override void Open() => pg.Open();
        public override Task OpenAsync(CancellationToken cancellationToken) => pg.OpenAsync(cancellationToken);
        public override void Close() => pg.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => pg.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => pg.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) pg.Dispose();
            base.Dispose(disposing);
        }
    }

    public class OracleDataAdapter : DbDataAdapter
    {
    }
}
