using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Loads the children of a node.
    /// </summary>
    public interface IMetadataExpando
    {
        Task<List<IMetadataItem>> Expand();
    }
}
