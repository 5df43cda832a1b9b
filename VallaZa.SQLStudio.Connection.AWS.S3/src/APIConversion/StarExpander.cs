/*
 * Expands '*' to the same fixed seven S3 object columns for any entity name, matching the fields
 * IRecordWrapper resolves.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion
{
    public class StarExpander : IStarExpander
    {
        public Task<List<string>> Expand(string entity)
        {
            return Task.FromResult(new List<string>() { "BucketName", "ETag", "Key", "LastModified", "Owner", "Size", "StorageClass" });
        }
    }
}
