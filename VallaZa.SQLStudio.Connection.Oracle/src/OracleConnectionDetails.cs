namespace VallaZa.SQLStudio.Connection.Oracle
{
	/// <summary>
	/// An Oracle connection kept as name/value parts (Data Source, User Id, Password...).
	/// </summary>
	public class OracleConnectionDetails : PartsConnectionDetails
	{
	}
}
