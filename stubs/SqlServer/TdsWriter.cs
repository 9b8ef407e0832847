// Stand-in for Microsoft SQL Server: the TDS tokens it answers with, and the values of the RPC
// parameters it is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PeldaZo.Stubs.SqlServer
{
	enum TdsType
	{
		TinyInt, SmallInt, Int, BigInt, Bit, Guid, Float, NVarChar, VarBinary, DateTimeOffset
	}

	class TdsWriter
	{
		private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private readonly MemoryStream _buffer = new MemoryStream();

		public byte[] ToArray()
		{
			return _buffer.ToArray();
		}

		public TdsWriter Bytes(params byte[] bytes)
		{
			_buffer.Write(bytes, 0, bytes.Length);
			return this;
		}

		public TdsWriter UShort(int value)
		{
			return Bytes(BitConverter.GetBytes((ushort)value));
		}

		public TdsWriter Int(int value)
		{
			return Bytes(BitConverter.GetBytes(value));
		}

		private TdsWriter BVarChar(string text)
		{
			return Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));
		}

		public void EnvChange(byte type, string value)
		{
			Bytes(0xE3).UShort(3 + value.Length * 2).Bytes(type).BVarChar(value).Bytes(0);
		}

		public void Done(byte token, int status, ushort command, long rows)
		{
			Bytes(token).UShort(status).UShort(command).Bytes(BitConverter.GetBytes(rows));
		}

		public void Error(int number, byte severity, string message)
		{
			const string server = "SQL Server stand-in";
			Bytes(0xAA).UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
			Int(number).Bytes(1, severity).UShort(message.Length).Bytes(Encoding.Unicode.GetBytes(message));
			BVarChar(server).Bytes(0).Int(1);
		}

		/// <summary>
		/// The handle of a prepared statement, for the output parameter the client gave for it.
		/// </summary>
		public void ReturnHandle(string name, int handle)
		{
			Bytes(0xAC).UShort(0).BVarChar(name).Bytes(0x01).Int(0).UShort(0).Bytes(0x26, 4, 4).Int(handle);
		}

		public void ResultSet(byte done, string[] names, TdsType[] types, List<object[]> rows)
		{
			Bytes(0x81).UShort(names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				// Every column is flagged nullable with user type 0, whatever the table says; SQL
				// Server reports each column's real nullability.
				Int(0).UShort(0x0001);
				TypeInfo(types[i]);
				BVarChar(names[i]);
			}
			foreach (object[] row in rows)
			{
				Bytes(0xD1);
				for (int i = 0; i < types.Length; i++)
				{
					Value(types[i], row[i]);
				}
			}
			Done(done, 0x0011, 0xC1, rows.Count);
		}

		private void TypeInfo(TdsType type)
		{
			switch (type)
			{
				case TdsType.Bit: Bytes(0x68, 1); break;
				case TdsType.Guid: Bytes(0x24, 16); break;
				case TdsType.Float: Bytes(0x6D, 8); break;
				// Strings and binaries are always described as nvarchar(max) and varbinary(max)
				// and sent in PLP form, where SQL Server gives the declared length.
				case TdsType.NVarChar: Bytes(0xE7).UShort(0xFFFF).Bytes(collation); break;
				case TdsType.VarBinary: Bytes(0xA5).UShort(0xFFFF); break;
				case TdsType.DateTimeOffset: Bytes(0x2B, 7); break;
				default: Bytes(0x26, (byte)IntLength(type)); break;
			}
		}

		private static int IntLength(TdsType type)
		{
			return type == TdsType.TinyInt ? 1 : type == TdsType.SmallInt ? 2 : type == TdsType.Int ? 4 : 8;
		}

		private void Value(TdsType type, object value)
		{
			if (value == null || value is DBNull)
			{
				if (type == TdsType.NVarChar || type == TdsType.VarBinary)
				{
					Bytes(BitConverter.GetBytes(ulong.MaxValue));
				}
				else
				{
					Bytes(0);
				}
				return;
			}
			switch (type)
			{
				case TdsType.Bit:
					Bytes(1, (byte)(Convert.ToBoolean(value) ? 1 : 0));
					break;
				case TdsType.Guid:
					Guid guid = value is Guid ? (Guid)value : value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
					Bytes(16).Bytes(guid.ToByteArray());
					break;
				case TdsType.Float:
					Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
					break;
				case TdsType.NVarChar:
					Plp(Encoding.Unicode.GetBytes(value is byte[] ? Encoding.UTF8.GetString((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture)));
					break;
				case TdsType.VarBinary:
					Plp(value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
					break;
				case TdsType.DateTimeOffset:
					DateTimeOffset date = value is DateTimeOffset ? (DateTimeOffset)value : value is DateTime ? new DateTimeOffset((DateTime)value)
						: DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture);
					DateTime utc = date.UtcDateTime;
					byte[] time = BitConverter.GetBytes(utc.TimeOfDay.Ticks);
					byte[] days = BitConverter.GetBytes((int)(utc.Date.Ticks / TimeSpan.TicksPerDay));
					Bytes(10).Bytes(time[0], time[1], time[2], time[3], time[4], days[0], days[1], days[2]).UShort((short)date.Offset.TotalMinutes);
					break;
				default:
					int length = IntLength(type);
					Bytes((byte)length).Bytes(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture)).Take(length).ToArray());
					break;
			}
		}

		/// <summary>
		/// A value of unlimited length: its total length, one chunk and the terminating chunk.
		/// </summary>
		private void Plp(byte[] data)
		{
			Bytes(BitConverter.GetBytes((ulong)data.Length));
			if (data.Length > 0)
			{
				Int(data.Length).Bytes(data);
			}
			Int(0);
		}

		/// <summary>
		/// The TDS type of a declared column type; null when nothing is declared.
		/// </summary>
		public static TdsType? TypeOfDeclared(string declared)
		{
			string type = (declared ?? "").Split('(')[0].Trim().ToLowerInvariant();
			switch (type)
			{
				case "": return null;
				case "tinyint": return TdsType.TinyInt;
				case "smallint": return TdsType.SmallInt;
				case "int": return TdsType.Int;
				case "integer":
				case "bigint": return TdsType.BigInt;
				case "bit": return TdsType.Bit;
				case "uniqueidentifier": return TdsType.Guid;
				case "float":
				case "real": return TdsType.Float;
				case "varbinary":
				case "binary":
				case "blob": return TdsType.VarBinary;
				case "datetimeoffset": return TdsType.DateTimeOffset;
				// Any other declared type, datetime, date and decimal among them, goes out as
				// nvarchar text, where SQL Server sends the column's own type.
				default: return TdsType.NVarChar;
			}
		}

		/// <summary>
		/// The type of an undeclared column from what it holds: an integer is an int, as on SQL
		/// Server, unless a value needs more.
		/// </summary>
		public static TdsType TypeOfValues(IEnumerable<object> values)
		{
			object[] present = values.Where(v => v != null && !(v is DBNull)).ToArray();
			if (present.Length == 0 || present.All(v => v is long))
			{
				return present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? TdsType.Int : TdsType.BigInt;
			}
			if (present[0] is double)
			{
				return TdsType.Float;
			}
			return present[0] is byte[] ? TdsType.VarBinary : TdsType.NVarChar;
		}
	}

	class TdsReader
	{
		private readonly byte[] _data;
		private int _position;

		public TdsReader(byte[] data, int position)
		{
			_data = data;
			_position = position;
		}

		public bool AtEnd { get { return _position >= _data.Length; } }

		public byte Byte()
		{
			return _data[_position++];
		}

		public int UShort()
		{
			_position += 2;
			return BitConverter.ToUInt16(_data, _position - 2);
		}

		private byte[] Take(int count)
		{
			byte[] bytes = new byte[count];
			Buffer.BlockCopy(_data, _position, bytes, 0, count);
			_position += count;
			return bytes;
		}

		public string Unicode(int characters)
		{
			return Encoding.Unicode.GetString(Take(characters * 2));
		}

		/// <summary>
		/// One RPC parameter's TYPE_INFO and value.
		/// </summary>
		public object Value()
		{
			byte type = Byte();
			int length;
			switch (type)
			{
				case 0x26: // INTN
				case 0x68: // BITN
				case 0x24: // GUID
				case 0x6D: // FLTN
					Byte();
					length = Byte();
					if (length == 0)
					{
						return null;
					}
					byte[] bytes = Take(length);
					if (type == 0x68) return bytes[0] != 0;
					if (type == 0x24) return new Guid(bytes);
					if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
					return length == 1 ? bytes[0] : length == 2 ? BitConverter.ToInt16(bytes, 0) : length == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
				case 0xE7: // NVARCHAR
				case 0xEF: // NCHAR
				case 0xA5: // BIGVARBINARY
				case 0xAD: // BIGBINARY
					bool unicode = type == 0xE7 || type == 0xEF;
					int maxLength = UShort();
					if (unicode)
					{
						Take(5);
					}
					byte[] data;
					if (maxLength == 0xFFFF)
					{
						data = ReadPlp();
					}
					else
					{
						length = UShort();
						data = length == 0xFFFF ? null : Take(length);
					}
					return data == null || !unicode ? (object)data : Encoding.Unicode.GetString(data);
				case 0x63: // NTEXT
					Take(4 + 5);
					length = BitConverter.ToInt32(Take(4), 0);
					return length < 0 ? null : Encoding.Unicode.GetString(Take(length));
				case 0x2B: // DATETIMEOFFSET
					int scale = Byte();
					length = Byte();
					if (length == 0)
					{
						return null;
					}
					byte[] value = Take(length);
					long time = 0;
					for (int i = length - 6; i >= 0; i--)
					{
						time = (time << 8) | value[i];
					}
					int days = value[length - 5] | value[length - 4] << 8 | value[length - 3] << 16;
					long ticks = days * TimeSpan.TicksPerDay + time * (long)Math.Pow(10, 7 - scale);
					TimeSpan offset = TimeSpan.FromMinutes(BitConverter.ToInt16(value, length - 2));
					return new DateTimeOffset(new DateTime(ticks, DateTimeKind.Unspecified) + offset, offset);
				default:
					// Parameters of other types, such as varchar, decimal or datetime2, fail the
					// whole request here; SQL Server accepts them.
					throw new NotSupportedException("The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
			}
		}

		private byte[] ReadPlp()
		{
			if (BitConverter.ToUInt64(Take(8), 0) == ulong.MaxValue)
			{
				return null;
			}
			MemoryStream data = new MemoryStream();
			for (int chunk; (chunk = BitConverter.ToInt32(Take(4), 0)) != 0;)
			{
				data.Write(Take(chunk), 0, chunk);
			}
			return data.ToArray();
		}
	}
}
