/*
 * Holds the settings for one CRM server connection, bound to a WPF form through property change
 * events, and turns them into a "Key=value;" connection string. Each setter raises its own name
 * only when the value changes. It also raises the names of the derived properties that read it, so
 * the view refreshes its visibility and validity flags. Discovery results arrive through
 * OrganizationOptions, and a chosen OrganizationDetail fills Organization and the organization
 * service URL, which makes the settings usable. XmlSerializer stores the plain settings, while
 * Password is kept out and written only as EncryptedPassword, protected for the current Windows
 * user. Display, ToString, Equals and GetHashCode all derive from
 * GetOrganizationCrmConnectionString.
 */
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011
{
    public class ConnectionString : INotifyPropertyChanged
    {
        private AuthenticationProviderType _AuthenticationType;

        /// <summary>
        /// Serialized by XmlSerializer as the enum member's name.
        /// </summary>
        public AuthenticationProviderType AuthenticationType
        {
            get
            {
                return _AuthenticationType;
            }
            set
            {
                if (_AuthenticationType != value)
                {
                    _AuthenticationType = value;
                    RaisePropertyChanged("AuthenticationType");
                    // UseOnlineServerList, UsesDomain and ShowSSL are computed from
                    // AuthenticationType and have no setters, so their change events must be
                    // raised here or bound views would keep stale values.
                    RaisePropertyChanged("UseOnlineServerList");
                    RaisePropertyChanged("UsesDomain");
                    RaisePropertyChanged("ShowSSL");
                }
            }
        }

        [XmlIgnore]
        public List<KeyValuePair<string, AuthenticationProviderType>> AuthenticationTypeList
        {
            get
            {
                // A new list is built on every read. The string is the label shown and the enum
                // value is what gets stored; only these four provider types are offered.
                return new List<KeyValuePair<string, AuthenticationProviderType>>()
                {
                    new KeyValuePair<string, AuthenticationProviderType>("CRM Online", AuthenticationProviderType.LiveId),
                    new KeyValuePair<string, AuthenticationProviderType>("CRM Online (Federation)", AuthenticationProviderType.OnlineFederation),
                    new KeyValuePair<string, AuthenticationProviderType>("On Premise - Active Directory", AuthenticationProviderType.ActiveDirectory),
                    new KeyValuePair<string, AuthenticationProviderType>("Federation", AuthenticationProviderType.Federation),
                };
            }
        }

        [XmlIgnore]
        public Visibility ShowSSL
        {
            get
            {
                // Only Active Directory shows the SSL option; every other provider, including any
                // not offered in AuthenticationTypeList, collapses it.
                if (AuthenticationType != AuthenticationProviderType.ActiveDirectory)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private bool _IsBusy;

        [XmlIgnore]
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        [XmlIgnore]
        public bool UseOnlineServerList
        {
            get
            {
                // True for exactly the two online providers, LiveId and OnlineFederation.
                return AuthenticationType == AuthenticationProviderType.LiveId || AuthenticationType == AuthenticationProviderType.OnlineFederation;
            }
        }

        [XmlIgnore]
        public bool UsesDomain
        {
            get
            {
                return AuthenticationType == AuthenticationProviderType.ActiveDirectory;
            }
        }

        private string _Server;

        public string Server
        {
            get
            {
                return _Server;
            }
            set
            {
                if (_Server != value)
                {
                    _Server = value;
                    RaisePropertyChanged("Server");
                    // IsValidServer reads Server, so its notification follows every change of
                    // Server.
                    RaisePropertyChanged("IsValidServer");
                }
            }
        }

        private string _Organization;

        public string Organization
        {
            get
            {
                return _Organization;
            }
            set
            {
                if (value != _Organization)
                {
                    _Organization = value;
                    RaisePropertyChanged("Organization");
                    // OrganizationVisible is computed from Organization and has no setter of its
                    // own.
                    RaisePropertyChanged("OrganizationVisible");
                }
            }
        }

        public bool OrganizationVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Organization);
            }
        }

        /// <summary>
        /// OrganizationUrlName, OrganizationFriendlyName and OrganizationVersion are plain
        /// auto-properties: they are serialized but raise no change event, so a bound view is not
        /// told when SelectedOrganizationDetail updates them.
        /// </summary>
        public string OrganizationUrlName { get; set; }
        public string OrganizationFriendlyName { get; set; }

        private IEnumerable<OrganizationDetail> _OrganizationOptions;

        /// <summary>
        /// Not serialized; the chosen organization persists through Organization and
        /// OrganizationServiceUrl. The setter compares by reference, so assigning a different
        /// sequence with the same items still raises events.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<OrganizationDetail> OrganizationOptions
        {
            get
            {
                return _OrganizationOptions;
            }
            set
            {
                if (value != _OrganizationOptions)
                {
                    _OrganizationOptions = value;
                    RaisePropertyChanged("OrganizationOptions");
                    RaisePropertyChanged("OrganizationSelectorVisible");

                    // When exactly one organization is offered it is picked automatically. Through
                    // SelectedOrganizationDetail this fills Organization, the friendly name, the
                    // service URL and the version. Null clears the list and picks nothing.
                    if (_OrganizationOptions != null && _OrganizationOptions.Count() == 1)
                    {
                        SelectedOrganizationDetail = _OrganizationOptions.First();
                    }
                }
            }
        }

        public bool IsValidServer
        {
            get
            {
                // Needs an absolute, well-formed URI, so a bare server name without a scheme gives
                // false.
                return Uri.IsWellFormedUriString(Server, UriKind.Absolute);
            }
        }

        public bool OrganizationSelectorVisible
        {
            get
            {
                // The selector appears only when there is a real choice. Zero options hide it, and
                // so does one option, because the OrganizationOptions setter has already selected
                // that one. Count() enumerates the sequence each time this is read.
                return OrganizationOptions != null && OrganizationOptions.Count() > 1;
            }
        }

        private OrganizationDetail _SelectedOrganizationDetail;

        [XmlIgnore]
        public OrganizationDetail SelectedOrganizationDetail
        {
            get
            {
                return _SelectedOrganizationDetail;
            }
            set
            {
                if (_SelectedOrganizationDetail != value)
                {
                    _SelectedOrganizationDetail = value;
                    RaisePropertyChanged("SelectedOrganizationDetail");

                    // Null clears the selection but leaves the organization fields as they were.
                    if (value != null)
                    {
                        this.Organization = value.UniqueName;
                        this.OrganizationFriendlyName = value.FriendlyName;
                        // Setting the organization service endpoint also makes
                        // TechnicallyComplete true.
                        this.OrganizationServiceUrl = value.Endpoints[EndpointType.OrganizationService];
                        this.OrganizationVersion = value.OrganizationVersion;
                    }
                }
            }
        }

        private int _SelectedTab;

        /// <summary>
        /// Serialized. GetOrganizationCrmConnectionString treats tab 0 together with LiveId as the
        /// case that needs a cached device.
        /// </summary>
        public int SelectedTab
        {
            get
            {
                return _SelectedTab;
            }
            set
            {
                if (_SelectedTab != value)
                {
                    _SelectedTab = value;

                    RaisePropertyChanged("SelectedTab");
                }
            }
        }

        [XmlIgnore]
        public bool TechnicallyComplete
        {
            get
            {
                // Either a direct Url or a discovered organization service URL is enough;
                // credentials are not checked here.
                return !string.IsNullOrEmpty(Url) || !string.IsNullOrEmpty(OrganizationServiceUrl);
            }
        }

        private string _DiscoveryServiceUrl;

        /// <summary>
        /// Stored and announced only; it never enters the connection string.
        /// </summary>
        public string DiscoveryServiceUrl
        {
            get
            {
                return _DiscoveryServiceUrl;
            }
            set
            {
                if (_DiscoveryServiceUrl != value)
                {
                    _DiscoveryServiceUrl = value;
                    RaisePropertyChanged("DiscoveryServiceUrl");
                }
            }
        }

        private string _Url;

        /// <summary>
        /// Url takes precedence over OrganizationServiceUrl, both in the connection string and in
        /// ServerUrl.
        /// </summary>
        public string Url
        {
            get
            {
                return _Url;
            }
            set
            {
                if (_Url != value)
                {
                    _Url = value;
                    RaisePropertyChanged("Url");
                    RaisePropertyChanged("TechnicallyComplete");
                }
            }
        }

        private string _OrganizationServiceUrl;

        public string OrganizationServiceUrl
        {
            get
            {
                return _OrganizationServiceUrl;
            }
            set
            {
                if (_OrganizationServiceUrl != value)
                {
                    _OrganizationServiceUrl = value;
                    RaisePropertyChanged("OrganizationServiceUrl");
                    RaisePropertyChanged("TechnicallyComplete");
                }
            }
        }

        private string _Username;

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                if (_Username != value)
                {
                    _Username = value;
                    RaisePropertyChanged("Username");
                }
            }
        }

        private string _Password;

        /// <summary>
        /// Kept out of the XML; it is persisted only through EncryptedPassword.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (_Password != value)
                {
                    _Password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        private string _Domain;

        public string Domain
        {
            get
            {
                return _Domain;
            }
            set
            {
                if (_Domain != value)
                {
                    _Domain = value;
                    RaisePropertyChanged("Domain");
                }
            }
        }

        public string OrganizationVersion { get; set; }

        /// <summary>
        /// Domain "D" and Username "U" give "D\U". With no domain the bare Username is returned,
        /// which may be null.
        /// </summary>
        public string DomainName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Domain))
                {
                    return string.Format("{0}\\{1}", this.Domain, this.Username);
                }
                return this.Username;
            }
        }

        private string _CallerID;

        public string CallerID
        {
            get
            {
                return _CallerID;
            }
            set
            {
                if (_CallerID != value)
                {
                    _CallerID = value;
                    RaisePropertyChanged("CallerID");
                }
            }
        }

        /// <summary>
        /// The getter encrypts on every read with Windows data protection under the current user
        /// scope, then Base64-encodes the result, so only the same Windows user can decrypt it. A
        /// null password serializes as null.
        /// </summary>
        public string EncryptedPassword
        {
            get
            {
                if (this.Password == null)
                {
                    return null;
                }
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(this.Password), null, DataProtectionScope.CurrentUser));
            }
            set
            {
                // Blank input leaves Password unchanged. Invalid Base64, or data protected for
                // another user, lands in the catch: Password keeps its old value and
                // PasswordFailedToDecrypt becomes true. Nothing ever sets that flag back to false,
                // and setting it raises no change event.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    try
                    {
                        this.Password = Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
                    }
                    catch
                    {
                        _PasswordFailedToDecrypt = true;
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can force a refresh of any property name; does nothing when no one
        /// listens.
        /// </summary>
        public void RaisePropertyChanged(string s)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }
        }

        #region OnPremise Device
        private string _DeviceId;

        public string DeviceId
        {
            get
            {
                return _DeviceId;
            }
            set
            {
                if (_DeviceId != value)
                {
                    _DeviceId = value;
                    RaisePropertyChanged("DeviceId");
                }
            }
        }

        private string _DevicePassword;

        public string DevicePassword
        {
            get
            {
                return _DevicePassword;
            }
            set
            {
                if (_DevicePassword != value)
                {
                    _DevicePassword = value;
                    RaisePropertyChanged("DevicePassword");
                }
            }
        }
        #endregion

        #region Federation
        private string _HomeRealmUri;

        public string HomeRealmUri
        {
            get
            {
                return _HomeRealmUri;
            }
            set
            {
                if (_HomeRealmUri != value)
                {
                    _HomeRealmUri = value;
                    RaisePropertyChanged("HomeRealmUri");
                }
            }
        }
        #endregion

        private bool _PasswordFailedToDecrypt = false;

        public bool PasswordFailedToDecrypt
        {
            get
            {
                return _PasswordFailedToDecrypt;
            }
        }

        /// <summary>
        /// Read-only, so XmlSerializer skips it. It shows the connection string with the password
        /// masked.
        /// </summary>
        public string DisplayOrganizationCrmConnectionString
        {
            get
            {
                return GetOrganizationCrmConnectionString(true);
            }
        }

        public string GetOrganizationCrmConnectionString()
        {
            return GetOrganizationCrmConnectionString(false);
        }

        /// <summary>
        /// Without a Url, the root address is rebuilt from OrganizationServiceUrl as scheme, host
        /// and port, and the path is dropped. For example, an https address with no explicit port
        /// yields port 443 in the result. OrganizationServiceUrl must then be an absolute URI, or
        /// the Uri constructor throws.
        /// </summary>
        [XmlIgnore]
        public string ServerUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(Url))
                {
                    return Url;
                }

                var uri = new Uri(OrganizationServiceUrl);
                return string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
            }
        }

        /// <summary>
        /// Builds "Key=value;" pairs, each value quoted where DbConnectionStringBuilder needs it
        /// (see Pair). Url takes precedence, so only one of Url or Service Uri is written.
        /// </summary>
        public string GetOrganizationCrmConnectionString(bool escapePassword)
        {
            string cs = string.Empty;

            if (!string.IsNullOrEmpty(Url))
            {
                cs = Pair("Url", Url);
            }
            else if (!string.IsNullOrEmpty(OrganizationServiceUrl))
            {
                cs = Pair("Service Uri", OrganizationServiceUrl);
            }

            // The key order is fixed: address, Username, Password, Domain, CallerID, Home Realm
            // Uri, then the device pairs. Empty values are left out, so with nothing set the
            // result is an empty string.
            if (!string.IsNullOrEmpty(Username))
            {
                cs += Pair("Username", Username);
            }
            if (!string.IsNullOrEmpty(Password))
            {
                // With escapePassword the real password never appears: Url "U", Username "A" and
                // any password give "Url=U;Username=A;Password=*****************;".
                if (escapePassword)
                {
                    cs += Pair("Password", "*****************");
                }
                else
                {
                    cs += Pair("Password", Password);
                }
            }
            if (!string.IsNullOrEmpty(Domain))
            {
                cs += Pair("Domain", Domain);
            }
            if (!string.IsNullOrEmpty(CallerID))
            {
                cs += Pair("CallerID", CallerID);
            }
            if (!string.IsNullOrEmpty(HomeRealmUri))
            {
                cs += Pair("Home Realm Uri", HomeRealmUri);
            }

            if (SelectedTab == 0 && AuthenticationType == AuthenticationProviderType.LiveId)
            {
                // DeviceCache receives the string built so far, including the password, and the ID
                // and password of the device it returns are appended. ToString, Equals and
                // GetHashCode also reach this call when LiveId is used on tab 0.
                var device = DeviceCache.GetDevice(cs);

                cs += Pair("DeviceID", device.ID);
                cs += Pair("DevicePassword", device.Password);
            }

            // These manually entered device values are appended whether or not the branch above
            // ran.
            if (!string.IsNullOrEmpty(DeviceId))
            {
                cs += Pair("DeviceID", DeviceId);
            }
            if (!string.IsNullOrEmpty(DevicePassword))
            {
                cs += Pair("DevicePassword", DevicePassword);
            }

            return cs;
        }

        /// <summary>
        /// One "Key=value;" pair. A value holding a semicolon, an equals sign, a quote or a space is
        /// quoted as DbConnectionStringBuilder writes it, so it reads back whole; a plain value is
        /// written as it is.
        /// </summary>
        private static string Pair(string key, string value)
        {
            var pair = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(pair, key, value);
            return pair.Append(';').ToString();
        }

        public override string ToString()
        {
            return GetOrganizationCrmConnectionString(true);
        }

        /// <summary>
        /// Hashing and equality both use the unmasked string, so they agree, and two instances with
        /// the same settings and password count as equal. Changing any setting changes the hash,
        /// which matters while an instance sits in a hash set or dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return GetOrganizationCrmConnectionString(false).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any other type, including null, gives false.
            if (obj is ConnectionString)
            {
                var value = (ConnectionString)obj;
                return string.Equals(this.GetOrganizationCrmConnectionString(), value.GetOrganizationCrmConnectionString());
            }
            return false;
        }
    }
}
