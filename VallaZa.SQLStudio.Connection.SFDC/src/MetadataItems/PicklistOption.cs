/*
 * Shows one allowed value of a picklist field as a leaf in the metadata tree. It displays the
 * label with the stored value in brackets when the two differ, otherwise just the value. Dragging
 * it always inserts the stored value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VallaZa.SQLStudio.Connection.SFDC.MetadataItems
{
    public class PicklistOption : IMetadataItem
    {
        private VallaZa.SFDC.Models.fieldpicklistmetadata option;

        public PicklistOption(VallaZa.SFDC.Models.fieldpicklistmetadata o)
        {
            this.option = o;
        }
        

        public List<MetadataAction> Actions
        {
            get { return new List<MetadataAction>(); }
        }

        public string DisplayName
        {
            get
            {
                // For example, label "Closed Won" with value "Won" shows "Closed Won (Won)", while
                // matching label and value show just "Won".
                if (option.value != option.label)
                {
                    return string.Format("{0} ({1})", option.label, option.value); 
                }
                return option.value;
            }
        }

        public string DragText
        {
            // The stored value, not the label, is what a query must compare against.
            get { return option.value; }
        }

        public string IconPath
        {
            // No icon is given for picklist options.
            get { return null; }
        }

        public bool IsExpandable
        {
            get { return false; }
        }

        public bool ShowFilter
        {
            get { return false; }
        }

        public bool ShowRefresh
        {
            get { return false; }
        }
    }
}
