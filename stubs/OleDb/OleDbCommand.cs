// Stand-in for System.Data.OleDb's OleDbCommand and OleDbParameter, which Mono does not have. The
// SQL goes to SQLite as it is, except that parameter markers (? or @name) are bound by position, as
// OLE DB binds them.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		BigInt = 20
	}

	public sealed class OleDbParameter
	{
		public OleDbParameter(string name, OleDbType dataType)
		{
			ParameterName = name;
			OleDbType = dataType;
		}

		public string ParameterName { get; set; }
		public OleDbType OleDbType { get; set; }
		public object Value { get; set; }
	}

	public sealed class OleDbCommand : IDisposable
	{
		// A marker outside quoted text: '...' and [...] are matched first and kept as they are.
		private static readonly Regex markerRex = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|\?|@\w+", RegexOptions.Compiled);
		private readonly OleDbConnection _connection;

		internal OleDbCommand(OleDbConnection connection)
		{
			_connection = connection;
			Parameters = new List<OleDbParameter>();
		}

		public CommandType CommandType { get; set; }
		public string CommandText { get; set; }
		public List<OleDbParameter> Parameters { get; private set; }

		/// <summary>
		/// SQLite readies each statement when it runs, so there is nothing to do beforehand.
		/// </summary>
		public void Prepare()
		{
		}

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand command = _connection.Connection.CreateCommand();
			int position = 0;
			command.CommandText = markerRex.Replace(CommandText, m =>
			{
				if (m.Value[0] == '\'' || m.Value[0] == '[')
				{
					return m.Value;
				}
				if (position >= Parameters.Count)
				{
					throw new OleDbException("No value given for one or more required parameters.");
				}
				string name = "@p" + position;
				command.Parameters.Add(new SqliteParameter(name, Parameters[position++].Value ?? DBNull.Value));
				return name;
			});
			try
			{
				return new OleDbDataReader(command, command.ExecuteReader());
			}
			catch (SqliteException x)
			{
				command.Dispose();
				throw new OleDbException(x.Message, x);
			}
		}

		public object ExecuteScalar()
		{
			using (OleDbDataReader reader = ExecuteReader())
			{
				return reader.Read() ? reader[0] : null;
			}
		}

		public void Dispose()
		{
		}
	}
}
