/*
 * Holds one entry of the recent connections list: a ConnectionString, a display name and a
 * favorite flag. Each raises PropertyChanged only when its value actually changes, so bound views
 * refresh. RecentConnectionList stores arrays of these with XmlSerializer, which needs the
 * parameterless constructor.
 */
using System.ComponentModel;

namespace VallaZa.Wpf.Common
{
    using VallaZa.Wpf.Crm2011;

    public class RecentConnection : INotifyPropertyChanged
    {
        #region Fields

        private ConnectionString _connection;
        private string _Name;
        private bool _Favorite;

        #endregion Fields

        #region Constructors

        public RecentConnection() { }

        /// <summary>
        /// The display name defaults to the connection's OrganizationFriendlyName.
        /// </summary>
        public RecentConnection(ConnectionString connection)
        {
            this.connection = connection;
            this.Name = connection.OrganizationFriendlyName;
        }

        public RecentConnection(string name, ConnectionString connection)
        {
            this.connection = connection;
            this.Name = name;
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The lower-case name is both the name raised in PropertyChanged and, through
        /// XmlSerializer, the element name in saved files. Renaming it changes both and stops older
        /// files from filling this property.
        /// </summary>
        public ConnectionString connection
        {
            get
            {
                return this._connection;
            }
            set
            {
                if (this._connection != value)
                {
                    this._connection = value;
                    this.RaisePropertyChanged("connection");
                }
            }
        }

        public string Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public bool Favorite
        {
            get
            {
                return this._Favorite;
            }

            set
            {
                if (_Favorite != value)
                {
                    _Favorite = value;
                    RaisePropertyChanged("Favorite");
                }
            }
        }

        #endregion Properties
    }
}
