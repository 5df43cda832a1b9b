namespace VallaZa.SQLStudio.Connection.MSCRM
{
	/// <summary>
	/// A CRM connection kept as name/value parts.
	/// </summary>
	public class MSCRMConnectionDetails : PartsConnectionDetails
	{
		public MSCRMConnectionDetails()
		{
		}

		public MSCRMConnectionDetails(bool DefaultOptions)
			: this()
		{
		}
	}
}
