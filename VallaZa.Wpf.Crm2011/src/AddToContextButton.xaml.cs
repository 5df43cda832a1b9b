/*
 * Adds query pieces from a small button control that sits inside the query editors. The button
 * finds its editors by walking up the visual tree instead of holding references. Adding a
 * condition opens an attribute picker. The condition then goes into the criteria of the nearest
 * link entity, or into the root query when there is none. Adding a link entity opens a
 * relationship picker, attaches the new link under this button's own data context and then tells
 * the root editor that its links changed.
 */
#region Imports

using VallaZa.Wpf.Common;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.XPath;
using QXP = Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Metadata;
using VallaZa.Wpf.Crm2011.Models;
using VallaZa.Wpf.Crm2011.Models.ConditionValueManagers;

#endregion Imports

namespace VallaZa.Wpf.Crm2011 {
    /// <summary>
    /// Interaction logic for AddToContextButton.xaml
    /// </summary>
    public partial class AddToContextButton : UserControl {

        public AddToContextButton() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The nearest LinkEntityEditor ancestor wins: the condition targets that link's entity and
        /// LinkCriteria. Only when no such editor exists does it fall back to the root
        /// QueryExpressionEditor, which must then be present.
        /// </summary>
        private void AddCondition_Click(object sender, RoutedEventArgs e) {

            var queryExpressionEditor = this.GetVisualAncestors<QueryExpressionEditor>().FirstOrDefault();
            var linkEntityEditor = this.GetVisualAncestors<LinkEntityEditor>().FirstOrDefault();

            string entityName = string.Empty;
            FilterExpression filter = null;

            if (linkEntityEditor != null) {
                entityName = (linkEntityEditor.DataContext as LinkEntity).LinkToEntityName;
                filter = (linkEntityEditor.DataContext as LinkEntity).LinkCriteria;
            }
            else {
                entityName = queryExpressionEditor.EntityName;
                filter = (queryExpressionEditor.DataContext as QueryExpression).Criteria;
            }

            var attributeSelector = new Editors.AttributeSelector(entityName);
            attributeSelector.Owner = this.GetVisualAncestors<Window>().FirstOrDefault();
            // ShowDialog returns a nullable bool, and null counts as cancel. A condition is added
            // only when the dialog is confirmed with a selected attribute.
            if ((attributeSelector.ShowDialog() ?? false) && (attributeSelector.Selection != null)) {
                var condition = new ConditionExpression() {
                    AttributeName = attributeSelector.Selection.LogicalName,
                    AttibuteEntity = Crm2011.MetadataCache.GetEntityMetadata(entityName).LogicalName,
                };

                // In is used as the default when the attribute's operator list offers it, and
                // Equal otherwise.
                if (condition.AvailableOperators.FirstOrDefault(g => g.Value == ConditionOperator.In) != null) {
                    condition.Operator = ConditionOperator.In;
                }
                else {
                    condition.Operator = ConditionOperator.Equal;
                }

                // The value manager depends on entity, attribute and operator, so it is created
                // only after Operator has been chosen.
                condition.ValueManager = ConditionValueManagerFactory.ConditionManagerFor(condition.AttibuteEntity, condition.AttributeName, condition.Operator);

                filter.Conditions.Add(condition);
            }
        }

        /// <summary>
        /// The root query's AliasIndex is handed to the picker as LinkEntityIndex, so links made
        /// from any nesting level draw from one shared counter.
        /// </summary>
        private void AddLinkEntity_Click(object sender, RoutedEventArgs e) {

            var queryExpressionEditor = this.GetVisualAncestors<QueryExpressionEditor>().FirstOrDefault();

            var relationshipPicker = new PickRelationship();
            relationshipPicker.ConnectionString = queryExpressionEditor.ConnectionString;
            relationshipPicker.LinkEntityIndex = (queryExpressionEditor.DataContext as QueryExpression).AliasIndex;
            relationshipPicker.Owner = this.GetVisualAncestors<Window>().FirstOrDefault();


            // The picker starts from the entity this button belongs to: the link's target entity
            // when nested, or the root query's entity.
            if (this.DataContext is LinkEntity) {
                var linkEntity = this.DataContext as LinkEntity;
                relationshipPicker.EntityName = linkEntity.LinkToEntityName;
            }
            else if (this.DataContext is QueryExpression) {
                /* Try to set the default of the selector to a new link entity based on the table */
                // The new link starts from the root query's entity when the button sits directly
                // on the query.
                relationshipPicker.EntityName = this.GetVisualAncestors<QueryExpressionEditor>().First().EntityName;
            }

            var result = relationshipPicker.ShowDialog();
            if (result == true) {
                (queryExpressionEditor.DataContext as QueryExpression).AliasIndex++;

                if (this.DataContext is LinkEntity) {
                    var linkEntity = this.DataContext as LinkEntity;
                    // The property-changed notification is raised by hand after adding to the
                    // collection, and the root editor is notified as well.
                    linkEntity.LinkEntities.AddNotNull(relationshipPicker.LinkEntity);
                    linkEntity.RaisePropertyChanged("LinkEntities");
                }
                else if (this.DataContext is QueryExpression) {
                    var query = this.DataContext as QueryExpression;
                    query.LinkEntities.AddNotNull(relationshipPicker.LinkEntity);
                    query.RaisePropertyChanged("LinkEntities");
                }

                queryExpressionEditor.RaiseLinkEntitiesChanged();
            }
        }

        /// <summary>
        /// Opens the image's context menu on a left click, which WPF otherwise shows only on a
        /// right click.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var image = sender as Image;
            image.ContextMenu.IsOpen = true;
        }
    }
}
