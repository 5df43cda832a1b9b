/*
 * Declares one asynchronous call that returns a list of metadata items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
    public interface IExpand
    {
        Task<List<IMetadataItem>> Expand();
    }
}
