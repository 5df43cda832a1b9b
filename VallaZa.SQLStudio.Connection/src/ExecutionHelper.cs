/*
 * Runs a sequence of SQL batch strings on one shared command and streams every result set into the
 * document context given at construction. Execute wires both the document's token and an optional
 * extra token to cancel the command, and opens the connection when it is closed. For each batch it
 * reads every result set: sets with columns are copied into new DataTables by PopulateDataTable
 * and handed over as ResultsGrid items, and the rest report affected counts as info messages. Each
 * batch also adds a timing row to a breakdown table, which is shown as a last grid only when more
 * than one batch ran and none threw.
 */
using NLog;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Isolated Class with only Async Method for executing SQL statements - should not execute UI code in this method
    /// </summary>
    public class ExecutionHelper
    {
        // Logger for this class
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Receives the messages and result grids, and its CancellationToken is also hooked up to
        /// cancel the running command.
        /// </summary>
        private IDocumentExecutionContext docContext;

        public ExecutionHelper(IDocumentExecutionContext docContext)
        {
            this.docContext = docContext;
        }

        /// <summary>
        /// timeout goes to CommandTimeout, which ADO.NET counts in seconds, and a maxrows of zero
        /// or less leaves each result table unlimited. All batches share one command and one
        /// DataSet, so table names keep counting across batches.
        /// </summary>
        public async Task Execute(string[] batches, DbConnection conn, int timeout, CancellationTokenSource cts, int maxrows)
        {
            // Setup Ado.Net Command
            DbCommand current = conn.CreateCommand();
            current.CommandTimeout = timeout;
            current.CommandType = CommandType.Text;

            DataSet dataSet = new DataSet();

            // Either token firing calls Cancel on the shared command, which stops whichever batch
            // is running at that moment.
            docContext.CancellationToken.Register(() =>
            {
                logger.Debug("docContext CancellationToken Firing");
                current.Cancel();
            });

            if (cts != null)
            {
                cts.Token.Register(() =>
                {
                    logger.Debug("Explicit CancellationToken Firing");
                    current.Cancel();
                });
            }

            // Only a Closed connection is opened; a connection in any other state is used as it
            // is.
            if (conn.State == ConnectionState.Closed)
                await conn.OpenAsync();

            // Holds one row per batch: outcome, start and end wall-clock times, duration, total
            // rows and at most the first 500 characters of the SQL.
            DataTable metadataTable = new DataTable();
            metadataTable.Columns.Add("Type", typeof(string));
            metadataTable.Columns.Add("Start", typeof(DateTime));
            metadataTable.Columns.Add("End", typeof(DateTime));
            metadataTable.Columns.Add("Duration", typeof(TimeSpan));
            metadataTable.Columns.Add("Rows", typeof(long));
            metadataTable.Columns.Add("SQL", typeof(string));

            // Execute all batches
            foreach (string batch in batches)
            {
                current.CommandText = batch;

                DateTime start = DateTime.Now;
                long? rows = null;
                bool success = true;
                try
                {
                    // Start Reader
                    using (DbDataReader reader = await current.ExecuteReaderAsync())
                    {
                        // Loops over every result set of the batch, and NextResultAsync returns
                        // false after the last one.
                        do
                        {
                            // A result set with visible columns becomes a grid, and one without
                            // columns, such as the result of an update, only reports a count.
                            if (reader.VisibleFieldCount > 0)
                            {
                                // DataTable Named Parameter
                                DataTable dt = new DataTable();
                                // The name depends on how many tables the DataSet held before this
                                // one: the first is Table, the second Table 1 and the third Table
                                // 2, counting across all batches of this call.
                                dt.TableName = "Table";

                                // Name Tables
                                if (dataSet.Tables.Count > 0)
                                    dt.TableName = dt.TableName + " " + dataSet.Tables.Count.ToString();
                                dataSet.Tables.Add(dt);

                                await PopulateDataTable(reader, dt, maxrows);

                                // rows starts as null and adds up this batch's result sets, so the
                                // breakdown shows DBNull only when no set reported a count. With
                                // maxrows set, this is the number of rows loaded, not the number
                                // the query would return.
                                rows = (rows ?? 0) + dt.Rows.Count;

                                // Check rows are loading
                                docContext.InfoMessage(string.Format("({0} rows(s) affected)", dt.Rows.Count));

                                var result = new ResultsGrid();
                                result.Title = dt.TableName;
                                result.Results = dt;
                                docContext.AddBeforeLast(result);

                                dt = null;
                            }
                            else
                            {
                                // Check rows are loading
                                if (reader.RecordsAffected >= 0)
                                {
                                    // RecordsAffected is -1 when the statement reports no count,
                                    // so those statements get the completed message instead of
                                    // adding to rows.
                                    rows = (rows ?? 0) + reader.RecordsAffected;
                                    docContext.InfoMessage(string.Format("({0} rows(s) affected)", reader.RecordsAffected));
                                }
                                else
                                {
                                    docContext.InfoMessage("Command(s) completed successfully.");
                                }
                            }
                        } while (await reader.NextResultAsync());
                    }
                }
                catch
                {
                    // The failure is marked for the breakdown row and then rethrown, so later
                    // batches never run and the Breakdown grid is not added.
                    success = false;
                    throw;
                }
                finally
                {
                    // This runs on success and on failure alike, so the metadata table gets a row
                    // for every batch attempted, including the one that failed.
                    DateTime end = DateTime.Now;
                    TimeSpan duration = end - start;

                    var metadataRow = metadataTable.NewRow();
                    metadataTable.Rows.Add(metadataRow);
                    metadataRow["Type"] = success ? "Success" : "ERROR";
                    metadataRow["Start"] = start;
                    metadataRow["End"] = end;
                    metadataRow["Duration"] = duration;
                    metadataRow["Rows"] = rows == null ? (object)DBNull.Value : rows;
                    // Keeps the breakdown cell short: a batch of 1,200 characters is stored as its
                    // first 500.
                    metadataRow["SQL"] = batch.Length > 500 ? batch.Substring(0, 500) : batch;
                }

                rows = null;
            }

            // A single batch produces no Breakdown grid.
            if (batches.Length > 1)
            {
                docContext.AddResult(new ResultsGrid()
                {
                    Title = "Breakdown",
                    Results = metadataTable
                });
            }
        }

        /// <summary>
        /// Copies the reader's current result set into result by building the columns from the
        /// schema and then reading rows until the set ends or maxrows rows are loaded. It never
        /// advances to the next result set; Execute does that.
        /// </summary>
        private async Task PopulateDataTable(DbDataReader reader, DataTable result, int maxrows)
        {
            logger.Trace("Mapping Schema");

            // Each schema row is reduced to its name, ordinal and CLR type, and the list is sorted
            // by ordinal so that list position i matches reader ordinal i in the row loop.
            var schemaTable = reader.GetSchemaTable().Rows.Cast<DataRow>()
            .Select(dr => new
            {
                ColumnName = dr.Field<string>("ColumnName"),
                ColumnOrdinal = dr.Field<int>("ColumnOrdinal"),
                DataType = dr.Field<Type>("DataType")
            })
            .OrderBy(r => r.ColumnOrdinal)
            .ToList();

            // Columns
            foreach (var rd in schemaTable.OrderBy(r => r.ColumnOrdinal))
            {
                // A repeated name gets a suffix equal to the number of earlier columns with the
                // same name, so three columns named Id become Id, Id1 and Id2. Caption keeps the
                // plain name for display.
                var count = schemaTable.Count(c => c.ColumnName == rd.ColumnName && c.ColumnOrdinal < rd.ColumnOrdinal);
                var newc = result.Columns.Add((rd.ColumnName + (count > 0 ? count.ToString() : "")), rd.DataType);
                newc.Caption = rd.ColumnName;
            }

            logger.Trace("Populating DataTable");

            // Rows
            while (await reader.ReadAsync())
            {
                var row = result.NewRow();
                for (int i = 0; i < schemaTable.Count; i++)
                {
                    object valueFromReader = reader.GetValue(i);
                    row[i] = valueFromReader;
                }
                result.Rows.Add(row);

                // Stops after exactly maxrows rows and posts a message, and NextResultAsync then
                // skips the unread rows of this set.
                if (maxrows > 0 && result.Rows.Count >= maxrows)
                {
                    docContext.InfoMessage("Maximum row limit reached");
                    break;
                }
            }

            logger.Trace("DataTable Loaded");
        }
    }
}
