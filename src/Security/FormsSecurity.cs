using System;
using System.Collections.Generic;
using Encore.Utilities;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Profile;
using Encore.DataContainers.Security;
using Encore.Logger;
using Encore.DI;
using System.Threading;
using System.Security.Principal;

namespace Encore.Security
{
	/// <summary>
	/// Implementation of Forms security.
	/// </summary>
	public class FormsSecurity : SecurityBase
	{
		/// <summary>
		/// False.
		/// </summary>
		/// <returns></returns>
		public override bool IsWindowsAuthentication()
		{
			return false;
		}

		/// <summary>
		/// Not Implemented.
		/// </summary>
		/// <returns></returns>
		public override AuthenticationResult Authenticate()
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Authenticates the specified user name.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="hashedPassword">The hashed password.</param>
		/// <returns></returns>
		public override AuthenticationResult Authenticate(string userName, byte[] hashedPassword)
		{
			if (string.IsNullOrEmpty(userName) || (hashedPassword == null)) // empty userName and null passwordhash evaluates to equal, they shouldnt.
				return AuthenticationResult.InvalidUserNameOrPassword;

			try
			{
				bool lockedAccount = false;
				byte[] authenticatedPasswordHash = null;
				int passwordMaxAgeInDays = -1;
				DateTime lastPasswordChangeUTC = DateTime.MinValue;
                IList<EncoreRoleType> roles = new List<EncoreRoleType>();
				bool inactiveFlag = false;

				// Get Identity (contains login information)
				EncoreIdentity identity = _isda.GetLoginInformation(userName, out lockedAccount, out authenticatedPasswordHash, out passwordMaxAgeInDays, out lastPasswordChangeUTC, out roles, out inactiveFlag);

				// UserName not valid (bad username or password)
				if (identity == null || identity.IsValid() == false)
				{
					LogAuthEvent(userName, AuthenticationResult.InvalidUserNameOrPassword, this.GetType());
					return AuthenticationResult.InvalidUserNameOrPassword;
				}

				// Password not valid
				if (!Utility.CompareBytes(authenticatedPasswordHash, hashedPassword))
				{
					LogAuthEvent(identity.Name, AuthenticationResult.InvalidUserNameOrPassword, this.GetType());
					//InsertionFailedLoginAttempt checks roles to determine if account should be locked out
					//If account is locked out return Locked Account status so non-admin users dont see "invlaid user name or password" ad infinitum
					//Non-admin users will continue to see Locked Account error message until the count down expires
					if(this.InsertFailedLoginAttempt(identity, roles))	return AuthenticationResult.LockedAccount;
					else															return AuthenticationResult.InvalidUserNameOrPassword;
				}

				// Account locked?
				if (lockedAccount)
				{
					LogAuthEvent(identity.Name, AuthenticationResult.LockedAccount, this.GetType());
					return AuthenticationResult.LockedAccount;
				}

				// User is Inactive?
				if( inactiveFlag)
				{
					LogAuthEvent( identity.Name, AuthenticationResult.ActiveFlagFalse, this.GetType());
					return AuthenticationResult.ActiveFlagFalse;
				}

				//Success so compute and add the preferences to the identity
				identity.MarkAuthenticated("Forms");

				//Lets add the user preferences to the identity
				try
				{
					identity.UserPreferences = _iuda.GetUserPreferences(identity.UserId);
				}
				catch (Exception ex)
				{
					identity.UserPreferences = new Dictionary<int, object>();
					Log.LogError("Unable to retrieve user preferences from database. Non fatal error preferences will go to default values", ex, this.GetType());
				}

				try
				{
					EntitySettings entitySetting = _iacda.GetEntitySettings( new EntitySettingDefinition.SettingDefinition[] { EntitySettingDefinitions.PatientGroupEnabled },
																	         EntityHierarchyLevel.Company,
																			 identity.CompanyId,
																			 false);

					identity.IsPatientGroupFilterEnabled = entitySetting.GetSettingByDefinition(EntitySettingDefinitions.PatientGroupEnabled).GetValue<bool>();
				}
				catch (Exception ex)
				{
					Log.LogError( "Authenticate :  Unable to retrieve patient group enalbed setting from database. Non fatal error setting will default to false", ex, this.GetType());
				}

				// Create the Principal and attach to the thread
				Thread.CurrentPrincipal = this.CreatePrincipal(identity, roles);

				// Password Aging
				bool agingExpired;

				// 0 == never expires							
				if (passwordMaxAgeInDays == 0)
				{
					agingExpired  = false;
				}
				else
				{
					DateTime expirationDateUTC = lastPasswordChangeUTC.AddDays(passwordMaxAgeInDays);
					agingExpired = expirationDateUTC < DateTime.UtcNow;
				}

				if (agingExpired)
				{
					AuditAuthEvent(identity, UserAction.LoginFailPswdExpired);
					return AuthenticationResult.PasswordExpired;
				}
				else
				{
					//Audit successfull login.
					AuditAuthEvent(identity, UserAction.LoginWithAppCredentials);

					// Insert Login History
					this.InsertSuccessfulLogin(identity);

					// Log Successful Login 
					this.LogAuthEvent(identity.Name, AuthenticationResult.Success, this.GetType());

					return AuthenticationResult.Success; // success
				}
			}
			catch (Exception ex)
			{
				throw new System.Security.SecurityException("Authenticate failed for user " + userName, ex);
			}
		}

		/// <summary>
		/// Number of days until password is expired.
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public override int GetDaysUntilPasswordExpires(string username)
		{
			return _iuda.GetPasswordExpirationDays(username);
		}
	}
}
