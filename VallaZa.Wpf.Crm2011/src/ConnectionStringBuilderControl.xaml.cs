/*
 * Finds and signs in to a Dynamics CRM 2011 discovery service for the ConnectionString bound as
 * DataContext. The button handler marks the connection busy and runs DoAuthentication, which picks
 * candidate addresses from the server name. Resolve and CreateServiceManagement turn each
 * candidate into a discovery endpoint. Authenticate then builds credentials with GetCredentials,
 * opens a proxy with GetProxy and stores the organizations it returns. Each failed address goes
 * into Attempts with its message, and an error dialog shows that list when no organizations were
 * obtained.
 */
namespace VallaZa.Wpf.Crm2011
{
    using Microsoft.Xrm.Client;
    using Microsoft.Xrm.Client.Services;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Client;
    using Microsoft.Xrm.Sdk.Discovery;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using VallaZa.Wpf.Common.Controls;

    /// <summary>
    /// Interaction logic for ConnectionStringBuilderControl.xaml
    /// </summary>
    public partial class ConnectionStringBuilderControl : UserControl
    {
        #region Fields

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Address and error message for each failed try. DoAuthentication creates a new list on
        /// every run, and Resolve and Authenticate add to it, so it must be set before they are
        /// called.
        /// </summary>
        public List<KeyValuePair<string, string>> Attempts;
        /// <summary>
        /// Discovery endpoint path that Resolve appends to any address whose path does not already
        /// end with it.
        /// </summary>
        private static readonly string _discoveryUri = "/XRMServices/2011/Discovery.svc";

        #endregion Fields

        #region Constructors

        public ConnectionStringBuilderControl() { InitializeComponent(); }

        /// <summary>
        /// The DataContext cast to ConnectionString, or null when the DataContext is something
        /// else. The methods below read and write its fields, so one must be bound before they run.
        /// </summary>
        public ConnectionString ConnectionString
        {
            get { return this.DataContext as ConnectionString; }
        }

        #endregion Constructors

        private async void btnCredentials_Click(object sender, RoutedEventArgs e)
        {
            this.ConnectionString.IsBusy = true;
            await DoAuthentication();
            this.ConnectionString.IsBusy = false;
        }

        private async Task DoAuthentication()
        {
            Attempts = new List<KeyValuePair<string, string>>();
            bool online = false;
            for (int i = 1; i <= 5; i++)
            {
                string instanceTag = "crm" + (i == 1 ? "" : i.ToString());
                string disco = string.Format("disco.{0}.dynamics.com", instanceTag);
                string dev = string.Format("dev.{0}.dynamics.com", instanceTag);

                if (this.ConnectionString.Server.Contains(disco))
                {
                    var data = await Resolve("https://" + disco);
                    // A discovery host that does not answer leaves online false, so the entered
                    // address is still tried after the loop.
                    if (data == null) continue;
                    online = true;
                    await Authenticate(data);
                    break;
                }
                else if (this.ConnectionString.Server.Contains(dev))
                {
                    var data = await Resolve("https://" + dev);
                    if (data == null) continue;
                    online = true;
                    await Authenticate(data);
                    break;
                }
                else if (this.ConnectionString.Server.Contains(string.Format("{0}.dynamics.com", instanceTag)))
                {
                    // online is set before trying, so even if both hosts fail, the entered address
                    // is not tried afterwards.
                    online = true;
                    var discodata = await ResolveANDAuthenticate(
                        "https://" + disco,
                        "https://" + dev
                    );
                    if (discodata != null) break;
                }
            }
            if (!online && !Uri.TryCreate(this.ConnectionString.Server, UriKind.Absolute, out _))
            {
                // An address without a scheme, e.g. "crm.contoso.com", cannot be tried; it is
                // listed with the failed attempts.
                Attempts.Add(new KeyValuePair<string, string>(this.ConnectionString.Server, "Not an absolute address: start it with http:// or https://"));
            }
            else if (!online)
            {
                // Candidates run shortest first, and the first one that authenticates ends the
                // search.
                await ResolveANDAuthenticate(SanitizeServerURL(this.ConnectionString.Server).ToArray());
            }

            // The dialog opens only when OrganizationOptions is still null after every try.
            if (this.ConnectionString.OrganizationOptions == null)
            {
                ErrorDialog.Open(Application.Current.Windows[0], "Could not Connect", "Could not connect to the server using the entered credentials", Attempts);
            }
        }
        /// <summary>
        /// Asks the resolved discovery service for the user's organizations and stores their
        /// details in OrganizationOptions. Any exception is caught, whether it comes from the
        /// credentials, the token exchange or the request. It is then added to Attempts under
        /// data.Server and false is returned.
        /// </summary>
        public async Task<bool> Authenticate(DiscoveredData data)
        {
            try
            {
                var endpointType = data.IServiceManagement.AuthenticationType;
                var authCredentials = GetCredentials(data.IServiceManagement, endpointType, this.ConnectionString.Username, this.ConnectionString.Password, this.ConnectionString.Domain);
                using (DiscoveryServiceProxy discoveryProxy = GetProxy<IDiscoveryService, DiscoveryServiceProxy>(data.IServiceManagement, authCredentials))
                {
                    RetrieveOrganizationsRequest orgRequest = new RetrieveOrganizationsRequest()
                    {
                        AccessType = EndpointAccessType.Default,
                        Release = OrganizationRelease.Current
                    };

                    // ExecuteAsync runs the blocking Execute on a thread pool task, so the UI
                    // thread is free while waiting.
                    RetrieveOrganizationsResponse orgResponse = await discoveryProxy.ExecuteAsync<RetrieveOrganizationsResponse>(orgRequest);
                    this.ConnectionString.OrganizationOptions = orgResponse.Details;
                    return true;
                }
            }
            catch (Exception ex)
            {
                var item = new KeyValuePair<string, string>(data.Server, ex.Message);
                Attempts.Add(item);
                logger.Debug(ex, string.Format("Authentication Failed: {0}", data.Server));
            }

            return false;
        }
        /// <summary>
        /// DeviceId and DevicePassword are cleared first, so they hold values only when a device
        /// was used. That happens for Federation, or for LiveId when the user's identity provider
        /// is LiveId. Active Directory sends Windows credentials with the domain, and every other
        /// type sends user name and password.
        /// </summary>
        private AuthenticationCredentials GetCredentials<TService>(IServiceManagement<TService> service, AuthenticationProviderType endpointType, string _userName, string _password, string _domain)
        {
            AuthenticationCredentials authCredentials = new AuthenticationCredentials();
            this.ConnectionString.DeviceId = "";
            this.ConnectionString.DevicePassword = "";
            switch (endpointType)
            {
                case AuthenticationProviderType.ActiveDirectory:
                    authCredentials.ClientCredentials.Windows.ClientCredential = new NetworkCredential(_userName, _password, _domain);
                    break;

                case AuthenticationProviderType.Federation:
                    authCredentials.ClientCredentials.UserName.UserName = _userName;
                    authCredentials.ClientCredentials.UserName.Password = _password;

                    DeviceDetails deviceCreds = DeviceCache.GetDevice(service.CurrentServiceEndpoint.Address.Uri.ToString());
                    authCredentials.SupportingCredentials = new AuthenticationCredentials();
                    authCredentials.SupportingCredentials.ClientCredentials.UserName.UserName = deviceCreds.ID;
                    authCredentials.SupportingCredentials.ClientCredentials.UserName.Password = deviceCreds.Password;
                    this.ConnectionString.DeviceId = deviceCreds.ID;
                    this.ConnectionString.DevicePassword = deviceCreds.Password;
                    break;

                default: // For Online & OnPremise
                    authCredentials.ClientCredentials.UserName.UserName = _userName;
                    authCredentials.ClientCredentials.UserName.Password = _password;
                    if (endpointType == AuthenticationProviderType.LiveId)
                    {
                        // The identity provider is looked up by user name, and device credentials
                        // are added only when it is LiveId.
                        var idp = service.GetIdentityProvider(authCredentials.ClientCredentials.UserName.UserName);

                        if (idp != null && idp.IdentityProviderType.Equals(IdentityProviderType.LiveId))
                        {
                            DeviceDetails deviceCreds2 = DeviceCache.GetDevice(service.CurrentServiceEndpoint.Address.Uri.ToString());
                            authCredentials.SupportingCredentials = new AuthenticationCredentials();
                            authCredentials.SupportingCredentials.ClientCredentials.UserName.UserName = deviceCreds2.ID;
                            authCredentials.SupportingCredentials.ClientCredentials.UserName.Password = deviceCreds2.Password;
                            this.ConnectionString.DeviceId = deviceCreds2.ID;
                            this.ConnectionString.DevicePassword = deviceCreds2.Password;
                        }
                    }
                    break;
            }
            return authCredentials;
        }
        /// <summary>
        /// Creates TProxy through reflection. For Active Directory it needs a public constructor
        /// taking (IServiceManagement&lt;TService&gt;, ClientCredentials), and otherwise one taking
        /// (IServiceManagement&lt;TService&gt;, SecurityTokenResponse).
        /// </summary>
        private TProxy GetProxy<TService, TProxy>(IServiceManagement<TService> serviceManagement, AuthenticationCredentials authCredentials)
            where TService : class
            where TProxy : ServiceProxy<TService>
        {
            Type type = typeof(TProxy);
            switch (serviceManagement.AuthenticationType)
            {
                case AuthenticationProviderType.ActiveDirectory:
                    return (TProxy)type.GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(ClientCredentials) })
                        .Invoke(new object[] { serviceManagement, authCredentials.ClientCredentials });

                default:
                    // Other types first exchange the credentials for a security token and build
                    // the proxy from it; a failed exchange throws to the caller.
                    AuthenticationCredentials tokenCredentials = serviceManagement.Authenticate(authCredentials);
                    return (TProxy)type.GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(SecurityTokenResponse) })
                        .Invoke(new object[] { serviceManagement, tokenCredentials.SecurityTokenResponse });
            }
        }

        /// <summary>
        /// Returns the first address in list whose discovery endpoint initializes, or null. Each
        /// address that fails is added to Attempts as not a valid discovery service.
        /// </summary>
        protected async Task<DiscoveredData> Resolve(params string[] list)
        {
            foreach (var s in list)
            {
                logger.Trace("Resolving {0}", s);
                Uri u = new Uri(s);
                Uri serviceUri = u.AbsolutePath.EndsWith(_discoveryUri, StringComparison.OrdinalIgnoreCase)
                    ? u
                    : new Uri(u, u.AbsolutePath.TrimEnd(new[] { '/' }) + _discoveryUri);

                IServiceManagement<IDiscoveryService> service = await CreateServiceManagement(serviceUri);
                if (service != null)
                {
                    logger.Trace("{0} initialized", serviceUri);
                    return new DiscoveredData
                    {
                        IServiceManagement = service,
                        Server = serviceUri.ToString()
                    };
                }
                else
                {
                    logger.Trace("{0} Failed to initialize", serviceUri);
                    var item = new KeyValuePair<string, string>(serviceUri.ToString(), "Not a valid discovery service");
                    Attempts.Add(item);
                }
            }
            return null;
        }
        /// <summary>
        /// Pairs an initialized discovery service with its endpoint address; Server is what
        /// Attempts records if authentication fails.
        /// </summary>
        public class DiscoveredData
        {
            public IServiceManagement<IDiscoveryService> IServiceManagement { get; set; }
            public string Server { get; set; }
        }
        public List<string> SanitizeServerURL(string Url)
        {
            List<string> list = new List<string>();
            list.Add(Url);
            var uri = new Uri(Url);
            while (uri.AbsolutePath.Split('/').Length > 1 && uri.AbsolutePath != "/")
            {
                string newUrl = uri.ToString().Substring(0, uri.ToString().LastIndexOf('/'));
                if (!Uri.IsWellFormedUriString(newUrl, UriKind.Absolute)) break;
                uri = new Uri(newUrl);
                list.Add(newUrl);
            }
            list.Reverse();
            return list;
        }
        /// <summary>
        /// Resolves and authenticates each address in turn and returns the first that signs in, or
        /// null if none does.
        /// </summary>
        protected async Task<DiscoveredData> ResolveANDAuthenticate(params string[] list)
        {
            foreach (var s in list)
            {
                var dd = await Resolve(s);
                if (dd != null)
                {
                    if (await Authenticate(dd))
                    {
                        return dd;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the synchronous factory call on a thread pool task. A failure is logged and returns
        /// null, which Resolve records as an invalid discovery service.
        /// </summary>
        protected async Task<IServiceManagement<IDiscoveryService>> CreateServiceManagement(Uri uri)
        {
            try
            {
                Task<IServiceManagement<IDiscoveryService>> task = Task.Factory.StartNew(() => ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(uri));
                await task;
                return task.Result;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return null;
        }
    }
    /// <summary>
    /// Keeps one device ID and password in Devices.xml, in a VallaZa folder under the user's
    /// application data that is created when absent. A missing or unreadable file gives a new pair
    /// of GUIDs, which is written back when possible. If writing fails, the pair is still returned
    /// and the next call makes another.
    /// </summary>
    public static class DeviceCache
    {
        public static DeviceDetails GetDevice(string url)
        {
            string directory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaZa");
            if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
            string file = System.IO.Path.Combine(directory, "Devices.xml");
            try
            {
                if (System.IO.File.Exists(file))
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        System.Xml.Serialization.XmlSerializer xmls = new System.Xml.Serialization.XmlSerializer(typeof(DeviceDetails));
                        return (DeviceDetails)xmls.Deserialize(stream);
                    }
                }
            }
            catch { }

            var details = new DeviceDetails(Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                {
                    System.Xml.Serialization.XmlSerializer xmls = new System.Xml.Serialization.XmlSerializer(typeof(DeviceDetails));
                    xmls.Serialize(stream, details);
                }
            }
            catch { }
            return details;
        }
    }
    public class DeviceDetails
    {
        public string ID { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Parameterless constructor lets XmlSerializer create the object when reading Devices.xml.
        /// </summary>
        public DeviceDetails() { }
        public DeviceDetails(string id, string password)
        {
            this.ID = id;
            this.Password = password;
        }
    }
}
