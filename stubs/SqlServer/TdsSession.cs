// Stand-in for Microsoft SQL Server: one client connection. It answers TDS 7.4 prelogin (no
// encryption), login7 (SQL Server authentication), SQL batches and the RPCs sp_executesql,
// sp_prepare, sp_prepexec, sp_execute and sp_unprepare. The SQL runs as it is on the database's
// SQLite file; only SELECT @@VERSION and the two database-list queries are answered here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace PeldaZo.Stubs.SqlServer
{
	class TdsSession
	{
		/// <summary>
		/// Replies are always cut into 4096-byte packets, whatever size the client asked for at
		/// login; SQL Server agrees a packet size and reports it to the client in an ENVCHANGE.
		/// </summary>
		private const int PacketSize = 4096;
		private static readonly Regex spaceRex = new Regex(@"\s+", RegexOptions.Compiled);
		private readonly TdsServer _server;
		private readonly TcpClient _client;
		private readonly Stream _stream;
		private readonly Dictionary<int, string> _prepared = new Dictionary<int, string>();
		private SqliteConnection _db;
		private int _lastHandle;

		public TdsSession(TdsServer server, TcpClient client)
		{
			_server = server;
			_client = client;
			_stream = client.GetStream();
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(out type)) != null)
				{
					TdsWriter reply = new TdsWriter();
					switch (type)
					{
						case 0x12:
							// Prelogin: only ENCRYPTION, "not supported".
							reply.Bytes(0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02);
							break;
						case 0x10:
							LogIn(message, reply);
							break;
						case 0x01:
						case 0x03:
							try
							{
								if (type == 0x01)
								{
									RunBatch(message, reply);
								}
								else
								{
									RunRpc(message, reply);
								}
							}
							catch (Exception x)
							{
								// Any exception, an unsupported parameter type included, becomes
								// error 50000 at severity 16 with the exception's message; SQL
								// Server reports each error under its own number.
								reply = new TdsWriter();
								reply.Error(50000, 16, x.Message);
								reply.Done(0xFD, 0x0002, 0, 0);
							}
							break;
						default:
							// Attention and anything else end what there is to end.
							reply.Done(0xFD, type == 0x06 ? 0x0020 : 0, 0, 0);
							break;
					}
					Send(reply.ToArray());
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (_db != null)
				{
					_db.Dispose();
				}
				_client.Close();
			}
		}

		#region Packets
		private byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadExactly(header))
				{
					return null;
				}
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadExactly(body))
				{
					return null;
				}
				message.Write(body, 0, body.Length);
			}
			while ((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		private bool ReadExactly(byte[] buffer)
		{
			for (int read = 0, n; read < buffer.Length; read += n)
			{
				n = _stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
				{
					return false;
				}
			}
			return true;
		}

		private void Send(byte[] payload)
		{
			int offset = 0;
			byte packetID = 1;
			do
			{
				int length = Math.Min(PacketSize - 8, payload.Length - offset);
				bool last = offset + length == payload.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = packetID++;
				Buffer.BlockCopy(payload, offset, packet, 8, length);
				_stream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while (offset < payload.Length);
		}
		#endregion

		#region Login
		private void LogIn(byte[] login, TdsWriter reply)
		{
			Func<int, byte[]> field = at => login.Skip(BitConverter.ToUInt16(login, at)).Take(BitConverter.ToUInt16(login, at + 2) * 2).ToArray();
			string user = Encoding.Unicode.GetString(field(40));
			// Each password byte is sent with its nibbles swapped, then XORed with 0xA5.
			byte[] password = field(44).Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
			string database = Encoding.Unicode.GetString(field(68));
			if (database == "")
			{
				// Master has no system catalog here: it is just master.db in the data folder, and
				// its file is never checked, so SQLite creates an empty one when it is missing.
				database = "master";
			}

			// Integrated authentication is always refused, unlike SQL Server, which can accept
			// Windows logins.
			if ((login[25] & 0x80) != 0)
			{
				reply.Error(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
			}
			else if (user != _server.Login || Encoding.Unicode.GetString(password) != _server.Password)
			{
				reply.Error(18456, 14, "Login failed for user '" + user + "'.");
			}
			else if (database != "master" && !File.Exists(DatabaseFile(database)))
			{
				reply.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
			}
			else
			{
				_db = new SqliteConnection("Data Source=" + DatabaseFile(database));
				_db.Open();
				using (SqliteCommand command = _db.CreateCommand())
				{
					command.CommandText = "PRAGMA busy_timeout = 10000";
					command.ExecuteNonQuery();
				}
				// The collation must come first: without it the client cannot send strings.
				reply.Bytes(0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00);
				reply.EnvChange(1, database);
				byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
				reply.Bytes(0xAD).UShort(1 + 4 + 1 + name.Length + 4).Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
				reply.Bytes((byte)(name.Length / 2)).Bytes(name).Bytes(11, 0, 0x08, 0x34);
				reply.Done(0xFD, 0, 0, 0);
				return;
			}
			reply.Done(0xFD, 0x0002, 0, 0);
		}

		private string DatabaseFile(string database)
		{
			return Path.Combine(_server.DataFolder, database + ".db");
		}

		private string VersionText()
		{
			return "Microsoft SQL Server stand-in of PeldaZo (answers as SQL Server 11.0.2100.60) over SQLite " + _db.ServerVersion;
		}
		#endregion

		#region Requests
		private void RunBatch(byte[] message, TdsWriter reply)
		{
			int start = BitConverter.ToInt32(message, 0);
			Execute(Encoding.Unicode.GetString(message, start, message.Length - start), new List<SqliteParameter>(), reply, false);
		}

		private void RunRpc(byte[] message, TdsWriter reply)
		{
			TdsReader reader = new TdsReader(message, BitConverter.ToInt32(message, 0));
			int nameLength = reader.UShort();
			string proc = nameLength == 0xFFFF ? reader.UShort().ToString(CultureInfo.InvariantCulture) : reader.Unicode(nameLength).ToLowerInvariant();
			reader.UShort();
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while (!reader.AtEnd)
			{
				string name = reader.Unicode(reader.Byte());
				reader.Byte();
				parameters.Add(new KeyValuePair<string, object>(name, reader.Value()));
			}
			Func<int, List<SqliteParameter>> valuesFrom = first => parameters.Skip(first).Select(p => new SqliteParameter(p.Key, ForSqlite(p.Value))).ToList();

			switch (proc)
			{
				case "10":
				case "sp_executesql":
					Execute((string)parameters[0].Value, valuesFrom(2), reply, true);
					break;
				case "11":
				case "sp_prepare":
				case "13":
				case "sp_prepexec":
					int handle = ++_lastHandle;
					_prepared[handle] = (string)parameters[2].Value;
					if (proc == "13" || proc == "sp_prepexec")
					{
						Execute(_prepared[handle], valuesFrom(3), reply, true);
					}
					reply.ReturnHandle(parameters[0].Key, handle);
					break;
				case "12":
				case "sp_execute":
					string statement;
					if (_prepared.TryGetValue(Convert.ToInt32(parameters[0].Value), out statement))
					{
						Execute(statement, valuesFrom(1), reply, true);
					}
					else
					{
						reply.Error(8179, 16, "Could not find prepared statement with handle " + parameters[0].Value + ".");
					}
					break;
				case "15":
				case "sp_unprepare":
					_prepared.Remove(Convert.ToInt32(parameters[0].Value));
					break;
				default:
					reply.Error(2812, 16, "Could not find stored procedure '" + proc + "'.");
					break;
			}
			reply.Bytes(0x79).Int(0);
			reply.Done(0xFE, 0, 0, 0);
		}

		/// <summary>
		/// SQLite takes dates as text and integers as they are.
		/// </summary>
		private static object ForSqlite(object value)
		{
			if (value is DateTimeOffset)
			{
				return ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture);
			}
			return value ?? DBNull.Value;
		}

		private void Execute(string sql, List<SqliteParameter> parameters, TdsWriter reply, bool inProc)
		{
			byte done = (byte)(inProc ? 0xFF : 0xFD);
			string query = spaceRex.Replace(sql.Trim().TrimEnd(';'), " ").ToUpperInvariant();
			if (query == "SELECT @@VERSION")
			{
				reply.ResultSet(done, new[] { "" }, new[] { TdsType.NVarChar }, new List<object[]> { new object[] { VersionText() } });
				reply.Done(done, 0, 0, 0);
				return;
			}
			if (query == "SELECT NAME FROM SYS.DATABASES" || query == "SELECT NAME FROM MASTER..SYSDATABASES")
			{
				List<object[]> names = Directory.GetFiles(_server.DataFolder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f))
					.Concat(new[] { "master" }).Distinct().OrderBy(n => n).Select(n => new object[] { n }).ToList();
				reply.ResultSet(done, new[] { "name" }, new[] { TdsType.NVarChar }, names);
				reply.Done(done, 0, 0, 0);
				return;
			}

			try
			{
				using (SqliteCommand command = _db.CreateCommand())
				{
					command.CommandText = sql;
					command.Parameters.AddRange(parameters.ToArray());
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount > 0)
							{
								WriteResultSet(reader, reply, done);
							}
						}
						while (reader.NextResult());
						int affected = reader.RecordsAffected;
						if (affected >= 0)
						{
							ushort command0 = query.StartsWith("DELETE") ? (ushort)0xC4 : query.StartsWith("UPDATE") ? (ushort)0xC5 : (ushort)0xC3;
							reply.Done(done, 0x0010, command0, affected);
						}
						else
						{
							reply.Done(done, 0, 0, 0);
						}
					}
				}
			}
			catch (SqliteException x)
			{
				// SQLite errors too are all sent as number 50000 with SQLite's wording, not the
				// number and text SQL Server would give for the same failure.
				reply.Error(50000, 16, x.Message);
				reply.Done(done, inProc ? 0x0003 : 0x0002, 0, 0);
			}
		}

		private static void WriteResultSet(SqliteDataReader reader, TdsWriter reply, byte done)
		{
			string[] names = new string[reader.FieldCount];
			TdsType?[] types = new TdsType?[reader.FieldCount];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = reader.GetName(i);
				types[i] = TdsWriter.TypeOfDeclared(reader.GetDataTypeName(i));
			}
			List<object[]> rows = new List<object[]>();
			while (reader.Read())
			{
				object[] row = new object[names.Length];
				reader.GetValues(row);
				rows.Add(row);
			}
			// A column with no declared type, such as COUNT(*), takes the type of what it holds.
			TdsType[] columnTypes = types.Select((t, i) => t ?? TdsWriter.TypeOfValues(rows.Select(r => r[i]))).ToArray();
			reply.ResultSet(done, names, columnTypes, rows);
		}
		#endregion
	}
}
