namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// What IntelliSense asks a connector for. The editor names a table list TableList and the
    /// columns of a table ColumnsForTable; they are the same requests as Table and Column.
    /// </summary>
    public enum IntellisenseRequest
    {
        Complete,
        Table,
        View,
        TableOrView,
        Column,
        TableList = Table,
        ColumnsForTable = Column
    }
}
