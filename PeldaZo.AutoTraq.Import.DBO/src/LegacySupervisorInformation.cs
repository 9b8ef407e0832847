/*
 * A supervisor user read from legacy data, adding a fob category, username, active dates and a
 * deleted flag to the common user fields. Names are held as separate first and last parts:
 * SetFullName splits and capitalises a full name into them, and GetFullName joins them back
 * together. Privileges start as NONE but can be changed afterwards.
 */
using System;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO;
using PeldaZo.DBO.Users;

namespace PeldaZo.AutoTraq.Import.DBO
{

	public class LegacySupervisorInformation : DBObject, IUser
	{
		#region Initialization
		public LegacySupervisorInformation(int userId)
			: base(userId)
		{
			Privileges = Privilege.NONE;
		}
		#endregion
		#region IUser
		public IPhysicalAddress Address { get; set; }
		public string FirstName { get; set; }
		public string GetFullName()
		{
			// A blank first name returns only the last name, or an empty string if the last name
			// is null; a blank last name returns only the first name.
			if (string.IsNullOrWhiteSpace(FirstName))
			{
				return LastName ?? string.Empty;
			}
			if (string.IsNullOrWhiteSpace(LastName))
			{
				return FirstName;
			}
			return FirstName + " " + LastName;
		}
		/// <summary>
		/// Upper-cases only the first character, e.g. "mcDonald" becomes "McDonald". A
		/// one-character token is upper-cased whole, and null gives an empty string.
		/// </summary>
		private string CapitalizeToken(string token)
		{
			if (token == null)
			{
				return string.Empty;
			}
			if (token.Length < 2)
			{
				return token.ToUpperInvariant();
			}
			return
				token.Substring(0, 1).ToUpperInvariant() +
				token.Substring(1);
		}
		public void SetFullName(string fullName)
		{
			if (string.IsNullOrWhiteSpace(fullName))
			{
				FirstName = string.Empty;
				LastName = string.Empty;
				return;
			}

			// The name is split on single spaces: the last token becomes the last name and all the
			// others form the first name, e.g. "mary ann smith" gives "Mary Ann" and "Smith".
			// Doubled spaces produce empty tokens, so "a  b" gives FirstName "A " and LastName
			// "B".
			var tokens = fullName.Split(new char[] { ' ' });
			if (tokens.Length > 1)
			{
				LastName = CapitalizeToken(tokens[tokens.Length - 1]);

				FirstName = CapitalizeToken(tokens[0]);
				for (var index = 1; index < (tokens.Length - 1); index++)
				{
					FirstName += " " + CapitalizeToken(tokens[index]);
				}
			}
			else
			{
				FirstName = CapitalizeToken(tokens[0]);
				LastName = string.Empty;
			}
		}
		public string GetPrimaryEmailAddress()
		{
			return EmailAddress;
		}
		public string EmailAddress { get; set; }
		public string GetPrimaryFaxNumber()
		{
			return Fax;
		}
		public string Fax { get; set; }
		public string GetPrimaryPhoneNumber()
		{
			return PhoneNumber;
		}
		public string PhoneNumber { get; set; }
		public string LastName { get; set; }
		public Privilege Privileges { get; set; }
		#endregion //IUser
		#region ISupervisor
		public IFobCategory FobCategory { get; set; }
		public IComparable UserID { get { return UniqueId; } }
		public string Username { get; set; }
		public DateTimeOffset StartDate { get; set; }
		public DateTimeOffset EndDate { get; set; }
		public bool IsDeleted { get ; set ; }
		#endregion //ISupervisor
		#region Object Overrides
		public override string ToString()
		{
			return GetFullName() + " (" + UserID + ")";
		}
		#endregion //Object Overrides
	}
}
