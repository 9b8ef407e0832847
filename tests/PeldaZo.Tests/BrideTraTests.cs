using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Users;
using Xunit;

namespace PeldaZo.Tests
{
	// Windows Forms under Mono takes one window at a time: the classes that open them share a collection.
	[Collection("Windows")]
	public class BrideTraTests
	{
		/// <summary>
		/// Copies the text one character at a time and makes the result read-only, because the
		/// login password and the hashing method used below take a SecureString, not a string.
		/// </summary>
		private static SecureString Secure(string text)
		{
			var secure = new SecureString();
			foreach (char c in text)
			{
				secure.AppendChar(c);
			}
			secure.MakeReadOnly();
			return secure;
		}

		/// <summary>
		/// A new AutoTraq 3 database on the stand-in, made by the shipped schema script as Run
		/// Script runs it.
		/// </summary>
		private static DBInterface NewAutoTraq3Database()
		{
			// The "N" format gives 32 hex digits with no hyphens, so every call names a database
			// of its own.
			string database = "AutoTraq3_" + Guid.NewGuid().ToString("N");
			File.WriteAllBytes(Path.Combine(StandInServer.Server.DataFolder, database + ".db"), new byte[0]);
			var auth = new AuthenticationInformation(AuthenticationMode.SqlServer, StandInServer.Address)
			{
				Username = StandInServer.Login,
				Password = Secure(StandInServer.Password)
			};
			var db = new DBInterface(auth, database);
			var script = new BrideTraScript(File.ReadAllText(ImportSourceTests.RepositoryPath("PeldaZo/src/Scripts/AutoTraq3.sql")));
			// The script's parts are run in order, each as a batch of its own, as they come
			// between GO lines.
			for (int i = 0; i < script.QueryCount; i++)
			{
				db.ExecuteScript(script[i]);
			}
			return db;
		}

		private static AuthOptions Options()
		{
			return new AuthOptions("user", 1000, "SHA256", new byte[] { 1, 2, 3 }, false);
		}

		[Fact]
		public void InstancesAreCreatedWithSettingsAndCategoriesAndRenamed()
		{
			var db = NewAutoTraq3Database();
			Guid north = db.CreateInstance("North");
			db.AddDefaultFobSettings(north);
			db.AddSystemFobCategories(north);
			Guid south = db.CreateInstance("South");
			db.UpdateInstance(north, "Alpha");

			// Renaming keeps the Guid, so the north instance is found under its new name.
			Assert.Equal(new[] { Tuple.Create(north, "Alpha"), Tuple.Create(south, "South") }, db.GetInstances());
			// Only the instance given them has default settings (every day, hours 0 to 23) and the
			// four system categories.
			Assert.Equal(1, db.ExecuteScript("UPDATE DefaultFobSettings SET ValidDays = ValidDays WHERE ValidDOW = 127 AND StartHour = 0 AND StopHour = 23"));
			Assert.Equal(4, db.ExecuteScript("UPDATE FobCategories SET UserAdded = UserAdded WHERE UserAdded = 0 AND CategoryID BETWEEN 1 AND 4"));
		}

		[Fact]
		public void AdministratorsAreStoredListedDeletedAndMadePrimary()
		{
			var db = NewAutoTraq3Database();
			Guid instance = db.CreateInstance("North");
			var local = db.CreateUser(instance, UserType.LocalAdmin, "Ann", "Admin", "ann@example.com", "ann", new byte[] { 9 }, Options());
			var other = db.CreateUser(instance, UserType.LocalAdmin, "Bob", "Other", "bob@example.com", "bob", new byte[] { 9 }, Options());
			// Guid.Empty serves as the instance of global administrators, as the listing, primary
			// and lookup calls below also show.
			var global = db.CreateUser(Guid.Empty, UserType.GlobalAdmin, "Gail", "Global", "gail@example.com", "gail", new byte[] { 9 }, Options());

			Assert.IsAssignableFrom<ILocalAdminUser>(local);
			Assert.IsAssignableFrom<IGlobalAdminUser>(global);
			Assert.Equal(new[] { "Ann Admin", "Bob Other" }, db.GetUsers(instance).Select(u => u.GetFullName()));
			Assert.Equal(new[] { global.UserID }, db.GetUsers(Guid.Empty).Select(u => u.UserID));

			Assert.Null(db.GetPrimaryLocalAdmin(instance));
			db.MarkUserPrimary(instance, local);
			// Marking a second local admin primary moves the mark, so other, not local, is the
			// primary afterwards.
			db.MarkUserPrimary(instance, other);
			db.MarkUserPrimary(Guid.Empty, global);
			Assert.Equal(other.UserID, db.GetPrimaryLocalAdmin(instance));
			Assert.Equal(global.UserID, db.GetPrimaryGlobalAdmin());

			Assert.False(db.UserFactory.IsUserDeleted(local));
			// The deleted state is checked on the user MarkUserDeleted returns, not on the local
			// object made before the call.
			var deleted = db.MarkUserDeleted(instance, local, DateTimeOffset.Now);
			Assert.True(db.UserFactory.IsUserDeleted(deleted));
			Assert.False(db.UserFactory.IsUserDeleted(db.GetUser(instance, (Guid)other.UserID)));

			// The cast gives access to Email and Username, which the returned user type does not
			// show.
			var renamed = (AdminUser)db.UpdateUser(instance, other, "Bob", "Renamed", "b@example.com", "bob2", null, null);
			Assert.Equal(new[] { "Bob Renamed", "b@example.com", "bob2" }, new[] { renamed.GetFullName(), renamed.Email, renamed.Username });

			db.RecordUserHistory(instance, other, false, false, false, "PROMOTED TO PRIMARY LOCAL ADMIN");
			// Same self-assignment count as above: exactly one history row holds this description.
			Assert.Equal(1, db.ExecuteScript("UPDATE UserHistory SET Deleted = Deleted WHERE Description = 'PROMOTED TO PRIMARY LOCAL ADMIN'"));
		}

		[Fact]
		public void GlobalAdminsWithNoPrimaryCanBeDeletedOrMadePrimaryInTheDialog()
		{
			var db = NewAutoTraq3Database();
			var gail = db.CreateUser(Guid.Empty, UserType.GlobalAdmin, "Gail", "Global", "gail@example.com", "gail", new byte[] { 9 }, Options());
			var hal = db.CreateUser(Guid.Empty, UserType.GlobalAdmin, "Hal", "Other", "hal@example.com", "hal", new byte[] { 9 }, Options());
			// This sets the variable for the whole test process, so it stays set for any test that
			// runs after this one.
			Environment.SetEnvironmentVariable("DNQ_MAIL_OUTBOX", Path.Combine(Path.GetTempPath(), "peldazo-test-mail"));

			using (var dialog = new ManageGlobalAdminsDialog { DBInterface = db })
			{
				// Show rather than ShowDialog keeps this thread free to call the handlers itself.
				dialog.Show();
				Invoke(dialog, "btnDeleteAdministrator_Click", "Gail Global");
				Invoke(dialog, "btnMakePrimary_Click", "Hal Other");
			}

			Assert.True(db.UserFactory.IsUserDeleted(db.GetUser(Guid.Empty, (Guid)gail.UserID)));
			Assert.Equal(hal.UserID, db.GetPrimaryGlobalAdmin());
		}

		/// <summary>
		/// Runs a handler of the dialog with the named user selected, closing each message box it
		/// shows.
		/// </summary>
		private static void Invoke(Form dialog, string handler, string selectedName)
		{
			const BindingFlags members = BindingFlags.NonPublic | BindingFlags.Instance;
			// The handlers act on the selected row of this private list, so the row must be
			// selected before the handler runs.
			var list = (ListView)dialog.GetType().GetField("lstInstanceUsers", members).GetValue(dialog);
			foreach (ListViewItem item in list.Items)
			{
				// Matches on the item's text, the user's full name, and clears the selection on
				// every other row.
				item.Selected = item.Text == selectedName;
			}
			using (var timer = new Timer { Interval = 100 })
			{
				// A Windows Forms timer ticks on the UI thread, and a message box runs its own
				// message loop, so each tick closes any modal form still open. Without it, the
				// handler would block forever on the first message box.
				timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
				timer.Start();
				// Called through reflection because the handlers are private, with the dialog as
				// sender, as a click would send.
				dialog.GetType().GetMethod(handler, members).Invoke(dialog, new object[] { dialog, EventArgs.Empty });
			}
		}

		[Fact]
		public void ScriptIsSplitOnGoLinesWithoutLeadingCommentsOrEmptyParts()
		{
			// Traced: the header comment is dropped, and "  go  " splits despite its case and
			// spaces. The empty part and the part that is only a comment yield nothing. "-- GO"
			// and 'GO' sit inside lines, so they do not split, which leaves 2 parts.
			var script = new BrideTraScript("-- header\r\nCREATE TABLE A (x int)\r\n  go  \r\n\r\nGO\r\n-- only a comment\r\nGO\r\nINSERT INTO A VALUES (1) -- GO\r\nSELECT 'GO'");

			Assert.Equal(2, script.QueryCount);
			Assert.StartsWith("CREATE TABLE A (x int)", script[0]);
			Assert.Contains("SELECT 'GO'", script[1]);
		}

		[Fact]
		public void LocalServerNamesArePrettyAsTheMachineAndOthersUpperCased()
		{
			string machine = Environment.MachineName.ToUpperInvariant();

			Assert.True(new AuthenticationInformation(AuthenticationMode.Windows, "localhost\\SQLEXPRESS").IsLocalMachine);
			Assert.Equal(machine + "\\SQLEXPRESS", new AuthenticationInformation(AuthenticationMode.Windows, ".\\SQLEXPRESS").GetServerNamePretty());
			Assert.Equal(machine, new AuthenticationInformation(AuthenticationMode.Windows, "127.0.0.1").GetServerNamePretty());
			Assert.False(new AuthenticationInformation(AuthenticationMode.Windows, "dbhost\\main").IsLocalMachine);
			Assert.Equal("DBHOST\\MAIN", new AuthenticationInformation(AuthenticationMode.Windows, "dbhost\\main").GetServerNamePretty());
			Assert.Null(new AuthenticationInformation(AuthenticationMode.Windows, null).GetServerNamePretty());
		}

		[Fact]
		public void PasswordHashDependsOnThePasswordAndTheOptionsAlone()
		{
			var provider = new SimpleAuthenticationProvider();
			var hashOf = typeof(SimpleAuthenticationProvider).GetMethod("GeneratePasswordHash", BindingFlags.NonPublic | BindingFlags.Instance);

			Assert.True(provider.GenerateCredentials("ann", Secure("s3cret"), false, out byte[] hash, out AuthOptions options));
			// Hashing again with the returned options and the same password gives the same bytes,
			// so the options hold everything else the hash depends on.
			Assert.Equal(hash, (byte[])hashOf.Invoke(provider, new object[] { Secure("s3cret"), options }));
			Assert.NotEqual(hash, (byte[])hashOf.Invoke(provider, new object[] { Secure("s3cret!"), options }));
			// A null password makes GenerateCredentials return false instead of throwing.
			Assert.False(provider.GenerateCredentials("ann", null, false, out hash, out options));
		}
	}
}
