/*
 * Builds the metadata tree nodes for S3. Under a database node, BucketExpando lists every bucket
 * of the current connection and turns each into a Table leaf. Each Table offers its bracketed name
 * as drag text and one action. That action produces a SELECT TOP 1000 over the seven object
 * columns, with a commented-out Prefix filter, the only filter CriteriaManager accepts.
 */
using Amazon.S3.Model;
using System;
using Database = VallaZa.SQLStudio.Connection.MetadataModels.Database;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.AWS.S3.MetadataItems
{
    public class BucketExpandoSource : IMetadataExpandoSource
    {


        IMetadataExpando IMetadataExpandoSource.Initialize(IMetadataItem parent)
        {
            // The parent is cast with as, so a parent that is not a Database passes null to the
            // expando.
            return new BucketExpando(parent as Database);
        }

    }

    public class BucketExpando : IMetadataExpando
    {

        private Database database;

        public BucketExpando(Database database)
        {
            this.database = database;
        }

        public async Task<List<IMetadataItem>> Expand()
        {
            List<IMetadataItem> items = new List<IMetadataItem>();

            // Uses the connection of the application's current view model, not one taken from the
            // database node.
            foreach(var bucket in (await (ApplicationData.Instance.ViewModel.IConnect.IConnectionString as S3ConnectionDetails).GetS3Client().ListBucketsAsync()).Buckets)
            {
                items.Add(new Table(database, bucket.BucketName));
            }

            // Task.FromResult only wraps the list already built.
            return await Task.FromResult(items);
        }

    }

    public class Table : IMetadataItem, IMetadataExpando
    {
        public Database Database { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get { return false; } }
        public Table(Database Database, string name)
        {
            this.Database = Database;
            this.Name = name;
        }

        public string DisplayName
        {
            get
            {
                return Name;
            }
        }
        public string DragText
        {
            get
            {
                // The same bracketed form becomes the FROM target of the generated query.
                return string.Format("[{0}]", this.Name);
            }
        }
        public string IconPath
        {
            get
            {
                return "/Resources/insert-table-2.png";
            }
        }
        public bool ShowRefresh
        {
            get
            {
                return true;
            }
        }
        public bool ShowFilter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Buckets are leaves, and the explicit Expand below returns an empty list.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return false;
            }
        }

        public List<MetadataAction> Actions
        {
            get
            {
                // A new action list is built on every read.
                return new List<MetadataAction>() {
                    new MetadataAction() {
                        DisplayName = "Select top 1000",
                        Function = () => {
                            // The line breaks put each column on its own line and leave the Prefix
                            // filter commented out for the user to fill in.
                            return Task.FromResult("select TOP 1000 \r\nBucketName,\r\nETag,\r\nKey,\r\nLastModified,\r\nOwner,\r\nSize,\r\nStorageClass\r\nfrom " + this.DragText+"\r\n--where Prefix = '<<prefix>>'");
                        }
                    }
                };
            }
        }

        Task<List<IMetadataItem>> IMetadataExpando.Expand()
        {
            return Task.FromResult(new List<IMetadataItem>());
        }
    }
}
