/*
 * Lets a type asynchronously produce a list of metadata items on demand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Models
{
    public interface IExpand
    {
        Task<List<IMetadataItem>> Expand();
    }
}
