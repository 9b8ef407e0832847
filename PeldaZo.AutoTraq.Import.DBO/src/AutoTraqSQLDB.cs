/*
 * Reads a legacy SQL Server database and turns its rows into import objects: users, supervisors,
 * fob categories, fobs, fob history, locks and stations, plus row counts. The constructor builds
 * one connection string, and each instance reader opens its own pooled connection from it. The
 * static helpers build their own strings with a shorter timeout, so a caller can list databases or
 * test a connection before any instance exists. Most readers are lazy iterators that yield one
 * object per row. For each bad row they append a line to the shared log and ask the caller's error
 * handler whether to skip that row or stop. Stored times are seconds counted from 2000-01-01 in
 * the local offset, and caller-supplied delegates turn stored numeric IDs into users, supervisors
 * and categories.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

using PeldaZo.Cradle;
using PeldaZo.DBO;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Locks;
using PeldaZo.DBO.Users;
using PeldaZo.Fobs.DBO;
using PeldaZo.Locks.DBO;

using PeldaZo.AutoTraq.DBO;
using System.Text.RegularExpressions;
using System.Data;
using System.Windows.Forms;
using System.Threading;
 
namespace PeldaZo.AutoTraq.Import.DBO
{
  /// <summary>
  /// Implements the import source over a SQL Server database. Every instance reader uses the one
  /// connection string fixed at construction and writes row errors to the log builder handed in.
  /// </summary>
  public class AutoTraqSQLDB : IAutoTraqImportSourceDB
  {
    /// <summary>
    /// Connection string built once by the constructor and reused by every instance reader, so
    /// pooling can share connections between them.
    /// </summary>
    private string cString;
    /// <summary>
    /// Receives every row-error and timeout warning. The constructor replaces the initializer's
    /// builder with the caller's, so the lines land where the caller reads them.
    /// </summary>
    private StringBuilder _logBuilder = new StringBuilder();

    /// <summary>
    /// Builds the connection string from the source info, using integrated security when asked and
    /// otherwise the stored user name and password. Nothing connects here; the first connection
    /// opens when a reader starts running.
    /// </summary>
    public AutoTraqSQLDB ( SourceConnectionInfo connInfo, StringBuilder logBuilder )
    {
        this._logBuilder = logBuilder;

        SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder ();
        cb.ApplicationName = "AutoTraqImport";
        cb.InitialCatalog = connInfo.Database;
        cb.DataSource = connInfo.Path;
        cb.PersistSecurityInfo = true;

        if ( connInfo.UseIntegratedSecurity )
        {
            cb.IntegratedSecurity = true;
        }
        else
        {
            cb.UserID = connInfo.Username;
            cb.Password = connInfo.Password;
        }

        // Timeout is in Seconds.
        cb.ConnectTimeout = 15;
        // The pool keeps at least one connection and allows at most ten at once. This matters
        // because a lazy reader holds its connection open for as long as the caller keeps
        // enumerating.
        cb.AsynchronousProcessing = true;
        cb.Pooling = true;
        cb.MinPoolSize = 1;
        cb.MaxPoolSize = 10;

        this.cString = cb.ToString ();
    }

    /// <summary>
    /// Matches the first run of three dot-separated numbers in a version banner. Only three parts
    /// are captured, so a fourth build part is dropped.
    /// </summary>
    static Regex verRex = new Regex ( @"\d+\.\d+\.\d+", RegexOptions.Compiled );

    /// <summary>
    /// Returns the version found in the banner, or null. Example: a banner containing 10.50.1600.1
    /// matches 10.50.1600 and yields Version(10, 50, 1600). When nothing matches, or a part is too
    /// large for Version to accept, the swallowed exception leaves the result null.
    /// </summary>
    public static Version ParseSQLServerVersion ( String versionInformationString )
    {
        Match m = verRex.Match ( versionInformationString );
        if ( m.Success )
        {
            try
            {
                return new Version ( m.Value );
            }
            catch
            {}
        }

        return null;
    }

    /// <summary>
    /// Lists the database names on a server, for use before a database is chosen, so no initial
    /// catalog is set and the connect timeout is cut to 3 seconds. Returns the names, an empty list
    /// if the connection never reports Open, or null when any step throws.
    /// </summary>
    public static IList<String> AttemptGetDatabaseNames ( SourceConnectionInfo connInfo )
    {
        IList<String> databaseNames = new List<String> ();

        SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder ();
        cb.ApplicationName = "AutoTraqImport";
        cb.DataSource = connInfo.Path;
        cb.PersistSecurityInfo = true;

        if ( connInfo.UseIntegratedSecurity )
        {
            cb.IntegratedSecurity = true;
        }
        else
        {
            cb.UserID = connInfo.Username;
            cb.Password = connInfo.Password;
        }

        cb.ConnectTimeout = 3;
        String cString = cb.ToString ();

        SqlConnection dbConn = null;
        try
        {
            dbConn = new SqlConnection ( cString );
            dbConn.Open ();

            if ( dbConn.State == System.Data.ConnectionState.Open )
            {
                Version sqlVersion = null;
                using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
                {
                    sqlCmd.CommandType = System.Data.CommandType.Text;
                    // The banner returned here decides which catalog view the next command
                    // queries.
                    sqlCmd.CommandText = "SELECT @@VERSION";
                    object verInfo = sqlCmd.ExecuteScalar ();
                    if ( verInfo != null && verInfo is String )
                    {
                        String verString = (String)verInfo;
                        sqlVersion = ParseSQLServerVersion ( verString );
                    }
                }

                using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
                {
                    sqlCmd.CommandType = System.Data.CommandType.Text;
                    // Major version 9 and above query sys.databases, and older servers use
                    // master..sysdatabases. Example: 10.50.1600 takes the first branch and
                    // 8.0.2039 the second.
                    if ( sqlVersion.Major >= 9 )
                        sqlCmd.CommandText = "SELECT name FROM sys.databases";
                    else
                        sqlCmd.CommandText = "SELECT name FROM master..sysdatabases";

                    using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
                    {
                        while ( dr.Read () )
                        {
                            // Each name is cast straight to string, since the query returns a
                            // single name column.
                            databaseNames.Add ( (String)dr[0] );
                        }
                    }
                }
                dbConn.Close ();
            }
        }
        catch
        {
            // Any failure in connecting, reading the banner or reading names discards the names
            // already gathered, so callers see null rather than a partial list.
            databaseNames = null;
        }
        finally
        {
            // This close runs whether or not the try block already closed the connection; closing
            // an already closed SqlConnection does nothing.
            if ( dbConn != null )
                dbConn.Close ();
        }

        return databaseNames;
    }

    /// <summary>
    /// Tests whether the given server and database accept the credentials by opening and closing
    /// one connection with a 3 second timeout. Every exception is swallowed and reported as false.
    /// </summary>
    public static bool AttemptCheckDatabaseConnection ( SourceConnectionInfo connInfo )
    {
        List<String> databaseNames = new List<String> ();

        SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder ();
        cb.ApplicationName = "AutoTraqImport";
        cb.DataSource = connInfo.Path;
        cb.InitialCatalog = connInfo.Database;
        cb.PersistSecurityInfo = true;

        if ( connInfo.UseIntegratedSecurity )
        {
            cb.IntegratedSecurity = true;
        }
        else
        {
            cb.UserID = connInfo.Username;
            cb.Password = connInfo.Password;
        }

        cb.ConnectTimeout = 3;
        String cString = cb.ToString ();

        SqlConnection dbConn = null;
        try
        {
            dbConn = new SqlConnection ( cString );
            dbConn.Open ();

            if ( dbConn.State == System.Data.ConnectionState.Open )
            {
                dbConn.Close ();
                return true;
            }
        }
        catch
        {
        }
        finally
        {
            if ( dbConn != null )
                dbConn.Close ();
        }

        return false;
    }

    /// <summary>
    /// Reads a string column by position and returns nullValue for a database NULL. A column that
    /// holds a non-string type throws InvalidCastException.
    /// </summary>
    private string GetString ( SqlDataReader dr, int columnIndex, string nullValue = null )
    {
      if ( dr.IsDBNull ( columnIndex ) )
        return nullValue;

      return (string)dr[columnIndex];
    }

    /// <summary>
    /// Name-based version of the reader above, used by the enumerators. The caller's fallback lets
    /// one column map NULL to empty text while another maps it to null.
    /// </summary>
    private string GetString ( SqlDataReader dr, string columnName, string nullValue = null )
    {
      if ( dr[columnName] is DBNull )
        return nullValue;
      return (string)dr[columnName];
    }

    /// <summary>
    /// Converts through Convert.ToInt32, so tinyint, smallint, int or numeric text all work. A NULL
    /// gives nullValue, and a value beyond the Int32 range throws OverflowException.
    /// </summary>
    private int GetInt ( SqlDataReader dr, string columnName, int nullValue = 0 )
    {
      if ( dr[columnName] is DBNull )
        return nullValue;
      return Convert.ToInt32 ( dr[columnName] );
    }

    /// <summary>
    /// Lazily yields one user per row of Users. Nothing runs until enumeration begins, and the
    /// connection stays open until the loop ends or the enumerator is disposed. A row that throws
    /// is logged with its ID and dropped. Enumeration then continues only if errorHandler returns
    /// true, so a null handler stops at the first bad row.
    /// </summary>
    public IEnumerable<LegacyUserInformation> EnumerateUsers ( Func<Exception, bool> errorHandler )
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        if ( dbConn.State == System.Data.ConnectionState.Open )
        {
          using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
          {
            sqlCmd.Connection = dbConn;
            sqlCmd.CommandType = System.Data.CommandType.Text;
            sqlCmd.CommandText = @"SELECT [UserID]
                                                  ,[UserName]
                                                  ,[StartDate]
                                                  ,[EndDate]
                                                  ,[Deleted]
                                                  ,[Address]
                                                  ,[City]
                                                  ,[Zip]
                                                  ,[Phone]
                                              FROM [Users]";

            sqlCmd.Parameters.Add ( new SqlParameter ( "Return", System.Data.SqlDbType.Int ) );
            sqlCmd.Parameters[0].Direction = System.Data.ParameterDirection.ReturnValue;

            using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
            {
              while ( dr.Read () )
              {
                // Starts at -1 so that a row whose ID cast fails is logged as UserID = -1.
                short userID = -1;
                LegacyUserInformation userInfo = null;

                try
                {
                  // The direct casts need UserID to be smallint and UserName to be non-null text;
                  // anything else throws and the row is dropped.
                  userID = (short)dr["UserID"];
                  string userName = (string)dr["UserName"];
                  int iStartDate = GetInt ( dr, "StartDate", 0 );
                  int iEndDate = GetInt ( dr, "EndDate", 0 );

                  userInfo = new LegacyUserInformation ( userID );

                  // Address parts fall back to empty text on NULL, while the phone number below
                  // stays null when the column is NULL.
                  BasicPhysicalAddress addr = new BasicPhysicalAddress (
                            GetString ( dr, "Address", "" ),
                            GetString ( dr, "City", "" ),
                            "", //State col not part of legacy AT database
                            GetString ( dr, "Zip", "" )
                            );

                  userInfo.PhoneNumber = GetString ( dr, "Phone", null );
                  userInfo.Address = addr;

                  userInfo.SetFullName ( userName );

                  // A user counts as deleted when either an end date is stored or the Deleted byte
                  // is non-zero. End dates are seconds after 2000-01-01 in the current local
                  // offset: 86400 gives 2000-01-02, and a Deleted flag with EndDate 0 gives
                  // 2000-01-01 itself. Active users get MaxValue as an open end.
                  if ( iEndDate > 0 || (byte)dr["Deleted"] != 0 )
                  {
                      userInfo.EndDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds ( iEndDate );
                      userInfo.IsDeleted = true;
                  }
                  else
                  {
                      userInfo.IsDeleted = false;
                      userInfo.EndDate = DateTimeOffset.MaxValue;
                  }

                  // The start date is chosen in this order: the stored seconds, then now for an
                  // active user, then one day before the end. Example: a deleted user with no
                  // stored dates ends on 2000-01-01 and starts on 1999-12-31.
                  if ( iStartDate > 0 )
                      userInfo.StartDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds ( iStartDate );
                  else if ( userInfo.EndDate == DateTimeOffset.MaxValue )
                      userInfo.StartDate = DateTimeOffset.Now;
                  else
                      userInfo.StartDate = userInfo.EndDate.AddDays(-1);
                   
                }
                catch ( Exception exc )
                {
                  // Clearing the half-built object keeps a failed row from being yielded after the
                  // catch.
                  userInfo = null;
                  this._logBuilder.AppendLine ( "Error Reading User Information for UserID = " + userID.ToString() + ": " + exc.Message );

                  if ( errorHandler == null || !errorHandler ( exc ) )
                    break;
                }

                if ( userInfo != null )
                {
                    yield return userInfo;
                }
              }
              dr.Close ();
            }
          }
          dbConn.Close ();
        }
      }
    }

    /// <summary>
    /// Lazily yields one fob per Keys row, rebuilding its identity from the KeyID bits and
    /// attaching settings built from the row. Any of the three mapping delegates may be null, which
    /// leaves the user, supervisor or category unset. Error handling works as in the user reader.
    /// </summary>
    public IEnumerable<LegacyFobInformation> EnumerateKeys (
                                    Func<int, IUser> mapUsers,
                                    Func<int, IUser> mapSupervisor,
                                    Func<int, IFobCategory> mapCategories,
                                    Func<Exception, bool> errorHandler )
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        if ( dbConn.State == System.Data.ConnectionState.Open )
        {
          using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
          {
            sqlCmd.Connection = dbConn;
            sqlCmd.CommandType = System.Data.CommandType.Text;
            sqlCmd.CommandText = "SELECT KeyID, KeyCatID, UserID, SupervisorID, Route, AccessesPerDay, AccessesTotal, ValidDays, StartHour, StopHour, ValidDOW, Changed, LastRefreshed, LastChanged, Deleted, KVersion, LowBat FROM Keys";

            using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
            {
              LegacyFobFactory factory = LegacyFobFactory.Instance;
              AutoTraqFobSettingsFactory fobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

              while ( dr.Read () )
              {
                LegacyFobInformation legFob = null;
                // Stays -1 when the KeyID read fails, and that value is what the log then shows.
                long keyID = -1;
                try
                {
                  keyID = (long)dr["KeyID"];
                  // BitConverter lays the 64-bit ID out in machine byte order, and byte index 4
                  // selects the fob type. Example: on a little-endian machine KeyID
                  // 0x0000000312345678 gives raw[4] = 3, so FobTypeFrom(3) decides how
                  // FobInfoFromBytes reads all eight bytes.
                  byte[] raw = BitConverter.GetBytes(keyID);

                  int fobTypeVal = raw[4];
                  IFobType fobType = DefaultFobTypeFactory.Instance.FobTypeFrom(fobTypeVal);

                  // The factory result is cast to LegacyFobInformation, so an object of any other
                  // type throws and the row is dropped.
                  legFob =
                            (LegacyFobInformation)factory.FobInfoFromBytes(raw, fobType);
                  legFob.LegacyFobID = keyID;

                  // Zero means never refreshed and becomes MinValue; any other value counts
                  // seconds after 2000-01-01 in the local offset.
                  int iLastRefreshed = Convert.ToInt32(dr["LastRefreshed"]);
                  DateTimeOffset dtLastRefreshed = DateTimeOffset.MinValue;
                  if (iLastRefreshed != 0)
                      dtLastRefreshed = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds( iLastRefreshed );

                  // The change time is never earlier than the refresh time. Example: LastChanged
                  // 100 and LastRefreshed 500 give 500, which is 2000-01-01 00:08:20. When both
                  // are 0 the result is 2000-01-01, not MinValue.
                  int iLastChanged = Math.Max(Convert.ToInt32(dr["LastChanged"]), iLastRefreshed);
                  DateTimeOffset dtLastChanged = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds ( iLastChanged );

                  IUser user = null;
                  if (mapUsers != null)
                    user = mapUsers(Convert.ToInt32(dr["UserID"]));

                  IUser supervisor = null;
                  if (mapSupervisor != null)
                    supervisor = mapSupervisor ( Convert.ToInt32(dr["SupervisorID"]) );

                  FobConstraintsModeFactory constraintsFact =
                                                DefaultFobConstraintsModeFactory.Instance;
                  IFobConstraintsMode constraintsMode = constraintsFact.TotalAccesses;
                  int accessesTotal = Convert.ToInt32(dr["AccessesTotal"]);
                  // An AccessesTotal of exactly 399 switches the constraint mode to VendorsPerDay;
                  // any other value keeps TotalAccesses.
                  if (accessesTotal == 399)
                    constraintsMode = constraintsFact.VendorsPerDay;

                  IFobCategory category = null;
                  if (mapCategories != null)
                    category = mapCategories ( Convert.ToInt32(dr["KeyCatID"]) );

                  // A new Guid is created on each read, so reading the same fob twice gives
                  // settings with different IDs. ValidDOW must be tinyint, because it is cast
                  // straight to byte.
                  IAutoTraqFobSettings fobSettings = fobSettingsFactory.CreateFobSettings (
                                                      Guid.NewGuid (),
                                                      legFob,
                                                      dtLastChanged,
                                                      user,
                                                      supervisor,
                                                      Convert.ToInt32(dr["Route"]),
                                                      category,
                                                      constraintsMode,
                                                      Convert.ToInt32(dr["AccessesPerDay"]),
                                                      Convert.ToInt32(dr["StartHour"]),
                                                      Convert.ToInt32(dr["StopHour"]),
                                                      Convert.ToInt32(dr["ValidDays"]),
                                                      (byte)dr["ValidDOW"] );

                  // Both applied timestamps are set to the last refresh time, so a fob that was
                  // never refreshed is marked with MinValue.
                  fobSettingsFactory.MarkFobSettingsApplied(fobSettings, dtLastRefreshed, dtLastRefreshed);

                  legFob.FobSettings = fobSettings;

                  // The deleted flag, firmware and battery values are set after the settings, so a
                  // failure at this point drops a fob that was otherwise complete.
                  legFob.Deleted = ((byte)dr["Deleted"] != 0);
                  legFob.SetFirmwareVersion(Convert.ToInt32(dr["KVersion"]));
                  legFob.SetLowBattery(Convert.ToInt32(dr["LowBat"]));
                }
                catch ( Exception exc )
                {
                  legFob = null;
                  this._logBuilder.AppendLine ( "Error Reading Fob Information for KeyID = " + keyID.ToString() + ": " + exc.Message );

                  if ( errorHandler == null || !errorHandler ( exc ) )
                    break;
                }

                if (legFob != null)
                    yield return legFob;
              }
              dr.Close ();
            }
          }
          dbConn.Close ();
        }
      }
    }



    /// <summary>
    /// Counts Keys rows on a short-lived connection; the cast relies on COUNT(*) returning an int.
    /// An empty table gives 0, and since no error handler applies, any connection or query failure
    /// reaches the caller.
    /// </summary>
    public int CountKeys ()
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
        {
          sqlCmd.Connection = dbConn;
          sqlCmd.CommandType = System.Data.CommandType.Text;
          sqlCmd.CommandText = "SELECT COUNT (*) FROM [Keys]";
          return (int)sqlCmd.ExecuteScalar ();
        }
      }
    }

    /// <summary>
    /// Same count pattern as CountKeys, over KeyHistory.
    /// </summary>
    public int CountKeyHistory ()
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
        {
          sqlCmd.Connection = dbConn;
          sqlCmd.CommandType = System.Data.CommandType.Text;
          sqlCmd.CommandText = "SELECT COUNT (*) FROM [KeyHistory]";
          return (int)sqlCmd.ExecuteScalar ();
        }
      }
    }

    /// <summary>
    /// Same count pattern as CountKeys, over Locks.
    /// </summary>
    public int CountLocks ()
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
        {
          sqlCmd.Connection = dbConn;
          sqlCmd.CommandType = System.Data.CommandType.Text;
          sqlCmd.CommandText = "SELECT COUNT (*) FROM [Locks]";
          return (int)sqlCmd.ExecuteScalar ();
        }
      }
    }

    /// <summary>
    /// Category IDs above 4 pass true to the category constructor, and IDs 1 to 4 pass false. A
    /// deleted category is dated deleted at the read, any other gets MinValue; every category gets
    /// timing info stamped with the current time.
    /// </summary>
    public IEnumerable<LegacyFobCategoryInformation> EnumerateKeyCategories (
                                                        Func<Exception, bool> errorHandler )
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        if ( dbConn.State == System.Data.ConnectionState.Open )
        {
          using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
          {
            sqlCmd.Connection = dbConn;
            sqlCmd.CommandType = System.Data.CommandType.Text;
            sqlCmd.CommandText = @"SELECT [KeyCatID], [CatName], [CatDescription], [Deleted] FROM KeyCategory";

            using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
            {
              while ( dr.Read () )
              {
                LegacyFobCategoryInformation keyCategory = null;

                int keyCategoryID = -1;
                try
                {
                  // Convert accepts any integer column type for this ID, whereas the user and
                  // supervisor readers need smallint.
                  keyCategoryID = (Convert.ToInt32 ( dr["KeyCatID"] ));
                  string categoryName = (string)dr["CatName"];
                  // A NULL description stays null, while the name and Deleted columns must hold
                  // non-null text and tinyint.
                  string categoryDescription = (dr["CatDescription"] is DBNull) ? (null) : ((string)dr["CatDescription"]);
                  byte bDeleted = (byte)dr["Deleted"];

                  keyCategory = new LegacyFobCategoryInformation (
                                          keyCategoryID,
                                          categoryName,
                                          categoryDescription,
                                          bDeleted != 0 ? DateTimeOffset.Now : DateTimeOffset.MinValue,
                                          (keyCategoryID > 4 ),
                                          new SimpleTimingInfo ( DateTimeOffset.Now, DateTimeOffset.Now ) );

                }
                catch ( Exception exc )
                {
                  // keyCategory is not reset here, but it is still null after any exception
                  // because the constructor call is the last step in the try, so a failed row is
                  // never yielded.
                  this._logBuilder.AppendLine ( "Error Reading Key Category Information for KeyCategoryID = " + keyCategoryID.ToString () + ": " + exc.Message );

                  if ( errorHandler == null || !errorHandler ( exc ) )
                    break;
                }

                if ( keyCategory != null )
                {
                  yield return keyCategory;
                }
              }
              dr.Close ();
            }
          }
          dbConn.Close ();
        }
      }
    }


    /// <summary>
    /// Lazily yields one supervisor per row. It turns the row's byte flags into a privilege set
    /// and, when a mapping is given, resolves the key category. Error handling works as in the user
    /// reader.
    /// </summary>
    public IEnumerable<LegacySupervisorInformation> EnumerateSupervisors (
                                                        Func<int, IFobCategory> mapCategories,
                                                        Func<Exception, bool> errorHandler )
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        if ( dbConn.State == System.Data.ConnectionState.Open )
        {
          using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
          {
            sqlCmd.Connection = dbConn;
            sqlCmd.CommandType = System.Data.CommandType.Text;
            sqlCmd.CommandText = @"SELECT [SupervisorID]
                                                  ,[SupervisorName]
                                                  ,[Password]
                                                  ,[Deleted]
                                                  ,[KeyCatID]
                                                  ,[AddKey]
                                                  ,[ModifyKey]
                                                  ,[DelKey]
                                                  ,[ModifyUser]
                                                  ,[DelUser]
                                                  ,[ImportBarCode]
                                                  ,[ModifyLock]
                                                  ,[DelLock]
                                                  ,[Opt1] FROM [Supervisors]";

            sqlCmd.Parameters.Add ( new SqlParameter ( "Return", System.Data.SqlDbType.Int ) );
            sqlCmd.Parameters[0].Direction = System.Data.ParameterDirection.ReturnValue;

            using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
            {
              while ( dr.Read () )
              {
                short supervisorID = -1;
                LegacySupervisorInformation supInfo = null;

                try
                {
                  supervisorID = (short)dr["SupervisorID"];

                  String supervisorName = (string)dr["SupervisorName"];
                  String importBarCode = (string)dr["Password"];
                  int keyCategoryID = Convert.ToInt32(dr["KeyCatID"]);

                  bool supDeleted = ((byte)dr["Deleted"] != 0);

                  // Privileges start empty and gain one flag for each non-zero byte column.
                  // Example: AddKey 1, DelUser 1 and all others 0 give CanAddFobs | CanAddUsers.
                  Privilege privileges = Privilege.NONE;

                  if ( (byte)dr["AddKey"] != 0 )
                    privileges |= UserPrivileges.CanAddFobs;

                  if ( (byte)dr["ModifyKey"] != 0 )
                    privileges |= UserPrivileges.CanModifyFobs;

                  if ( (byte)dr["DelKey"] != 0 )
                    privileges |= UserPrivileges.CanDeleteFobs;

                  // Either user flag grants CanAddUsers, so the rights to modify and to delete
                  // users both map to that one privilege.
                  if ( (byte)dr["ModifyUser"] != 0 || (byte)dr["DelUser"] != 0 )
                    privileges |= UserPrivileges.CanAddUsers;

                  if ( (byte)dr["ModifyLock"] != 0 )
                    privileges |= UserPrivileges.CanModifyLocks;

                  if ( (byte)dr["DelLock"] != 0 )
                    privileges |= UserPrivileges.CanDeleteLocks;

                  supInfo = new LegacySupervisorInformation ( supervisorID );
                  supInfo.Privileges = privileges;

                  supInfo.Address = BasicPhysicalAddress.NONE;
                  supInfo.SetFullName ( supervisorName);
                  // No start date is stored, so MinValue is used. An end date is set only for
                  // deleted supervisors, and it is the time of the read.
                  supInfo.StartDate = DateTimeOffset.MinValue;

                  if ( mapCategories != null )
                    supInfo.FobCategory = mapCategories ( keyCategoryID );

                  if ( supDeleted )
                  {
                    supInfo.EndDate = DateTimeOffset.Now;
                    supInfo.IsDeleted = true;
                  }
                }
                catch ( Exception exc )
                {
                  supInfo = null;
                  this._logBuilder.AppendLine ( "Error Reading Supervisor Information for SupervisorID = " + supervisorID.ToString () + ": " + exc.Message );

                  if ( errorHandler == null || !errorHandler ( exc ) )
                    break;
                }

                if ( supInfo != null )
                {
                  yield return supInfo;
                }
              }
              dr.Close ();
            }
          }
          dbConn.Close ();
        }
      }
    }

    /// <summary>
    /// Reads the whole KeyHistory table eagerly into a dictionary keyed by KeyID. Each list holds
    /// that key's records newest first, because the query orders by KeyID and then by ChangedDate
    /// descending. Unlike EnumerateKeyHistory, the settings carry no fob and a timeout is not
    /// retried.
    /// </summary>
    public Dictionary<long, IList<LegacyHistoricalFobInformation>> GetAllKeyHistoryRecords(
                                    Func<int, IUser> mapUsers,
                                    Func<int, IUser> mapSupervisor,
                                    Func<int, IFobCategory> mapCategories,
                                    Func<Exception, bool> errorHandler)
    {
        Dictionary<long, IList<LegacyHistoricalFobInformation>> allKeyHistoryDictionary = 
            new Dictionary<long, IList<LegacyHistoricalFobInformation>>();

        using (SqlConnection dbConn = new SqlConnection(this.cString))
        {
            dbConn.Open();

            if (dbConn.State == System.Data.ConnectionState.Open)
            {
                using (SqlCommand sqlCmd = dbConn.CreateCommand())
                {
                    sqlCmd.Connection = dbConn;
                    // Commands here time out after 10 seconds, shorter than the SqlCommand default
                    // of 30.
                    sqlCmd.CommandTimeout = 10;
                    sqlCmd.CommandType = System.Data.CommandType.Text;
                    sqlCmd.CommandText = @"SELECT [KeyID]
                                                  ,[UserID]
                                                  ,[SupervisorID]
                                                  ,[Route]
                                                  ,[AccessesPerDay]
                                                  ,[AccessesTotal]
                                                  ,[ValidDays]
                                                  ,[StartHour]
                                                  ,[StopHour]
                                                  ,[ValidDOW]
                                                  ,[ChangedDate]
                                                  ,[Deleted]
                                                  ,[KeyCatID]
                                               FROM [KeyHistory]
                                             ORDER By KeyID, ChangedDate DESC";

                    sqlCmd.Prepare();

                    AutoTraqFobSettingsFactory fobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

                    using (SqlDataReader dr = sqlCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            LegacyHistoricalFobInformation histFob = null;
                            long keyID = 0;
                            try
                            {
                                keyID = Convert.ToInt64(dr["KeyID"]);
                                IList<LegacyHistoricalFobInformation> historicalFobs = null;
                                // The list for a key is created before its row is parsed, so a key
                                // whose rows all fail still appears with an empty list.
                                if (allKeyHistoryDictionary.ContainsKey(keyID))
                                {
                                    historicalFobs = allKeyHistoryDictionary[keyID];
                                }
                                else
                                {
                                    historicalFobs = new List<LegacyHistoricalFobInformation>();
                                    allKeyHistoryDictionary.Add(keyID, historicalFobs);
                                }

                                histFob = new LegacyHistoricalFobInformation(keyID);

                                // Seconds after 2000-01-01 in the local offset. The same instant
                                // serves as the change time and as both applied times below.
                                DateTimeOffset dtChanged = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds(Convert.ToInt32(dr["ChangedDate"]));
                                histFob.ChangedDate = dtChanged;

                                IUser user = null;
                                if (mapUsers != null)
                                    user = mapUsers(Convert.ToInt32(dr["UserID"]));

                                IUser supervisor = null;
                                if (mapSupervisor != null)
                                    supervisor = mapSupervisor(Convert.ToInt32(dr["SupervisorID"]));

                                FobConstraintsModeFactory constraintsFact =
                                                              DefaultFobConstraintsModeFactory.Instance;
                                IFobConstraintsMode constraintsMode = constraintsFact.TotalAccesses;
                                int accessesTotal = Convert.ToInt32(dr["AccessesTotal"]);
                                if (accessesTotal == 399)
                                    constraintsMode = constraintsFact.VendorsPerDay;

                                IFobCategory category = null;
                                if (mapCategories != null)
                                    category = mapCategories(Convert.ToInt32(dr["KeyCatID"]));

                                IAutoTraqFobSettings fobSettings = fobSettingsFactory.CreateFobSettings(
                                                                    Guid.NewGuid(),
                                                                    null,
                                                                    dtChanged,
                                                                    user,
                                                                    supervisor,
                                                                    Convert.ToInt32(dr["Route"]),
                                                                    category,
                                                                    constraintsMode,
                                                                    Convert.ToInt32(dr["AccessesPerDay"]),
                                                                    Convert.ToInt32(dr["StartHour"]),
                                                                    Convert.ToInt32(dr["StopHour"]),
                                                                    Convert.ToInt32(dr["ValidDays"]),
                                                                    (byte)dr["ValidDOW"]);

                                fobSettingsFactory.MarkFobSettingsApplied(
                                                        fobSettings,
                                                        dtChanged,
                                                        dtChanged);

                                histFob.FobSettings = fobSettings;

                                if ((byte)dr["Deleted"] != 0)
                                {
                                    histFob.Deleted = true;
                                }
                                if (histFob != null)
                                {
                                    historicalFobs.Add(histFob);
                                }
                            }
                            catch (Exception exc)
                            {
                                // A failed row is logged and skipped. Its record is never added,
                                // because the add sits inside the try.
                                this._logBuilder.AppendLine("Error Reading Historical Fob Information for KeyID = " + keyID.ToString() + ": " + exc.Message);

                                if (errorHandler == null || !errorHandler(exc))
                                    break;

                                continue;
                            }
                        }
                    }
                }
            }
        }

        return allKeyHistoryDictionary;
    }

    /// <summary>
    /// Returns the history of one fob, newest first, as a fully built list rather than a lazy
    /// sequence, so the whole read, including any retries, finishes before the caller sees a
    /// record. Each record's settings point back at the given fob.
    /// </summary>
    public IEnumerable<LegacyHistoricalFobInformation> EnumerateKeyHistory (
                                                    LegacyFobInformation legacyFobInfo,
                                                    Func<int, IUser> mapUsers,
                                                    Func<int, IUser> mapSupervisor,
                                                    Func<int, IFobCategory> mapCategories,
                                                    Func<Exception, bool> errorHandler )
    {
        bool retry = false;
        int iRetryCount = 0;

        IList<LegacyHistoricalFobInformation> histFobs = null;

        do
        {
            // Each attempt starts a new list, so records read before a timeout are discarded
            // rather than duplicated.
            histFobs = new List<LegacyHistoricalFobInformation>();
            using (SqlConnection dbConn = new SqlConnection(this.cString))
            {
                dbConn.Open();

                if (dbConn.State == System.Data.ConnectionState.Open)
                {
                    using (SqlCommand sqlCmd = dbConn.CreateCommand())
                    {
                        sqlCmd.Connection = dbConn;
                        sqlCmd.CommandTimeout = 10;
                        sqlCmd.CommandType = System.Data.CommandType.Text;
                        sqlCmd.CommandText = "SELECT [KeyID]\r\n                                                  ,[UserID]\r\n                                                  ,[SupervisorID]\r\n                                                  ,[Route]\r\n                                                  ,[AccessesPerDay]\r\n                                                  ,[AccessesTotal]\r\n                                                  ,[ValidDays]\r\n                                                  ,[StartHour]\r\n                                                  ,[StopHour]\r\n                                                  ,[ValidDOW]\r\n                                                  ,[ChangedDate]\r\n                                                  ,[Deleted]\r\n                                                  ,[KeyCatID]\r\n                                               FROM [KeyHistory]\r\n                                             WHERE KeyID = @KeyID\r\n                                             ORDER By ChangedDate DESC";

                        // Prepare the query for KeyID as param.
                        sqlCmd.Parameters.Add(new SqlParameter("KeyID", SqlDbType.BigInt));
                        sqlCmd.Prepare();
                        // The value is assigned after Prepare, which relies on the BigInt type
                        // declared when the parameter was added.
                        sqlCmd.Parameters[0].Value = legacyFobInfo.LegacyFobID;

                        AutoTraqFobSettingsFactory fobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

                        SqlDataReader dr = null;

                        try
                        {
                            dr = sqlCmd.ExecuteReader();

                            while (dr.Read())
                            {
                                LegacyHistoricalFobInformation histFob = null;
                                try
                                {
                                    histFob = new LegacyHistoricalFobInformation(legacyFobInfo.LegacyFobID);

                                    DateTimeOffset dtChanged = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds(Convert.ToInt32(dr["ChangedDate"]));
                                    histFob.ChangedDate = dtChanged;

                                    IUser user = null;
                                    if (mapUsers != null)
                                        user = mapUsers(Convert.ToInt32(dr["UserID"]));

                                    IUser supervisor = null;
                                    if (mapSupervisor != null)
                                        supervisor = mapSupervisor(Convert.ToInt32(dr["SupervisorID"]));

                                    FobConstraintsModeFactory constraintsFact =
                                                                  DefaultFobConstraintsModeFactory.Instance;
                                    IFobConstraintsMode constraintsMode = constraintsFact.TotalAccesses;
                                    int accessesTotal = Convert.ToInt32(dr["AccessesTotal"]);
                                    if (accessesTotal == 399)
                                        constraintsMode = constraintsFact.VendorsPerDay;

                                    IFobCategory category = null;
                                    if (mapCategories != null)
                                        category = mapCategories(Convert.ToInt32(dr["KeyCatID"]));

                                    IAutoTraqFobSettings fobSettings = fobSettingsFactory.CreateFobSettings(
                                                                        Guid.NewGuid(),
                                                                        legacyFobInfo,
                                                                        dtChanged,
                                                                        user,
                                                                        supervisor,
                                                                        Convert.ToInt32(dr["Route"]),
                                                                        category,
                                                                        constraintsMode,
                                                                        Convert.ToInt32(dr["AccessesPerDay"]),
                                                                        Convert.ToInt32(dr["StartHour"]),
                                                                        Convert.ToInt32(dr["StopHour"]),
                                                                        Convert.ToInt32(dr["ValidDays"]),
                                                                        (byte)dr["ValidDOW"]);

                                    fobSettingsFactory.MarkFobSettingsApplied(
                                                            fobSettings,
                                                            dtChanged,
                                                            dtChanged);

                                    histFob.FobSettings = fobSettings;

                                    if ((byte)dr["Deleted"] != 0)
                                    {
                                        histFob.Deleted = true;
                                    }
                                }
                                catch (Exception exc)
                                {
                                    histFob = null;
                                    this._logBuilder.AppendLine("Error Reading Historical Fob Information for KeyID = " + legacyFobInfo.LegacyFobID.ToString() + ": " + exc.Message);

                                    // A break here ends the reading of this fob only. The code
                                    // after the loop still runs, so the partial list is returned
                                    // and no retry happens.
                                    if (errorHandler == null || !errorHandler(exc))
                                        break;
                                }

                                if (histFob != null)
                                    histFobs.Add(histFob);
                            }

                            dr.Close();

                            retry = false;
                        }
                        catch (SqlException sExc)
                        {
                            // Only a SqlException whose message begins with Timeout is retried, up
                            // to 10 times with a 10 second pause each. That allows at most 11
                            // attempts and about 100 seconds of waiting. Other SQL errors, and a
                            // timeout after the tenth retry, are rethrown to the caller.
                            if (iRetryCount < 10 && sExc.Message.StartsWith("Timeout"))
                            {
                                // This is only useful as long as the underlying network is up. We can't just keep trying forever...

                                this._logBuilder.AppendLine("WARNING: A timeout error occured while reading fob history..");
                                retry = true;
                                iRetryCount++;

                                // DoEvents pumps the Windows Forms message queue before the
                                // blocking sleep, so a window on the calling thread can still
                                // repaint between attempts.
                                Application.DoEvents();
                                Thread.Sleep(10000);
                            }
                            else
                            {
                                retry = false;
                                throw;
                            }
                        }
                        finally
                        {
                            // The reader is disposed whether the read finished, timed out or
                            // threw, before the connection is released for the next attempt.
                            if (dr != null)
                                dr.Dispose();
                        }
                    }
                    dbConn.Close();
                }
            }
        }
        while ( retry );

        return histFobs;
    }

    /// <summary>
    /// Lazily yields one lock per non-deleted Locks row; a deleted row leaves lockInfo null and
    /// yields nothing. Read and zone keys are rebuilt from their stored 64-bit values in the same
    /// way as fob IDs.
    /// </summary>
    public IEnumerable<LegacyLockInformation> EnumerateLocks(Func<int, IUser> mapUsers, Func<Exception, bool> errorHandler)
    {
        using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
        {
            dbConn.Open ();

            if ( dbConn.State == System.Data.ConnectionState.Open )
            {
                using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
                {
                    sqlCmd.Connection = dbConn;
                    sqlCmd.CommandType = System.Data.CommandType.Text;
                    sqlCmd.CommandText = @"SELECT [LockID]
                                                  ,[AssetNumber]
                                                  ,[CustomerNumber]
                                                  ,[RKey]
                                                  ,[ZKey]
                                                  ,[SalesRoute]
                                                  ,[ZoneRoute]
                                                  ,[Address]
                                                  ,[City]
                                                  ,[State]
                                                  ,[Location]
                                                  ,[Deleted]
                                                  ,[DateInService]
                                              FROM [Locks]";

                    using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
                    {
                      // Plain DateTime base. Adding seconds and assigning the result to a
                      // DateTimeOffset applies the local offset through the implicit conversion.
                      DateTime dtBase = new DateTime ( 2000, 1, 1, 0, 0, 0 );

                      LegacyFobFactory factory = LegacyFobFactory.Instance;

                      while ( dr.Read () )
                      {
                        int legacyLockId = 0;
                        LegacyLockInformation lockInfo = null;

                        try
                        {
                          // LockID must be an int column for this cast; if the row fails, the ID
                          // read so far is what gets logged.
                          legacyLockId = (int)dr["LockID"];
                          // The sentinel turns a NULL asset number into null, and a stored literal
                          // no asset also ends up null.
                          string assetNumber = GetString ( dr, "AssetNumber", "no asset" );
                          if ( assetNumber == "no asset" )
                            assetNumber = null;

                          string customerNumber = GetString ( dr, "CustomerNumber", null );
                          if ( customerNumber == "" )
                            customerNumber = null;

                          IFobInfo readKey = null;

                          try
                          {
                              // NULL, zero and negative values all mean there is no read key. A
                              // positive value has its byte 4 select the fob type, as in the key
                              // reader.
                              long RKey = dr["RKey"] is DBNull ? 0 : Convert.ToInt64(dr["RKey"]);
                              if (RKey > 0)
                              {
                                  byte[] RBytes = BitConverter.GetBytes(RKey);
                                  byte fobTypeValue = RBytes[4];
                                  IFobType fobType = DefaultFobTypeFactory.Instance.FobTypeFrom(fobTypeValue);
                                  readKey = factory.FobInfoFromBytes(RBytes, fobType);
                              }
                              else
                                  readKey = null;
                          }
                          catch (Exception exc)
                          {
                              // A bad key either ends the whole lock enumeration or, if the
                              // handler returns true, leaves that key null and carries on building
                              // the lock. This error is not written to the log.
                              if (errorHandler == null || !errorHandler(exc))
                                  break;
                          }

                          IFobInfo zoneKey = null;

                          try
                          {
                              // The zone key follows the same rules as the read key above.
                              long ZKey = dr["ZKey"] is DBNull ? 0 : Convert.ToInt64(dr["ZKey"]);
                              if (ZKey > 0)
                              {
                                  byte[] ZBytes = BitConverter.GetBytes(ZKey);
                                  byte fobTypeValue = ZBytes[4];
                                  IFobType fobType = DefaultFobTypeFactory.Instance.FobTypeFrom(fobTypeValue);
                                  zoneKey = factory.FobInfoFromBytes(ZBytes, fobType);
                              }
                              else
                                  zoneKey = null;
                          }
                          catch (Exception exc)
                          {
                              if (errorHandler == null || !errorHandler(exc))
                                  break;
                          }

                          int salesRoute = GetInt(dr, "SalesRoute", 0);
                          int zoneRoute = GetInt(dr, "ZoneRoute", 0);
                          string streetAddr = (dr["Address"] is DBNull) ? (null) : ((string)dr["Address"]);
                          string city = (dr["City"] is DBNull) ? (null) : ((string)dr["City"]);
                          string state = (dr["State"] is DBNull) ? (null) : ((string)dr["State"]);
                          string location = (dr["Location"] is DBNull) ? (null) : ((string)dr["Location"]);

                          BasicPhysicalAddress addr = new BasicPhysicalAddress ( streetAddr, city, state, "" );
                          DateTimeOffset dateInService = dtBase.AddSeconds ( GetInt ( dr, "DateInService", 0 ) );

                          // Deleted is read through GetInt, so any integer type works and a NULL
                          // counts as not deleted.
                          bool isDeleted = GetInt ( dr, "Deleted", 0) > 0;
                          if ( !isDeleted )
                          {
                            // The stored lock ID is decoded together with both keys, and the
                            // resulting lock supplies the ID and factory for the information
                            // object.
                            ILock xLock = DefaultLockFactory.Instance.CreateLockFromEncodedLockID ( legacyLockId, readKey, zoneKey );

                            lockInfo = new LegacyLockInformation (
                                                    xLock.LockID,
                                                    readKey,
                                                    zoneKey,
                                                    null,
                                                    false,
                                                    xLock.GetFactory () );

                            lockInfo.DateInService = dateInService;

                            IUser user = null;

                            // For fob-safe locks the customer text is parsed as a user ID, and
                            // text that is not a whole number leaves the user null. Either way the
                            // customer number is then cleared, so it never reaches
                            // UpdateInformation for these locks.
                            if ( lockInfo.IsFobSafe )
                            {
                              // If the lock is fobsafe, the customer "number" is actually the user ID.
                              int userID = -1;
                              if ( int.TryParse ( customerNumber, out userID ) )
                              {
                                user = mapUsers ( userID );
                              }

                              customerNumber = null;
                            }

                            lockInfo.UpdateInformation (
                                                    assetNumber,
                                                    customerNumber,
                                                    user,
                                                    salesRoute,
                                                    zoneRoute,
                                                    location,
                                                    addr );
                          }
                        }
                        catch ( Exception exc )
                        {
                          lockInfo = null;
                          this._logBuilder.AppendLine ( "Error Reading Lock Information for Lock ID = " + legacyLockId + ": " + exc.Message );

                          if ( errorHandler == null || !errorHandler ( exc ) )
                            break;
                        }

                        if ( lockInfo != null )
                        {
                            yield return lockInfo;
                        }
                      }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Lazily yields station descriptions built through StationInfoBuilder. The cradle number
    /// becomes the station's Guid, and the time zone is always the machine's local zone. Error
    /// handling works as in the other readers.
    /// </summary>
    public IEnumerable<IStationInfo> EnumerateStations( Func<Exception, bool> errorHandler)
    {
      using ( SqlConnection dbConn = new SqlConnection ( this.cString ) )
      {
        dbConn.Open ();

        if ( dbConn.State == System.Data.ConnectionState.Open )
        {
          using ( SqlCommand sqlCmd = dbConn.CreateCommand () )
          {
            sqlCmd.Connection = dbConn;
            sqlCmd.CommandType = System.Data.CommandType.Text;
            sqlCmd.CommandText = @"SELECT [CradleID]
                                                  ,[CradleLabel]
                                                  ,[SoftLabel]
                                                  ,[MachineID]
                                                  ,[StationName]
                                                  ,[PurgeStation]
                                                  ,[TimeOffset]
                                                  ,[Unattended]
                                                  ,[DisableDate]
                                                  ,[ArchivePath]
                                                  ,[DaysToPurge]
                                                  ,[AssignedSup]
                                                  ,[AutoPrint]
                                              FROM [Stations]";

            using ( SqlDataReader dr = sqlCmd.ExecuteReader () )
            {
              while ( dr.Read () )
              {
                IStationInfo stationInfo = null;
                // The label is read first so the log line can name the station; if reading
                // CradleLabel itself fails, the log shows an empty label.
                string cradleLabel = "";

                try
                {
                  cradleLabel = (string)dr["CradleLabel"];
                  StationInfoBuilder builder = new StationInfoBuilder ();

                  CradleID id = new CradleID ( Convert.ToInt32(dr["CradleID"] ) );
                  builder.SetStationID ( id.Guid );
                  builder.SetCradleLabel ( cradleLabel );

                  builder.SetSoftwareLabel ( (string)dr["SoftLabel"] );
                  builder.SetMachineID ( (string)dr["MachineID"]);
                  builder.SetStationName ( (string)dr["StationName"] );

                  // DisableDate uses the same seconds-after-2000 scheme, so a 0 gives 2000-01-01
                  // rather than no date.
                  DateTimeOffset disableDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset).AddSeconds ( Convert.ToInt32(dr["DisableDate"]) );
                  builder.SetDisableDate ( disableDate );
                  // For both flags, any non-zero number means true.
                  builder.SetExecuteUnattended ( Convert.ToInt32(dr["Unattended"]) != 0 );
                  builder.SetAutoPrint ( Convert.ToInt32(dr["AutoPrint"]) != 0);
                  builder.SetTimezone(TimeZoneInfo.Local);

                  stationInfo = builder.Build ();

                }
                catch ( Exception exc )
                {
                  this._logBuilder.AppendLine ( "Error Reading Station Information for CradleLabel = " + cradleLabel + ": " + exc.Message );

                  if ( errorHandler == null || !errorHandler ( exc ) )
                    break;
                }

                if ( stationInfo != null )
                {
                  yield return stationInfo;
                }
              }
              dr.Close ();
            }
          }
          dbConn.Close ();
        }
      }
    }
  }
}
