using System;
using PeldaZo.DBO.Fobs;
using PeldaZo.Fobs.DBO;

namespace PeldaZo.AutoTraq.DBO
{
	/// <summary>
	/// An AutoTraq key with what the key last reported: firmware, low-battery count and when its
	/// constraints were last uploaded.
	/// </summary>
	public class AutoTraqFob : FobInfo
	{
		public AutoTraqFob(IDistributor distributor, IFobType fobType, int keyCode, int fobIndex, FobFactory factory)
			: base(distributor, fobType, keyCode, fobIndex, factory)
		{
		}

		public int FirmwareVersion { get; protected set; }
		public int LowBatteryCount { get; protected set; }
		public DateTimeOffset LastUploadedConstraintsTime { get; protected set; }
	}
}
