/*
 * Exposes one S3Object from a bucket listing as a record whose fields are looked up by name; these
 * are the seven names the StarExpander lists. BucketName comes from the source table rather than
 * from the object, and unknown names give null.
 */
using VallaZa.SQLStudio.SQLParser;
using Amazon.S3.Model;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion
{
    public class IRecordWrapper : IRecord
    {
        private S3Object ContextOf;
        public SourceTable Source { get; }

        public IRecordWrapper(SourceTable Source, S3Object e)
        {
            this.Source = Source;
            ContextOf = e;
        }

        /// <summary>
        /// The tablealias and NameOf parameters are not used; only the name selects the field.
        /// </summary>
        public object Value(string tablealias, string name, bool NameOf)
        {
            if (name.Is("BucketName"))
            {
                return Source.Name;
            }
            else if (name.Is("ETag"))
            {
                return ContextOf.ETag;
            }
            else if (name.Is("Key"))
            {
                return ContextOf.Key;
            }
            else if (name.Is("LastModified"))
            {
                return ContextOf.LastModified;
            }
            else if (name.Is("Owner"))
            {
                // Returns null when the object carries no owner; otherwise it prefers the display
                // name and falls back to the Id.
                if (ContextOf.Owner == null)
                    return null;
                return ContextOf.Owner.DisplayName ?? ContextOf.Owner.Id;
            }
            else if (name.Is("Size"))
            {
                return ContextOf.Size;
            }
            else if (name.Is("StorageClass"))
            {
                return ContextOf.StorageClass;
            }
            return null;
        }
    }
}
