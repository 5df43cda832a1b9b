/*
 * Declares one asynchronous operation that yields a list of metadata items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.SFDC.MetadataItems
{
    public interface IExpand
    {
        Task<List<IMetadataItem>> Expand();
    }
}
