/*
 * Loads a saved CRM connection into a bound connection-string model and then keeps the saved
 * name/value parts in step with that model. The constructor makes the model the DataContext and
 * copies any saved parts into it. It then subscribes to the model's property changes. Each change,
 * and each confirmed Build dialog, regenerates an organization connection string, parses it with
 * DbConnectionStringBuilder and rewrites details.Parts. In the rewritten parts, the password entry
 * is flagged for encryption. The string helpers below cover quoting and the case-insensitive name
 * matching used here.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.MSCRM
{
    /// <summary>
    /// Interaction logic for ConnectionForm.xaml
    /// </summary>
    public partial class ConnectionForm : UserControl
    {
        private MSCRMConnectionDetails details;

        public ConnectionForm(MSCRMConnectionDetails details, VallaZa.Wpf.Crm2011.ConnectionString conn)
        {
            this.InitializeComponent();
            this.details = details;
            this.DataContext = conn;

            // Saved parts are applied only when some exist, and then tab 1 is selected. Matching
            // uses Is, so "url" also fills Url, and names that match none of the listed keys are
            // ignored.
            if (details.Parts.Count > 0)
            {
                conn.SelectedTab = 1;
                foreach (var part in details.Parts)
                {
                    if (part.Name.Is("Url"))
                        conn.Url = part.Value;
                    else if (part.Name.Is("Service Uri"))
                        conn.OrganizationServiceUrl = part.Value;
                    else if (part.Name.Is("CallerID"))
                        conn.CallerID = part.Value;
                    else if (part.Name.Is("Username"))
                        conn.Username = part.Value;
                    else if (part.Name.Is("Domain"))
                        conn.Domain = part.Value;
                    else if (part.Name.Is("Password"))
                        conn.Password = part.Value;
                    else if (part.Name.Is("DeviceId"))
                        conn.DeviceId = part.Value;
                    else if (part.Name.Is("DevicePassword"))
                        conn.DevicePassword = part.Value;
                    else if (part.Name.Is("Home Realm Uri"))
                        conn.HomeRealmUri = part.Value;
                    else if (part.Name.Is("Organization"))
                        conn.Organization = part.Value;
                }
            }

            // Subscribing after the copy loop keeps any PropertyChanged raised by those
            // assignments from clearing details.Parts while the loop is still enumerating it.
            conn.PropertyChanged += this.Conn_PropertyChanged;
        }

        /// <summary>
        /// Parts are rebuilt from scratch from the model's current organization connection string.
        /// Each parsed key becomes one part, and Encrypted is true only for a key equal to
        /// "password" in any case. A null value yields a part whose Value is left unset.
        /// </summary>
        void Conn_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var conStrCrm = (this.DataContext as VallaZa.Wpf.Crm2011.ConnectionString).GetOrganizationCrmConnectionString();

            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = conStrCrm;

            // Clearing first means keys that no longer appear in the regenerated string do not
            // survive from the previous set.
            details.Parts.Clear();

            foreach (System.Collections.Generic.KeyValuePair<string, object> item in builder)
            {
                if (item.Value != null)
                    details.Parts.Add(new ConnectionStringPart { Name = item.Key, Value = item.Value.ToString(), Encrypted = string.Equals(item.Key, "password", StringComparison.CurrentCultureIgnoreCase) });
                else
                    details.Parts.Add(new ConnectionStringPart { Name = item.Key, Encrypted = string.Equals(item.Key, "password", StringComparison.CurrentCultureIgnoreCase) });
            }
        }

        private void btnBuild_Click(object sender, RoutedEventArgs e)
        {
            var builder = new VallaZa.Wpf.Crm2011.ConnectionStringBuilder();
            builder.Owner = Window.GetWindow(this);
            // ShowDialog returns a nullable bool, so only an explicit true rewrites the parts.
            // Cancelling or closing the dialog leaves details.Parts as it was.
            if (builder.ShowDialog() == true)
            {
                var builder2 = new DbConnectionStringBuilder();
                builder2.ConnectionString = builder.ConnectionString.GetOrganizationCrmConnectionString();

                details.Parts.Clear();

                foreach (System.Collections.Generic.KeyValuePair<string, object> item in builder2)
                {
                    if (item.Value != null)
                        details.Parts.Add(new ConnectionStringPart { Name = item.Key, Value = item.Value.ToString(), Encrypted = string.Equals(item.Key, "password", StringComparison.CurrentCultureIgnoreCase) });
                    else
                        details.Parts.Add(new ConnectionStringPart { Name = item.Key, Encrypted = string.Equals(item.Key, "password", StringComparison.CurrentCultureIgnoreCase) });
                }
            }
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// The String, Date and Guid variable types count as quoted; every other type does not.
        /// </summary>
        public static bool ShouldHaveQuotes(this VallaZa.SQLStudio.VariableType value)
        {
            return value == VallaZa.SQLStudio.VariableType.String || value == VallaZa.SQLStudio.VariableType.Date || value == VallaZa.SQLStudio.VariableType.Guid;
        }

        /// <summary>
        /// "'abc'" gives true, while "abc", null and "" give false; the check looks only at the
        /// first and last characters.
        /// </summary>
        public static bool IsQuoted(this string str)
        {
            if (!str.IsNullOrEmpty() && str[0] == '\'' && str[str.Length - 1] == '\'')
                return true;
            else
                return false;
        }

        /// <summary>
        /// This drops the first and last characters, so "'abc'" becomes "abc". Null or empty input
        /// is returned as is.
        /// </summary>
        public static string RemoveQuotes(this string str)
        {
            if (!str.IsNullOrEmpty())
                return str.Substring(1, str.Length - 2);
            else
                return str;
        }

        /// <summary>
        /// "abc" becomes "'abc'", while null or empty input comes back unchanged rather than as
        /// "''".
        /// </summary>
        public static string AddQuotes(this string str)
        {
            if (!string.IsNullOrEmpty(str))
                return string.Format("'{0}'", str);
            else
                return str;
        }

        /// <summary>
        /// This returns true on the first candidate that matches under the invariant culture,
        /// ignoring case. It returns false when no candidates are passed.
        /// </summary>
        public static bool Is(this string str, params string[] any)
        {
            foreach (var item in any)
            {
                if (string.Equals(str, item, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }
    }
}
