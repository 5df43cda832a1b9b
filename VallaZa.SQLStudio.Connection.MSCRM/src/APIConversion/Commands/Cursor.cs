/*
 * Runs a SELECT-style cursor against Dynamics CRM one row at a time. The constructor parses the
 * tokens into TOP, SELECT, FROM, WHERE and ORDER BY clauses. The first ExecuteCursorRow call
 * builds a QueryExpression from them through the column, link-entity, sort and criteria managers,
 * and later calls reuse it. Rows are fetched page by page with RetrieveMultipleAsync. Each row
 * becomes the statement context's current record while the column manager copies its values into
 * variables. The qe, service, page and index fields carry the paging state between calls.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;


namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands
{
	public class Cursor : ICursor, IStatement
	{
		private ParseEngine engine;
		private VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache;
		private QueryExpression qe;
		private Execution.ColumnManager columnManager;
		private Microsoft.Xrm.Client.Services.OrganizationService service;

		/// <summary>
		/// Row limit taken from TOP, or 10 when TOP is absent. It also sets the page size, so TOP
		/// 20 asks for pages of 20 rows.
		/// </summary>
		private Int32 MaxResults = 10;
		/// <summary>
		/// resultIndex is the next row to read within serviceresults, and currentpage is the page
		/// number serviceresults came from. Together they give how many rows have been returned so
		/// far.
		/// </summary>
		private Int32 resultIndex = 0;
		private Int32 currentpage = 1;
		private EntityCollection serviceresults = null;

		public Cursor(VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache, List<string> tokens)
		{
			this.metadataCache = metadataCache;
			// Drops the leading token before the clause parsers read the rest in order. This
			// changes the caller's list.
			tokens.RemoveAt(0);


			engine = new ParseEngine();

			engine.AddStep(new TopClauseParser());
			engine.AddStep(new SelectClauseParser(null));
			engine.AddStep(new EntityNameClauseParser("FROM", JoinTypes.INNER));
			engine.AddStep(new WhereClauseParser());
			engine.AddStep(new OrderByClauseParser());
			engine.Parse(tokens);
		}

		private async Task SetupExpression(IStatementContext context, Boolean DebugMode)
		{
			// The query is built only once. Later rows reuse qe and its advancing PageInfo.
			if (qe == null)
			{
				qe = new QueryExpression(engine.Parser<EntityNameClauseParser>().Source.Name);
				var top = engine.Parser<TopClauseParser>().TOP;
				if (top == null)
				{
					MaxResults = 10;
					context.DocumentContext.InfoMessage("Defaulting CURSOR to SELECT TOP 10");
				}
				else
				{
					MaxResults = top.Value;
				}

				// Page size is MaxResults capped at 5000. For example, TOP 12000 makes three
				// requests of 5000 rows, and only 2000 rows of the last page are returned.
				qe.PageInfo = new PagingInfo
				{
					Count = MaxResults < 5000 ? MaxResults : 5000,
					PageNumber = 1
				};

				this.columnManager = new Execution.ColumnManager(engine.Parser<SelectClauseParser>().SelectTokens, engine.Parser<EntityNameClauseParser>().Source, engine.Parser<SelectClauseParser>().ParserContext, new StarExpander(this.metadataCache));
				await columnManager.UpdateQueryExpression(qe);

				Execution.LinkEntityManager leManager = new Execution.LinkEntityManager(this.metadataCache, engine.Parser<SelectClauseParser>().ParserContext, engine.Parser<EntityNameClauseParser>().Source);
				await leManager.UpdateQueryExpression(qe, context);

				var om = new Execution.SortManager(engine.Parser<OrderByClauseParser>().orderTokens, engine.Parser<EntityNameClauseParser>().Source);
				om.UpdateQueryExpression(qe);

				Execution.CriteriaManager cm = new Execution.CriteriaManager(this.metadataCache, engine.Parser<WhereClauseParser>().Tokens, engine.Parser<EntityNameClauseParser>().Source);
				await cm.UpdateQueryExpression(qe, context);

				#region Add Debug
				if (context.DocumentContext.IsDebug)
				{
					XmlSerializer xsSubmit = new XmlSerializer(typeof(QueryExpression));
					StringWriter sww = new StringWriter();
					xsSubmit.Serialize(sww, qe);
					TextResult res = new TextResult("QueryExpression");
					res.AddText(sww.ToString());
					context.DocumentContext.AddBeforeLast(res);
				}
				#endregion
			}
		}

		public async Task<Boolean> ExecuteCursorRow(IStatementContext context)
		{
			if (context.DocumentContext.CancellationToken.IsCancellationRequested) { return false; }
			await SetupExpression(context, false);

			// The organization service is created lazily from the application's current connection
			// string and kept for the cursor's lifetime.
			if (service == null)
			{
				Microsoft.Xrm.Client.CrmConnection conn = Microsoft.Xrm.Client.CrmConnection.Parse(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString);
				service = new Microsoft.Xrm.Client.Services.OrganizationService(conn);
			}
			if (context.DocumentContext.CancellationToken.IsCancellationRequested) { return false; }
			// Stops once the limit is reached, where rows returned = (currentpage - 1) * page size
			// + resultIndex. For example, TOP 12000 on page 3 at index 2000 gives 10000 + 2000 =
			// 12000 and ends the cursor.
			if (((currentpage - 1) * qe.PageInfo.Count + resultIndex) >= MaxResults) { return false; }
			// Fetches the next page when none is loaded or the current one is used up. If the
			// service already reported no more records, the cursor ends instead.
			if (serviceresults == null || resultIndex >= serviceresults.Entities.Count)
			{
				if (serviceresults != null && serviceresults.MoreRecords == false) { return false; }
				serviceresults = await service.RetrieveMultipleAsync(qe);
				resultIndex = 0;
				// Records the page just fetched before PageNumber is advanced and the paging
				// cookie is stored for the next request.
				currentpage = qe.PageInfo.PageNumber;
				if (qe.PageInfo != null)
				{
					context.DocumentContext.InfoMessage($"RetrieveMultiple Page {qe.PageInfo.PageNumber} Complete");
					qe.PageInfo.PageNumber++;
					qe.PageInfo.PagingCookie = serviceresults.PagingCookie;
				}
				// A page with no records means the result set is finished.
				if (serviceresults.Entities.Count == 0) { return false; }
			}

			if (context.DocumentContext.CancellationToken.IsCancellationRequested) { return false; }
			Entity e = serviceresults.Entities[resultIndex];
			resultIndex++;

			// The record wrapper is the context's current row only while FillVariables runs, then
			// it is cleared.
			context.ContextOf = new IRecordWrapper(engine.Parser<EntityNameClauseParser>().Source, e);
			await columnManager.FillVariables(context);
			context.ContextOf = null;

			return true;
		}

		/// <summary>
		/// Does nothing, because rows are produced by ExecuteCursorRow.
		/// </summary>
		public async Task Execute(IStatementContext context)
		{
			await Task.FromResult(true);
		}
	}

}
