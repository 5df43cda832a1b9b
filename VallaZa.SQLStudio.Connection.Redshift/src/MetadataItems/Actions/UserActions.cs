/*
 * Builds the two script actions for a Redshift user node: one returns a query listing the groups
 * that contain the user, the other a DROP USER statement.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class UserActions : IMetadataActionSource
    {
        #region Class Methods

        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            // The cast to User runs only when an action is invoked, so a trigger of another type
            // fails at that point rather than here.
            List<MetadataAction> list = new List<MetadataAction>
            {
                new MetadataAction("Script get groups", async () =>
                {
                    return await GetUsers((User)trigger);
                }),
                new MetadataAction("Script drop user", async () =>
                {
                    return await Drop((User)trigger);
                }),
            };

            return list;
        }

        private async Task<string> Drop(User user)
        {

            return await Task.FromResult(
$@"drop user {user.DragText}"
);
        }
        private async Task<string> GetUsers(User user)
        {

            // Single quotes in the name are doubled, so a'b becomes 'a''b' inside the literal.
            return await Task.FromResult(
                        $@"SELECT
    pg_group.groname
FROM pg_group, pg_user
WHERE pg_user.usesysid = ANY(pg_group.grolist) and pg_user.usename = '{user.DisplayName?.Replace("'", "''")}'"
            );
        }
        #endregion
    }
}
