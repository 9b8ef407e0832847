using System;

namespace PeldaZo
{
	/// <summary>
	/// A database instance as the instance combo shows it: by its name.
	/// </summary>
	public class DBInstanceObject
	{
		public DBInstanceObject( Guid id, string name )
		{
			InstanceID = id;
			InstanceName = name;
		}

		public Guid InstanceID { get; private set; }

		public string InstanceName { get; private set; }

		public override string ToString()
		{
			return InstanceName;
		}
	}
}
