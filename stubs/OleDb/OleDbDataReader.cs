// Stand-in for System.Data.OleDb's OleDbDataReader, which Mono does not have. Values come from
// SQLite typed by their declared column types; a column with no declared type that holds an
// integer, such as COUNT(*), is an Int32, as Jet gives it.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : IDisposable
	{
		private readonly SqliteCommand _command;
		private readonly SqliteDataReader _reader;

		internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			_command = command;
			_reader = reader;
		}

		public bool Read()
		{
			return _reader.Read();
		}

		public object this[int ordinal]
		{
			get
			{
				object value = _reader.GetValue(ordinal);
				if (value is long && string.IsNullOrEmpty(_reader.GetDataTypeName(ordinal)))
				{
					return checked((int)(long)value);
				}
				return value;
			}
		}

		public object this[string name]
		{
			get { return this[_reader.GetOrdinal(name)]; }
		}

		public void Close()
		{
			_reader.Close();
		}

		public void Dispose()
		{
			_reader.Dispose();
			_command.Dispose();
		}
	}
}
