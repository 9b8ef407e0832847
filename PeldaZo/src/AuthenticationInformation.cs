using System;
using System.Security;
using System.Security.Cryptography;

namespace PeldaZo {
	/// <summary>
	/// Holds all the data for an authentication request to connect to a server
	/// </summary>
	public class AuthenticationInformation {
		/// <summary>
		/// Create a new request to connect to a server
		/// </summary>
		/// <param name="mode">The authentication mode to use when connecting</param>
		/// <param name="server">The server name or IP to connect to</param>
		public AuthenticationInformation(AuthenticationMode mode, string server) {
			Server = server;
			Mode = mode;
		}

		/// <summary>
		/// The authentication mode to use when connecting
		/// </summary>
		public AuthenticationMode Mode { get; private set; }

		/// <summary>
		/// The server name or IP to connect to
		/// </summary>
		public string Server { get; private set; }

		/// <summary>
		/// The server name nicely formatted (Uppercase, expanded localhost)
		/// </summary>
		public string GetServerNamePretty() {
			// Remote names are upper-cased as they are.
			if (!IsLocalMachine) return Server?.ToUpperInvariant();
			// The instance is everything after the first backslash. For example ".\SQLEXPRESS" on
			// machine "pc1" becomes "PC1\SQLEXPRESS", while "." alone becomes "PC1".
			string instance = Server.IndexOf("\\") > 0 ? Server.Substring(Server.IndexOf("\\") + 1) : "";
			return System.Environment.MachineName.ToUpperInvariant() + (string.IsNullOrWhiteSpace(instance) ? "" : "\\" + instance);
		}

		/// <summary>
		/// The database username to use when connecting
		/// </summary>
		public string Username { get; set; }

		/// <summary>
		/// The database password to use when connecting
		/// </summary>
		public SecureString Password { get; set; }

		/// <summary>
		/// The cancelled state of a connection (used after completion)
		/// </summary>
		public bool Cancelled { get; set; }

		/// <summary>
		/// Whether or not a connection has completed
		/// </summary>
		public bool Completed { get; set; }

		/// <summary>
		/// Whether or not the server is the local machine
		/// </summary>
		public bool IsLocalMachine {
			get {
				// A null or empty server counts as not local, which also keeps GetServerNamePretty
				// from indexing a null string.
				if (Server == null || Server == "") return false;
				// Only the part before the first backslash is compared, so "localhost\SQLEXPRESS"
				// checks "LOCALHOST". A backslash at index 0 is not treated as a separator, and
				// the whole string is compared.
				string server = Server.Substring(0, Server.IndexOf("\\") > 0 ? Server.IndexOf("\\") : Server.Length).ToUpperInvariant();
				return server == "." || server == "LOCALHOST" || server == "127.0.0.1" || server == System.Environment.MachineName.ToUpperInvariant();
			}
		}

		/// <summary>
		/// Get a string of the server name and authentication mode
		/// </summary>
		/// <returns>The server then the authentication mode in brackets</returns>
		public override string ToString() {
			return Server + " (" + Mode + ")";
		}
	}
}
