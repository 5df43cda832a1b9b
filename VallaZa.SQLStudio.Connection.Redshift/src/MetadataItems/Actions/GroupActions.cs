/*
 * Offers three script actions for a group item, each returning SQL text built from the item's
 * names: a DROP GROUP statement, an ALTER GROUP template for adding a user, and a query listing
 * the group's members. The trigger is cast directly to User inside each lambda, so a trigger of
 * another type throws InvalidCastException when the action runs, not when the list is built.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class GroupActions : IMetadataActionSource
    {
        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            return new List<MetadataAction>()
            {
                new MetadataAction("Script drop Group",
                    async () => await Drop((MetadataModels.User) trigger)),
                new MetadataAction("Script add user",
                    async () => await AddUser((MetadataModels.User) trigger)),
                new MetadataAction("Script get users in group",
                    async () => await GetUsers((MetadataModels.User) trigger)),
            };
        }

        private async Task<string> Drop(MetadataModels.User user)
        {
            return await Task.FromResult($"drop group {user.DragText}");
        }

        private async Task<string> AddUser(MetadataModels.User user)
        {
            // The doubled braces print as single braces around the ADD USER line, and <username>
            // is left for the caller to replace.
            return await Task.FromResult($@"ALTER GROUP {user.DisplayName}
{{
ADD USER <username>
}}");
        }

        private async Task<string> GetUsers(MetadataModels.User user)
        {
            // Single quotes in the name are doubled so it stays inside the SQL literal, e.g. a'b
            // becomes 'a''b'; a null DisplayName gives an empty literal.
            return await Task.FromResult($@"SELECT
    pg_user.usename
FROM pg_group, pg_user
WHERE pg_user.usesysid = ANY(pg_group.grolist) and pg_group.groname = '{user.DisplayName?.Replace("'", "''")}'");
        }
    }
}
