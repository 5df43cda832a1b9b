/*
 * Keeps the recent connections in Source and mirrors them to an XML file holding a
 * RecentConnection array. Reload reads the file on the calling thread and ReloadAsync on a
 * BackgroundWorker, and both keep at most the first 20 entries. Opened moves a connection to the
 * top, adding it when new, and Remove drops it. Both then rewrite the whole file through Save.
 */
using System.Collections.ObjectModel;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using VallaZa.Wpf.Crm2011;

namespace VallaZa.Wpf.Common
{
    public class RecentConnectionList
    {
        #region Fields

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Path of the XML file, both read and overwritten.
        /// </summary>
        private string File;

        #endregion Fields

        #region Constructors

        public RecentConnectionList(string file)
        {
            Source = new ObservableCollection<RecentConnection>();
            File = file;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Source is cleared only after the file deserializes, so a missing or unreadable file
        /// leaves the current entries. Read errors are logged.
        /// </summary>
        public void Reload()
        {
            try
            {
                if (System.IO.File.Exists(File))
                {
                    using (FileStream stream = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer xmls = new XmlSerializer(typeof(RecentConnection[]));
                        var list = (RecentConnection[])xmls.Deserialize(stream);
                        Source.Clear();
                        foreach (var connection in list.Take(20))
                        {
                            Source.Add(connection);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not load recent connections");
            }
        }

        /// <summary>
        /// The file is read on a worker thread, and Source is filled in RunWorkerCompleted.
        /// BackgroundWorker raises that event on the starting thread when it has a synchronization
        /// context, such as the WPF dispatcher. A missing file leaves Result null and a read error
        /// sets e.Error; either way Source stays as it was and nothing is logged.
        /// </summary>
        public void ReloadAsync()
        {
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (s, e) =>
            {
                if (System.IO.File.Exists(e.Argument.ToString()))
                {
                    using (FileStream stream = new FileStream(e.Argument.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer xmls = new XmlSerializer(typeof(RecentConnection[]));
                        var list = (RecentConnection[])xmls.Deserialize(stream);
                        e.Result = list;
                    }
                }
            };
            bg.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error == null && e.Result != null)
                {
                    var list = (RecentConnection[])e.Result;
                    Source.Clear();
                    foreach (var connection in list.Take(20))
                    {
                        Source.Add(connection);
                    }
                }
            };
            bg.RunWorkerAsync(File);
        }

        /// <summary>
        /// Entries match when GetOrganizationCrmConnectionString(false) gives equal strings. A
        /// match moves to index 0 and keeps its old name, while a new entry is inserted at 0 under
        /// name. Source can pass 20 here, since only loading trims it.
        /// </summary>
        public void Opened(string name, ConnectionString connection)
        {
            RecentConnection rc = this.Source.FirstOrDefault(f => f.connection.GetOrganizationCrmConnectionString(false) == connection.GetOrganizationCrmConnectionString(false));
            if (rc != null)
            {
                this.Source.Remove(rc);
                this.Source.Insert(0, rc);
            }
            else
            {
                this.Source.Insert(0, new RecentConnection(name, connection));
            }
            this.Save();
        }

        public void Remove(ConnectionString connection)
        {
            RecentConnection rc = this.Source.FirstOrDefault(f => f.connection.GetOrganizationCrmConnectionString(false) == connection.GetOrganizationCrmConnectionString(false));
            if (rc != null)
            {
                this.Source.Remove(rc);
            }
            this.Save();
        }

        /// <summary>
        /// FileMode.Create truncates the file, so it is replaced by the current Source. Errors are
        /// logged and Source is left unchanged.
        /// </summary>
        private void Save()
        {
            try
            {
                using (FileStream stream = new FileStream(File, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    XmlSerializer xmls = new XmlSerializer(typeof(RecentConnection[]));
                    xmls.Serialize(stream, this.Source.ToArray());
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not save recent connections");
            }
        }

        #endregion Methods

        #region Properties

        public ObservableCollection<RecentConnection> Source { get; private set; }

        #endregion Properties
    }
}
