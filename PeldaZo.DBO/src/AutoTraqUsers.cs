using PeldaZo.DBO.Users;

namespace PeldaZo.AutoTraq.DBO
{
	public enum UserType
	{
		LocalAdmin,
		GlobalAdmin
	}

	/// <summary>
	/// An administrator of one database instance.
	/// </summary>
	public interface ILocalAdminUser : IUser
	{
	}

	/// <summary>
	/// An administrator of the whole database.
	/// </summary>
	public interface IGlobalAdminUser : IUser
	{
	}

	/// <summary>
	/// How a user's password hash is made.
	/// </summary>
	public interface IAuthOptions
	{
		string PasswordHashMode { get; }
		byte[] PasswordHashSalt { get; }
		int PasswordHashIterations { get; }
	}

	public class AuthOptions : IAuthOptions
	{
		public AuthOptions(string username, int passwordHashIterations, string passwordHashMode, byte[] passwordHashSalt, bool requiresPasswordChange)
		{
			Username = username;
			PasswordHashIterations = passwordHashIterations;
			PasswordHashMode = passwordHashMode;
			PasswordHashSalt = passwordHashSalt;
			RequiresPasswordChange = requiresPasswordChange;
		}

		public string Username { get; private set; }
		public string PasswordHashMode { get; private set; }
		public byte[] PasswordHashSalt { get; private set; }
		public int PasswordHashIterations { get; private set; }
		public bool RequiresPasswordChange { get; private set; }
	}
}
