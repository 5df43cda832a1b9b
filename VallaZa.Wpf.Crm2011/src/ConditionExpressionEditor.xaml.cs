/*
 * Lets a user pick the values of a query condition through dialogs, and gives each condition's
 * text a context menu for removing it. A click on the multi-value button finds the enclosing query
 * editor and the condition behind the button, then looks up the attribute's metadata in the cache.
 * Depending on the attribute type, it opens a record lookup or an option list, already filled with
 * the current values. When the user confirms, the chosen items are sorted by name or label and
 * written back into the condition's value manager. The loaded handler builds the menu from the
 * enclosing filter editor's filter.
 */
namespace VallaZa.Wpf.Crm2011
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using VallaZa.Wpf.Common;
    using VallaZa.Wpf.Crm2011.Models;
    using VallaZa.Wpf.Crm2011.Models.ConditionValueManagers;

    /// <summary>
    /// Interaction logic for ConditionExpressionEditor.xaml
    /// </summary>
    public partial class ConditionExpressionEditor : UserControl
    {
        #region Constructors

        public ConditionExpressionEditor()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Chooses the dialog by the attribute's type code. Lookup-like types and owner open the
        /// record selector, while state and any attribute with options open the option selector.
        /// Other attributes open nothing.
        /// </summary>
        private void btnMulti_Click(object sender, RoutedEventArgs e)
        {
            // The query editor supplies the connection string that the lookup dialog needs.
            QueryExpressionEditor queryExpressionEditor = this.GetVisualAncestors <QueryExpressionEditor>().First();

            // The condition comes from the data context of the editor around the clicked button,
            // not from this control's own context.
            ConditionExpression conditionExpression = (sender as Button).GetVisualAncestor <ConditionExpressionEditor>().DataContext as ConditionExpression;

            // Metadata is found first by the condition's entity and then by the attribute's
            // logical name.
            AtributeMetadata atributeMetadata = MetadataCache.GetEntityMetadata(
                conditionExpression.AttibuteEntity).Atributes.First(f => f.LogicalName == conditionExpression.AttributeName);

            if (atributeMetadata.AttributeTypeCode == AttributeTypeCode.Uniqueidentifier || atributeMetadata.AttributeTypeCode == AttributeTypeCode.Lookup || atributeMetadata.AttributeTypeCode == AttributeTypeCode.Customer)
            {
                var ls = new LookupSelector(queryExpressionEditor.ConnectionString);
                // The owner is the last active open window other than the new selector, so the
                // dialog sits over the window the user clicked in.
                ls.Owner = Application.Current.Windows.ToObservableCollection<Window>().Last(f => f.IsActive && f != ls);
                ls.Entity = atributeMetadata.LookupEntityNames;
                // Seeds the selector with the current references so they show as already chosen.
                ls.Selected = (conditionExpression.ValueManager as EntityReferenceConditionValueManager).Values.ToObservableCollection();
                // Values are replaced only when the dialog returns true, so cancelling leaves the
                // condition unchanged. Results are ordered by name.
                if (ls.ShowDialog() == true)
                {
                    (conditionExpression.ValueManager as EntityReferenceConditionValueManager).Values = ls.Selected.OrderBy(g => g.Name).ToList();
                }
            }
            else if (atributeMetadata.AttributeTypeCode == AttributeTypeCode.Owner)
            {
                var ls = new LookupSelector(queryExpressionEditor.ConnectionString);
                // Unlike the other branches, this owner lookup does not require the window to be
                // active.
                ls.Owner = Application.Current.Windows.ToObservableCollection<Window>().Last(f => f != ls);
                // Owner attributes search only the systemuser entity, whatever lookup names the
                // metadata lists.
                ls.Entity = new string[] { "systemuser" };
                ls.Selected = (conditionExpression.ValueManager as EntityReferenceConditionValueManager).Values.ToObservableCollection();
                if (ls.ShowDialog() == true)
                {
                    (conditionExpression.ValueManager as EntityReferenceConditionValueManager).Values = ls.Selected.OrderBy(g => g.Name).ToList();
                }
            }
            else if (atributeMetadata.AttributeTypeCode == AttributeTypeCode.State)
            {
                var os = new OptionSelector();
                // In and NotIn take several values, so the list allows extended selection. Every
                // other operator allows one item.
                if (conditionExpression.Operator == ConditionOperator.In || conditionExpression.Operator == ConditionOperator.NotIn)
                {
                    os.lb.SelectionMode = SelectionMode.Extended;
                }
                else
                {
                    os.lb.SelectionMode = SelectionMode.Single;
                }

                os.Owner = Application.Current.Windows.ToObservableCollection<Window>().Last(f => f.IsActive && f != os);
                // Options are shown sorted by label, and the same sorted list is searched when
                // restoring the current selection.
                var list = atributeMetadata.Options.OrderBy(f => f.Label).ToList();
                os.lb.ItemsSource = list;
                // State values are matched back to options by label, so a stored value named
                // "Active" selects the option labelled "Active".
                foreach (ValueReference vf in (conditionExpression.ValueManager as ValueReferenceConditionValueManager).Values)
                {
                    if (conditionExpression.Operator == ConditionOperator.In || conditionExpression.Operator == ConditionOperator.NotIn)
                    {
                        os.lb.SelectedItems.Add(list.First(f => f.Label == vf.Name));
                    }
                    else
                    {
                        // With single selection, each pass overwrites the selected item, so the
                        // last stored value wins.
                        os.lb.SelectedItem = list.First(f => f.Label == vf.Name);
                    }
                }

                // The chosen options are sorted by label and turned into references whose value is
                // the option's value string parsed as an int. For example, an option labelled
                // "Open" with value "0" becomes Name "Open", Value 0.
                if (os.ShowDialog() == true)
                {
#pragma warning disable SA1118 // ParameterMustNotSpanMultipleLines
                    (conditionExpression.ValueManager as ValueReferenceConditionValueManager).Values =
                        new List<ValueReference>(
                            os.lb.SelectedItems.Cast<Option>().OrderBy(f => f.Label).ToList().Select(
                                f => new ValueReference()
                                {
                                    Name = f.Label,
                                    Value = int.Parse(f.Value),
                                }));
#pragma warning restore SA1118 // ParameterMustNotSpanMultipleLines
                }
            }
            else
            {
                // Attributes without options get no dialog.
                if (atributeMetadata.Options != null && atributeMetadata.Options.Length > 0)
                {
                    var os = new OptionSelector();
                    if (conditionExpression.Operator == ConditionOperator.In || conditionExpression.Operator == ConditionOperator.NotIn)
                    {
                        os.lb.SelectionMode = SelectionMode.Extended;
                    }
                    else
                    {
                        os.lb.SelectionMode = SelectionMode.Single;
                    }

                    os.Owner = Application.Current.Windows.ToObservableCollection<Window>().Last(f => f.IsActive && f != os);
                    var list = atributeMetadata.Options.OrderBy(f => f.Label).ToList();
                    os.lb.ItemsSource = list;
                    // Here stored values are matched by number: a reference with Value 3 selects
                    // the option whose value string parses to 3.
                    foreach (ValueReference vf in (conditionExpression.ValueManager as ValueReferenceConditionValueManager).Values)
                    {
                        if (conditionExpression.Operator == ConditionOperator.In || conditionExpression.Operator == ConditionOperator.NotIn)
                        {
                            os.lb.SelectedItems.Add(list.First(f => int.Parse(f.Value) == vf.Value));
                        }
                        else
                        {
                            os.lb.SelectedItem = list.First(f => int.Parse(f.Value) == vf.Value);
                        }
                    }

                    if (os.ShowDialog() == true)
                    {
#pragma warning disable SA1118 // ParameterMustNotSpanMultipleLines
                        (conditionExpression.ValueManager as ValueReferenceConditionValueManager).Values =
                            new List<ValueReference>(
                                os.lb.SelectedItems.Cast<Option>().OrderBy(f => f.Label).ToList().Select(
                                    f => new ValueReference(
                                        f.Label,
                                        int.Parse(f.Value))));
#pragma warning restore SA1118 // ParameterMustNotSpanMultipleLines
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a condition's text block loads and replaces any existing context menu with a
        /// new one.
        /// </summary>
        private void Condition_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            textBlock.ContextMenu = new ContextMenu();
            ConditionExpression conditionExpression = textBlock.DataContext as ConditionExpression;
            var menuItems = new List<Control>();

            // The Delete entry is offered only when the text sits inside a filter editor.
            // Otherwise the menu stays empty.
            FilterExpressionEditor parentExpression = textBlock.GetVisualAncestors <FilterExpressionEditor>().FirstOrDefault();
            if (parentExpression != null)
            {
                // Delete removes this condition from the enclosing filter's condition list. The
                // condition object is captured when the menu is built.
                menuItems.Add(
                    new MenuItem()
                    {
                        Header = "Delete",
                        Command = new RelayCommand(
                            o =>
                        {
                            (parentExpression.DataContext as FilterExpression).Conditions.Remove(conditionExpression);
                        }),
                    });
            }

            foreach (Control menuItem in menuItems)
            {
                textBlock.ContextMenu.Items.Add(menuItem);
            }
        }

        #endregion Methods
    }
}
