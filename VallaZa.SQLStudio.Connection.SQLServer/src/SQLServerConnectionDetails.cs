/*
 * Holds SQL Server connection settings and builds connection strings from them with
 * SqlConnectionStringBuilder. Each setter raises PropertyChanged only on a real change.
 * RaisePropertyChanged then recomputes Ready for any property except Ready and Title.
 * ConnectionString includes the password, while DisplayName builds the same string without it, so
 * the shown text never carries the password. Both are derived and kept out of XML serialization.
 */
using System.ComponentModel;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace VallaZa.SQLStudio.Connection.SQLServer
{
    /// <summary>
    /// A SQL Server connection: server, database, and a user and password or integrated security.
    /// </summary>
    public class SQLServerConnectionDetails : IConnectionString, INotifyPropertyChanged
    {
        private string _Title, _Server, _Database, _User, _Password;
        private bool _IntegratedSecurity, _Ready;

        public override string Title { get { return _Title; } set { if (_Title != value) { _Title = value; RaisePropertyChanged("Title"); } } }
        public string Server { get { return _Server; } set { if (_Server != value) { _Server = value; RaisePropertyChanged("Server"); } } }
        public string Database { get { return _Database; } set { if (_Database != value) { _Database = value; RaisePropertyChanged("Database"); } } }
        public string User { get { return _User; } set { if (_User != value) { _User = value; RaisePropertyChanged("User"); } } }
        public string Password { get { return _Password; } set { if (_Password != value) { _Password = value; RaisePropertyChanged("Password"); } } }
        public bool IntegratedSecurity { get { return _IntegratedSecurity; } set { if (_IntegratedSecurity != value) { _IntegratedSecurity = value; RaisePropertyChanged("IntegratedSecurity"); } } }

        /// <summary>
        /// Ready once a server is given, and a user unless integrated security is used.
        /// </summary>
        public override bool Ready { get { return _Ready; } set { if (_Ready != value) { _Ready = value; RaisePropertyChanged("Ready"); } } }

        private SqlConnectionStringBuilder Builder(bool withPassword)
        {
            // A null server is written as empty text.
            var builder = new SqlConnectionStringBuilder { DataSource = Server ?? "", IntegratedSecurity = IntegratedSecurity };
            if (!string.IsNullOrEmpty(Database)) builder.InitialCatalog = Database;
            // With integrated security, neither user nor password is written. When withPassword is
            // false, only the password is left out, so the result is ConnectionString minus its
            // Password part.
            if (!IntegratedSecurity) { builder.UserID = User ?? ""; if (withPassword) builder.Password = Password ?? ""; }
            return builder;
        }

        [XmlIgnore]
        public override string ConnectionString { get { return Builder(true).ConnectionString; } set { } }

        [XmlIgnore]
        public override string DisplayName => Builder(false).ConnectionString;

        public override void Reset()
        {
            Title = Server = Database = User = Password = null;
            // Each assignment above goes through RaisePropertyChanged, so Ready is false again
            // once Server is null.
            IntegratedSecurity = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Ready is excluded because its own setter calls this method, and Title plays no part
            // in readiness.
            if (name != "Ready" && name != "Title")
                Ready = !string.IsNullOrEmpty(Server) && (IntegratedSecurity || !string.IsNullOrEmpty(User));
        }
    }
}
