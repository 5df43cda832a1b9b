/*
 * Tree folder that lists a database's entities as child nodes. Each node is built from entity
 * metadata in the database's shared cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
	public class Folder : IMetadataItem, IExpand
	{
		public Database Database { get; set; }
		public String FolderType { get; set; }
		public String DisplayName { get; set; }
		public Boolean IsSelected { get { return false; } }

		public Folder(Database database, String DisplayName, String FolderType)
		{
			this.Database = database;
			this.DisplayName = DisplayName;
			this.FolderType = FolderType;
		}

		public string DragText
		{
			get
			{
				return null;
			}
		}

		public string IconPath
		{
			get
			{
				return "/Resources/folder.png";
			}
		}

		/// <summary>
		/// Unlike the database node, folders show refresh and filter controls.
		/// </summary>
		public bool ShowRefresh { get { return true; } }
		public bool ShowFilter { get { return true; } }
		public bool IsExpandable { get { return true; } }

		public List<MetadataAction> Actions { get { return new List<MetadataAction>(); } }

		public async Task<List<IMetadataItem>> Expand()
		{
			List<IMetadataItem> results = new List<IMetadataItem>();

			// Entities are listed in order of logical name, and those with an empty or missing
			// display name are left out. Each node gets the cache, the database, the display name,
			// the logical name, and the primary id and primary name attributes.
			var entities = await Database.MetadataCache.GetAllEntityMetadata();
			foreach (var entity in entities.OrderBy(g => g.LogicalName))
			{
				if(String.IsNullOrEmpty(entity.DisplayName) == false)
				{
					Entity e = new Entity(Database.MetadataCache, Database, entity.DisplayName, entity.LogicalName, entity.PrimaryIdAttribute, entity.PrimaryNameAttribute);
					results.Add(e);
				}
			}
			return results;
		}
	}
}
