/*
 * Contracts for an asynchronous metadata source. It can list all entities by display and logical
 * name, or look up one entity by name and return its field list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.Wpf.Common.Metadata
{
    public interface IMetadataCache
    {
        Task<IMetadataEntity[]> GetAllEntityMetadata();
        Task<IMetadataEntityDetailed> GetEntityDetails(string name);
    }
    public interface IMetadataEntity
    {
        string DisplayName { get; }
        string LogicalName { get; }
    }
    public interface IMetadataEntityDetailed : IMetadataEntity
    {
        List<IMetadataField> Attributes { get; }
    }
    public interface IMetadataField
    {
        string DisplayName { get; }
        string LogicalName { get; }
    }
}
