namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Creates the expando that loads the children of a given node.
    /// </summary>
    public interface IMetadataExpandoSource
    {
        IMetadataExpando Initialize(IMetadataItem parent);
    }
}
