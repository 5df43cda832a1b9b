/*
 * Keeps Salesforce object metadata in static memory and in per-user XML files, and calls the API
 * only when neither holds a fresh copy. LoadAllEntities must run first, because it stores the
 * credentials that GetFile and Describe read, and it resets the in-memory state. It then fills
 * Objects from the disk cache or from a global object list call. Describe resolves one object
 * through the dictionary, then the disk file, then a describe call.
 */
using Salesforce.Common;
using Salesforce.Force;
using VallaZa.SFDC.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace VallaZa.SFDC
{
    public class MetadataCache
    {
        /// <summary>
        /// Holds per-object describe results keyed by object name; the dictionary lives for the
        /// whole process and only LoadAllEntities empties it.
        /// </summary>
        private static Dictionary<string, ObjectMetdata_full> described_objects = new Dictionary<string, ObjectMetdata_full>();
        private static ISfdcCredentials Credentials = null;
        public static List<objectmetadata> Objects { get; private set; }
        private static string GetFile(string type)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "VallaZa"), "MetadataCache"), "SFDC");
            folder = System.IO.Path.Combine(folder, Credentials.Username.Replace(":", "").Replace("\\", "").Replace("/", "").Replace(".", ""));
            if (!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);
            return System.IO.Path.Combine(folder, type + ".xml");
        }
        /// <summary>
        /// FileMode.Create overwrites any older file, which also restarts that file's one-day
        /// freshness window.
        /// </summary>
        public static void Save<T>(string type, T obj) where T : class
        {
            using (var f = new System.IO.FileStream(GetFile(type), FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                var x = new XmlSerializer(typeof(T));
                x.Serialize(f, obj);
            }
        }
        private static T Load<T>(string type) where T : class
        {
            string file = GetFile(type);
            // Any read or deserialization error is swallowed and treated like a missing file, so
            // the caller fetches again.
            try
            {
                if (System.IO.File.Exists(file))
                {
                    DateTime writeTime = new FileInfo(file).LastWriteTime;
                    // Only files written within the last 24 hours are read; a file written 25
                    // hours ago yields null.
                    if (writeTime > DateTime.Now.AddDays(-1))
                    {
                        using (var f = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var x = new XmlSerializer(typeof(T));
                            return (T)x.Deserialize(f);
                        }
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public async static Task LoadAllEntities(ISfdcCredentials credentials)
        {
            // Earlier state is cleared before the new credentials take effect, so metadata cached
            // for a previous user is not served.
            MetadataCache.Objects = null;
            described_objects.Clear();
            MetadataCache.Credentials = credentials;
            var x = Load<List<objectmetadata>>("_Objects");
            if (x != null)
            {
                Objects = x;
                return;
            }
            var auth = new AuthenticationClient();
            // The username-password flow expects the security token appended directly to the
            // password.
            await auth.UsernamePasswordAsync(credentials.consumerkey, credentials.consumersecret, credentials.Username, credentials.Password + credentials.SecurityToken, credentials.Url);
            var client = new ForceClient(auth.InstanceUrl, auth.AccessToken, auth.ApiVersion);
            MetadataCache.Objects = (await client.GetObjectsAsync<objectmetadata>()).SObjects;
            Save("_Objects", MetadataCache.Objects);
        }
        /// <summary>
        /// Each fetch here authenticates anew rather than reusing the session opened in
        /// LoadAllEntities.
        /// </summary>
        public async static Task<ObjectMetdata_full> Describe(string Name)
        {
            if (!described_objects.ContainsKey(Name))
            {
                var o = Load<ObjectMetdata_full>(Name);
                if (o != null)
                {
                    described_objects[Name] = o;
                    return described_objects[Name];
                }
                var auth = new AuthenticationClient();
                await auth.UsernamePasswordAsync(Credentials.consumerkey, Credentials.consumersecret, Credentials.Username, Credentials.Password + Credentials.SecurityToken, Credentials.Url);
                var client = new ForceClient(auth.InstanceUrl, auth.AccessToken, auth.ApiVersion);
                var result = await client.DescribeAsync<ObjectMetdata_full>(Name);
                described_objects[Name] = result;
                Save(Name, result);
            }
            return described_objects[Name];
        }
    }
}
