namespace VallaZa.SQLStudio.Connection.ODBC
{
    /// <summary>
    /// An ODBC connection string kept as name/value parts, e.g. DSN=... or Driver={...};Server=...
    /// </summary>
    public class ODBCConnectionDetails : PartsConnectionDetails
    {
    }
}
