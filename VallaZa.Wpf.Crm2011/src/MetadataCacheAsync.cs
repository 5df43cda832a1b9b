using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.Wpf.Crm2011.Models.IMetadata;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// The metadata of one organization for the SQL connector, read without a window: every entity with its
    /// attributes, loaded on first use with the requests MetadataCache sends. It is kept per URL for the
    /// process, and reloaded by a new instance only when the server's timestamp has changed.
    /// </summary>
    public class MetadataCacheAsync
    {
        private static readonly Dictionary<string, EntityMetadataCache> loaded = new Dictionary<string, EntityMetadataCache>();

        private readonly string url;
        private readonly OrganizationService service;
        private Task<EntityMetadataCache> current;

        public MetadataCacheAsync(string url, OrganizationService service)
        {
            this.url = url;
            this.service = service;
        }

        public bool EntitiesLoaded => current != null && current.Status == TaskStatus.RanToCompletion;

        private async Task<EntityMetadataCache> Load()
        {
            var timestamp = (await service.ExecuteAsync<RetrieveTimestampResponse>(new RetrieveTimestampRequest())).Timestamp;
            lock (loaded)
            {
                if (loaded.TryGetValue(url, out var cache) && cache.Hash == timestamp)
                    return cache;
            }

            var response = await service.ExecuteAsync<RetrieveAllEntitiesResponse>(new RetrieveAllEntitiesRequest { EntityFilters = EntityFilters.Entity | EntityFilters.Attributes, RetrieveAsIfPublished = false });
            var version = await service.ExecuteAsync<RetrieveVersionResponse>(new RetrieveVersionRequest());
            var fresh = new EntityMetadataCache
            {
                FileVersion = EntityMetadataCache.MetadataCacheVersion,
                CRMVersion = version.Version,
                Hash = response.Timestamp,
                Entities = response.EntityMetadata.Select(e => new MetadataEntityDetailed(response.Timestamp, e, EntityMetadataCache.MetadataCacheVersion)).ToArray()
            };
            lock (loaded)
            {
                loaded[url] = fresh;
            }
            return fresh;
        }

        /// <summary>
        /// A failed load is tried again on the next call.
        /// </summary>
        public async Task<EntityMetadataOverview[]> GetAllEntityMetadata()
        {
            if (current == null || current.IsFaulted)
                current = Load();
            return (await current).Entities;
        }

        /// <summary>
        /// Null for an entity the organization does not have; the name matches in any case.
        /// </summary>
        public async Task<MetadataEntityDetailed> GetEntityDetails(string logicalName)
        {
            return (await GetAllEntityMetadata()).FirstOrDefault(e => string.Equals(e.LogicalName, logicalName, StringComparison.OrdinalIgnoreCase)) as MetadataEntityDetailed;
        }
    }
}
