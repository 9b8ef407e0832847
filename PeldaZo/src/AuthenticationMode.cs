namespace PeldaZo {
	/// <summary>
	/// How BrideTra logs in to the SQL Server
	/// </summary>
	public enum AuthenticationMode {
		/// <summary>
		/// The Windows account running BrideTra (integrated security)
		/// </summary>
		Windows,

		/// <summary>
		/// A SQL Server login with its password
		/// </summary>
		SqlServer
	}
}
