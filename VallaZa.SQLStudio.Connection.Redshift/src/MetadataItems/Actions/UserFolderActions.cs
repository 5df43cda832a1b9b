/*
 * Offers one action for the users folder that returns a fixed CREATE USER template, whatever item
 * triggered it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class UserFolderActions : IMetadataActionSource
    {
        #region Class Methods

        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            List<MetadataAction> list = new List<MetadataAction>
            {
                new MetadataAction("Script create user", Script),
            };

            return list;
        }

        /// <summary>
        /// The text is a syntax outline with placeholders rather than runnable SQL, wrapped in a
        /// task to fit the async action signature.
        /// </summary>
        private async Task<string> Script()
        {

           return await Task.FromResult(
                @"CREATE USER name [ WITH ] 
PASSWORD { 'password' | 'md5hash' | DISABLE }");
         }
        #endregion
    }
}
