/*
 * Turns an address typed into this dialog into a DiscoveredData record holding server,
 * authentication type and, where relevant, port and SSL flag. Pressing Return in the address box
 * runs the same handler as the button. Some hosted addresses are recognised by substring and
 * mapped to a fixed server and authentication type without any network call. Any other address is
 * rewritten to the discovery service path, and a service configuration is created to read its
 * authentication type. Success closes the dialog by setting DialogResult to true, after which the
 * caller reads Discovered.
 */
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaZa.Wpf.Crm2011 {
    /// <summary>
    /// Interaction logic for Discovery.xaml
    /// </summary>
    public partial class Discovery : Window {

        /// <summary>
        /// Relative path that is appended to the address the user typed, unless that address
        /// already ends with it, compared case-insensitively.
        /// </summary>
        private static readonly string _discoveryUri = "/XRMServices/2011/Discovery.svc";

        /// <summary>
        /// Port and IsSSL stay null in the hosted shortcut cases. Port is also left null whenever
        /// it equals the scheme's default.
        /// </summary>
        public class DiscoveredData {
            public string Server { get; set; }
            public AuthenticationProviderType AuthenticationProviderType { get; set; }
            public int? Port { get; set; }
            public bool? IsSSL { get; set; }
        }
        public DiscoveredData Discovered { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Discovery"/> class.
        /// </summary>
        public Discovery() {
            this.InitializeComponent();
            // Reuses the icon of the application's first window, so at least one window must
            // already be open.
            this.Icon = Application.Current.Windows[0].Icon;
        }

        private void url_KeyUp(object sender, KeyEventArgs e) {

            // Calls the click handler directly, passing null event arguments, which the handler
            // never reads.
            if (e.Key == Key.Return || e.Key == Key.Return) {
                this.Button_Click(sender, null);
            }
        }

        /// <summary>
        /// The factory runs synchronously inside this async method, so its exceptions are stored in
        /// the task and rethrown at the caller's await, where the try block catches them.
        /// </summary>
        protected async Task<IServiceConfiguration<IDiscoveryService>> CreateServiceConfiguration(Uri uri) {
            return await Task.FromResult(ServiceConfigurationFactory.CreateConfiguration<IDiscoveryService>(uri));
        }

        /// <summary>
        /// Each run replaces Discovered with a fresh instance, so no value from an earlier attempt
        /// carries over. A relative or malformed address is reported and the dialog stays open.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e) {

            this.Discovered = new DiscoveredData();

            Uri uri;
            if (!Uri.TryCreate(this.url.Text, UriKind.Absolute, out uri)) {
                Dialog.Open(this, "Discovery", "Not an absolute address: start it with http:// or https://");
                return;
            }
            var discoUri = uri.AbsolutePath.EndsWith(_discoveryUri, StringComparison.OrdinalIgnoreCase) ? uri : new Uri(uri, uri.AbsolutePath.TrimEnd('/') + _discoveryUri);

            // These checks run on the raw text in order, and the first match sets fixed values and
            // closes the dialog without contacting the server.
            if (url.Text.Contains("dev.crm.dynamics.com")) {
                this.Discovered.Server = "crm.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.LiveId;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("crm2.dynamics.com")) {
                this.Discovered.Server = "dev2.crm.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.LiveId;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("crm4.dynamics.com")) {
                this.Discovered.Server = "dev4.crm.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.LiveId;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("dev5.crm.dynamics.com")) {
                this.Discovered.Server = "crm5.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.LiveId;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("disco.crm.dynamics.com")) {
                this.Discovered.Server = "crm.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.OnlineFederation;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("disco2.crm.dynamics.com")) {
                this.Discovered.Server = "crm2.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.OnlineFederation;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("disco4.crm.dynamics.com")) {
                this.Discovered.Server = "crm4.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.OnlineFederation;
                this.DialogResult = true;
                return;
            }
            if (url.Text.Contains("disco5.crm.dynamics.com")) {
                this.Discovered.Server = "crm5.dynamics.com";
                this.Discovered.AuthenticationProviderType = AuthenticationProviderType.OnlineFederation;
                this.DialogResult = true;
                return;
            }
            
            this.Discovered.Server = uri.Host;
            this.Discovered.AuthenticationProviderType = AuthenticationProviderType.ActiveDirectory;

            if (uri.Scheme == "https") {
                this.Discovered.IsSSL = true;
                if (uri.Port != 443) {
                    this.Discovered.Port = uri.Port;
                }
            } else {
                if (uri.Port != 80) {
                    this.Discovered.Port = uri.Port;
                }

            }

            // If creating the configuration throws, the error is shown, DialogResult is never set
            // and the dialog stays open.
            IServiceConfiguration<IDiscoveryService> config;
            try {
                config = (await this.CreateServiceConfiguration(discoUri));
            } catch (Exception ex) {
                Dialog.Open(this, "Discovery", ex.Message);
                return;
            }

            this.Discovered.AuthenticationProviderType = config.AuthenticationType;
            this.Discovered.Server = string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
           

            this.DialogResult = true;

        }

        /// <summary>
        /// Asks the discovery service for the organizations of the current release on default
        /// endpoints and discards the response, so only a thrown exception carries information.
        /// </summary>
        private async Task Test(CrmConnection connection) {

            var service = new DiscoveryService(connection);

            var request = new RetrieveOrganizationsRequest {
                AccessType = EndpointAccessType.Default,
                Release = OrganizationRelease.Current
            };

            await service.ExecuteAsync<RetrieveOrganizationsResponse>(request);

        }

    }
}
