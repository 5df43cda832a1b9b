/*
 * Holds the user-entered settings for an Amazon Redshift ODBC connection and turns them into a
 * connection string. Each editable setter raises PropertyChanged only on a real change, and the
 * five required settings also call ChangeReady, which recomputes Ready so the UI can tell when a
 * connection string can be built. ConnectionString gives the full string with the password, while
 * ToString and DisplayName give a masked copy. Clone copies the settings through an XML
 * serialization round trip, and Reset restores defaults.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace VallaZa.SQLStudio.Connection.Redshift
{
    /// <summary>
    /// Clone relies on XmlSerializer, which writes the public read/write properties;
    /// ConnectionString is kept out by XmlIgnore.
    /// </summary>
    [Serializable()]
    public class RedShiftConnectionDetails : IConnectionString, INotifyPropertyChanged
    {
        #region Variables
        private string _Title;
        private string _Server;
        private string _Database;
        private string _User;
        private string _Password;
        /// <summary>
        /// Port starts null, so a new instance is not Ready until a port is set or Reset supplies
        /// 5439.
        /// </summary>
        private int? _Port = null;
        private bool _UseUnicode;
        private bool _Ready;
        #endregion

        #region User Editable Properties

        /// <summary>
        /// Title is not part of Ready, so a blank title never blocks building the connection
        /// string.
        /// </summary>
        public override string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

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
                    this.RaisePropertyChanged("Server");
                    this.ChangeReady();
                }
            }
        }

        public string Database
        {
            get
            {
                return _Database;
            }
            set
            {
                if (_Database != value)
                {
                    _Database = value;
                    this.RaisePropertyChanged("Database");
                    this.ChangeReady();
                }
            }
        }

        public string User
        {
            get
            {
                return _User;
            }
            set
            {
                if (_User != value)
                {
                    _User = value;
                    this.RaisePropertyChanged("User");
                    this.ChangeReady();
                }
            }
        }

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
                    this.RaisePropertyChanged("Password");
                    this.ChangeReady();
                }
            }
        }

        public int? Port
        {
            get
            {
                return _Port;
            }
            set
            {
                if (_Port != value)
                {
                    _Port = value;
                    this.RaisePropertyChanged("Port");
                    this.ChangeReady();
                }
            }
        }

        /// <summary>
        /// UseUnicode only sets the UseUnicode flag in the string and does not call ChangeReady.
        /// </summary>
        public bool UseUnicode
        {
            get
            {
                return _UseUnicode;
            }
            set
            {
                if (_UseUnicode != value)
                {
                    _UseUnicode = value;
                    this.RaisePropertyChanged("UseUnicode");
                }
            }
        }
        #endregion

        /// <summary>
        /// Ready is true only when Server, Database, User and Password are all non-empty and Port
        /// has a value; for example, all four filled in but Port null gives false.
        /// </summary>
        public void ChangeReady()
        {
            this.Ready = ((!string.IsNullOrEmpty(this.Server)) && (!string.IsNullOrEmpty(this.Database)) && (!string.IsNullOrEmpty(this.User)) && (!string.IsNullOrEmpty(this.Password)) && (this.Port.HasValue));
        }

        #region Properties

        [XmlIgnore]
        public override string ConnectionString
        {
            get
            {
                return this.ToString(false);
            }
            // Assignments are ignored, so the string is always derived from the separate settings.
            set
            {
                // It's read only, so this needs to be blank.
            }
        }



        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="hidePassword">if set to <c>true</c> hides the password.</param>
        /// <returns>
        /// The connection string.
        /// </returns>
        public string ToString(bool hidePassword)
        {
            // The driver name carries x64 or x86 to match the process bitness, because a process
            // can only load an ODBC driver of its own bitness.
            string platform = Environment.Is64BitProcess ? "x64" : "x86";
            if (hidePassword)
            {
                // Port.Value throws InvalidOperationException when Port is null, so both forms
                // need Port set, as Ready requires; null text settings just become empty text.
                return "Driver={Amazon Redshift (" + platform + ")};Server=" + this.Server + ";Database=" + this.Database + ";UID=" + this.User + ";PWD=*********;Port=" + this.Port.Value.ToString() + ";SSL=true;Sslmode=Require;UseUnicode=" + (this.UseUnicode ? "1" : "0");
            }
            else
            {
                // Example: Server "a", Database "b", User "u", Password "p", Port 5439 and
                // UseUnicode true in a 64-bit process give "Driver={Amazon Redshift
                // (x64)};Server=a;Database=b;UID=u;PWD=p;Port=5439;SSL=true;Sslmode=Require;UseUnicode=1".
                return "Driver={Amazon Redshift (" + platform + ")};Server=" + this.Server + ";Database=" + this.Database + ";UID=" + this.User + ";PWD=" + this.Password + ";Port=" + this.Port.Value.ToString() + ";SSL=true;Sslmode=Require;UseUnicode=" + (this.UseUnicode ? "1" : "0");
            }
        }

        /// <summary>
        /// Gets the connection string with the password hidden.
        /// </summary>
        /// <returns>
        /// The connection string.
        /// </returns>
        public override string ToString()
        {
            // Turning the object into text by default gives the masked form, with the password
            // replaced by asterisks.
            return this.ToString(true);
        }

        [XmlIgnore]
        public override string DisplayName
        {
            get
            {
                return this.ToString(true);
            }
        }

        #endregion

        #region Ready Property

        /// <summary>
        /// ChangeReady sets this, so a direct assignment is overwritten at the next change to a
        /// required setting.
        /// </summary>
        public override bool Ready
        {
            get
            {
                return _Ready;
            }
            set
            {
                if (_Ready != value)
                {
                    _Ready = value;
                    this.RaisePropertyChanged("Ready");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        internal void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Clone

        /// <summary>
        /// The deserialized copy shares no references with this instance, and its PropertyChanged
        /// starts with no subscribers, so listeners here are not carried over.
        /// </summary>
        public RedShiftConnectionDetails Clone()
        {
            MemoryStream ms = new MemoryStream();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RedShiftConnectionDetails));
            xmlSerializer.Serialize(ms, this);
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            RedShiftConnectionDetails clone = (RedShiftConnectionDetails)xmlSerializer.Deserialize(ms);
            // The copy starts without a title; this leaves its Ready value untouched.
            clone.Title = null;
            return clone;
        }
        #endregion

        /// <summary>
        /// The text settings are cleared and Title is left as it is; with Server and the others
        /// empty, ChangeReady reports not ready.
        /// </summary>
        public override void Reset()
        {
            this.Server = null;
            this.Database = null;
            this.Password = null;
            this.User = null;
            this.Port = 5439;
            this.UseUnicode = true;
        }
    }
}
