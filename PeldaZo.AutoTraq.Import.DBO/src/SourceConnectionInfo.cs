namespace PeldaZo.AutoTraq.Import.DBO
{
	/// <summary>
	/// Where a legacy database is and how to log in: Path is the Access file or the SQL Server's
	/// name, Database the SQL Server database.
	/// </summary>
	public class SourceConnectionInfo
	{
		public string Path { get; set; }
		public string Database { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool UseIntegratedSecurity { get; set; }
	}
}
