/*
 * Fills the Users or Groups folder from the application's current connection, not from the stored
 * database. The folder's Name picks both the query and the action source: exactly "Groups" selects
 * pg_group and GroupActions, while any other name, or a null folder, selects pg_user and
 * UserActions. The first column of each row, trimmed, becomes a User item, in name order.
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
    public class UserFolderExpando : IMetadataExpando
    {
        Folder folder;
        Database database;
        public UserFolderExpando(Database database, Folder folder)
        {
            this.database = database;
            this.folder = folder;
        }
        /// <summary>
        /// Lists all database users by name, or in the Groups folder all groups.
        /// </summary>
        public async Task<List<IMetadataItem>> Expand()
        {
            List<IMetadataItem> list = new List<IMetadataItem>();
            DataSet dataSet = new DataSet();
            using (var connection = new OdbcConnection(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString))
            {
                connection.Open();
                // The users query also returns usesysid, but only column 0, the name, is read
                // below.
                var sql = folder?.Name == "Groups" ? "select groname from pg_group order by groname" : $@"select usename, usesysid from pg_user order by usename";
               
                    var adapter = new OdbcDataAdapter(sql, connection);
                    await adapter.FillAsync(dataSet);
               
            }
                // One action source is shared by every user or group node.
                IMetadataActionSource action = folder?.Name == "Groups" ? (IMetadataActionSource)new GroupActions() : new UserActions();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                list.Add(new User(row.Field<string>(0).Trim(), action));
            }

       
            return list;
        }
    }
}
