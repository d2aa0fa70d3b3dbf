// Part of the stand-in for Microsoft SQL Server (see Program.cs): the TDS 7.4 messages that System.Data.SqlClient exchanges with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
	/// <summary>
	/// Reads the fields of one client message.
	/// </summary>
	public class TdsReader
	{
		private readonly byte[] _data;
		private int _position;

		public TdsReader(byte[] data)
		{
			_data = data;
		}

		public bool End => _position >= _data.Length;

		public byte[] ReadBytes(int count)
		{
			if (_position + count > _data.Length)
			{
				throw new Exception("The message ends too soon");
			}
			byte[] bytes = _data[_position..(_position + count)];
			_position += count;
			return bytes;
		}

		public byte ReadByte() => ReadBytes(1)[0];

		public ushort ReadUInt16() => BitConverter.ToUInt16(ReadBytes(2));

		public uint ReadUInt32() => BitConverter.ToUInt32(ReadBytes(4));

		public ulong ReadUInt64() => BitConverter.ToUInt64(ReadBytes(8));

		public string ReadChars(int count) => Encoding.Unicode.GetString(ReadBytes(count * 2));

		/// <summary>
		/// A B_VARCHAR: a one-byte count of characters, then UCS-2.
		/// </summary>
		public string ReadBVarChar() => ReadChars(ReadByte());

		/// <summary>
		/// Skips ALL_HEADERS, which start the requests of TDS 7.2 and later.
		/// </summary>
		public void SkipAllHeaders() => ReadBytes((int)ReadUInt32() - 4);

		/// <summary>
		/// The type and value of an RPC parameter: an nvarchar as a string, a table-valued parameter as its type name and rows.
		/// </summary>
		public object? ReadParameterValue()
		{
			byte type = ReadByte();
			if (type == Tds.TVP)
			{
				ReadBVarChar();
				string schema = ReadBVarChar();
				string typeName = ReadBVarChar();
				ushort count = ReadUInt16();
				List<ushort> columns = new();
				for (int i = 0; count != 0xFFFF && i < count; i++)
				{
					ReadUInt32();
					ReadUInt16();
					columns.Add(ReadNVarCharType(ReadByte()));
					ReadBVarChar();
				}
				if (ReadByte() != Tds.TVP_END)
				{
					throw new Exception("Table-valued parameter ordering is not supported");
				}
				List<object?[]> rows = new();
				while (ReadByte() == Tds.TVP_ROW)
				{
					rows.Add(columns.Select(maxLength => ReadNVarCharValue(maxLength)).ToArray());
				}
				return new TableValue(schema, typeName, rows);
			}
			return ReadNVarCharValue(ReadNVarCharType(type));
		}

		/// <summary>
		/// The TYPE_INFO of nvarchar or nchar: returns the maximum length, 0xFFFF for nvarchar(max).
		/// </summary>
		private ushort ReadNVarCharType(byte type)
		{
			if (type != Tds.NVARCHAR && type != Tds.NCHAR)
			{
				throw new Exception($"Parameter type 0x{type:X2} is not supported");
			}
			ushort maxLength = ReadUInt16();
			ReadBytes(5);
			return maxLength;
		}

		private string? ReadNVarCharValue(ushort maxLength)
		{
			if (maxLength != Tds.MAX_LENGTH)
			{
				ushort length = ReadUInt16();
				return length == Tds.NULL_LENGTH ? null : Encoding.Unicode.GetString(ReadBytes(length));
			}
			if (ReadUInt64() == Tds.PLP_NULL)
			{
				return null;
			}
			List<byte> bytes = new();
			for (uint chunk = ReadUInt32(); chunk != 0; chunk = ReadUInt32())
			{
				bytes.AddRange(ReadBytes((int)chunk));
			}
			return Encoding.Unicode.GetString(bytes.ToArray());
		}
	}

	/// <summary>
	/// The rows of a table-valued parameter as the client sent them, with the table type that it names.
	/// </summary>
	public record TableValue(string Schema, string TypeName, List<object?[]> Rows);

	/// <summary>
	/// Writes the tokens of a server response.
	/// </summary>
	public class TdsWriter
	{
		private readonly MemoryStream _buffer = new();
		private readonly BinaryWriter _writer;

		public TdsWriter()
		{
			_writer = new(_buffer);
		}

		public byte[] ToArray() => _buffer.ToArray();

		public TdsWriter Byte(byte value)
		{
			_writer.Write(value);
			return this;
		}

		public TdsWriter Bytes(byte[] value)
		{
			_writer.Write(value);
			return this;
		}

		public TdsWriter UInt16(ushort value)
		{
			_writer.Write(value);
			return this;
		}

		public TdsWriter UInt32(uint value)
		{
			_writer.Write(value);
			return this;
		}

		public TdsWriter UInt64(ulong value)
		{
			_writer.Write(value);
			return this;
		}

		public TdsWriter Chars(string value) => Bytes(Encoding.Unicode.GetBytes(value));

		public TdsWriter BVarChar(string value) => Byte((byte)value.Length).Chars(value);

		public TdsWriter UsVarChar(string value) => UInt16((ushort)value.Length).Chars(value);

		public TdsWriter BVarByte(byte[] value) => Byte((byte)value.Length).Bytes(value);

		/// <summary>
		/// A token whose content follows a two-byte length.
		/// </summary>
		public TdsWriter Token(byte token, Action<TdsWriter> content)
		{
			TdsWriter body = new();
			content(body);
			byte[] bytes = body.ToArray();
			return Byte(token).UInt16((ushort)bytes.Length).Bytes(bytes);
		}

		public TdsWriter Done(byte token, ushort status, long rowCount) => Byte(token).UInt16(status).UInt16(0).UInt64((ulong)rowCount);

		public TdsWriter EnvChange(byte type, Action<TdsWriter> values) => Token(Tds.ENVCHANGE, token => values(token.Byte(type)));

		public TdsWriter Error(string message)
		{
			return Token(Tds.ERROR, token => token.UInt32(Tds.ERROR_NUMBER).Byte(1).Byte(Tds.ERROR_CLASS).UsVarChar(message).BVarChar(Tds.SERVER_NAME).BVarChar(string.Empty).UInt32(1));
		}

		public TdsWriter ColumnMetadata(List<Column> columns)
		{
			Byte(Tds.COLMETADATA).UInt16((ushort)columns.Count);
			foreach (Column column in columns)
			{
				// Every column is flagged nullable: SqlClient reads the values of a column flagged not nullable in fixed-length form.
				UInt32(0).UInt16(1);
				switch (column.Type.Name)
				{
					case "bigint":
						Byte(Tds.INTN).Byte(8);
						break;
					case "bit":
						Byte(Tds.BITN).Byte(1);
						break;
					case "decimal":
						Byte(Tds.DECIMALN).Byte(DecimalLength(column.Type)).Byte(column.Type.Precision).Byte(column.Type.Scale);
						break;
					default:
						Byte(Tds.NVARCHAR).UInt16((ushort)(column.Type.Length * 2)).Bytes(Tds.COLLATION);
						break;
				}
				BVarChar(column.Name);
			}
			return this;
		}

		public TdsWriter Row(List<Column> columns, object?[] values)
		{
			Byte(Tds.ROW);
			for (int i = 0; i < columns.Count; i++)
			{
				ColumnType type = columns[i].Type;
				switch (values[i])
				{
					case null when type.Name == "nvarchar":
						UInt16(Tds.NULL_LENGTH);
						break;
					case null:
						Byte(0);
						break;
					case long number:
						Byte(8).Bytes(BitConverter.GetBytes(number));
						break;
					case bool flag:
						Byte(1).Byte((byte)(flag ? 1 : 0));
						break;
					case decimal amount:
						Decimal(amount, type);
						break;
					case string text:
						UInt16((ushort)(text.Length * 2)).Chars(text);
						break;
				}
			}
			return this;
		}

		/// <summary>
		/// A decimal as a sign byte and the unscaled magnitude, least significant byte first.
		/// </summary>
		private void Decimal(decimal amount, ColumnType type)
		{
			byte length = DecimalLength(type);
			decimal magnitude = decimal.Truncate(Math.Abs(amount) * (decimal)Math.Pow(10, type.Scale));
			int[] bits = decimal.GetBits(magnitude);
			byte[] digits = new byte[16];
			Buffer.BlockCopy(bits, 0, digits, 0, 12);
			Byte(length).Byte((byte)(amount < 0 ? 0 : 1)).Bytes(digits[..(length - 1)]);
		}

		private static byte DecimalLength(ColumnType type) => (byte)(type.Precision <= 9 ? 5 : type.Precision <= 19 ? 9 : type.Precision <= 28 ? 13 : 17);
	}

	/// <summary>
	/// The numbers of TDS 7.4 that the stand-in uses.
	/// </summary>
	public static class Tds
	{
		public const byte RPC = 3;
		public const byte TABULAR_RESULT = 4;
		public const byte TRANSACTION_MANAGER = 14;
		public const byte LOGIN7 = 16;
		public const byte PRELOGIN = 18;
		public const byte END_OF_MESSAGE = 1;
		public const int HEADER_LENGTH = 8;
		public const int PACKET_SIZE = 4096;

		public const byte COLMETADATA = 0x81;
		public const byte ERROR = 0xAA;
		public const byte LOGINACK = 0xAD;
		public const byte RETURNSTATUS = 0x79;
		public const byte ROW = 0xD1;
		public const byte ENVCHANGE = 0xE3;
		public const byte DONE = 0xFD;
		public const byte DONEPROC = 0xFE;
		public const byte DONEINPROC = 0xFF;
		public const ushort DONE_MORE = 0x01;
		public const ushort DONE_ERROR = 0x02;
		public const ushort DONE_COUNT = 0x10;

		public const byte ENVCHANGE_COLLATION = 7;
		public const byte ENVCHANGE_BEGIN_TRANSACTION = 8;
		public const byte ENVCHANGE_COMMIT_TRANSACTION = 9;
		public const byte ENVCHANGE_ROLLBACK_TRANSACTION = 10;
		public const ushort TM_BEGIN_XACT = 5;
		public const ushort TM_COMMIT_XACT = 7;
		public const ushort TM_ROLLBACK_XACT = 8;
		public const ushort SP_EXECUTESQL = 10;

		public const byte INTN = 0x26;
		public const byte BITN = 0x68;
		public const byte DECIMALN = 0x6A;
		public const byte NVARCHAR = 0xE7;
		public const byte NCHAR = 0xEF;
		public const byte TVP = 0xF3;
		public const byte TVP_END = 0x00;
		public const byte TVP_ROW = 0x01;
		public const ushort MAX_LENGTH = 0xFFFF;
		public const ushort NULL_LENGTH = 0xFFFF;
		public const ulong PLP_NULL = ulong.MaxValue;

		public const uint TDS_VERSION = 0x74000004;
		public const uint ERROR_NUMBER = 50000;
		public const byte ERROR_CLASS = 16;
		public const string SERVER_NAME = "SqlServerStub";
		/// <summary>
		/// The version the server reports in PRELOGIN and LOGINACK: major, minor and build (high byte first), 15.0.2000.
		/// </summary>
		public static readonly byte[] SERVER_VERSION = { 15, 0, 7, 208 };
		/// <summary>
		/// Latin1_General_CI_AS.
		/// </summary>
		public static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	}
}
