/*
 * Lists the non-template databases on the server of the current connection, in name order, and
 * turns each into a Database item with its own DatabaseActions. The database the current
 * connection already uses keeps those same details and is flagged true; every other one gets a
 * clone of the details with its Database set to that name and its Title cleared. The
 * group-by-schema choice is read from application settings for each item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{
    class DatabaseFolderExpando : IMetadataExpando
    {
       
        public async Task<List<IMetadataItem>> Expand()
        {
            // The current connection must hold RedShiftConnectionDetails; with any other type this
            // is null and reading ConnectionString below throws NullReferenceException.
            var chosenDatabase = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as RedShiftConnectionDetails;
            List<IMetadataItem> dbs = new List<IMetadataItem>();
            DataSet dataSet = new DataSet();

            using (var connection = new OdbcConnection(chosenDatabase.ConnectionString))
            {
                string sql = @"
SELECT datname FROM pg_database
WHERE datistemplate = false
order by datname
";
                var adapter = new OdbcDataAdapter(sql, connection);
                await adapter.FillAsync(dataSet);

            }

            Func<string, string> transformDatabaseText = (s) => { return s; };

            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // string.Equals here is ordinal and case-sensitive, so a name differing only in
                // case from the connection's database is treated as a different database.
                if (string.Equals(chosenDatabase.Database, row.Field<string>("datname")))
                {
                    dbs.Add(new MetadataModels.Database(row.Field<string>("datname"), chosenDatabase, true, transformDatabaseText, ApplicationData.Instance.Settings.redshift_groupby_schema, new DatabaseActions()));
                }
                else
                {
                    var connectionString = chosenDatabase.Clone();
                    connectionString.Title = null;
                    connectionString.Database = row.Field<string>("datname");
                    dbs.Add(new MetadataModels.Database(row.Field<string>("datname"), connectionString, false, transformDatabaseText, ApplicationData.Instance.Settings.redshift_groupby_schema, new DatabaseActions()));
                }

            }

            return dbs;
        }


    }
}
