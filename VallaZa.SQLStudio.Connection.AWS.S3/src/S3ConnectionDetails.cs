/*
 * Holds the settings of an S3 connection, raises PropertyChanged for each edit and turns the
 * settings into an AmazonS3Client. Every string setter goes through Set, which notifies and then
 * recomputes Ready from AccessKey, SecretKey and Region. Ready becomes true as soon as those three
 * are non-empty.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Amazon;
using Amazon.S3;

namespace VallaZa.SQLStudio.Connection.AWS.S3
{
    /// <summary>
    /// The keys and region a user enters. When EndpointUrl is set (an S3-compatible server) the
    /// client uses it with path-style addressing.
    /// </summary>
    public class S3ConnectionDetails : IConnectionString, INotifyPropertyChanged
    {
        private string _Title, _AccessKey, _SecretKey, _Region, _EndpointUrl;
        private bool _Ready;

        public override string Title { get { return _Title; } set { Set(ref _Title, value, "Title"); } }
        public string AccessKey { get { return _AccessKey; } set { Set(ref _AccessKey, value, "AccessKey"); } }
        public string SecretKey { get { return _SecretKey; } set { Set(ref _SecretKey, value, "SecretKey"); } }
        public string Region { get { return _Region; } set { Set(ref _Region, value, "Region"); } }
        public string EndpointUrl { get { return _EndpointUrl; } set { Set(ref _EndpointUrl, value, "EndpointUrl"); } }

        public override bool Ready
        {
            get { return _Ready; }
            // Notifies only on an actual change, so Set's recomputation after every edit does not
            // raise Ready each time.
            set { if (_Ready != value) { _Ready = value; RaisePropertyChanged("Ready"); } }
        }

        [XmlIgnore]
        public override string ConnectionString
        {
            // Leaves out the SecretKey, e.g. Region=us-east-1;AccessKey=AK, with ;Endpoint= and
            // the URL appended when an endpoint is set. The setter ignores input, so the value is
            // always derived.
            get { return "Region=" + Region + ";AccessKey=" + AccessKey + (string.IsNullOrEmpty(EndpointUrl) ? "" : ";Endpoint=" + EndpointUrl); }
            set { }
        }

        [XmlIgnore]
        public override string DisplayName { get { return "S3 " + (string.IsNullOrEmpty(EndpointUrl) ? Region : EndpointUrl); } }

        public AmazonS3Client GetS3Client()
        {
            var config = new AmazonS3Config();
            // Without an endpoint, the region name picks the AWS endpoint. With one, the URL is
            // used directly, Region only feeds request signing, and path-style addressing puts the
            // bucket in the path instead of the host name.
            if (string.IsNullOrEmpty(EndpointUrl))
                config.RegionEndpoint = RegionEndpoint.GetBySystemName(Region);
            else
            {
                config.ServiceURL = EndpointUrl;
                config.AuthenticationRegion = Region;
                config.ForcePathStyle = true;
            }
            return new AmazonS3Client(AccessKey, SecretKey, config);
        }

        public override void Reset()
        {
            AccessKey = null;
            SecretKey = null;
            EndpointUrl = null;
            // Title is kept; the region goes back to us-east-1.
            Region = "us-east-1";
        }

        private void Set(ref string field, string value, string name)
        {
            if (field == value) return;
            field = value;
            RaisePropertyChanged(name);
            // Evaluated after every string change, Title included. E.g. setting SecretKey last,
            // with AccessKey and Region already filled, turns Ready true.
            Ready = !string.IsNullOrEmpty(AccessKey) && !string.IsNullOrEmpty(SecretKey) && !string.IsNullOrEmpty(Region);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
