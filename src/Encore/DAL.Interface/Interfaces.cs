using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;

namespace Encore.DAL.Interface
{
	/// <summary>
	/// Data access for sign-in, lockout and authorization rules.
	/// </summary>
	public interface ISecurityDataAccess
	{
		/// <summary>
		/// The sign-in mechanism of the system.
		/// </summary>
		AuthenticationType GetSystemAuthenticationType();

		/// <summary>
		/// The identity and sign-in information of the user; null for an unknown user.
		/// </summary>
		EncoreIdentity GetLoginInformation(string userName, out bool lockedAccount, out byte[] passwordHash, out int passwordMaxAgeInDays, out DateTime lastPasswordChangeUTC, out IList<EncoreRoleType> roles, out bool inactive);

		/// <summary>
		/// Records a successful sign-in.
		/// </summary>
		void InsertSuccessfulLogin(EncoreIdentity identity);

		/// <summary>
		/// Records a failed sign-in.
		/// </summary>
		void InsertFailedLoginAttempt(string userName);

		/// <summary>
		/// The number of failed sign-ins of the user within the span.
		/// </summary>
		int GetFailedLoginCount(string userName, TimeSpan span);

		/// <summary>
		/// Locks (1) or unlocks (0) the user's account.
		/// </summary>
		void LockUserAccount(string userName, int locked);

		/// <summary>
		/// True when the user's account is locked.
		/// </summary>
		bool IsLockedOut(string userName);

		/// <summary>
		/// The authorization rule of the context; null when it has none.
		/// </summary>
		string GetRuleExpression(string context);

		/// <summary>
		/// Stores the user's new password.
		/// </summary>
		void ChangePassword(string username, string newPassword);
	}

	/// <summary>
	/// Data access for users.
	/// </summary>
	public interface IUserDataAccess
	{
		/// <summary>
		/// The user's profile; null for an unknown user.
		/// </summary>
		UserPersonProfile GetProfile(string userName);

		/// <summary>
		/// The user's identity.
		/// </summary>
		EncoreIdentity GetIdentity(string userName);

		/// <summary>
		/// The user's roles.
		/// </summary>
		IList<EncoreRoleType> GetUserRoles(string userName);

		/// <summary>
		/// The user's preferences.
		/// </summary>
		Dictionary<int, object> GetUserPreferences(int userId);

		/// <summary>
		/// Days until the user's password expires; -1 when it never does.
		/// </summary>
		int GetPasswordExpirationDays(string userName);

		/// <summary>
		/// True when the hash is in the user's password history.
		/// </summary>
		bool IsPasswordInHistory(string userName, byte[] hash);
	}

	/// <summary>
	/// Data access for application settings.
	/// </summary>
	public interface IAppConfigDataAccess
	{
		/// <summary>
		/// The settings of an entity.
		/// </summary>
		EntitySettings GetEntitySettings(EntitySettingDefinition.SettingDefinition[] definitions, EntityHierarchyLevel level, int entityId, bool inherit);
	}

	/// <summary>
	/// Data access for persisted access keys.
	/// </summary>
	public interface ISecurityKeyDataAccess
	{
		/// <summary>
		/// Stores an access key and returns its id.
		/// </summary>
		Int64 StoreAccessKey(string userName, string keyValue, DateTime creationDate, DateTime expirationDate);

		/// <summary>
		/// Finds an access key by its id.
		/// </summary>
		bool TryGetKeyValue(Int64 keyID, out string userName, out string keyValue, out DateTime creationDate, out DateTime expirationDate);
	}
}
