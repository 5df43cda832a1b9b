/*
 * Stores the fields of a MySQL connection, notifies bindings of every change and renders the
 * fields as a connection string with or without the password. All setters share the generic Set,
 * which notifies and then recomputes Ready from Server and User. The constructor flag decides
 * whether Reset fills in defaults.
 */
using MySql.Data.MySqlClient;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VallaZa.SQLStudio.Connection.MySQL
{
    /// <summary>
    /// Server, port, user, password and default database of a MySQL connection. Ready once Server
    /// and User are filled in; the password may be empty.
    /// </summary>
    public class MySQLConnectionDetails : IConnectionString, INotifyPropertyChanged
    {
        private string _Title, _Server, _User, _Password, _Database;
        private uint _Port;
        private bool _Ready;

        public MySQLConnectionDetails() { }

        public MySQLConnectionDetails(bool DefaultOptions)
        {
            // Without the flag, or through the parameterless constructor, Port stays 0 and every
            // string stays null.
            if (DefaultOptions) Reset();
        }

        public override string Title { get { return _Title; } set { Set(ref _Title, value); } }
        public string Server { get { return _Server; } set { Set(ref _Server, value); } }
        public uint Port { get { return _Port; } set { Set(ref _Port, value); } }
        public string User { get { return _User; } set { Set(ref _User, value); } }
        public string Password { get { return _Password; } set { Set(ref _Password, value); } }
        public string Database { get { return _Database; } set { Set(ref _Database, value); } }

        public override bool Ready { get { return _Ready; } set { Set(ref _Ready, value); } }

        public string ToString(bool hidepassword)
        {
            // Null fields become empty strings before going into MySqlConnectionStringBuilder,
            // which does the key=value formatting and quoting.
            var b = new MySqlConnectionStringBuilder { Server = Server ?? "", Port = Port, UserID = User ?? "", Database = Database ?? "" };
            if (!hidepassword) b.Password = Password ?? "";
            return b.ConnectionString;
        }

        /// <summary>
        /// Plain ToString and DisplayName hide the password; only ConnectionString includes it.
        /// </summary>
        public override string ToString() { return ToString(true); }

        [XmlIgnore]
        public override string ConnectionString { get { return ToString(false); } set { } }

        [XmlIgnore]
        public override string DisplayName { get { return ToString(true); } }

        /// <summary>
        /// Clears everything but the Title and sets the default port 3306.
        /// </summary>
        public override void Reset()
        {
            Server = User = Password = Database = null;
            Port = 3306;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Skipped when Ready itself is set, so an explicit Ready value stands until the next
            // field change. E.g. setting Server while User is still null leaves Ready false, and
            // filling User then turns it true.
            if (name != nameof(Ready)) Ready = !string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(User);
        }
    }
}
