/*
 * Declares the contract for metadata items whose children load asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MySQL.MetadataItems
{
    public interface IExpand
    {
        Task<List<IMetadataItem>> Expand();
    }
}
