/*
 * Extends the default fob factory so that route and zone fobs are built as LegacyFobInformation,
 * while every other fob type is built by the base factory. One shared instance is created when the
 * class is first used and is reached through Instance.
 */
using PeldaZo.DBO.Fobs;
using PeldaZo.Fobs.DBO;

namespace PeldaZo.AutoTraq.Import.DBO 
{
	public class LegacyFobFactory : DefaultFobFactory
	{
		#region Initialization
		protected LegacyFobFactory()
		{
		}
		#endregion
		#region Properties
		public static LegacyFobFactory Instance => _instance;
		#endregion
		#region Implementation
		static private LegacyFobFactory _instance = new LegacyFobFactory();
		#endregion
		#region Methods
		public override IFobInfo CreateFobInfo(IDistributor distributor, IFobType fobtype, int keycode, int keyindex)
		{
			// A CompareTo result of zero is the match test against each of the two AutoTraq types.
			if (fobtype.CompareTo(FobTypeFactory.AutoTraqRoute) == 0 ||
				fobtype.CompareTo(FobTypeFactory.AutoTraqZone) == 0)
			{
				GenerateUniqueKey(distributor, fobtype, keycode, keyindex);
				return new LegacyFobInformation(distributor, fobtype, keycode, keyindex, this);
			}

			return base.CreateFobInfo(distributor, fobtype, keycode, keyindex);
		}
		#endregion
	}
}
