using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// One setting of a connection string, saved as XML with the value encrypted for the current
    /// Windows user when Encrypted is set.
    /// </summary>
    public class ConnectionStringPart : INotifyPropertyChanged
    {
        /// <summary>
        /// Formats this part with encoded values (if true) or unencoded values, when passing true
        /// if the value is encoded set to ******.
        /// </summary>
        /// <returns></returns>
        public string ToString(bool EncodedOutput)
        {
            // Only encrypted parts are masked; a plain part shows its value even when
            // EncodedOutput is true.
            if (EncodedOutput && Encrypted)
            {
                return $"{Name}=******";
            }
            else
            {
                return $"{Name}={Value}";
            }
        }

        private string _Name;
        public string Name { get { return _Name; } set { if (_Name != value) { _Name = value; RaisePropertyChanged("Name"); } } }

        private bool _Encrypted;

        /// <summary>
        /// Whether or not the value of this should be encoded
        /// </summary>
        [XmlAttribute]
        public bool Encrypted { get { return _Encrypted; } set { if (_Encrypted != value) { _Encrypted = value; RaisePropertyChanged("Encrypted"); } } }

        private string _Value;

        /// <summary>
        /// The raw, unencoded value. If Encrypted is true, this value is populated by setting EncodedValue,
        /// which decrypts it. This field will never be saved.
        /// <para>The purpose of this: when serializing we don't want to save the un-encoded value.</para>
        /// </summary>
        [XmlIgnore()]
        public string Value { get { return _Value; } set { if (_Value != value) { _Value = value; RaisePropertyChanged("Value"); } } }

        /// <summary>
        /// When Encrypted and non-empty, the value is stored as Base64 of DPAPI-protected UTF-16
        /// bytes, readable only by the same Windows user. Encrypted is an XML attribute, so
        /// XmlSerializer sets it before this element and the setter decrypts. A null value or
        /// failed decryption leaves Value as it was, and failure sets FailedToDecrypt. "Value" is
        /// raised even then.
        /// </summary>
        public string EncodedValue { get { if (Encrypted && !String.IsNullOrEmpty(_Value)) return System.Convert.ToBase64String(ProtectedData.Protect(System.Text.Encoding.Unicode.GetBytes(_Value), null, DataProtectionScope.CurrentUser)); else return _Value; }  set { if (Encrypted) { if (value != null) { try { _Value = System.Text.Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); } catch { _FailedToDecrypt = true; } } } else _Value = value; RaisePropertyChanged("Value"); } }
        
        /// <summary>
        /// Set only by the EncodedValue setter and never cleared here.
        /// </summary>
        private bool _FailedToDecrypt = false;
        [XmlIgnore()]
        public bool FailedToDecrypt { get { return _FailedToDecrypt; } }

        /// <summary>
        /// For serialization.
        /// </summary>
        public ConnectionStringPart() { }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Make it public so we can rasie events from the UI
        /// </summary>
        /// <param name="s"></param>
        public void RaisePropertyChanged(string s)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(s));
        }
    }
}
