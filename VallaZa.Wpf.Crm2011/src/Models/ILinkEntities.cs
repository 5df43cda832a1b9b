using System.Collections.ObjectModel;

namespace VallaZa.Wpf.Crm2011.Models
{
	/// <summary>
	/// A query or link that holds link entities (what LinkEntitiesEditor lists).
	/// </summary>
	public interface ILinkEntities
	{
		ObservableCollection<LinkEntity> LinkEntities { get; set; }
	}
}
