namespace VallaZa.SQLStudio
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using NLog;

    /// <summary>
    /// A most-recent-first list of at most ten entries, kept as XML in the user's application data.
    /// A file that cannot be read gives an empty list.
    /// </summary>
    public class RecentList<T>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly string file;
        private readonly XmlSerializer serializer;

        public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaZa", "SQLStudio");

        public RecentList(string name, params Type[] types)
        {
            file = Path.Combine(Folder, name);
            try
            {
                serializer = new XmlSerializer(typeof(List<T>), types);
                if (File.Exists(file))
                    using (var stream = File.OpenRead(file))
                        foreach (var item in (List<T>)serializer.Deserialize(stream))
                            Items.Add(item);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        public ObservableCollection<T> Items { get; } = new ObservableCollection<T>();

        /// <summary>
        /// Puts item first, dropping the entries that are the same, and saves the list.
        /// </summary>
        protected void Add(T item, Func<T, bool> same)
        {
            foreach (var old in Items.Where(same).ToList())
                Items.Remove(old);
            Items.Insert(0, item);
            while (Items.Count > 10)
                Items.RemoveAt(10);
            try
            {
                Directory.CreateDirectory(Folder);
                using (var stream = File.Create(file))
                    serializer.Serialize(stream, Items.ToList());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
