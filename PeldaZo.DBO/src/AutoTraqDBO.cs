using System;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Users;

namespace PeldaZo.AutoTraq.DBO
{
	public interface IFobCategory
	{
		IComparable CategoryID { get; }
		string CategoryName { get; }
		bool Deleted { get; }
	}

	public class FobCategoryFactory
	{
		public static FobCategoryFactory Instance { get; } = new FobCategoryFactory();

		protected FobCategoryFactory()
		{
		}
	}

	/// <summary>
	/// When an object was made and when it was last changed.
	/// </summary>
	public class SimpleTimingInfo
	{
		public SimpleTimingInfo(DateTimeOffset dateCreated, DateTimeOffset dateModified)
		{
			DateCreated = dateCreated;
			DateModified = dateModified;
		}

		public DateTimeOffset DateCreated { get; private set; }
		public DateTimeOffset DateModified { get; private set; }
	}

	/// <summary>
	/// An AutoTraq lock's details beyond its ID and keys.
	/// </summary>
	public interface IAutoTraqLockInformation
	{
		IFobInfo RouteFob { get; }
		IFobInfo ZoneFob { get; }
		string AssetTag { get; }
		string CustomerTag { get; }
		IUser AssignedUser { get; }
		string LocationName { get; }
		IPhysicalAddress LocationAddress { get; }
		DateTimeOffset DateInService { get; }
		DateTimeOffset EndDate { get; }
		int SalesRouteNumber { get; }
		int ZoneRouteNumber { get; }
		bool IsInfoSourceTrusted { get; }
		string InfoSource { get; }
		IUser AuthorizedBy { get; }
	}

	/// <summary>
	/// What a supervisor may do. Init gives each privilege a flag of its own; until then each is
	/// NONE.
	/// </summary>
	public static class UserPrivileges
	{
		public static Privilege CanAddFobs { get; private set; }
		public static Privilege CanModifyFobs { get; private set; }
		public static Privilege CanDeleteFobs { get; private set; }
		public static Privilege CanAddUsers { get; private set; }
		public static Privilege CanModifyLocks { get; private set; }
		public static Privilege CanDeleteLocks { get; private set; }

		public static void Init()
		{
			CanAddFobs = (Privilege)(1 << 0);
			CanModifyFobs = (Privilege)(1 << 1);
			CanDeleteFobs = (Privilege)(1 << 2);
			CanAddUsers = (Privilege)(1 << 3);
			CanModifyLocks = (Privilege)(1 << 4);
			CanDeleteLocks = (Privilege)(1 << 5);
		}
	}
}
