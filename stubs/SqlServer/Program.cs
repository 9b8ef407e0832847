// Stand-in for Microsoft SQL Server, which cannot run here: a TDS server on 127.0.0.1 whose
// databases are SQLite files in a data folder (one NAME.db a database).
//   SqlServerStandIn.exe PORT DATA-FOLDER LOGIN PASSWORD
// Port 0 takes a free port; the port in use is printed.
using System;
using System.Threading;

namespace PeldaZo.Stubs.SqlServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT DATA-FOLDER LOGIN PASSWORD");
				return 2;
			}
			TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3]);
			server.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0} (data in {1}), login {2} / {3}", server.Port, args[1], args[2], args[3]);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
