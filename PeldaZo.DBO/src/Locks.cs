namespace PeldaZo.DBO.Locks
{
	public interface ILock
	{
		int LockID { get; }
		LockFactory GetFactory();
	}

	/// <summary>
	/// Makes locks; a lock keeps the factory that made it.
	/// </summary>
	public abstract class LockFactory
	{
	}
}
