/*
 * Supplies the default value objects for keys. DefaultFobFactory builds FobInfo records that keep
 * the factory that made them, FobTypeFactory turns type numbers into FobType objects, and
 * FobConstraintsModeFactory offers two named constraint modes. The type and mode factories each
 * expose one shared Instance behind a protected constructor.
 */
using System;
using PeldaZo.DBO.Fobs;

namespace PeldaZo.Fobs.DBO
{
	/// <summary>
	/// A plain key, as the default factory builds it.
	/// </summary>
	public class FobInfo : IFobInfo
	{
		private readonly FobFactory _factory;

		public FobInfo(IDistributor distributor, IFobType fobType, int keyCode, int fobIndex, FobFactory factory)
		{
			Distributor = distributor;
			FobType = fobType;
			KeyCode = keyCode;
			KeyIndex = fobIndex;
			_factory = factory;
		}

		public IDistributor Distributor { get; private set; }
		public IFobType FobType { get; private set; }
		public int KeyCode { get; private set; }
		public int KeyIndex { get; private set; }

		public FobFactory GetFactory()
		{
			return _factory;
		}

		public override string ToString()
		{
			// A route key with code 1234, index 2 and distributor 5 prints as "Route key 1234.2 of
			// distributor 5".
			return string.Format("{0} key {1}.{2} of distributor {3}", FobType, KeyCode, KeyIndex, Distributor);
		}
	}

	public class DefaultFobFactory : FobFactory
	{
		protected DefaultFobFactory()
		{
		}

		public override IFobInfo CreateFobInfo(IDistributor distributor, IFobType fobtype, int keycode, int keyindex)
		{
			return new FobInfo(distributor, fobtype, keycode, keyindex, this);
		}
	}

	/// <summary>
	/// A key type, known by its number.
	/// </summary>
	public class FobType : IFobType
	{
		private readonly string _name;

		public FobType(int typeNumber, string name)
		{
			TypeNumber = typeNumber;
			_name = name;
		}

		public int TypeNumber { get; private set; }

		public int CompareTo(object obj)
		{
			IFobType other = obj as IFobType;
			// Orders by TypeNumber alone, so two FobType objects with the same number compare
			// equal whatever their names. Anything that is not an IFobType, null included, makes
			// this return 1.
			return other == null ? 1 : TypeNumber.CompareTo(other.TypeNumber);
		}

		public override string ToString()
		{
			return _name;
		}
	}

	public class FobTypeFactory
	{
		public static readonly IFobType AutoTraqRoute = new FobType(1, "Route");
		public static readonly IFobType AutoTraqZone = new FobType(2, "Zone");

		/// <summary>
		/// 1 is a route key and 2 a zone key; any other number is a plain type of that number.
		/// </summary>
		public virtual IFobType FobTypeFrom(int typeNumber)
		{
			switch (typeNumber)
			{
				case 1:
					return AutoTraqRoute;
				case 2:
					return AutoTraqZone;
				default:
					// Each call makes a new object, so two calls for type 7 give distinct objects.
					// They compare equal through CompareTo but not by Equals, which FobType does
					// not override.
					return new FobType(typeNumber, "Type " + typeNumber);
			}
		}
	}

	public class DefaultFobTypeFactory : FobTypeFactory
	{
		public static DefaultFobTypeFactory Instance { get; } = new DefaultFobTypeFactory();

		protected DefaultFobTypeFactory()
		{
		}
	}

	public class FobConstraintsMode : IFobConstraintsMode
	{
		public FobConstraintsMode(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public class FobConstraintsModeFactory
	{
		/// <summary>
		/// These are instance initializers, so each factory object owns its own pair of modes;
		/// shared objects come only from DefaultFobConstraintsModeFactory.Instance.
		/// </summary>
		public IFobConstraintsMode TotalAccesses { get; } = new FobConstraintsMode("TotalAccesses");
		public IFobConstraintsMode VendorsPerDay { get; } = new FobConstraintsMode("VendorsPerDay");
	}

	public class DefaultFobConstraintsModeFactory : FobConstraintsModeFactory
	{
		public static FobConstraintsModeFactory Instance { get; } = new DefaultFobConstraintsModeFactory();

		protected DefaultFobConstraintsModeFactory()
		{
		}
	}
}
