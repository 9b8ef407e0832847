using System;
using PeldaZo.DBO.Fobs;
using PeldaZo.DBO.Locks;

namespace PeldaZo.Locks.DBO
{
	/// <summary>
	/// A lock with the route key and zone key it holds. The top byte of a lock ID is the kind of
	/// lock; 1 marks a fob safe.
	/// </summary>
	public class Lock : ILock
	{
		private const int FobSafeKind = 1;
		private readonly LockFactory _factory;

		public Lock(int lockID, IFobInfo routeFob, IFobInfo zoneFob, LockFactory factory)
		{
			LockID = lockID;
			RouteFob = routeFob;
			ZoneFob = zoneFob;
			_factory = factory;
		}

		/// <summary>
		/// The lock ID given as its 4 little-endian bytes.
		/// </summary>
		public Lock(byte[] lockBytes, IFobInfo routeFob, IFobInfo zoneFob, LockFactory factory)
			: this(BitConverter.ToInt32(lockBytes, 0), routeFob, zoneFob, factory)
		{
		}

		public int LockID { get; private set; }
		public IFobInfo RouteFob { get; private set; }
		public IFobInfo ZoneFob { get; private set; }
		public bool IsFobSafe { get { return ((LockID >> 24) & 0xFF) == FobSafeKind; } }

		public void SetFobs(IFobInfo routeFob, IFobInfo zoneFob)
		{
			RouteFob = routeFob;
			ZoneFob = zoneFob;
		}

		public LockFactory GetFactory()
		{
			return _factory;
		}

		public override string ToString()
		{
			return string.Format("Lock {0:X8}{1}, route key: {2}, zone key: {3}", LockID, IsFobSafe ? " (fob safe)" : "",
				(object)RouteFob ?? "none", (object)ZoneFob ?? "none");
		}
	}

	public class DefaultLockFactory : LockFactory
	{
		public static DefaultLockFactory Instance { get; } = new DefaultLockFactory();

		protected DefaultLockFactory()
		{
		}

		/// <summary>
		/// The lock that a legacy lock ID names, holding both keys.
		/// </summary>
		public ILock CreateLockFromEncodedLockID(int encodedLockID, IFobInfo routeFob, IFobInfo zoneFob)
		{
			return new Lock(encodedLockID, routeFob, zoneFob, this);
		}
	}
}
