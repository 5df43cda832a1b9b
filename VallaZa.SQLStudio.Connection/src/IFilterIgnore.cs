namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Marks a node that a filter of its siblings leaves alone.
    /// </summary>
    public interface IFilterIgnore
    {
    }
}
