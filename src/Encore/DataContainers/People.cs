using System;

namespace Encore.DataContainers.People
{
	/// <summary>
	/// Whether a user may sign in.
	/// </summary>
	public enum UserStatus
	{
		Active,
		Inactive
	}

	/// <summary>
	/// A user's account and the person behind it.
	/// </summary>
	public class UserPersonProfile
	{
		/// <summary>
		/// The user name.
		/// </summary>
		public string Username { get; set; }

		/// <summary>
		/// True when the account is locked.
		/// </summary>
		public bool Locked { get; set; }

		/// <summary>
		/// The account's status.
		/// </summary>
		public UserStatus Status { get; set; }

		/// <summary>
		/// The user's patient access filter.
		/// </summary>
		public int PatientAccessFilter { get; set; }

		/// <summary>
		/// The person of the account.
		/// </summary>
		public Person WhoAmI { get; set; }
	}

	/// <summary>
	/// A person.
	/// </summary>
	public class Person
	{
		/// <summary>
		/// The person's id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The person's guid.
		/// </summary>
		public Guid GUID { get; set; }

		/// <summary>
		/// The office the person works in.
		/// </summary>
		public Office PersonsOffice { get; set; }
	}

	/// <summary>
	/// An office of a company.
	/// </summary>
	public class Office
	{
		/// <summary>
		/// The office's id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The office's type.
		/// </summary>
		public int Type { get; set; }

		/// <summary>
		/// The company the office belongs to.
		/// </summary>
		public Company ParentCompany { get; set; }

		/// <summary>
		/// The office's address.
		/// </summary>
		public Address Address { get; set; }
	}

	/// <summary>
	/// A company.
	/// </summary>
	public class Company
	{
		/// <summary>
		/// The company's id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The company's type.
		/// </summary>
		public int Type { get; set; }
	}

	/// <summary>
	/// A postal address.
	/// </summary>
	public class Address
	{
		/// <summary>
		/// The country's ISO 3166 two-letter code.
		/// </summary>
		public string Country { get; set; }
	}
}
