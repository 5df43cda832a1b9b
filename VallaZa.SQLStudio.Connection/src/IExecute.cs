using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// A connector that runs a document's SQL.
    /// </summary>
    public interface IExecute
    {
        bool SupportsDebug { get; }
        string LineCommentPrefix { get; }
        Task ExecuteDataSet(IDocumentExecutionContext docContext);
        Task ExecuteDataSetToFile(string FileName, IDocumentExecutionContext docContext);
    }
}
