/*
 * A snapshot of one legacy fob's deleted flag and settings as of ChangedDate, keyed by the legacy
 * fob ID.
 */
using System;
using PeldaZo.AutoTraq.DBO;

namespace PeldaZo.AutoTraq.Import.DBO 
{
	public class LegacyHistoricalFobInformation
	{
		protected internal LegacyHistoricalFobInformation(long legacyFobID)
		{
			LegacyFobID = legacyFobID;
		}

		public long LegacyFobID { get; set; }
		public DateTimeOffset ChangedDate { get; set; }
		public bool Deleted { get; set; }
		public IAutoTraqFobSettings FobSettings { get; set; }
	}
}
