/*
 * Tree node that wraps one IMetadataItem and loads its children on demand from
 * ViewModel.Instance.IMetadata. Its context menu is built from the item's ShowFilter, ShowRefresh
 * and Actions settings. Filtering rebuilds Children from a snapshot taken the first time a filter
 * is applied. When every child that is not IFilterIgnore is an ISchemedMetadataItem, the
 * FilterWithSchema dialog picks schemas and a name text; otherwise a plain text prompt matches
 * display names. A menu action either runs its Action delegate, or runs its Function and opens the
 * returned SQL in a new query document.
 */
using VallaZa.SQLStudio.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.Wpf.Common.WebAPI;
using System.Windows.Controls;
using System.Windows;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;
using System.Windows.Input;

namespace VallaZa.SQLStudio.ObjectExploration
{
    /// <summary>
    /// Tree node for one metadata item; filtering swaps the Children collection contents while the
    /// full list is kept in unfilteredChildren.
    /// </summary>
    public class MetadataItemViewModel : TreeViewItemViewModel
    {
        private IMetadataItem _MetadataItem;

        public IMetadataItem MetadataItem
        {
            get => _MetadataItem;
            set
            {
                if (_MetadataItem != value)
                {
                    _MetadataItem = value;
                    RaisePropertyChanged("MetadataItem");
                }
            }
        }

        public MetadataItemViewModel(IMetadataItem item, bool CanHaveChildren) : base(null, CanHaveChildren)
        {
            MetadataItem = item;
        }

        protected override async Task<IEnumerable<TreeViewItemViewModel>> LoadChildren()
        {
            // The metadata service is asked for this item's children, and each child becomes a
            // node that is expandable according to its own IsExpandable flag.
            var children = await ViewModel.Instance.IMetadata.ExpandMetadata(MetadataItem);
            List<TreeViewItemViewModel> vms = new List<TreeViewItemViewModel>();
            foreach (var item in children)
            {
                vms.Add(new MetadataItemViewModel(item, item.IsExpandable));
            }
            return vms;
        }

        public bool NeedsContextMenu
        {
            get
            {
                // Mirrors the three conditions MenuItems checks, so the menu is offered exactly
                // when it would have at least one entry, a null action counting as a separator.
                return MetadataItem.ShowFilter || MetadataItem.ShowRefresh || MetadataItem.Actions.Count > 0;
            }
        }

        public ICommand CommandFilterSettings
        {
            get
            {
                // A new RelayCommand is built on every read of the property; it can execute only
                // while HasDummyChild is false.
                return new RelayCommand(async (Object g) =>
                {
                    await CommandFilterSettingsAction();
                }, (g) => { return !HasDummyChild; });
            }
        }

        protected async Task CommandFilterSettingsAction()
        {
            try
            {
                // if all children are schema'd do schema filter
                if (Children.Cast<MetadataItemViewModel>().Where(g => !(g.MetadataItem is IFilterIgnore)).All(g => g.MetadataItem is ISchemedMetadataItem))
                {
                    // save unfilter children
                    if (unfilteredChildren == null)
                    {
                        // The snapshot is taken only on the first filter, so later filters start
                        // from the full list rather than from the already filtered Children.
                        unfilteredChildren = Children.ToArray();
                    }
                    // Children marked IFilterIgnore are always kept and are added ahead of the
                    // schema-filtered ones; only the rest take part in schema and name matching.
                    List<MetadataItemViewModel> unschemed = unfilteredChildren.Cast<MetadataItemViewModel>().Where(g => g.MetadataItem is IFilterIgnore).ToList();
                    List<MetadataItemViewModel> schemed = unfilteredChildren.Cast<MetadataItemViewModel>().Where(g => !(g.MetadataItem is IFilterIgnore)).ToList();

                    FilterWithSchema.Filter f = null;
                    // The first time, options are the distinct schemas of the children, all
                    // selected. Later, a copy of persistedFilter is shown, so the dialog opens
                    // with the last accepted choices and a cancelled edit leaves them unchanged.
                    if (persistedFilter == null)
                        f = new FilterWithSchema.Filter(schemed.Select(g => (g.MetadataItem as ISchemedMetadataItem).Schema).Distinct());
                    else
                    {
                        f = new FilterWithSchema.Filter(persistedFilter);
                    }

                    var win = new FilterWithSchema() { DataContext = f, Owner = ApplicationData.Instance.MainWindow };

                    // ShowDialog returns a nullable bool, and null is treated like Cancel, leaving
                    // Children as they were.
                    var res = win.ShowDialog();
                    if (res ?? false)
                    {

                        Children.Clear();
                        // filter children
                        var schemas = f.SelectedOptions.ToArray();
                        // A null txt means no text was ever entered and skips the name test; an
                        // empty string matches every name. Example: with schema dbo selected and
                        // text "Ord", dbo.Orders stays, while sales.Orders and dbo.Customers are
                        // dropped. The match uses ISchemedMetadataItem.Name, not DisplayName.
                        var txt = f.Text?.ToLower();
                        var filteredN = schemed.Where(g => schemas.Contains((g.MetadataItem as ISchemedMetadataItem).Schema))
                            .Where(g => txt == null || (g.MetadataItem as ISchemedMetadataItem).Name.ToLower().Contains(txt));

                        foreach (var v in unschemed)
                        {
                            Children.Add(v);
                        }
                        foreach (var v in filteredN)
                        {
                            Children.Add(v);
                        }
                        // The filter is remembered only after OK, which is what allows the copy
                        // made above to be discarded on Cancel.
                        persistedFilter = f;
                        IsFiltered = true;

                    }
                }
                else
                {
                    // filter static
                    string filter = InputDialog.Open(ApplicationData.Instance.MainWindow, "Filter", "Name Matches")?.ToLower();
                    // A cancelled prompt (null) or empty text clears any filter instead of
                    // applying one.
                    if (string.IsNullOrEmpty(filter))
                    {
                        await CommandRemoveFilterAction();
                        return;
                    }
                    _filter = filter;

                    if (unfilteredChildren == null)
                    {
                        unfilteredChildren = Children.ToArray();
                    }
                    Children.Clear();
                    // Both sides are lowercased, so the match ignores case; for example, "cust"
                    // keeps a child displayed as "Customers". ToList materialises the matches
                    // before Children is modified.
                    foreach (var v in unfilteredChildren.Where(g => ((MetadataItemViewModel)g).MetadataItem.DisplayName.ToLower().Contains(_filter)).ToList())
                    {
                        Children.Add(v);
                    }
                    IsFiltered = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are shown in an error dialog instead of escaping the async command.
                ErrorDialog.Open(ApplicationData.Instance.MainWindow, new ErrorReportData("Command Filter Settings Action Error", ex), true);
            }
        }

        public virtual ICommand CommandRemoveFilter
        {
            get
            {
                return new RelayCommand(async (Object g) =>
                {
                    await CommandRemoveFilterAction();
                },
                (g) => { return IsFiltered; });
            }
        }

        /// <summary>
        /// Restores the captured children but keeps unfilteredChildren, so a later filter starts
        /// from the same full list.
        /// </summary>
        protected virtual async Task CommandRemoveFilterAction()
        {
                _filter = null;
                persistedFilter = null;
                IsFiltered = false;
                // If no filter was ever applied there is no snapshot, and Children is left as
                // loaded.
                if (unfilteredChildren != null)
                {
                    Children.Clear();
                    foreach (var v in unfilteredChildren)
                    {
                        Children.Add(v);
                    }
                }
                // NOTE: ui lock hack, so untill we can get the buttons to reenable automatically,
                // this simple fake wait fixes it (without it, the buttons dont reenable unless the
                // thead.node is collapsed and reopened
                var t2 = new Task(() => { });
                t2.Start();
                await t2;
        }


        public List<object> MenuItems
        {
            get
            {
                // A fresh list of menu entries is built on each read. The Command bindings use
                // property names as paths, so they resolve against each MenuItem's DataContext.
                List<object> menus = new List<object>();

                if (MetadataItem.ShowFilter)
                {
                    var menuItem = new MenuItem();
                    menuItem.Header = "Filter Settings";
                    menuItem.SetBinding(MenuItem.CommandProperty, "CommandFilterSettings");
                    menus.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Header = "Remove Filter";
                    menuItem.SetBinding(MenuItem.CommandProperty, "CommandRemoveFilter");
                    menus.Add(menuItem);
                }

                if (MetadataItem.Actions.Count > 0)
                {
                    // A separator is inserted only when earlier entries exist, so the menu never
                    // starts with one.
                    if (menus.Count > 0) menus.Add(new Separator());

                    foreach (var item in MetadataItem.Actions)
                    {
                        if (item != null)
                        {
                            // if our item isnt null, then contruct the menu item
                            var menuItem = new MenuItem();
                            menuItem.Header = item.DisplayName;
                            // An entry is greyed out when it has neither an Action nor a Function
                            // to run.
                            menuItem.IsEnabled = item.Function != null || item.Action != null;
                            // Tag carries the action to Item_Click, which reads it back from the
                            // clicked MenuItem.
                            menuItem.Tag = item;

                            menuItem.Click += Item_Click;
                            menus.Add(menuItem);
                        }
                        else
                        {
                            // if item is null, then we insert a menu seprator 
                            menus.Add(new Separator());
                        }
                    }
                }



                if (MetadataItem.ShowRefresh)
                {
                    if (menus.Count > 0) menus.Add(new Separator());

                    var refreshItem = new MenuItem();
                    refreshItem.Header = "Refresh";
                    refreshItem.SetBinding(MenuItem.CommandProperty, "CommandRefresh");
                    menus.Add(refreshItem);
                }


                return menus;
            }
        }

        private async void Item_Click(object sender, RoutedEventArgs e)
        {
            var menuitem = sender as MenuItem;
            var act = menuitem.Tag as MetadataAction;
            try
            {
                // When both delegates are set, Action takes precedence and Function is not called.
                if (act.Action != null)
                {
                    await act.Action();
                }
                else if (act.Function != null)
                {
                    string sql = await act.Function();
                    
                    // The SQL from Function opens in a new document with a generated name and
                    // becomes the selected document.
                    var qd = new Document(Guid.NewGuid()) { Title = Commands.New.GenerateName() };
                    qd.Text = sql;
                    ViewModel.Instance.Documents.Add(qd);
                    ViewModel.Instance.SelectedDocument = qd;
                    // Dirty is cleared after Text is assigned, so the generated SQL does not count
                    // as an unsaved edit.
                    qd.Dirty = false;
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.Open(Application.Current.Windows[0], new ErrorReportData("Action Failed", ex), true);
            }

        }
    }
}
