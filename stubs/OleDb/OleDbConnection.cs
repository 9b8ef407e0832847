// Stand-in for System.Data.OleDb's OleDbConnection with the Jet provider, which Mono does not have.
// The connection string's Data Source names a SQLite file that holds the "Access" database.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : IDisposable
	{
		private readonly string _path;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			object dataSource;
			_path = builder.TryGetValue("Data Source", out dataSource) ? (string)dataSource : null;
		}

		internal SqliteConnection Connection { get; private set; }

		public void Open()
		{
			// Jet refuses a file that is not there; SQLite would make an empty one.
			if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
			{
				throw new OleDbException("Could not find file '" + _path + "'.");
			}
			Connection = new SqliteConnection("Data Source=" + _path);
			Connection.Open();
		}

		public OleDbCommand CreateCommand()
		{
			return new OleDbCommand(this);
		}

		public void Dispose()
		{
			if (Connection != null)
			{
				Connection.Dispose();
				Connection = null;
			}
		}
	}

	public sealed class OleDbException : Exception
	{
		internal OleDbException(string message, Exception inner = null)
			: base(message, inner)
		{
		}
	}
}
