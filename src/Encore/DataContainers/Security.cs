using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Encore.DataContainers.Security
{
	/// <summary>
	/// The outcome of a sign-in.
	/// </summary>
	public enum AuthenticationResult
	{
		Success,
		LockedAccount,
		InvalidUserNameOrPassword,
		PasswordExpired,
		ActiveFlagFalse
	}

	/// <summary>
	/// A role that a user holds.
	/// </summary>
	[Serializable]
	public class EncoreRoleType
	{
		/// <summary>
		/// The role's name.
		/// </summary>
		public string Name { get; set; }
	}

	/// <summary>
	/// The identity of an Encore user.
	/// </summary>
	[Serializable]
	public class EncoreIdentity : IIdentity
	{
		private readonly string _name;
		private string _authenticationType = string.Empty;
		private bool _isAuthenticated;

		/// <summary>
		/// Creates an identity that is not yet authenticated.
		/// </summary>
		public EncoreIdentity(string name)
		{
			_name = name;
		}

		/// <summary>
		/// The user name.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// The mechanism that authenticated the identity.
		/// </summary>
		public string AuthenticationType
		{
			get { return _authenticationType; }
		}

		/// <summary>
		/// True once a mechanism has authenticated the identity.
		/// </summary>
		public bool IsAuthenticated
		{
			get { return _isAuthenticated; }
		}

		/// <summary>
		/// Marks the identity authenticated by the given mechanism.
		/// </summary>
		public void MarkAuthenticated(string authenticationType)
		{
			_authenticationType = authenticationType;
			_isAuthenticated = true;
		}

		/// <summary>
		/// True when the identity has a name and a user id.
		/// </summary>
		public bool IsValid()
		{
			return !string.IsNullOrEmpty(_name) && UserId > 0;
		}

		/// <summary>
		/// The user's id.
		/// </summary>
		public int UserId { get; set; }

		/// <summary>
		/// The id of the user's company.
		/// </summary>
		public int CompanyId { get; set; }

		/// <summary>
		/// The type of the user's company.
		/// </summary>
		public int CompanyType { get; set; }

		/// <summary>
		/// The id of the user's office.
		/// </summary>
		public int OfficeId { get; set; }

		/// <summary>
		/// The type of the user's office.
		/// </summary>
		public int OfficeType { get; set; }

		/// <summary>
		/// The user's patient access filter.
		/// </summary>
		public int PatientAccessFilter { get; set; }

		/// <summary>
		/// The guid of the user's person.
		/// </summary>
		public Guid PersonGuid { get; set; }

		/// <summary>
		/// The country of the user's office.
		/// </summary>
		public Country OfficeCountry { get; set; }

		/// <summary>
		/// The user's preferences.
		/// </summary>
		public Dictionary<int, object> UserPreferences { get; set; }

		/// <summary>
		/// True when the company filters patients by group.
		/// </summary>
		public bool IsPatientGroupFilterEnabled { get; set; }
	}

	/// <summary>
	/// An Encore identity with its roles.
	/// </summary>
	[Serializable]
	public class EncorePrincipal : IPrincipal
	{
		private readonly EncoreIdentity _identity;
		private readonly IList<EncoreRoleType> _roles;

		/// <summary>
		/// Creates a principal.
		/// </summary>
		public EncorePrincipal(EncoreIdentity identity, IList<EncoreRoleType> roles)
		{
			_identity = identity;
			_roles = roles;
		}

		/// <summary>
		/// The identity.
		/// </summary>
		public IIdentity Identity
		{
			get { return _identity; }
		}

		/// <summary>
		/// The identity as an EncoreIdentity.
		/// </summary>
		public EncoreIdentity EncoreIdentity
		{
			get { return _identity; }
		}

		/// <summary>
		/// True when one of the roles has the given name.
		/// </summary>
		public bool IsInRole(string role)
		{
			foreach (EncoreRoleType roleType in _roles)
			{
				if (roleType.Name == role)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The life time of an authentication token.
	/// </summary>
	public enum TokenLifeTimeType
	{
	}

	/// <summary>
	/// An authentication token issued to a user.
	/// </summary>
	public class IssuedAuthenticationToken
	{
	}
}
