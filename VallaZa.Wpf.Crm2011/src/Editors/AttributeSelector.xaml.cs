/*
 * Shows a dialog listing one entity's attributes and narrows them as the user types. The
 * constructor wraps the cached attribute list in a view whose Filter runs for each row on every
 * refresh, and each text change triggers a refresh. OK or a row double-click sets DialogResult
 * true and Cancel sets it false; the caller then reads Selection.
 */
namespace VallaZa.Wpf.Crm2011.Editors
{
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;
	using VallaZa.Wpf.Common;
	using VallaZa.Wpf.Crm2011.Models;

	public partial class AttributeSelector : Window
	{
		public AttributeSelector(string Entity)
		{
			InitializeComponent();

			this.Icon = Application.Current.Windows[0].Icon;

			// Only attributes valid for advanced find are listed, minus unique identifiers, and
			// they are sorted by display name.
			ListCollectionView lcv = new ListCollectionView(
				MetadataCache.GetEntityMetadata(Entity).Atributes.Where(f => f.IsValidForAdvancedFind && f.AttributeTypeCode != AttributeTypeCode.Uniqueidentifier)
					.OrderBy(f => f.DisplayName).ToList());

			lcv.Filter = new System.Predicate<object>(Filter);

			dg.ItemsSource = lcv;

			tbFilter.Focus();
		}

		private bool Filter(object o)
		{
			if (string.IsNullOrEmpty(tbFilter.Text))
				return true;

			AtributeMetadata amd = o as AtributeMetadata;
			// Case is ignored under the current culture, so typing "acc" keeps an attribute shown
			// as "Account"; the logical name is tried next.
			if (amd.DisplayName.Contains(tbFilter.Text, System.StringComparison.CurrentCultureIgnoreCase))
				return true;

			if (amd.LogicalName.Contains(tbFilter.Text, System.StringComparison.CurrentCultureIgnoreCase))
				return true;

			return false;
		}

		public AtributeMetadata Selection
		{
			get { return dg.SelectedItem as AtributeMetadata; }
		}

		private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			e.Row.MouseDoubleClick += new MouseButtonEventHandler(Row_MouseDoubleClick);
		}

		private void DataGrid_UnloadingRow(object sender, DataGridRowEventArgs e)
		{
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			e.Row.MouseDoubleClick -= new MouseButtonEventHandler(Row_MouseDoubleClick);
		}

		private void Row_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.DialogResult = true;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			(dg.ItemsSource as ListCollectionView).Refresh();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
