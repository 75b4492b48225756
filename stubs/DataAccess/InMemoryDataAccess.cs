// Stand-in for Encore's database-backed data access: one in-memory store behind the four data access
// interfaces that Security calls. It holds only what the example and the tests need to put data in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Encore.Utilities;

namespace Encore.DAL
{
	/// <summary>
	/// In-memory users, rules, entity settings and access keys.
	/// </summary>
	public class InMemoryDataAccess : ISecurityDataAccess, IUserDataAccess, IAppConfigDataAccess, ISecurityKeyDataAccess
	{
		/// <summary>
		/// A user and the data stored about them.
		/// </summary>
		public class User
		{
			/// <summary>
			/// The user's profile, with its lock flag and status.
			/// </summary>
			public UserPersonProfile Profile { get; set; }

			/// <summary>
			/// The SHA1 hash of the password.
			/// </summary>
			public byte[] PasswordHash { get; set; }

			/// <summary>
			/// The user's roles.
			/// </summary>
			public List<EncoreRoleType> Roles { get; set; }

			/// <summary>
			/// Days a password lasts; 0 never expires.
			/// </summary>
			public int PasswordMaxAgeInDays { get; set; }

			/// <summary>
			/// When the password was last changed.
			/// </summary>
			public DateTime LastPasswordChangeUTC { get; set; }

			/// <summary>
			/// The user's preferences.
			/// </summary>
			public Dictionary<int, object> Preferences { get; set; }

			/// <summary>
			/// The hashes of earlier passwords.
			/// </summary>
			public List<byte[]> PasswordHistory { get; set; }

			/// <summary>
			/// When the user failed to sign in.
			/// </summary>
			public List<DateTime> FailedLogins { get; set; }

			/// <summary>
			/// When the user signed in.
			/// </summary>
			public List<DateTime> SuccessfulLogins { get; set; }
		}

		private readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, object> _entitySettings = new Dictionary<string, object>();
		private readonly Dictionary<Int64, Tuple<string, string, DateTime, DateTime>> _keys = new Dictionary<Int64, Tuple<string, string, DateTime, DateTime>>();
		private static Int64 _lastKeyID;

		/// <summary>
		/// Creates the store for the system's sign-in mechanism.
		/// </summary>
		public InMemoryDataAccess(AuthenticationType systemAuthenticationType)
		{
			SystemAuthenticationType = systemAuthenticationType;
			Rules = new Dictionary<string, string>();
		}

		/// <summary>
		/// The system's sign-in mechanism.
		/// </summary>
		public AuthenticationType SystemAuthenticationType { get; set; }

		/// <summary>
		/// The authorization rules, by context.
		/// </summary>
		public Dictionary<string, string> Rules { get; private set; }

		/// <summary>
		/// Adds an active user of company 1, office 1, with the password and roles; the password never expires.
		/// </summary>
		public User AddUser(string userName, string password, params string[] roles)
		{
			Person person = new Person { Id = _users.Count + 1, GUID = Guid.NewGuid(), PersonsOffice = new Office { Id = 1, Type = 1, ParentCompany = new Company { Id = 1, Type = 1 }, Address = new Address { Country = "US" } } };
			User user = new User
			{
				Profile = new UserPersonProfile { Username = userName, Status = UserStatus.Active, WhoAmI = person },
				PasswordHash = Hash(password),
				Roles = roles.Select(role => new EncoreRoleType { Name = role }).ToList(),
				LastPasswordChangeUTC = DateTime.UtcNow,
				Preferences = new Dictionary<int, object>(),
				PasswordHistory = new List<byte[]>(),
				FailedLogins = new List<DateTime>(),
				SuccessfulLogins = new List<DateTime>()
			};
			_users.Add(userName, user);
			return user;
		}

		/// <summary>
		/// Stores the value of a setting for an entity.
		/// </summary>
		public void SetEntitySetting(EntityHierarchyLevel level, int entityId, EntitySettingDefinition.SettingDefinition definition, object value)
		{
			_entitySettings[SettingKey(level, entityId, definition)] = value;
		}

		private static string SettingKey(EntityHierarchyLevel level, int entityId, EntitySettingDefinition.SettingDefinition definition)
		{
			return level + "/" + entityId + "/" + definition.Name;
		}

		private static byte[] Hash(string password)
		{
			return SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
		}

		private User Find(string userName)
		{
			User user;
			if (!_users.TryGetValue(userName, out user))
				throw new ArgumentException("Unknown user " + userName + ".", "userName");
			return user;
		}

		#region ISecurityDataAccess
		public AuthenticationType GetSystemAuthenticationType()
		{
			return SystemAuthenticationType;
		}

		public EncoreIdentity GetLoginInformation(string userName, out bool lockedAccount, out byte[] passwordHash, out int passwordMaxAgeInDays, out DateTime lastPasswordChangeUTC, out IList<EncoreRoleType> roles, out bool inactive)
		{
			User user;
			_users.TryGetValue(userName, out user);
			lockedAccount = user != null && user.Profile.Locked;
			passwordHash = user == null ? null : user.PasswordHash;
			passwordMaxAgeInDays = user == null ? 0 : user.PasswordMaxAgeInDays;
			lastPasswordChangeUTC = user == null ? DateTime.MinValue : user.LastPasswordChangeUTC;
			roles = user == null ? new List<EncoreRoleType>() : new List<EncoreRoleType>(user.Roles);
			inactive = user != null && user.Profile.Status == UserStatus.Inactive;
			return user == null ? null : GetIdentity(userName);
		}

		public void InsertSuccessfulLogin(EncoreIdentity identity)
		{
			Find(identity.Name).SuccessfulLogins.Add(DateTime.UtcNow);
		}

		public void InsertFailedLoginAttempt(string userName)
		{
			Find(userName).FailedLogins.Add(DateTime.UtcNow);
		}

		public int GetFailedLoginCount(string userName, TimeSpan span)
		{
			DateTime since = DateTime.UtcNow - span;
			return Find(userName).FailedLogins.Count(time => time >= since);
		}

		public void LockUserAccount(string userName, int locked)
		{
			Find(userName).Profile.Locked = locked == 1;
		}

		public bool IsLockedOut(string userName)
		{
			return Find(userName).Profile.Locked;
		}

		public string GetRuleExpression(string context)
		{
			string rule;
			return Rules.TryGetValue(context, out rule) ? rule : null;
		}

		public void ChangePassword(string username, string newPassword)
		{
			User user = Find(username);
			user.PasswordHistory.Add(user.PasswordHash);
			user.PasswordHash = Hash(newPassword);
			user.LastPasswordChangeUTC = DateTime.UtcNow;
		}
		#endregion

		#region IUserDataAccess
		public UserPersonProfile GetProfile(string userName)
		{
			User user;
			return _users.TryGetValue(userName, out user) ? user.Profile : null;
		}

		public EncoreIdentity GetIdentity(string userName)
		{
			UserPersonProfile profile = Find(userName).Profile;
			Office office = profile.WhoAmI.PersonsOffice;
			return new EncoreIdentity(profile.Username)
			{
				UserId = profile.WhoAmI.Id,
				PersonGuid = profile.WhoAmI.GUID,
				CompanyId = office.ParentCompany.Id,
				CompanyType = office.ParentCompany.Type,
				OfficeId = office.Id,
				OfficeType = office.Type,
				OfficeCountry = office.Address.Country.EnumTypeTo<Country>(),
				PatientAccessFilter = profile.PatientAccessFilter
			};
		}

		public IList<EncoreRoleType> GetUserRoles(string userName)
		{
			return new List<EncoreRoleType>(Find(userName).Roles);
		}

		public Dictionary<int, object> GetUserPreferences(int userId)
		{
			return _users.Values.First(user => user.Profile.WhoAmI.Id == userId).Preferences;
		}

		public int GetPasswordExpirationDays(string userName)
		{
			User user = Find(userName);
			if (user.PasswordMaxAgeInDays == 0)
				return -1;
			return (int)Math.Ceiling((user.LastPasswordChangeUTC.AddDays(user.PasswordMaxAgeInDays) - DateTime.UtcNow).TotalDays);
		}

		public bool IsPasswordInHistory(string userName, byte[] hash)
		{
			return Find(userName).PasswordHistory.Any(old => Utility.CompareBytes(old, hash));
		}
		#endregion

		#region IAppConfigDataAccess
		public EntitySettings GetEntitySettings(EntitySettingDefinition.SettingDefinition[] definitions, EntityHierarchyLevel level, int entityId, bool inherit)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			foreach (EntitySettingDefinition.SettingDefinition definition in definitions)
			{
				object value;
				if (_entitySettings.TryGetValue(SettingKey(level, entityId, definition), out value))
					values[definition.Name] = value;
			}
			return new EntitySettings(values);
		}
		#endregion

		#region ISecurityKeyDataAccess
		public Int64 StoreAccessKey(string userName, string keyValue, DateTime creationDate, DateTime expirationDate)
		{
			Int64 keyID = Interlocked.Increment(ref _lastKeyID);
			_keys.Add(keyID, Tuple.Create(userName, keyValue, creationDate, expirationDate));
			return keyID;
		}

		public bool TryGetKeyValue(Int64 keyID, out string userName, out string keyValue, out DateTime creationDate, out DateTime expirationDate)
		{
			Tuple<string, string, DateTime, DateTime> key;
			bool found = _keys.TryGetValue(keyID, out key);
			if (!found)
				key = Tuple.Create((string)null, (string)null, DateTime.MinValue, DateTime.MinValue);
			userName = key.Item1;
			keyValue = key.Item2;
			creationDate = key.Item3;
			expirationDate = key.Item4;
			return found;
		}
		#endregion
	}
}
