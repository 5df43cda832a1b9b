// Stand-in for the Force.com toolkit's Salesforce.Force.ForceClient. The org is a local PostgreSQL
// database named by the setting VALLAZA_SFDC_PG (an Npgsql connection string): each table of its
// current schema is an object with a text "Id" key, describe comes from the catalog (foreign keys are
// reference fields, enum columns are picklists), and the SOQL the project sends runs as SQL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using Salesforce.Common;
using Salesforce.Common.Models.Json;

namespace Salesforce.Force
{
    public class ForceClient
    {
        const int BatchSize = 2000;
        static readonly ConcurrentDictionary<string, List<JObject>> locators = new ConcurrentDictionary<string, List<JObject>>();
        readonly Dictionary<string, SObject> described = new Dictionary<string, SObject>(StringComparer.OrdinalIgnoreCase);
        readonly string apiVersion;

        /// <summary>
        /// The instance URL and access token are ignored: every call goes to the PostgreSQL
        /// database named by VALLAZA_SFDC_PG, not over HTTP to an org.
        /// </summary>
        public ForceClient(string instanceUrl, string accessToken, string apiVersion)
        {
            this.apiVersion = apiVersion;
        }

        static string ConnectionString => Environment.GetEnvironmentVariable("VALLAZA_SFDC_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=vallaza_sfdc";

        /// <summary>
        /// A PostgreSQL error becomes a ForceException with the fixed code the caller passes, not
        /// the code the service would return for that error.
        /// </summary>
        Task<T> Run<T>(string error, Func<NpgsqlConnection, T> work) => Task.Run(() =>
        {
            try
            {
                using (var conn = new NpgsqlConnection(ConnectionString))
                {
                    conn.Open();
                    return work(conn);
                }
            }
            catch (PostgresException ex) { throw new ForceException(error, ex.MessageText); }
        });

        public Task<DescribeGlobalResult<T>> GetObjectsAsync<T>() => Run("UNKNOWN_EXCEPTION", conn =>
        {
            var list = new List<T>();
            using (var cmd = new NpgsqlCommand("SELECT relname FROM pg_class WHERE relnamespace = to_regnamespace(current_schema())::oid AND relkind = 'r' ORDER BY relname", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    list.Add(new JObject { ["name"] = r.GetString(0), ["label"] = r.GetString(0) }.ToObject<T>());
            return new DescribeGlobalResult<T> { SObjects = list };
        });

        public Task<T> DescribeAsync<T>(string objectName) => Run("NOT_FOUND", conn =>
        {
            var o = Describe(conn, objectName);
            // Labels repeat the names, and only name, label, type, relationshipName and
            // picklistValues are filled, far fewer properties than the service describes.
            return new JObject { ["name"] = o.Name, ["label"] = o.Name, ["fields"] = new JArray(o.Fields.Select(f => new JObject { ["name"] = f.Name, ["label"] = f.Name, ["type"] = f.Type,
                ["relationshipName"] = f.RelationshipName, ["picklistValues"] = new JArray((f.Picklist ?? new string[0]).Select(v => new JObject { ["label"] = v, ["value"] = v })) })) }.ToObject<T>();
        });

        public Task<QueryResult<T>> QueryAsync<T>(string query) => Run("MALFORMED_QUERY", conn =>
        {
            var cmd = new NpgsqlCommand { Connection = conn };
            var soql = new Soql(query, name => Describe(conn, name), cmd.Parameters);
            cmd.CommandText = soql.Sql;
            var all = new List<JObject>();
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var rec = new JObject { ["attributes"] = new JObject { ["type"] = soql.Object } };
                    for (int c = 0; c < soql.Keys.Count; c++)
                    {
                        var (rel, key) = soql.Keys[c];
                        var v = r.IsDBNull(c) ? JValue.CreateNull() : r.GetValue(c) is DateTime d ? (r.GetDataTypeName(c) == "date" ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+0000'")) : JToken.FromObject(r.GetValue(c));
                        if (rel == null) rec[key] = v;
                        else if (key == null) rec[rel] = v.Type == JTokenType.Null ? v : new JObject();
                        else if (rec[rel] is JObject related) related[key] = v;
                    }
                    all.Add(rec);
                }
            return Page<T>(all);
        });

        public Task<QueryResult<T>> QueryContinuationAsync<T>(string nextRecordsUrl) => Task.Run(() =>
            locators.TryRemove(nextRecordsUrl.Substring(nextRecordsUrl.LastIndexOf('/') + 1), out var rest) ? Page<T>(rest) : throw new ForceException("INVALID_QUERY_LOCATOR", "invalid query locator"));

        QueryResult<T> Page<T>(List<JObject> all)
        {
            var page = new QueryResult<T> { Records = all.Take(BatchSize).Select(x => x.ToObject<T>()).ToList(), Done = all.Count <= BatchSize };
            if (!page.Done)
            {
                var locator = Guid.NewGuid().ToString("N");
                locators[locator] = all.Skip(BatchSize).ToList();
                page.NextRecordsUrl = $"/services/data/{apiVersion}/query/{locator}";
            }
            return page;
        }

        public Task<SuccessResponse> CreateAsync(string objectName, object record) => Run("INVALID_FIELD", conn =>
        {
            // Ids are 18 hex characters of a new Guid, without the key prefix and checksum of a
            // service id.
            var id = Guid.NewGuid().ToString("N").Substring(0, 18);
            Write(conn, objectName, id, record, true);
            return new SuccessResponse { Id = id, Success = true, Errors = new object[0] };
        });

        public Task<SuccessResponse> UpdateAsync(string objectName, string recordId, object record) => Run("INVALID_FIELD", conn =>
        {
            if (Write(conn, objectName, recordId, record, false) == 0) throw new ForceException("NOT_FOUND", "The requested resource does not exist");
            return new SuccessResponse { Id = recordId, Success = true, Errors = new object[0] };
        });

        /// <summary>
        /// The row is removed outright, not moved to a recycle bin as the service does.
        /// </summary>
        public Task<bool> DeleteAsync(string objectName, string recordId) => Run("INVALID_FIELD", conn =>
        {
            var cmd = new NpgsqlCommand($"DELETE FROM \"{Describe(conn, objectName).Name}\" WHERE \"Id\" = @id", conn);
            cmd.Parameters.AddWithValue("id", recordId);
            if (cmd.ExecuteNonQuery() == 0) throw new ForceException("NOT_FOUND", "The requested resource does not exist");
            return true;
        });

        /// <summary>
        /// The record goes through JSON as the toolkit sends it; its values reach PostgreSQL as
        /// untyped text, which the server converts to each column's type.
        /// </summary>
        int Write(NpgsqlConnection conn, string objectName, string id, object record, bool insert)
        {
            var o = Describe(conn, objectName);
            var body = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(record, new JsonSerializerSettings { DateFormatString = "s" }), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            var cmd = new NpgsqlCommand { Connection = conn };
            var names = new List<string>();
            foreach (var p in body.Properties())
            {
                names.Add($"\"{o.Field(p.Name).Name}\"");
                cmd.Parameters.Add(new NpgsqlParameter("p" + cmd.Parameters.Count, NpgsqlDbType.Unknown) { Value = p.Value.Type == JTokenType.Null ? DBNull.Value : (object)(p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)) });
            }
            cmd.Parameters.AddWithValue("id", id);
            cmd.CommandText = insert
                ? $"INSERT INTO \"{o.Name}\" (\"Id\"{string.Concat(names.Select(n => ", " + n))}) VALUES (@id{string.Concat(names.Select((n, k) => ", @p" + k))})"
                : $"UPDATE \"{o.Name}\" SET \"Id\" = @id{string.Concat(names.Select((n, k) => $", {n} = @p{k}"))} WHERE \"Id\" = @id";
            return cmd.ExecuteNonQuery();
        }

        const string DescribeSql = @"SELECT c.relname, a.attname, t.typname,
  (SELECT array_agg(e.enumlabel::text ORDER BY e.enumsortorder) FROM pg_enum e WHERE e.enumtypid = t.oid),
  (SELECT f.relname FROM pg_constraint k JOIN pg_class f ON f.oid = k.confrelid WHERE k.contype = 'f' AND k.conrelid = c.oid AND k.conkey = ARRAY[a.attnum] LIMIT 1)
FROM pg_class c JOIN pg_attribute a ON a.attrelid = c.oid JOIN pg_type t ON t.oid = a.atttypid
WHERE c.relnamespace = to_regnamespace(current_schema())::oid AND c.relkind = 'r' AND lower(c.relname) = lower(@name) AND a.attnum > 0 AND NOT a.attisdropped
ORDER BY a.attnum";

        SObject Describe(NpgsqlConnection conn, string name)
        {
            // Describes are cached for the life of this client, so tables or columns changed later
            // are not seen, whereas the toolkit asks the service for each describe.
            if (described.TryGetValue(name, out var known)) return known;
            var o = new SObject();
            using (var cmd = new NpgsqlCommand(DescribeSql, conn))
            {
                cmd.Parameters.AddWithValue("name", name);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        o.Name = r.GetString(0);
                        var f = new SField { Name = r.GetString(1), Picklist = r.IsDBNull(3) ? null : (string[])r[3], ReferenceTo = r.IsDBNull(4) ? null : r.GetString(4) };
                        var t = r.GetString(2);
                        f.Type = f.Name.Equals("Id", StringComparison.OrdinalIgnoreCase) ? "id" : f.ReferenceTo != null ? "reference" : f.Picklist != null ? "picklist"
                            : t.StartsWith("int") ? "int" : t == "numeric" || t.StartsWith("float") ? "double" : t == "bool" ? "boolean" : t.StartsWith("timestamp") ? "datetime"
                            : t == "date" ? "date" : t == "text" || t == "varchar" || t == "bpchar" ? "string" : "anyType";
                        if (f.ReferenceTo != null)
                            f.RelationshipName = f.Name.EndsWith("__c") ? f.Name.Substring(0, f.Name.Length - 1) + "r" : f.Name.EndsWith("Id") && f.Name.Length > 2 ? f.Name.Substring(0, f.Name.Length - 2) : f.Name;
                        o.Fields.Add(f);
                    }
            }
            if (o.Name == null) throw new ForceException("NOT_FOUND", $"sObject type '{name}' is not supported.");
            return described[name] = o;
        }
    }

    class SField
    {
        public string Name, Type, RelationshipName, ReferenceTo;
        public string[] Picklist;
    }

    class SObject
    {
        public string Name;
        public List<SField> Fields = new List<SField>();

        public SField Field(string name) => Fields.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ForceException("INVALID_FIELD", $"No such column '{name}' on entity '{Name}'.");
    }
}
