/*
 * Gives BrideTra read and write access to instances, their default key settings and system
 * categories, and their administrators. The constructor builds the connection string once. Every
 * method then goes through Execute or Query, which call Command to open the connection and bind
 * name/value pairs as SQL parameters, and dispose it before returning. Query maps each row into a
 * list through a function such as ReadUser. User writes end by reading the row back with GetUser,
 * so callers get the stored state rather than the arguments they passed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Factories;
using PeldaZo.DBO.Users;
using PeldaZo.Fobs.DBO;

namespace PeldaZo
{
	/// <summary>
	/// BrideTra's access to one AutoTraq 3 database on a SQL Server. Every call opens its own
	/// connection; the global administrators are stored under the instance Guid.Empty.
	/// </summary>
	public class DBInterface
	{
		#region Constructor

		public DBInterface( AuthenticationInformation authInfo, string databaseName )
		{
			DatabaseName = databaseName;
			_connectionString = ConnectionString( authInfo, databaseName );
		}

		#endregion

		#region Properties

		public string DatabaseName { get; private set; }

		public UserFactory UserFactory { get { return UserFactory.Instance; } }

		#endregion

		#region Server

		private readonly string _connectionString;

		private static string ConnectionString( AuthenticationInformation authInfo, string databaseName )
		{
			SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder();
			cb.ApplicationName = "BrideTra";
			cb.DataSource = authInfo.Server;
			// ConnectTimeout is in seconds, so a server that cannot be reached fails after about
			// 10 seconds.
			cb.ConnectTimeout = 10;
			// With no catalog the login's default database is used, which lets GetDatabaseNames
			// connect before any database is chosen.
			if ( databaseName != null )
			{
				cb.InitialCatalog = databaseName;
			}
			// Windows mode ignores Username and Password; any other mode sends them as a SQL
			// Server login.
			if ( authInfo.Mode == AuthenticationMode.Windows )
			{
				cb.IntegratedSecurity = true;
			}
			else
			{
				cb.UserID = authInfo.Username;
				// NetworkCredential.Password yields the password as a plain string for the
				// builder; a null password becomes an empty one.
				cb.Password = authInfo.Password == null ? "" : new System.Net.NetworkCredential( "", authInfo.Password ).Password;
			}
			return cb.ToString();
		}

		/// <summary>
		/// The server's databases; a failed login throws.
		/// </summary>
		public static List<string> GetDatabaseNames( AuthenticationInformation authInfo )
		{
			List<string> names = new List<string>();
			using ( SqlConnection conn = new SqlConnection( ConnectionString( authInfo, null ) ) )
			{
				conn.Open();
				using ( SqlCommand cmd = new SqlCommand( "SELECT name FROM sys.databases", conn ) )
				using ( SqlDataReader dr = cmd.ExecuteReader() )
				{
					while ( dr.Read() )
					{
						names.Add( (string)dr[0] );
					}
				}
			}
			return names;
		}

		/// <summary>
		/// Runs one query of a script; returns the rows it changed.
		/// </summary>
		public int ExecuteScript( string query )
		{
			// No parameters are bound, so the query runs exactly as written and must be
			// self-contained.
			return Execute( query );
		}

		private int Execute( string sql, params object[] nameValuePairs )
		{
			using ( SqlConnection conn = new SqlConnection( _connectionString ) )
			using ( SqlCommand cmd = Command( conn, sql, nameValuePairs ) )
			{
				return cmd.ExecuteNonQuery();
			}
		}

		private static SqlCommand Command( SqlConnection conn, string sql, object[] nameValuePairs )
		{
			conn.Open();
			SqlCommand cmd = new SqlCommand( sql, conn );
			for ( int i = 0; i < nameValuePairs.Length; i += 2 )
			{
				// A null value has to become DBNull.Value; a parameter whose value is null counts
				// as not supplied, and the command then fails.
				cmd.Parameters.AddWithValue( (string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value );
			}
			return cmd;
		}

		/// <summary>
		/// Collects every row before the reader and connection close, so the list stays usable
		/// after return. No rows give an empty list, not null.
		/// </summary>
		private List<T> Query<T>( Func<SqlDataReader, T> read, string sql, params object[] nameValuePairs )
		{
			List<T> rows = new List<T>();
			using ( SqlConnection conn = new SqlConnection( _connectionString ) )
			using ( SqlCommand cmd = Command( conn, sql, nameValuePairs ) )
			using ( SqlDataReader dr = cmd.ExecuteReader() )
			{
				while ( dr.Read() )
				{
					rows.Add( read( dr ) );
				}
			}
			return rows;
		}

		#endregion

		#region Instances

		public List<Tuple<Guid, string>> GetInstances()
		{
			return Query( dr => Tuple.Create( (Guid)dr["InstanceID"], (string)dr["InstanceName"] ),
				"SELECT InstanceID, InstanceName FROM Instances ORDER BY InstanceName" );
		}

		public Guid CreateInstance( string name )
		{
			// Made on the client and returned, so callers can pass it straight to
			// AddDefaultFobSettings and AddSystemFobCategories without another query.
			Guid instanceID = Guid.NewGuid();
			Execute( "INSERT INTO Instances (InstanceID, InstanceName, DateCreated) VALUES (@id, @name, @created)",
				"@id", instanceID, "@name", name, "@created", DateTimeOffset.Now );
			return instanceID;
		}

		public void UpdateInstance( Guid instanceID, string name )
		{
			Execute( "UPDATE Instances SET InstanceName = @name WHERE InstanceID = @id", "@id", instanceID, "@name", name );
		}

		/// <summary>
		/// A new instance's keys allow every day and hour, counting total accesses.
		/// </summary>
		public void AddDefaultFobSettings( Guid instanceID )
		{
			// The byte casts make AddWithValue infer tinyint parameters for the hours and DOW. The
			// mode is stored by its Name, "TotalAccesses".
			Execute( "INSERT INTO DefaultFobSettings (InstanceID, ConstraintsMode, AccessesPerDay, StartHour, StopHour, ValidDays, ValidDOW) " +
				"VALUES (@id, @mode, @perDay, @start, @stop, @days, @dow)",
				"@id", instanceID, "@mode", DefaultFobConstraintsModeFactory.Instance.TotalAccesses.Name, "@perDay", 0,
				"@start", (byte)0, "@stop", (byte)23, "@days", 0, "@dow", (byte)0x7F );
		}

		/// <summary>
		/// The system categories 1 to 4; categories a user adds come after them.
		/// </summary>
		public void AddSystemFobCategories( Guid instanceID )
		{
			string[] names = { "Route", "Zone", "Service", "Supervisor" };
			for ( int c = 0; c < names.Length; c++ )
			{
				// c + 1 numbers them from 1: Route is 1, Zone 2, Service 3 and Supervisor 4.
				// UserAdded false sets them apart from categories users add.
				Execute( "INSERT INTO FobCategories (InstanceID, CategoryID, CategoryName, UserAdded) VALUES (@id, @category, @name, @userAdded)",
					"@id", instanceID, "@category", c + 1, "@name", names[c], "@userAdded", false );
			}
		}

		#endregion

		#region Users

		/// <summary>
		/// Ends in a space so a WHERE clause can be appended directly.
		/// </summary>
		private const string UserColumns = "SELECT UserID, UserType, FirstName, LastName, Email, Username, DateDeleted FROM Users ";

		private static IUser ReadUser( SqlDataReader dr )
		{
			// A NULL DateDeleted becomes null, so the user's IsDeleted is false.
			DateTimeOffset? deleted = dr["DateDeleted"] is DBNull ? (DateTimeOffset?)null : (DateTimeOffset)dr["DateDeleted"];
			Guid id = (Guid)dr["UserID"];
			// UserType is stored as an int. Only GlobalAdmin (1) gives a GlobalAdminUser; any
			// other value gives a LocalAdminUser.
			if ( (UserType)(int)dr["UserType"] == UserType.GlobalAdmin )
			{
				return new GlobalAdminUser( id, (string)dr["FirstName"], (string)dr["LastName"], (string)dr["Email"], (string)dr["Username"], deleted );
			}
			return new LocalAdminUser( id, (string)dr["FirstName"], (string)dr["LastName"], (string)dr["Email"], (string)dr["Username"], deleted );
		}

		public List<IUser> GetUsers( Guid instanceID )
		{
			return Query( ReadUser, UserColumns + "WHERE InstanceID = @instance ORDER BY LastName, FirstName", "@instance", instanceID );
		}

		public IUser GetUser( Guid instanceID, Guid userID )
		{
			List<IUser> users = Query( ReadUser, UserColumns + "WHERE InstanceID = @instance AND UserID = @user", "@instance", instanceID, "@user", userID );
			// Null when the ID has no row in this instance, even if it exists under another one.
			return users.Count > 0 ? users[0] : null;
		}

		public IUser CreateUser( Guid instanceID, UserType userType, string firstName, string lastName, string email, string username, byte[] passwordHash, AuthOptions authOptions )
		{
			Guid userID = Guid.NewGuid();
			Execute( "INSERT INTO Users (UserID, InstanceID, UserType, FirstName, LastName, Email, Username, PasswordHash, PasswordHashMode, " +
				"PasswordHashSalt, PasswordHashIterations, RequiresPasswordChange, DateCreated) " +
				"VALUES (@user, @instance, @type, @first, @last, @email, @username, @hash, @mode, @salt, @iterations, @change, @created)",
				"@user", userID, "@instance", instanceID, "@type", (int)userType, "@first", firstName, "@last", lastName, "@email", email,
				"@username", username, "@hash", passwordHash, "@mode", authOptions.PasswordHashMode, "@salt", authOptions.PasswordHashSalt,
				"@iterations", authOptions.PasswordHashIterations, "@change", authOptions.RequiresPasswordChange, "@created", DateTimeOffset.Now );
			return GetUser( instanceID, userID );
		}

		/// <summary>
		/// Stores the user's details; the password only when a new hash is given.
		/// </summary>
		public IUser UpdateUser( Guid instanceID, IUser user, string firstName, string lastName, string email, string username, byte[] passwordHash, AuthOptions authOptions )
		{
			Execute( "UPDATE Users SET FirstName = @first, LastName = @last, Email = @email, Username = @username WHERE InstanceID = @instance AND UserID = @user",
				"@instance", instanceID, "@user", user.UserID, "@first", firstName, "@last", lastName, "@email", email, "@username", username );
			// A null hash skips the second update; authOptions is then not read and may be null.
			if ( passwordHash != null )
			{
				Execute( "UPDATE Users SET PasswordHash = @hash, PasswordHashMode = @mode, PasswordHashSalt = @salt, PasswordHashIterations = @iterations, " +
					"RequiresPasswordChange = @change WHERE InstanceID = @instance AND UserID = @user",
					"@instance", instanceID, "@user", user.UserID, "@hash", passwordHash, "@mode", authOptions.PasswordHashMode,
					"@salt", authOptions.PasswordHashSalt, "@iterations", authOptions.PasswordHashIterations, "@change", authOptions.RequiresPasswordChange );
			}
			// user.UserID must hold a Guid, as an AdminUser's does; any other type throws
			// InvalidCastException here.
			return GetUser( instanceID, (Guid)user.UserID );
		}

		public IUser MarkUserDeleted( Guid instanceID, IUser user, DateTimeOffset dateDeleted )
		{
			Execute( "UPDATE Users SET DateDeleted = @deleted WHERE InstanceID = @instance AND UserID = @user",
				"@instance", instanceID, "@user", user.UserID, "@deleted", dateDeleted );
			return GetUser( instanceID, (Guid)user.UserID );
		}

		public Guid? GetPrimaryLocalAdmin( Guid instanceID )
		{
			return GetPrimaryAdmin( instanceID );
		}

		public Guid? GetPrimaryGlobalAdmin()
		{
			return GetPrimaryAdmin( Guid.Empty );
		}

		private Guid? GetPrimaryAdmin( Guid instanceID )
		{
			List<Guid> primary = Query( dr => (Guid)dr["UserID"], "SELECT UserID FROM PrimaryAdmins WHERE InstanceID = @instance", "@instance", instanceID );
			// Only the first row is used; with none the result is null.
			return primary.Count > 0 ? primary[0] : (Guid?)null;
		}

		public void MarkUserPrimary( Guid instanceID, IUser user )
		{
			// Deleting the instance's row first makes the new user replace the previous primary,
			// instead of adding a second row beside it.
			Execute( "DELETE FROM PrimaryAdmins WHERE InstanceID = @instance", "@instance", instanceID );
			Execute( "INSERT INTO PrimaryAdmins (InstanceID, UserID) VALUES (@instance, @user)", "@instance", instanceID, "@user", user.UserID );
		}

		public void RecordUserHistory( Guid instanceID, IUser user, bool passwordChanged, bool detailsChanged, bool deleted, string description )
		{
			// Each call adds a new row with a fresh HistoryID and the local time; no existing row
			// is changed.
			Execute( "INSERT INTO UserHistory (HistoryID, InstanceID, UserID, PasswordChanged, DetailsChanged, Deleted, Description, DateRecorded) " +
				"VALUES (@history, @instance, @user, @password, @details, @deleted, @description, @recorded)",
				"@history", Guid.NewGuid(), "@instance", instanceID, "@user", user.UserID, "@password", passwordChanged,
				"@details", detailsChanged, "@deleted", deleted, "@description", description, "@recorded", DateTimeOffset.Now );
		}

		#endregion
	}
}
