/*
 * Returns the two fixed security folders, Users and Groups, each with its script actions and with
 * no database or schema filter; no query is run.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos
{
    public class SecurityExpando : IMetadataExpando
    {

        public Task<List<IMetadataItem>> Expand()
        {
            return Task.FromResult(new List<IMetadataItem>() { new Folder(null, "Users", "Users", null, new UserFolderActions()),
                new Folder(null, "Groups", "Groups", null, new GroupFolderActions())});
        }


    }
}
