/*
 * Opens a legacy source database, either an Access file or a SQL Server database chosen by the
 * first argument, and prints what it holds. Categories, supervisors and users are read first into
 * dictionaries keyed by their legacy IDs. Lookups over these dictionaries are then passed to the
 * enumerations of keys, key history and locks. Each enumeration gets an error handler that answers
 * true for every exception. The StringBuilder handed to the source is printed at the end. The exit
 * code is 0 on success, 1 when the SQL connection check fails and 2 for wrong arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.AutoTraq.Import.DBO;
using PeldaZo.DBO.Users;

namespace PeldaZo.Examples
{
    /// <summary>
    /// Reads a legacy AutoTraq 2 database and prints what it holds:
    ///   ImportExample access FILE [PASSWORD]
    ///   ImportExample sql SERVER DATABASE USER PASSWORD
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            StringBuilder log = new StringBuilder();
            IAutoTraqImportSourceDB source;
            // The Access form needs at least two arguments; a third is the password, else an empty
            // string is used, and any further arguments are ignored. The SQL form needs exactly
            // five.
            if (args.Length >= 2 && args[0] == "access")
            {
                source = new AutoTraq2AccessDB(new SourceConnectionInfo { Path = args[1], Password = args.Length > 2 ? args[2] : "" }, log);
            }
            else if (args.Length == 5 && args[0] == "sql")
            {
                var connInfo = new SourceConnectionInfo { Path = args[1], Database = args[2], Username = args[3], Password = args[4] };
                // This list is only printed, and a null result is shown as "(could not connect)";
                // only the check below ends the run.
                var databases = AutoTraqSQLDB.AttemptGetDatabaseNames(connInfo);
                Console.WriteLine("Databases on {0}: {1}", args[1], databases == null ? "(could not connect)" : string.Join(", ", databases));
                if (!AutoTraqSQLDB.AttemptCheckDatabaseConnection(connInfo))
                {
                    Console.Error.WriteLine("Cannot connect to database {0} on {1}.", args[2], args[1]);
                    return 1;
                }
                source = new AutoTraqSQLDB(connInfo, log);
            }
            else
            {
                Console.Error.WriteLine("usage: ImportExample access FILE [PASSWORD]");
                Console.Error.WriteLine("       ImportExample sql SERVER DATABASE USER PASSWORD");
                return 2;
            }

            // Init runs before any read from the source.
            UserPrivileges.Init();
            Func<Exception, bool> skipBadRows = x => true;

            // Categories, supervisors and users first: the keys, their history and the locks name
            // them by their legacy IDs.
            var categories = new Dictionary<int, IFobCategory>();
            foreach (var category in source.EnumerateKeyCategories(skipBadRows))
            {
                // A repeated ID overwrites the earlier entry, so the last row with that ID wins.
                categories[(int)category.CategoryID] = category;
                Console.WriteLine("Category {0}: {1}, user added {2}, deleted {3}", category, category.Description, category.UserAdded, category.Deleted);
            }
            // An unknown ID maps to null instead of throwing.
            Func<int, IFobCategory> mapCategories = id => categories.TryGetValue(id, out var c) ? c : null;

            var supervisors = new Dictionary<int, IUser>();
            // Supervisors are resolved through the category map, so categories must be read first.
            foreach (var supervisor in source.EnumerateSupervisors(mapCategories, skipBadRows))
            {
                supervisors[(int)supervisor.UserID] = supervisor;
                Console.WriteLine("Supervisor {0}: category {1}, privileges {2}, deleted {3}", supervisor, supervisor.FobCategory, supervisor.Privileges, supervisor.IsDeleted);
            }
            Func<int, IUser> mapSupervisors = id => supervisors.TryGetValue(id, out var s) ? s : null;

            var users = new Dictionary<int, IUser>();
            foreach (var user in source.EnumerateUsers(skipBadRows))
            {
                users[(int)user.UserID] = user;
                Console.WriteLine("User {0}: {1}, {2}, from {3:yyyy-MM-dd} to {4:yyyy-MM-dd}, deleted {5}", user, user.Address, user.PhoneNumber, user.StartDate, user.EndDate, user.IsDeleted);
            }
            Func<int, IUser> mapUsers = id => users.TryGetValue(id, out var u) ? u : null;

            // Keys use all three maps, so they come after categories, supervisors and users.
            foreach (var key in source.EnumerateKeys(mapUsers, mapSupervisors, mapCategories, skipBadRows))
            {
                Console.WriteLine("Key {0} ({1}): firmware {2}, low battery {3}, deleted {4}", key.LegacyFobID, key, key.FirmwareVersion, key.LowBatteryCount, key.Deleted);
                Console.WriteLine("    settings: {0}", key.FobSettings);
                foreach (var history in source.EnumerateKeyHistory(key, mapUsers, mapSupervisors, mapCategories, skipBadRows))
                {
                    Console.WriteLine("    history {0:yyyy-MM-dd HH:mm}: {1}, deleted {2}", history.ChangedDate, history.FobSettings, history.Deleted);
                }
            }
            // The history is read a second time here as a whole, grouped by key, and the count is
            // printed for each key.
            foreach (var keyHistory in source.GetAllKeyHistoryRecords(mapUsers, mapSupervisors, mapCategories, skipBadRows))
            {
                Console.WriteLine("History of key {0}: {1} records", keyHistory.Key, keyHistory.Value.Count);
            }

            foreach (var lockInfo in source.EnumerateLocks(mapSupervisors, skipBadRows))
            {
                // The (object) cast lets ?? join an IUser with the string "none".
                Console.WriteLine("{0}: asset {1}, customer {2}, supervisor {3}, routes {4}/{5}, {6} at {7}, in service {8:yyyy-MM-dd}",
                    lockInfo, lockInfo.AssetTag ?? "none", lockInfo.CustomerTag ?? "none", (object)lockInfo.AssignedUser ?? "none",
                    lockInfo.SalesRouteNumber, lockInfo.ZoneRouteNumber, lockInfo.LocationName, lockInfo.LocationAddress, lockInfo.DateInService);
            }

            foreach (var station in source.EnumerateStations(skipBadRows))
            {
                Console.WriteLine(station);
            }

            // The counts come from separate calls, not from the enumerations above.
            Console.WriteLine("Keys: {0}, key history records: {1}, locks: {2}", source.CountKeys(), source.CountKeyHistory(), source.CountLocks());
            Console.WriteLine("Log:");
            Console.Write(log);
            return 0;
        }
    }
}
