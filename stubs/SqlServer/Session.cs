// Part of the stand-in for Microsoft SQL Server (see Program.cs): one client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlServerStub
{
	/// <summary>
	/// Answers the messages of one client: prelogin, login, sp_executesql calls and transaction requests.
	/// </summary>
	public class Session
	{
		private readonly Stream _stream;
		private readonly Database _database;
		/// <summary>
		/// The tables as they were when the open transaction began; null without a transaction.
		/// </summary>
		private Dictionary<string, List<object?[]>>? _transaction;
		private long _transactionId;

		public Session(Stream stream, Database database)
		{
			_stream = stream;
			_database = database;
		}

		public void Run()
		{
			try
			{
				while (ReadMessage() is (byte type, byte[] message))
				{
					TdsWriter response = new();
					try
					{
						Answer(type, new(message), response);
					}
					catch (Exception e)
					{
						response = new TdsWriter().Error(e.Message).Done(Tds.DONE, Tds.DONE_ERROR, 0);
					}
					Send(response.ToArray());
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (_transaction != null)
				{
					lock (_database)
					{
						_database.Restore(_transaction);
					}
				}
				_stream.Dispose();
			}
		}

		private void Answer(byte type, TdsReader message, TdsWriter response)
		{
			switch (type)
			{
				case Tds.PRELOGIN:
					response.Bytes(PreLogin());
					break;
				case Tds.LOGIN7:
					response.EnvChange(Tds.ENVCHANGE_COLLATION, values => values.BVarByte(Tds.COLLATION).Byte(0))
						.Token(Tds.LOGINACK, token => token.Byte(1).Bytes(BitConverter.GetBytes(Tds.TDS_VERSION).Reverse().ToArray()).BVarChar(Tds.SERVER_NAME).Bytes(Tds.SERVER_VERSION))
						.Done(Tds.DONE, 0, 0);
					break;
				case Tds.RPC:
					Rpc(message, response);
					break;
				case Tds.TRANSACTION_MANAGER:
					Transaction(message, response);
					break;
				default:
					throw new Exception($"Message type {type} is not supported");
			}
		}

		/// <summary>
		/// The answer to PRELOGIN: a version, no encryption (the client goes on in the clear), no instance check, no MARS.
		/// </summary>
		private static byte[] PreLogin()
		{
			byte[][] options = { Tds.SERVER_VERSION.Concat(new byte[] { 0, 0 }).ToArray(), new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
			byte[] ids = { 0, 1, 2, 4 };
			TdsWriter writer = new();
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				writer.Byte(ids[i]).Bytes(BitConverter.GetBytes((ushort)offset).Reverse().ToArray()).Bytes(BitConverter.GetBytes((ushort)options[i].Length).Reverse().ToArray());
				offset += options[i].Length;
			}
			writer.Byte(0xFF);
			foreach (byte[] option in options)
			{
				writer.Bytes(option);
			}
			return writer.ToArray();
		}

		/// <summary>
		/// An RPC request: sp_executesql with the statement, the parameter declarations and the parameters.
		/// </summary>
		private void Rpc(TdsReader message, TdsWriter response)
		{
			message.SkipAllHeaders();
			ushort nameLength = message.ReadUInt16();
			string procedure = nameLength == 0xFFFF ? (message.ReadUInt16() == Tds.SP_EXECUTESQL ? "sp_executesql" : string.Empty) : message.ReadChars(nameLength);
			if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception($"Could not find stored procedure '{procedure}'.");
			}
			message.ReadUInt16();
			List<(string Name, object? Value)> parameters = new();
			while (!message.End)
			{
				string name = message.ReadBVarChar().TrimStart('@');
				message.ReadByte();
				parameters.Add((name, message.ReadParameterValue()));
			}
			if (parameters.Count == 0 || parameters[0].Value is not string statement)
			{
				throw new Exception("Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
			}
			Dictionary<string, object?> values = new(StringComparer.OrdinalIgnoreCase);
			foreach ((string name, object? value) in parameters.Skip(2))
			{
				values[name] = value;
			}
			Execute(statement, values, response);
			response.Byte(Tds.RETURNSTATUS).UInt32(0).Done(Tds.DONEPROC, 0, 0);
		}

		/// <summary>
		/// Runs a statement and writes its result set, if any, and its row count.
		/// </summary>
		private void Execute(string statement, Dictionary<string, object?> parameters, TdsWriter response)
		{
			lock (_database)
			{
				foreach (KeyValuePair<string, object?> parameter in parameters.Where(parameter => parameter.Value is TableValue).ToList())
				{
					TableValue value = (TableValue)parameter.Value!;
					parameters[parameter.Key] = _database.TableValue(value.Schema, value.TypeName, value.Rows);
				}
				(ResultSet? result, int rowCount) = _database.Execute(statement, parameters);
				if (result != null)
				{
					response.ColumnMetadata(result.Columns);
					foreach (object?[] row in result.Rows)
					{
						response.Row(result.Columns, row);
					}
				}
				response.Done(Tds.DONEINPROC, Tds.DONE_COUNT | Tds.DONE_MORE, rowCount);
			}
		}

		/// <summary>
		/// A transaction manager request: begin, commit or rollback (which puts the tables back as they were).
		/// </summary>
		private void Transaction(TdsReader message, TdsWriter response)
		{
			message.SkipAllHeaders();
			ushort request = message.ReadUInt16();
			byte[] id = BitConverter.GetBytes(_transactionId);
			lock (_database)
			{
				if (request == Tds.TM_BEGIN_XACT && _transaction == null)
				{
					_transaction = _database.Snapshot();
					id = BitConverter.GetBytes(++_transactionId);
					response.EnvChange(Tds.ENVCHANGE_BEGIN_TRANSACTION, values => values.BVarByte(id).Byte(0));
				}
				else if ((request == Tds.TM_COMMIT_XACT || request == Tds.TM_ROLLBACK_XACT) && _transaction != null)
				{
					if (request == Tds.TM_ROLLBACK_XACT)
					{
						_database.Restore(_transaction);
					}
					_transaction = null;
					response.EnvChange(request == Tds.TM_COMMIT_XACT ? Tds.ENVCHANGE_COMMIT_TRANSACTION : Tds.ENVCHANGE_ROLLBACK_TRANSACTION, values => values.Byte(0).BVarByte(id));
				}
				else
				{
					throw new Exception($"Transaction request {request} is not supported here.");
				}
			}
			response.Done(Tds.DONE, 0, 0);
		}

		/// <summary>
		/// The type and content of the next message, its packets joined; null when the client has gone.
		/// </summary>
		private (byte Type, byte[] Message)? ReadMessage()
		{
			MemoryStream message = new();
			byte[] header = new byte[Tds.HEADER_LENGTH];
			do
			{
				if (_stream.ReadAtLeast(header, header.Length, false) < header.Length)
				{
					return null;
				}
				byte[] payload = new byte[(header[2] << 8 | header[3]) - Tds.HEADER_LENGTH];
				_stream.ReadExactly(payload);
				message.Write(payload);
			}
			while ((header[1] & Tds.END_OF_MESSAGE) == 0);
			return (header[0], message.ToArray());
		}

		/// <summary>
		/// Sends a response as tabular result packets.
		/// </summary>
		private void Send(byte[] response)
		{
			int size = Tds.PACKET_SIZE - Tds.HEADER_LENGTH;
			for (int offset = 0, packet = 1; offset < response.Length || packet == 1; offset += size, packet++)
			{
				int length = Math.Min(size, response.Length - offset);
				bool last = offset + length >= response.Length;
				byte[] header = { Tds.TABULAR_RESULT, (byte)(last ? Tds.END_OF_MESSAGE : 0), (byte)((length + Tds.HEADER_LENGTH) >> 8), (byte)(length + Tds.HEADER_LENGTH), 0, 0, (byte)packet, 0 };
				_stream.Write(header);
				_stream.Write(response, offset, length);
			}
			_stream.Flush();
		}
	}
}
