using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using Oracle.ManagedDataAccess.Client;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Oracle.MetadataItems.Expandos;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.Oracle
{
    [XmlInclude(typeof(OracleConnectionDetails))]
    public class OracleConnector : DbConnector, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name => "Oracle";

        /// <summary>
        /// Title fallback order: explicit Title, then the "data source" part, then the connector name.
        /// </summary>
        [XmlIgnore]
        public override string ApplicationTitle
        {
            get
            {
                var details = IConnectionString as OracleConnectionDetails;
                return details.Title ?? details.Parts.Find("data source") ?? Name;
            }
        }

        public OracleConnector()
        {
            IConnectionString = new OracleConnectionDetails();
        }

        public override Stream SyntaxHighlightingConfiguration => Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.Oracle.sql.xshd");

        protected override DbConnection CreateConnection(IDocumentExecutionContext docContext)
        {
            return new OracleConnection(IConnectionString.ConnectionString);
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as OracleConnectionDetails);
        }

        /// <summary>
        /// The root is one database node grouped by schema; every other node expands through its own
        /// expando source.
        /// </summary>
        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            if (parent == null)
                return new List<IMetadataItem> { new Database(ApplicationTitle, IConnectionString, true, s => "\"" + s + "\"", true, null, new DatabaseExpandoSource()) };
            if (parent is IMetadataExpando item)
                return await item.Expand();
            return new List<IMetadataItem>();
        }

        public bool Schemed => true;

        // Every column of every table and view the user can see, loaded once on the first request.
        private DataTable columns;

        /// <summary>
        /// Tables (and views) come as ("OWNER.NAME", NAME); columns as (COLUMN_NAME, DATA_TYPE) for a
        /// table named as typed: name or owner.name, quoted or not, matched ignoring case.
        /// </summary>
        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            if (columns == null)
                using (var connection = new OracleConnection(IConnectionString.ConnectionString))
                    columns = await new MetadataExecutionHelper().Execute("SELECT OWNER, TABLE_NAME, COLUMN_NAME, DATA_TYPE FROM ALL_TAB_COLUMNS ORDER BY OWNER, TABLE_NAME, COLUMN_ID", connection);
            var rows = columns.Rows.Cast<DataRow>();
            bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            if (type == IntellisenseRequest.Table || type == IntellisenseRequest.View || type == IntellisenseRequest.TableOrView)
                return rows.Select(r => Tuple.Create(r.Field<string>("OWNER") + "." + r.Field<string>("TABLE_NAME"), r.Field<string>("TABLE_NAME")))
                    .Distinct().Where(t => t.Item1.IndexOf(prefilter ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (type == IntellisenseRequest.Column)
            {
                var names = (prefilter ?? "").Replace("\"", "").Split('.');
                var owner = names.Length > 1 ? names[names.Length - 2] : null;
                return rows.Where(r => Same(r.Field<string>("TABLE_NAME"), names.Last()) && (owner == null || Same(r.Field<string>("OWNER"), owner)))
                    .Select(r => Tuple.Create(r.Field<string>("COLUMN_NAME"), r.Field<string>("DATA_TYPE"))).ToList();
            }
            return new List<Tuple<string, string>>();
        }
    }
}
