/*
 * Root node of the CRM metadata tree for one connection. It holds the shared metadata cache that
 * child nodes read. Expanding it loads all entity metadata into the cache if it is not loaded yet,
 * then returns a single Entities folder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.Wpf.Crm2011;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
	public class Database : IMetadataItem, IExpand
	{
		public String Name { get; set; }
		public String ConnectionString { get; set; }
		public Boolean IsSelected{ get { return false; } }
		public VallaZa.Wpf.Crm2011.MetadataCacheAsync MetadataCache { get; set; }


		public Database(VallaZa.Wpf.Crm2011.MetadataCacheAsync cache, String Name, String ConnectionString)
		{
			MetadataCache = cache;
			this.Name = Name;
			this.ConnectionString = ConnectionString;
		}

		/// <summary>
		/// Returns a new empty list on each read, so this node offers no actions.
		/// </summary>
		public List<MetadataAction> Actions { get { return new List<MetadataAction>(); } }

		public async Task<List<IMetadataItem>> Expand()
		{
			List<IMetadataItem> results = new List<IMetadataItem>();

			if (MetadataCache.EntitiesLoaded == false)
			{
				await MetadataCache.GetAllEntityMetadata();
			}

			results.Add(new Folder(this, "Entities", "Entities"));
			return results;
		}


		public string DisplayName
		{
			get { return $"{Name}"; }
		}

		public string DragText
		{
			// Drag text wraps the name in brackets, so Sales becomes [Sales].
			get { return $"[{Name}]"; }
		}

		public string IconPath
		{
			get { return "/Resources/database.png"; }
		}

		public bool ShowRefresh { get { return false; } }
		public bool ShowFilter { get { return false; } }
		public bool IsExpandable { get { return true; } }
	}
}
