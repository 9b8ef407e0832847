/*
 * Represents a lock imported from legacy data, extending the base Lock with asset and customer
 * tags, location, route numbers, service dates and information-source fields. Either constructor
 * builds the base lock from an ID or from raw bytes. It fills in any missing route or zone fob
 * from an existing AutoTraq lock record, copies that record's remaining fields, and then applies
 * the deleted flag. After that, the internal UpdateInformation overloads overwrite fields and
 * report whether anything differed, writing the backing fields directly instead of going through
 * the property setters.
 */
using System;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Locks;
using PeldaZo.DBO.Users;
using PeldaZo.Locks.DBO;

namespace PeldaZo.AutoTraq.Import.DBO
{
	[System.Diagnostics.DebuggerDisplay("{LockID};")]
	public class LegacyLockInformation : Lock, IAutoTraqLockInformation
	{
		#region Implementation
		/// <summary>
		/// The backing fields start empty or NONE rather than null, so a lock built without a
		/// source record still has usable values.
		/// </summary>
		int _salesRouteNumber;
		int _zoneRouteNumber;
		string _assetTag = string.Empty;
		string _customerTag = string.Empty;
		string _locationName = string.Empty;
		IPhysicalAddress _locationAddress = BasicPhysicalAddress.NONE;
		#endregion
		#region Initialization
		/// <summary>
		/// How the fob fallback works: a null routeFob with a non-null atLockInfo passes
		/// atLockInfo.RouteFob to the base. A non-null routeFob is used as given. When atLockInfo
		/// is null, a null fob is passed through unchanged. The zone fob follows the same rule.
		/// </summary>
		protected internal LegacyLockInformation(int lockID, IFobInfo routeFob, IFobInfo zoneFob, IAutoTraqLockInformation atLockInfo, bool isDeleted, LockFactory factory)
			: base(lockID,
				  ((ReferenceEquals(routeFob, null) && (atLockInfo != null)) ? atLockInfo.RouteFob : routeFob),
				  ((ReferenceEquals(zoneFob, null) && (atLockInfo != null)) ? atLockInfo.ZoneFob : zoneFob),
				  factory)
		{
			LoadPropertiesFromATLockInfo(atLockInfo);
			Deleted = isDeleted;
		}
		/// <summary>
		/// Uses the same fob fallback and field copying as the ID constructor, but the base lock is
		/// built from a byte array.
		/// </summary>
		protected internal LegacyLockInformation(byte[] lockBytes, IFobInfo routeFob, IFobInfo zoneFob, IAutoTraqLockInformation atLockInfo, bool isDeleted, LockFactory factory)
			: base(lockBytes,
				  ((ReferenceEquals(routeFob, null) && (atLockInfo != null)) ? atLockInfo.RouteFob : routeFob),
				  ((ReferenceEquals(zoneFob, null) && (atLockInfo != null)) ? atLockInfo.ZoneFob : zoneFob),
				  factory)
		{
			LoadPropertiesFromATLockInfo(atLockInfo);
			Deleted = isDeleted;
		}
		private void LoadPropertiesFromATLockInfo(IAutoTraqLockInformation sourceLockInfo)
		{
			// A null source leaves every field at its default. The property setters are used here,
			// so a null LocationAddress from the source is stored as NONE.
			if (sourceLockInfo != null)
			{
				AssetTag = sourceLockInfo.AssetTag;
				CustomerTag = sourceLockInfo.CustomerTag;
				AssignedUser = sourceLockInfo.AssignedUser;
				LocationName = sourceLockInfo.LocationName;
				LocationAddress = sourceLockInfo.LocationAddress;
				DateInService = sourceLockInfo.DateInService;
				EndDate = sourceLockInfo.EndDate;
				SalesRouteNumber = sourceLockInfo.SalesRouteNumber;
				ZoneRouteNumber = sourceLockInfo.ZoneRouteNumber;
				IsInfoSourceTrusted = sourceLockInfo.IsInfoSourceTrusted;
				InfoSource = sourceLockInfo.InfoSource;
				AuthorizedBy = sourceLockInfo.AuthorizedBy;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Null is stored as given; of these properties, only LocationAddress turns null into a
		/// placeholder.
		/// </summary>
		public string AssetTag
		{
			get { return _assetTag; }
			set
			{
				if (_assetTag != value)
				{
					_assetTag = value;
				}
			}
		}
		public string CustomerTag
		{
			get { return _customerTag; }
			set
			{
				if (_customerTag != value)
				{
					_customerTag = value;
				}
			}
		}
		public string LocationName
		{
			get { return _locationName; }
			set
			{
				if (_locationName != value)
				{
					_locationName = value;
				}
			}
		}
		public IPhysicalAddress LocationAddress
		{
			get { return _locationAddress; }
			set
			{
				// Null and NONE are both stored as BasicPhysicalAddress.NONE, and
				// UpdateInformation applies the same replacement, so the getter never returns
				// null.
				if ((value == null) || (value == BasicPhysicalAddress.NONE))
				{
					if (_locationAddress != BasicPhysicalAddress.NONE)
					{
						_locationAddress = BasicPhysicalAddress.NONE;
					}
				}
				else if (_locationAddress != value)
				{
					_locationAddress = value;
				}
			}
		}
		public DateTimeOffset DateInService { get; internal set; }
		public DateTimeOffset EndDate { get; internal set; }
		public int SalesRouteNumber
		{
			get { return _salesRouteNumber; }
			set
			{
				if (_salesRouteNumber != value)
				{
					_salesRouteNumber = value;
				}
			}
		}
		public int ZoneRouteNumber
		{
			get { return _zoneRouteNumber; }
			set
			{
				if (_zoneRouteNumber != value)
				{
					_zoneRouteNumber = value;
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// The route fob is compared by reference and the zone fob with Equals; either zone fob may
		/// be null.
		/// </summary>
		internal void UpdateInformation(IFobInfo routeFob, IFobInfo zoneFob)
		{
			// SetFobs runs only when a fob actually differs, and this overload reports no result.
			if ((RouteFob != routeFob) || (!Equals(ZoneFob, zoneFob)))
			{
				SetFobs(routeFob, zoneFob);
			}
		}
		/// <summary>
		/// Returns true when at least one argument differed from the stored value. Each differing
		/// field is overwritten on its own, so a partial change still applies. The fobs are left
		/// untouched.
		/// </summary>
		internal bool UpdateInformation(string assetTag, string customerTag, IUser assignedUser, int salesNumber, int zoneNumber, string locationName, IPhysicalAddress address)
		{
			bool changed = false;

			if (_assetTag != assetTag)
			{
				changed = true;
				_assetTag = assetTag;
			}
			if (_customerTag != customerTag)
			{
				changed = true;
				_customerTag = customerTag;
			}
			if (AssignedUser != assignedUser)
			{
				changed = true;
				AssignedUser = assignedUser;
			}
			if (_salesRouteNumber != salesNumber)
			{
				changed = true;
				_salesRouteNumber = salesNumber;
			}
			if (_zoneRouteNumber != zoneNumber)
			{
				changed = true;
				_zoneRouteNumber = zoneNumber;
			}
			if (_locationName != locationName)
			{
				changed = true;
				_locationName = locationName;
			}
			// The comparison uses the raw argument, while a null argument is stored as NONE.
			if (_locationAddress != address)
			{
				changed = true;
				_locationAddress = address ?? BasicPhysicalAddress.NONE;
			}


			return changed;
		}
		/// <summary>
		/// Works like the overload without fobs but also replaces the fobs. Here the zone fob is
		/// compared with != rather than the Equals used by the two-argument overload.
		/// </summary>
		internal bool UpdateInformation(IFobInfo routeFob, IFobInfo zoneFob, string assetTag, string customerTag, IUser assignedUser,
			int salesNumber, int zoneNumber, string locationName, IPhysicalAddress address)
		{
			bool changed = false;

			if ((RouteFob != routeFob) || (ZoneFob != zoneFob))
			{
				changed = true;
				SetFobs(routeFob, zoneFob);
			}
			if (_assetTag != assetTag)
			{
				changed = true;
				_assetTag = assetTag;
			}
			if (_customerTag != customerTag)
			{
				changed = true;
				_customerTag = customerTag;
			}
			if (AssignedUser != assignedUser)
			{
				changed = true;
				AssignedUser = assignedUser;
			}
			if (_salesRouteNumber != salesNumber)
			{
				changed = true;
				_salesRouteNumber = salesNumber;
			}
			if (_zoneRouteNumber != zoneNumber)
			{
				changed = true;
				_zoneRouteNumber = zoneNumber;
			}
			if (_locationName != locationName)
			{
				changed = true;
				_locationName = locationName;
			}
			if (_locationAddress != address)
			{
				changed = true;
				_locationAddress = address ?? BasicPhysicalAddress.NONE;
			}


			return changed;
		}
		#endregion
		#region IInformationSourcedObject
		/// <summary>
		/// The constructors set this after the source record is copied, so the isDeleted argument
		/// decides its value.
		/// </summary>
		public bool Deleted { get ; set ; }
		public string InfoSource { get ; set ; }
		public bool IsInfoSourceTrusted { get ; set ; }
		#endregion
		#region IDatabaseLogInfo
		/// <summary>
		/// The setters are private: AssignedUser is changed only by the source-record copy and
		/// UpdateInformation, and AuthorizedBy is set only from the source record.
		/// </summary>
		public IUser AssignedUser { get; private set; }
		public IUser AuthorizedBy { get; private set; }
		#endregion //IDatabaseLogInfo
	}
}
