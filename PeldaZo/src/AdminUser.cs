/*
 * An administrator cannot be changed after construction and counts as deleted exactly when it has
 * a deletion date. The two subclasses only add the local or global marker interface, which lets
 * code tell the kinds apart by type. UserID is typed IComparable but holds the Guid given to the
 * constructor.
 */
using System;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Users;

namespace PeldaZo
{
	/// <summary>
	/// An administrator as stored in the AutoTraq 3 database.
	/// </summary>
	public abstract class AdminUser : IUser
	{
		protected AdminUser( Guid userID, string firstName, string lastName, string email, string username, DateTimeOffset? dateDeleted )
		{
			UserID = userID;
			FirstName = firstName;
			LastName = lastName;
			Email = email;
			Username = username;
			DateDeleted = dateDeleted;
		}

		public IComparable UserID { get; private set; }
		public string FirstName { get; private set; }
		public string LastName { get; private set; }
		public string Email { get; private set; }
		public string Username { get; private set; }
		public DateTimeOffset? DateDeleted { get; private set; }
		public bool IsDeleted { get { return DateDeleted.HasValue; } }

		public string GetFullName()
		{
			// With only a first name set, Trim drops the joining space; if both parts are null,
			// the result is an empty string.
			return ( FirstName + " " + LastName ).Trim();
		}

		public string GetPrimaryEmailAddress()
		{
			return Email;
		}

		public override string ToString()
		{
			return GetFullName();
		}
	}

	public class LocalAdminUser : AdminUser, ILocalAdminUser
	{
		public LocalAdminUser( Guid userID, string firstName, string lastName, string email, string username, DateTimeOffset? dateDeleted )
			: base( userID, firstName, lastName, email, username, dateDeleted )
		{
		}
	}

	public class GlobalAdminUser : AdminUser, IGlobalAdminUser
	{
		public GlobalAdminUser( Guid userID, string firstName, string lastName, string email, string username, DateTimeOffset? dateDeleted )
			: base( userID, firstName, lastName, email, username, dateDeleted )
		{
		}
	}
}
