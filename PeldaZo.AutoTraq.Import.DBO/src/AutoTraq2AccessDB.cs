/*
 * Reads users, fobs (rows of the Keys table), key categories, supervisors, key history, locks and
 * stations from an Access database through the Jet OLE DB provider, and turns each row into the
 * import program's object model. Each read opens its own connection from one connection string,
 * runs a fixed SELECT and converts rows one at a time inside a try block. A row that throws is
 * logged to the shared log builder and passed to the caller's errorHandler: true skips the row and
 * reading goes on, while false or a null handler ends the read. The user, fob, category,
 * supervisor, lock and station readers are iterators, so their connection opens only when
 * enumeration starts and closes when it ends or the enumerator is disposed. Legacy user,
 * supervisor and category numbers are resolved through caller-supplied delegates, so whatever
 * those delegates look up must be available before the readers that take them run.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Threading;

using System.Windows.Forms;

using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Locks;
using PeldaZo.DBO.Users;
using PeldaZo.Cradle;


namespace PeldaZo.AutoTraq.Import.DBO
{
    /**
     * NOTE, the ImportSourceDB implimentation are not thread safe... 
     */
    public class AutoTraq2AccessDB : IAutoTraqImportSourceDB
    {
        /// <summary>
        /// Jet OLE DB connection string built once in the constructor; every method opens a fresh
        /// OleDbConnection with it rather than holding one open between calls.
        /// </summary>
        private string cString;

        /// <summary>
        /// Log of row-level failures shared by all readers; each failed row appends one line naming
        /// the table's ID column, the ID read so far (or its initial value) and the exception
        /// message.
        /// </summary>
        private StringBuilder _logBuilder = new StringBuilder();

        /// <summary>
        /// connInfo supplies the database file path and its database password, which are placed
        /// into the provider string as given, with no quoting.
        /// </summary>
        public AutoTraq2AccessDB(SourceConnectionInfo connInfo, StringBuilder logBuilder)
        {
            // Replaces the builder created by the field initializer, so every log line lands in
            // the caller's builder and the caller reads the log there.
            _logBuilder = logBuilder;
            cString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Jet OLEDB:Database Password={1}", connInfo.Path, connInfo.Password);
        }
        #region IAutoTraqImportSourceDB Members

        /// <summary>
        /// Lazily yields one LegacyUserInformation per row of the Users table. Dates are seconds
        /// from midnight of 1 January 2000 at the current local UTC offset. A row whose EndDate is
        /// above zero or whose Deleted flag is set becomes a deleted user ending at that moment;
        /// otherwise the user stays active with EndDate at MaxValue. A row that fails to convert is
        /// logged and handed to errorHandler instead of being yielded.
        /// </summary>
        public IEnumerable<LegacyUserInformation> EnumerateUsers(Func<Exception, bool> errorHandler)
        {
            // The connection and everything inside it live only while the caller is enumerating;
            // disposing the enumerator early still closes the reader, command and connection
            // through these using blocks.
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT [UserID]
                                                ,[UserName]
                                                ,[StartDate]
                                                ,[EndDate]
                                                ,[Deleted]
                                                ,[Address]
                                                ,[City]
                                                ,[Zip]
                                                ,[Phone]
                                            FROM [Users]";

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        // One pass per row; the try/catch sits inside the loop so a bad row can be
                        // skipped without abandoning the reader.
                        while (dr.Read())
                        {
                            // Set to -1 before the read so the log line shows -1 when the UserID
                            // cast itself is what failed.
                            short userID = -1;
                            LegacyUserInformation user = null;
                            try
                            {
                                // These casts unbox the column values directly, so UserID must be
                                // stored as a 16-bit integer, UserName as text and the two dates
                                // as 32-bit integers; a different column type or a DBNull throws
                                // and sends the row to the catch.
                                userID = (short)dr["UserID"];
                                string userName = (string)dr["UserName"];
                                int startDate = (int)dr["StartDate"];
                                int endDate = (int)dr["EndDate"];
                                
                                
                                user = new LegacyUserInformation(userID);
                                // Address, city, zip and phone may be null in the table and are
                                // turned into empty strings; the county has no column here and is
                                // always empty.
                                string address = ((dr["Address"]) is DBNull) ? "" : (string)dr["Address"];
                                string city = ((dr["City"]) is DBNull) ? "" : (string)dr["City"];
                                string zip = ((dr["Zip"]) is DBNull) ? "" : (string)dr["Zip"];
                                string county = "";
                                IPhysicalAddress userAddress = new BasicPhysicalAddress(address, city, county, zip);
                                
                                
                                string phoneNumber = ((dr["Phone"]) is DBNull) ? "" : (string)dr["Phone"];

                                user.PhoneNumber = phoneNumber;
                                user.Address = userAddress;

                                // The stored name goes through SetFullName as a single string; how
                                // it is split is left to that method.
                                user.SetFullName(userName);

                                // Either a positive EndDate or the Deleted flag marks the user
                                // deleted. The Deleted cast runs only when EndDate is zero or
                                // less, because || short-circuits. A deleted row with EndDate 0
                                // ends exactly at midnight of 1 January 2000.
                                if ((endDate > 0) || ((bool)dr["Deleted"]))
                                {
                                    // Example: EndDate 86400 gives midnight of 2 January 2000 at
                                    // the offset the machine has today, not the offset in force on
                                    // that date.
                                    user.EndDate = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(endDate);
                                    user.IsDeleted = true;
                                }
                                else
                                {
                                    user.IsDeleted = false;
                                    user.EndDate = DateTimeOffset.MaxValue;
                                }
                                // StartDate is chosen in three steps: a positive stored value
                                // wins; an active user without one starts now; a deleted user
                                // without one starts one day before its EndDate, so StartDate
                                // stays before EndDate.
                                if (startDate > 0)
                                {
                                    user.StartDate = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(startDate);
                                }
                                else if (user.EndDate == DateTimeOffset.MaxValue)
                                {
                                    user.StartDate = DateTimeOffset.Now;
                                }
                                else
                                {
                                    // Example: EndDate 2000-01-02 00:00 with StartDate 0 gives a
                                    // StartDate of 2000-01-01 00:00.
                                    user.StartDate = user.EndDate.AddDays(-1);
                                }
                            }
                            catch (Exception x)
                            {
                                // Cleared so the partly built user is not yielded below.
                                user = null;
                                _logBuilder.AppendLine("Error Reading User Information for UserID = " + userID+": "+x.Message);
                                // A null handler or a false result ends the read; true keeps going
                                // with the next row.
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            // Only rows that converted fully reach the caller.
                            if (null != user)
                            {
                                yield return user;
                            }
                        }
                        dr.Close();
                    }
                }
            }
        }//end EnumerateUsers()

        /// <summary>
        /// Lazily yields one LegacyFobInformation per row of the Keys table, with its AutoTraq
        /// settings attached. The three mapping delegates turn legacy user, supervisor and category
        /// numbers into objects; a null delegate leaves that reference null. Rows that fail are
        /// logged and handed to errorHandler.
        /// </summary>
        public IEnumerable<LegacyFobInformation> EnumerateKeys(
            Func<int, IUser> mapUsers,
            Func<int, IUser> mapSupervisor,
            Func<int, IFobCategory> mapCategories,
            Func<Exception, bool> errorHandler)
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT KeyID, KeyCatID, UserID, SupervisorID, Route, AccessesPerDay, AccessesTotal, ValidDays, StartHour, StopHour, ValidDOW, Changed, LastRefresh, LastChanged, Deleted, KVersion, LowBat FROM Keys";

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        // Both factories are singletons fetched once per read and reused for every
                        // row.
                        LegacyFobFactory fobFactory = LegacyFobFactory.Instance;
                        AutoTraqFobSettingsFactory atFobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

                        while (dr.Read())
                        {
                            
                            LegacyFobInformation fobInfo = null;
                            long fobID = -1;
                            try
                            {
                                // KeyID holds a packed fob identifier; Convert accepts whatever
                                // numeric column type the table uses.
                                fobID = Convert.ToInt64(dr["KeyID"]);
                                // BitConverter lays the 8 bytes out in machine byte order. On a
                                // little-endian machine, KeyID 0x0000000112345678 gives bytes[4]
                                // == 0x01, the low byte of the upper 32 bits, which is then looked
                                // up as the fob type.
                                byte[] fobIDBytes = BitConverter.GetBytes(fobID);
                                int fobIDType = fobIDBytes[4];
                                IFobType fobType = PeldaZo.Fobs.DBO.DefaultFobTypeFactory.Instance.FobTypeFrom(fobIDType);
                                // The full 8-byte array and the resolved type go to the legacy
                                // factory; the cast throws if it returns some other IFobInfo,
                                // which then counts as a failed row.
                                fobInfo = (LegacyFobInformation)fobFactory.FobInfoFromBytes(fobIDBytes, fobType);
                                // Kept so the history readers can later query KeyHistory by the
                                // same number.
                                fobInfo.LegacyFobID = fobID;
                                // A LastRefresh of 0 leaves lastRefresh at DateTimeOffset.MinValue
                                // instead of the year-2000 base.
                                int lastRefreshNum = Convert.ToInt32(dr["LastRefresh"]);
                                DateTimeOffset lastRefresh = DateTimeOffset.MinValue;
                                if (lastRefreshNum != 0)
                                {
                                    lastRefresh = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(Convert.ToDouble(lastRefreshNum));
                                }
                                // LastChanged is raised to LastRefresh when it is smaller, so the
                                // change time never comes before the refresh time. Example:
                                // LastChanged 100 and LastRefresh 500 give 500 seconds past the
                                // base; with both at 0 the result is the base date itself.
                                int lastChangedNum = Math.Max(Convert.ToInt32(dr["LastChanged"]), lastRefreshNum);
                                DateTimeOffset lastChanged = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(Convert.ToDouble(lastChangedNum));

                                IUser user = null;
                                IUser supervisor = null;

                                // The mapped user and supervisor may come back null if the
                                // delegate finds nothing; they are passed on as they are.
                                if (null != mapUsers)
                                {
                                    user = mapUsers(Convert.ToInt32(dr["UserID"]));
                                }
                                if (null != mapSupervisor)
                                {
                                    supervisor = mapSupervisor(Convert.ToInt32(dr["SupervisorID"]));
                                }
                                // TotalAccesses is the default mode; only an AccessesTotal of
                                // exactly 399 switches to VendorsPerDay. The same rule appears in
                                // both history readers.
                                IFobConstraintsMode constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.TotalAccesses;
                                int totalAccesses = Convert.ToInt32(dr["AccessesTotal"]);
                                if (399 == totalAccesses)
                                {
                                    constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.VendorsPerDay;
                                }
                                IFobCategory category = null;
                                if (null != mapCategories)
                                {
                                    category = mapCategories(Convert.ToInt32(dr["KeyCatID"]));
                                }
                        
                                // A new Guid per row means repeated imports give the same fob
                                // different settings IDs. ValidDOW is unboxed as a byte, so that
                                // column must be stored as a byte.
                                IAutoTraqFobSettings settings = atFobSettingsFactory.CreateFobSettings(Guid.NewGuid(),
                                    fobInfo,
                                    lastChanged,
                                    user,
                                    supervisor,
                                    Convert.ToInt32(dr["Route"]),
                                    category,
                                    constraintMode,
                                    Convert.ToInt32(dr["AccessesPerDay"]),
                                    Convert.ToInt32(dr["StartHour"]),
                                    Convert.ToInt32(dr["StopHour"]),
                                    Convert.ToInt32(dr["ValidDays"]),
                                    (byte)dr["ValidDOW"]);

                                // lastRefresh is passed for both times, so a never-refreshed fob
                                // gets DateTimeOffset.MinValue for both.
                                atFobSettingsFactory.MarkFobSettingsApplied(settings, lastRefresh, lastRefresh);
                        
                                fobInfo.FobSettings = settings;

                                // Deleted, firmware version and low-battery state are set last; a
                                // cast failure here still discards the whole row, settings
                                // included.
                                fobInfo.Deleted = (bool)dr["Deleted"];
                                fobInfo.SetFirmwareVersion(Convert.ToInt32(dr["KVersion"]));
                                fobInfo.SetLowBattery(Convert.ToInt32(dr["LowBat"]));

                            }
                            catch (Exception x)
                            {
                                // Cleared so a fob that failed after partial setup is not yielded.
                                fobInfo = null;
                                _logBuilder.AppendLine("Error Reading Fob Information for KeyID = " + fobID+": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            if (null != fobInfo)
                            {
                                yield return fobInfo;
                            }
                        }
                        dr.Close();
                    }
                
                }
            }
        } //end EnumerateKeys()

        /// <summary>
        /// Runs COUNT(*) on its own connection; the result is unboxed straight to int, which
        /// matches the Int32 that Jet returns for COUNT.
        /// </summary>
        public int CountKeys()
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = "SELECT COUNT (*) FROM [Keys]";
                    return (int)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Counts all KeyHistory rows across every fob, the same total that GetAllKeyHistoryRecords
        /// walks through.
        /// </summary>
        public int CountKeyHistory()
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = "SELECT COUNT (*) FROM [KeyHistory]";
                    return (int)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Counts every Locks row, deleted ones included, although EnumerateLocks yields only locks
        /// that are not deleted.
        /// </summary>
        public int CountLocks()
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = "SELECT COUNT (*) FROM [Locks]";
                    return (int)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Lazily yields one LegacyFobCategoryInformation per KeyCategory row. Name and Deleted are
        /// cast directly; only the description may be null. A failed row is logged and passed to
        /// errorHandler, and because keyCategory is assigned only on the last step it stays null
        /// and is not yielded.
        /// </summary>
        public IEnumerable<LegacyFobCategoryInformation> EnumerateKeyCategories(Func<Exception, bool> errorHandler)
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = "SELECT KeyCatID, KeyCatName, CatDescription, Deleted FROM KeyCategory";

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            
                            LegacyFobCategoryInformation keyCategory = null;
                            int keyCategoryID = -1;
                            try
                            {
                                keyCategoryID = Convert.ToInt32(dr["KeyCatID"]);
                                string name = (string)dr["KeyCatName"];
                                // A null description stays null here, unlike the user reader,
                                // which turns null text into empty strings.
                                string description = (dr["CatDescription"] is DBNull) ? null : (string)dr["CatDescription"];
                                bool deleted = (bool)dr["Deleted"];

                                // A deleted category is dated deleted at the read; one that is not
                                // deleted gets MinValue. The flag argument is true only for
                                // category IDs above 4, so IDs 1 to 4 pass false.
                                keyCategory = new LegacyFobCategoryInformation(
                                    keyCategoryID,
                                    name,
                                    description,
                                    deleted ? DateTimeOffset.Now : DateTimeOffset.MinValue, 
                                    keyCategoryID > 4, 
                                    new SimpleTimingInfo(DateTimeOffset.Now, DateTimeOffset.Now));
                            }
                            catch (Exception x)
                            {
                                // keyCategoryID reads -1 in this log line when the ID conversion
                                // itself failed.
                                _logBuilder.AppendLine("Error Reading Key Category Information for KeyCategoryID = " + keyCategoryID +": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            if (null != keyCategory)
                            {
                                yield return keyCategory;
                            }
                        }
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one LegacySupervisorInformation per Supervisors row, turning its boolean
        /// permission columns into a Privilege flag set. mapCategories links the supervisor's key
        /// category; with a null delegate FobCategory is left unset.
        /// </summary>
        public IEnumerable<LegacySupervisorInformation> EnumerateSupervisors(Func<int, IFobCategory> mapCategories, Func<Exception, bool> errorHandler)
        {

            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT [SupervisorID]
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

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            short supervisorID = -1;
                            LegacySupervisorInformation supervisor = null;
                            try
                            {
                                // SupervisorID must be a 16-bit integer column for this unboxing
                                // to succeed; Password is cast too, so a null password also fails
                                // the row.
                                supervisorID = (short)dr["SupervisorID"];
                                string supervisorName = (string)dr["SupervisorName"];
                                string password = (string)dr["Password"];
                                int keyCategoryID = Convert.ToInt32(dr["KeyCatID"]);
                                bool deleted = (bool)dr["Deleted"];

                                // Six checks add flags: add, modify and delete fobs, add users,
                                // modify locks and delete locks. ModifyUser and DelUser both map
                                // to CanAddUsers, so either one grants it. Example: AddKey and
                                // DelLock set give CanAddFobs | CanDeleteLocks.
                                Privilege privileges = Privilege.NONE; 
                                        
                                if ((bool)dr["AddKey"])
                                {
                                        
                                    privileges |= UserPrivileges.CanAddFobs;
                                }
                                if ((bool)dr["ModifyKey"])
                                {
                                        
                                    privileges |= UserPrivileges.CanModifyFobs;
                                }
                                if ((bool)dr["DelKey"])
                                {
                                        
                                    privileges |= UserPrivileges.CanDeleteFobs;
                                }
                                if ((bool)dr["ModifyUser"] || (bool)dr["DelUser"])
                                {
                                        
                                    privileges |= UserPrivileges.CanAddUsers;
                                }
                                if ((bool)dr["ModifyLock"])
                                {
                                        
                                    privileges |= UserPrivileges.CanModifyLocks;
                                }
                                if ((bool)dr["DelLock"])
                                {
                                        
                                    privileges |= UserPrivileges.CanDeleteLocks;
                                }

                                // Supervisors carry no address in this table, so the NONE address
                                // is used.
                                supervisor = new LegacySupervisorInformation(supervisorID);
                                supervisor.Privileges = privileges;
                                supervisor.Address = BasicPhysicalAddress.NONE;
                                supervisor.SetFullName(supervisorName);
                                // StartDate is MinValue for every supervisor, so each one counts
                                // as started from the earliest date.
                                supervisor.StartDate = DateTimeOffset.MinValue;
                                if (null != mapCategories)
                                {
                                    supervisor.FobCategory = mapCategories(keyCategoryID);
                                }
                                // A deleted supervisor is marked as ending at the moment of the
                                // read, because the table has no end date column; EndDate is not
                                // set for supervisors that are not deleted.
                                if (deleted)
                                {
                                    supervisor.EndDate = DateTimeOffset.Now;
                                    supervisor.IsDeleted = true;
                                }
                            }
                            catch (Exception x)
                            {
                                // Cleared so a partly built supervisor is not yielded.
                                supervisor = null;
                                _logBuilder.AppendLine("Error Reading Supervisor Information for SupervisorID = " + supervisorID +": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            if (null != supervisor)
                            {
                                yield return supervisor;
                            }
                        }
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole KeyHistory table at once and groups it by KeyID. Because of the ORDER
        /// BY, each list is newest first. The settings are built with a null fob; each entry
        /// carries only its KeyID. Unlike the iterators, the dictionary is complete when the method
        /// returns.
        /// </summary>
        public Dictionary<long, IList<LegacyHistoricalFobInformation>> GetAllKeyHistoryRecords(
            Func<int, IUser> mapUsers,
            Func<int, IUser> mapSupervisor,
            Func<int, IFobCategory> mapCategories,
            Func<Exception, bool> errorHandler)
        {
            // Keyed by the raw legacy KeyID, the same number EnumerateKeys stores in LegacyFobID.
            Dictionary<long, IList<LegacyHistoricalFobInformation>> allFobHistory = new Dictionary<long, IList<LegacyHistoricalFobInformation>>();
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT [KeyID]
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
                    // Prepare has no parameters to bind here; the query runs once for the whole
                    // table.
                    cmd.Prepare();
                
                    AutoTraqFobSettingsFactory atFobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            LegacyHistoricalFobInformation histFobInfo = null;
                            long fobID = 0;
                            try
                            {
                                fobID = Convert.ToInt64(dr["KeyID"]);

                                IList<LegacyHistoricalFobInformation> histFobInfoList = null;
                                // The list is created and added to the dictionary before the row
                                // is converted, so a KeyID whose rows all fail still appears with
                                // an empty list.
                                if (allFobHistory.ContainsKey(fobID))
                                {
                                    histFobInfoList = allFobHistory[fobID];
                                }
                                else
                                {
                                    histFobInfoList = new List<LegacyHistoricalFobInformation>();
                                    allFobHistory.Add(fobID, histFobInfoList);
                                }
                            
                                // The key stays 0 in the log line if the KeyID conversion fails.
                                histFobInfo = new LegacyHistoricalFobInformation(fobID);
                                // ChangedDate is unboxed through Convert.ToInt32 and counted in
                                // seconds from the year-2000 base, like every other date here.
                                DateTimeOffset changedDate = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(Convert.ToInt32(dr["ChangedDate"]));                                
                                histFobInfo.ChangedDate = changedDate;

                                IUser user = null;
                                IUser supervisor = null;

                                if (null != mapUsers)
                                {
                                    user = mapUsers(Convert.ToInt32(dr["UserID"]));
                                }
                                if (null != mapSupervisor)
                                {
                                    supervisor = mapSupervisor(Convert.ToInt32(dr["SupervisorID"]));
                                }
                                IFobConstraintsMode constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.TotalAccesses;
                                int totalAccesses = Convert.ToInt32(dr["AccessesTotal"]);
                                if (399 == totalAccesses)
                                {
                                    constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.VendorsPerDay;
                                }
                                IFobCategory category = null;
                                if (null != mapCategories)
                                {
                                    category = mapCategories(Convert.ToInt32(dr["KeyCatID"]));
                                }

                                // The fob argument is null, unlike EnumerateKeyHistory, which
                                // passes the fob it was given.
                                IAutoTraqFobSettings settings = atFobSettingsFactory.CreateFobSettings(Guid.NewGuid(), 
                                    null,
                                    changedDate,
                                    user,
                                    supervisor,
                                    Convert.ToInt32(dr["Route"]),
                                    category,
                                    constraintMode,
                                    Convert.ToInt32(dr["AccessesPerDay"]),
                                    Convert.ToInt32(dr["StartHour"]),
                                    Convert.ToInt32(dr["StopHour"]),
                                    Convert.ToInt32(dr["ValidDays"]),
                                    (byte)dr["ValidDOW"]);

                                // The change time stands in for both applied times, since history
                                // rows have no separate refresh time.
                                atFobSettingsFactory.MarkFobSettingsApplied(settings, changedDate, changedDate);

                                histFobInfo.FobSettings = settings;

                                // Deleted only ever moves from false to true; a false column
                                // leaves the property at whatever the constructor set.
                                if ((bool)dr["Deleted"])
                                {
                                    histFobInfo.Deleted = true;
                                }

                                // Rows are added to their KeyID's list only after every field has
                                // converted.
                                if (null != histFobInfo)
                                {
                                    histFobInfoList.Add(histFobInfo);
                                }
                            }
                            catch (Exception x)
                            {
                                // A failed row is left out, but the loop carries on when
                                // errorHandler returns true.
                                _logBuilder.AppendLine("Error Reading Historical Fob Information for KeyID = " + fobID +": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                        }
                        dr.Close();
                    }
                }
            }
            // Returned even if reading stopped early, holding whatever rows were gathered before
            // the stop.
            return allFobHistory;
        }

        /// <summary>
        /// Returns the history of one fob, newest first, as a fully built list. The whole query is
        /// retried on a fresh connection when the provider reports a timeout. Each entry's settings
        /// reference legacyFobInfo, whose LegacyFobID is the query parameter, so the fob must come
        /// from EnumerateKeys or have that ID set.
        /// </summary>
        public IEnumerable<LegacyHistoricalFobInformation> EnumerateKeyHistory(
            LegacyFobInformation legacyFobInfo,
            Func<int, IUser> mapUsers,
            Func<int, IUser> mapSupervisor,
            Func<int, IFobCategory> mapCategories,
            Func<Exception, bool> errorHandler)
        {
            // Set to true only by the timeout branch of the catch; any other result ends the do
            // loop.
            bool doAgain = false;
            // Allows at most 10 retries, so the query runs up to 11 times in all before a timeout
            // is rethrown.
            int retryCount = 0;
            IList<LegacyHistoricalFobInformation> retList = null;

            do
            {
                // Each attempt starts from an empty list, so rows read before a timeout are
                // dropped, not duplicated.
                retList = new List<LegacyHistoricalFobInformation>();
                using (OleDbConnection conn = new OleDbConnection(cString))
                {
                    conn.Open();
                    using (OleDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = @"SELECT [KeyID]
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
                                             WHERE KeyID = @KeyID
                                             ORDER By ChangedDate DESC";
                        // OLE DB command text parameters are matched by position, so this single
                        // BigInt parameter fills the @KeyID placeholder.
                        cmd.Parameters.Add(new OleDbParameter("KeyID", OleDbType.BigInt));
                        cmd.Prepare();
                        // The value is set after Prepare and before the reader runs, which is when
                        // it is bound.
                        cmd.Parameters[0].Value = legacyFobInfo.LegacyFobID;
                
                        AutoTraqFobSettingsFactory atFobSettingsFactory = DefaultAutoTraqFobSettingsFactory.Instance;

                        // Only the reader and its row loop are covered; a failure in conn.Open or
                        // Prepare escapes to the caller without a retry.
                        try
                        {
                            using (OleDbDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    LegacyHistoricalFobInformation histFobInfo = null;
                                    try
                                    {
                                        // Every entry is stamped with the requested fob's ID, not
                                        // the KeyID column of the row.
                                        histFobInfo = new LegacyHistoricalFobInformation(legacyFobInfo.LegacyFobID);
                                        // Example: ChangedDate 3600 becomes 01:00 on 1 January
                                        // 2000 at the current UTC offset.
                                        DateTimeOffset changedOffset = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(Convert.ToInt32(dr["ChangedDate"]));
                                        histFobInfo.ChangedDate = changedOffset;
                                        IUser user = null;
                                        IUser supervisor = null;

                                        if (null != mapUsers)
                                        {
                                            user = mapUsers(Convert.ToInt32(dr["UserID"]));
                                        }
                                        if (null != mapSupervisor)
                                        {
                                            supervisor = mapSupervisor(Convert.ToInt32(dr["SupervisorID"]));
                                        }
                                        IFobConstraintsMode constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.TotalAccesses;
                                        int totalAccesses = Convert.ToInt32(dr["AccessesTotal"]);
                                        if (399 == totalAccesses)
                                        {
                                            constraintMode = PeldaZo.Fobs.DBO.DefaultFobConstraintsModeFactory.Instance.VendorsPerDay;
                                        }
                                        IFobCategory category = null;
                                        if (null != mapCategories)
                                        {
                                            category = mapCategories(Convert.ToInt32(dr["KeyCatID"]));
                                        }

                                        // Unlike GetAllKeyHistoryRecords, the fob itself is passed
                                        // into the settings.
                                        IAutoTraqFobSettings settings = atFobSettingsFactory.CreateFobSettings(Guid.NewGuid(),
                                            legacyFobInfo,
                                            changedOffset,
                                            user,
                                            supervisor,
                                            Convert.ToInt32(dr["Route"]),
                                            category,
                                            constraintMode,
                                            Convert.ToInt32(dr["AccessesPerDay"]),
                                            Convert.ToInt32(dr["StartHour"]),
                                            Convert.ToInt32(dr["StopHour"]),
                                            Convert.ToInt32(dr["ValidDays"]),
                                            (byte)dr["ValidDOW"]);

                                        atFobSettingsFactory.MarkFobSettingsApplied(settings, changedOffset, changedOffset);
                                    
                                        histFobInfo.FobSettings = settings;

                                        // Deleted is a bool column, as in the other readers.
                                        if ((bool)dr["Deleted"])
                                        {
                                            histFobInfo.Deleted = true;
                                        }

                                    }
                                    catch (Exception x)
                                    {
                                        // Cleared so the failed entry is not added to the list
                                        // below.
                                        histFobInfo = null;
                                        _logBuilder.AppendLine("Error Reading Historical Fob Information for KeyID = " + legacyFobInfo.LegacyFobID +": "+x.Message);
                                        // A break here leaves only the row loop; the method then
                                        // returns the rows read so far without retrying.
                                        if (errorHandler == null || !errorHandler(x))
                                        {
                                            break;
                                        }
                                    }
                                    if (null != histFobInfo)
                                    {
                                        retList.Add(histFobInfo);
                                    }
                                }
                                // Reached after a normal end or a handler-driven break; both count
                                // as success, so the do loop stops.
                                dr.Close();
                                doAgain = false;
                            }
                        }
                        catch (OleDbException dbx)
                        {
                            // A timeout is detected only by an OleDbException message starting
                            // with "Timeout"; any other database error, or a timeout after 10
                            // retries, is rethrown to the caller unchanged.
                            if (retryCount < 10 && dbx.Message.StartsWith("Timeout"))
                            {
                                _logBuilder.AppendLine("WARNING: A timeout error occured while reading fob history..");
                                doAgain = true;
                                retryCount++;
                                // Pumps pending Windows Forms messages so a UI thread calling this
                                // stays responsive before the blocking 10-second wait.
                                Application.DoEvents();
                                Thread.Sleep(10000);
                            }
                            else
                            {
                                doAgain = false;
                                throw;
                            }
                        }
                    }
                }
            } while (doAgain);
            // Returned only after an attempt finishes without an exception.
            return retList;
        }

        /// <summary>
        /// Lazily yields one LegacyLockInformation per Locks row that is not deleted. The current
        /// in and out fobs are decoded from RKey and ZKey the same way KeyID is decoded for fobs.
        /// mapUsers is used only for fob-safe locks, whose customer number column holds a number to
        /// map. Deleted rows produce nothing, and failed rows are logged and passed to
        /// errorHandler.
        /// </summary>
        public IEnumerable<LegacyLockInformation> EnumerateLocks(Func<int, IUser> mapUsers, Func<Exception, bool> errorHandler)
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT [LockID]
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

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        // A DateTime with unspecified kind becomes a DateTimeOffset at the local
                        // UTC offset when converted, so dateInService matches the DateTimeOffset
                        // bases used by the other readers.
                        DateTime dtBase = new DateTime(2000, 1, 1, 0, 0, 0);
                        LegacyFobFactory fobFactory = LegacyFobFactory.Instance;

                        while (dr.Read())
                        {
                            int legacyLockId = 0;
                            LegacyLockInformation lockInfo = null;
                            try
                            {
                                // LockID must be a 32-bit integer column for this direct unboxing.
                                legacyLockId = (int)dr["LockID"];
                                string assetNumber = (string)dr["AssetNumber"];
                                // The "no asset" text and an empty customer number are both stored
                                // as null. An empty asset number stays an empty string.
                                if (assetNumber == "no asset") assetNumber = null;
                                string customerNumber = (string)dr["CustomerNumber"];
                                if (customerNumber == "") customerNumber = null;

                                // The inner block scopes temp for the two fob reads.
                                IFobInfo inFobInfo = null;
                                IFobInfo outFobInfo = null;
                                {
                                    long temp;
                                    try
                                    {
                                        // Zero or a negative value means no fob is in, leaving
                                        // inFobInfo null.
                                        temp = Convert.ToInt64(dr["RKey"]); //currently in
                                        if (temp > 0L)
                                        {
                                            // As in EnumerateKeys, byte 4 of the machine-order
                                            // bytes selects the fob type before the factory
                                            // decodes all 8 bytes.
                                            byte[] bytes = BitConverter.GetBytes(temp);
                                            byte b = bytes[4];
                                            IFobType fobType = PeldaZo.Fobs.DBO.DefaultFobTypeFactory.Instance.FobTypeFrom(b);
                                            inFobInfo = fobFactory.FobInfoFromBytes(bytes, fobType);
                                        }
                                        else
                                        {
                                            inFobInfo = null;
                                        }
                                    }
                                    catch (Exception x)
                                    {
                                        // These inner catches do not log. When the handler returns
                                        // true, that fob stays null and the lock is still built;
                                        // otherwise break leaves the outer while loop and ends the
                                        // enumeration.
                                        if (errorHandler == null || !errorHandler(x))
                                        {
                                            break;
                                        }
                                    }
                                    try
                                    {
                                        // Decoded the same way as RKey into outFobInfo.
                                        temp = Convert.ToInt64(dr["ZKey"]); //currently out
                                        if (temp > 0L)
                                        {
                                            byte[] bytes = BitConverter.GetBytes(temp);
                                            byte b = bytes[4];
                                            IFobType fobType = PeldaZo.Fobs.DBO.DefaultFobTypeFactory.Instance.FobTypeFrom(b);
                                            outFobInfo = fobFactory.FobInfoFromBytes(bytes, fobType);
                                        }
                                        else
                                        {
                                            outFobInfo = null;
                                        }
                                    }
                                    catch (Exception x)
                                    {
                                        if (errorHandler == null || !errorHandler(x))
                                        {
                                            break;
                                        }
                                    }
                                }

                                // SalesRoute, ZoneRoute and DateInService go through Convert, so
                                // any numeric column type works; a null value there fails the row.
                                int salesRoute = Convert.ToInt32(dr["SalesRoute"]);
                                int zoneRoute = Convert.ToInt32(dr["ZoneRoute"]);
                                // Text address fields keep null for DBNull here, unlike the user
                                // reader, which substitutes empty strings.
                                string address = (dr["Address"] is DBNull) ? null : (string)dr["Address"];
                                string city = (dr["City"] is DBNull) ? null : (string)dr["City"];
                                string state = (dr["State"] is DBNull) ? null : (string)dr["State"];
                                string loc = (dr["Location"] is DBNull) ? null : (string)dr["Location"];

                                // State fills the address slot that the user reader fills with
                                // county; the zip is always empty because the table has no zip
                                // column.
                                IPhysicalAddress lockAddress = new BasicPhysicalAddress(address, city, state, "");

                                DateTimeOffset dateInService = dtBase.AddSeconds(Convert.ToInt32(dr["DateInService"]));

                                // Deleted is read as a number here: any positive value counts as
                                // deleted.
                                bool deleted = Convert.ToInt32(dr["Deleted"]) > 0;
                                // A deleted lock skips construction entirely, so lockInfo stays
                                // null and nothing is yielded for it.
                                if (!deleted)
                                {
                                    // The legacy integer ID and both fobs go to the lock factory;
                                    // its LockID and factory are what LegacyLockInformation is
                                    // built from.
                                    ILock id = PeldaZo.Locks.DBO.DefaultLockFactory.Instance.CreateLockFromEncodedLockID(legacyLockId, inFobInfo, outFobInfo);
                                    
                                    lockInfo = new LegacyLockInformation(id.LockID, inFobInfo, outFobInfo, null, false, id.GetFactory());
                                    lockInfo.DateInService = dateInService;
                                    IUser user = null;

                                    // For a fob-safe lock, the customer number column is parsed as
                                    // a number and passed to mapUsers. A non-numeric value leaves
                                    // the user null. In both cases the customer number is then
                                    // cleared so it is not stored as one.
                                    if (lockInfo.IsFobSafe)
                                    {
                                        int supervisorID = -1;
                                        // Example: "42" maps user 42; "" was already turned into
                                        // null above, TryParse fails on null, and no user is set.
                                        if (int.TryParse(customerNumber, out supervisorID))
                                        {
                                            user = mapUsers(supervisorID);
                                        }
                                        customerNumber = null;
                                    }
                                    // Locks that are not fob-safe get a null user and keep their
                                    // customer number.
                                    lockInfo.UpdateInformation(assetNumber, customerNumber, user, salesRoute, zoneRoute, loc, lockAddress);

                                }

                            }
                            catch (Exception x)
                            {
                                // Cleared so a lock that failed partway is not yielded.
                                lockInfo = null;
                                _logBuilder.AppendLine("Error Reading Lock Information for Lock ID = " + legacyLockId+": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            if (null != lockInfo)
                            {
                                yield return lockInfo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one IStationInfo per Stations row, built through StationInfoBuilder. The
        /// station ID is the Guid derived from the numeric CradleID, and every station gets the
        /// machine's local time zone.
        /// </summary>
        public IEnumerable<IStationInfo> EnumerateStations(Func<Exception, bool> errorHandler)
        {
            using (OleDbConnection conn = new OleDbConnection(cString))
            {
                conn.Open();
                using (OleDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = @"SELECT [CradleID]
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

                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            IStationInfo stationInfo = null;
                            string cradleLabel = "";
                            try
                            {
                                // Read first so the log line can name the station if a later
                                // column fails; it stays empty if this cast fails.
                                cradleLabel = (string)dr["CradleLabel"];
                                StationInfoBuilder builder = new StationInfoBuilder();
                                // The integer cradle number is wrapped in CradleID, and its Guid
                                // becomes the station ID.
                                CradleID cradleID = new CradleID(Convert.ToInt32(dr["CradleID"]));
                                builder.SetStationID(cradleID.Guid);
                                builder.SetCradleLabel(cradleLabel);
                                builder.SetSoftwareLabel((string)dr["SoftLabel"]);
                                builder.SetMachineID((string)dr["MachineID"]);
                                builder.SetStationName((string)dr["StationName"]);
                                // A DisableDate of 0 still yields a date, midnight of 1 January
                                // 2000 at the current UTC offset, not an empty value.
                                DateTimeOffset disableDate = (new DateTimeOffset(2000, 1, 1, 0, 0, 0, DateTimeOffset.Now.Offset)).AddSeconds(Convert.ToInt32(dr["DisableDate"]));
                                builder.SetDisableDate(disableDate);
                                // Unattended and AutoPrint are numeric flags: any nonzero value
                                // means true.
                                builder.SetExecuteUnattended(Convert.ToInt32(dr["Unattended"]) != 0);
                                builder.SetAutoPrint(Convert.ToInt32(dr["AutoPrint"]) != 0);
                                // The local zone of the machine running the import is used, not a
                                // value from the table.
                                builder.SetTimezone(TimeZoneInfo.Local);
                                // Build runs last, so stationInfo is non-null only when every
                                // column converted.
                                stationInfo = builder.Build();
                            }
                            catch (Exception x)
                            {
                                // stationInfo is still null here, so the failed row is not
                                // yielded.
                                _logBuilder.AppendLine("Error Reading Station Information for CradleLabel = " + cradleLabel+": "+x.Message);
                                if (errorHandler == null || !errorHandler(x))
                                {
                                    break;
                                }
                            }
                            if (null != stationInfo)
                            {
                                yield return stationInfo;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
