// Stands in for Microsoft SQL Server on machines that lack it: a server on 127.0.0.1 that holds the tables of a
// schema script in memory and speaks as much TDS 7.4 as System.Data.SqlClient needs for _1099_MISC_DatabaseOperations.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStub
{
	public static class Program
	{
		public const string USAGE = "Usage: SqlServer <port> <schema.sql>";

		public static int Main(string[] args)
		{
			if (args.Length != 2 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine(USAGE);
				return 1;
			}
			Database database = new();
			database.RunScript(File.ReadAllText(args[1]));
			port = new Server(database).Start(port);
			Console.WriteLine($"Listening on 127.0.0.1:{port}");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}

	/// <summary>
	/// Accepts clients on 127.0.0.1, each on a thread of its own.
	/// </summary>
	public class Server
	{
		private readonly Database _database;

		public Server(Database database)
		{
			_database = database;
		}

		/// <summary>
		/// Starts listening on the port (0 takes a free one); returns the port.
		/// </summary>
		public int Start(int port)
		{
			TcpListener listener = new(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					client.NoDelay = true;
					new Thread(() => new Session(client.GetStream(), _database).Run()) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}
	}
}
