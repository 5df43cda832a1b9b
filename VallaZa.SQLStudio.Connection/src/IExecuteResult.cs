namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// One result of an execution (a grid, a text, an xml), shown by the document as a tab.
    /// </summary>
    public interface IExecuteResult
    {
        string Title { get; }
    }
}
