/*
 * Lets the user search records of one chosen entity by primary name and collect them in a second
 * list, which the caller reads through Selected after the dialog returns true. The Entity names
 * must be set before the window loads, because Loaded turns them into metadata for the entity
 * picker. Search runs on Return or the button and fills the results list. Double-clicks move
 * records from the results into the selected list, or take them out again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Query;
using System.Collections.ObjectModel;
using System.Linq;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;

namespace VallaZa.Wpf.Crm2011
{
    public partial class LookupSelector : Window
    {
        private ConnectionString ConnectionString;
        public string[] Entity { get; set; }

        public LookupSelector(ConnectionString conn)
        {
            InitializeComponent();
            // Reuses the icon of the application's first open window.
            this.Icon = Application.Current.Windows[0].Icon;
            this.Loaded += LookupSelector_Loaded;
            this.ConnectionString = conn;
            // The selected list starts empty. The double-click handlers and Selected all read it
            // as an ObservableCollection of EntityReference.
            this.selected.ItemsSource = new ObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference>();
            this.txt.Focus();
        }

        void LookupSelector_Loaded(object sender, RoutedEventArgs e)
        {

            // Entities are sorted by display name, and the first entry is selected so a search has
            // an entity to run against.
            this.cbEntity.ItemsSource = this.Entity.Select(g => VallaZa.Wpf.Crm2011.MetadataCache.GetEntityMetadata(g)).OrderBy(g => g.DisplayName).ToList();
            this.cbEntity.SelectedIndex = 0;
        }

       
        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Search();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Being async void, callers do not wait for the results, and errors are handled inside.
        /// </summary>
        private async void Search()
        {
            // A new organisation service is created for each search and disposed after it.
            using (var organizationService = new OrganizationService(CrmConnection.Parse(this.ConnectionString.GetOrganizationCrmConnectionString())))
            {
                // The adorner marks the search as busy. It is hidden again when the query
                // completes or fails; a failure is shown to the user.
                this.pa.IsAdornerVisible = true;
                try
                {
                    var qe = new QueryExpression((this.cbEntity.SelectedItem as VallaZa.Wpf.Crm2011.Models.EntityMetadata).LogicalName);
                    qe.NoLock = true;
                    var meta = this.cbEntity.SelectedItem as VallaZa.Wpf.Crm2011.Models.EntityMetadata;
                    // Only the primary name is fetched, and results come back ordered by it.
                    qe.ColumnSet = new ColumnSet(meta.PrimaryNameAttribute);
                    qe.AddOrder(meta.PrimaryNameAttribute, OrderType.Ascending);
                    // The text is matched as a prefix, with * as a wildcard: typing con*ltd
                    // searches for con%ltd%.
                    qe.Criteria.AddCondition(meta.PrimaryNameAttribute, ConditionOperator.Like, (this.txt.Text.Replace('*','%') + "%"));
                    EntityCollection shortlist = await OrganizationServiceAsync.RetrieveMultipleAsync(organizationService, qe);
                    // A record whose primary name is empty comes back without it and gets an
                    // empty name.
                    this.results.ItemsSource = shortlist.Entities.Select(f => new VallaZa.Wpf.Crm2011.Models.EntityReference(meta.LogicalName, f.Id)
                    {
                        Name = Convert.ToString(f.GetAttributeValue<object>(meta.PrimaryNameAttribute))
                    }).ToObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference>();
                }
                catch (Exception ex)
                {
                    Dialog.Open(this, "Search failed", ex.Message);
                }
                finally
                {
                    this.pa.IsAdornerVisible = false;
                }
            }
        }

        private void results_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Adds the highlighted result to the selected list.
            if (this.results.SelectedItem != null)
            {
                (this.selected.ItemsSource as ObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference>).Add(this.results.SelectedItem as VallaZa.Wpf.Crm2011.Models.EntityReference);
            }
        }

        private void selected_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Takes the highlighted entry out of the selected list.
            if (this.selected.SelectedItem != null)
            {
                (this.selected.ItemsSource as ObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference>).Remove(this.selected.SelectedItem as VallaZa.Wpf.Crm2011.Models.EntityReference);
            }
        }

        public ObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference> Selected
        {
            get { return this.selected.ItemsSource as ObservableCollection<VallaZa.Wpf.Crm2011.Models.EntityReference>; }
            // Assigning replaces the list, so a caller can preload records before showing the
            // dialog.
            set { this.selected.ItemsSource = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }
    }
}
