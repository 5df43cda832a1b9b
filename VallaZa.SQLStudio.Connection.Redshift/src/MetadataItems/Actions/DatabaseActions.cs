/*
 * Builds the actions offered for a Redshift database item: switching the application's connection
 * to that database, or opening one of three fixed diagnostic queries as a new result document.
 * Each query handler wraps its SQL in a StaticQueryResults bound to the chosen database, adds it
 * to the shared view model's Documents and then selects it. Every handler receives the trigger
 * cast with 'as', so a trigger that is not a Database arrives as null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    class DatabaseActions : IMetadataActionSource
    {
        /// <summary>
        /// Callers receive the actions in this order, and the null entry after the first action is
        /// returned as is, so any consumer of this list must accept null items.
        /// </summary>
        List<MetadataAction> IMetadataActionSource.Actions(IMetadataItem trigger)
        {
            return new List<MetadataAction>()
            {
                new MetadataAction("Change Connection",
                    async () => await ChangeDatabase(trigger as MetadataModels.Database)),
                null,
                new MetadataAction("Running Queries", async ()=> await OpenRunningQueries(trigger as MetadataModels.Database)),
new MetadataAction("Table Size", async ()=> await OpenTableSize(trigger as MetadataModels.Database)),
new MetadataAction("Vacuum Details", async ()=> await openvacuumdetails(trigger as MetadataModels.Database))
            };
        }
        /// <summary>
        /// Lists stv_recents rows whose status is 'Running', newest start first, and adds a
        /// ready-made cancel statement per row; for pid 1234 the cancel_query column reads 'CANCEL
        /// 1234;'.
        /// </summary>
        async Task OpenRunningQueries(MetadataModels.Database db)
        {
            string sql = @"SELECT pid,
       starttime,
       duration,
       TRIM(user_name) AS ""USER"",
       TRIM(query) AS querytxt,
       'CANCEL  ' + pid::VARCHAR(20) + ';' AS cancel_query
FROM stv_recents
WHERE status = 'Running'
ORDER BY starttime DESC; ";
            // Awaiting an already completed task does not yield, so the rest of the method runs
            // synchronously on the caller's context.
            await Task.FromResult(true);
            var document = new StaticQueryResults("Running Queries", sql);
            document.Database = db;
            // The document is added before it is selected, so SelectedDocument always refers to an
            // item already in Documents.
            ApplicationData.Instance.ViewModel.Documents.Add(document);
            ApplicationData.Instance.ViewModel.SelectedDocument = document;
        }

        /// <summary>
        /// Row and block differences are start minus end, so an unfinished vacuum gets null
        /// rows_deleted and processing_seconds; the inner JOIN to the table list drops vacuums
        /// whose table_id is not found in stv_tbl_perm.
        /// </summary>
        async Task openvacuumdetails(MetadataModels.Database db)
        {
            // Only 'Started' rows lead; the 'Finished' condition sits in the LEFT JOIN, so a
            // vacuum with no finish still appears with null end columns.
            string sql = @"SELECT vac_start.userid,
       vac_start.xid,
       vac_start.table_id,
       tab.schema_name AS schema_name,
       tab.table_name AS table_name,
       vac_start.status start_status,
       vac_start. ""rows"" start_rows,
       vac_start. ""blocks"" start_blocks,
       vac_start. ""eventtime"" start_time,
       vac_end.status end_status,
       vac_end. ""rows"" end_rows,
       vac_end. ""blocks"" end_blocks,
       vac_end. ""eventtime"" end_time,
       (vac_start. ""rows"" - vac_end. ""rows"") AS rows_deleted,
       (vac_start. ""blocks"" - vac_end. ""blocks"") AS blocks_deleted_added,
       datediff(seconds, vac_start. ""eventtime"", vac_end. ""eventtime"") AS processing_seconds
FROM stl_vacuum vac_start
 LEFT JOIN stl_vacuum vac_end
    ON vac_start.userid = vac_end.userid
   AND vac_start.table_id = vac_end.table_id
   AND vac_start.xid = vac_end.xid
   AND vac_end.status = 'Finished'

  JOIN(SELECT DISTINCT TRIM(pgn.nspname) AS schema_name,
               name AS table_name,
               tbl.id AS table_id
        FROM stv_tbl_perm tbl
          JOIN pg_class pgc ON pgc.oid = tbl.id
          JOIN pg_namespace pgn ON pgn.oid = pgc.relnamespace) tab ON tab.table_id = vac_start.table_id
WHERE vac_start.status = 'Started'
ORDER BY rows_deleted DESC";
            await Task.FromResult(true);
            var document = new StaticQueryResults("Vacuum Details", sql);
            document.Database = db;
            ApplicationData.Instance.ViewModel.Documents.Add(document);
            ApplicationData.Instance.ViewModel.SelectedDocument = document;
        }


        /// <summary>
        /// Sums rows and sorted rows per table across stv_tbl_perm, reports each table's
        /// stv_blocklist block count as megabytes (null when it has no blocks), and skips tables
        /// whose owner id is 0 or 1. A table with 1000 rows and 250 unsorted gets pct_unsorted 25
        /// and 'VACUUM recommended'; one with zero rows gets 0 and 'n/a' rather than a division by
        /// zero. Rows sort by database, then table, then schema.
        /// </summary>
        async Task OpenTableSize(MetadataModels.Database db)
        {
            string sql = @"SELECT
        TRIM(pgdb.datname) AS dbase_name
        , TRIM(pgn.nspname) as schemaname
        , TRIM(a.name) AS tablename
        , id AS tbl_oid
        , b.mbytes AS megabytes
        , a.rows AS rowcount
        , a.unsorted_rows AS unsorted_rowcount
        , CASE WHEN a.rows = 0 then 0
            ELSE ROUND((a.unsorted_rows::FLOAT / a.rows::FLOAT) * 100, 5)
        END AS pct_unsorted
        , CASE WHEN a.rows = 0 THEN 'n/a'
            WHEN(a.unsorted_rows::FLOAT / a.rows::FLOAT) * 100 >= 20 THEN 'VACUUM recommended'
            ELSE 'n/a'
        END AS recommendation
FROM
       (
       SELECT
              db_id
              , id
              , name
              , SUM(rows) AS rows
              , SUM(rows) - SUM(sorted_rows) AS unsorted_rows
       FROM stv_tbl_perm
       GROUP BY db_id, id, name
       ) AS a
INNER JOIN
       pg_class AS pgc
              ON pgc.oid = a.id
INNER JOIN
       pg_namespace AS pgn
              ON pgn.oid = pgc.relnamespace
INNER JOIN
       pg_database AS pgdb
              ON pgdb.oid = a.db_id
LEFT OUTER JOIN
       (
       SELECT
              tbl
              , COUNT(*) AS mbytes
       FROM stv_blocklist
       GROUP BY tbl
       ) AS b
              ON a.id = b.tbl
WHERE pgc.relowner > 1
ORDER BY 1, 3, 2; ";
            await Task.FromResult(true);
            var document = new StaticQueryResults("Table Size", sql);
            document.Database = db;
            ApplicationData.Instance.ViewModel.Documents.Add(document);
            ApplicationData.Instance.ViewModel.SelectedDocument = document;
        }

        /// <summary>
        /// Hands the view model a new RedShiftConnector built from the item's Source; that Source
        /// is cast with 'as', so a Source of another type reaches the connector as null.
        /// </summary>
        async Task ChangeDatabase(MetadataModels.Database db)
        {
            await Task.FromResult(true);
              ApplicationData.Instance.ViewModel.ChangeConnection(new RedShiftConnector(db.Source as RedShiftConnectionDetails));
        }

    }
}
