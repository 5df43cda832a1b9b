/*
 * Keeps a connection string as an ordered list of parts and joins them with ";". Ready is
 * recomputed whenever a part is added, removed or raises PropertyChanged, and it is true only when
 * there is at least one part and every part has a non-empty Name. ConnectionString gives the
 * unencoded text, while DisplayName and ToString() give the encoded text.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Collections.Specialized;
using System.Linq;

namespace VallaZa.SQLStudio.Connection
{	
	public class PartsConnectionDetails : IConnectionString, INotifyPropertyChanged
	{
    private string _Title;
    private ObservableCollection<ConnectionStringPart> _Parts;
		private bool _Ready;

		public PartsConnectionDetails()
		{
			Parts = new ObservableCollection<ConnectionStringPart>();
			Parts.CollectionChanged += new NotifyCollectionChangedEventHandler(Parts_CollectionChanged);
		}

    public override string Title
    {
      get
      {
        return _Title;
      }
      set
      {
        if (_Title != value)
        {
          _Title = value;
          RaisePropertyChanged("Title");
        }
      }
    }

    void Parts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				// Listening to each added part lets a later change to a part's Name update Ready.
				foreach (INotifyPropertyChanged dt in e.NewItems)
				{
					dt.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
				}
			}

			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged dr in e.OldItems)
				{
					dr.PropertyChanged -= Item_PropertyChanged;
				}
			}

			// For example, two parts where one has an empty Name give false, and no parts give
			// false.
			Ready = Parts.Count > 0 && Parts.All(g => !String.IsNullOrEmpty(g.Name));
		}

		void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Ready = Parts.Count > 0 && Parts.All(g => !String.IsNullOrEmpty(g.Name));
		}

		public ObservableCollection<ConnectionStringPart> Parts
		{
			get { return _Parts; }
			set
			{
				if (_Parts != value)
				{
					_Parts = value;
					RaisePropertyChanged("Parts");
				}
			}
		}

		public override bool Ready
		{
			get { return _Ready; }
			set
			{
				if (_Ready != value)
				{
					_Ready = value;
					RaisePropertyChanged("Ready");
				}
			}
		}

		public string ToString(bool EncodedOutput)
		{
			// Parts whose text is "a=1" and "b=2" give "a=1;b=2", and an empty list gives an empty
			// string.
			return String.Join(";", Parts.Select(g => g.ToString(EncodedOutput)));
		}

		public override string ToString()
		{
			return ToString(true);
		}

		[XmlIgnore]
		public override string ConnectionString
		{
			get { return ToString(false); }
			set { }
		}

		[XmlIgnore]
		public override string DisplayName
		{
			get { return ToString(true); }
		}

		public event PropertyChangedEventHandler PropertyChanged;
		internal void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public override void Reset()
		{
			// Clear raises CollectionChanged, so Parts_CollectionChanged sets Ready to false.
			Parts.Clear();
		}
	}
}
