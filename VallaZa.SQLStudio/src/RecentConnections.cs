namespace VallaZa.SQLStudio
{
    using System;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// The connections used last; each connector is saved as XML of its own type.
    /// </summary>
    public class RecentConnections : RecentList<IConnect>
    {
        public RecentConnections() : base("RecentConnections.xml", PluginManager.SupportedTypes())
        {
        }

        /// <summary>
        /// A connection gets an Id when first opened; an edited copy keeps it and replaces its entry.
        /// With changeTitle the main window's title names the connection.
        /// </summary>
        public void Opened(IConnect connect, bool changeTitle)
        {
            if (connect.Id == Guid.Empty)
                connect.Id = Guid.NewGuid();
            Add(connect, c => c.Id == connect.Id);
            if (changeTitle)
                ViewModel.Instance.Title = connect.ApplicationTitle + " - VallaZa SQL Studio";
        }
    }
}
