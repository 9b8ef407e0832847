/*
 * An AutoTraq fob as read from legacy data, carrying its old record ID, a deleted flag and its fob
 * settings, with methods that write the inherited firmware version and low-battery count.
 * Instances are built by LegacyFobFactory through the protected internal constructor.
 */
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Fobs;
using PeldaZo.Fobs.DBO;

namespace PeldaZo.AutoTraq.Import.DBO 
{
	public class LegacyFobInformation : AutoTraqFob
	{
		#region Implementation
		private IAutoTraqFobSettings _settings = null;
		#endregion
		#region Initialization
		protected internal LegacyFobInformation(IDistributor distributor, IFobType fobType, int keyCode, int fobIndex, FobFactory factory)
			: base(distributor, fobType, keyCode, fobIndex, factory)
		{
		}
		#endregion
		#region Properties
		public long LegacyFobID { get; set; }
		public bool Deleted { get ; set ; }
		public IAutoTraqFobSettings FobSettings
		{
			get { return _settings; }
			set
			{
				// Assigning settings also copies their DateWhenLastApplied into
				// LastUploadedConstraintsTime; assigning null clears only the settings and leaves
				// that time as it was.
				if (value != null)
				{
					_settings = value;
					LastUploadedConstraintsTime = _settings.DateWhenLastApplied;
				}
				else
				{
					_settings = null;
				}
			}
		}
		#endregion
		#region Methods
		public void SetFirmwareVersion(int version)
		{
			FirmwareVersion = version;
		}
		public void SetLowBattery(int value)
		{
			LowBatteryCount = value;
		}
		#endregion
	}
}
