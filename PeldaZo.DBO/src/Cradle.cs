/*
 * StationInfoBuilder fills one private StationInfo through its setters, and Build hands out a
 * memberwise copy. Because of the copy, a built station does not change when the builder is set
 * again, and one builder can build several stations. The copy is shallow, so the TimeZoneInfo
 * reference is shared between them. CradleID derives a Guid from nothing but a cradle number.
 */
using System;

namespace PeldaZo.Cradle
{
	/// <summary>
	/// A station: a machine with a key cradle.
	/// </summary>
	public interface IStationInfo
	{
		Guid StationID { get; }
		string CradleLabel { get; }
		string SoftwareLabel { get; }
		string MachineID { get; }
		string StationName { get; }
		DateTimeOffset DisableDate { get; }
		bool ExecuteUnattended { get; }
		bool AutoPrint { get; }
		TimeZoneInfo Timezone { get; }
	}

	/// <summary>
	/// Collects a station's values, then builds it.
	/// </summary>
	public class StationInfoBuilder
	{
		/// <summary>
		/// Fields never set keep their defaults: Guid.Empty, null strings and timezone, default
		/// DateTimeOffset, false.
		/// </summary>
		private readonly StationInfo _station = new StationInfo();

		public void SetStationID(Guid stationID) { _station.StationID = stationID; }
		public void SetCradleLabel(string cradleLabel) { _station.CradleLabel = cradleLabel; }
		public void SetSoftwareLabel(string softwareLabel) { _station.SoftwareLabel = softwareLabel; }
		public void SetMachineID(string machineID) { _station.MachineID = machineID; }
		public void SetStationName(string stationName) { _station.StationName = stationName; }
		public void SetDisableDate(DateTimeOffset disableDate) { _station.DisableDate = disableDate; }
		public void SetExecuteUnattended(bool executeUnattended) { _station.ExecuteUnattended = executeUnattended; }
		public void SetAutoPrint(bool autoPrint) { _station.AutoPrint = autoPrint; }
		public void SetTimezone(TimeZoneInfo timezone) { _station.Timezone = timezone; }

		public IStationInfo Build()
		{
			return (StationInfo)_station.MemberwiseCopy();
		}

		private class StationInfo : IStationInfo
		{
			public Guid StationID { get; set; }
			public string CradleLabel { get; set; }
			public string SoftwareLabel { get; set; }
			public string MachineID { get; set; }
			public string StationName { get; set; }
			public DateTimeOffset DisableDate { get; set; }
			public bool ExecuteUnattended { get; set; }
			public bool AutoPrint { get; set; }
			public TimeZoneInfo Timezone { get; set; }

			public object MemberwiseCopy()
			{
				return MemberwiseClone();
			}

			public override string ToString()
			{
				// Timezone?.Id prints an empty value rather than throwing when no timezone was
				// set.
				return string.Format("Station {0} \"{1}\" ({2}, software {3}, machine {4}), disabled {5:yyyy-MM-dd}, unattended {6}, auto print {7}, {8}",
					StationID, StationName, CradleLabel, SoftwareLabel, MachineID, DisableDate, ExecuteUnattended, AutoPrint, Timezone?.Id);
			}
		}
	}

	/// <summary>
	/// A cradle's number and the station Guid it always maps to.
	/// </summary>
	public class CradleID
	{
		public CradleID(int cradleNumber)
		{
			// Only the first Guid field carries the number. Cradle 5 gives
			// 00000005-0000-0000-0000-000000000000, so the same number always yields the same
			// Guid.
			Guid = new Guid(cradleNumber, 0, 0, new byte[8]);
		}

		public Guid Guid { get; private set; }
	}
}
