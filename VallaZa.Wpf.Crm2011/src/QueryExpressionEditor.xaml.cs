/*
 * A WPF user control that exposes an EntityName dependency property, a ConnectionString property
 * and a LinkEntitiesChanged event. The constructor loads the XAML and subscribes to
 * DataContextChanged and Loaded. Those handlers have empty bodies, as does the EntityName change
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VallaZa.Wpf.Crm2011.Models;
using System.Xml.Serialization;
using Microsoft.Win32;


namespace VallaZa.Wpf.Crm2011
{
	/// <summary>
	/// Query Expression Editor for Dynamics CRM
	/// </summary>
	public partial class QueryExpressionEditor : UserControl
	{
        #region RaiseChanged
        public event EventHandler LinkEntitiesChanged;

        /// <summary>
        /// Being internal, the event can only be raised from this assembly; nothing happens when
        /// there are no subscribers.
        /// </summary>
        internal void RaiseLinkEntitiesChanged()
        {
            if (LinkEntitiesChanged != null)
            {
                LinkEntitiesChanged(this, EventArgs.Empty);
            }
        }
        #endregion


        #region AttributeMapping

        public string EntityName
        {
            get 
            { 
                return (string)GetValue(EntityNameProperty); 
            }
            set 
            { 
                SetValue(EntityNameProperty, value); 
            }
        }

        /// <summary>
        /// Registered with a change callback that does nothing, so setting EntityName only stores
        /// the value.
        /// </summary>
        public static readonly DependencyProperty EntityNameProperty =
            DependencyProperty.Register("EntityName", typeof(string), typeof(QueryExpressionEditor), new PropertyMetadata(
                new PropertyChangedCallback(PropertyChangedCallback)));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion AttributeMapping

        public ConnectionString ConnectionString { get; set; }

        public QueryExpressionEditor()
		{
			InitializeComponent();

            // Both subscriptions are made after InitializeComponent, so their handlers run for
            // changes and loading after the XAML is built.
            DataContextChanged += new DependencyPropertyChangedEventHandler(QueryExpressionEditor_DataContextChanged);

            Loaded += new RoutedEventHandler(QueryExpressionEditor_Loaded);

            
		}

        void QueryExpressionEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        void QueryExpressionEditor_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
