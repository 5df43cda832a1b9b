// Stand-in for Microsoft.Xrm.Client.CrmConnection (the CRM 2011 client library, not served): parses a CRM
// connection string. Its service address names the in-memory organization that answers (Organization.cs).
using System;
using System.Data.Common;

namespace Microsoft.Xrm.Client
{
    public class CrmConnection
    {
        public Uri ServiceUri { get; set; }

        /// <summary>Keys as the client reads them, in any case: Url, Server, Service Uri; Username needs Password.</summary>
        public static CrmConnection Parse(string connectionString)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string Get(params string[] keys)
            {
                foreach (var k in keys)
                    if (b.TryGetValue(k, out var v) && !string.IsNullOrEmpty(v as string)) return (string)v;
                return null;
            }
            var url = Get("Url", "Server", "Service Uri", "ServiceUri") ?? throw new ArgumentException("The connection string names no Url or Service Uri.");
            if (Get("Username", "User Name") != null && Get("Password") == null) throw new ArgumentException("A Username needs a Password.");
            return new CrmConnection { ServiceUri = new Uri(url) };
        }
    }
}
