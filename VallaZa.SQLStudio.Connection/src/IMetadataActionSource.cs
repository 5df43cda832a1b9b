using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Supplies the context actions of a node.
    /// </summary>
    public interface IMetadataActionSource
    {
        List<MetadataAction> Actions(IMetadataItem trigger);
    }
}
