// Stand-in for Microsoft.Xrm.Client.Services (the CRM 2011 client library, not served): the organization and
// discovery services of a CrmConnection, answered by the in-memory organization at its service address.
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Client.Services
{
    public class OrganizationService : IOrganizationService, IDisposable
    {
        private readonly IOrganizationService inner;

        public OrganizationService(CrmConnection connection) { inner = Organization.At(connection.ServiceUri); }

        public virtual Guid Create(Entity entity) => inner.Create(entity);
        public virtual Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => inner.Retrieve(entityName, id, columnSet);
        public virtual void Update(Entity entity) => inner.Update(entity);
        public virtual void Delete(string entityName, Guid id) => inner.Delete(entityName, id);
        public virtual OrganizationResponse Execute(OrganizationRequest request) => inner.Execute(request);
        public virtual void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => inner.Associate(entityName, entityId, relationship, relatedEntities);
        public virtual void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => inner.Disassociate(entityName, entityId, relationship, relatedEntities);
        public virtual EntityCollection RetrieveMultiple(QueryBase query) => inner.RetrieveMultiple(query);
        public void Dispose() { }
    }

    /// <summary>Lists the one organization served at the connection's address.</summary>
    public class DiscoveryService : IDiscoveryService
    {
        private readonly Uri uri;

        public DiscoveryService(CrmConnection connection) { uri = connection.ServiceUri; }

        public virtual DiscoveryResponse Execute(DiscoveryRequest request)
        {
            // Only RetrieveOrganizationsRequest is answered; the discovery service also takes
            // others, such as RetrieveOrganizationRequest, which throw NotSupportedException here.
            if (!(request is RetrieveOrganizationsRequest)) throw new NotSupportedException(request.GetType().Name);
            var name = uri.AbsolutePath.Trim('/').Split('/')[0];
            // The version is the SDK assembly's, not a server's, and the organization service is
            // the only endpoint listed, where a server also lists its web application.
            var detail = new OrganizationDetail { FriendlyName = name, UniqueName = name, UrlName = name, OrganizationVersion = typeof(Entity).Assembly.GetName().Version.ToString() };
            var endpoints = new EndpointCollection { { EndpointType.OrganizationService, uri.AbsoluteUri } };
            typeof(OrganizationDetail).GetProperty("Endpoints").SetValue(detail, endpoints);
            return new RetrieveOrganizationsResponse { Details = new OrganizationDetailCollection { detail } };
        }
    }

    public static class OrganizationServiceExtensions
    {
        public static TResponse Execute<TResponse>(this IOrganizationService service, OrganizationRequest request) where TResponse : OrganizationResponse
            => service.Execute(request) as TResponse;
    }
}
