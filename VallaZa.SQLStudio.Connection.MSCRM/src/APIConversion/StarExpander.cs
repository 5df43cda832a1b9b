/*
 * Expands SELECT * for an entity into a list of attribute logical names taken from the metadata
 * cache, sorted by logical name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{
	public class StarExpander : SQLParser.IStarExpander
	{
		private VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache;

		public StarExpander(VallaZa.Wpf.Crm2011.MetadataCacheAsync metadataCache)
		{
			this.metadataCache = metadataCache;
		}

		public async Task<List<String>> Expand(String entity)
		{
			var entityDetails = await metadataCache.GetEntityDetails(entity);

			List<String> results = new List<String>();
			// Keeps only attributes that are readable, not tied to another attribute through
			// AttributeOf, not Virtual, and that have a display name.
			foreach (var a in entityDetails.Atributes.Where(g => g.IsValidForRead && g.AttributeOf == null && g.AttributeTypeCode != VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Virtual).OrderBy(g => g.LogicalName))
			{
				if (a.DisplayName != null && a.DisplayName != null)
				{
					results.Add(a.LogicalName);
				}
			}
			return results;
		}
	}
}
