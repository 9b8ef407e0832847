/*
 * Runs one set of reader facts against each legacy import source. The abstract base holds the
 * facts, and each subclass supplies Open, which builds a fresh database from a sample script and
 * wraps it in its reader. Every reader shares the Log builder, so facts can check what was logged.
 * xUnit makes a new instance for each fact, so each fact opens its own clean database through the
 * lazy Source, and the bad-row facts call Open(true) for a separate copy. Users, supervisors and
 * categories are read first and passed as lookup callbacks into the key and lock readers, so those
 * dictionaries must exist before EnumerateKeys or EnumerateLocks runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.AutoTraq.Import.DBO;
using PeldaZo.DBO.Users;
using PeldaZo.Fobs.DBO;
using Xunit;

namespace PeldaZo.Tests
{
	/// <summary>
	/// Every reader job of a legacy source, run on the sample database in examples/ (the same rows
	/// in either form).
	/// </summary>
	public abstract class ImportSourceTests
	{
		/// <summary>
		/// Legacy fob IDs of the two keys in the sample rows; the key, history and bad-row facts
		/// look keys up by these.
		/// </summary>
		protected const long RouteKeyID = 1970329131942889;
		protected const long ZoneKeyID = 1971432938538961;
		/// <summary>
		/// Handed to every reader made by Open; the bad-row fact searches it for the offending row
		/// and clears it between runs.
		/// </summary>
		protected readonly StringBuilder Log = new StringBuilder();

		/// <summary>
		/// The sample database, with the fixture's bad rows added when asked.
		/// </summary>
		protected abstract IAutoTraqImportSourceDB Open(bool withBadRows);

		/// <summary>
		/// Climbs from the test assembly's folder until it reaches a folder holding PeldaZo.sln,
		/// then resolves relative against that folder, so sample scripts are found from any build
		/// output folder.
		/// </summary>
		public static string RepositoryPath(string relative)
		{
			string dir = Path.GetDirectoryName(typeof(ImportSourceTests).Assembly.Location);
			while (!File.Exists(Path.Combine(dir, "PeldaZo.sln")))
			{
				// Trimming a trailing separator first makes GetDirectoryName drop the last folder
				// rather than only the separator.
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			return Path.Combine(dir, relative);
		}

		/// <summary>
		/// Init runs in the constructor, so it happens before each fact reads any supervisor
		/// privileges.
		/// </summary>
		protected ImportSourceTests()
		{
			UserPrivileges.Init();
		}

		private IAutoTraqImportSourceDB _source;
		/// <summary>
		/// Opens the clean database on first use and reuses it for the rest of the fact.
		/// </summary>
		private IAutoTraqImportSourceDB Source { get { return _source ?? (_source = Open(false)); } }
		private Dictionary<int, LegacySupervisorInformation> Supervisors()
		{
			// Keyed by UserID cast to int so facts can index by the sample's small IDs;
			// ToDictionary throws if a reader yields two rows with one ID.
			return Source.EnumerateSupervisors(null, null).ToDictionary(s => (int)s.UserID);
		}
		private Dictionary<int, LegacyUserInformation> Users()
		{
			return Source.EnumerateUsers(null).ToDictionary(u => (int)u.UserID);
		}

		[Fact]
		public void UsersAreDeletedByFlagOrEndDateAndGetAStartDate()
		{
			var users = Users();
			// Expected dates count from the start of 2000 at the machine's current offset,
			// matching how the readers turn stored day and second counts into dates.
			var epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset);

			Assert.False(users[1].IsDeleted);
			Assert.Equal(epoch.AddDays(100), users[1].StartDate);
			// A user who was never ended gets MaxValue as the end date.
			Assert.Equal(DateTimeOffset.MaxValue, users[1].EndDate);
			Assert.Equal("Springfield", ((BasicPhysicalAddress)users[1].Address).City);
			// An end date alone deletes; the start falls a day before it.
			Assert.True(users[2].IsDeleted);
			Assert.Equal(epoch.AddDays(400), users[2].EndDate);
			Assert.Equal(epoch.AddDays(399), users[2].StartDate);
			// The flag alone deletes, ending at the epoch.
			Assert.True(users[3].IsDeleted);
			Assert.Equal(epoch, users[3].EndDate);
			Assert.Equal("Mary Ann Jones", users[2].GetFullName());
		}

		[Fact]
		public void SupervisorsCarryTheirPrivilegesAndDeletedFlag()
		{
			var supervisors = Supervisors();

			// Both the reader's IsDeleted and UserFactory's own IsUserDeleted are checked, so the
			// two must agree for each supervisor.
			Assert.Equal(UserPrivileges.CanAddFobs | UserPrivileges.CanModifyFobs | UserPrivileges.CanAddUsers, supervisors[1].Privileges);
			Assert.False(supervisors[1].IsDeleted);
			Assert.False(UserFactoryDeleted(supervisors[1]));
			Assert.Equal(UserPrivileges.CanModifyLocks | UserPrivileges.CanDeleteLocks, supervisors[2].Privileges);
			Assert.True(supervisors[2].IsDeleted);
			Assert.True(UserFactoryDeleted(supervisors[2]));
		}

		private static bool UserFactoryDeleted(IUser user)
		{
			return PeldaZo.DBO.Factories.UserFactory.Instance.IsUserDeleted(user);
		}

		[Fact]
		public void CategoriesAboveFourAreUserAddedAndOnlyDeletedRowsAreDeleted()
		{
			var categories = Source.EnumerateKeyCategories(null).ToDictionary(c => (int)c.CategoryID);

			// Six rows in all; the user-added boundary falls between 4 and 5, and an undeleted
			// category keeps MinValue as its deletion date.
			Assert.Equal(6, categories.Count);
			Assert.False(categories[4].UserAdded);
			Assert.True(categories[5].UserAdded);
			Assert.False(categories[5].Deleted);
			Assert.Equal(DateTimeOffset.MinValue, categories[5].DateWhenDeleted);
			Assert.True(categories[6].Deleted);
		}

		[Fact]
		public void KeysAreRouteOrZoneKeysWithTheirSettings()
		{
			var categories = Source.EnumerateKeyCategories(null).ToDictionary(c => (int)c.CategoryID);
			var users = Users();
			var supervisors = Supervisors();
			// Each callback returns the very object from these dictionaries, which the Assert.Same
			// checks below rely on; an ID missing from a dictionary would throw
			// KeyNotFoundException inside the enumeration.
			var keys = Source.EnumerateKeys(id => users[id], id => supervisors[id], id => categories[id], null).ToDictionary(k => k.LegacyFobID);
			var epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset);

			var route = keys[RouteKeyID];
			Assert.Equal(0, route.FobType.CompareTo(FobTypeFactory.AutoTraqRoute));
			Assert.Equal(1001, route.KeyCode);
			Assert.Equal(3, route.FirmwareVersion);
			Assert.Equal(2, route.LowBatteryCount);
			Assert.Same(DefaultFobConstraintsModeFactory.Instance.TotalAccesses, route.FobSettings.ConstraintsMode);
			// The refresh time is stored as seconds from the epoch: 5000000 seconds is about 57.9
			// days after it.
			Assert.Equal(epoch.AddSeconds(5000000), route.FobSettings.DateWhenLastApplied);
			// The change date is never before the refresh.
			Assert.Equal(epoch.AddSeconds(5000000), route.FobSettings.DateWhenChanged);
			Assert.Same(users[1], route.FobSettings.User);
			Assert.Same(supervisors[1], route.FobSettings.Supervisor);
			Assert.Same(categories[1], route.FobSettings.Category);
			// All six settings are compared in one boxed array so a mismatch shows them together;
			// ValidDOW is a byte, hence the cast on 62.
			Assert.Equal(new object[] { 12, 5, 30, 6, 18, (byte)62 }, new object[] { route.FobSettings.Route, route.FobSettings.AccessesPerDay,
				route.FobSettings.ValidDays, route.FobSettings.StartHour, route.FobSettings.StopHour, route.FobSettings.ValidDOW });

			// 399 total accesses means vendors per day; never refreshed means applied at MinValue.
			var zone = keys[ZoneKeyID];
			Assert.Equal(0, zone.FobType.CompareTo(FobTypeFactory.AutoTraqZone));
			Assert.Same(DefaultFobConstraintsModeFactory.Instance.VendorsPerDay, zone.FobSettings.ConstraintsMode);
			Assert.Equal(DateTimeOffset.MinValue, zone.FobSettings.DateWhenLastApplied);
			Assert.Equal(DateTimeOffset.MinValue, zone.LastUploadedConstraintsTime);
		}

		[Fact]
		public void KeyHistoryIsReadNewestFirstByEitherReader()
		{
			// No callbacks are given here, so only the history's link back to this key object is
			// checked.
			var key = Source.EnumerateKeys(null, null, null, null).Single(k => k.LegacyFobID == RouteKeyID);
			var history = Source.EnumerateKeyHistory(key, null, null, null, null).ToList();
			var all = Source.GetAllKeyHistoryRecords(null, null, null, null);

			// Newest first: the record with route 12 is later and marked deleted, the one with
			// route 11 earlier.
			Assert.Equal(new[] { 12, 11 }, history.Select(h => h.FobSettings.Route));
			Assert.Equal(new[] { true, false }, history.Select(h => h.Deleted));
			Assert.Same(key, history[0].FobSettings.Fob);
			// A history record's change date becomes the applied date of its settings.
			Assert.Equal(history[0].ChangedDate, history[0].FobSettings.DateWhenLastApplied);

			// GetAllKeyHistoryRecords groups records by legacy fob ID; the keys are sorted so the
			// fact does not depend on grouping order.
			Assert.Equal(new[] { RouteKeyID, ZoneKeyID }, all.Keys.OrderBy(k => k));
			Assert.Equal(new[] { 12, 11 }, all[RouteKeyID].Select(h => h.FobSettings.Route));
			Assert.Equal(new[] { true, false }, all[RouteKeyID].Select(h => h.Deleted));
			Assert.Same(DefaultFobConstraintsModeFactory.Instance.VendorsPerDay, all[ZoneKeyID].Single().FobSettings.ConstraintsMode);
		}

		[Fact]
		public void LocksMapAFobSafesSupervisorAndSkipDeletedOnes()
		{
			var supervisors = Supervisors();
			// Only two locks come back, though CountLocks sees three rows, because a deleted lock
			// row is left out.
			var locks = Source.EnumerateLocks(id => supervisors[id], null).ToDictionary(l => l.LockID);

			Assert.Equal(new[] { 102, 16777317 }, locks.Keys.OrderBy(k => k));
			var fobSafe = locks[16777317];
			Assert.True(fobSafe.IsFobSafe);
			Assert.Same(supervisors[1], fobSafe.AssignedUser);
			// The two tags come out separately: the fob safe has only an asset tag and the plain
			// lock only a customer tag.
			Assert.Null(fobSafe.CustomerTag);
			Assert.Equal("A-100", fobSafe.AssetTag);
			Assert.Equal(1001, fobSafe.RouteFob.KeyCode);
			Assert.Equal(2001, fobSafe.ZoneFob.KeyCode);

			var plain = locks[102];
			Assert.False(plain.IsFobSafe);
			Assert.Null(plain.AssetTag);
			Assert.Equal("C-77", plain.CustomerTag);
			Assert.Null(plain.ZoneFob);
			Assert.Equal("Vending 7", plain.LocationName);
		}

		[Fact]
		public void StationsTakeTheirIDFromTheCradle()
		{
			var station = Source.EnumerateStations(null).Single();

			// StationID is the Guid of a CradleID built from the cradle number; the second assert
			// shows cradle 2 would give a different Guid.
			Assert.Equal(new PeldaZo.Cradle.CradleID(1).Guid, station.StationID);
			Assert.NotEqual(new PeldaZo.Cradle.CradleID(2).Guid, station.StationID);
			Assert.Equal(new[] { "CR-1", "SW 2.1", "MACHINE-01", "Front Office" }, new[] { station.CradleLabel, station.SoftwareLabel, station.MachineID, station.StationName });
			Assert.True(station.ExecuteUnattended);
			Assert.False(station.AutoPrint);
		}

		[Fact]
		public void CountsAreOfEveryRow()
		{
			// Counts cover every row, including ones the enumerators skip: three locks are counted
			// though EnumerateLocks yields two.
			Assert.Equal(new[] { 2, 3, 3 }, new[] { Source.CountKeys(), Source.CountKeyHistory(), Source.CountLocks() });
		}

		[Fact]
		public void ABadRowIsLoggedThenSkippedOrEndsTheEnumeration()
		{
			// A separate database with the bad rows appended, not the shared Source.
			var source = Open(true);

			// The last argument decides what follows a logged bad row: true carries on past user 4
			// to user 5, false stops there so user 5 is never read.
			Assert.Equal(new[] { 1, 2, 3, 5 }, source.EnumerateUsers(x => true).Select(u => (int)u.UserID));
			Assert.Contains("UserID = 4", Log.ToString());
			// Cleared so the second check proves the false run logged the row itself.
			Log.Clear();
			Assert.Equal(new[] { 1, 2, 3 }, source.EnumerateUsers(x => false).Select(u => (int)u.UserID));
			Assert.Contains("UserID = 4", Log.ToString());
		}

		[Fact]
		public void ARowThatFailsPartWayIsSkippedWhole()
		{
			var source = Open(true);
			var categories = source.EnumerateKeyCategories(null).ToDictionary(c => (int)c.CategoryID);
			var supervisors = source.EnumerateSupervisors(null, null).ToDictionary(s => (int)s.UserID);
			// The route key is read first because the history reader needs a key object to read
			// records for.
			var routeKey = source.EnumerateKeys(null, null, null, null).First(k => k.LegacyFobID == RouteKeyID);

			// With the bad rows present each reader still yields exactly the clean rows, so a row
			// failing midway adds nothing, not a half-filled object.
			Assert.Equal(new[] { RouteKeyID, ZoneKeyID }, source.EnumerateKeys(null, null, null, x => true).Select(k => k.LegacyFobID));
			Assert.Equal(new[] { 12, 11 }, source.EnumerateKeyHistory(routeKey, null, null, null, x => true).Select(h => h.FobSettings.Route));
			Assert.Equal(new[] { 1, 2 }, source.EnumerateSupervisors(id => categories[id], x => true).Select(s => (int)s.UserID));
			// Lock IDs are sorted because the reader's order is not asserted here.
			Assert.Equal(new[] { 102, 16777317 }, source.EnumerateLocks(id => supervisors[id], x => true).Select(l => l.LockID).OrderBy(id => id));
		}

		/// <summary>
		/// Makes a SQLite file from a sample script in examples/, with the fixture's bad rows when
		/// asked.
		/// </summary>
		protected static void MakeDatabase(string file, string sampleScript, bool withBadRows)
		{
			// The bad rows are appended to the sample script, so they run after the sample rows in
			// one batch.
			string script = File.ReadAllText(RepositoryPath("examples/" + sampleScript));
			if (withBadRows)
			{
				script += File.ReadAllText(RepositoryPath("tests/PeldaZo.Tests/Fixtures/bad-rows.sql"));
			}
			// The SQLite connection creates the file if it is absent, and the whole script runs in
			// a single ExecuteNonQuery.
			using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = script;
					command.ExecuteNonQuery();
				}
			}
		}
	}

	/// <summary>
	/// Runs every inherited fact against the Access reader.
	/// </summary>
	public class AccessImportTests : ImportSourceTests
	{
		protected override IAutoTraqImportSourceDB Open(bool withBadRows)
		{
			// Each open gets a new uniquely named temp file, so no fact sees another's rows; the
			// .mdb file holds the SQLite database MakeDatabase wrote.
			string file = Path.Combine(Path.GetTempPath(), "peldazo-test-" + Guid.NewGuid().ToString("N") + ".mdb");
			MakeDatabase(file, "legacy-access.sql", withBadRows);
			return new AutoTraq2AccessDB(new SourceConnectionInfo { Path = file, Password = "" }, Log);
		}
	}
}
