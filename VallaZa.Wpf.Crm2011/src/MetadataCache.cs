/*
 * Keeps one process-wide, lock-guarded table of entity metadata, keyed by lower-case logical name,
 * for whichever CRM server was loaded last. LoadAllEntities is the entry point: it shows a
 * progress window and reads the per-server XML file kept under the user's application data. When
 * allowed, it asks the server for its metadata timestamp. It downloads every entity with its
 * attributes when the file is missing, stale, or in a different cache format. Downloaded data is
 * written back through Save, and Current keeps the last loaded cache with its hash and CRM version
 * for GetCurrentVersion.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk.Messages;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using VallaZa.Wpf.Crm2011.Models;

namespace VallaZa.Wpf.Crm2011
{
    public class MetadataCache
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read any local cache first, then only refresh when asked for.
        /// </summary>
        private static EntityMetadataCache Current = null;
        /// <summary>
        /// Keys are lower-cased by Fill; readers take the same lock as writers.
        /// </summary>
        private static Dictionary<string, EntityMetadata> Cache = new Dictionary<string, EntityMetadata>();
        private static object locker = new object();
        /// <summary>
        /// Track the URL, if it changes then we need to reload the metadata
        /// </summary>
        public static string URL { get; protected set; }

        public enum RemoteMetadata
        {
            /// <summary>
            /// We don't want to fetch any metadata from the server, since it might not exist
            /// </summary>
            None,
            /// <summary>
            /// We only want to download updated metadata when we are missing it
            /// </summary>
            DownloadIfNewer,
            /// <summary>
            /// We need fresh metadata every time.  Use this when we know the remote metadata will be updated constantly
            /// </summary>
            Always
        }

        public enum MSCRMVersion
        {
            Unknown,
            MSCRM_4,
            MSCRM_2011,
            MSCRM_2013,
            MSCRM_2015,
            MSCRM_2016
        }

        /// <summary>
        /// A later entry with the same logical name replaces an earlier one, and nothing is ever
        /// removed, so repeated fills only add or overwrite.
        /// </summary>
        public static void Fill(params EntityMetadata[] models)
        {
            lock (locker)
            {
                foreach (var m in models)
                {
                    Cache[m.LogicalName.ToLower()] = m;
                }
            }
        }

        private static string GetFile(string url)
        {
            // The folder is ApplicationData\VallaZa\MetadataCache\MSCRM, created on first use.
            string directory = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaZa"), "MetadataCache"), "MSCRM");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The file name is the URL with colons, backslashes and slashes removed, so scheme,
            // host and path run together, as in httpshostorg.xml; every other character is kept.
            return Path.Combine(directory, url.Replace(":", "").Replace(@"\", "").Replace("/", "")) + ".xml";
        }


        /// <summary>
        /// Overwrites the file with Current, so Current must already hold the cache to save.
        /// LoadAllEntities calls this after a download.
        /// </summary>
        public static void Save(string url)
        {
            using (var stream = new FileStream(GetFile(url), FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                var ser = new XmlSerializer(typeof(EntityMetadataCache));
                ser.Serialize(stream, Current);
            }
        }

        public static async Task LoadAllEntities(string url, OrganizationService service)
        {
            await LoadAllEntities(url, service, MetadataCache.RemoteMetadata.DownloadIfNewer);
        }

        /// <summary>
        /// Must run on the WPF UI thread, since it creates and shows a window owned by the
        /// application's first window. The status text updates after each await rely on resuming on
        /// that thread.
        /// </summary>
        public static async Task LoadAllEntities(string url, OrganizationService service, RemoteMetadata remote)
        {
            var mw = new MetadataCacheWindow();
            mw.Owner = Application.Current.Windows[0];

            mw.Icon = Application.Current.Windows[0].Icon;
            mw.Show();

            bool loaded = false;

            // URL is set before any loading, so it names the last requested server even if loading
            // fails. Another server starts from an empty cache, so none of the previous server's
            // entities stay.
            if (URL != url)
            {
                lock (locker)
                {
                    Cache.Clear();
                }
            }
            URL = url;
            string freshHash = null;

            var file = GetFile(url);
            // Always skips the file entirely; None and DownloadIfNewer use it when it exists.
            if (File.Exists(file) && remote != RemoteMetadata.Always)
            {
                try
                {
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var ser = new XmlSerializer(typeof(EntityMetadataCache));
                        Current = (EntityMetadataCache)ser.Deserialize(stream);

                        // The file's entities reach Cache before the timestamp check, so they stay
                        // there even if that check or the download below fails.
                        Fill(Current.Entities);
                    }

                    if (remote == RemoteMetadata.DownloadIfNewer)
                    {
                        mw.lbStatus.Text = "Checking current metadata";
                        var response = await service.ExecuteAsync<RetrieveTimestampResponse>(new RetrieveTimestampRequest());
                        // Only DownloadIfNewer fetches a timestamp. With None, freshHash stays
                        // null, but the None case below never compares it.
                        freshHash = response.Timestamp;
                    }

                    // loaded becomes true only when the file read and any timestamp call both
                    // succeed. Any failure is logged and falls through to a download attempt.
                    loaded = true;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }

            }

            try
            {
                // With None nothing is fetched. Otherwise a download happens when nothing was
                // loaded, the file has another cache format, the server timestamp differs from the
                // saved Hash, or no CRM version was saved. For example, a file saved with
                // timestamp T while the server now reports T2 triggers a full download; equal
                // timestamps skip it.
                if (remote != RemoteMetadata.None)
                {
                    //if we have never loaded or the hash is expired.
                    if (!loaded || Current == null || Current.FileVersion != EntityMetadataCache.MetadataCacheVersion || freshHash != Current.Hash || string.IsNullOrEmpty(Current.CRMVersion))
                    {
                        mw.lbStatus.Text = "Loading Metadata";

                        var request = new RetrieveAllEntitiesRequest();
                        request.EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Entity | Microsoft.Xrm.Sdk.Metadata.EntityFilters.Attributes;
                        // False asks for published metadata only.
                        request.RetrieveAsIfPublished = false;

                        var response = await service.ExecuteAsync<RetrieveAllEntitiesResponse>(request);

                        mw.lbStatus.Text = "Caching metadata";
                        var temp = new List<EntityMetadata>();
                        foreach (var e in response.EntityMetadata)
                        {
                            try
                            {
                                // An entity whose conversion throws is logged and skipped, so one
                                // bad entity does not stop the rest.
                                EntityMetadata df = new EntityMetadata(e);
                                temp.Add(df);
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex);
                            }
                        }

                        Current = new EntityMetadataCache()
                        {
                            Entities = temp.ToArray(),
                            Hash = response.Timestamp,
                            FileVersion = EntityMetadataCache.MetadataCacheVersion
                        };

                        // The version is fetched after Current is replaced. A failure here leaves
                        // Current with no CRMVersion, and nothing from this download is filled
                        // into Cache or saved.
                        var crmVersion = await service.ExecuteAsync<RetrieveVersionResponse>(new RetrieveVersionRequest());
                        Current.CRMVersion = crmVersion.Version;

                        // Fill adds to whatever the file already put in Cache rather than
                        // replacing it.
                        Fill(temp.ToArray());
                        Save(url);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Download errors are logged and rethrown to the caller; the finally block closes
                // the progress window either way.
                throw;
            }
            finally
            {
                if (mw != null)
                {
                    mw.Close();
                }
            }
        }


        /// <summary>
        /// Returns a copy, so callers can enumerate it while another thread fills the cache.
        /// </summary>
        public static EntityMetadata[] GetAllEntityMetadata()
        {
            lock (locker)
            {
                return Cache.Values.ToArray();
            }
        }

        /// <summary>
        /// Maps the first character of the saved version string. "5.0.x" gives MSCRM_2011, and 6, 7
        /// and 8 give 2013, 2015 and 2016. Any other start, such as 9 or 4, gives Unknown, and no
        /// branch returns MSCRM_4. Current must already have been loaded.
        /// </summary>
        public static MSCRMVersion GetCurrentVersion()
        {
            if (Current.CRMVersion != null && Current.CRMVersion.Length > 0)
            {
                if (Current.CRMVersion[0] == '5')
                {
                    return MSCRMVersion.MSCRM_2011;
                }
                else if (Current.CRMVersion[0] == '6')
                {
                    return MSCRMVersion.MSCRM_2013;
                }
                else if (Current.CRMVersion[0] == '7')
                {
                    return MSCRMVersion.MSCRM_2015;
                }
                else if (Current.CRMVersion[0] == '8')
                {
                    return MSCRMVersion.MSCRM_2016;
                }
            }
            return MSCRMVersion.Unknown;
        }

        /// <summary>
        /// Fill stores lower-case keys and this lookup does not lower-case name, so callers must
        /// pass the logical name in lower case. An unknown, null or empty name gives null.
        /// </summary>
        public static EntityMetadata GetEntityMetadata(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                lock (locker)
                {
                    if (Cache.ContainsKey(name))
                    {
                        return Cache[name];
                    }
                }
            }

            return null;
        }
    }
}
