/*
 * Builds a "Script All" action that turns the Redshift system catalogs into a CREATE TABLE script
 * for every ordinary table, plus ALTER TABLE statements for foreign keys. ScriptTables runs one
 * large UNION query over ODBC, using the connection string of the database given to the
 * constructor. Each row of the query is one ddl fragment, and the fragments are joined line by
 * line into the returned text. The database and the optional schema filter are fixed when the
 * object is built and read again on every run of the action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    /// <summary>
    /// Exposes the scripting action through IMetadataActionSource, so the tree's folder node can
    /// offer it.
    /// </summary>
    public class TableFolderActions : IMetadataActionSource
    {
        #region Class Methods

        private Database database;
        /// <summary>
        /// A null filter scripts every schema except pg_catalog and information_schema; any other
        /// value keeps only the schema whose stripped name equals it.
        /// </summary>
        private string SchemaFilter;
        public TableFolderActions(Database database, string SchemaFilter = null)
        {
            this.database = database;
            this.SchemaFilter = SchemaFilter;
        }
        /// <summary>
        /// The returned list holds a single entry, "Script All", whose callback is ScriptTables. A
        /// new list is built on each call.
        /// </summary>
        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            List<MetadataAction> list = new List<MetadataAction>
            {
                new MetadataAction("Script All", ScriptTables),
            };

            return list;
        }

        /// <summary>
        /// Each inner SELECT emits rows of table_id, schema, table, seq and ddl for every table
        /// with relkind 'r'. UNION, not UNION ALL, drops duplicate rows. The "\t)" sort key closing
        /// row is produced once per sort key column, so a table with three sort key columns yields
        /// three identical rows, and UNION collapses them into one. The sort key opening row uses
        /// min(attsortkeyord): a negative minimum gives "INTERLEAVED SORTKEY (", otherwise "
        /// SORTKEY (". Column lines start with a comma only when attnum &gt; 1, and constraint
        /// lines always start with "\t,", so the list inside the parentheses reads as one
        /// comma-separated list. Foreign keys are left out of the constraint list and are emitted
        /// as separate ALTER TABLE rows.
        /// </summary>
        private async Task<string> ScriptTables()
        {
            // A DataSet holds its rows in memory, so it can be read after the using block below
            // has closed the connection.
            DataSet ds = new DataSet();
            // Each script piece is one row keyed by seq; the final sort on schemaname, tablename,
            // seq rebuilds each statement. It sorts on the names as they were before their
            // 'zzzzzzzz' prefix, which puts the foreign keys after every table, is stripped.
            // Order within a table: 0 drop comment, 1 backup warning,
            // 2 CREATE, 5 "(", 100000000+attnum columns (attnum 3 gives 100000003),
            // 200000000+constraint oid, 299999999 ")", 300000000 BACKUP NO, 300000001 DISTSTYLE,
            // 400000000+attnum DISTKEY, 499999999 sort key opening, 500000000+sort position,
            // 599999999 "\t)", 600000000 ";", then 700000000+oid foreign keys.
            string sql = $@"
select schemaname, tablename, seq, ddl
from
(

SELECT
 table_id
 ,schemaname AS sortschema
 ,tablename AS sorttable
 ,REGEXP_REPLACE (schemaname, '^zzzzzzzz', '') AS schemaname
 ,REGEXP_REPLACE (tablename, '^zzzzzzzz', '') AS tablename
 ,seq
 ,ddl
FROM
 (
 SELECT
  table_id
  ,schemaname
  ,tablename
  ,seq
  ,ddl
 FROM
  (
  --DROP TABLE
  SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,0 AS seq
   ,'--DROP TABLE ' + QUOTE_IDENT(n.nspname) + '.' + QUOTE_IDENT(c.relname) + ';' AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r'
  --CREATE TABLE
  UNION SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,2 AS seq
   ,'CREATE TABLE IF NOT EXISTS ' + QUOTE_IDENT(n.nspname) + '.' + QUOTE_IDENT(c.relname) + '' AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r'
  --OPEN PAREN COLUMN LIST
  UNION SELECT c.oid::bigint as table_id,n.nspname AS schemaname, c.relname AS tablename, 5 AS seq, '(' AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r'
  --COLUMN LIST
  UNION SELECT
   table_id
   ,schemaname
   ,tablename
   ,seq
   ,'\t' + col_delim + col_name + ' ' + col_datatype + ' ' + col_nullable + ' ' + col_default + ' ' + col_encoding AS ddl
  FROM
   (
   SELECT
    c.oid::bigint as table_id
   ,n.nspname AS schemaname
    ,c.relname AS tablename
    ,100000000 + a.attnum AS seq
    ,CASE WHEN a.attnum > 1 THEN ',' ELSE '' END AS col_delim
    ,QUOTE_IDENT(a.attname) AS col_name
    ,CASE WHEN STRPOS(UPPER(format_type(a.atttypid, a.atttypmod)), 'CHARACTER VARYING') > 0
      THEN REPLACE(UPPER(format_type(a.atttypid, a.atttypmod)), 'CHARACTER VARYING', 'VARCHAR')
     WHEN STRPOS(UPPER(format_type(a.atttypid, a.atttypmod)), 'CHARACTER') > 0
      THEN REPLACE(UPPER(format_type(a.atttypid, a.atttypmod)), 'CHARACTER', 'CHAR')
     ELSE UPPER(format_type(a.atttypid, a.atttypmod))
     END AS col_datatype
    ,CASE WHEN format_encoding((a.attencodingtype)::integer) = 'none'
     THEN 'ENCODE RAW'
     ELSE 'ENCODE ' + format_encoding((a.attencodingtype)::integer)
     END AS col_encoding
    ,CASE WHEN a.atthasdef IS TRUE THEN 'DEFAULT ' + adef.adsrc ELSE '' END AS col_default
    ,CASE WHEN a.attnotnull IS TRUE THEN 'NOT NULL' ELSE '' END AS col_nullable
   FROM pg_namespace AS n
   INNER JOIN pg_class AS c ON n.oid = c.relnamespace
   INNER JOIN pg_attribute AS a ON c.oid = a.attrelid
   LEFT OUTER JOIN pg_attrdef AS adef ON a.attrelid = adef.adrelid AND a.attnum = adef.adnum
   WHERE c.relkind = 'r'
     AND a.attnum > 0
   ORDER BY a.attnum
   )
  --CONSTRAINT LIST
  UNION (SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,200000000 + CAST(con.oid AS INT) AS seq
   ,'\t,' + pg_get_constraintdef(con.oid) AS ddl
  FROM pg_constraint AS con
  INNER JOIN pg_class AS c ON c.relnamespace = con.connamespace AND c.oid = con.conrelid
  INNER JOIN pg_namespace AS n ON n.oid = c.relnamespace
  WHERE c.relkind = 'r' AND pg_get_constraintdef(con.oid) NOT LIKE 'FOREIGN KEY%'
  ORDER BY seq)
  --CLOSE PAREN COLUMN LIST
  UNION SELECT c.oid::bigint as table_id,n.nspname AS schemaname, c.relname AS tablename, 299999999 AS seq, ')' AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r'
  --BACKUP
  UNION SELECT
  c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,300000000 AS seq
   ,'BACKUP NO' as ddl
FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN (SELECT
    SPLIT_PART(key,'_',5) id
    FROM pg_conf
    WHERE key LIKE 'pg_class_backup_%'
    AND SPLIT_PART(key,'_',4) = (SELECT
      oid
      FROM pg_database
      WHERE datname = current_database())) t ON t.id=c.oid
  WHERE c.relkind = 'r'
  --BACKUP WARNING
  UNION SELECT
  c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,1 AS seq
   ,'--WARNING: This DDL inherited the BACKUP NO property from the source table' as ddl
FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN (SELECT
    SPLIT_PART(key,'_',5) id
    FROM pg_conf
    WHERE key LIKE 'pg_class_backup_%'
    AND SPLIT_PART(key,'_',4) = (SELECT
      oid
      FROM pg_database
      WHERE datname = current_database())) t ON t.id=c.oid
  WHERE c.relkind = 'r'
  --DISTSTYLE
  UNION SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,300000001 AS seq
   ,CASE WHEN c.reldiststyle = 0 THEN 'DISTSTYLE EVEN'
    WHEN c.reldiststyle = 1 THEN 'DISTSTYLE KEY'
    WHEN c.reldiststyle = 8 THEN 'DISTSTYLE ALL'
    WHEN c.reldiststyle = 9 THEN 'DISTSTYLE AUTO'
    ELSE '<<Error - UNKNOWN DISTSTYLE>>'
    END AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r'
  --DISTKEY COLUMNS
  UNION SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,400000000 + a.attnum AS seq
   ,' DISTKEY (' + QUOTE_IDENT(a.attname) + ')' AS ddl
  FROM pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN pg_attribute AS a ON c.oid = a.attrelid
  WHERE c.relkind = 'r'
    AND a.attisdistkey IS TRUE
    AND a.attnum > 0
  --SORTKEY COLUMNS
  UNION select table_id,schemaname, tablename, seq,
       case when min_sort <0 then 'INTERLEAVED SORTKEY (' else ' SORTKEY (' end as ddl
from (SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,499999999 AS seq
   ,min(attsortkeyord) min_sort FROM pg_namespace AS n
  INNER JOIN  pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN pg_attribute AS a ON c.oid = a.attrelid
  WHERE c.relkind = 'r'
  AND abs(a.attsortkeyord) > 0
  AND a.attnum > 0
  group by 1,2,3,4 )
  UNION (SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,500000000 + abs(a.attsortkeyord) AS seq
   ,CASE WHEN abs(a.attsortkeyord) = 1
    THEN '\t' + QUOTE_IDENT(a.attname)
    ELSE '\t, ' + QUOTE_IDENT(a.attname)
    END AS ddl
  FROM  pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN pg_attribute AS a ON c.oid = a.attrelid
  WHERE c.relkind = 'r'
    AND abs(a.attsortkeyord) > 0
    AND a.attnum > 0
  ORDER BY abs(a.attsortkeyord))
  UNION SELECT
   c.oid::bigint as table_id
   ,n.nspname AS schemaname
   ,c.relname AS tablename
   ,599999999 AS seq
   ,'\t)' AS ddl
  FROM pg_namespace AS n
  INNER JOIN  pg_class AS c ON n.oid = c.relnamespace
  INNER JOIN  pg_attribute AS a ON c.oid = a.attrelid
  WHERE c.relkind = 'r'
    AND abs(a.attsortkeyord) > 0
    AND a.attnum > 0
  --END SEMICOLON
  UNION SELECT c.oid::bigint as table_id ,n.nspname AS schemaname, c.relname AS tablename, 600000000 AS seq, ';' AS ddl
  FROM  pg_namespace AS n
  INNER JOIN pg_class AS c ON n.oid = c.relnamespace
  WHERE c.relkind = 'r' )
  UNION (
    SELECT c.oid::bigint as table_id,'zzzzzzzz' || n.nspname AS schemaname,
       'zzzzzzzz' || c.relname AS tablename,
       700000000 + CAST(con.oid AS INT) AS seq,
       'ALTER TABLE ' + QUOTE_IDENT(n.nspname) + '.' + QUOTE_IDENT(c.relname) + ' ADD ' + pg_get_constraintdef(con.oid)::VARCHAR(1024) + ';' AS ddl
    FROM pg_constraint AS con
      INNER JOIN pg_class AS c
             ON c.relnamespace = con.connamespace
             AND c.oid = con.conrelid
      INNER JOIN pg_namespace AS n ON n.oid = c.relnamespace
    WHERE c.relkind = 'r'
    AND con.contype = 'f'
    ORDER BY seq
  )
 
 )
)
where {(SchemaFilter == null ? "schemaname != 'pg_catalog' AND schemaname != 'information_schema'" : "schemaname = ?")}
ORDER BY sortschema, sorttable, seq
";
            // The connection string comes from the database passed to the constructor. The using
            // block closes the connection once the fill has finished, even if the fill throws.
            using (OdbcConnection conn = new OdbcConnection(database.Source.ConnectionString))
            {
                conn.Open();
                // The adapter runs the SQL text built above as its select command. That text
                // differs only in its WHERE clause, depending on whether SchemaFilter was null
                // when the string was built.
                OdbcDataAdapter adapter = new OdbcDataAdapter(sql, conn);
                // The parameter is added only when the SQL holds the "?" placeholder. ODBC binds
                // by position, so the name given is not used.
                if (SchemaFilter != null)
                    adapter.SelectCommand.Parameters.AddWithValue("schemaname", SchemaFilter);
                // Any query or connection error surfaces here and propagates out of the returned
                // task, and no partial script is returned. The outer WHERE clause tests the
                // stripped schemaname, so with a filter of sales, a foreign key row built as
                // zzzzzzzzsales becomes sales again and is kept.
                await adapter.FillAsync(ds);
            }

            // Collects one line per fragment. A CREATE statement therefore spans several lines,
            // such as the CREATE line, "(", each column, ")", the DISTSTYLE line and ";".
            StringBuilder sb = new StringBuilder();

            // The ddl fragments are read from the first result table. If the query returns no
            // rows, nothing is appended.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Rows arrive already ordered by the query, so each ddl fragment just becomes its
                // own line.
                sb.AppendLine(row["ddl"].ToString());
            }

            // The text ends with the ALTER TABLE lines for the foreign keys. These sort after all
            // CREATE statements because of their prefixed sort names, so every referenced table is
            // already created by the time a key is added.
            return sb.ToString();
         }
        #endregion
    }
}
