using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Models
{
    /// <summary>
    /// A view of a schema: like a table, it lists its columns and offers the same actions.
    /// </summary>
    public class View : Table
    {
        public View(Database Database, string schema, string name) : base(Database, schema, name)
        {
        }
    }
}
