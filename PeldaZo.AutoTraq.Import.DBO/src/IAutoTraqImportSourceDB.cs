/*
 * Each enumeration takes an error callback, and those that carry people or categories also take
 * functions that turn legacy integer IDs into the IUser and IFobCategory objects already brought
 * over. Users, supervisors and categories therefore have to be read and mapped before keys, key
 * history and locks. Supervisors themselves need the category mapping.
 */
using System;
using System.Collections.Generic;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.Cradle;
using PeldaZo.DBO.Users;

namespace PeldaZo.AutoTraq.Import.DBO
{
	/// <summary>
	/// A legacy AutoTraq 2 database to import from, whatever holds it.
	/// </summary>
	public interface IAutoTraqImportSourceDB
	{
		IEnumerable<LegacyUserInformation> EnumerateUsers(Func<Exception, bool> errorHandler);
		IEnumerable<LegacyFobInformation> EnumerateKeys(Func<int, IUser> mapUsers, Func<int, IUser> mapSupervisor, Func<int, IFobCategory> mapCategories, Func<Exception, bool> errorHandler);
		int CountKeys();
		int CountKeyHistory();
		int CountLocks();
		IEnumerable<LegacyFobCategoryInformation> EnumerateKeyCategories(Func<Exception, bool> errorHandler);
		IEnumerable<LegacySupervisorInformation> EnumerateSupervisors(Func<int, IFobCategory> mapCategories, Func<Exception, bool> errorHandler);
		/// <summary>
		/// Returns all key history in one call, grouped under a long key, where EnumerateKeyHistory
		/// reads the history of a single key.
		/// </summary>
		Dictionary<long, IList<LegacyHistoricalFobInformation>> GetAllKeyHistoryRecords(Func<int, IUser> mapUsers, Func<int, IUser> mapSupervisor, Func<int, IFobCategory> mapCategories, Func<Exception, bool> errorHandler);
		IEnumerable<LegacyHistoricalFobInformation> EnumerateKeyHistory(LegacyFobInformation legacyFobInfo, Func<int, IUser> mapUsers, Func<int, IUser> mapSupervisor, Func<int, IFobCategory> mapCategories, Func<Exception, bool> errorHandler);
		IEnumerable<LegacyLockInformation> EnumerateLocks(Func<int, IUser> mapUsers, Func<Exception, bool> errorHandler);
		IEnumerable<IStationInfo> EnumerateStations(Func<Exception, bool> errorHandler);
	}
}
