// Stand-in for the Force.com toolkit's Salesforce.Common (AuthenticationClient, ForceException) and
// Salesforce.Common.Models.Json (the result models the project reads).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Salesforce.Common
{
    /// <summary>Username-password sign-in; the org behind it is the stand-in's PostgreSQL database.</summary>
    public class AuthenticationClient
    {
        public string InstanceUrl { get; set; }
        public string AccessToken { get; set; }
        public string ApiVersion { get; set; } = "v36.0";

        public Task UsernamePasswordAsync(string clientId, string clientSecret, string username, string password, string tokenRequestEndpointUrl)
        {
            if (new[] { clientId, clientSecret, username, password }.Any(string.IsNullOrEmpty))
                throw new ArgumentNullException("credentials");
            if (!Uri.TryCreate(tokenRequestEndpointUrl, UriKind.Absolute, out var uri))
                throw new ArgumentException("tokenRequestEndpointUrl");
            InstanceUrl = uri.GetLeftPart(UriPartial.Authority);
            AccessToken = Guid.NewGuid().ToString("N");
            return Task.FromResult(0);
        }
    }

    /// <summary>What the toolkit throws when the service answers with an error.</summary>
    public class ForceException : Exception
    {
        public ForceException(string error, string description) : base(error + ": " + description) { }
    }
}

namespace Salesforce.Common.Models.Json
{
    public class QueryResult<T>
    {
        public string NextRecordsUrl { get; set; }
        public bool Done { get; set; }
        public List<T> Records { get; set; }
    }

    public class DescribeGlobalResult<T>
    {
        public List<T> SObjects { get; set; }
    }

    public class SuccessResponse
    {
        public string Id { get; set; }
        public bool Success { get; set; }
        public object Errors { get; set; }
    }
}
