// Part of the Force.com toolkit stand-in (see ForceClient.cs): turns the SOQL the project sends into
// PostgreSQL. Names get the catalog's spelling and quotes, relationship paths (Owner.Name) become
// LEFT JOINs, string and date literals become parameters, "= NULL" becomes "IS NULL", and semi-joins
// (Id IN (SELECT … FROM …)) become sub-selects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Salesforce.Force
{
    class Soql
    {
        static readonly Regex Lexer = new Regex(@"'(?:\\.|[^'\\])*'|\d{4}-\d\d-\d\d(?:T[\d:.]+(?:Z|[+-][\d:]+))?|[A-Za-z_][\w.]*|-?\d+(?:\.\d+)?|!=|<>|<=|>=|\S");
        static readonly string[] Keywords = { "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "LIKE", "NULL", "TRUE", "FALSE", "ORDER", "BY", "ASC", "DESC", "NULLS", "FIRST", "LAST", "LIMIT", "OFFSET" };
        readonly List<string> t;
        readonly Func<string, SObject> describe;
        readonly NpgsqlParameterCollection ps;
        int i;

        public string Sql, Object;
        /// <summary>Per column: the relationship it belongs to (null: the object itself) and its field (null: the related Id, telling a missing relation).</summary>
        public List<(string Rel, string Key)> Keys = new List<(string, string)>();

        public Soql(string soql, Func<string, SObject> describe, NpgsqlParameterCollection ps)
        {
            t = Lexer.Matches(soql).Cast<Match>().Select(m => m.Value).ToList();
            this.describe = describe;
            this.ps = ps;
            Sql = Query(Keys, out Object);
            if (i < t.Count) throw Error(t[i]);
        }

        Exception Error(string near) => new Salesforce.Common.ForceException("MALFORMED_QUERY", "unexpected token: " + near);

        string Query(List<(string Rel, string Key)> keys, out string name)
        {
            if (i >= t.Count || !t[i].Equals("SELECT", StringComparison.OrdinalIgnoreCase)) throw Error(i < t.Count ? t[i] : "end");
            i++;
            var fields = new List<string>();
            for (; i < t.Count && !t[i].Equals("FROM", StringComparison.OrdinalIgnoreCase); i++)
                if (t[i] != ",") fields.Add(t[i]);
            if (++i >= t.Count) throw Error("FROM");
            var o = describe(t[i++]);
            name = o.Name;
            var joins = new List<string>();
            var cols = new List<string>();
            foreach (var f in fields)
            {
                var sql = Field(o, f, joins, out var rel, out var key);
                if (rel != null && !keys.Contains((rel, null))) { cols.Add($"\"{rel}\".\"Id\""); keys.Add((rel, null)); }
                cols.Add(sql);
                keys.Add((rel, key));
            }
            var rest = new List<string>();
            for (int depth = 0; i < t.Count && !(t[i] == ")" && depth == 0); )
            {
                var x = t[i++];
                if (x == "(" && i < t.Count && t[i].Equals("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    x = "(" + Query(new List<(string, string)>(), out _) + ")";
                    if (i++ >= t.Count) throw Error(")");
                }
                else if (x == "(") depth++;
                else if (x == ")") depth--;
                else if (x[0] == '\'') x = Param(Regex.Replace(x.Substring(1, x.Length - 2), @"\\(.)", m => "_%".Contains(m.Groups[1].Value) ? m.Value : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value));
                else if (char.IsDigit(x[0]) && x.Contains("-")) x = Param(x);
                else if (x.Equals("NULL", StringComparison.OrdinalIgnoreCase) && rest.Count > 0 && (rest[rest.Count - 1] == "=" || rest[rest.Count - 1] == "!=" || rest[rest.Count - 1] == "<>"))
                    rest[rest.Count - 1] = rest[rest.Count - 1] == "=" ? "IS" : "IS NOT";
                else if ((char.IsLetter(x[0]) || x[0] == '_') && !Keywords.Contains(x.ToUpperInvariant())) x = Field(o, x, joins, out _, out _);
                rest.Add(x);
            }
            return $"SELECT {string.Join(", ", cols)} FROM \"{o.Name}\"{string.Concat(joins)} {string.Join(" ", rest)}";
        }

        /// <summary>A field of the object, or Relationship.Field through a LEFT JOIN named after the relationship.</summary>
        string Field(SObject o, string path, List<string> joins, out string rel, out string key)
        {
            var parts = path.Split('.').ToList();
            if (parts.Count > 1 && parts[0].Equals(o.Name, StringComparison.OrdinalIgnoreCase)) parts.RemoveAt(0);
            rel = null;
            if (parts.Count == 1)
                return $"\"{o.Name}\".\"{key = o.Field(parts[0]).Name}\"";
            // Only one relationship step is matched here (parts.Count == 2), so a path such as
            // Account.Owner.Name throws INVALID_FIELD in this stub, unlike Salesforce SOQL, which
            // follows child-to-parent relationships up to five levels deep.
            var r = o.Fields.FirstOrDefault(g => parts.Count == 2 && parts[0].Equals(g.RelationshipName, StringComparison.OrdinalIgnoreCase))
                ?? throw new Salesforce.Common.ForceException("INVALID_FIELD", $"Didn't understand relationship '{path}' of '{o.Name}'.");
            var target = describe(r.ReferenceTo);
            rel = r.RelationshipName;
            var join = $" LEFT JOIN \"{target.Name}\" AS \"{rel}\" ON \"{rel}\".\"Id\" = \"{o.Name}\".\"{r.Name}\"";
            if (!joins.Contains(join)) joins.Add(join);
            return $"\"{rel}\".\"{key = target.Field(parts[1]).Name}\"";
        }

        string Param(string value)
        {
            ps.Add(new NpgsqlParameter("p" + ps.Count, NpgsqlDbType.Unknown) { Value = value });
            return "@p" + (ps.Count - 1);
        }
    }
}
