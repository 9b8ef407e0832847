using System;

namespace PeldaZo.DBO
{
	/// <summary>
	/// Base of every stored object: it carries the identifier the object was made with.
	/// </summary>
	public abstract class DBObject
	{
		protected DBObject(IComparable id)
		{
			UniqueId = id;
		}

		public IComparable UniqueId { get; private set; }
	}
}
