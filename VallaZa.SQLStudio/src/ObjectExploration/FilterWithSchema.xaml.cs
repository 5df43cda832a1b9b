/*
 * Dialog for picking which schemas to show, plus a name text, with the nested Filter as its view
 * model. A Filter holds a list of SelectableItem options and a SelectAllItem that watches those
 * same items. Toggling the select-all entry writes to every option, and any change to an option
 * makes the select-all entry report its state again. OK sets DialogResult to true, and the caller
 * then reads Text and SelectedOptions from the Filter it set as DataContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.ObjectExploration
{
    /// <summary>
    /// Interaction logic for FilterWithSchema.xaml
    /// </summary>
    public partial class FilterWithSchema : Window
    {
        public FilterWithSchema()
        {
            InitializeComponent();
            // The window's icon is copied from the first window in the application's Windows
            // collection.
            Icon = Application.Current.Windows[0].Icon;
            // Loaded, GotFocus and Activated all move keyboard focus to tb, so typing goes
            // straight into the text box whenever the dialog opens or is re-activated.
            Loaded += FilterWithSchema_Loaded;
            GotFocus += FilterWithSchema_GotFocus;
            Activated += FilterWithSchema_Activated;
        }

        private void FilterWithSchema_Activated(object sender, EventArgs e)
        {
            tb.Focus();
        }

        /// <summary>
        /// GotFocus is a bubbling routed event, so focus arriving at any element inside the window
        /// also reaches this handler and is moved back to tb.
        /// </summary>
        private void FilterWithSchema_GotFocus(object sender, RoutedEventArgs e)

        {
            tb.Focus();
        }

        private void FilterWithSchema_Loaded(object sender, RoutedEventArgs e)
        {
            tb.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        public class SelectAllItem : INotifyPropertyChanged
        {
            /// <summary>
            /// This is the same list instance the owning Filter holds in Options, so reads and
            /// writes here act on the real options.
            /// </summary>
            private List<SelectableItem> _items;

            public string Text { get { return "Select All"; } }

            public SelectAllItem(List<SelectableItem> items)
            {
                _items = items;
                foreach (var v in _items)
                {
                    // Each option is subscribed once, here, so options added to the list later are
                    // not watched.
                    v.PropertyChanged += v_PropertyChanged;
                }
            }

            /// <summary>
            /// Reacts to every property change of an item, Text included, not only Selected.
            /// </summary>
            void v_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                RaisePropertyChanged("Selected");
            }

            public bool Selected
            {
                // True only when every option is selected; for an empty list All returns true, so
                // the box shows checked.
                get { return _items.All(g => g.Selected); }
                set
                {
                    foreach (var item in _items)
                    {
                        // Each item raises its own change only when its value actually flips, and
                        // each such change re-raises Selected here through v_PropertyChanged. For
                        // example, with 3 options of which 1 already has the new value, Selected
                        // is raised twice by the items and once more below.
                        item.Selected = value;
                    }
                    RaisePropertyChanged("Selected");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string n)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(n));
            }
        }

        public class SelectableItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string n)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(n));
            }

            private string _Text;

            public string Text
            {
                get { return _Text; }
                set
                {
                    if (_Text != value)
                    {
                        _Text = value;
                        RaisePropertyChanged("Text");
                    }
                }
            }

            private bool _Selected;

            public bool Selected
            {
                get { return _Selected; }
                set
                {
                    // The equality guard means writes that change nothing raise no event, so
                    // SelectAllItem is not notified for them.
                    if (_Selected != value)
                    {
                        _Selected = value;
                        RaisePropertyChanged("Selected");
                    }
                }
            }
        }

        public class Filter : INotifyPropertyChanged
        {
            private SelectAllItem _SelectAll;

            public SelectAllItem SelectAll
            {
                get => _SelectAll;
                private set
                {
                    _SelectAll = value;
                    RaisePropertyChanged("SelectAll");
                }
            }

            /// <summary>
            /// Builds new SelectableItem instances with the same Text and Selected values. Edits
            /// made in the dialog therefore leave the source Filter untouched until the caller
            /// adopts this copy.
            /// </summary>
            public Filter(Filter source)
            {
                Text = source.Text;
                Options = source.Options.Select(g => new SelectableItem() { Text = g.Text, Selected = g.Selected })
                    .ToList();
                SelectAll = new SelectAllItem(Options);
            }

            public Filter(IEnumerable<string> options)
            {
                // Options are sorted with the default string comparer and all start selected, so a
                // fresh filter shows everything.
                Options = options.OrderBy(g => g).Select(g => new SelectableItem() { Text = g, Selected = true })
                    .ToList();
                SelectAll = new SelectAllItem(Options);
            }

            public Filter(IEnumerable<SelectableItem> options)
            {
                // ToList copies the sequence into a new list but keeps the given item instances,
                // so selections made through this Filter show on those items too.
                Options = options.ToList();
                SelectAll = new SelectAllItem(Options);
            }

            private string _Filter;

            public string Text
            {
                get { return _Filter; }
                set
                {
                    if (_Filter != value)
                    {
                        _Filter = value;
                        RaisePropertyChanged("Text");
                    }
                }
            }

            private List<SelectableItem> _Options;

            public List<SelectableItem> Options
            {
                get { return _Options; }
                set
                {
                    // Assigning a new list does not rebuild SelectAll, which stays tied to the
                    // list given at construction.
                    if (_Options != value)
                    {
                        _Options = value;
                        RaisePropertyChanged("Options");
                    }
                }
            }

            public IEnumerable<string> SelectedOptions
            {
                get
                {
                    // A lazy query that is evaluated on each enumeration, so it reflects the
                    // selections at the moment it is read; callers that need a fixed set copy it.
                    return Options.Where(g => g.Selected).Select(g => g.Text);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string n)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(n));
            }
        }
    }
}
