using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// A connector that shows its objects in the object explorer and offers IntelliSense.
    /// </summary>
    public interface IMetadataExplorer
    {
        /// <summary>
        /// The children of parent; the roots when parent is null.
        /// </summary>
        Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent);

        bool Schemed { get; }

        /// <summary>
        /// Completion entries as (text, description).
        /// </summary>
        Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter);
    }
}
