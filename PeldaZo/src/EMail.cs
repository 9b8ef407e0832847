/*
 * Holds an email address and a display name as settable properties.
 */
namespace PeldaZo
{
	public static class EMail
	{
		public class EmailAddress
		{
			public string email { get; set; }
			public string name { get; set; }

			public EmailAddress()
			{
			}
		};
	}
}
