using System.Collections.Generic;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Users;

namespace PeldaZo.DBO.Factories
{
	/// <summary>
	/// Holds the factories the program registers at start, one for each type of factory.
	/// </summary>
	public static class Repository
	{
		private static readonly List<object> _factories = new List<object>();

		public static void RegisterFactory(object factory)
		{
			lock (_factories)
			{
				if (!_factories.Contains(factory))
				{
					_factories.Add(factory);
				}
			}
		}
	}

	/// <summary>
	/// Makes the distributor that a fob's distributor number names.
	/// </summary>
	public class DistributorFactory
	{
		public static DistributorFactory Instance { get; } = new DistributorFactory();

		protected DistributorFactory()
		{
		}

		public virtual IDistributor DistributorFrom(int number)
		{
			return new Distributor(number);
		}

		private class Distributor : IDistributor
		{
			public Distributor(int number)
			{
				DistributorNumber = number;
			}

			public int DistributorNumber { get; private set; }

			public override string ToString()
			{
				return DistributorNumber.ToString();
			}
		}
	}

	public class UserFactory
	{
		public static UserFactory Instance { get; } = new UserFactory();

		protected UserFactory()
		{
		}

		public virtual bool IsUserDeleted(IUser user)
		{
			return user.IsDeleted;
		}
	}
}
