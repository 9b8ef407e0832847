using System;
using PeldaZo.DBO.Factories;

namespace PeldaZo.DBO.Fobs
{
	public interface IDistributor
	{
		int DistributorNumber { get; }
	}

	public interface IFobType : IComparable
	{
		int TypeNumber { get; }
	}

	public interface IFobConstraintsMode
	{
		string Name { get; }
	}

	/// <summary>
	/// A key: the distributor it belongs to, its type, its key code and its index.
	/// </summary>
	public interface IFobInfo
	{
		IDistributor Distributor { get; }
		IFobType FobType { get; }
		int KeyCode { get; }
		int KeyIndex { get; }
	}

	/// <summary>
	/// Makes keys. A key's 8 bytes are little-endian: bytes 0 to 3 the key code, byte 4 the fob
	/// type, byte 5 the key index and bytes 6 and 7 the distributor number.
	/// </summary>
	public abstract class FobFactory
	{
		public abstract IFobInfo CreateFobInfo(IDistributor distributor, IFobType fobtype, int keycode, int keyindex);

		/// <summary>
		/// The key's 8-byte identity as a number, built the way FobInfoFromBytes reads it.
		/// </summary>
		public long GenerateUniqueKey(IDistributor distributor, IFobType fobtype, int keycode, int keyindex)
		{
			return (uint)keycode
				| ((long)(byte)fobtype.TypeNumber << 32)
				| ((long)(byte)keyindex << 40)
				| ((long)(ushort)distributor.DistributorNumber << 48);
		}

		public IFobInfo FobInfoFromBytes(byte[] fobBytes, IFobType fobType)
		{
			if (fobBytes == null || fobBytes.Length != 8)
			{
				throw new ArgumentException("A key is 8 bytes long.", "fobBytes");
			}
			int keyCode = fobBytes[0] | (fobBytes[1] << 8) | (fobBytes[2] << 16) | (fobBytes[3] << 24);
			int keyIndex = fobBytes[5];
			int distributorNumber = fobBytes[6] | (fobBytes[7] << 8);
			return CreateFobInfo(DistributorFactory.Instance.DistributorFrom(distributorNumber), fobType, keyCode, keyIndex);
		}
	}
}
