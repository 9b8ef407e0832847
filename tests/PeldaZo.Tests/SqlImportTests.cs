/*
 * Runs the shared reader facts against AutoTraqSQLDB, served by one TdsServer for the whole test
 * run, and adds facts on its static helpers for listing databases, checking a login and parsing a
 * server version. Each database is a SQLite file written into the server's data folder under a new
 * unique name, which the connection then uses as its database name.
 */
using System;
using System.IO;
using PeldaZo.AutoTraq.Import.DBO;
using PeldaZo.Stubs.SqlServer;
using Xunit;

namespace PeldaZo.Tests
{
	/// <summary>
	/// The SQL Server stand-in, started once for all the tests on a free loopback port, with its
	/// data in a new temporary folder.
	/// </summary>
	public static class StandInServer
	{
		public const string Login = "sa";
		public const string Password = "Test#Pass1";
		/// <summary>
		/// Lazy starts the server on first use and only once, even if facts from several classes
		/// ask for it at the same time.
		/// </summary>
		private static readonly Lazy<TdsServer> _server = new Lazy<TdsServer>(() =>
		{
			var server = new TdsServer(0, Path.Combine(Path.GetTempPath(), "peldazo-test-" + Guid.NewGuid().ToString("N")), Login, Password);
			server.Start();
			return server;
		});

		public static TdsServer Server { get { return _server.Value; } }
		/// <summary>
		/// The comma form host,port is how SQL Server connection strings give a port.
		/// </summary>
		public static string Address { get { return "127.0.0.1," + Server.Port; } }
	}

	public class SqlImportTests : ImportSourceTests
	{
		protected override IAutoTraqImportSourceDB Open(bool withBadRows)
		{
			return new AutoTraqSQLDB(ConnectionTo(NewDatabase(withBadRows), StandInServer.Password), Log);
		}

		private static string NewDatabase(bool withBadRows)
		{
			string database = "AutoTraq2_" + Guid.NewGuid().ToString("N");
			// The file takes the database name plus .db, and the listing fact shows the server
			// then offers it under that name.
			MakeDatabase(Path.Combine(StandInServer.Server.DataFolder, database + ".db"), "legacy-sqlserver.sql", withBadRows);
			return database;
		}

		private static SourceConnectionInfo ConnectionTo(string database, string password)
		{
			return new SourceConnectionInfo { Path = StandInServer.Address, Database = database, Username = StandInServer.Login, Password = password };
		}

		[Fact]
		public void DatabaseNamesAreListedOnlyWithTheRightPassword()
		{
			string database = NewDatabase(false);

			// A null database asks at server level; a wrong password gives null rather than an
			// empty list.
			Assert.Contains(database, AutoTraqSQLDB.AttemptGetDatabaseNames(ConnectionTo(null, StandInServer.Password)));
			Assert.Contains("master", AutoTraqSQLDB.AttemptGetDatabaseNames(ConnectionTo(null, StandInServer.Password)));
			Assert.Null(AutoTraqSQLDB.AttemptGetDatabaseNames(ConnectionTo(null, "wrong")));
		}

		[Fact]
		public void DatabaseConnectionChecksTheLogin()
		{
			string database = NewDatabase(false);

			Assert.True(AutoTraqSQLDB.AttemptCheckDatabaseConnection(ConnectionTo(database, StandInServer.Password)));
			Assert.False(AutoTraqSQLDB.AttemptCheckDatabaseConnection(ConnectionTo(database, "wrong")));
			// A right login to an unknown database fails too.
			Assert.False(AutoTraqSQLDB.AttemptCheckDatabaseConnection(ConnectionTo("NoSuchDatabase", StandInServer.Password)));
		}

		[Fact]
		public void ServerVersionIsTheFirstTripleOrNull()
		{
			// Only the first three parts are kept, so 11.0.2100.60 gives 11.0.2100; text without a
			// dotted number gives null.
			Assert.Equal(new Version(11, 0, 2100), AutoTraqSQLDB.ParseSQLServerVersion("Microsoft SQL Server 2012 - 11.0.2100.60 (X64)"));
			Assert.Null(AutoTraqSQLDB.ParseSQLServerVersion("SQL Server 2012"));
		}
	}
}
