/*
 * A dialog that lists the ways the entity named by EntityName can be joined to other entities and
 * returns the row the user picks. On load, two BackgroundWorkers run side by side. One builds
 * "Lookups" and "Related" rows from the cached metadata into dg. The other asks the server for the
 * entity's relationships and builds one-to-many, many-to-one and many-to-many rows into dg2. Both
 * views share one Filter driven by tbFilter. The caller sets EntityName, ConnectionString and
 * LinkEntityIndex before showing the dialog, then reads LinkEntity when DialogResult is true.
 */
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using VallaZa.Wpf.Crm2011.Models;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;

namespace VallaZa.Wpf.Crm2011 {
  /// <summary>
  /// Interaction logic for PickRelationship.xaml
  /// </summary>
  public partial class PickRelationship : Window {
    public PickRelationship() {
      InitializeComponent();
      // Borrows the icon of the application's first window, so at least one window must already be
      // open.
      Icon = Application.Current.Windows[0].Icon;
      this.Loaded += PickRelationship_Loaded;
    }

    /// <summary>
    /// EntityName must be set before the window loads, since both the title and both workers depend
    /// on it.
    /// </summary>
    private void PickRelationship_Loaded(object sender, RoutedEventArgs e) {
      var em = MetadataCache.GetEntityMetadata(this.EntityName);
      this.Title = em.DisplayName + " Relationships";

      var bg = new BackgroundWorker();
      bg.DoWork += bg_DoWork;
      bg.RunWorkerCompleted += bg_RunWorkerCompleted;

      var bg2 = new BackgroundWorker();
      bg2.DoWork += bg2_DoWork;
      bg2.RunWorkerCompleted += bg2_RunWorkerCompleted;

      // Each busy adorner stays up until its own completion handler clears it.
      ac.IsAdornerVisible = true;
      ac2.IsAdornerVisible = true;

      // The workers are independent and may finish in either order; each fills only its own grid.
      bg.RunWorkerAsync();
      bg2.RunWorkerAsync();

      tbFilter.Focus();

    }

    /// <summary>
    /// This works off of the metadata in the cache, which isn't too slow, but does a bunch of "Linq" calls which don't neccessarily run on the UI thread. SO 
    /// you need to pull these into the lists and bind after a worker is done.
    /// </summary>
    private void bg_DoWork(object sender, DoWorkEventArgs e) {
      // Builds one row per pair of lookup attribute and target entity. An attribute that can point
      // at two entities yields two rows with the same alias, for example "parentid2" when
      // LinkEntityIndex is 2.
      var metadata = MetadataCache.GetEntityMetadata(this.EntityName);
      List<LinkEntity> results = new List<LinkEntity>();
      foreach (var attr in metadata.Atributes.Where(f => f.LookupEntityNames != null && f.LookupEntityNames.Length > 0 && f.AttributeTypeCode != Models.AttributeTypeCode.Virtual && f.IsValidForAdvancedFind == true)) {
        //figure out what entitis this lookup points to
        foreach (var entityname in attr.LookupEntityNames) {
          //figure out metadata for that entity so we can get the correct attribute for the link.
          var entitymetadata = MetadataCache.GetEntityMetadata(entityname);
          // Joins this entity's lookup column to the target's primary id. DisplayNameTo is the
          // empty string rather than null because Filter calls Contains on it.
          var le = new LinkEntity() { EntityAlias = attr.LogicalName + LinkEntityIndex, LinkFromEntityName = this.EntityName, LinkFromAttributeName = attr.LogicalName, LinkToEntityName = entityname, LinkToAttributeName = entitymetadata.PrimaryIdAttribute, LinkType = "Lookups", DisplayNameFrom = attr.DisplayName, DisplayName = string.Format("[{0}] {1}", LinkEntityIndex, attr.DisplayName), DisplayNameTo = "" };
          results.Add(le);
        }
      }
      //find entities that have attributes that point to this entity
      foreach (var res in MetadataCache.GetAllEntityMetadata().SelectMany(f => f.Atributes, (a, b) => new { Entity = a, Atribute = b }).Where(f => f.Atribute.IsValidForAdvancedFind == true && f.Atribute.LookupEntityNames != null && f.Atribute.LookupEntityNames.Contains(this.EntityName))) {
        // The alias joins entity and attribute names because several entities may have a lookup
        // with the same logical name.
        var le = new LinkEntity() { EntityAlias = res.Entity.LogicalName + res.Atribute.LogicalName + LinkEntityIndex, LinkFromEntityName = this.EntityName, LinkFromAttributeName = metadata.PrimaryIdAttribute, LinkToEntityName = res.Entity.LogicalName, LinkToAttributeName = res.Atribute.LogicalName, LinkType = "Related", DisplayNameFrom = string.Format("{0} ({1})", res.Entity.CollectionDisplayName, res.Atribute.DisplayName), DisplayName = string.Format("[{0}] {1} ({2})", LinkEntityIndex, res.Entity.CollectionDisplayName, res.Atribute.DisplayName), DisplayNameTo = "" };
        results.Add(le);
      }
      // The list reaches bg_RunWorkerCompleted on the UI thread, where it is bound to dg.
      e.Result = results;
    }

    private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // The view wraps the worker's list, hides rows that Filter rejects, and orders the rest by
      // DisplayNameFrom.
      var lcv = new ListCollectionView(e.Result as List<LinkEntity>);
      lcv.Filter = Filter;
      lcv.SortDescriptions.Add(new SortDescription("DisplayNameFrom", ListSortDirection.Ascending));
      dg.ItemsSource = lcv;

      ac.IsAdornerVisible = false;
    }


    private void bg2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // A failed server call is shown and leaves the Relationships tab empty.
      if (e.Error != null) {
        ac2.IsAdornerVisible = false;
        Dialog.Open(this, "Relationships", e.Error.Message);
        return;
      }
      // The response produced by bg2_DoWork.
      var response = e.Result as RetrieveEntityResponse;
      var list = new List<LinkEntity>();

      //many-to-one relationships point to us
      foreach (var otmr in response.EntityMetadata.ManyToOneRelationships.Where(f => f.IsValidForAdvancedFind == true)) {
        if (otmr.ReferencingEntity == this.EntityName) {
          var m = new LinkEntity() { EntityAlias = otmr.SchemaName + this.LinkEntityIndex, LinkFromEntityName = otmr.ReferencingEntity, LinkFromAttributeName = otmr.ReferencingAttribute, LinkToEntityName = otmr.ReferencedEntity, LinkToAttributeName = otmr.ReferencedAttribute, LinkType = "Many To One" };
          list.Add(m);
        }
        if (otmr.ReferencedEntity == this.EntityName) {
          var m2 = new LinkEntity() { EntityAlias = otmr.SchemaName + this.LinkEntityIndex, LinkFromEntityName = otmr.ReferencedEntity, LinkFromAttributeName = otmr.ReferencedAttribute, LinkToEntityName = otmr.ReferencingEntity, LinkToAttributeName = otmr.ReferencingAttribute, LinkType = "Many To One" };
          list.Add(m2);
        }
      }

      //one to many we point to 
      foreach (var otmr in response.EntityMetadata.OneToManyRelationships.Where(f => f.IsValidForAdvancedFind == true)) {
        if (otmr.ReferencingEntity == this.EntityName) {
          var q = new LinkEntity() { EntityAlias = otmr.SchemaName + this.LinkEntityIndex, LinkFromEntityName = otmr.ReferencingEntity, LinkFromAttributeName = otmr.ReferencingAttribute, LinkToEntityName = otmr.ReferencedEntity, LinkToAttributeName = otmr.ReferencedAttribute, LinkType = "One To Many" };
          list.Add(q);
        }
        if (otmr.ReferencedEntity == this.EntityName) {
          // Unlike the other relationship rows, this alias starts with the referencing entity's
          // name instead of the schema name.
          var q2 = new LinkEntity() { EntityAlias = otmr.ReferencingEntity + this.LinkEntityIndex, LinkFromEntityName = otmr.ReferencedEntity, LinkFromAttributeName = otmr.ReferencedAttribute, LinkToEntityName = otmr.ReferencingEntity, LinkToAttributeName = otmr.ReferencingAttribute, LinkType = "One To Many" };
          list.Add(q2);
        }
      }

      //many to many we point to 
      foreach (var mtmr in response.EntityMetadata.ManyToManyRelationships.Where(f => f.IsValidForAdvancedFind == true)) {
        // Many-to-many rows join to the intersect entity, not directly to the entity on the far
        // side: this entity's id to its own column in the intersect entity.
        if (mtmr.Entity1LogicalName == this.EntityName) {
          // Joins this entity's primary id to its column in the intersect entity. If both sides
          // are this entity, two rows with the same alias are added.
          var w = new LinkEntity() { EntityAlias = mtmr.IntersectEntityName + this.LinkEntityIndex, LinkFromEntityName = mtmr.Entity1LogicalName, LinkFromAttributeName = response.EntityMetadata.PrimaryIdAttribute, LinkToEntityName = mtmr.IntersectEntityName, LinkToAttributeName = mtmr.Entity1IntersectAttribute, LinkType = "Many To Many" };
          list.Add(w);
        }
        if (mtmr.Entity2LogicalName == this.EntityName) {
          var w2 = new LinkEntity() { EntityAlias = mtmr.IntersectEntityName + this.LinkEntityIndex, LinkFromEntityName = mtmr.Entity2LogicalName, LinkFromAttributeName = response.EntityMetadata.PrimaryIdAttribute, LinkToEntityName = mtmr.IntersectEntityName, LinkToAttributeName = mtmr.Entity2IntersectAttribute, LinkType = "Many To Many" };
          list.Add(w2);
        }
      }

      //cleanup attribute names (get display names)
      foreach (var m in list) {
        var linkFromEntity = MetadataCache.GetEntityMetadata(m.LinkFromEntityName);
        if (linkFromEntity != null) {
          var linkFromAttr = linkFromEntity.Atributes.FirstOrDefault(f => f.LogicalName == m.LinkFromAttributeName);
          if (linkFromAttr != null) {
            if (m.LinkFromEntityName == this.EntityName) {
              m.DisplayNameFrom = linkFromAttr.DisplayName;
            } else {
              m.DisplayNameFrom = string.Format("{0} ({1})", linkFromAttr.DisplayName, linkFromEntity.DisplayName);
            }
          }
        }
        if (m.DisplayNameFrom == null) {
          m.DisplayNameFrom = string.Format("{0} ({1})", m.LinkFromAttributeName, m.LinkFromEntityName);
        }

        var entityto = MetadataCache.GetEntityMetadata(m.LinkToEntityName);
        if (entityto != null) {
          var linkToAttr = entityto.Atributes.FirstOrDefault(f => f.LogicalName == m.LinkToAttributeName);
          if (linkToAttr != null) {
            if (m.LinkToEntityName == this.EntityName) {
              m.DisplayNameTo = linkToAttr.DisplayName;
            } else {
              m.DisplayNameTo = string.Format("{0} ({1})", linkToAttr.DisplayName, entityto.DisplayName);
            }
          }
        }
        if (m.DisplayNameTo == null) {
          m.DisplayNameTo = string.Format("{0} ({1})", m.LinkToAttributeName, m.LinkToEntityName);
        }
        // The shown text prefixes the index and joins both sides, for example "[2] Owner = Owner
        // (User)".
        m.DisplayName = string.Format("[{0}] {1} = {2}", LinkEntityIndex, m.DisplayNameFrom, m.DisplayNameTo);
      }


      // Rows are grouped by LinkType, then sorted by DisplayNameFrom and DisplayNameTo.
      var lcv = new ListCollectionView(list);
      lcv.Filter = Filter;
      lcv.GroupDescriptions.Add(new PropertyGroupDescription("LinkType"));
      lcv.SortDescriptions.Add(new SortDescription("DisplayNameFrom", ListSortDirection.Ascending));
      lcv.SortDescriptions.Add(new SortDescription("DisplayNameTo", ListSortDirection.Ascending));
      dg2.ItemsSource = lcv;

      ac2.IsAdornerVisible = false;
    }

    /// <summary>
    /// With no filter text every row shows. Otherwise a row shows when any of its display or
    /// logical names contains the text, ignoring case; for example "acc" matches a LinkToEntityName
    /// of "account".
    /// </summary>
    private bool Filter(object o) {
      if (string.IsNullOrEmpty(this.tbFilter.Text)) {
        return true;
      }
      // All seven fields checked below are set to non-null strings by both row builders.
      LinkEntity metadata = o as LinkEntity;
      if (metadata.DisplayName.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.DisplayNameFrom.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.DisplayNameTo.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.LinkFromAttributeName.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.LinkFromEntityName.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.LinkToAttributeName.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }
      if (metadata.LinkToEntityName.Contains(this.tbFilter.Text, StringComparison.CurrentCultureIgnoreCase)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Runs on a worker thread with its own OrganizationService built from ConnectionString. An
    /// exception thrown here arrives as e.Error in bg2_RunWorkerCompleted. RetrieveAsIfPublished
    /// false asks only for published metadata.
    /// </summary>
    private void bg2_DoWork(object sender, DoWorkEventArgs e) {
      var service = new OrganizationService(CrmConnection.Parse(this.ConnectionString.GetOrganizationCrmConnectionString()));
      var request = new RetrieveEntityRequest() { EntityFilters = EntityFilters.Relationships, LogicalName = this.EntityName, RetrieveAsIfPublished = false };
      e.Result = service.Execute(request) as RetrieveEntityResponse;
    }

    /// <summary>
    /// Tab index 0 is the cached-metadata grid and any other index is the server grid. The value is
    /// null when that grid has no selection.
    /// </summary>
    public LinkEntity LinkEntity {
      get {
        if (this.tc.SelectedIndex == 0) {
          return this.dg.SelectedItem as LinkEntity;
        } else {
          return this.dg2.SelectedItem as LinkEntity;
        }
      }
    }

    public ConnectionString ConnectionString { get; set; }
    /// <summary>
    /// This value is appended to aliases and shown as "[n]". OK_Click raises it by one after the
    /// rows have already been built with the old value.
    /// </summary>
    public int LinkEntityIndex { get; set; }
    public string EntityName { get; set; }

    /// <summary>
    /// The selected row still carries the index it was built with; only the property moves on.
    /// </summary>
    private void OK_Click(object sender, RoutedEventArgs e) {
      this.LinkEntityIndex++;
      this.DialogResult = true;
    }

    /// <summary>
    /// Rows are hooked when loaded and unhooked when unloaded, so a recycled row container never
    /// holds the handler twice.
    /// </summary>
    private void dg_LoadingRow(object sender, DataGridRowEventArgs e) {
      e.Row.MouseDoubleClick += Row_MouseDoubleClick;
    }

    private void dg_UnloadingRow(object sender, DataGridRowEventArgs e) {
      e.Row.MouseDoubleClick -= Row_MouseDoubleClick;
    }

    /// <summary>
    /// A double-click on any row accepts it just as OK does.
    /// </summary>
    private void Row_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      OK_Click(null, null);
    }

    /// <summary>
    /// Refresh runs Filter again over each view. Either grid may still be unbound while its worker
    /// is running.
    /// </summary>
    private void tbFilter_TextChanged(object sender, TextChangedEventArgs e) {
      if (dg.ItemsSource != null) {
        (dg.ItemsSource as ListCollectionView).Refresh();
      }
      if (dg2.ItemsSource != null) {
        (dg2.ItemsSource as ListCollectionView).Refresh();
      }
    }
  }
}
