/*
 * Records one set of key constraints over time. CreateFobSettings builds a record whose applied
 * and confirmed dates are DateTimeOffset.MinValue, and MarkFobSettingsApplied later sets those two
 * dates in place. The concrete class is private to the factory, so code outside it sees a record
 * only through the read-only interface. MarkFobSettingsApplied casts its argument back to that
 * class and throws InvalidCastException for any IAutoTraqFobSettings made elsewhere.
 * DefaultAutoTraqFobSettingsFactory supplies the shared instance, and its protected constructor
 * leaves further instances to subclasses.
 */
using System;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Users;

namespace PeldaZo.AutoTraq.DBO
{
	/// <summary>
	/// The constraints given to a key at one time, and when the key took them.
	/// </summary>
	public interface IAutoTraqFobSettings
	{
		Guid SettingsID { get; }
		IFobInfo Fob { get; }
		DateTimeOffset DateWhenChanged { get; }
		IUser User { get; }
		IUser Supervisor { get; }
		int Route { get; }
		IFobCategory Category { get; }
		IFobConstraintsMode ConstraintsMode { get; }
		int AccessesPerDay { get; }
		int StartHour { get; }
		int StopHour { get; }
		int ValidDays { get; }
		byte ValidDOW { get; }
		DateTimeOffset DateWhenLastApplied { get; }
		DateTimeOffset DateWhenConfirmed { get; }
	}

	public class AutoTraqFobSettingsFactory
	{
		public virtual IAutoTraqFobSettings CreateFobSettings(Guid settingsID, IFobInfo fob, DateTimeOffset dateWhenChanged,
			IUser user, IUser supervisor, int route, IFobCategory category, IFobConstraintsMode constraintsMode,
			int accessesPerDay, int startHour, int stopHour, int validDays, byte validDOW)
		{
			// MinValue marks settings that are not yet applied or confirmed; ToString prints it as
			// 0001-01-01 00:00.
			return new AutoTraqFobSettings
			{
				SettingsID = settingsID,
				Fob = fob,
				DateWhenChanged = dateWhenChanged,
				User = user,
				Supervisor = supervisor,
				Route = route,
				Category = category,
				ConstraintsMode = constraintsMode,
				AccessesPerDay = accessesPerDay,
				StartHour = startHour,
				StopHour = stopHour,
				ValidDays = validDays,
				ValidDOW = validDOW,
				DateWhenLastApplied = DateTimeOffset.MinValue,
				DateWhenConfirmed = DateTimeOffset.MinValue
			};
		}

		/// <summary>
		/// Records when the key took the settings and when that was confirmed.
		/// </summary>
		public virtual void MarkFobSettingsApplied(IAutoTraqFobSettings settings, DateTimeOffset dateWhenApplied, DateTimeOffset dateWhenConfirmed)
		{
			AutoTraqFobSettings atSettings = (AutoTraqFobSettings)settings;
			atSettings.DateWhenLastApplied = dateWhenApplied;
			atSettings.DateWhenConfirmed = dateWhenConfirmed;
		}

		private class AutoTraqFobSettings : IAutoTraqFobSettings
		{
			public Guid SettingsID { get; set; }
			public IFobInfo Fob { get; set; }
			public DateTimeOffset DateWhenChanged { get; set; }
			public IUser User { get; set; }
			public IUser Supervisor { get; set; }
			public int Route { get; set; }
			public IFobCategory Category { get; set; }
			public IFobConstraintsMode ConstraintsMode { get; set; }
			public int AccessesPerDay { get; set; }
			public int StartHour { get; set; }
			public int StopHour { get; set; }
			public int ValidDays { get; set; }
			public byte ValidDOW { get; set; }
			public DateTimeOffset DateWhenLastApplied { get; set; }
			public DateTimeOffset DateWhenConfirmed { get; set; }

			public override string ToString()
			{
				// DOW prints as two hex digits, so 127 shows as 0x7F; DateWhenConfirmed is not
				// printed.
				return string.Format("route {0}, category {1}, user {2}, supervisor {3}, {4}, {5}/day, hours {6}-{7}, {8} days, DOW 0x{9:X2}, changed {10:yyyy-MM-dd HH:mm}, applied {11:yyyy-MM-dd HH:mm}",
					Route, Category, User, Supervisor, ConstraintsMode, AccessesPerDay, StartHour, StopHour, ValidDays, ValidDOW, DateWhenChanged, DateWhenLastApplied);
			}
		}
	}

	public class DefaultAutoTraqFobSettingsFactory : AutoTraqFobSettingsFactory
	{
		/// <summary>
		/// Typed as the base factory, so callers depend only on its virtual methods.
		/// </summary>
		public static AutoTraqFobSettingsFactory Instance { get; } = new DefaultAutoTraqFobSettingsFactory();

		protected DefaultAutoTraqFobSettingsFactory()
		{
		}
	}
}
