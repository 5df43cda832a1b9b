/*
 * Gives the groups folder one action, which returns a CREATE GROUP template with a <group_name>
 * placeholder and an optional user list for the caller to complete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class GroupFolderActions : IMetadataActionSource
    {
        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            return new List<MetadataAction>()
            {
                new MetadataAction("Script create Group",
                    async () => await Script())
            };
        }

        private async Task<string> Script()
        {
            return await Task.FromResult($@"CREATE GROUP <group_name>
[ [ WITH ] [ USER username ] [, ...] ]");
        }
    }
}
