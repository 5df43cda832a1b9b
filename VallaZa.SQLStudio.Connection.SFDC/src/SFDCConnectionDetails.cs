/*
 * Holds the sign-in values for an SFDC connection and tells bound views about each change. Every
 * string setter goes through Set, which skips unchanged values, raises PropertyChanged and then
 * recomputes Ready, so Ready always matches the latest values. Neither Title nor SecurityToken
 * affects Ready. ConnectionString and DisplayName are built from the fields each time they are
 * read and are kept out of XML serialization.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using VallaZa.SFDC;

namespace VallaZa.SQLStudio.Connection.SFDC
{
    /// <summary>
    /// Sign-in data for the username-password flow; Url is the OAuth token endpoint. Ready once
    /// everything but the title and the security token is filled in.
    /// </summary>
    public class SFDCConnectionDetails : IConnectionString, ISfdcCredentials, INotifyPropertyChanged
    {
        private string _Title, _Username, _Password, _SecurityToken, _consumerkey, _consumersecret, _Url;
        private bool _Ready;

        public override string Title { get { return _Title; } set { Set(ref _Title, value, "Title"); } }
        public string Username { get { return _Username; } set { Set(ref _Username, value, "Username"); } }
        public string Password { get { return _Password; } set { Set(ref _Password, value, "Password"); } }
        public string SecurityToken { get { return _SecurityToken; } set { Set(ref _SecurityToken, value, "SecurityToken"); } }
        public string consumerkey { get { return _consumerkey; } set { Set(ref _consumerkey, value, "consumerkey"); } }
        public string consumersecret { get { return _consumersecret; } set { Set(ref _consumersecret, value, "consumersecret"); } }
        public string Url { get { return _Url; } set { Set(ref _Url, value, "Url"); } }

        public override bool Ready
        {
            get { return _Ready; }
            set { if (_Ready != value) { _Ready = value; RaisePropertyChanged("Ready"); } }
        }

        [XmlIgnore]
        public override string ConnectionString
        {
            // Only Url and Username go into this text: Url u and Username a give
            // "Url=u;Username=a". Password, token, key and secret are left out.
            get { return "Url=" + Url + ";Username=" + Username; }
            // The setter discards its value, so the string is always rebuilt from the fields.
            set { }
        }

        [XmlIgnore]
        public override string DisplayName { get { return "SFDC " + Username; } }

        public override void Reset()
        {
            // Each assignment goes through Set, so Ready turns false once Username is null. Title
            // is kept.
            Username = Password = SecurityToken = consumerkey = consumersecret = Url = null;
        }

        private void Set(ref string field, string value, string name)
        {
            // Ordinary string equality is used. An unchanged value raises nothing and leaves Ready
            // as it was.
            if (field == value) return;
            field = value;
            RaisePropertyChanged(name);
            // Ready is recomputed after every change, including changes to Title or SecurityToken,
            // although neither can change the result.
            Ready = !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(consumerkey) && !string.IsNullOrEmpty(consumersecret) && !string.IsNullOrEmpty(Url);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
