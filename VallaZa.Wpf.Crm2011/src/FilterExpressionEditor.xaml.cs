/*
 * Renders one group of a filter expression as a selectable row and builds, each time its label's
 * context menu opens, the commands that restructure the group tree. Hover and selection flags each
 * repaint the row through RowColour. The menu commands work on the bound FilterExpression and,
 * where needed, on the FilterExpression bound to the next enclosing FilterExpressionEditor up the
 * visual tree, moving conditions and sub-groups between them. Add Clause takes the entity from the
 * enclosing QueryExpressionEditor or, inside a link, from the nearest LinkEntityEditor, asks for
 * an attribute in a modal dialog and appends a condition to the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xrm.Sdk.Metadata;
using VallaZa.Wpf.Crm2011.Models;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Crm2011.Editors;
using VallaZa.Wpf.Crm2011.Models.ConditionValueManagers;
using VallaZa.Wpf.Common;

namespace VallaZa.Wpf.Crm2011
{
    public partial class FilterExpressionEditor : UserControl
    {
        /// <summary>
        /// Selection and hover are tracked separately because the row colour depends on both
        /// together.
        /// </summary>
        private bool _IsSelected = false;
        private bool _MouseOver = false;

        public FilterExpressionEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Null when the DataContext is not a FilterExpression.
        /// </summary>
        public VallaZa.Wpf.Crm2011.Models.FilterExpression Item
        {
            get
            {
                return this.DataContext as VallaZa.Wpf.Crm2011.Models.FilterExpression;
            }
        }
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                // The row is repainted only on a real change, so setting the same value again does
                // nothing.
                if (this._IsSelected != value)
                {
                    this._IsSelected = value;
                    this.LayoutRoot.Background = this.RowColour;
                }
            }
        }
        public bool MouseOver
        {
            get
            {
                return this._MouseOver;
            }
            set
            {
                if (this._MouseOver != value)
                {
                    this._MouseOver = value;
                    this.LayoutRoot.Background = this.RowColour;
                }
            }
        }
        /// <summary>
        /// A new brush is built on each read. Hover plus selection outranks selection alone, which
        /// outranks hover alone. With neither set the result is null, leaving the row with no
        /// background.
        /// </summary>
        public System.Windows.Media.Brush RowColour
        {
            get
            {
                if (this.MouseOver && this.IsSelected)
                {
                    return new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 181, 211, 255));
                }
                if (this.IsSelected)
                {
                    return new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 214, 231, 255));
                }
                if (this.MouseOver)
                {
                    return new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 206, 227, 255));
                }
                return null;
            }
        }
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MouseOver = true;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MouseOver = false;
        }

        /// <summary>
        /// Each left click flips the selection on or off.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var g = VallaZa.Wpf.Common.VisualTree.GetVisualAncestors<QueryExpressionEditor>(this).First();

            if (this.IsSelected)
            {
                this.IsSelected = false;
            }
            else
            {
                this.IsSelected = true;
            }
        }

        /// <summary>
        /// The header always offers the opposite of the operator in force, so after the switch it
        /// names the operator just replaced. For example, an AND group becomes OR and its item then
        /// reads Change to AND.
        /// </summary>
        private void Toggle(Tuple<MenuItem, VallaZa.Wpf.Crm2011.Models.FilterExpression> m)
        {
            if (m.Item2.FilterOperator == VallaZa.Wpf.Crm2011.Models.LogicalOperator.And)
            {
                m.Item1.Header = "Change to AND";
                m.Item2.FilterOperator = VallaZa.Wpf.Crm2011.Models.LogicalOperator.Or;
            }
            else
            {
                m.Item1.Header = "Change to OR";
                m.Item2.FilterOperator = VallaZa.Wpf.Crm2011.Models.LogicalOperator.And;
            }
        }

        /// <summary>
        /// The tuple holds the MenuItem being created, so Toggle can relabel the exact item that
        /// was clicked.
        /// </summary>
        public static MenuItem RelayCommandBuilder(string header, RelayCommand<Tuple<MenuItem, VallaZa.Wpf.Crm2011.Models.FilterExpression>> rc, VallaZa.Wpf.Crm2011.Models.FilterExpression param)
        {
            var MenuItem = new MenuItem { Header = header, Command = rc };
            MenuItem.CommandParameter = new Tuple<MenuItem, VallaZa.Wpf.Crm2011.Models.FilterExpression>(MenuItem, param);
            return MenuItem;
        }
        /// <summary>
        /// The menu is rebuilt on every opening, so labels and enabled states match the group's
        /// current shape. Clearing first keeps items from the previous opening from piling up.
        /// </summary>
        private void TextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var TextBlock = sender as TextBlock;
            TextBlock.ContextMenu.Items.Clear();
            VallaZa.Wpf.Crm2011.Models.FilterExpression fe = TextBlock.DataContext as VallaZa.Wpf.Crm2011.Models.FilterExpression;
            // When the label is not bound to a group, the menu is left empty.
            if (fe == null)
                return;
            List<System.Windows.Controls.Control> menu = new List<System.Windows.Controls.Control>();
            
            if (fe.FilterOperator == LogicalOperator.And)
            {
                menu.Add(RelayCommandBuilder("Change to OR", new RelayCommand<Tuple<MenuItem, VallaZa.Wpf.Crm2011.Models.FilterExpression>>(Toggle), fe));
            }
            else
            {
                menu.Add(RelayCommandBuilder("Change to AND", new RelayCommand<Tuple<MenuItem, VallaZa.Wpf.Crm2011.Models.FilterExpression>>(Toggle), fe));
            }
            menu.Add(new System.Windows.Controls.Separator());
            // A new group starts as an empty, visible AND group. The change notification on
            // Filters lets bindings that watch the property refresh.
            menu.Add(new MenuItem { Header = "Add Group", CommandParameter = fe, Command = new RelayCommand<VallaZa.Wpf.Crm2011.Models.FilterExpression>((f) => {
                f.Filters.Add(new VallaZa.Wpf.Crm2011.Models.FilterExpression() { FilterOperator = VallaZa.Wpf.Crm2011.Models.LogicalOperator.And, Visible = true });
                f.RaisePropertyChanged("Filters");
            }) });

            var ancestors = TextBlock.GetVisualAncestors<VallaZa.Wpf.Crm2011.FilterExpressionEditor>()
                .ToArray();
            // The first ancestor editor hosts this label itself, so the second one is the editor
            // of the enclosing group. For the top-level group there is no second one, and this is
            // null.
            var parentExpression = ancestors.Skip(1).FirstOrDefault();
            if (TextBlock.DataContext is VallaZa.Wpf.Crm2011.Models.FilterExpression)
            {
                // Ungroup lifts every sub-group and condition of this group into the enclosing
                // group, then drops the emptied group. It is enabled only when an enclosing group
                // exists. Each loop walks a snapshot, so items can be removed from the collection
                // they came from.
                menu.Add(new MenuItem
                {
                    Header = "Ungroup",
                    CommandParameter = fe,
                    Command = new RelayCommand((o) => {
                        VallaZa.Wpf.Crm2011.Models.FilterExpression fg = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                        VallaZa.Wpf.Crm2011.Models.FilterExpression f = parentExpression.DataContext as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                        foreach (var g in fg.Filters.ToArray())
                        {
                            fg.Filters.Remove(g);
                            f.Filters.Add(g);
                        }
                        foreach (var g in fg.Conditions.ToArray())
                        {
                            fg.Conditions.Remove(g);
                            f.Conditions.Add(g);
                        }
                        f.Filters.Remove(fg);
                    }, (o) => (parentExpression != null && parentExpression.DataContext is VallaZa.Wpf.Crm2011.Models.FilterExpression))
                });
            }

            // In a nested group, Clear removes the whole group from its parent and marks the
            // parent visible. At the top level there is no parent to remove it from, so the group
            // is emptied in place instead.
            menu.Add(new MenuItem { Header = "Clear", CommandParameter = fe, Command = new RelayCommand<VallaZa.Wpf.Crm2011.Models.FilterExpression>((f) => {
                if (parentExpression != null && parentExpression.DataContext is VallaZa.Wpf.Crm2011.Models.FilterExpression)
                {
                    var pe = parentExpression.DataContext as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                    pe.Visible = true;
                    pe.Filters.Remove(f);
                }
                else
                {
                    f.Filters.Clear();
                    f.Conditions.Clear();
                    f.Visible = true;
                }
            }) });

            menu.Add(new System.Windows.Controls.Separator());
            // Moves all conditions into one new sub-group. It is enabled only with two or more
            // conditions; for example, three conditions become one sub-group of three and the
            // group keeps none.
            menu.Add(new MenuItem { Header = "Group Clauses", CommandParameter = fe, Command = new RelayCommand((o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                var fe2 = new VallaZa.Wpf.Crm2011.Models.FilterExpression();
                foreach (var g in f.Conditions.ToArray())
                {
                    f.Conditions.Remove(g);
                    fe2.Conditions.Add(g);
                }
                f.Filters.Add(fe2);
                f.RaisePropertyChanged("Filters");
            }, (o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                return f.Conditions.Count > 1;
            }) });
            // The snapshot is taken before the new group is added, so the new group is never moved
            // into itself. The command is enabled only with at least two sub-groups.
            menu.Add(new MenuItem { Header = "Group Groups", CommandParameter = fe, Command = new RelayCommand((o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                var fe2 = new VallaZa.Wpf.Crm2011.Models.FilterExpression();
                foreach (var g in f.Filters.ToArray())
                {
                    f.Filters.Remove(g);
                    fe2.Filters.Add(g);
                }
                f.Filters.Add(fe2);
                f.RaisePropertyChanged("Filters");
            }, (o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                return f.Filters.Count > 1;
            }) });
            // Wraps both the sub-groups and the conditions in one new sub-group, which then
            // becomes the group's only child. It is enabled only when the group has at least one
            // of each.
            menu.Add(new MenuItem { Header = "Group All", CommandParameter = fe, Command = new RelayCommand((o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                var fe2 = new VallaZa.Wpf.Crm2011.Models.FilterExpression();
                foreach (var g in f.Filters.ToArray())
                {
                    f.Filters.Remove(g);
                    fe2.Filters.Add(g);
                }
                foreach (var g in f.Conditions.ToArray())
                {
                    f.Conditions.Remove(g);
                    fe2.Conditions.Add(g);
                }
                f.Filters.Add(fe2);
                f.RaisePropertyChanged("Filters");
            }, (o) => {
                VallaZa.Wpf.Crm2011.Models.FilterExpression f = o as VallaZa.Wpf.Crm2011.Models.FilterExpression;
                return f.Filters.Count > 0 && f.Conditions.Count > 0;
            }) });

            menu.Add(new System.Windows.Controls.Separator());
            // Without an enclosing QueryExpressionEditor there is no entity to pick attributes
            // from, so Add Clause is left out.
            var QueryExpressionParent = this.GetVisualAncestors<QueryExpressionEditor>().FirstOrDefault();
            if (QueryExpressionParent != null)
            {
                string entityname = QueryExpressionParent.EntityName;
                // Inside a link, clauses target the linked entity. Ancestors run from the nearest
                // up, so FirstOrDefault picks the LinkEntityEditor that encloses this group.
                LinkEntityEditor ancestorLinkEntityEditor = this.GetVisualAncestors().FirstOrDefault(f => f is LinkEntityEditor) as LinkEntityEditor;
                if (ancestorLinkEntityEditor != null)
                {
                    var le = ancestorLinkEntityEditor.DataContext as VallaZa.Wpf.Crm2011.Models.LinkEntity;
                    entityname = le.LinkToEntityName;
                }
                // The entity name is fixed when the menu opens, so the dialog lists that entity's
                // attributes. The dialog is owned by the containing window.
                menu.Add(new MenuItem { Header = "Add Clause", CommandParameter = fe, Command = new RelayCommand((o) => {
                    var attrDialog = new VallaZa.Wpf.Crm2011.Editors.AttributeSelector(entityname);
                    attrDialog.Owner = this.GetVisualAncestors<Window>().FirstOrDefault();
                    // Nothing is added when the dialog is cancelled or closes with no selection.
                    if (attrDialog.ShowDialog().GetValueOrDefault() && attrDialog.Selection != null)
                    {
                        var ce = new ConditionExpression()
                        {
                            AttributeName = attrDialog.Selection.LogicalName,
                            AttibuteEntity = MetadataCache.GetEntityMetadata(entityname).LogicalName,
                            Operator = VallaZa.Wpf.Crm2011.Models.ConditionOperator.Equal
                        };
                        // Equal is the default, but In is used whenever the attribute's available
                        // operators include it.
                        if (ce.AvailableOperators.FirstOrDefault(g => g.Value == VallaZa.Wpf.Crm2011.Models.ConditionOperator.In) != null)
                        {
                            ce.Operator = VallaZa.Wpf.Crm2011.Models.ConditionOperator.In;
                        }
                        // The value manager is chosen from the entity, attribute and operator, so
                        // it is set only once the operator is final.
                        ce.ValueManager = ConditionValueManagerFactory.ConditionManagerFor(ce.AttibuteEntity, ce.AttributeName, ce.Operator);
                        fe.Conditions.Add(ce);
                    }
                }) });
            }

            // Items are added only after the whole list is built.
            foreach (var m in menu)
            {
                TextBlock.ContextMenu.Items.Add(m);
            }
        }
    }
}
