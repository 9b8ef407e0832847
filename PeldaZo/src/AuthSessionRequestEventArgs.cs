using System;

namespace PeldaZo {
	/// <summary>
	/// Arg data for the auth session request event
	/// </summary>
	public class AuthSessionRequestEventArgs : EventArgs {
		/// <summary>
		/// Create an argument data with the results of the attempted connection
		/// </summary>
		/// <param name="success">Whether or not the connection succeeded</param>
		/// <param name="exc">Any exceptions that occurred</param>
		/// <param name="authResult">The result text of the authentication</param>
		public AuthSessionRequestEventArgs(bool success, Exception exc, string authResult) { Success = success; AuthResult = authResult; Exception = exc; }

		/// <summary>
		/// Whether or not the request succeeded
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// Any exceptions that occurred during the request
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// The result text of the authentication
		/// </summary>
		public String AuthResult { get; private set; }
	}
}
