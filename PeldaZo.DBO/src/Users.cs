/*
 * Declares the user contract and a plain address type. BasicPhysicalAddress.ToString joins only
 * the non-empty parts with ", ", so NONE prints as nothing, and an address with only street and
 * state prints just those two.
 */
using System;
using System.Linq;

namespace PeldaZo.DBO.Users
{
	/// <summary>
	/// A person known to the system.
	/// </summary>
	public interface IUser
	{
		IComparable UserID { get; }
		string GetFullName();
		string GetPrimaryEmailAddress();
		bool IsDeleted { get; }
	}

	public interface IPhysicalAddress
	{
	}

	public class BasicPhysicalAddress : IPhysicalAddress
	{
		/// <summary>
		/// The address of nowhere, used where no address is known.
		/// </summary>
		public static readonly BasicPhysicalAddress NONE = new BasicPhysicalAddress("", "", "", "");

		public BasicPhysicalAddress(string street, string city, string state, string zip)
		{
			Street = street;
			City = city;
			State = state;
			Zip = zip;
		}

		public string Street { get; private set; }
		public string City { get; private set; }
		public string State { get; private set; }
		public string Zip { get; private set; }

		public override string ToString()
		{
			return string.Join(", ", new[] { Street, City, State, Zip }.Where(part => !string.IsNullOrEmpty(part)));
		}
	}

	[Flags]
	public enum Privilege : long
	{
		/// <summary>
		/// Only NONE is declared; other flag values are cast from numbers, as UserPrivileges.Init
		/// does.
		/// </summary>
		NONE = 0
	}
}
