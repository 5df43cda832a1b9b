/*
 * Leaf tree node showing one option of an option set. It never expands and offers no actions.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection.MSCRM.MetadataItems
{
	public class PicklistOption : IMetadataItem
	{
		private Wpf.Crm2011.Models.Option option;

		public PicklistOption(Wpf.Crm2011.Models.Option o)
		{
			this.option = o;
		}

		public List<MetadataAction> Actions
		{
			get
			{
				return new List<MetadataAction>();
			}
		}

		public string DisplayName
		{
			get
			{
				// Shows "Label (Value)" when the label and value differ, so Active and 1 give
				// "Active (1)"; otherwise it shows just the value. Dragging the node inserts the
				// value.
				if (option.Value != option.Label)
				{
					return $"{option.Label} ({option.Value})";
				}
				else
				{
					return option.Value;
				}
			}
		}

		public string DragText
		{
			get
			{
				return option.Value;
			}
		}

		public string IconPath
		{
			get
			{
				return null;
			}
		}

		public bool IsExpandable { get { return false; } }
		public bool ShowFilter { get { return false; } }
		public bool ShowRefresh { get { return false; } }
	}
}
