namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// A node that belongs to a schema, so that it can be filtered on schema and name.
    /// </summary>
    public interface ISchemedMetadataItem : IMetadataItem
    {
        string Schema { get; }
        string Name { get; }
    }
}
