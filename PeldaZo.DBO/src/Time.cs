namespace PeldaZo.DBO.Time
{
	/// <summary>
	/// Tells the time from the machine's clock.
	/// </summary>
	public class BasicTimeProvider
	{
		public static BasicTimeProvider Instance { get; } = new BasicTimeProvider();

		protected BasicTimeProvider()
		{
		}
	}
}
