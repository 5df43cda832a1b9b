/*
 * Adds awaitable versions of blocking discovery and organization service calls. Each one starts
 * the synchronous SDK call on a thread pool task with Task.Factory.StartNew and awaits it, so a UI
 * caller is not held while the request runs. An exception from the call is rethrown at the await,
 * including an InvalidCastException when the response is not TResponse.
 */
namespace Microsoft.Xrm.Client.Services
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Client;
    using Microsoft.Xrm.Sdk.Discovery;
    using Microsoft.Xrm.Sdk.Query;

    public static class DiscoveryServiceAsync
    {
        #region Methods

        public static async Task<TResponse> ExecuteAsync<TResponse>(this DiscoveryService service, DiscoveryRequest request)
            where TResponse : DiscoveryResponse
        {
            var task = Task.Factory.StartNew(() => (TResponse)service.Execute(request));

            await task;

            // Result is read only after the await, so it no longer blocks.
            return task.Result;
        }

        /// <summary>
        /// This proxy overload is the one Authenticate uses to fetch the organization list.
        /// </summary>
        public static async Task<TResponse> ExecuteAsync<TResponse>(this DiscoveryServiceProxy service, DiscoveryRequest request)
            where TResponse : DiscoveryResponse
        {
            var task = Task.Factory.StartNew(() => (TResponse)service.Execute(request));

            await task;

            return task.Result;
        }
        #endregion Methods
    }

    public static class OrganizationServiceAsync
    {
        #region Methods

        public static async Task<EntityCollection> RetrieveMultipleAsync(this OrganizationService service, QueryBase qe)
        {
            var task = Task<EntityCollection>.Factory.StartNew(() => service.RetrieveMultiple(qe));

            await task;

            return task.Result;
        }

        public static async Task<OrganizationResponse> ExecuteAsync(this OrganizationService service, OrganizationRequest request)
        {
            return await Task.Factory.StartNew(() => { return service.Execute(request); });
        }

        public static async Task<TResponse> ExecuteAsync<TResponse>(this OrganizationService service, OrganizationRequest request)
            where TResponse : OrganizationResponse
        {
            // The typed result comes from OrganizationServiceExtensions.Execute<TResponse>, called
            // inside the task.
            return await Task.Factory.StartNew(() => OrganizationServiceExtensions.Execute<TResponse>(service, request));
        }

        public static async Task<Entity> RetrieveAsync(this OrganizationService service, string entityName, Guid id, ColumnSet columnSet)
        {
            return await Task<Entity>.Factory.StartNew(() => service.Retrieve(entityName, id, columnSet));
        }

        public static async Task<Guid> CreateAsync(this OrganizationService service, Entity entity)
        {
            return await Task<Guid>.Factory.StartNew(() => service.Create(entity));
        }

        /// <summary>
        /// DeleteAsync and UpdateAsync return no value; their tasks finish when the call returns
        /// and carry any exception it throws.
        /// </summary>
        public static async Task DeleteAsync(this OrganizationService service, string entityName, Guid id)
        {
            await Task.Factory.StartNew(() => service.Delete(entityName, id));
        }

        public static async Task UpdateAsync(this OrganizationService service, Entity e)
        {
            await Task.Factory.StartNew(() => service.Update(e));
        }

        #endregion Methods
    }
}
